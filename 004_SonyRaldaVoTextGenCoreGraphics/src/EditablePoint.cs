/*
 * Wraps a PointD and raises Changed whenever X or Y is set to a different value, so an editor can
 * react to coordinate edits. X and Y are written to XML as the attributes "x" and "y", and the
 * PointD property itself is left out of XML.
 */
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;
namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public class EditablePoint
    {
        PointD pt;
        public delegate void ChangeHandler();
        public event ChangeHandler Changed;
        public EditablePoint(PointD pt)
        {
            this.pt = pt;
        }
        /// <summary>
        /// The struct field starts zeroed, so only the two coordinates need setting.
        /// </summary>
        public EditablePoint(double x, double y)
        {
            this.pt.X = x;
            this.pt.Y = y;
        }
        public EditablePoint()
        {
            this.pt.X = 0.0;
            this.pt.Y = 0.0;
        }
        [DisplayAttribute("_X", 0)]
        [NumberAttribute(-10.0, 10.0, 0.0)]
        [XmlAttribute("x")]
        public double X
        {
            get
            {
                return this.pt.X;
            }
            set
            {
                // Assigning the current value again raises nothing, so a handler runs only on a
                // real change.
                if (this.pt.X != value)
                {
                    this.pt.X = value;
                    if (this.Changed != null)
                        this.Changed();
                }

            }
        }
        [DisplayAttribute("_Y", 1)]
        [NumberAttribute(-10.0, 10.0, 0.0)]
        [XmlAttribute("y")]
        public double Y
        {
            get
            {
                return this.pt.Y;
            }
            set
            {
                if (this.pt.Y != value)
                {
                    this.pt.Y = value;
                    if (this.Changed != null)
                        this.Changed();
                }
            }
        }
        [XmlIgnore]
        public PointD PointD
        {
            get
            {
                return this.pt;
            }
            // Replaces both coordinates at once and raises no Changed event, unlike the X and Y
            // setters.
            set
            {
                this.pt = value;
            }
        }
    }
}
