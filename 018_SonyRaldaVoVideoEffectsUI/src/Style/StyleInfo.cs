using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// One set of style properties, parsed from CSS-like text: "name: value; name: value;".
    /// Names are compared without regard to case.
    /// </summary>
    public class StyleInfo
    {
        public Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public StyleInfo()
        {
        }

        public StyleInfo(string styletext)
        {
            Parse(styletext);
        }

        /// <summary>
        /// Adds the declarations of the text; a name given again replaces the earlier value.
        /// </summary>
        public void Parse(string styletext)
        {
            if (styletext == null)
                return;
            foreach (string decl in styletext.Split(';'))
            {
                int colon = decl.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = decl.Substring(0, colon).Trim();
                string value = decl.Substring(colon + 1).Trim();
                if (name.Length > 0)
                    Properties[name] = value;
            }
        }

        /// <summary>
        /// Copies every property of other over this one's.
        /// </summary>
        public void Merge(StyleInfo other)
        {
            if (other == null)
                return;
            foreach (KeyValuePair<string, string> kv in other.Properties)
                Properties[kv.Key] = kv.Value;
        }

        public bool Contains(string name)
        {
            return Properties.ContainsKey(name);
        }

        /// <summary>
        /// The value of the property, or null when the style does not set it.
        /// </summary>
        public string GetValue(string name)
        {
            string value;
            return Properties.TryGetValue(name, out value) ? value : null;
        }
    }
}
