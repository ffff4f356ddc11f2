/*
 * WS-Transfer contract of a device's transfer endpoint (SOAP 1.2, August 2004 WS-Addressing).
 */
using System.ServiceModel;

namespace IXVEVO.Devices
{
    [ServiceContract(Namespace = "http://schemas.xmlsoap.org/ws/2004/09/transfer")]
    public interface IHPLEDMDevice : global::Web.Services.Standards.IWSTranfer
    {
    }
}
