/*
 * Delegate types for the UI events, each taking the matching args class, plus the operation kinds
 * those args carry. TagOperation values are implicit: Add is 0, Delete 1 and Dirty 2.
 */
namespace Sony.RaldaVo.MediaMgr.UI
{
	#region Delegates
	public delegate void ItemTagEventHandler(object sender, ItemTagEventArgs e);
	public delegate void TagEventHandler(object sender, TagEventArgs e);
	public delegate void ItemRemoveEventHandler(object sender, ItemRemoveEventArgs e);
	public delegate void QueryEventHandler(object sender, QueryEventArgs e);
	public delegate void VectorQueryEventHandler(object sender, VectorQueryEventArgs e);
	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
	#endregion

	#region enums
	public enum TagOperation
	{
		Add,
		Delete,
		Dirty
	}

	public enum VectorEventInvoker
	{
		Spinoff,
		Relation
	}
	#endregion
}
