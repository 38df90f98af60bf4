using System;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
    /// <summary>
    /// This class saves the state of the AdvancedSearchEditor.
    /// This is just a little wrapper to the AdvancedSearchStateData which really does all the work. The AdvancedSearchStateData knows how to
    /// create the editors from the type and everything else.
    /// </summary>
    public class AdvancedSearchEditorWrapperStateData
    {
       /// <summary>
       /// Public fields rather than properties, so serialization picks each one up; Checked
       /// defaults to false.
       /// </summary>
       public bool Checked = false;
       /// <summary>
       /// The AdvancedSearchStateData uses this value to create the matching editor when state is
       /// restored.
       /// </summary>
       public AvailableEditors EditorType;

       /// <summary>
       /// Only necessary because loading without this causes xsd errors...
       /// </summary>
       public object EditorStateData = null;
       /// <summary>
       /// must be public, otherwise won't get serialized.
       /// </summary>
       public double Version = 1.0;
    }
}
