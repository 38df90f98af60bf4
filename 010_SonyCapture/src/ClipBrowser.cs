using System.Windows.Forms;

namespace Sony.Capture
{
	/// <summary>
	/// Enumeration of horizontal alignment options
	/// </summary>
	public enum HorzintalAlignment
	{
		Center,
		Left,
		Right,
	} 

	/// <summary>
	/// Enumeration of vertical alignment options
	/// </summary>
	public enum VerticalAlignment
	{
		Center,
		Top,
		Bottom,
	} 

	/// <summary>
	/// Enumeration of capture progress states
	/// </summary>
	public enum CaptureStatus
	{
		/// <summary>
		/// Values are explicit, so members can be added without renumbering the existing ones.
		/// </summary>
		Unknown = 0,
		Pending = 1,
		Cueing = 2,
		Capturing = 3,
		Finishing = 4,
		Complete = 5,
		Canceled = 6,
		Failed = 7
	} 

	/// <summary>
	/// Enumeration of device states
	/// </summary>
	public enum DeviceState
	{
		Unknown = 0,
		Changing = 1,
		Unloaded = 2,
		Loaded = 3
	} 

	/// <summary>
	/// Enumeration of file availability states
	/// </summary>
	public enum FileStatus
	{
		Unknown = 0,
		Offline = 1,
		Online = 2
	}

	/// <summary>
	/// Declaration of the availabe preference panel definitions.
	/// </summary>
	public enum PrefPanel
	{
		General,
		Device,
		/// <summary>
		/// Count is not a panel; it equals the number of panels declared before it.
		/// </summary>
		Count,
	}
}
