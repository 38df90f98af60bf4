using System;
using System.Globalization;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.Layout
{
	/// <summary>
	/// LayoutValue represents a number with a unit of measure for instance 10px, or 50%
	/// </summary>
	public class LayoutValue: ICloneable
	{
		#region fields
		/// <summary>
		/// the absolute value of this layout value
		/// </summary>
		private double val;

		/// <summary>
		/// the unit type of this layout value
		/// </summary>
		private UnitType type;

		/// <summary>
		/// the offset value from the absolute value of the layout value
		/// </summary>
		private double offset=0;

		/// <summary>
		/// the unit type of the offset value
		/// </summary>
		private UnitType offsetType=UnitType.Pixel;

		#endregion fields

		/// <summary>
		/// initializes a new instance of the LayoutValue class.
		/// </summary>
		public LayoutValue()
		{
		}

		/// <summary>
		/// initializes a new instance of the LayoutValue class and set the value and unit properties.
		/// </summary>
		/// <param name="val">value</param>
		/// <param name="type">unit type.</param>
		public LayoutValue(double val, UnitType type)
		{
			this.val = val;
			this.type = type;
		}

		/// <summary>
		/// initializes a new instance of the LayoutValue class and set the value, unit, offset and offset unit properties.
		/// </summary>
		/// <param name="val">value</param>
		/// <param name="type">unit type.</param>
		/// <param name="offset">offset value</param>
		/// <param name="offsetType">offset unit type.</param>
		public LayoutValue(double val, UnitType type, double offset, UnitType offsetType)
		{
			this.val = val;
			this.type = type;
			this.offset = offset;
			this.OffsetType = offsetType;
		}

		public LayoutValue Clone()
		{
			// Copies all four fields, so unit and offset survive the clone.
			LayoutValue lv=new LayoutValue(this.val,this.type,this.offset,this.offsetType);
			return lv;
		}


		#region System.ICloneable Members

		object System.ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion
		
		/// <summary>
		/// the unit of measure for the value.
		/// </summary>
		public enum UnitType 
		{
			/// <summary>
			/// indicates the value it represents is measured in pixels
			/// </summary>
			Pixel,

			/// <summary>
			/// indicates the value it represents is measured in font em
			/// </summary>
			Em,

			/// <summary>
			/// indicates the value it represents is measured in Percent of a referenced dimensions
			/// </summary>
			Percent
		};


#region private methods
		private static string toString(double val, UnitType type)
		{
			switch(type)
			{
			case UnitType.Em:
				return val.ToString(CultureInfo.InvariantCulture)+"em";
			case UnitType.Percent:
				// Percent values are held as fractions, so 0.5 is written as "50%"; fromString
				// divides by 100 again when reading.
				double per=val*100;
				return per.ToString(CultureInfo.InvariantCulture)+"%";
			case UnitType.Pixel:
			default:
		    return val.ToString(CultureInfo.InvariantCulture)+"px";
			}
		}

		
		private static double fromString(string str, out UnitType unit)
		{
			// Units match regardless of case and surrounding spaces; text without a unit suffix is
			// read as pixels.
			string currStr=str.ToLower().Trim();
			double multiplyer=1;
			unit = UnitType.Pixel;
		
			if (currStr.EndsWith("%"))
			{
				unit =UnitType.Percent;
				multiplyer = 0.01;
				// Keeps the text before the first "%", so "50%" parses as 50 and then scales to
				// 0.5.
				currStr = currStr.Substring(0,currStr.IndexOf("%"));
			}
			else if (currStr.EndsWith("em"))
			{
				unit = UnitType.Em;
				currStr = currStr.Substring(0,currStr.IndexOf("em"));
			}
			else if (currStr.EndsWith("px"))
			{
				unit = UnitType.Pixel;
				currStr = currStr.Substring(0,currStr.IndexOf("px"));
			}
			
			double retValue=0;
			try
			{
				// A bad number makes double.Parse throw FormatException, and null input fails
				// earlier at ToLower; nothing is set to a default.
				retValue=(double.Parse(currStr, CultureInfo.InvariantCulture)*multiplyer);
			}
			catch(Exception e)
			{
				throw e;
			}
			
			return retValue;
			
		}
		#endregion private methods
		#region properties
		//string representing the offset property.
		//this is used for xml serialization
		/// <summary>
		/// property used for XMLSerialization
		/// </summary>
		[XmlAttribute("offset",DataType="")]
		public string _offset
		{
			get
			{
				return LayoutValue.toString(this.offset, this.offsetType);
			}
			set
			{
				// Parses straight into offsetType, so the XML attribute sets both the offset
				// amount and its unit.
				this.offset=LayoutValue.fromString(value,out offsetType);
			}
		}

		/// <summary>
		/// gets or sets the value and its unit of measure as a string, for instance 10px or 50%.
		/// property used for XMLSerialization
		/// </summary>
		[XmlText()]
		public string _valuestring
		{
			get
			{
				return toString(this.val, this.type);
			}
			set
			{
				// The element text sets both value and unit, so "2em" gives val 2 with type Em.
				this.val=fromString(value, out type);
			}
		}
		
		/// <summary>
		/// gets or sets the unit of mesure for the LayoutValue
		/// </summary>
		/// 
		/// <!--<property name="Type">-->
		/// <value>
		/// Specifies the type of the value as a <see cref="UnitType"/> enumeration value.
		/// </value>
		/// <!--</property>-->
		[XmlIgnore()]
		public UnitType Type 
		{
			get{return this.type;}
			set{this.type = value;}
		}
		
		/// <summary>
		/// gets or sets the value
		/// </summary>
		/// 
		/// <!--<property name="Value">-->
		/// <value>
		/// Specifies the value, as a double.
		/// </value>
		/// <!--</property>-->
		[XmlIgnore()]
		public double Value
		{
			get{return this.val;}
			set{this.val = value;}
		}
		
		/// <summary>
		/// gets or sets the offset Type(unit of measure) for the LayoutValue's offset value.
		/// </summary>
		/// 
		/// <!--<property name="Type">-->
		/// <value>
		/// Specifies the type of the value as a <see cref="UnitType"/> enumeration value.
		/// </value>
		/// <!--</property>-->
		[XmlIgnore()]
		public UnitType OffsetType 
		{
			get{return this.offsetType;}
			set{this.offsetType = value;}
		}

		/// <summary>
		/// gets or sets the offset value of the LayoutValue
		/// </summary>
		/// <!--<property name="Value">-->
		/// <value>
		/// Specifies the offset value, as a double.
		/// </value>
		/// <!--</property>-->
		[XmlIgnore()]
		public double Offset
		{
			get{return this.offset;}
			set{this.offset = value;}
		}

		#endregion // properties--------------------------------------------------------------

		private static double getValue(double val, UnitType type,UnitType targetType, double unitEmInPixels, double dimension)
		{
			double targetValue=0;
			switch(targetType)
			{
			case UnitType.Pixel:
				switch (type)
				{
				case UnitType.Pixel:
					targetValue=val;
					break;
				// An infinite reference stays infinite instead of becoming NaN when val is 0; e.g.
				// 0.25 of 800 gives 200 px.
				case UnitType.Percent:
					//an infinite reference dimension is returned as is
					if (double.IsInfinity(dimension))
						targetValue = dimension;
					else
						targetValue = val*dimension;
					break;
				case UnitType.Em:
					
					targetValue=val*unitEmInPixels;
					break;
				}
				break;
			case UnitType.Percent:
				switch (type)
				{
				case UnitType.Pixel:
					// Converting to percent divides by the reference dimension, so a zero
					// dimension throws instead of giving infinity.
					if (Math.Abs(dimension) <= double.Epsilon)
						throw new System.DivideByZeroException("layout value:pixel");
					if (double.IsInfinity(dimension))
						targetValue = 0;
					else
						targetValue = val / dimension;
					break;
				case UnitType.Percent:
					targetValue = val;
					break;
				case UnitType.Em:
					if (Math.Abs(dimension) <= double.Epsilon)
						throw new System.DivideByZeroException("layout value:em");
					if (double.IsInfinity(dimension))
						targetValue = 0;
					else
						targetValue = (val * unitEmInPixels) / dimension;
						break;	
				}
				break;
			case UnitType.Em:
				switch (type)
				{
				case UnitType.Pixel:
					if (Math.Abs(unitEmInPixels) <= double.Epsilon)
						throw new System.DivideByZeroException("layout value:em in pix");
					targetValue= val/unitEmInPixels;
					break;
				case UnitType.Percent:
					if (Math.Abs(unitEmInPixels) <= double.Epsilon)
						throw new System.DivideByZeroException("layout value:em in pix");					
					// For example 0.5 of a 400 px dimension with a 20 px em gives 10 em.
					targetValue=val*dimension/unitEmInPixels;
					break;
				case UnitType.Em:
					targetValue=val;
					break;
				}
				break;
			}
			
			
			return targetValue;
		}

		
		/// <summary>
		/// gets the LayoutValue's absolute value in the specified target unit of measure
		/// </summary>
		/// <!--<method name="GetValue">-->
		/// <returns>
		/// The converted value.
		/// </returns>
		/// <param name="targetType">
		/// The target unit of dimension. A <see cref="UnitType"/> enumeration value.
		/// </param>
		/// <param name="unitEmInPixels">
		/// The height of the font in pixels.
		/// </param>
		/// <param name="dimension">
		/// The dimension value to convert from percentage to pixels of em to pixels.
		/// </param>
		/// <!--</method>-->
		public double GetValue(UnitType targetType, double unitEmInPixels, double dimension)
		{
			// The result is the value plus the offset, each converted on its own: 50% plus 4 px
			// over 200 px gives 104 px.
			return LayoutValue.getValue(this.val,this.type,targetType,unitEmInPixels,dimension)+LayoutValue.getValue(this.offset,this.offsetType,targetType,unitEmInPixels,dimension);		
		}
	}

	
}
