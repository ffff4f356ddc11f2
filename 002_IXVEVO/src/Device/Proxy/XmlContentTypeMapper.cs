/*
 * For Mono: its web message encoder reads only application/xml bodies as XML, so the REST
 * binding maps every content type of a request to XML, as the text encoder reads them elsewhere.
 */
using System.ServiceModel.Channels;

namespace IXVEVO.Device.Proxy
{
    internal class XmlContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Xml;
        }
    }
}
