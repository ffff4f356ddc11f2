/*
 * For Mono: its text encoder cannot read a request body that has no envelope, and the web encoder
 * that can is sealed, reads only application/xml bodies as XML and cannot export its WSDL. This
 * element hands on to a web encoder that reads every body as XML, and leaves the REST endpoints
 * out of the service's WSDL as the text encoder did.
 */
using System.ServiceModel.Channels;
using System.Text;

namespace IXVEVO.Device.Proxy
{
    internal class PoxMessageEncodingBindingElement : MessageEncodingBindingElement
    {
        private readonly WebMessageEncodingBindingElement _webEncoding = new WebMessageEncodingBindingElement(Encoding.UTF8);

        public PoxMessageEncodingBindingElement()
        {
            _webEncoding.ContentTypeMapper = new XmlContentTypeMapper();
        }

        public override MessageVersion MessageVersion
        {
            get { return MessageVersion.None; }
            set { }
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return _webEncoding.CreateMessageEncoderFactory();
        }

        public override BindingElement Clone()
        {
            return new PoxMessageEncodingBindingElement();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            return context.CanBuildInnerChannelListener<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        private class XmlContentTypeMapper : WebContentTypeMapper
        {
            public override WebContentFormat GetMessageFormatForContentType(string contentType)
            {
                return WebContentFormat.Xml;
            }
        }
    }
}
