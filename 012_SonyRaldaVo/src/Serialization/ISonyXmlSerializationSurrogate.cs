using System;
using System.Xml;

namespace Sony.RaldaVo.Serialization
{
	/// <summary>
	/// Writes and reads one type in place of SonyXmlSerializer's own field walk.
	/// </summary>
	public interface ISonyXmlSerializationSurrogate
	{
		void WriteXml(XmlWriter writer, Type type, object obj);
		object ReadXml(XmlReader reader, Type type);
	}
}
