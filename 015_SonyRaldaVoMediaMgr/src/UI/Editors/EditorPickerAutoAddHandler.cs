namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
	/// <summary>provide us a function to call when the picker wants to spring into action</summary>
	public delegate void EditorPickerAutoAddHandler(object sender, EditorPickerAutoAddEventArgs e);
}
