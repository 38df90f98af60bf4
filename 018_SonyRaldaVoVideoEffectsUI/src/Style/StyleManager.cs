using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// Holds a style sheet of rules "selector { name: value; ... }" and hands each component the
    /// style for its name. A selector is a component name ("zoomslider"), an id ("#colorwheel")
    /// or both ("slider2d#colorwheel"); for one object they apply in that order, so the more
    /// specific rule wins.
    /// </summary>
    public class StyleManager
    {
        private Dictionary<string, StyleInfo> m_Rules = new Dictionary<string, StyleInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The look the controls have when the host supplies no style sheet of its own.
        /// </summary>
        public const string DefaultStyleSheet =
            "slider { track-width: 6; thumb-width: 9; }" +
            "slider_track { background-color: #808080; border-color: #404040; }" +
            "slider_thumb { background-color: #e0e0e0; border-color: #202020; shape: roundedrect; corner-radius: 2; }" +
            "slider2d { thumb-size: 9; }" +
            "slider2d_background { background-color: #707070; border-color: #303030; }" +
            "slider2d_thumb { background-color: transparent; border-color: white; shape: ellipse; border-width: 2; }" +
            "button { }" +
            "button_background { background-color: #d0d0d0; border-color: #606060; shape: roundedrect; corner-radius: 3; }" +
            "button_hover { background-color: #e8e8e8; border-color: #3070c0; shape: roundedrect; corner-radius: 3; }" +
            "button_pressed { background-color: #a8a8a8; border-color: #204080; shape: roundedrect; corner-radius: 3; }" +
            "zoomslider { button-width: 18; button-margin: 1; dragger-width: 8; scaler-width: 8; }" +
            "zoomslider_component { background-color: #c8c8c8; }" +
            "zoomslider_component_hover { background-color: #e0e0e0; }" +
            "zoomslider_component_pressed { background-color: #a0a0a0; }" +
            "zoomslider_leftbutton { glyph: left; }" +
            "zoomslider_rightbutton { glyph: right; }" +
            "zoomslider_zoominbutton { glyph: plus; }" +
            "zoomslider_zoomoutbutton { glyph: minus; }" +
            "zoomslider_zoomdraggerbutton { glyph: grip; }" +
            "colorswatch { marker-width: 12; swatch-margin: 3; }" +
            "colorswatch_marker { glyph: down; }";

        public StyleManager()
        {
            LoadStyleSheet(DefaultStyleSheet);
        }

        public StyleManager(string stylesheet) : this()
        {
            LoadStyleSheet(stylesheet);
        }

        /// <summary>
        /// Adds the rules of a style sheet; declarations for a selector already known are merged
        /// into it, later ones replacing earlier ones.
        /// </summary>
        public void LoadStyleSheet(string stylesheet)
        {
            if (stylesheet == null)
                return;
            int pos = 0;
            while (pos < stylesheet.Length)
            {
                int open = stylesheet.IndexOf('{', pos);
                if (open < 0)
                    break;
                int close = stylesheet.IndexOf('}', open);
                if (close < 0)
                    break;
                string selectors = stylesheet.Substring(pos, open - pos);
                string body = stylesheet.Substring(open + 1, close - open - 1);
                foreach (string sel in selectors.Split(','))
                {
                    string s = sel.Trim();
                    if (s.Length == 0)
                        continue;
                    StyleInfo si;
                    if (!m_Rules.TryGetValue(s, out si))
                    {
                        si = new StyleInfo();
                        m_Rules[s] = si;
                    }
                    si.Parse(body);
                }
                pos = close + 1;
            }
        }

        /// <summary>
        /// The style for a component with the given id: the component's rule, then the id's, then
        /// the rule naming both. An id or name may be null.
        /// </summary>
        public StyleInfo GetStyle(string id, string componentname)
        {
            StyleInfo result = new StyleInfo();
            StyleInfo si;
            if (componentname != null && m_Rules.TryGetValue(componentname, out si))
                result.Merge(si);
            if (!String.IsNullOrEmpty(id))
            {
                if (m_Rules.TryGetValue("#" + id, out si))
                    result.Merge(si);
                if (componentname != null && m_Rules.TryGetValue(componentname + "#" + id, out si))
                    result.Merge(si);
            }
            return result;
        }

        /// <summary>
        /// Gives each object the style for its ComponentName under the id.
        /// </summary>
        public void ApplyStyle(string id, params IStylableObject[] objects)
        {
            foreach (IStylableObject obj in objects)
            {
                if (obj != null)
                    obj.SetStyle(GetStyle(id, obj.ComponentName));
            }
        }

        /// <summary>
        /// Sets every field and property of obj that carries a StyleProperty attribute and whose
        /// name the style sets. Values that do not convert to the member's type are skipped.
        /// </summary>
        public static void ApplyStyleToObject(StyleInfo style, object obj)
        {
            if (style == null || obj == null)
                return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo fi in t.GetFields(flags | BindingFlags.DeclaredOnly))
                {
                    StylePropertyAttribute attr = (StylePropertyAttribute)Attribute.GetCustomAttribute(fi, typeof(StylePropertyAttribute));
                    if (attr == null || !style.Contains(attr.Name))
                        continue;
                    object value;
                    if (TryConvert(style.GetValue(attr.Name), fi.FieldType, out value))
                        fi.SetValue(obj, value);
                }
                foreach (PropertyInfo pi in t.GetProperties(flags | BindingFlags.DeclaredOnly))
                {
                    StylePropertyAttribute attr = (StylePropertyAttribute)Attribute.GetCustomAttribute(pi, typeof(StylePropertyAttribute));
                    if (attr == null || !pi.CanWrite || !style.Contains(attr.Name))
                        continue;
                    object value;
                    if (TryConvert(style.GetValue(attr.Name), pi.PropertyType, out value))
                        pi.SetValue(obj, value, null);
                }
            }
        }

        /// <summary>
        /// Converts a style value to the member type: numbers may carry a "px" suffix, colours are
        /// names, #rrggbb or "transparent", enums are matched without case or dashes.
        /// </summary>
        public static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            if (text == null)
                return false;
            string s = text.Trim();
            try
            {
                if (type == typeof(string))
                {
                    value = s;
                    return true;
                }
                if (s.EndsWith("px", StringComparison.OrdinalIgnoreCase))
                    s = s.Substring(0, s.Length - 2).Trim();
                if (type == typeof(Color))
                {
                    value = ParseColor(s);
                    return true;
                }
                if (type.IsEnum)
                {
                    value = Enum.Parse(type, s.Replace("-", ""), true);
                    return true;
                }
                if (type == typeof(bool))
                {
                    value = (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("yes", StringComparison.OrdinalIgnoreCase));
                    return true;
                }
                if (type == typeof(int) || type == typeof(float) || type == typeof(double) || type == typeof(long))
                {
                    value = Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                    return true;
                }
                TypeConverter tc = TypeDescriptor.GetConverter(type);
                if (tc != null && tc.CanConvertFrom(typeof(string)))
                {
                    value = tc.ConvertFromInvariantString(s);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static Color ParseColor(string s)
        {
            if (s.Equals("transparent", StringComparison.OrdinalIgnoreCase) || s.Equals("none", StringComparison.OrdinalIgnoreCase))
                return Color.Transparent;
            return ColorTranslator.FromHtml(s);
        }
    }
}
