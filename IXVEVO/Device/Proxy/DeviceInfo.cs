/*
 * Holds the properties read from one USB-attached device and fills them once, in the constructor.
 * InitializeDeviceInfo opens an Address from the port name and reads the product configuration for
 * model, firmware date, serial number and UUID. It reads the IO configuration for the MAC and the
 * IPv4/IPv6 addresses, then reads the device ID string to derive MCID. Each value stays empty when
 * its resource or element is missing. Only MCID can change after construction.
 */
using System;
using System.Collections.Generic;
using UnifiedIODotNET;

namespace IXVEVO.Device.Proxy
{
    /// <summary>
    /// A DeviceInfo object is tied to the PlugIn. This object contains all device properties extracted from the device
    /// using LEDM resources such as device ecom information, product config dynamic. This stores properties such as:
    /// GUID, SerialNumber, MAC Address, IP Address, USBID, Product Name.
    /// This acts as a device cache.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Return value of GetDeviceAttributes; it must be nonzero before the device ID string is
        /// parsed.
        /// </summary>
        private int _deviceIDbytes = 0;
        private string _usbID = string.Empty;
        private string _guid = string.Empty;
        private string _ipv4Address = string.Empty;
        private string _ipv6Address = string.Empty;
        private string _hostName = string.Empty;
        private string _makeAndModelBase = string.Empty;
        private string _makeAndModel = string.Empty;
        private string _version = string.Empty;
        private string _serialNumber = string.Empty;
        private string _hardwareAddress = string.Empty;
        private List<string> _eventSubscriptions = new List<string>();
        private string _mcID = string.Empty;
        private string _deviceID = string.Empty;

        /// <summary>
        /// Constructor creates empty device info
        /// </summary>
        /// <param name="usbID">unique usb id</param>
        /// <param name="proxyDeviceGuid">a globally unique guid associated with the device by device proxy</param>
        public DeviceInfo(string usbID, string proxyDeviceGuid)
        {
           // This constructor reads nothing from the device: the GUID is the one supplied, and
           // every other field stays empty.
           _usbID = usbID;
            _guid = proxyDeviceGuid;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="usbID">device usb id</param>
        /// <param name="deviceAddress">Address object associated with the device</param>
        public DeviceInfo(string usbID, Address deviceAddress)
        {
            // InitializeDeviceInfo opens its own Address from usbID. Because _guid starts empty,
            // the GUID becomes the device's UUID.
            _usbID = usbID;
                        
            InitializeDeviceInfo();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="usbID">device usb id</param>
        public DeviceInfo(string usbID)
        {
            // Same initialization as the constructor above; only the port name is needed.
            _usbID = usbID;

            InitializeDeviceInfo();
        }

        /// <summary>
        /// returns a uuid
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="hardwareMacAddress"></param>
        /// <returns></returns>
        public static string GetUUID(string serialNumber, string hardwareMacAddress)
        {
            // Writes each serial character's code as two lowercase hex digits. Before each
            // character it adds a dash when the string is already 8, 13 or 18 long. It then
            // appends a dash and the MAC and upper-cases the result. For example, serial "AB123"
            // with MAC "0011aabbccdd" gives "41423132-33-0011AABBCCDD".
            string uuid = "";
            foreach (char c in serialNumber)
            {
                int value = c;
                if (uuid.Length == 8 || uuid.Length == 13 || uuid.Length == 18)
                {
                    uuid += "-";
                }
                // The int code goes to a string and back to an unsigned value before formatting,
                // e.g. 'A' → 65 → "41".
                uuid += string.Format("{0:x2}", Convert.ToUInt32(value.ToString()));
            }
            uuid = uuid + "-" + hardwareMacAddress;

            return uuid.ToUpper();
        }
        #region Helper functions
        /// <summary>
        /// Fetches device information using Device Address
        /// </summary>
        private void InitializeDeviceInfo()
        {
            // The using block disposes the Address after every read. If creation returns null, all
            // fields stay empty.
            using (Address deviceAddress = Address.CreateAddressFromPortName(_usbID))
            {
                if (deviceAddress != null)
                {
                    // An empty product configuration skips model, version, hardware address,
                    // serial, UUID and IP addresses, but the device ID is still read below.
                    String xmlTree = UIOHelper.GetXMLTreeAsString(deviceAddress, "/DevMgmt/ProductConfigDyn.xml");
                    if (xmlTree != String.Empty)
                    {
                        _makeAndModel = UIOHelper.GetMakeAndModel(xmlTree);
                        _makeAndModelBase = UIOHelper.GetMakeAndModelBase(xmlTree);

                        _version = UIOHelper.GetVersion(xmlTree);

                        String setupxmlTree = UIOHelper.GetXMLTreeAsString(deviceAddress, "/DevMgmt/IOConfigDyn.xml");

                        // GetHardwareAddress throws when the IO configuration is malformed or
                        // neither of its paths matches. The catch then retries with the
                        // /IoMgmt/Adapters resource, and an exception from that retry leaves the
                        // constructor.
                        try
                        {
                            if (setupxmlTree != String.Empty)
                            {
                                _hardwareAddress = UIOHelper.GetHardwareAddress(setupxmlTree);
                            }
                        }
                        catch
                        {
                            String ioMgmtResourceTree = UIOHelper.GetXMLTreeAsString(deviceAddress, "/IoMgmt/Adapters");
                            if (ioMgmtResourceTree != String.Empty)
                            {
                                _hardwareAddress = UIOHelper.GetHardwareAddress(ioMgmtResourceTree);
                            }
                        }
                        // Serial number and UUID are parsed from a new fetch of the same product
                        // configuration resource.
                        String identxmlTree = UIOHelper.GetXMLTreeAsString(deviceAddress, "/DevMgmt/ProductConfigDyn.xml");
                        _serialNumber = UIOHelper.GetSerialNumber(identxmlTree);

                        // The constructors that call this method leave _guid empty. The GUID
                        // therefore always becomes the dd:UUID text, or an empty string if the
                        // device gives none.
                        if (_guid == string.Empty)
                        {
                            _guid = UIOHelper.GetUUID(identxmlTree);
                        }
                        
                        String setupxmlTree_1 = UIOHelper.GetXMLTreeAsString(deviceAddress, "/DevMgmt/IOConfigDyn.xml");                        

                        // IP4 and IP6 address is gotton from IO mgmt
                        if (setupxmlTree_1 == string.Empty)
                        {
                            String ioMgmtManifestResourceTree = UIOHelper.GetXMLTreeAsString(deviceAddress, "/IoMgmt/IoMgmtManifest.xml");
                            if (ioMgmtManifestResourceTree != String.Empty)
                            {
                                string networkURN = UIOHelper.GetNetworkURNFromManifestXML(ioMgmtManifestResourceTree);
                                if (networkURN != string.Empty)
                                {
                                    setupxmlTree_1 = UIOHelper.GetXMLTreeAsString(deviceAddress, networkURN);
                                }
                            }
                        }

                        if (setupxmlTree_1 != String.Empty)
                        {
                            // Both parsers load the same text. Malformed text makes LoadXml throw
                            // out of the constructor.
                            _ipv4Address = UIOHelper.GetIP4Address(setupxmlTree_1);
                            _ipv6Address = UIOHelper.GetIP6Address(setupxmlTree_1);
                        }                                                                        
                    }

                    // Fills _deviceID through GetDeviceAttributes with the arguments 0 and 1024. A
                    // nonzero return and non-empty text are both required before MCID is
                    // extracted.
                    _deviceIDbytes = deviceAddress.GetDeviceAttributes(0, out _deviceID, 1024);

                    if ((_deviceIDbytes != 0) && (string.IsNullOrEmpty(_deviceID) != true))
                    {
                        this.ExtractMCID(_deviceID, out _mcID);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Extracts the MCID info from the device ID resource
        /// </summary>
        /// <param name="deviceID">device ID string</param>
        /// <param name="mcID">out MC ID parameter</param>
        private void ExtractMCID(string deviceID, out string mcID)
        {
            // mcID is null from here on, so MCID ends up null, not empty, when no "MCT:" marker is
            // found.
            mcID     = null;

            string mcId = null;
            string mclID = null;
            string mcVersion = null;
            string micValue = null;

            int beginIdx    = -1;
            int beginMCVIdx = -1;
            int endMCVIdx   = -1;
            int micValueLen = -1;
            
            if (!string.IsNullOrEmpty(deviceID))
            {
                beginIdx  = deviceID.IndexOf("MCT:");
                beginMCVIdx = deviceID.IndexOf("MCV:");
                // The copy runs from "MCT:" up to seven characters past the start of "MCV:". For
                // example, in "MCT:AB;MCL:CD;MCV:3.0;" MCV: starts at 14, so the end is 21 and the
                // copy is "MCT:AB;MCL:CD;MCV:3.0". Without "MCV:", or when the string ends
                // sooner, the copy runs to the end of the string.
                endMCVIdx = (beginMCVIdx == -1) ? deviceID.Length : Math.Min(beginMCVIdx + 7, deviceID.Length);

                // Extract the MIC Identifier string
                if (beginIdx != -1)
                {
                    if (beginIdx != -1)
                    {
                        micValueLen = endMCVIdx - beginIdx;
                    }

                    micValue = deviceID.Substring(beginIdx, micValueLen).Trim();
                }

                // Obtain the MC Identifier
                if (!string.IsNullOrEmpty(micValue))
                {
                    // Continuing the example, the result is "wsmct:AB;wsmcl:CD;wsmcv:3.0". Replace
                    // acts on every occurrence, so these letter sequences are renamed wherever
                    // they appear in the copied text.
                    mcId   = micValue.Replace("MCT", "wsmct");
                    mclID  = mcId.Replace("MCL", "wsmcl");
                    mcID   = mclID.Replace("MCV", "wsmcv");
                }
            }
        }
        #endregion Helper functions


        #region properties

        public string SerialNumber
        {
            get { return _serialNumber; }
        }

        public string IPV4Address
        {
            get { return _ipv4Address; }
        }

        public string IPV6Address
        {
            get { return _ipv6Address; }
        }

        public string FirmwareVersion
        {
            get { return _version; }
        }

        public string HostName
        {
            get { return _hostName; }
        }

        public string MakeAndModel
        {
            get { return _makeAndModel; }
        }

        public string MakeAndModelBase{
            get { return _makeAndModelBase; }
        }

        public string HardwareAddress
        {
            get { return _hardwareAddress; }
        }

        public string USBID
        {
            get { return _usbID; }
        }

        public string GUID
        {
            get { return _guid; }          
        }

        public string MCID
        {
            get { return _mcID; }
            // The only writable property. Every other value is fixed once the constructor returns.
            set { _mcID = value; }
        }
        #endregion properties
    }
}
