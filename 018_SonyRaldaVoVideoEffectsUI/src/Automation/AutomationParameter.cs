using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// One animated parameter (a keyframe lane) of an effect. VariableID is the lane index the
    /// host knows it by, VariableSubIndex the dimension of a subparameter (the X, Y, Z of a
    /// multi-dimensional lane shown under its group). Keyframes are kept ordered by time.
    /// </summary>
    public abstract class AutomationParameter
    {
        public string Name;
        public string Label;
        public ParamTypeEnum Type;
        public bool Disabled;
        public bool Subparameter;
        public int VariableID;
        public int VariableSubIndex;
        public AutomationParameterGroup Parent;
        public List<KeyframePoint> Keyframes = new List<KeyframePoint>();

        protected AutomationParameter(string name, ParamTypeEnum type)
        {
            Name = name;
            Label = name;
            Type = type;
        }

        /// <summary>
        /// A new keyframe at the time holding the parameter's value there.
        /// </summary>
        public abstract KeyframePoint CreateKeyframe(long timecode);

        /// <summary>
        /// Adds a keyframe at the time, holding the value the curve has there, unless one is
        /// already there; returns the keyframe at that time.
        /// </summary>
        public virtual KeyframePoint AddKeyframe(long timecode)
        {
            KeyframePoint existing = GetKeyframeAt(timecode);
            if (existing != null)
                return existing;
            KeyframePoint key = CreateKeyframe(timecode);
            InsertKeyframe(key);
            return key;
        }

        /// <summary>
        /// Puts a keyframe in its place by time, after any keyframes with the same time.
        /// </summary>
        public void InsertKeyframe(KeyframePoint key)
        {
            key.Owner = this;
            int n = 0;
            while (n < Keyframes.Count && Keyframes[n].TimeCode <= key.TimeCode)
                n++;
            Keyframes.Insert(n, key);
        }

        public virtual void DeleteKeyframe(KeyframePoint key)
        {
            Keyframes.Remove(key);
        }

        public KeyframePoint GetKeyframeAt(long timecode)
        {
            foreach (KeyframePoint key in Keyframes)
                if (key.TimeCode == timecode)
                    return key;
            return null;
        }

        /// <summary>
        /// Index of the last keyframe at or before the time; -1 when the time is before the first.
        /// </summary>
        public int IndexAtOrBefore(long timecode)
        {
            int ix = -1;
            for (int n = 0; n < Keyframes.Count && Keyframes[n].TimeCode <= timecode; n++)
                ix = n;
            return ix;
        }

        /// <summary>
        /// Orders the keyframes by time again after they were moved; keys with equal times keep
        /// their order.
        /// </summary>
        public void SortKeyframes()
        {
            List<KeyframePoint> sorted = new List<KeyframePoint>(Keyframes);
            int i = 0;
            Dictionary<KeyframePoint, int> order = new Dictionary<KeyframePoint, int>();
            foreach (KeyframePoint k in sorted)
                order[k] = i++;
            sorted.Sort(delegate(KeyframePoint a, KeyframePoint b)
            {
                int c = a.TimeCode.CompareTo(b.TimeCode);
                return (c != 0) ? c : order[a].CompareTo(order[b]);
            });
            Keyframes.Clear();
            Keyframes.AddRange(sorted);
        }
    }

    /// <summary>
    /// A parameter whose keyframes hold a double; between keyframes the value follows the
    /// interpolation of the earlier key.
    /// </summary>
    public class AutomationParameterDouble : AutomationParameter
    {
        public double DisplayMin = 0;
        public double DisplayMax = 1;
        public double Default = 0;

        public AutomationParameterDouble(string name) : base(name, ParamTypeEnum.Double)
        {
        }

        public override KeyframePoint CreateKeyframe(long timecode)
        {
            return new KeyframePointDouble(this, timecode, GetValueAt(timecode));
        }

        /// <summary>
        /// The curve's value at a time: Default without keyframes, the first (last) key's value
        /// before (after) them, and between two keys the shape of the earlier key's interpolation.
        /// </summary>
        public double GetValueAt(long timecode)
        {
            if (Keyframes.Count == 0)
                return Default;
            int ix = IndexAtOrBefore(timecode);
            if (ix < 0)
                return ((KeyframePointDouble)Keyframes[0]).Value;
            KeyframePointDouble k0 = (KeyframePointDouble)Keyframes[ix];
            if (ix == Keyframes.Count - 1)
                return k0.Value;
            KeyframePointDouble k1 = (KeyframePointDouble)Keyframes[ix + 1];
            if (k1.TimeCode == k0.TimeCode)
                return k1.Value;
            return Interpolate(k0, k1, timecode);
        }

        public static double Interpolate(KeyframePointDouble k0, KeyframePointDouble k1, long timecode)
        {
            double t = (double)(timecode - k0.TimeCode) / (k1.TimeCode - k0.TimeCode);
            double f;
            switch (k0.Interpolation)
            {
                case InterpolationType.Hold:
                    return k0.Value;
                case InterpolationType.Fast:
                    f = 1 - Math.Pow(1 - t, 3);
                    break;
                case InterpolationType.Slow:
                    f = t * t * t;
                    break;
                case InterpolationType.Smooth:
                    f = t * t * (3 - 2 * t);
                    break;
                case InterpolationType.Sharp:
                    f = 0.5 + 4 * Math.Pow(t - 0.5, 3);
                    break;
                case InterpolationType.Manual:
                case InterpolationType.Split:
                    return Bezier(k0, k1, timecode);
                default:
                    f = t;
                    break;
            }
            return k0.Value + f * (k1.Value - k0.Value);
        }

        /// <summary>
        /// The cubic Bezier from k0 through k0's next handle and k1's previous handle to k1,
        /// solved for the time by bisection.
        /// </summary>
        private static double Bezier(KeyframePointDouble k0, KeyframePointDouble k1, long timecode)
        {
            double lo = 0, hi = 1, u = 0.5;
            for (int n = 0; n < 40; n++)
            {
                u = (lo + hi) / 2;
                double x = Cubic(k0.TimeCode, k0.ControlNextTime, k1.ControlPrevTime, k1.TimeCode, u);
                if (x < timecode)
                    lo = u;
                else
                    hi = u;
            }
            return Cubic(k0.Value, k0.ControlNext, k1.ControlPrev, k1.Value, u);
        }

        private static double Cubic(double p0, double p1, double p2, double p3, double u)
        {
            double v = 1 - u;
            return v * v * v * p0 + 3 * v * v * u * p1 + 3 * v * u * u * p2 + u * u * u * p3;
        }
    }

    /// <summary>
    /// A parameter whose keyframes hold an int; the value steps at each keyframe.
    /// </summary>
    public class AutomationParameterInt : AutomationParameter
    {
        public int DisplayMin = 0;
        public int DisplayMax = 100;
        public int Default = 0;

        public AutomationParameterInt(string name) : base(name, ParamTypeEnum.Int)
        {
        }

        public int GetValueAt(long timecode)
        {
            int ix = IndexAtOrBefore(timecode);
            if (Keyframes.Count == 0)
                return Default;
            return ((KeyframePointInt)Keyframes[Math.Max(ix, 0)]).Value;
        }

        public override KeyframePoint CreateKeyframe(long timecode)
        {
            return new KeyframePointInt(this, timecode, GetValueAt(timecode));
        }
    }

    public class AutomationParameterBoolean : AutomationParameter
    {
        public bool Default = false;

        public AutomationParameterBoolean(string name) : base(name, ParamTypeEnum.Boolean)
        {
        }

        public bool GetValueAt(long timecode)
        {
            int ix = IndexAtOrBefore(timecode);
            if (Keyframes.Count == 0)
                return Default;
            return ((KeyframePointBoolean)Keyframes[Math.Max(ix, 0)]).Value;
        }

        public override KeyframePoint CreateKeyframe(long timecode)
        {
            return new KeyframePointBoolean(this, timecode, GetValueAt(timecode));
        }
    }

    public class AutomationParameterChoice : AutomationParameter
    {
        public List<string> Options = new List<string>();
        public int Default = 0;

        public AutomationParameterChoice(string name) : base(name, ParamTypeEnum.Choice)
        {
        }

        public int GetValueAt(long timecode)
        {
            int ix = IndexAtOrBefore(timecode);
            if (Keyframes.Count == 0)
                return Default;
            return ((KeyframePointChoice)Keyframes[Math.Max(ix, 0)]).Value;
        }

        public override KeyframePoint CreateKeyframe(long timecode)
        {
            return new KeyframePointChoice(this, timecode, GetValueAt(timecode));
        }
    }

    /// <summary>
    /// A colour parameter (RGB or RGBA); between keyframes each channel moves linearly, or holds
    /// for a Hold key.
    /// </summary>
    public class AutomationParameterColor : AutomationParameter
    {
        public ColorValue Default = new ColorValue();

        public AutomationParameterColor(string name, bool alpha) : base(name, alpha ? ParamTypeEnum.RGBA : ParamTypeEnum.RGB)
        {
        }

        public ColorValue GetValueAt(long timecode)
        {
            if (Keyframes.Count == 0)
                return Default.Clone();
            int ix = IndexAtOrBefore(timecode);
            if (ix < 0)
                return ((KeyframePointColor)Keyframes[0]).Value.Clone();
            KeyframePointColor k0 = (KeyframePointColor)Keyframes[ix];
            if (ix == Keyframes.Count - 1 || k0.Interpolation == InterpolationType.Hold)
                return k0.Value.Clone();
            KeyframePointColor k1 = (KeyframePointColor)Keyframes[ix + 1];
            if (k1.TimeCode == k0.TimeCode)
                return k1.Value.Clone();
            double t = (double)(timecode - k0.TimeCode) / (k1.TimeCode - k0.TimeCode);
            return new ColorValue(k0.Value.R + t * (k1.Value.R - k0.Value.R), k0.Value.G + t * (k1.Value.G - k0.Value.G),
                                  k0.Value.B + t * (k1.Value.B - k0.Value.B), k0.Value.A + t * (k1.Value.A - k0.Value.A));
        }

        public override KeyframePoint CreateKeyframe(long timecode)
        {
            return new KeyframePointColor(this, timecode, GetValueAt(timecode));
        }
    }

    public class AutomationParameterString : AutomationParameter
    {
        public OFXParam.StringTypeEnum SubType = OFXParam.StringTypeEnum.SingleLine;
        public string Default = "";

        public AutomationParameterString(string name) : base(name, ParamTypeEnum.String)
        {
        }

        public override KeyframePoint CreateKeyframe(long timecode)
        {
            int ix = IndexAtOrBefore(timecode);
            string value = (Keyframes.Count == 0) ? Default : ((KeyframePointString)Keyframes[Math.Max(ix, 0)]).Value;
            return new KeyframePointString(this, timecode, value);
        }
    }

    /// <summary>
    /// Keyframe of a group row: marks a time at which the group's children have keyframes.
    /// </summary>
    public class KeyframePointGroup : KeyframePoint
    {
        public KeyframePointGroup(AutomationParameter owner, long timecode) : base(owner, timecode)
        {
        }
    }

    /// <summary>
    /// A multi-dimensional lane shown as a row of its own with one child row per dimension when
    /// expanded. Adding or deleting a keyframe on the group does the same on every child at that
    /// time.
    /// </summary>
    public class AutomationParameterGroup : AutomationParameter
    {
        public bool Expanded = false;
        public List<AutomationParameter> Children = new List<AutomationParameter>();

        public AutomationParameterGroup(string name, ParamTypeEnum type) : base(name, type)
        {
        }

        public void AddChild(AutomationParameter child)
        {
            child.Parent = this;
            child.Subparameter = true;
            child.VariableID = VariableID;
            child.VariableSubIndex = Children.Count;
            Children.Add(child);
        }

        public override KeyframePoint CreateKeyframe(long timecode)
        {
            return new KeyframePointGroup(this, timecode);
        }

        public override KeyframePoint AddKeyframe(long timecode)
        {
            foreach (AutomationParameter child in Children)
                child.AddKeyframe(timecode);
            return base.AddKeyframe(timecode);
        }

        public override void DeleteKeyframe(KeyframePoint key)
        {
            foreach (AutomationParameter child in Children)
            {
                KeyframePoint ck = child.GetKeyframeAt(key.TimeCode);
                if (ck != null)
                    child.DeleteKeyframe(ck);
            }
            base.DeleteKeyframe(key);
        }
    }

    /// <summary>
    /// The automation of one effect: its lanes in order. UpdateKeyframeTiming orders keyframes
    /// again after a move; UpdateKeyframes does that and tells the listeners.
    /// </summary>
    public class AutomationParameterSet
    {
        public List<AutomationParameter> Parameters = new List<AutomationParameter>();

        public delegate void KeyframesChangedDelegate(AutomationParameterSet sender, bool updateview);
        public event KeyframesChangedDelegate KeyframesChanged;

        public void Add(AutomationParameter param)
        {
            param.VariableID = Parameters.Count;
            Parameters.Add(param);
            AutomationParameterGroup group = param as AutomationParameterGroup;
            if (group != null)
                foreach (AutomationParameter child in group.Children)
                    child.VariableID = param.VariableID;
        }

        public IEnumerable<AutomationParameter> AllParameters()
        {
            foreach (AutomationParameter p in Parameters)
            {
                yield return p;
                AutomationParameterGroup group = p as AutomationParameterGroup;
                if (group != null)
                    foreach (AutomationParameter c in group.Children)
                        yield return c;
            }
        }

        public void UpdateKeyframeTiming()
        {
            foreach (AutomationParameter p in AllParameters())
                p.SortKeyframes();
        }

        public void UpdateKeyframes(bool updateview)
        {
            UpdateKeyframeTiming();
            if (KeyframesChanged != null)
                KeyframesChanged(this, updateview);
        }
    }
}
