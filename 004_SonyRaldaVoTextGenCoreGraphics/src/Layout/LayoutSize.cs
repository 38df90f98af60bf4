using System;
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CoreGraphics.Layout
{
	/// <summary>
	/// The LayoutSize defines the size of an object in a layout document.
	/// specifies the size of text, or the size of the layout rectangle for instance.
	/// if layout rectangle width and height are set to NULL (by default), the rectangle takes the size of its content.
	/// </summary>
	public class LayoutSize :ICloneable
	{
		#region fields
		
		/// <summary>
		/// layout width
		/// </summary>
		private LayoutValue lvWidth;

		/// <summary>
		/// layout Height
		/// </summary>
		private LayoutValue lvHeight;
		
		#endregion fields
		
		/// <summary>
		/// creates a new layout size object.
		/// </summary>
		public LayoutSize()
		{
		}
		
		/// <summary>
		/// creates a new layout size object with tge specified values and type.
		/// </summary>
		/// <param name="width">width value</param>
		/// <param name="height">height value</param>
		/// <param name="type">unit type of both values</param>
		public LayoutSize(double width, double height, LayoutValue.UnitType type)
		{
			// Both values get the same unit; the offset stays 0 px.
			this.lvWidth = new LayoutValue(width,type);
			this.lvHeight = new LayoutValue(height,type);
		}

		public LayoutSize Clone()
		{
			LayoutSize ls=new LayoutSize();
			// Each LayoutValue is cloned, so the copy does not share values with this size; null
			// stays null.
			ls.lvWidth=(this.lvWidth==null?null:this.lvWidth.Clone());
			ls.lvHeight=(this.lvHeight==null?null:this.lvHeight.Clone());
			return ls;
		}


		#region System.ICloneable Members

		object System.ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion

		#region properties
		
		/// <summary>
		/// Specifies the width of this object.
		/// </summary>
		[XmlElement(ElementName="width",IsNullable=true)]
			public LayoutValue Width
		{
			get{return this.lvWidth;}
			set{this.lvWidth = value;}
		}
			
			
			/// <summary>
			/// Specifies the height of this object.
			/// </summary>
			[XmlElement(ElementName="height",IsNullable=true)]
			public LayoutValue Height
		{
			get{return this.lvHeight;}
			set{this.lvHeight = value;}
		}
		
		#endregion properties
	}

}
