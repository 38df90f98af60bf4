/*
 * One gradient color stop: an offset and an XmlColor, serialized as the offset and color
 * attributes.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class GradientStop
    {
        public GradientStop() {
        }

        public GradientStop(float offset, XmlColor color) {
            this.offset = offset;
            this.color = color;
        }

        [XmlAttribute("offset")]
        public float Offset {
            get { return offset; }
            set { offset = value; }
        }

        /// <summary>
        /// XML form of Color: reads and writes the string of the current color object, since Color
        /// itself is XmlIgnore'd.
        /// </summary>
        [XmlAttribute("color")]
        public String _colorstring {
            get {
                return color._colorstring;
            }
            set {
                color._colorstring = value;
            }
        }

        [XmlIgnore]
        public XmlColor Color {
            get {
                return color;
            }
            set {
                color = value;
            }
        }

        private float offset;
        /// <summary>
        /// Starts with all channels zero until set.
        /// </summary>
        private XmlColor color = XmlColor.FromArgb(0, 0, 0, 0);
    }
}
