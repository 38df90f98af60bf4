/*
 * Contract for handlers that attach to a DomainManager and receive XML command elements.
 */
using System.Xml;

namespace Sony.Vegas
{
    public interface IXmlMessageHandler
    {
        void Attach(DomainManager manager);
        void Detach(DomainManager manager);
        void MessageReceived(XmlElement cmdElt);
    }
}
