namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// The parts of the automation timeline a point can fall on.
    /// </summary>
    public enum HitLocation
    {
        None,
        Ruler,
        CursorGrip,
        Lane,
        LanesBackground,
        Keyframe,
        CurveBackground,
        CurvePoint,
        CurvePrevTensionPoint,
        CurveNextTensionPoint,
        CurveSegment,
        UnselectedCurve,
        ParameterHeader,
        GroupRevealButton,
        Divider
    }

    /// <summary>
    /// What a mouse press started on the automation timeline. Each *Start mode becomes the mode
    /// without Start once the pointer moves past the drag slop.
    /// </summary>
    public enum DraggingMode
    {
        None,
        Cursor,
        Ruler,
        KeyframesStart,
        Keyframes,
        CurvePointStart,
        CurvePoint,
        CurveNextTensionPointStart,
        CurveNextTensionPoint,
        CurvePrevTensionPointStart,
        CurvePrevTensionPoint,
        Divider
    }

    /// <summary>
    /// What a point of the automation timeline hits: the area, the row's parameter, the
    /// keyframe and the time under it.
    /// </summary>
    public class HitInformation
    {
        public HitLocation Location = HitLocation.None;
        public ParamUIInfo Parameter = null;
        public KeyframePoint Key = null;
        public long TimeCode = 0;
    }

    /// <summary>
    /// One row of the automation timeline: the parameter it shows and its indent level (children
    /// of an expanded group are one level in).
    /// </summary>
    public class ParamUIInfo
    {
        public AutomationParameter Parameter;
        public int Level;

        public ParamUIInfo(AutomationParameter parameter, int level)
        {
            Parameter = parameter;
            Level = level;
        }
    }
}
