/*
 * Plain-XML (REST) contract of a device endpoint: one catch-all operation that receives every
 * request under the device's address and answers with the printer's reply.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace IXVEVO.Devices
{
    [ServiceContract]
    public interface IRestfulService
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message ProcessMessage(Message message);
    }
}
