/*
 * For Mono: its text encoder cannot read a request body that has no envelope, and the web encoder
 * that can is sealed, reads only application/xml bodies as XML and cannot export its WSDL. This
 * element hands on to a web encoder that reads every body as XML, and leaves the REST endpoints
 * out of the service's WSDL as the text encoder did. The web encoder cannot write a fault with no
 * envelope, and the exception ends the process: a fault goes out as a 500 with no body.
 */
using System;
using System.IO;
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
            return new FaultWithoutBodyEncoderFactory(_webEncoding.CreateMessageEncoderFactory());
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

        private class FaultWithoutBodyEncoderFactory : MessageEncoderFactory
        {
            private readonly MessageEncoder _encoder;

            public FaultWithoutBodyEncoderFactory(MessageEncoderFactory webFactory)
            {
                _encoder = new FaultWithoutBodyEncoder(webFactory.Encoder);
            }

            public override MessageEncoder Encoder { get { return _encoder; } }

            public override MessageVersion MessageVersion { get { return _encoder.MessageVersion; } }
        }

        private class FaultWithoutBodyEncoder : MessageEncoder
        {
            private readonly MessageEncoder _webEncoder;

            public FaultWithoutBodyEncoder(MessageEncoder webEncoder)
            {
                _webEncoder = webEncoder;
            }

            public override string ContentType { get { return _webEncoder.ContentType; } }

            public override string MediaType { get { return _webEncoder.MediaType; } }

            public override MessageVersion MessageVersion { get { return _webEncoder.MessageVersion; } }

            public override bool IsContentTypeSupported(string contentType)
            {
                return _webEncoder.IsContentTypeSupported(contentType);
            }

            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
            {
                return _webEncoder.ReadMessage(buffer, bufferManager, contentType);
            }

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
            {
                return _webEncoder.ReadMessage(stream, maxSizeOfHeaders, contentType);
            }

            // Mono's HTTP channel answers a fault with status 500.
            public override void WriteMessage(Message message, Stream stream)
            {
                if (!message.IsFault)
                {
                    _webEncoder.WriteMessage(message, stream);
                }
            }

            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
            {
                return _webEncoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
            }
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
