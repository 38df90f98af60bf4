/*
 * Declares a managed contract for converting objects to and from XML elements.
 */
using System.Xml;

namespace Sony.RaldaVo
{
	public interface IObjectSerializer
	{
		object FromXml(XmlElement elt);
		void ToXml(XmlDocument doc, XmlElement elt, object value);
	}
}
