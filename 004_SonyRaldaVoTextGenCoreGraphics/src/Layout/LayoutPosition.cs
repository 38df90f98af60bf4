using System;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;

namespace Sony.RaldaVo.TextGen.CoreGraphics.Layout
{
	/// <summary>
	/// positions within a container. 
	/// </summary>
	public class LayoutPosition : ICloneable
	{
		private LayoutValue lvX;
		private LayoutValue lvY;
		private PositionType type;
		
		public LayoutPosition()
		{
		}
		
		/// <summary>
		/// Stores the given values without copying them, so the caller and this position share the
		/// same LayoutValue objects.
		/// </summary>
		public LayoutPosition(LayoutValue x, LayoutValue y)
		{
			this.lvX = x;
			this.lvY = y;
		}
		
		public LayoutPosition Clone()
		{
			LayoutPosition lp=new LayoutPosition();
			// Copies X, Y and the Type of this position.
			lp.lvX=(this.lvX==null?null:this.lvX.Clone());
			lp.lvY=(this.lvY==null?null:this.lvY.Clone());
			lp.type=this.type;
			return lp;
		}


		#region System.ICloneable Members
		object System.ICloneable.Clone()
		{
			return this.Clone();
		}
		#endregion
		
		
				/// <summary>
		/// Specifies the x position of this object.
		/// </summary>
		[XmlElement(ElementName="x",IsNullable=true)]
			public LayoutValue X
			{
			get{return lvX;}
			set{lvX=value;}
			}


		/// <summary>
		/// Specifies the y position of this object.
		/// </summary>
		[XmlElement(ElementName="y",IsNullable=true)]
			public LayoutValue Y
			{
			get{return lvY;}
			set{lvY=value;}
			}


		/// <summary>
		/// Type of the position property.
		/// </summary>		
		[XmlAttribute("type", DataType="")]
			public PositionType Type
			{
			get{return type;}
			set{type=value;}
			}
		
		
		/// <summary>
		/// Type of the position
		/// </summary>
		public enum PositionType
		{
			/// <summary>
			/// default position
			/// </summary>
			Default,
				
			/// <summary>
			/// relative position
			/// </summary>
			Relative
		}
	}
}
