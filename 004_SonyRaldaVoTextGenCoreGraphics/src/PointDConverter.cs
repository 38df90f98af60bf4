/*
 * Lets the component model build a PointD from text such as "1.5,2" by passing the string to
 * PointD's point-string setter; every other source type goes to the base TypeConverter.
 */
using System;
using System.Xml.Serialization;
using System.Globalization;
using System.ComponentModel;

using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public class PointDConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string)) 
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object   ConvertFrom(
           ITypeDescriptorContext context, 
           CultureInfo            culture, 
           object                 value)
        {
            // The culture argument is not used; parsing always uses the invariant culture of the
            // point-string setter.
            if (value is string)
                return new PointD() { _pointstring = (string) value };
            return base.ConvertFrom(context, culture, value);
        }
    }
}
