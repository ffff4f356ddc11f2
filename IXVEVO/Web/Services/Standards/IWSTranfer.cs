/*
 * The WS-Transfer Get operation and its reply, whose body is the device's mex:Metadata.
 */
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

namespace Web.Services.Standards
{
    [ServiceContract(Namespace = "http://schemas.xmlsoap.org/ws/2004/09/transfer")]
    public interface IWSTranfer
    {
        /// <summary>
        /// XmlSerializerFormat sends the reply body through XmlSerializer, which writes the
        /// XmlAnyElement unchanged.
        /// </summary>
        [OperationContract(Action = "http://schemas.xmlsoap.org/ws/2004/09/transfer/Get",
            ReplyAction = "http://schemas.xmlsoap.org/ws/2004/09/transfer/GetResponse")]
        [XmlSerializerFormat]
        GetResponse Get();
    }

    /// <summary>
    /// With IsWrapped false there is no wrapper element, so Matadata alone forms the SOAP body.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class GetResponse
    {
        [MessageBodyMember]
        [XmlAnyElement]
        public XmlElement Matadata;
    }
}
