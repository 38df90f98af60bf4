namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
    /// <summary>Interface for editors.</summary>
    public interface IEditor
    {
        /// <summary>Raised when the editor's state changes.</summary>
        event ChangedEventHandler Changed;

        /// <summary>Gets the recommended height for this control.</summary>
        /// <returns>An int representing the recommended height to be used for render this control</returns>
        int RecommendedHeight();

        /// <summary>Creates a search node based on this editor's state.</summary>
        /// <returns>The ISearchNode that represent the current state of this editor</returns>
        SearchNode CreateSearchNode();

        /// <summary>The type of this editor.</summary>
        /// <returns>An EditorType that represents the type of search this editor is providing</returns>
        EditorType GetEditorType();

        /// <summary>Saves the state of the editor from the UI.</summary>
        /// <returns>An object that represents the state that is to be saved</returns>
        EditorStateData GetStateData();
       
        /// <summary>Refreshes the editor from the media library.</summary>
        bool RefreshMediaLibrary();
    }
}
