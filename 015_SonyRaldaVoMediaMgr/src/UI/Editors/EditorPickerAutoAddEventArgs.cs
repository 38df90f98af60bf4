using System;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>
	/// Summary description for EditorPickerAutoAddEventArgs.
	/// </summary>
	public class EditorPickerAutoAddEventArgs: EventArgs
	{
		/// <summary>
		/// Property type the picker asks to add; the handler reads it from this field.
		/// </summary>
		public PropertyType PropertyTypeToAdd;
	}
}
