/*
 * Declares event delegate signatures; the selection request delegate returns an int instead of
 * taking event arguments.
 */
namespace Sony.RaldaVo.Controls
{
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
	public delegate void QueryCustomDrawHandler(object sender, QueryCustomDrawEventArgs e);
	public delegate int RequestSelectedEventHandler(object sender);
	public delegate void ItemPaintEventHandler(object sender, ListViewItemPaintEventArgs e);
}
