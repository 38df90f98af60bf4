namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
    /// <summary>Supported operations that our range editors HAS to implement.</summary>
    public interface IEditorRangeHelper
    {
        /// <summary>
        /// val is the raw value from the range field; op chooses the comparison.
        /// </summary>
        SearchNode CreateSearchNode(object val, Operator op);
        string GetEditorRangeUnit();
        string GetEditorRangeHelperLabel(object val);
        /// <summary>
        /// Returns false when val cannot be converted; native is changed only on success.
        /// </summary>
        bool GetEditorRangeHelperNative(string val, ref int native);
    }
}
