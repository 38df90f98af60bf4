/*
 * Pairs a text node with a timeline row so the two can be serialized to XML, deep-copied and
 * restored together as one effect. A collection item wraps that effect with a description and a
 * preview segment value. After XML deserialization, PostDeserialize passes down from the
 * collection item to the effect, and then to the row and the node. Cloning follows the same chain,
 * and any part that is null stays null in the copy.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;


namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	public class MetaTextEffect : IPostDeserialize, ICloneable
	{
		MetaTextNode node;
		Timeline.Row 		row;
		public MetaTextEffect(MetaTextNode node, Timeline.Row row)
		{
			this.node = node;
			this.row = row;
		}
		
		public MetaTextEffect()
		{}
		
		[XmlElement("textnode", IsNullable=true)]
		public MetaTextNode TextNode {
			get {
				return node;
			}
			
			set {
				node = value;
			}
		}
		
		[XmlElement("automation")]
		public Timeline.Row TimelineRow {
		    get {
		      return row;
		    }
		    set {
		      row = value;
		    }
		}
		
		/// <summary>
		/// Returns the effect's XML form: it is serialized through SerializerCache into a memory
		/// stream, and the bytes are decoded as UTF-8.
		/// </summary>
		public override string ToString() {
		using (MemoryStream ms = new MemoryStream()) {
		SerializerCache.Serialize(this, ms);
		    
		  return Encoding.UTF8.GetString(ms.ToArray());
		  }
		}
		
		/// <summary>
		/// Calls the hook on the row first and then on the node. Either one is skipped when null,
		/// because a nullable XML element can leave it unset.
		/// </summary>
		public void PostDeserialize() {
		if (row != null)
		 row.PostDeserialize();
		if (node != null)
	   	node.PostDeserialize();
		
		}
		
		/// <summary>
		/// Each part is cloned on its own, so the copy shares no node or row with the original.
		/// </summary>
		public object Clone() {
		  return new MetaTextEffect(node != null ? 
		                            (MetaTextNode)node.Clone() : null, 
		                            row != null ? 
		                            row.Clone() : null);
		}
	}
	
	public class MetaTextCollectionItem : CollectionItem, IPostDeserialize
	{
		MetaTextEffect effect;
		double previewSegment = 1;
		
		public MetaTextCollectionItem()
		{
		}
		
		public MetaTextCollectionItem(MetaTextEffect effect, string description) {
			this.effect = effect;
			base.Description = description;
		}
		
		public MetaTextCollectionItem(MetaTextNode node, Timeline.Row row, string description) : this(new MetaTextEffect(node, row), description) {
		}
		
		[XmlElement("effect", IsNullable=true)]
		public MetaTextEffect Effect {
			get {
				return effect;
			}
			set {
				effect = value;
			}
		}
		
		/// <summary>
		/// DefaultValue 1.0 matches the field initializer, so XmlSerializer leaves the attribute
		/// out whenever the value is 1.
		/// </summary>
		[XmlAttribute("preview")]
		[System.ComponentModel.DefaultValue(1.0d)]
		public double PreviewSegment {
			get {
				return previewSegment;
			}
			
			set {
				previewSegment = value;
			}
		}
		
		public override bool ExposeAsText {
		 get {
		  return true;
		  }
		}
	
		public override object InnerItem {
			get {
			  return this.effect;
			}
		}

		/// <summary>
		/// The constructor does not take the preview segment, so it is copied separately after
		/// construction.
		/// </summary>
		public override object Clone() {
		  MetaTextCollectionItem copy = new MetaTextCollectionItem(
		          this.effect != null ? (MetaTextEffect)this.effect.Clone() : null,
		          this.Description);
		  copy.PreviewSegment = this.previewSegment;
		  return copy;
		}
		
		public void PostDeserialize() {
		if (effect != null)
		 effect.PostDeserialize();
		}

	}
}
