/*
 * Wraps a GradientRow of XmlColorFloat points keyed by position, together with an enabled flag,
 * and converts the row into a LinearGradientNode whose stops follow the row's key order.
 */
using System;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;
using WmgRow = Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class GradientProperty : ICloneable
    {
        public GradientProperty() {
        }

        /// <summary>
        /// True seeds two opaque points, at 0 and at 1; false leaves the row empty.
        /// </summary>
        public GradientProperty(bool addDefaultGradient) {

            if (addDefaultGradient) {
                gradient.AddPoint(0, XmlColorFloat.FromArgb(255, 250, 250, 240));
                gradient.AddPoint(1, XmlColorFloat.FromArgb(255, 237, 118, 39));
            }
        }

        /// <summary>
        /// Clones the gradient property using XML serialization.
        /// </summary>
        /// <returns>clone</returns>
        public GradientProperty Clone() {
            return (GradientProperty)SerializerCache.CloneUsingXmlSerialization(this);

        }
        object ICloneable.Clone() {
            return this.Clone();
        }

        public bool Enabled {
            set { enabled = value; }
            get { return enabled; }
        }

        [Display("")]
        public GradientRow Gradient {
            set { gradient = value; }
            get { return gradient; }
        }

        /// <summary>
        /// Each point becomes a stop at its key with its XmlColor, and every value must be an
        /// XmlColorFloat. The node keeps the LinearGradientNode defaults for endpoints, coordinate
        /// space and tiling.
        /// </summary>
        public GradientNode CreateGradientNode() {
            LinearGradientNode newGradNode = new LinearGradientNode();

            foreach (var c in this.Gradient.Points) {
                XmlColorFloat args = (XmlColorFloat)c.Value;
                newGradNode.Stops.Add(new GradientStop((float)c.Key, args.XmlColor));
            }

            return newGradNode;
        }

        /// <summary>
        /// Defaults to false, including for the seeded constructor.
        /// </summary>
        private bool enabled;
        private GradientRow gradient = new GradientRow();

    }
}
