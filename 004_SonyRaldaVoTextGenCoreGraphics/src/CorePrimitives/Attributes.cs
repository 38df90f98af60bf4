using System;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// Marks a property as an editable parameter. DisplayName is a display string key (see
    /// ResManager.GetDisplayString); Order sorts the parameters of one object; Category groups
    /// them; Tags hold space or comma separated tags such as "Debug".
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class DisplayAttribute : Attribute
    {
        private string displayName;
        private int order;
        private string category;
        private string tags;
        private bool generateEditor = true;
        private string activationBinding;
        private string listItemActivationBinding;

        public DisplayAttribute(string displayName)
            : this(displayName, 0)
        {
        }

        public DisplayAttribute(string displayName, int order)
        {
            this.displayName = displayName;
            this.order = order;
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        public int Order
        {
            get { return order; }
            set { order = value; }
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public string Tags
        {
            get { return tags; }
            set { tags = value; }
        }

        public bool GenerateEditor
        {
            get { return generateEditor; }
            set { generateEditor = value; }
        }

        /// <summary>
        /// Binding, relative to the property's value, of the bool that switches it on and off.
        /// </summary>
        public string ActivationBinding
        {
            get { return activationBinding; }
            set { activationBinding = value; }
        }

        /// <summary>
        /// Binding, relative to the list item, of the property that activates the item.
        /// </summary>
        public string ListItemActivationBinding
        {
            get { return listItemActivationBinding; }
            set { listItemActivationBinding = value; }
        }
    }

    /// <summary>
    /// The range of a numeric parameter. The shown value is (value + DisplayOffset) * DisplayScaler,
    /// so 0..1 with a scaler of 100 shows as a percentage.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class NumberAttribute : Attribute
    {
        public enum NumericCategory
        {
            Normal,
            Slider,
            Linear,
            Angle,
            DegreeMeasurement,
            NegativeToPositive
        }

        private double minVal;
        private double maxVal;
        private double step;
        private double displayOffset;
        private double displayScaler = 1.0;
        private NumericCategory category = NumericCategory.Normal;
        private double quantum;
        private int decimalDigits = -1;

        public NumberAttribute(double minVal, double maxVal)
            : this(minVal, maxVal, 0.0)
        {
        }

        public NumberAttribute(double minVal, double maxVal, double step)
            : this(minVal, maxVal, step, 0.0, 1.0)
        {
        }

        public NumberAttribute(double minVal, double maxVal, double step, double displayOffset, double displayScaler)
            : this(minVal, maxVal, step, displayOffset, displayScaler, NumericCategory.Normal)
        {
        }

        public NumberAttribute(double minVal, double maxVal, double step, double displayOffset, double displayScaler, NumericCategory category)
        {
            this.minVal = minVal;
            this.maxVal = maxVal;
            this.step = step;
            this.displayOffset = displayOffset;
            this.displayScaler = displayScaler;
            this.category = category;
        }

        public double MinVal
        {
            get { return minVal; }
        }

        public double MaxVal
        {
            get { return maxVal; }
        }

        public double Step
        {
            get { return step; }
        }

        public double DisplayOffset
        {
            get { return displayOffset; }
            set { displayOffset = value; }
        }

        public double DisplayScaler
        {
            get { return displayScaler; }
            set { displayScaler = value; }
        }

        public NumericCategory Category
        {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// When above 0, values and interpolation move in steps of this size.
        /// </summary>
        public double Quantum
        {
            get { return quantum; }
            set { quantum = value; }
        }

        /// <summary>
        /// Digits shown after the decimal point; -1 leaves it to the editor.
        /// </summary>
        public int DecimalDigits
        {
            get { return decimalDigits; }
            set { decimalDigits = value; }
        }
    }

    /// <summary>
    /// A string parameter chosen from a list. With RelativeBinding the list is the dictionary found
    /// at Binding on the same object (keys are the values, values are their display text).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class StringListAttribute : Attribute
    {
        public enum StringListCategory
        {
            Fixed,
            RelativeBinding
        }

        private StringListCategory category;
        private string binding;

        public StringListAttribute(StringListCategory category, string binding)
        {
            this.category = category;
            this.binding = binding;
        }

        public StringListCategory Category
        {
            get { return category; }
        }

        public string Binding
        {
            get { return binding; }
        }
    }

    /// <summary>
    /// Marks a property whose change also modifies its peers on the same object, so an editor
    /// refreshes them all.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class PeerModifierAttribute : Attribute
    {
        public PeerModifierAttribute()
        {
        }
    }

    /// <summary>
    /// Objects that fill in missing parts before they are shown in an editor.
    /// </summary>
    public interface IPrepareForDisplay
    {
        void Prepare();
    }

    /// <summary>
    /// Objects that rebuild their state after SerializerCache.Deserialize has read them.
    /// </summary>
    public interface IPostDeserialize
    {
        void PostDeserialize();
    }
}
