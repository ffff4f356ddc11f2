/*
 * Keeps the registry of printers for the process. It takes port names from
 * Win32_Printer.GetUSBPrinterList and keeps those whose device returns a discovery resource. For
 * each added port it builds a DeviceInfo, stores it in a DeviceInfoCollection and maps the port
 * name to the device's GUID. Lookup and removal go by GUID, and removal clears both stores so they
 * stay in step. Instance creates a shared manager on first use, and a static logger writes to
 * DeviceManager.log in the install directory.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Device.Proxy;
using System.IO;
using IXVEVO.Common.Utils;
using UnifiedIODotNET;

namespace IXVEVO.Web.Services
{
    /// <summary>
    /// Handles device management operations throughout device proxy
    /// </summary>
    internal class DeviceManager
    {
        #region Internal Prop

        /// <summary>
        /// Collection of the managed devices
        /// </summary>
        private DeviceInfoCollection _deviceInfoCollection = new DeviceInfoCollection();
        /// <summary>
        /// Maps port name to GUID. Dictionary.Add throws on a repeated port name, so a port can be
        /// added only once until RemoveDevice clears it. The GUID may be empty when the device gave
        /// no UUID.
        /// </summary>
        Dictionary<string, string> deviceIdToDeviceGuidMap = new Dictionary<string,string>();
        #endregion Internal Prop

        #region External Prop

        #region Public Properties

        /// <summary>
        /// Returns the total numbers of devices managed by the device proxy
        /// </summary>
        public int TotalDevices
        {
            get { return _deviceInfoCollection.Count; }
        }

        /// <summary>
        /// Instance property, which returns the instance of the device manager
        /// </summary>
        public static DeviceManager Instance
        {
            get
            {
                // Created on first access and reused afterwards. The public constructor still
                // allows separate instances, each with its own registry.
                if (_deviceManager == null)
                {
                    _deviceManager = new DeviceManager();
                }
                return _deviceManager;
            }
        }
        #endregion Public Properties

        /// <summary>
        /// Returns port names of printers that answer the discovery resource. Printers with a null
        /// port name are skipped, and the list is empty when none are found.
        /// </summary>
        public List<string> GetUSBPortDetailsOfSupportedPrinters()
        {
            List<string> USBID = new List<string>();

            List<Win32_Printer> printerList = Win32_Printer.GetUSBPrinterList();
            if (printerList != null)
            {
                _logger.WriteLine("Printers not null, number of printers: " + printerList.Count.ToString(), EnumLogSeverity.Information);
                foreach (Win32_Printer printer in printerList)
                {
                    if (printer.PortName != null)
                    {
                        // Each check opens the port and makes an HTTP request to the device.
                        if (IsLedmPrinter(printer.PortName))
                        {                            
                            USBID.Add(printer.PortName);                            
                        }
                    }
                }
            }
            else
            {
                _logger.WriteLine("No printers found", EnumLogSeverity.WarningSevere);
            }

            return USBID;            
        }

        /// <summary>
        /// gets the device guid from device id
        /// </summary>
        /// <param name="usbID">device port</param>
        /// <returns>guid</returns>
        public string GetDeviceGUID(string usbID)
        {
            // The indexer throws KeyNotFoundException for a port that was never added or has been
            // removed.
            return (deviceIdToDeviceGuidMap[usbID]);
        }

        /// <summary>
        /// Add a new device to device manager
        /// </summary>
        /// <param name="usbID">device USB id</param>
        /// <param name="clientDevice">a Address object of the device</param>
        /// <returns>DeviceInfo object</returns>
        public DeviceInfo AddDevice(string usbID, Address clientDevice)
        {
            // The DeviceInfo constructor reads the device. If it throws, nothing is stored. On a
            // repeated port name, Dictionary.Add throws before the new item reaches the
            // collection.
            DeviceInfo deviceInfo = new DeviceInfo(usbID, clientDevice);
            deviceIdToDeviceGuidMap.Add(usbID, deviceInfo.GUID);
            _deviceInfoCollection.AddItem(deviceInfo);
            return deviceInfo;
        }
        
        /// <summary>
        /// Add a new device to device manager using usb port name
        /// </summary>
        /// <param name="usbID">device USB id</param>        
        /// <returns>DeviceInfo object</returns>
        public DeviceInfo AddDevice(string usbID)
        {            
            // Same registration as the overload above, with DeviceInfo opening its own Address
            // from the port name.
            DeviceInfo deviceInfo = new DeviceInfo(usbID);
            deviceIdToDeviceGuidMap.Add(usbID, deviceInfo.GUID);
            _deviceInfoCollection.AddItem(deviceInfo);
            return deviceInfo;
        }

        /// <summary>
        /// finds and returns DeviceInfo object based on given device Guid
        /// </summary>
        /// <param name="devGuid">Device Guid</param>
        /// <returns>DeviceInfo object</returns>
        public DeviceInfo GetDeviceInfo(String devGuid)
        {
            // Returns null when no GUID matches case-insensitively.
            return _deviceInfoCollection.GetDeviceInfo(devGuid);
        }


        /// <summary>
        /// Removes an instance that matches the proxydevice Guid
        /// </summary>
        /// <param name="devGuid">proxy device Guid</param>
        public void RemoveDevice(string devGuid)
        {
            // A lookup returns the first GUID match. Devices that share a GUID, e.g. two with
            // empty UUIDs, are removed one per call, each together with its own port mapping.
            DeviceInfo deviceInfo = this._deviceInfoCollection.GetDeviceInfo(devGuid);
            if (deviceInfo != null)
            {
                deviceIdToDeviceGuidMap.Remove(deviceInfo.USBID);
                _deviceInfoCollection.Remove(deviceInfo);                
            }
        } 
        #endregion Public Methods
        
        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DeviceManager()
        {
            
        }
        #endregion Constructors

        #region Helper Methods

        #region PnP discovery helpers        

        /// <summary>
        /// A port counts as supported when GET /DevMgmt/DiscoveryTree.xml returns status 200 with
        /// content. Any exception, e.g. a failure to open the port, is logged and yields false.
        /// </summary>
        public bool IsLedmPrinter(String portName)
        {
            try
            {
                _logger.WriteLine("Going to call CreateAddressFromPortName", EnumLogSeverity.Information);
                
                using (Address deviceAddress = Address.CreateAddressFromPortName(portName))
                {                    
                    String xmlTree = UIOHelper.GetXMLTreeAsString(deviceAddress, "/DevMgmt/DiscoveryTree.xml");                    
                    if (xmlTree != string.Empty)
                    {
                        return (true);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLine("CreateAddressFromPortName failed with exception " + ex.Message, EnumLogSeverity.WarningSevere);
            }

            return false;
        }

        #endregion // PnP discovery helpers

        #endregion // Helper Methods
                
        #region Data Members
        /// <summary>
        /// Logger of the device manager
        /// </summary>
        private static Logger _logger = new Logger(Path.Combine(PathUtils.GetInstallDirectory(), "DeviceManager.log"), EnumLogSeverity.Verbose);

        /// <summary>
        /// static device manager object
        /// </summary>
        private static DeviceManager _deviceManager = null;
        #endregion Data Members
    }
}
