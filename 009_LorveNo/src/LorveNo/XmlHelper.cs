/*
 * Static helpers that create a named child element in the parent's own document, append it, and
 * set its text from a typed value. Every typed method passes its value through ChildString.
 * Numbers use the invariant culture, so 1234.5 is written as "1234.5" under any locale.
 */
#region

using System.Globalization;
using System.Xml;

#endregion

namespace LorveNo
{
    public class XmlHelper
    {
        #region Private Constructors

        /// <summary>
        /// Private, so the class is used only through its static methods.
        /// </summary>
        private XmlHelper()
        {
        }

        #endregion

        #region Public Methods and Operators

        public static XmlElement ChildBoolean(XmlElement parent, string childName, bool childValue)
        {
            // bool.ToString returns "True" or "False", which is upper-cased here to "TRUE" or
            // "FALSE".
            return ChildString(parent, childName, childValue.ToString().ToUpper());
        }

        public static XmlElement ChildDouble(XmlElement parent, string childName, double childValue)
        {
            return ChildString(parent, childName, childValue.ToString(myNumberFormat));
        }

        public static XmlElement ChildSingle(XmlElement parent, string childName, float childValue)
        {
            return ChildString(parent, childName, childValue.ToString(myNumberFormat));
        }

        public static XmlElement ChildInt64(XmlElement parent, string childName, long childValue)
        {
            return ChildString(parent, childName, childValue.ToString(myNumberFormat));
        }

        public static XmlElement ChildInt32(XmlElement parent, string childName, int childValue)
        {
            return ChildString(parent, childName, childValue.ToString(myNumberFormat));
        }

        public static XmlElement ChildUInt32(XmlElement parent, string childName, uint childValue)
        {
            return ChildString(parent, childName, childValue.ToString(myNumberFormat));
        }

        public static XmlElement ChildLong(XmlElement parent, string childName, long childValue)
        {
            return ChildString(parent, childName, childValue.ToString(myNumberFormat));
        }

        /// <summary>
        /// Uses the object's own ToString, which may depend on the current culture; a null value
        /// throws NullReferenceException before any element is created.
        /// </summary>
        public static XmlElement ChildObject(XmlElement parent, string childName, object childValue)
        {
            return ChildString(parent, childName, childValue.ToString());
        }

        public static XmlElement ChildString(XmlElement parent, string childName, string childValue)
        {
            // Creating the element through parent.OwnerDocument puts it in the same document, so
            // AppendChild accepts it.
            XmlElement child = parent.OwnerDocument.CreateElement(childName);
            parent.AppendChild(child);
            // A null value leaves the element empty, which is how AddChild creates bare elements.
            if (childValue != null)
            {
                child.InnerText = childValue.ToString();
            }
            return child;
        }

        public static XmlElement AddChild(XmlElement parent, string childName)
        {
            return ChildString(parent, childName, null);
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// Shared by every numeric helper: a '.' decimal point and no group separators, whatever
        /// the current culture.
        /// </summary>
        private static NumberFormatInfo myNumberFormat = NumberFormatInfo.InvariantInfo;

        #endregion
    }
}
