/*
 * Hosts one WCF ServiceHost that gives every detected USB printer, or two fake printers in
 * simulator mode, a plain-XML REST endpoint and a SOAP WS-Transfer endpoint. StartProxy reads the
 * XML config file and registry for ports and the WJA host address, registers devices with the
 * DeviceManager, adds the endpoints, and turns on either WCF UDP discovery or a hand-built
 * multicast probe listener. It then opens the host and sends a unicast Hello per device to the WJA
 * host, and finally subscribes to network-address and WMI USB events. Those events call
 * RestartProxy, which tears down the host, socket, subscriptions and device registrations and
 * calls StartProxy again. State shared across these paths is the ServiceHost, the
 * DeviceInfoCollection, and the static receive socket and WJA host address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Security.Principal;
using System.Management;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.IdentityModel.Selectors;

using IXVEVO.Devices;
using IXVEVO.Web.Services;
using IXVEVO.HPLM;
using System.Timers;


using IXVEVO.Common.Utils;


namespace IXVEVO.Device.Proxy
{
    /// <summary>
    /// Instance-level proxy controller; one instance owns the host, the device list and the event
    /// subscriptions, while the receive socket, WJA host address and logger are static and so
    /// shared by every instance.
    /// </summary>
    public class DeviceProxyServiceImpl
    {
        /// <summary>
        /// Win32 wait result codes for CMP_WaitNoPendingInstallEvents. It returns WAIT_OBJECT_0
        /// when no device installs are pending, and WAIT_TIMEOUT when installs are still pending
        /// after the timeout runs out.
        /// </summary>
        private const uint INFINITE = 0xFFFFFFFF;
        private const uint WAIT_OBJECT_0 = 0x00000000;
        private const uint WAIT_TIMEOUT = 258;
        private const uint WAIT_FAILED = 0xFFFFFFFF;

        /// <summary>
        /// Blocks until Plug and Play has no pending device installs or the timeout in milliseconds
        /// passes. The USB arrival handler uses it before it looks at a new print device.
        /// </summary>
        [DllImport("cfgmgr32.dll", EntryPoint = "CMP_WaitNoPendingInstallEvents", CharSet = CharSet.Unicode)]
        public static extern uint CMP_WaitNoPendingInstallEvents(uint TimeOut);

        /// <summary>
        /// Single static logger that writes every severity to a file in the install directory.
        /// GetLogger hands it out, so other classes log to the same file.
        /// </summary>
        private static Logger _logger = new Logger(Path.Combine(PathUtils.GetInstallDirectory(), "HPWSProxyServiceLog.log"), EnumLogSeverity.ALL);

        private string _baseAdress = String.Empty;
        private bool _bSimulatorMode;
        /// <summary>
        /// Devices registered in the current run. The Hello sender and probe responder walk it by
        /// index, and RestartProxy empties it back to front.
        /// </summary>
        private DeviceInfoCollection _deviceInfoCollection = new DeviceInfoCollection();
        /// <summary>
        /// DeviceManager held in Instance. Devices are added to it by USB port in
        /// FindLEDMDevicesAndAddEndPointsToServiceHost and removed from it by GUID in RestartProxy.
        /// </summary>
        private DeviceManager _deviceManager = DeviceManager.Instance;
        /// <summary>
        /// Recreated on every StartProxy, so endpoints and behaviors never carry over between
        /// restarts; only Close is called on the old one.
        /// </summary>
        private ServiceHost _serviceHost;
        /// <summary>
        /// Set only after Open succeeds. RestartProxy and StopProxy close the host only when it is
        /// true, so a start that failed before Open is never closed.
        /// </summary>
        private bool _bHosted = false;
        /// <summary>
        /// Host IPv4 address seen at the last start; the address-change handler restarts only when
        /// the new address differs from it.
        /// </summary>
        private string _currentIPAddress = String.Empty;

        /// <summary>
        /// WJA host address read from the registry; the value "NOT_SET" makes
        /// CreateAndSendHelloPacket return without sending anything.
        /// </summary>
        private static string _wjaHostIP = String.Empty;

        /// <summary>
        /// Tracks whether the WMI watcher is running and has the USB handler attached, so
        /// RestartProxy detaches and stops it only once.
        /// </summary>
        private bool _bWatchStarted = false;
        /// <summary>
        /// Main port read from the registry or found free. The REST base address, the metadata
        /// address and the local bind of the Hello socket all use it.
        /// </summary>
        private int _portNumber = 0;
        /// <summary>
        /// Created once and kept across restarts; each start attaches the handler again and calls
        /// Start again.
        /// </summary>
        private ManagementEventWatcher _watch;

        // Variables required for Retail Environment to send Hello messages to WS-discovery of foundation WC
        private static Socket _rcvSocket;
        /// <summary>
        /// Receive buffer for the custom discovery listener; one probe datagram is read into it at
        /// a time.
        /// </summary>
        private byte[] _receivedData = new byte[5000];
        /// <summary>
        /// Result of the outstanding BeginReceiveFrom. onReceiveRequest compares its argument with
        /// this so that it handles only the receive it started last.
        /// </summary>
        private System.IAsyncResult _resultBeginReceiveFrom;
        /// <summary>
        /// Destination port for Hello packets and the placeholder port of the probe sender
        /// endpoint. StartProxy overwrites this initial value from the registry, and 27893 is also
        /// the registry fallback.
        /// </summary>
        private int _wjaDiscoveryPort = 27893;
        /// <summary>
        /// Set once the receive socket joins the multicast group, so ListenForRequest joins only on
        /// its first call for that socket; EnableCustomDiscovery clears it for each new socket.
        /// </summary>
        private bool _IsMulticastGroupJoined;

        public DeviceProxyServiceImpl()
        {
        }

        public static event NetworkAddressChangedEventHandler NetworkAddressChanged;

        /// <summary>
        /// Builds the SOAP 1.2 binding with August 2004 WS-Addressing for the WS-Transfer
        /// endpoints. The transport follows the configured protocol unless bForceHTTP is true.
        /// </summary>
        private static Binding CreateSOAPBinding(bool keepAliveEnabled, bool bForceHTTP)
        {
            // Any protocol value other than "http" or "https" returns this bare CustomBinding,
            // which has no encoder and no transport.
            Binding binding = new CustomBinding();
            TextMessageEncodingBindingElement textEncode = new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressingAugust2004, Encoding.UTF8);

            // Protocol comes from PathUtils; both endpoint builders call this method with
            // bForceHTTP true, because their WS-Transfer base address is always http.
            String protocol = PathUtils.GetProtocolValue();
            if (bForceHTTP)
            {
                protocol = PathUtils.HTTP;
            }
            if (protocol == PathUtils.HTTP)
            {
                HttpTransportBindingElement httpTransport = new HttpTransportBindingElement();
                // With automatic addressing, WCF writes the To and Action headers that the SOAP
                // addressing version needs.
                httpTransport.ManualAddressing = false;
                httpTransport.KeepAliveEnabled = keepAliveEnabled;
                binding = new CustomBinding(textEncode, httpTransport);
            }
            else if (protocol == PathUtils.HTTPS)
            {
                HttpsTransportBindingElement httpsTransport = new HttpsTransportBindingElement();
                httpsTransport.ManualAddressing = false;
                httpsTransport.KeepAliveEnabled = keepAliveEnabled;
                 // HTTPS endpoints ask for HTTP Basic credentials. These are checked by the
                 // CustomUserNameValidator added through ServiceCredentials when endpoints are
                 // hosted.
                 httpsTransport.AuthenticationScheme = System.Net.AuthenticationSchemes.Basic;
                binding = new CustomBinding(textEncode, httpsTransport);
            }
            return binding;
        }

        /// <summary>
        /// Builds the binding for the REST endpoints: raw XML bodies with no SOAP envelope, over
        /// http or https as configured.
        /// </summary>
        private static Binding CreatePoxBinding(bool keepAliveEnabled)
        {
            Binding binding = new CustomBinding();
            // MessageVersion.None means messages have no envelope and no addressing headers, so
            // ManualAddressing must be true below or WCF would try to add them.
            // Mono's text encoder cannot read a body that has no envelope.
            MessageEncodingBindingElement textEncode = new PoxMessageEncodingBindingElement();

            String protocol = PathUtils.GetProtocolValue();
            if (protocol == PathUtils.HTTP)
            {
                HttpTransportBindingElement httpTransport = new HttpTransportBindingElement();
                httpTransport.ManualAddressing = true;
                httpTransport.KeepAliveEnabled = keepAliveEnabled;
                binding = new CustomBinding(textEncode, httpTransport);
            }
            else if (protocol == PathUtils.HTTPS)
            {
                HttpsTransportBindingElement httpsTransport = new HttpsTransportBindingElement();
                httpsTransport.ManualAddressing = true;
                httpsTransport.KeepAliveEnabled = keepAliveEnabled;
                httpsTransport.AuthenticationScheme = System.Net.AuthenticationSchemes.Basic;
                binding = new CustomBinding(textEncode, httpsTransport);
            }
            return binding;
        }

        /// <summary>
        /// Builds an identifier from a serial number: each character becomes its code point in two
        /// hex digits, with dashes after 8, 12 and 16 digits, then "-" and the hardware address,
        /// all upper case. Example: "CN12345678" gives "434E3132-3334-3536-3738-" followed by the
        /// MAC.
        /// </summary>
        public static string GetUUID(string serialNumber, string hardwareMacAddress)
        {
            string uuid = "";
            int charCode;

            foreach (char oneChar in serialNumber)
            {
                charCode = oneChar;
                // A dash goes in when the string reaches exactly 8, 13 or 18 characters, which
                // gives an 8-4-4-4 grouping. Characters above 0xFF give more than two digits and
                // can step past these lengths.
                if (uuid.Length == 8 || uuid.Length == 13 || uuid.Length == 18)
                {
                    uuid = uuid + "-";
                }

                // ToString and ToUInt32 round-trip the integer code point, and {0:x2} prints it in
                // at least two lowercase hex digits, which ToUpper changes later.
                uuid = uuid + String.Format("{0:x2}", Convert.ToUInt32(charCode.ToString()));
            }

            // The MAC is appended after a dash with no length check, so the result length depends
            // on the serial length.
            uuid = uuid + "-" + hardwareMacAddress;
            return (uuid.ToUpper());
        }

        //Handler to detect network address change
        public void OnEventNetworkAddressChanged(object sender, EventArgs e)
        {
            try
            {
                // Waits 5 seconds before reading the address, so that the read sees the state
                // after the change instead of in the middle of it. The sleep blocks the
                // NetworkChange callback thread.
                Thread.Sleep(5000);
                string currentipAdress = PathUtils.GetHostIPV4AddressAsString();
                // Ignores loopback, which the host helper can report when no adapter is up, and
                // ignores events that leave the IPv4 address the same as at the last start.
                if ((currentipAdress != "127.0.0.1") && (this._currentIPAddress != currentipAdress))
                {
                    _logger.WriteLine("IP Address of the Ledm Proxy Host Changed from " + _currentIPAddress+ " to "+ currentipAdress+".Restarting Proxy",EnumLogSeverity.INFORM);
                    //Restart Proxy
                    RestartProxy();
                }
            }
            catch(Exception ex)
            {
                _logger.WriteLine("Exception caught while Address change event" + ex.Message, EnumLogSeverity.ERROR);
                Console.WriteLine("Exception caught while Address change event");
            }

        }

        /// <summary>
        /// Tears down everything StartProxy set up and starts it again. The order matters: host
        /// first, then socket, watcher and devices, so the new start can bind the
        /// same ports and does not attach its handlers twice.
        /// </summary>
        private void RestartProxy()
        {
            //Host New WS-T Endpoints
            try
            {
                // The old host must be closed before StartProxy builds a new one on the same base
                // and WS-Transfer addresses, or opening the new host would find the addresses
                // taken.
                if (_bHosted)
                {
                    _serviceHost.Close();
                    _logger.WriteLine("Stopping the Service", EnumLogSeverity.INFORM);
                    _bHosted = false;
                }
                //Close the rcvSocket to avoid address already in use exception while restarting the proxy, it is created again in StartProxy() as it is static.
                try
                {
                    // The socket is static, so it is cleared to null as well as closed;
                    // onReceiveRequest checks for null before it touches it.
                    if (_rcvSocket != null)
                    {
                        _rcvSocket.Close();
                        _rcvSocket = null;
                    }
                }
                catch(Exception ex)
                {
                    _logger.WriteLine("Exception caught in RestartProxy() :" + ex.Message, EnumLogSeverity.ERROR);
                }
                // Mono: the address change handler stays; StartEventListners attaches it once.

                //Cloase the device listening event
                if (_bWatchStarted)
                {
                    // Detaching before Stop is needed because StartEventListners adds the handler
                    // again to the same watcher object.
                    _watch.EventArrived -= new EventArrivedEventHandler(this.OnEventUsbDeviceArrivedOrRemoved);
                    _watch.Stop();
                    _bWatchStarted = false;
                }

                //Destroy  Device instance
                int nCount = _deviceInfoCollection.Count;
                // Runs from the last index down, so removing entry i never shifts the entries
                // still to be visited; each device is released from the DeviceManager by GUID
                // before it leaves the collection.
                for (int i = nCount - 1; i >= 0; i--)
                {
                    _deviceManager.RemoveDevice(_deviceInfoCollection.GetDeviceInfo(i).GUID);
                    _deviceInfoCollection.Remove(_deviceInfoCollection.GetDeviceInfo(i));

                }

                //Start the Proxy Again
                _logger.WriteLine("Restarting the service", EnumLogSeverity.INFORM);
                // StartProxy catches its own hosting errors and then calls StartEventListners, so
                // after a failed restart the listeners are still in place for the next event.
                this.StartProxy();

            }
            catch (Exception ex)
            {
                // Anything thrown by teardown or by StartEventListners inside StartProxy ends
                // here, and the proxy stays stopped until another event calls this method.
                _logger.WriteLine("Failed to Stop proxy :" + ex.Message, EnumLogSeverity.ERROR);
            }
        }

        /// <summary>
        /// Sends one WS-Discovery Hello per registered device as a unicast UDP datagram to the WJA
        /// host. The datagram advertises that device's WS-Transfer address.
        /// </summary>
        private void CreateAndSendHelloPacket()
        {
            //if wjahost is not in present in registry return
            if (_wjaHostIP == "NOT_SET")
            {
                return;
            }
            //Create the ByTe stream
            _logger.WriteLine("---- Entering CreateandSendHelloPacket() Method ------", EnumLogSeverity.INFORM);
            Console.WriteLine("Entering CreateandSendHelloPacket () Method...");
            Guid msgGuid;
            string MessageID = String.Empty;
            try
            {

                // Simulator-mode fake devices are never added to the collection, so in that mode
                // no Hello is sent.
                if (_deviceInfoCollection.Count > 0)
                {
                    for (int i = 0; i < _deviceInfoCollection.Count; i++)
                    {
                        string msgprefix = "uuid:";
                        // Every Hello gets a new MessageID, so a receiver sees each datagram as a
                        // separate announcement.
                        msgGuid = Guid.NewGuid();
                        MessageID = msgprefix + msgGuid.ToString();

                        //Get the transfer end point.
                        DeviceInfo deviceInfo = _deviceInfoCollection.GetDeviceInfo(i);
                        string strTransfer = string.Empty;
                        ServiceEndpointCollection endpoints = _serviceHost.Description.Endpoints;

                        // Finds this device's WS-Transfer endpoint by its listen URI: it contains
                        // the device GUID and "transfer", while the REST URI holds only the GUID.
                        // If none matches, the Address element is left empty.
                        foreach (ServiceEndpoint endpoint in endpoints)
                        {
                            if ((endpoint.ListenUri.ToString().Contains(deviceInfo.GUID)) && (endpoint.ListenUri.ToString().Contains("transfer")))
                            {
                                strTransfer = endpoint.ListenUri.ToString();
                                break;
                            }
                        }

                        //Create the XML doc for Hello Packet
                        XmlDocument doc = new XmlDocument();

                        //XML Declaration Node.
                        XmlNode header = doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                        // The declaration node goes in first so that it comes before the envelope
                        // in InnerXml.
                        doc.AppendChild(header);

                        //Envelope 
                        XmlElement nodeEnvelope = doc.CreateElement("s", "Envelope", WSDiscoveryHelloPacketStrings.uriSOAP);
                        nodeEnvelope.SetAttribute("xmlns:a", WSDiscoveryHelloPacketStrings.uriWSAddressing);
                        nodeEnvelope.SetAttribute("xmlns:d", WSDiscoveryHelloPacketStrings.uriWSDiscovery);

                        //Header
                        XmlElement nodeHeader = doc.CreateElement("s", "Header", WSDiscoveryHelloPacketStrings.uriSOAP);
                        XmlElement actionNode = doc.CreateElement("a", "Action", WSDiscoveryHelloPacketStrings.uriWSAddressing);
                        XmlText actionText = doc.CreateTextNode(WSDiscoveryHelloPacketStrings.uriWSHello);
                        actionNode.AppendChild(actionText);

                        //Message ID
                        XmlElement MessageIDNode = doc.CreateElement("a", "MessageID", WSDiscoveryHelloPacketStrings.uriWSAddressing);
                        XmlText MessageIDText = doc.CreateTextNode(MessageID);
                        MessageIDNode.AppendChild(MessageIDText);

                        //To Node
                        XmlElement ToNode = doc.CreateElement("a", "To", WSDiscoveryHelloPacketStrings.uriWSAddressing);
                        XmlText ToText = doc.CreateTextNode(WSDiscoveryHelloPacketStrings.uriWSDiscoveryTo);
                        ToNode.AppendChild(ToText);


                        //AppSequenceNode
                        XmlElement AppSequenceNode = doc.CreateElement("d", "AppSequence", WSDiscoveryHelloPacketStrings.uriWSDiscovery);
                        // InstanceId and MessageNumber are fixed literals, so every Hello carries
                        // the same AppSequence values.
                        AppSequenceNode.SetAttribute("InstanceId", "1077004800");
                        AppSequenceNode.SetAttribute("MessageNumber", "1");
                        //Append the Header Child nodes
                        nodeHeader.AppendChild(actionNode);
                        nodeHeader.AppendChild(MessageIDNode);
                        nodeHeader.AppendChild(ToNode);
                        nodeHeader.AppendChild(AppSequenceNode);
                        //Append the header to envelope
                        nodeEnvelope.AppendChild(nodeHeader);

                        //Body Node
                        XmlElement nodeBody = doc.CreateElement("s", "Body", WSDiscoveryHelloPacketStrings.uriSOAP);

                        //Hello Node
                        XmlElement nodeHelloNode = doc.CreateElement("d", "Hello", WSDiscoveryHelloPacketStrings.uriWSDiscovery);

                        XmlElement EndPointReferenceNode = doc.CreateElement("a", "EndpointReference", WSDiscoveryHelloPacketStrings.uriWSAddressing);
                        XmlElement AddresNode = doc.CreateElement("a", "Address", WSDiscoveryHelloPacketStrings.uriWSAddressing);
                        XmlText AddressText = doc.CreateTextNode(strTransfer);
                        XmlElement TypesNode = doc.CreateElement("d", "Types", WSDiscoveryHelloPacketStrings.uriWSDiscovery);
                        XmlText TypesText = doc.CreateTextNode("hpDevice");

                        //Append the envelop body nodes
                        nodeHelloNode.AppendChild(EndPointReferenceNode);
                        nodeBody.AppendChild(nodeHelloNode);
                        EndPointReferenceNode.AppendChild(AddresNode);
                        AddresNode.AppendChild(AddressText);
                        TypesNode.AppendChild(TypesText);

                        //Append the body to envelope
                        nodeEnvelope.AppendChild(nodeBody);

                        XmlElement nodemetaversion = doc.CreateElement("d", "MetadataVersion", WSDiscoveryHelloPacketStrings.uriWSDiscovery);
                        XmlText nodemetadataversiontext = doc.CreateTextNode("75965");

                        nodemetaversion.AppendChild(nodemetadataversiontext);

                        nodeHelloNode.AppendChild(nodemetaversion);


                        //Append the Envelope to Document
                        doc.AppendChild(nodeEnvelope);

                        // The document's InnerXml includes the XML declaration, so the datagram
                        // starts with it.
                        string helloPacket = doc.InnerXml;
                        _logger.WriteLine("The hello packet created is .." + helloPacket, EnumLogSeverity.INFORM);
                        byte[] helloMsg = ConvertStingToByteArray(helloPacket);

                        // An empty address, which the registry reader returns when no registry key
                        // is found, throws here. The general catch then logs it and skips the
                        // Hello for all remaining devices.
                        IPAddress remoteIP = IPAddress.Parse(_wjaHostIP);
                        IPEndPoint remoteMcastEndPoint = new IPEndPoint(remoteIP, _wjaDiscoveryPort);

                        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        //Bind to local endpoint
                        EndPoint localMcastEndPoint = new IPEndPoint(IPAddress.Parse(PathUtils.GetHostIPV4AddressAsString()), _portNumber);
                        // ExclusiveAddressUse off and ReuseAddress on let this short-lived socket
                        // bind the local IPv4 address and main port again on every Hello, even
                        // while an earlier socket still holds it.
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, 0);
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                        // Binding first makes the datagram leave from the host IPv4 address and
                        // the main port instead of an ephemeral port.
                        socket.Bind(localMcastEndPoint);
                        // One UDP datagram per device, sent to the WJA host at the
                        // registry-configured WJA discovery port.
                        socket.SendTo(helloMsg, remoteMcastEndPoint);
                        socket.Close();
                        _logger.WriteLine("Sending the hello packet to destination address :" + remoteIP + " at port:" + _wjaDiscoveryPort ,EnumLogSeverity.INFORM);
                        Console.WriteLine("Hello Packet created.Sending the hello packet to destination address :" + remoteIP+" at port:"+_wjaDiscoveryPort);

                    }
                }

            }
            catch (SocketException sktexp)
            {
                Console.WriteLine("Socket Exception caught during creating hello packet :" + sktexp.Message);
                _logger.WriteLine("Socket Exception caught during creating hello packet :" + sktexp.Message, EnumLogSeverity.ERROR);
            }
            catch (Exception exp)
            {
                Console.WriteLine("Exception caught during creating hello packet :" + exp.Message);
                _logger.WriteLine("Exception caught during creating hello packet :" + exp.Message, EnumLogSeverity.ERROR);
            }
        }


        /// <summary>
        /// Fired by the 15-second timer set up in StartEventListners; it sends the Hello packets
        /// again.
        /// </summary>
        private void OnTimerEvent(Object sender, EventArgs e)
        {
            //Send Hello packet to WC
            Console.WriteLine("Hello time elapsed");
            CreateAndSendHelloPacket();
        }

        /// <summary>
        /// Simulator mode: hosts REST and WS-Transfer endpoints for made-up device names without
        /// registering any device with the DeviceManager or the DeviceInfoCollection.
        /// </summary>
        private void HostFakeEndPoints(int numberOfDevices)
        {
            _logger.WriteLine("Inside HostFakeEndPoints and hosting " + numberOfDevices + " devices", EnumLogSeverity.INFORM);
            Console.WriteLine("Inside HostFakeEndPoints" + numberOfDevices + " devices");
            var lstUSB = new List<string>();
            for (int i = 0; i < numberOfDevices; i++)
            {
                // Names are "USBOO" plus the index, so 2 devices give "USBOO0" and "USBOO1", and
                // the endpoints become "GUID_USBOO0" and "GUID_USBOO1".
                lstUSB.Add("USBOO" + i.ToString());
            }

            // Only a count of zero or less reaches this early return, which leaves the host with
            // no device endpoints.
            if (lstUSB.Count == 0)
            {
                _logger.WriteLine("Did not create any fake USB device", EnumLogSeverity.INFORM);
                Console.WriteLine("Did not create any fake USB device");
                return;
            }
            string restAddress = String.Empty;

            Uri baseAddress = new Uri(this._baseAdress);

            // The WS-Transfer port comes from the registry or a free-port search, separate from
            // the main port in the base address.
            int wstport = ReadWSTransferPortInformationFromRegistry();

            // The WS-Transfer base is always http. $LOCALHOST$ is filled in by
            // PathUtils.GetExpandedPath, after $PORT$ has been replaced here.
            string wstBase = ConfigInfo.WSTRANSFER_ADDRESS;
            wstBase = wstBase.Replace("$PORT$", wstport.ToString());
            wstBase = PathUtils.GetExpandedPath(wstBase);

            _logger.WriteLine("Found " + lstUSB.Count + " devices", EnumLogSeverity.INFORM);
            Console.WriteLine("Found " + lstUSB.Count + " devices");
            foreach (string USBDevice in lstUSB)
            {

                try
                {
                    if(USBDevice!=string.Empty)
                    {
                    string endpoint = "GUID_" + USBDevice;
                    restAddress = _baseAdress + "/" + endpoint;
                    string wstEndpoint = wstBase + "/" + endpoint;

                    Console.WriteLine("Hosting endpoint at " + restAddress);

                    // Every REST endpoint gets the plain-XML binding and the
                    // ConsoleMessageTracing behavior. A binding of its own for each, for Mono: it
                    // puts endpoints that share a binding instance into one channel dispatcher.
                    ServiceEndpoint serviceEndpoint = _serviceHost.AddServiceEndpoint(typeof(IXVEVO.Devices.IRestfulService),
                                                                    CreatePoxBinding(true),
                                                                    restAddress);

                    serviceEndpoint.Behaviors.Add(new ConsoleMessageTracing());

                    bool forceHTTP = true;
                    // The "/transfer" suffix is what CreateAndSendHelloPacket and onReceiveRequest
                    // look for when they find a device's WS-Transfer address.
                    ServiceEndpoint wsTServiceEndpoint = _serviceHost.AddServiceEndpoint(typeof(IXVEVO.Devices.IHPLEDMDevice),
                                                                             CreateSOAPBinding(true, forceHTTP),
                                                                             wstEndpoint + "/" + "transfer");
                    // Only one ServiceCredentials behavior may be on a host, so it is added once,
                    // on the first fake device.
                    if (_serviceHost.Description.Behaviors.Find<ServiceCredentials>() == null)
                    {
                        ServiceCredentials svcCred = new ServiceCredentials();
                        svcCred.UserNameAuthentication.UserNamePasswordValidationMode = System.ServiceModel.Security.UserNamePasswordValidationMode.Custom;
                        svcCred.UserNameAuthentication.CustomUserNamePasswordValidator = new CustomUserNameValidator();
                        _serviceHost.Description.Behaviors.Add(svcCred);
                    }

                    // Add endpoint behavior for the transfer endpoint
                    wsTServiceEndpoint.Behaviors.Add(GetCustomEndpointDiscoveryBehavior(GetCustomExtension(null)));
                    }
                    else
                    {
                        Console.WriteLine("No transfer endpoints are hosted as no connected supported devices found");
                        _logger.WriteLine("No transfer endpoints are hosted as no connected supported devices found",EnumLogSeverity.ERROR);
                    }
                }
                catch (Exception exp)
                {
                    _logger.WriteLine("Exception while adding device with USB ID " + USBDevice + " " + exp.Message, EnumLogSeverity.ERROR);
                }
            }
        }

        /// <summary>
        /// Returns true only when the first SimulatedMode element reads "true" in any letter case.
        /// A missing element, an unreadable file or an empty element gives false.
        /// </summary>
        private static bool IsSimulatedMode()
        {
            XmlDocument doc = new XmlDocument();
            bool bSimulatorMode = false;
            try
            {
                doc.Load(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
                XmlElement root = doc.DocumentElement;
                XmlNodeList nList = root.SelectNodes("/ProxyServiceConfig/SimulatedMode");
                if ((nList != null) && (nList.Count > 0))
                {
                    XmlNode node = nList[0];
                    // An empty element has no FirstChild, so this throws; the catch below logs it
                    // and the result stays false.
                    if (node.FirstChild.Value.ToUpper() == "TRUE")
                    {
                        bSimulatorMode = true;
                    }
                }
            }
            catch(Exception exp)
            {
                _logger.WriteLine("Exception caught in IsSimulatedMode().." + exp.Message, EnumLogSeverity.ERROR);
            }
            return bSimulatorMode;
        }

        /// <summary>
        /// Registers each supported USB printer port with the DeviceManager and gives the resulting
        /// device a REST endpoint at base/GUID and a WS-Transfer endpoint at wstBase/GUID/transfer,
        /// with discovery metadata built from the device.
        /// </summary>
        private void FindLEDMDevicesAndAddEndPointsToServiceHost()
        {
            _logger.WriteLine("Going to call GetUSBPortDetailsOfSupportedPrinters", EnumLogSeverity.INFORM);
            Console.WriteLine("Going to call GetUSBPortDetailsOfSupportedPrinters");
            // When the list is empty, the method returns before the credentials behavior is added,
            // so the host may open with only discovery and metadata endpoints.
            var lstPorts = _deviceManager.GetUSBPortDetailsOfSupportedPrinters();
            if (lstPorts.Count == 0)
            {
                _logger.WriteLine("No Supported USB devices present", EnumLogSeverity.ERROR);
                Console.WriteLine("No Supported USB devices present");
                return;
            }

            string restAddress = String.Empty;

            Uri baseAddress = new Uri(this._baseAdress);

            // Read before the loop, so all devices share one WS-Transfer port and differ only by
            // their GUID path.
            int wstport = ReadWSTransferPortInformationFromRegistry();
           
            string wstBase = ConfigInfo.WSTRANSFER_ADDRESS;
            wstBase = wstBase.Replace("$PORT$", wstport.ToString());
            wstBase = PathUtils.GetExpandedPath(wstBase);

            _logger.WriteLine("Found " + lstPorts.Count + " devices", EnumLogSeverity.INFORM);
            Console.WriteLine("Found " + lstPorts.Count + " devices");

            // Added once per call, with no Find check. A new ServiceHost is made on every start,
            // so the host gets this behavior only once.
            ServiceCredentials svcCred = new ServiceCredentials();
            svcCred.UserNameAuthentication.UserNamePasswordValidationMode = System.ServiceModel.Security.UserNamePasswordValidationMode.Custom;
            svcCred.UserNameAuthentication.CustomUserNamePasswordValidator = new CustomUserNameValidator();
            _serviceHost.Description.Behaviors.Add(svcCred);

            foreach (string USBPort in lstPorts)
            {
                
                try
                {
                    if (USBPort != string.Empty)
                    {
                        // The device goes into the collection before its endpoints exist. If
                        // adding an endpoint later throws, it stays registered, and RestartProxy
                        // still removes it.
                        DeviceInfo deviceInfo = _deviceManager.AddDevice(USBPort);
                        _deviceInfoCollection.AddItem(deviceInfo);
                        string endpoint = deviceInfo.GUID;

                        restAddress = _baseAdress + "/" + endpoint;
                        string wstEndpoint = wstBase + "/" + endpoint;

                        Console.WriteLine("Hosting endpoint at " + restAddress);

                        // A binding of its own for each REST endpoint, for Mono: it puts endpoints
                        // that share a binding instance into one channel dispatcher.
                        ServiceEndpoint serviceEndpoint = _serviceHost.AddServiceEndpoint(typeof(IXVEVO.Devices.IRestfulService),
                                                                        CreatePoxBinding(true),
                                                                        restAddress);

                        serviceEndpoint.Behaviors.Add(new ConsoleMessageTracing());

                        bool forceHTTP = true;
                        // The WS-Transfer endpoint always uses http. The discovery behavior added
                        // after it carries this device's vendor extension, and if building the
                        // extension throws, the two endpoints stay without discovery metadata.
                        ServiceEndpoint wsTServiceEndpoint = _serviceHost.AddServiceEndpoint(typeof(IXVEVO.Devices.IHPLEDMDevice),
                                                                                 CreateSOAPBinding(true,forceHTTP),
                                                                                 wstEndpoint + "/" + "transfer");

                        // Add endpoint behavior for the transfer endpoint
                        wsTServiceEndpoint.Behaviors.Add(GetCustomEndpointDiscoveryBehavior(GetCustomExtension(deviceInfo)));

                    }
                    else
                    {
                        Console.WriteLine("No transfer endpoints are hosted as no connected supported devices found");
                        _logger.WriteLine("No transfer endpoints are hosted as no connected supported devices found", EnumLogSeverity.ERROR);
                    }
                }
                catch (Exception exp)
                {
                    // A failure for one port is logged, and the loop goes on with the next one, so
                    // the other printers are still hosted.
                    _logger.WriteLine("Exception while adding device with USB ID " + USBPort + " "+ exp.Message,EnumLogSeverity.ERROR);
                }
            }
        }

        /// <summary>
        /// Attaches the network-address handler (at the first start only) and the USB handler,
        /// starts the WMI watcher, and, when the
        /// config allows, starts a 15-second timer that sends the Hello packets again.
        /// </summary>
        private void StartEventListners()
        {
            // Set up Event Handler for USB device arrive and remove
            WqlEventQuery query = new WqlEventQuery();
            // __InstanceOperationEvent covers creation, deletion and modification of
            // Win32_USBControllerDevice links; the handler acts only on creation and deletion.
            query.EventClassName = "__InstanceOperationEvent";
            query.Condition = @"TargetInstance ISA 'Win32_USBControllerDevice'";
            // WITHIN 5 makes WMI poll for changes every 5 seconds, so events can arrive up to that
            // long after the device changes.
            query.WithinInterval = new TimeSpan(0, 0, 5);
            // The watcher is reused across restarts; only its handler and its running state
            // change.
            if (_watch == null) 
            {
                // Mono closes its netlink socket under a pending receive when the last address
                // change handler goes, which brings the process down once one is attached again;
                // so the handler is attached with the watcher, once, and stays across restarts.
                // Set up Event Handler for MAC address change
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(this.OnEventNetworkAddressChanged);
                _watch = new ManagementEventWatcher(query);
            }
            
            // Set up Event Handler for USB device arrive and remove
            _watch.EventArrived += new EventArrivedEventHandler(this.OnEventUsbDeviceArrivedOrRemoved);
            // Events arrive on a WMI thread, so the handler and the RestartProxy it calls run off
            // the thread that called StartProxy.
            _watch.Start();
            _bWatchStarted = true;
            //Check whether for timer to test IP address change.
            if (IsIPAddressChangeTestEnabled())
            {
                //Set up Timer Event to test testing of IP Address change
                System.Timers.Timer oTimerEvent = new System.Timers.Timer();
                // 15000 ms interval; the timer starts on Enabled, and OnTimerEvent sends Hello for
                // every registered device each time it fires.
                oTimerEvent.Interval = 15000;
                oTimerEvent.Enabled = true;
                oTimerEvent.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimerEvent);
            }
        }
 
        //Start Proxy
        public void StartProxy()
        {
            // Config file and registry reads run first, because the base address, Hello
            // destination and listener port all depend on them. The host is built next, then the
            // endpoints, then discovery, and Open comes last.
            try
            {
                Console.WriteLine("Starting Proxy, please wait...");
                _logger.WriteLine("---* Entering StartProxy Method *---", EnumLogSeverity.INFORM);
                // Read again on every start, so a changed registry value takes effect on the next
                // restart.
                _wjaHostIP = ReadWJAHostIPAddressFromRegistry();
                _wjaDiscoveryPort = ReadDiscoveryPortInformationFromRegitry("WJADiscoveryPort");
                _portNumber = ReadPortInformationFromRegistry();
                this._baseAdress = PathUtils.GetExpandedPath(ConfigInfo.BASE_ADDRESS);

                this._baseAdress = this._baseAdress.Replace("$PORT$", _portNumber.ToString());
                _serviceHost = new ServiceHost(typeof(IXVEVO.Device.Proxy.HPLEDMDeviceImpl));

                // Stored for the address-change handler to compare against.
                _currentIPAddress = PathUtils.GetHostIPV4AddressAsString();
                // Simulator mode replaces real device detection with two fake endpoints.
                _bSimulatorMode = IsSimulatedMode();
                if (!_bSimulatorMode)
                {
                    FindLEDMDevicesAndAddEndPointsToServiceHost();
                }
                else
                {
                    _logger.WriteLine("Simulator Mode", EnumLogSeverity.INFORM);
                    Console.WriteLine("Simulator Mode");
                    this.HostFakeEndPoints(2);
                }

                // Must come before Open, because behaviors cannot be added to a host once it is
                // open.
                SetMetaDataBehavior();
                XmlDocument doc = new XmlDocument();
                doc.Load(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
                XmlElement root = doc.DocumentElement;
                // Exactly "false" turns on WCF's UDP discovery endpoint; any other value starts
                // the hand-built multicast listener. A missing element turns on neither.
                XmlNodeList nList = root.SelectNodes("/ProxyServiceConfig/EnableCustomDiscovery");
                if ((nList != null) && (nList.Count > 0))
                {
                    XmlNode node = nList[0];
                    // Only the exact lowercase string "false" matches here, and an empty element
                    // throws because it has no FirstChild.
                    if (node.FirstChild.Value == "false")
                    {
                        _logger.WriteLine("Enabling WS-Discovery using August 2004 WS-Addressing",EnumLogSeverity.INFORM);
                        MakeServiceWSDiscoverable();
                    }
                    else
                    {
                        _logger.WriteLine("Enabling Custom Discovery",EnumLogSeverity.INFORM);
                        EnableCustomDiscovery();
                    }
                }
                //Write the names of the end points here
                ServiceEndpointCollection endpoints = _serviceHost.Description.Endpoints;
                _logger.WriteLine("Hosted Endpoints are", EnumLogSeverity.DEBUG);
                // Logged before Open, so the list includes the discovery and metadata settings
                // added above but not any endpoints WCF adds during Open.
                foreach (ServiceEndpoint endpoint in endpoints)
                {
                    Console.WriteLine("Endpoint is " + endpoint.ListenUri);
                    _logger.WriteLine(endpoint.ListenUri.ToString(), EnumLogSeverity.DEBUG);
                }

                // Mono lets an address share the HTTP listener of an earlier one whose path starts
                // its own, whatever the port, so the transfer endpoints are opened first.
                foreach (ServiceEndpoint transferEndpoint in endpoints.Where(ep => ep.ListenUri.AbsolutePath.EndsWith("/transfer")).ToList())
                {
                    endpoints.Remove(transferEndpoint);
                    endpoints.Insert(0, transferEndpoint);
                }
                _serviceHost.Open();
                // Mono ignores AddressFilterMode.Any, so each endpoint also takes the requests for
                // the addresses below its own.
                foreach (System.ServiceModel.Dispatcher.ChannelDispatcher channelDispatcher in _serviceHost.ChannelDispatchers)
                {
                    foreach (System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                    {
                        endpointDispatcher.AddressFilter = new System.ServiceModel.Dispatcher.MatchAllMessageFilter();
                    }
                }
                Console.WriteLine("Services are hosted successfully");

                _logger.WriteLine("Services are hosted successfully", EnumLogSeverity.INFORM);
                // Set only here, after a successful Open.
                _bHosted = true;
                // The count includes the UDP discovery endpoint, so this is reached even with no
                // devices; CreateAndSendHelloPacket then loops over an empty collection.
                if(endpoints.Count>0)
                {
                    //Send hello packet to Wjahost everytime there is some discovery change
                    CreateAndSendHelloPacket();
                }
            }
            catch (AddressAlreadyInUseException addrUse)
            {
                Console.WriteLine("Exception caught: " + addrUse.Message);
                _logger.WriteLine("Exception caught: " + addrUse.Message, EnumLogSeverity.ERROR);
            }
            catch (SocketException skExp)
            {
                Console.WriteLine("Exception caught: " + skExp.Message);
                _logger.WriteLine("Exception caught: " + skExp.Message, EnumLogSeverity.ERROR);
            }
            catch (Exception exp)
            {
                Console.WriteLine("Exception caught: " + exp.Message);
                _logger.WriteLine("Exception caught: " + exp.Message, EnumLogSeverity.ERROR);
            }
            // Outside the try, so listeners start even when hosting failed. An exception thrown
            // here, such as from reading the config file, leaves StartProxy and goes to its
            // caller.
            StartEventListners();
        }

        /// <summary>
        /// Holds no cleanup; shutdown goes through StopProxy.
        /// </summary>
        public void Dispose()
        {
        }

        // Handler to detect USB Device Arrival and Removal
        public void OnEventUsbDeviceArrivedOrRemoved(object sender, EventArrivedEventArgs e)
        {
            // Set to each embedded object property of the event, such as TargetInstance, whose
            // properties are then examined.
            ManagementBaseObject embeddedObject = null;
            // The event object itself; its class name tells creation from deletion.
            ManagementBaseObject eventObject = e.NewEvent;

             _logger.WriteLine("Inside USBEventArrived()...", EnumLogSeverity.INFORM);

            //
            // QUERY TARGET INSTANCE OF EVENT TO GET DEVICE ID
            //
            foreach (PropertyData prop in e.NewEvent.Properties)
            {
                // Only properties that hold an embedded WMI object are inspected; the Dependent
                // property of the link object is a reference path string naming the attached
                // device.
                if ((embeddedObject = prop.Value as ManagementBaseObject) != null)
                {
                    foreach (PropertyData currentProp in embeddedObject.Properties)
                    {
                        // Device Connected
                        if (eventObject.ClassPath.ClassName == "__InstanceCreationEvent" &&
                            CMP_WaitNoPendingInstallEvents(5000) == WAIT_OBJECT_0) //kept 5 seconds only so that the split process can be completed
                        {
                            // Windows 7 bug between USBPRINT device enumeration and Port Monitor Registration
                            if (currentProp.Name == "Dependent" &&
                                currentProp.Value.ToString().Contains("DeviceID=\"USBPRINT")&&
                        !(currentProp.Value.ToString().Contains("FAX")))
                            {
                                // Sleep for 1 minute to allow plug and play device detection to complete
                                _logger.WriteLine("Going to sleep for 1 minute", EnumLogSeverity.INFORM);
                                Console.WriteLine("Going to sleep for 1 minute");
                                Thread.Sleep(60000);
                                _logger.WriteLine("Calling RestartProxy() as new USB device has been connected the Proxy Host", EnumLogSeverity.INFORM);
                                Console.WriteLine("Calling RestartProxy() the Proxy as new USB device has been connected the Proxy Host");
                                // RestartProxy runs on the WMI event thread after the 60-second
                                // sleep, so later USB events wait behind it. It is reached only
                                // when no installs are pending within 5 seconds; a WAIT_TIMEOUT
                                // result skips it.
                                RestartProxy();
                            }
                        }

                        // Device Disconnected
                        if (currentProp.Name == "Dependent" &&
                            currentProp.Value.ToString().Contains("DeviceID=\"USBPRINT")&&
                            !(currentProp.Value.ToString().Contains("FAX")) &&
                            eventObject.ClassPath.ClassName == "__InstanceDeletionEvent")
                        {
                            _logger.WriteLine("Calling RestartProxy()  as a USB device has been removed from the Proxy Host", EnumLogSeverity.INFORM);
                            Console.WriteLine("Calling RestartProxy()  as a USB device has been removed from the Proxy Host");
                            // Removals restart at once with no wait, because there is no install
                            // to complete. Both branches skip devices whose path contains "FAX".
                            RestartProxy();
                        }
                    }
                }
            }
        }

        //Check whether to test IP address change
        private bool IsIPAddressChangeTestEnabled()
        {
            // Returns true only when the first EnableTestingIPAddressChange element's inner XML is
            // exactly "true". Nothing here catches errors, so a missing or unreadable config file
            // throws to the caller.
            bool ret = false;
            XmlDocument doc = new XmlDocument();
            doc.Load(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
            XmlElement root = doc.DocumentElement;
            XmlNodeList nList = root.SelectNodes("/ProxyServiceConfig/EnableTestingIPAddressChange");
            if ((nList != null) && (nList.Count > 0))
            {
                XmlNode node = nList[0];
                // InnerXml is compared with no trimming, so whitespace around "true" makes this
                // false.
                if (node.InnerXml == "true")
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks up the WJAHostIP value under HKEY_LOCAL_MACHINE, first at the path in
        /// DefaultRegistryPath and then at RegistryPath if that key is missing, and returns
        /// "NOT_SET" when the value or key is absent.
        /// </summary>
        private string ReadWJAHostIPAddressFromRegistry()
        {
            _logger.WriteLine("Entering ReadWJAHostIPAddressFromRegistry()...", EnumLogSeverity.INFORM);
            string ipaddress = String.Empty;

            XmlDocument doc = new XmlDocument();
            doc.Load(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
            XmlElement root = doc.DocumentElement;
            XmlNodeList nList = root.SelectNodes("/ProxyServiceConfig/DefaultRegistryPath");
            if ((nList != null) && (nList.Count > 0))
            {
                XmlNode node = nList[0];
                // Opened read-only; a null key means the path does not exist, which sends the
                // lookup on to the RegistryPath fallback.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(node.InnerText);
                if (key != null)
                {
                    //Try to read default value if present in Registry
                    if (key.GetValueNames().Contains("WJAHostIP"))
                    {
                        ipaddress = key.GetValue("WJAHostIP").ToString();
                    }
                    else
                    {
                        //Assume a value which would not attach with event.
                        ipaddress = "NOT_SET";
                    }
                    key.Close();
                }
                else
                {
                    // The fallback is tried only when the default key does not exist, not when it
                    // exists without the value.
                    nList = root.SelectNodes("/ProxyServiceConfig/RegistryPath");
                    if ((nList != null) && (nList.Count > 0))
                    {
                        node = nList[0];
                        key = Registry.LocalMachine.OpenSubKey(node.InnerText);
                        if (key != null)
                        {
                            //Try to read default value if present in Registry
                            if (key.GetValueNames().Contains("WJAHostIP"))
                            {
                                ipaddress = key.GetValue("WJAHostIP").ToString();
                            }
                            else
                            {
                                //Assume a value which would not attach with event.
                                ipaddress = "NOT_SET";
                            }
                            key.Close();

                        }
                        else
                        {
                            ipaddress = "NOT_SET";
                        }
                    }
                }
            }
            else
            {
                // No DefaultRegistryPath element at all also gives "NOT_SET". A missing default
                // key with no RegistryPath element leaves the empty string instead.
                ipaddress = "NOT_SET";
            }
            _logger.WriteLine("Exiting ReadWJAHostIPAddressFromRegistry(), The value of WJAHOSTIP is :"+ipaddress, EnumLogSeverity.INFORM);
            // The caller stores the result in the static _wjaHostIP.
            return ipaddress;
        }
        //Read the port information from registry and update the config
        private static int ReadPortInformationFromRegistry()
        {
            // Same lookup order as the WJA host read, but for the "Port" value. A found port is
            // also written to the AssignedPort element, and a missing key or value falls back to
            // FindFreePort(true).
            _logger.WriteLine("Entering ReadPortInformationFromRegistry()...", EnumLogSeverity.INFORM);
            int nPort = 0;
            XmlDocument doc = new XmlDocument();
            doc.Load(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
            XmlElement root = doc.DocumentElement;
            XmlNodeList nList = root.SelectNodes("/ProxyServiceConfig/DefaultRegistryPath");
            if ((nList != null) && (nList.Count > 0))
            {
                XmlNode node = nList[0];
                // A null key triggers the RegistryPath fallback below; an existing key without
                // "Port" goes straight to the free-port search.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(node.InnerText);
                if (key == null)
                {
                    nList = root.SelectNodes("/ProxyServiceConfig/RegistryPath");
                    if ((nList != null) && (nList.Count > 0))
                    {
                        node = nList[0];
                        key = Registry.LocalMachine.OpenSubKey(node.InnerText);
                        if (key == null)
                        {
                            Console.WriteLine(" No Port information present in the registry at location: " + key+" Hence calling FindPort()");
                            _logger.WriteLine(" No Port information present in the registry at location: " + key + " Hence calling FindPort()", EnumLogSeverity.INFORM);
                            // FindFreePort(true) also saves the chosen port into the registry and
                            // the config file, so later starts read it back from the registry.
                            return FindFreePort(true);
                        }


                        if (key.GetValueNames().Contains("Port"))
                        {
                            // A non-numeric value throws a FormatException, which StartProxy
                            // catches, so the host is not started.
                            nPort = Convert.ToInt32(key.GetValue("Port").ToString());
                            //Update the Port Information in the config file.
                            XmlNode assigndPortNode = doc.SelectNodes("/ProxyServiceConfig/AssignedPort")[0];
                            assigndPortNode.InnerText = nPort.ToString();
                            // The config file is rewritten on every start that finds the port in
                            // the registry.
                            doc.Save(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
                        }
                        else
                        {
                            Console.WriteLine(" No Port information present in the registry at location: " + key + " Hence calling FindPort()");
                            _logger.WriteLine(" No Port information present in the registry at location: " + key + " Hence calling FindPort()", EnumLogSeverity.ERROR);
                            return FindFreePort(true);
                        }
                        key.Close();
                    }
                }
                else
                {
                    if (key.GetValueNames().Contains("Port"))
                    {
                        nPort = Convert.ToInt32(key.GetValue("Port").ToString());
                        //Update the Port Information in the config file.
                        XmlNode assigndPortNode = doc.SelectNodes("/ProxyServiceConfig/AssignedPort")[0];
                        assigndPortNode.InnerText = nPort.ToString();
                        doc.Save(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
                    }
                    else
                    {
                        Console.WriteLine(" No Port infomration present in the registry at location: " + key + " Hence calling FindPort()");
                        _logger.WriteLine(" No Port information present in the registry at location: " + key + " Hence calling FindPort()", EnumLogSeverity.ERROR);
                        return FindFreePort(true);
                    }

                    key.Close();
                }
            }
            _logger.WriteLine("Exiting ReadPortInformationFromRegistry()..The port assigned is :" + nPort, EnumLogSeverity.INFORM);
            // Returns 0 when the config has no DefaultRegistryPath element, because none of the
            // branches that assign or search for a port run.
            return nPort;
        }
        //Read the port information from registry and update the config
        private static int ReadWSTransferPortInformationFromRegistry()
        {
            // Mirrors ReadPortInformationFromRegistry for the "WSTransferPort" value, but its
            // free-port fallback does not persist the result, so without a registry value a new
            // search runs on every start.
            _logger.WriteLine("Entering ReadWSTransferPortInformationFromRegistry()...", EnumLogSeverity.INFORM);
            int nPort = 0;
            XmlDocument doc = new XmlDocument();
            doc.Load(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
            XmlElement root = doc.DocumentElement;
            XmlNodeList nList = root.SelectNodes("/ProxyServiceConfig/DefaultRegistryPath");
            if ((nList != null) && (nList.Count > 0))
            {
                XmlNode node = nList[0];
                RegistryKey key = Registry.LocalMachine.OpenSubKey(node.InnerText);
                if (key == null)
                {
                    nList = root.SelectNodes("/ProxyServiceConfig/RegistryPath");
                    if ((nList != null) && (nList.Count > 0))
                    {
                        node = nList[0];
                        key = Registry.LocalMachine.OpenSubKey(node.InnerText);
                        if (key == null)
                        {
                            Console.WriteLine(" No WSTransferPort information present in the registry at location: " + key + " Hence calling FindPort()");
                            _logger.WriteLine(" No WSTransferPort information present in the registry at location: " + key + " Hence calling FindPort()", EnumLogSeverity.ERROR);
                            // FindFreePort(false) starts from DefaultWSTransferPort and writes
                            // nothing back.
                            return FindFreePort(false);
                        }

                        if (key.GetValueNames().Contains("WSTransferPort"))
                        {
                            nPort = Convert.ToInt32(key.GetValue("WSTransferPort").ToString());
                            //Update the Port Information in the config file.
                            XmlNode assigndPortNode = doc.SelectNodes("/ProxyServiceConfig/AssignedPort")[0];
                            assigndPortNode.InnerText = nPort.ToString();
                            doc.Save(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
                        }
                        else
                        {
                            Console.WriteLine(" No WSTransferPort information present in the registry at location: " + key + " Hence calling FindPort()");
                            _logger.WriteLine(" No WSTransferPort information present in the registry at location: " + key + " Hence calling FindPort()", EnumLogSeverity.ERROR);
                            return FindFreePort(false);
                        }
                        key.Close();
                    }
                }
                else
                {
                    if (key.GetValueNames().Contains("WSTransferPort"))
                    {
                        nPort = Convert.ToInt32(key.GetValue("WSTransferPort").ToString());
                        //Update the Port Information in the config file.
                        XmlNode assigndPortNode = doc.SelectNodes("/ProxyServiceConfig/AssignedPort")[0];
                        assigndPortNode.InnerText = nPort.ToString();
                        doc.Save(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
                    }
                    else
                    {
                        Console.WriteLine(" No WSTransferPort infomration present in the registry at location: " + key + " Hence calling FindPort()");
                        _logger.WriteLine(" No WSTransferPort infomration present in the registry at location: " + key + " Hence calling FindPort()", EnumLogSeverity.ERROR);
                        return FindFreePort(false);
                    }

                    key.Close();
                }
            }
            _logger.WriteLine("Exiting ReadWSTransferPortInformationFromRegistry()...The WSTransferPort assigned is :" + nPort, EnumLogSeverity.INFORM);
            // Returns 0 when the config has no DefaultRegistryPath element.
            return nPort;
        }

        /// <summary>
        /// Returns the first port, counting up from the configured default, that a UDP socket can
        /// bind on the host's first DNS address. findPort picks which default to use and whether to
        /// persist the result. Example: default 8080 with 8080 taken returns 8081.
        /// </summary>
        private static int FindFreePort(bool findPort)
        {
            _logger.WriteLine("Entering FindPort method()..", EnumLogSeverity.INFORM);
            //Load Config File for DefaultPort Value
            XmlDocument doc = new XmlDocument();
            int startport = 0;

            try
            {
                String InstallDir = PathUtils.GetInstallDirectory();
                // The install directory is replaced directly here instead of through
                // GetExpandedPath, so only $INSTALLDIR$ is expanded in the config path.
                String configFileName = ConfigInfo.CONFIG_FILE.Replace("$INSTALLDIR$", InstallDir);
                doc.Load(configFileName);

                XmlElement root = doc.DocumentElement;
                XmlNodeList nList;
                if (findPort)
                {
                    nList = root.SelectNodes("/ProxyServiceConfig/DefaultPort");
                }
                else
                {
                    nList = root.SelectNodes("/ProxyServiceConfig/DefaultWSTransferPort");
                }
                if ((nList != null) && (nList.Count > 0))
                {
                    XmlNode node = nList[0];
                    // A missing, empty or non-numeric element leaves the start at 0, and the
                    // search then begins from port 0.
                    startport = Convert.ToInt32(node.FirstChild.Value);
                }
            }
            catch (System.FormatException fmtexp)
            {
                _logger.WriteLine("Format exception caught:" + fmtexp.Message, EnumLogSeverity.ERROR);
                Console.WriteLine("Format exception caught:" + fmtexp.Message);
            }
            catch (System.OverflowException ovfExp)
            {
                _logger.WriteLine("Overflow Exception caught:" + ovfExp.Message, EnumLogSeverity.ERROR);
                Console.WriteLine("Overflow Exception caught:" + ovfExp.Message);
            }
            catch (Exception exp)
            {
                _logger.WriteLine("Excpetion caught :" + exp.Message, EnumLogSeverity.ERROR);
                Console.WriteLine("Exception caught" + exp.Message);
            }

            // Only UDP availability is tested, so a port free for UDP but in use for TCP can still
            // be returned.
            for (int nValue = startport; nValue <= 65535; nValue++)
            {
                //Bind to IP and check for availability
                string strHostName = Dns.GetHostName();
                IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
                IPAddress[] addr = ipEntry.AddressList;
                Socket newsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    // Binds to the first address the DNS lookup returns for the host name, and
                    // closes the socket at once so the port is free again for the caller.
                    newsock.Bind(new IPEndPoint(addr[0], nValue));
                    newsock.Close();
                    if (findPort)
                    {
                        // CreateSubKey opens the existing key for writing. Only a key that already
                        // exists is written, and if neither exists the registry is left unchanged.
                        if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\MellaDor\HPLedmProxyAgent") != null)
                        {
                            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\MellaDor\HPLedmProxyAgent");
                            key.SetValue("Port", nValue.ToString());
                            key.Close();
                        }
                        else if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\HPLedmProxyAgent") != null)
                        {
                            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\HPLedmProxyAgent");
                            key.SetValue("Port", nValue.ToString());
                            key.Close();
                        }
                        // Assumes the config has an AssignedPort element; a missing one throws
                        // here, and the generic catch below rethrows it.
                        XmlNode assigndPortNode = doc.SelectNodes("/ProxyServiceConfig/AssignedPort")[0];
                        assigndPortNode.InnerText = nValue.ToString();

                        //Save the Configuration file with port information

                        String InstallDir = PathUtils.GetInstallDirectory();
                        String configFileName = ConfigInfo.CONFIG_FILE.Replace("$INSTALLDIR$", InstallDir);
                        doc.Save(configFileName);
                    }
                    return (nValue);
                }
                catch (AddressAlreadyInUseException)
                {
                    newsock.Close();
                    continue;
                }
                catch (SocketException exp)
                {
                    // 10048 is WSAEADDRINUSE and 10013 is WSAEACCES. Both mean this port cannot be
                    // used, so the search moves on; any other socket error ends it.
                    if (exp.ErrorCode == (int)SocketError.AddressAlreadyInUse || exp.ErrorCode == (int)SocketError.AccessDenied)        // address already in use
                    {
                        newsock.Close();
                        continue;
                    }
                    throw;	// rethrow everything else
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception thrown " + ex.Message);
                    throw;	// rethrow everything else
                }
            }
            // Reached only after every port from the start up to 65535 failed to bind.
            throw new SocketException((int)SocketError.AddressAlreadyInUse);		// no free port
        }

        /// <summary>
        /// Gets a hardware address through three NetBIOS calls: enumerate adapters, reset the first
        /// one, then query adapter status using the given IP as the remote name. Any nonzero return
        /// gives the string "EXIT" instead of an address.
        /// </summary>
        public static string GetMACAddress(String ipaddress)
        {
            StringBuilder macAddress = new StringBuilder();
            _NCB Ncb = new _NCB();
            _ADAPTER_STATUS adapterStatus = new _ADAPTER_STATUS();
            _LANA_ENUM lanaEnum = new _LANA_ENUM();
            Int32 byteIndex;
            Byte bRet;
            IntPtr ptrAdpterStatus;
            ASTAT adapter = new ASTAT();

            // Unmanaged buffer for the adapter list; every early return frees it before leaving.
            ptrAdpterStatus = Marshal.AllocHGlobal(Marshal.SizeOf(lanaEnum));
            Marshal.StructureToPtr(lanaEnum, ptrAdpterStatus, false);
            Ncb.ncb_command = 0x37; // NCBENUM
            Ncb.ncb_length = (UInt16)Marshal.SizeOf(lanaEnum);
            Ncb.ncb_buffer = ptrAdpterStatus;

            // A nonzero return code means failure.
            bRet = Constants.Netbios(ref Ncb);
            if (bRet != 0)
            {
                Marshal.FreeHGlobal(ptrAdpterStatus);
                return "EXIT";
            }

            lanaEnum = (_LANA_ENUM)Marshal.PtrToStructure(ptrAdpterStatus, typeof(_LANA_ENUM));
            // Only the first adapter number is used, even when several are listed.
            byte lanaNumber = lanaEnum.lana[0];
            //sucessfull
            Ncb.ncb_command = 0x32; // NCBRESET
            Ncb.ncb_lana_num = lanaNumber;
            bRet = Constants.Netbios(ref Ncb);
            if (bRet != 0)
            {
                Marshal.FreeHGlobal(ptrAdpterStatus);
                return "EXIT";
            }

            // The first buffer is freed before a second, larger buffer is allocated for the status
            // query.
            Marshal.FreeHGlobal(ptrAdpterStatus);
            adapter.adapt = adapterStatus;
            ptrAdpterStatus = Marshal.AllocHGlobal(Marshal.SizeOf(adapter));
            Marshal.StructureToPtr(adapter, ptrAdpterStatus, false);
            Ncb.ncb_command = 0x33; // NCBASTAT
            Ncb.ncb_lana_num = lanaNumber;
            // NetBIOS names are 16 bytes, so the IP text is padded with spaces to fill the field.
            Ncb.ncb_callname = Encoding.ASCII.GetBytes(ipaddress.PadRight(16, ' '));
            Ncb.ncb_buffer = ptrAdpterStatus;
            Ncb.ncb_length = (UInt16)Marshal.SizeOf(adapter);

            bRet = Constants.Netbios(ref Ncb);
            if (bRet != 0)
            {
                Marshal.FreeHGlobal(ptrAdpterStatus);
                return "EXIT";
            }

            adapter = (ASTAT)Marshal.PtrToStructure(ptrAdpterStatus, typeof(ASTAT));

            // Formats the first six bytes of the adapter address as lowercase hex with colons, for
            // example "00:1a:2b:3c:4d:5e" once the trailing colon is trimmed.
            for (byteIndex = 0; byteIndex < 6; byteIndex++)
                macAddress.AppendFormat("{0:x2}:", adapter.adapt.adapter_address[byteIndex]);

            Marshal.FreeHGlobal(ptrAdpterStatus);
            String macAdd = macAddress.ToString().TrimEnd(':');
            return macAdd;
        }

        //Add Custom Extention to support transfer NetworkServices
        private static XElement GetCustomExtension(DeviceInfo deviceInfo)
        {
            // Fake simulator devices pass null and so get no vendor extension in their discovery
            // metadata.
            if (deviceInfo == null)
            {
                return null;
            }
            XNamespace wsdXNS = "http://www.hp.com/schemas/imaging/con/discovery/2006/09/19";
            XNamespace epDictXNS = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0";
            XNamespace pwgSMNS = "http://www.hp.com/schemas/imaging/con/pwg/sm/1.0";
            XNamespace xsdXNS = "http://www.w3.org/2001/XMLSchema";

            string ipAdress = PathUtils.GetHostIPV4AddressAsString();
            // May be "EXIT" when NetBIOS fails; that text then goes into HardwareAddress
            // unchanged.
            String mac = GetMACAddress(ipAdress);
            XElement hardwareAddressNode = new XElement(epDictXNS + "HardwareAddress", mac);
            XElement uuidNode = new XElement(epDictXNS + "UUID", "urn:uuid:" + deviceInfo.GUID);
            XElement ipv4AddressNode = new XElement(epDictXNS + "IPv4Address", ipAdress);
            //Not Required currently for Foundation as Foundation uses IPv4
            String ipv6Address=PathUtils.GetHostIPV6Address();
            // "NA" stands in when the host has no IPv6 address, so the nested element is never
            // empty.
            if (ipv6Address == String.Empty)
            {
                ipv6Address="NA";
            }
            XElement ipv6AddressNode = new XElement(epDictXNS + "IPv6Address",
                            new XElement(epDictXNS + "IPv6Address",ipv6Address));
            XElement hostnameNode = new XElement(epDictXNS + "Hostname", PathUtils.GetHostName());
            // Semicolon-separated key:value device ID in the style of IEEE 1284, with the make and
            // model used for both MDL and DES.
            string deviceID = "MFG:IXVEVO;MDL:" + deviceInfo.MakeAndModel + ";DES:" + deviceInfo.MakeAndModel;
            XElement deviceIdNode = new XElement(pwgSMNS + "DeviceId", deviceID);
            XElement deviceProxiedNode = new XElement(epDictXNS + "DeviceProxied", "true");
            XElement serialNumberNode = new XElement(pwgSMNS + "SerialNumber", deviceInfo.SerialNumber);
            XElement adapterTypeNode = new XElement(pwgSMNS + "AdapterType", "Ethernet");
            // Drops the first five characters of the USB ID and parses the rest as the position;
            // for example "USB001" gives 1. A non-numeric remainder throws to the caller.
            int nDevice = Convert.ToInt32(deviceInfo.USBID.Remove(0, 5));
            XElement positionNode = new XElement(epDictXNS + "Position", nDevice);
            // Firmware version is placed under Version/Date.
            XElement deviceIdentificationNode = new XElement(epDictXNS + "DeviceIdentification",
                                                                        new XElement(epDictXNS + "MakeAndModel", deviceInfo.MakeAndModel),
                                                                        new XElement(epDictXNS + "MakeAndModelBase", deviceInfo.MakeAndModelBase),
                                                                        new XElement(epDictXNS + "Version", new XElement(epDictXNS + "Date", deviceInfo.FirmwareVersion)));
            XElement manageabilityContractIdNode = new XElement(epDictXNS + "ManageabilityContractID", deviceInfo.MCID);

            // Child order in the VendorExtension element is fixed by this call; probe replies copy
            // its inner markup as it is.
            XElement customXMLDataElem = new XElement(wsdXNS + "VendorExtension", hardwareAddressNode, uuidNode, ipv4AddressNode,
                                                                            ipv6AddressNode, hostnameNode, deviceIdNode,
                                                                            deviceProxiedNode, serialNumberNode, adapterTypeNode,
                                                                            positionNode, deviceIdentificationNode, manageabilityContractIdNode);
           
            return customXMLDataElem;
        }

        /// <summary>
        /// Builds the discovery behavior for a WS-Transfer endpoint: a fixed contract type name
        /// that probes can match, plus the vendor extension when there is one.
        /// </summary>
        private static System.ServiceModel.Discovery.EndpointDiscoveryBehavior GetCustomEndpointDiscoveryBehavior(XElement xmlData)
        {
            System.ServiceModel.Discovery.EndpointDiscoveryBehavior endpointDiscoveryBehavior = new System.ServiceModel.Discovery.EndpointDiscoveryBehavior();
            // Probes filtering by type match this qualified name, not the WCF contract interface
            // name.
            endpointDiscoveryBehavior.ContractTypeNames.Add(new XmlQualifiedName("hpLEDMDeviceType", "http://www.hp.com/schemas/imaging/con/ledm/discoverytree/2007/07/01"));
            if (xmlData != null)
            {
                endpointDiscoveryBehavior.Extensions.Add(xmlData);
            }
            return endpointDiscoveryBehavior;
        }
       
        /// <summary>
        /// Enables standard WCF WS-Discovery: ServiceDiscoveryBehavior plus a UDP discovery
        /// endpoint, so the host answers multicast Probe and Resolve messages for every endpoint
        /// that has discovery metadata.
        /// </summary>
        private void MakeServiceWSDiscoverable()
        {
            _logger.WriteLine("Entering MakeServiceWSDiscoverable()..", EnumLogSeverity.INFORM);
            XmlDocument doc = new XmlDocument();

            bool bUseAug2004Ad = true;
            try
            {
                doc.Load(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
                XmlElement root = doc.DocumentElement;
                XmlNodeList nList = root.SelectNodes("/ProxyServiceConfig/UseAug2004Addressing");
                if ((nList != null) && (nList.Count > 0))
                {
                    XmlNode node = nList[0];
                    if (node.FirstChild.Value == "false")
                    {
                        bUseAug2004Ad = false;
                    }
                }
            }
            catch (Exception exp)
            {
                _logger.WriteLine("Exception caught in MakeServiceWSDiscoverable:" + exp.Message, EnumLogSeverity.ERROR);
            }

            // The discovery behavior must be on the host before Open so that WCF builds the
            // discovery service over the endpoints' metadata.
            this._serviceHost.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
            bUseAug2004Ad = true; //FORCE DISCOVERY TO WSDiscoveryApril2005 PERIOD
            if (bUseAug2004Ad)
            {
                Console.WriteLine("Discovery version is WSDiscoveryApril2005");
                // The April 2005 discovery version uses August 2004 WS-Addressing, which matches
                // the SOAP binding of the WS-Transfer endpoints.
                UdpDiscoveryEndpoint udpEndpoint = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
                // A multicast time-to-live of 64 lets discovery messages cross up to 64 router
                // hops.
                udpEndpoint.TransportSettings.TimeToLive = 64;
                // For Mono: AddServiceEndpoint throws for a contract the service does not
                // implement, and the host would not open.
                this._serviceHost.Description.Endpoints.Add(udpEndpoint);
            }
            else
            {
                Console.WriteLine("Discovery version is latest");
                UdpDiscoveryEndpoint udpEndpoint = new UdpDiscoveryEndpoint();
                udpEndpoint.TransportSettings.TimeToLive = 64;
                this._serviceHost.AddServiceEndpoint(udpEndpoint);
            }
        }

        /// <summary>
        /// Alternative to WCF discovery: a raw UDP socket on the LEDM discovery port answers probes
        /// through ListenForRequest and onReceiveRequest.
        /// </summary>
        private void EnableCustomDiscovery()
        {
            _logger.WriteLine("Entering EnableCustomDiscovery()..", EnumLogSeverity.INFORM);
            // GetSocket returns null on failure; ListenForRequest then logs an exception, and no
            // probes are answered until the next restart.
            _rcvSocket = GetSocket();
            // The socket is new at every start, so it joins the multicast group again.
            _IsMulticastGroupJoined = false;
            ListenForRequest();
        }

        /// <summary>
        /// Reads the named discovery port with the same registry fallback order as the other port
        /// reads. Only "LEDMDiscoveryPort" and "WJADiscoveryPort" are accepted; any other name,
        /// missing key or missing value gives 27893.
        /// </summary>
        private int ReadDiscoveryPortInformationFromRegitry(string DISCOVERYPORT)
        {
            int nPort = 27893;
            _logger.WriteLine("Entering ReadDiscoveryPortInformationFromRegitry()...", EnumLogSeverity.INFORM);


            // Rejects unknown names before touching the config file.
            if ((DISCOVERYPORT != "LEDMDiscoveryPort") && (DISCOVERYPORT != "WJADiscoveryPort"))
            {
                return 27893;
            }
            XmlDocument doc = new XmlDocument();


            doc.Load(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
            XmlElement root = doc.DocumentElement;
            XmlNodeList nList = root.SelectNodes("/ProxyServiceConfig/DefaultRegistryPath");
            if ((nList != null) && (nList.Count > 0))
            {
                XmlNode node = nList[0];
                // A value that is present but not numeric throws to the caller.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(node.InnerText);
                if (key == null)
                {
                    nList = root.SelectNodes("/ProxyServiceConfig/RegistryPath");
                    if ((nList != null) && (nList.Count > 0))
                    {
                        node = nList[0];
                        key = Registry.LocalMachine.OpenSubKey(node.InnerText);
                        if (key == null)
                        {
                            Console.WriteLine(" No Discovery Port information present in the registry at location: " + key + " Hence returning 27893");
                            _logger.WriteLine(" No Discovery Port information present in the registry at location: " + key + " Hence returning 27893", EnumLogSeverity.INFORM);
                            return 27893;
                        }

                        if (key.GetValueNames().Contains(DISCOVERYPORT))
                        {
                            nPort = Convert.ToInt32(key.GetValue(DISCOVERYPORT).ToString());
                        }
                        else
                        {
                            Console.WriteLine(" No LEDM Discovery Port information is present in the registry at location: " + key + " Hence returning 27893");
                            _logger.WriteLine(" No LEDM Discovery Port information is present in the registry at location: " + key + " Hence returning 27893", EnumLogSeverity.INFORM);
                            return 27893;
                        }
                        key.Close();
                    }
                }
                else
                {
                    if (key.GetValueNames().Contains(DISCOVERYPORT))
                    {
                        nPort = Convert.ToInt32(key.GetValue(DISCOVERYPORT).ToString());
                    }
                    else
                    {
                        Console.WriteLine(" No LEDM Discovery Port information is present in the registry at location: " + key + " Hence returning 27893");
                        _logger.WriteLine(" No LEDM Discovery Port information is present in the registry at location: " + key + " Hence returning 27893", EnumLogSeverity.ERROR);
                        
                        return 27893;
                    }

                    key.Close();
                }
            }
            _logger.WriteLine("Exiting ReadDiscoveryPortInformationFromRegitry()..The port assigned is :" + nPort, EnumLogSeverity.INFORM);
            return nPort;
        }

        private Socket GetSocket()
        {
            try
            {
                // The listening port is the LEDM discovery port; the WJA discovery port is used
                // only as a destination.
                int nSocketPort = ReadDiscoveryPortInformationFromRegitry("LEDMDiscoveryPort");
                Socket receiverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                receiverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, 0);
                receiverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                // Bound on all interfaces so that multicast probes arriving on any adapter reach
                // it; ReuseAddress lets other sockets share the port.
                IPEndPoint localEp = new IPEndPoint(IPAddress.Any, nSocketPort);
                receiverSocket.Bind(localEp);
                _logger.WriteLine("Socket for listening to Probe Messages Created..", EnumLogSeverity.INFORM);
                return receiverSocket;
            }
            catch (SocketException skEx)
            {
                _logger.WriteLine("Socket Exception caught during GetSocket function :" + skEx.Message, EnumLogSeverity.ERROR);
                // Null tells callers that no listener exists; the error is logged, not thrown.
                return null;
            }
            catch (Exception exp)
            {
                _logger.WriteLine("Exception caught during GetSocket function :" + exp.Message, EnumLogSeverity.ERROR);
                return null;
            }
        }

        /// <summary>
        /// Joins the multicast group the first time for this socket, then starts one asynchronous
        /// receive.
        /// onReceiveRequest calls this again after every datagram, so one receive is always pending
        /// while the socket is open.
        /// </summary>
        public void ListenForRequest()
        {
            try
            {
                EndPoint tempRemoteEP = new IPEndPoint(IPAddress.Any, _wjaDiscoveryPort);

                IPAddress mcastAddress = IPAddress.Parse("239.255.255.250");
                if (!this._IsMulticastGroupJoined)
                {

                    // Runs before the null check below, so a null socket with the flag still false
                    // throws, and the catch logs it.
                    _rcvSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(mcastAddress, IPAddress.Any));
                    this._IsMulticastGroupJoined = true;
                }

                // After RestartProxy or StopProxy set the static socket to null, no new receive is
                // started.
                if (_rcvSocket != null)
                {
                    // The IAsyncResult is stored so the callback can tell this receive from one
                    // started on a socket that has since been closed.
                    this._resultBeginReceiveFrom = _rcvSocket.BeginReceiveFrom(this._receivedData, 0, this._receivedData.Length, SocketFlags.None, ref tempRemoteEP, new AsyncCallback(onReceiveRequest), tempRemoteEP);
                }
            }
            catch (Exception exp)
            {
                _logger.WriteLine("Exception caught during ListenForRequest function :" + exp.Message, EnumLogSeverity.ERROR);
            }
        }

        /// <summary>
        /// Handles one probe datagram. If its Types text contains the device type string used in
        /// the Hello packets, it replies with one ProbeMatch per registered device, sent to the
        /// probe's sender, then waits for the next probe.
        /// </summary>
        private void onReceiveRequest(IAsyncResult ar)
        {
            // A closed socket completes its pending receive with this callback; checking for null
            // and for the current IAsyncResult keeps EndReceiveFrom from running on a disposed or
            // replaced socket.
            try
            {
                //For Destination port unreachable exception in case the rcv socket is closed
                if ((_rcvSocket != null) && ((this._resultBeginReceiveFrom == ar)))
                {
                    _logger.WriteLine("Entering  onReceiveRequest()..", EnumLogSeverity.INFORM);
                    // The port here is only a placeholder; EndReceiveFrom replaces the endpoint
                    // with the actual sender, which is where replies go.
                    EndPoint tempRemoteEP = new IPEndPoint(IPAddress.Any, _wjaDiscoveryPort);
                    int receivedLength = _rcvSocket.EndReceiveFrom(ar, ref tempRemoteEP);
                    // A datagram longer than the 5000-byte buffer makes EndReceiveFrom throw a
                    // SocketException, which the catch below logs.
                    string receivedMsg = Encoding.ASCII.GetString(_receivedData, 0, receivedLength);
                    int head = 0;
                    // Parsing relies on the literal prefixes "d:" and "a:". A probe using other
                    // prefixes makes LastIndexOf return -1, Substring then throws, and the general
                    // catch logs it.
                    head = receivedMsg.LastIndexOf("</d:Types>");
                    string str = receivedMsg.Substring(0, head);
                    head = str.LastIndexOf(">");
                    string types = str.Substring(head + 1, str.Length - head - 1);
                    string relatesTo = string.Empty;
                    // Types is the text between the last ">" before "</d:Types>" and that closing
                    // tag, so a probe listing several types matches when any part contains the
                    // string.
                    if (types.Contains("hpDevice"))
                    {
                        // The probe's MessageID becomes RelatesTo in each reply, so the prober can
                        // match replies to its request.
                        head = receivedMsg.IndexOf("</a:MessageID>");
                        str = receivedMsg.Substring(0, head);
                        head = str.LastIndexOf(">");
                        relatesTo = str.Substring(head + 1, str.Length - head - 1);
                        // One unbound sending socket serves all replies for this probe.
                        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        for (int i = 0; i < _deviceInfoCollection.Count; i++)
                        {
                            DeviceInfo deviceInfo = _deviceInfoCollection.GetDeviceInfo(i);

                            string strTransfer = string.Empty;
                            ServiceEndpointCollection endpoints = _serviceHost.Description.Endpoints;

                            foreach (ServiceEndpoint endpoint in endpoints)
                            {
                                if ((endpoint.ListenUri.ToString().Contains(deviceInfo.GUID)) && (endpoint.ListenUri.ToString().Contains("transfer")))
                                {
                                    strTransfer = endpoint.ListenUri.ToString();
                                    break;
                                }
                            }
                            XElement xData = GetCustomExtension(deviceInfo);
                            // Returns null if the template cannot be built; SendTo then throws,
                            // and the replies for the remaining devices are skipped.
                            byte[] byteData = GetProbeMatchBytesAsUTF8(xData, strTransfer, relatesTo);
                            // Replies are unicast to the sender's address and port, not to the
                            // multicast group.
                            socket.SendTo(byteData, tempRemoteEP);
                        }
                        socket.Close();
                    }
                }
            }
            catch (System.ObjectDisposedException)
            {
                Console.WriteLine("OnReceiveSocket is closed");
                _logger.WriteLine("OnReceiveSocket is closed", EnumLogSeverity.ERROR);
                // A closed socket's receive starts no other, on the socket a restart has opened.
                return;
            }
            catch (SocketException sktExp)
            {
                Console.WriteLine("Socket exception caught during sending ProbeMatch response:" + sktExp.Message);
                _logger.WriteLine("Socket exception caught during sending ProbeMatch response:" + sktExp.Message, EnumLogSeverity.ERROR);
            }
            catch (Exception exp)
            {
                Console.WriteLine("Exception caught in the function OnReceiveRequest..." + exp.Message);
                _logger.WriteLine("Exception caught in the function OnReceiveRequest..." + exp.Message, EnumLogSeverity.ERROR);
            }

            // Runs after both success and failure, so one bad datagram does not stop the listener;
            // a late callback of a receive that a restart has replaced starts none.
            if (this._resultBeginReceiveFrom == ar)
                ListenForRequest();
        }

        /// <summary>
        /// Fills the ProbeMatch template file from the install directory by text substitution of
        /// its $RELATES_TO$, $MESSAGE_ID$, $TRANSFER_END_POINT$ and $VendorExtension$ markers,
        /// reparses it to check the result is well-formed XML, and returns UTF-8 bytes, or null on
        /// any error.
        /// </summary>
        private static byte[] GetProbeMatchBytesAsUTF8(XElement theVendorExtn, string theTransferAddress, string theRelastesTo)
        {
            try
            {
                XmlDocument matchDoc = new XmlDocument();
                // A null XmlResolver stops the load from fetching any external DTD or entity that
                // the template refers to.
                matchDoc.XmlResolver = null;

                String InstallDir = PathUtils.GetInstallDirectory();
                String probTemplate = ConfigInfo.PROBE_MATCH_TEMPLATE.Replace("$INSTALLDIR$", InstallDir);
                // The template path has only $INSTALLDIR$ expanded.
                matchDoc.Load(probTemplate);

                string data = matchDoc.OuterXml;
                data = data.Replace("$RELATES_TO$", theRelastesTo);
                string messageID = "urn:uuid:" + Guid.NewGuid();
                data = data.Replace("$MESSAGE_ID$", messageID);
                data = data.Replace("$TRANSFER_END_POINT$", theTransferAddress);

                // Takes the text between the end of the opening VendorExtension tag and the start
                // of its closing tag, less one more character; in XElement's indented ToString
                // output that character is part of the final line break.
                int nextTagIndex = theVendorExtn.ToString().IndexOf(">");
                int previousTagIndex = theVendorExtn.ToString().LastIndexOf("<");
                string strExtnXml = theVendorExtn.ToString().Substring(nextTagIndex + 1, previousTagIndex - nextTagIndex - 2);
                data = data.Replace("$VendorExtension$", strExtnXml);

                XmlDocument doc2 = new XmlDocument();
                doc2.XmlResolver = null;
                // Reparsing throws if the substitutions made the document malformed, which turns
                // into a null return.
                doc2.LoadXml(data);
                return ConvertStingToByteArray(doc2.OuterXml);
            }
            catch (Exception exp)
            {
                _logger.WriteLine("Exception caught during creating ProbeMatch response" + exp.Message, EnumLogSeverity.ERROR);
                // Null return; the caller's SendTo then fails, and that failure is handled there.
                return null;
            }
        }

        /// <summary>
        /// UTF-8 bytes of the string; GetBytes never writes a byte-order mark.
        /// </summary>
        private static byte[] ConvertStingToByteArray(String theInputString)
        {
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            return utf8Encoding.GetBytes(theInputString);
        }

        /// <summary>
        /// Adds metadata GET on the main base address, using https unless the configured protocol
        /// is exactly "http". The Find check leaves any existing metadata behavior as it is.
        /// </summary>
        private void SetMetaDataBehavior()
        {
            ServiceMetadataBehavior smb = _serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
            if (smb == null)
            {
                //Add MetadataBehavior
                string httpBaseAddr = PathUtils.GetExpandedPath(ConfigInfo.BASE_ADDRESS);
                httpBaseAddr = httpBaseAddr.Replace("$PORT$", _portNumber.ToString());
                Uri baseMetadatAdd = new Uri(httpBaseAddr);
                smb = new ServiceMetadataBehavior();
                // Any protocol value other than "http" turns on HTTPS GET instead.
                if (PathUtils.GetProtocolValue() == PathUtils.HTTP)
                {
                    smb.HttpGetEnabled = true;
                    smb.HttpGetUrl = baseMetadatAdd;
                }
                else
                {
                    smb.HttpsGetEnabled = true;
                    smb.HttpsGetUrl = baseMetadatAdd;
                }
                _serviceHost.Description.Behaviors.Add(smb);
            }
        }

        public void StopProxy()
        {
            // Closes the host if it was opened, closes the static probe socket, and stops the WMI
            // watcher.
            try
            {
                if (_bHosted)
                {
                    _logger.WriteLine("Service stopped", EnumLogSeverity.INFORM);
                    _serviceHost.Close();
                }
                //Dispose the socket for sending ProbeMatch if open
                try
                {
                    // Closing the socket completes the pending receive; onReceiveRequest sees the
                    // null socket and ignores it.
                    if (_rcvSocket != null)
                    {
                        _rcvSocket.Close();
                        _rcvSocket = null;
                    }
                }
                catch(Exception exp)
                {
                    _logger.WriteLine("Exception caught while stopping the service in StopProxy() function: "+exp.Message, EnumLogSeverity.ERROR);
                }
                // Stop is enough here; the handler stays attached to the watcher object.
                if (_bWatchStarted)
                {
                    _watch.Stop();
                }
            }
            catch
            {
                _logger.WriteLine("Failed to Stop proxy", EnumLogSeverity.ERROR);
            }
        }

        /// <summary>
        /// Gives other classes the same static logger, so they write to the same log file.
        /// </summary>
        public static Logger GetLogger()
        {
            return _logger;
        }
    }
}
