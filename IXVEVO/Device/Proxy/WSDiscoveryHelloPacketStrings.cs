/*
 * Holds the namespace and action URIs from the SOAP 1.2, WS-Discovery and WS-Addressing
 * specifications that are used to compose a WS-Discovery Hello message.
 */
using System;

namespace IXVEVO.Device.Proxy
{
    /// <summary>
    /// uriWSHello is the Hello action URI, and uriWSDiscoveryTo is the fixed To address that
    /// WS-Discovery multicast messages carry.
    /// </summary>
    public static class WSDiscoveryHelloPacketStrings
    {
        /// <summary>
        /// SOAP uri
        /// </summary>
        public static String uriSOAP = "http://www.w3.org/2003/05/soap-envelope";
        
        /// <summary>
        /// WS discovery uri
        /// </summary>
        public static String uriWSDiscovery = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        
        /// <summary>
        /// WS Addressing uri
        /// </summary>
        public static String uriWSAddressing = "http://schemas.xmlsoap.org/ws/2004/08/addressing";

        /// <summary>
        /// WS Hello uri
        /// </summary>
        public static String uriWSHello = "http://schemas.xmlsoap.org/ws/2005/04/discovery/Hello";

        /// <summary>
        /// WS Discovery to uri
        /// </summary>
        public static String uriWSDiscoveryTo = "urn:schemas-xmlsoap-org:ws:2005:04:discovery";
    }
}
