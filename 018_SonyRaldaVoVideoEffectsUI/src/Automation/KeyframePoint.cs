using System;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// One keyframe of an automation parameter. TimeCode is its time (100 ns units);
    /// InitialTimeCode the time it had when the current drag started.
    /// </summary>
    public abstract class KeyframePoint
    {
        public long TimeCode;
        public long InitialTimeCode;
        public AutomationParameter Owner;
        public InterpolationType Interpolation = InterpolationType.Linear;

        protected KeyframePoint(AutomationParameter owner, long timecode)
        {
            Owner = owner;
            TimeCode = timecode;
            InitialTimeCode = timecode;
        }
    }

    public class KeyframePointDouble : KeyframePoint
    {
        public double Value;
        /// <summary>
        /// Bezier handles of a Manual or Split key: the one towards the previous key and the one
        /// towards the next, each a time and a value.
        /// </summary>
        public long ControlPrevTime;
        public double ControlPrev;
        public long ControlNextTime;
        public double ControlNext;

        public KeyframePointDouble(AutomationParameter owner, long timecode, double value) : base(owner, timecode)
        {
            Value = value;
            ControlPrevTime = timecode;
            ControlPrev = value;
            ControlNextTime = timecode;
            ControlNext = value;
        }
    }

    public class KeyframePointInt : KeyframePoint
    {
        public int Value;

        public KeyframePointInt(AutomationParameter owner, long timecode, int value) : base(owner, timecode)
        {
            Value = value;
            Interpolation = InterpolationType.Hold;
        }
    }

    public class KeyframePointBoolean : KeyframePoint
    {
        public bool Value;

        public KeyframePointBoolean(AutomationParameter owner, long timecode, bool value) : base(owner, timecode)
        {
            Value = value;
            Interpolation = InterpolationType.Hold;
        }
    }

    public class KeyframePointChoice : KeyframePoint
    {
        public int Value;

        public KeyframePointChoice(AutomationParameter owner, long timecode, int value) : base(owner, timecode)
        {
            Value = value;
            Interpolation = InterpolationType.Hold;
        }
    }

    public class KeyframePointColor : KeyframePoint
    {
        public ColorValue Value;

        public KeyframePointColor(AutomationParameter owner, long timecode, ColorValue value) : base(owner, timecode)
        {
            Value = value;
        }
    }

    public class KeyframePointString : KeyframePoint
    {
        public string Value;

        public KeyframePointString(AutomationParameter owner, long timecode, string value) : base(owner, timecode)
        {
            Value = value;
            Interpolation = InterpolationType.Hold;
        }
    }
}
