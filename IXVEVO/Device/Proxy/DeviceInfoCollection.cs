/*
 * Keeps an unordered list of DeviceInfo objects and finds them by GUID or by position. A GUID
 * lookup stores the searched value in the static _guidToSearch and passes a static predicate to
 * List.Find, so the search state is shared by all instances.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Device.Proxy
{
    /// <summary>
    /// Device info collection class, holds all DeviceInfo objects
    /// </summary>
    internal class DeviceInfoCollection
    {
        private List<DeviceInfo>  _deviceInfoList;
        /// <summary>
        /// Written by each GUID lookup just before the search and read by the predicate.
        /// </summary>
        public static string      _guidToSearch;
        public static Guid        _pluginGuid;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceInfoCollection()
        {
            _deviceInfoList = new List<DeviceInfo>();
        }

        /// <summary>
        /// Adds an item to the collection
        /// </summary>
        /// <param name="deviceInfo">deviceInfo object to add to collection</param>
        public void AddItem(DeviceInfo deviceInfo)
        {
             // There is no duplicate check. The same object, or another with an equal GUID, can be
             // added twice, and a GUID lookup then returns the first one.
             _deviceInfoList.Add(deviceInfo);
        }

        /// <summary>
        /// Removes an item from the collection
        /// </summary>
        /// <param name="deviceInfo">deviceInfo object to remove from collection</param>
        public void Remove(DeviceInfo deviceInfo)
        {
            // List.Remove matches with Equals, removes only the first match and does nothing when
            // the object is absent.
            _deviceInfoList.Remove(deviceInfo);
        }

        /// <summary>
        /// returns the number of objects in collection
        /// </summary>
        public int Count
        {
            get { return _deviceInfoList.Count; }
        }

        /// <summary>
        /// searches and returns DeviceInfo object matching the given device guid
        /// </summary>
        /// <param name="devGuid">Device Guid</param>
        /// <returns>returns device info object</returns>
        public DeviceInfo GetDeviceInfo(string devGuid) 
        {
            _guidToSearch = devGuid;
            // Returns null when nothing matches. The comparison is case-insensitive, so "abc"
            // finds "ABC".
            return _deviceInfoList.Find(FindByGuidPredicate);
        }

        /// <summary>
        /// returns the DeviceInfo object at the given position
        /// </summary>
        /// <param name="n">position in the collection</param>
        /// <returns>returns device info object</returns>
        public DeviceInfo GetDeviceInfo(int n)
        {
            // Out-of-range positions return null instead of throwing, e.g. n = Count.
            if (n < 0 || n >= Count)
            {
                return null;
            }

            return _deviceInfoList[n];
        }


        /// <summary>
        /// Predicate used to search for DeviceInfo object, given Guid matches with that contained in DeviceInfo object
        /// </summary>
        /// <param name="deviceInfo">device info object</param>
        /// <returns>true if matches devguid</returns>
        private static bool FindByGuidPredicate(DeviceInfo deviceInfo)
        {
            // A null search value throws here, so a lookup by a null GUID fails instead of
            // returning null.
            if (_guidToSearch.Equals(deviceInfo.GUID, StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }
    }
}
