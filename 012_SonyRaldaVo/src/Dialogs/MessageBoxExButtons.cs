/*
 * Lists the button combinations an extended message box can offer, and zero-based button indexes
 * where None, at -1, selects no button.
 */
using System.Windows.Forms;

namespace Sony.RaldaVo.Dialogs
{
	public enum MessageBoxExButtons
	{
		OK,
		OKCancel,
		AbortRetryIgnore,
		YesNoCancel,
		YesNo,
		RetryCancel,
		YesYesToAllNoCancel,
		YesNoNoToAllCancel,
		YesYesToAllNoNoToAllCancel,
		YesNoDelete,
	}

	public enum MessageBoxExButtonIndex
	{
		None = -1,
		Button1 = 0,
		Button2,
		Button3,
		Button4,
		Button5,
	}
}
