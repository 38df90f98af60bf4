using System;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// Marks a field or property that a style may set; Name is the style property's name, as in
    /// "button-width".
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class StylePropertyAttribute : Attribute
    {
        public string Name;

        public StylePropertyAttribute(string name)
        {
            Name = name;
        }
    }
}
