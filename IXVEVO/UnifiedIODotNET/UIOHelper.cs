/*
 * Reads a device's XML resources over HTTP through an Address and pulls single values out of them
 * with XPath. GetXMLTreeAsString fetches a resource as text, and the Get* parsers take that text
 * as input. The network parsers build their prefix table from the root element's own attributes,
 * so their XPath prefixes resolve only when the document declares them under the same names. The
 * product-information parsers use the fixed URI table from SetW3CNameSpace instead. Most parsers
 * swallow exceptions and return an empty string, but some let XML load errors reach the caller.
 */
using System;
using System.Xml;
using System.Net;

namespace UnifiedIODotNET
{
    /// <summary>
    /// gathers frequently used IXVEVO UIO APIs
    /// </summary>
	public static class UIOHelper
	{
        /// <summary>
        /// gets the xml tree as a string
        /// </summary>
        /// <param name="address">device address</param>
        /// <param name="requesteduri">the resource URI</param>
        /// <returns>the resource at resource URI in string format</returns>
        public static String GetXMLTreeAsString(Address address, String requesteduri)
		{
			// Starts empty, so a failed request, a null response, a non-200 status or any
			// exception all yield an empty string. Callers test for that with != String.Empty.
			String response = String.Empty;

            try
            {
                // The request and the response are both disposed by using blocks; the request goes
                // to the given resource path, e.g. "/DevMgmt/ProductConfigDyn.xml".
                using (HTTPRequest getXMLTree = address.CreateHTTPRequest())
                {
                    getXMLTree.SetMethod("GET");
                    getXMLTree.SetURI(requesteduri);

                    using (HTTPResponse responseObj = getXMLTree.GetResponse())
                    {
                        if (responseObj != null)
                        {
                            // Only HTTP 200 counts; any other status, e.g. 404 for a resource the
                            // device lacks, leaves the result empty.
                            if (responseObj.GetStatusCode() == (int)HttpStatusCode.OK)
                            {
                                response = responseObj.GetContent();
                            }
                        }
                    }
                }
            }
            catch
            { }

            return response;
        }

        /// <summary>
        /// gets the hardware address from the xmldata
        /// </summary>
        /// <param name="XMLdocAsString">IO config xml tree as string</param>
        /// <returns>HardwareMacAddress</returns>
		public static String GetHardwareAddress(String XMLdocAsString)
		{
            // Only the empty string returns early; null goes on to LoadXml.
            if (XMLdocAsString == string.Empty)
            {
                return string.Empty;
            }
			
            String result = String.Empty;

            XmlDocument xmldoc = new XmlDocument();
            // With XmlResolver null, the parser does not fetch external DTDs or entities
            // referenced by the device's XML.
            xmldoc.XmlResolver = null;
            // LoadXml is outside any try block, so malformed text throws to the caller. DeviceInfo
            // catches that and retries with another resource.
            xmldoc.LoadXml(XMLdocAsString);
            if (xmldoc == null)
            {
                return String.Empty;
            }
            XmlNamespaceManager namesapcemgr = GetNameSpaceMgrFromXmlDoc(xmldoc);
	
			// The first path uses the io:Adapter layout and picks only the ethernet port. When
			// that node is missing, SelectSingleNode returns null and reading InnerText throws,
			// which moves control to the dd3:IOAdaptorConfig layout.
			try
			{
                result = xmldoc.SelectSingleNode("//io:Adapter/io:HardwareConfig[dd:DeviceConnectivityPortType='ethernet']/dd:MacAddress", namesapcemgr).InnerText;
			}
			catch
			{
                // If this second path also matches nothing, its exception leaves the method.
                result = xmldoc.SelectSingleNode("//dd3:IOAdaptorConfig[dd:DeviceConnectivityPortType='ethernet']/dd3:NetworkAdaptorConfig/dd:HardwareAddress", namesapcemgr).InnerText;
			}

			return result;
		}

        /// <summary>
        /// gets xml namespace from tree
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static XmlNamespaceManager GetNameSpaceMgrFromXmlDoc(XmlDocument doc)
        {
            // Each root attribute but a default namespace declaration is registered with its local
            // name as the prefix and its value as the URI, whether or not it is a namespace
            // declaration. For example, xmlns:dd="…" becomes prefix dd.
            XmlElement elem = doc.DocumentElement;
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);

            XmlAttributeCollection AttributeCol = elem.Attributes;
            foreach (XmlAttribute currAttribute in AttributeCol)
            {
                // A default namespace declaration has no prefix to register; xmlns is reserved.
                if (currAttribute.Name != "xmlns")
                {
                    nsMgr.AddNamespace(currAttribute.LocalName, currAttribute.Value);
                }
            }

            return (nsMgr);
        }

        /// <summary>
        /// Gets IP6 address
        /// </summary>
        /// <param name="xmlProfileDocAsString">xml doc as string</param>
        /// <returns>IP6 address</returns>
        public static string GetIP6Address(string xmlProfileDocAsString)
        {
            // Handles two layouts: an io:Profile document, or, when the XPath evaluation throws,
            // the iocfgdyn2:IOConfigDyn layout read through GetFromJCLDevice.
            XmlDocument ipv6Doc = new XmlDocument();
            ipv6Doc.XmlResolver = null;
            ipv6Doc.LoadXml(xmlProfileDocAsString);
            if (ipv6Doc == null)
            {
                return string.Empty;
            }
            string ipAddress = string.Empty;

            // The root-attribute prefix table of GetNameSpaceMgrFromXmlDoc.
            XmlNamespaceManager nsMgr = GetNameSpaceMgrFromXmlDoc(ipv6Doc);

            XmlNode ipNode = null;

            // An undeclared prefix such as io makes SelectSingleNode throw, and that is how a
            // document without io:Profile reaches the fallback. A declared but absent path only
            // prints a console message and returns empty, without trying the fallback.
            try
            {
                ipNode = ipv6Doc.SelectSingleNode("io:Profile/io:NetworkProfile/io:IPv6Network/dd:IPAddress", nsMgr);
                if (ipNode == null)
                {
                    Console.Write("\n\tInValid Xpath");
                }
                else
                {
                    ipAddress = ipNode.InnerText;                
                    return ipAddress;
                }
            }
            catch
            {
                // The fallback reuses this namespace manager, so its iocfgdyn2, dd3 and dd
                // prefixes must also be declared on the root.
                ipAddress = GetFromJCLDevice(ipv6Doc, "ipv6", nsMgr);
            }
            return ipAddress;            
        }

        /// <summary>
        /// Gets ip address from fx2 device
        /// </summary>
        /// <param name="doc">xml doc</param>
        /// <param name="IPType">ipv6 or ipv4</param>
        /// <param name="namesapcemgr">xml ns manager</param>
        /// <returns></returns>
        private static string GetFromJCLDevice(XmlDocument doc, string IPType, XmlNamespaceManager namesapcemgr)
        {
            // Walks every dd3:NetworkAdaptorConfig and returns the dd:IPAddress of the first
            // dd3:IPVersionConfig whose dd:IPVersionSupport text equals IPType exactly. Any
            // exception yields an empty string.
            string ipAddress = String.Empty;                        

            try
            {
                if (doc == null)
                {
                    return string.Empty;
                }

                // Only the two lowercase strings are accepted, so "IPv4" returns empty.
                if ((IPType != "ipv4") && (IPType != "ipv6"))
                {
                    return string.Empty;
                }

                XmlNodeList adaptorNodeList = doc.SelectNodes("iocfgdyn2:IOConfigDyn/dd3:IOAdaptorConfig/dd3:NetworkAdaptorConfig", namesapcemgr);
                if (adaptorNodeList == null)
                {
                    Console.Write("\n\tInValid Xpath");
                    return ipAddress;
                }

                {
                    foreach (XmlNode node in adaptorNodeList)
                    {
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            // Matching uses the qualified Name, and the indexers below do the
                            // same. The document must therefore use the literal prefixes dd3 and
                            // dd on these elements.
                            if (child.Name == "dd3:IPVersionConfig")
                            {
                                XmlNode ipVersionNode = child["dd:IPVersionSupport"];
                                if (ipVersionNode == null)
                                {
                                    // A version config without dd:IPVersionSupport ends the scan
                                    // of this adaptor's children, and the search continues with
                                    // the next adaptor.
                                    break;
                                }

                                if (ipVersionNode.InnerText == IPType)
                                {
                                    XmlNode ipConfig = child["dd3:IPConfig"];
                                    // A missing dd3:IPConfig or dd:IPAddress throws here; the
                                    // catch turns that into an empty result.
                                    ipAddress = ipConfig["dd:IPAddress"].InnerText;
                                    return (ipAddress);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return (ipAddress);
        }

        /// <summary>
        /// Gets ip4 address
        /// </summary>
        /// <param name="xmlProfileDocAsString">xml doc as string</param>
        /// <returns>ip4 address</returns>
        public static string GetIP4Address(string xmlProfileDocAsString)
        {
            // Same two-layout lookup as GetIP6Address, using the IPv4Network path and passing
            // "ipv4" to the fallback.
            XmlDocument ipv4Doc = new XmlDocument();
            ipv4Doc.XmlResolver = null;
            ipv4Doc.LoadXml(xmlProfileDocAsString);
            if (ipv4Doc == null)
            {
                return string.Empty;
            }

            string ipAddress = string.Empty;

            XmlNamespaceManager nsMgr = GetNameSpaceMgrFromXmlDoc(ipv4Doc);

            XmlNode ipNode = null;

            try
            {
                ipNode = ipv4Doc.SelectSingleNode("io:Profile/io:NetworkProfile/io:IPv4Network/dd:IPAddress", nsMgr);
                if (ipNode == null)
                {
                    Console.Write("\n\tInValid Xpath");                    
                }
                else
                {
                    ipAddress = ipNode.InnerText;
                    return ipAddress;
                }
            }
            catch
            {
                 ipAddress = GetFromJCLDevice(ipv4Doc, "ipv4", nsMgr);
            }
            return ipAddress;            
        }

        /// <summary>
        /// Get network urn from xml doc
        /// </summary>
        /// <param name="XMLdocAsString">xml doc as string</param>
        /// <returns>network urn</returns>        
        public static string GetNetworkURNFromManifestXML(string XMLdocAsString)
        {
            // Finds the first io:Adapter whose io:HardwareConfig reports port type ethernet. It
            // returns that adapter's map:ResourceNode/map:ResourceLink/dd:ResourceURI text with
            // "/Profiles/Active" appended, so a URI U becomes U/Profiles/Active.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(XMLdocAsString);
            if (xmldoc == null)
            {
                return(string.Empty);
            }

            string retVal = string.Empty;

            XmlNamespaceManager nsMgr = GetNameSpaceMgrFromXmlDoc(xmldoc);
            // This query runs outside the try block, so a document whose root does not declare io
            // throws to the caller.
            XmlNodeList xmlnodeList = xmldoc.SelectNodes("io:Adapters/io:Adapter", nsMgr);
            if (xmlnodeList == null)
            {
                Console.Write("\n\tInValid Xpath");
                return retVal;
            }
            
            try
            {
                foreach (XmlNode xmlnode in xmlnodeList)
                {
                    foreach (XmlNode child in xmlnode.ChildNodes)
                    {
                        if (child.Name == "io:HardwareConfig")
                        {
                            // A HardwareConfig without dd:DeviceConnectivityPortType throws on
                            // InnerText and is caught. That ends the search with an empty result
                            // instead of trying later adapters.
                            string portType = child["dd:DeviceConnectivityPortType"].InnerText;
                            if (portType == "ethernet")
                            {
                                // The resource node is read from the adapter, a sibling of
                                // HardwareConfig, not from HardwareConfig itself.
                                XmlNode resourceNode = xmlnode["map:ResourceNode"];
                                if (resourceNode == null)
                                {
                                    // The first ethernet adapter decides the result; if it lacks
                                    // the link, the method returns empty without looking at later
                                    // adapters.
                                    return retVal;
                                }

                                XmlNode resourceLink = resourceNode["map:ResourceLink"];
                                if (resourceLink == null)
                                {
                                    return retVal;
                                }

                                retVal = resourceLink["dd:ResourceURI"].InnerText;
                                // An empty URI is returned as is, so the suffix is never appended
                                // to nothing.
                                if (retVal == "")
                                {
                                    return retVal;
                                }

                                retVal += "/Profiles/Active";
                                return retVal;
                            }                            
                        }
                    }
                }
            }
            catch
            {
                return retVal;
            }

            return retVal;
        }

        #region device info functions
        /// <summary>
        /// gets make and model
        /// </summary>
        /// <param name="xmlTree">the product config dynamic resource</param>
        /// <returns>makeandmodel</returns>
        public static String GetMakeAndModel(String xmlTree)
        {
            // Both empty and null input return empty before any parsing.
            if (xmlTree == String.Empty ||
                xmlTree == null)
            {
                return String.Empty;
            }

            String MAKEANDMODEL = String.Empty;

            // Any load or lookup failure is swallowed, leaving the result empty.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlTree);
                XmlElement elem = doc.DocumentElement;
                // The prefixes come from SetW3CNameSpace, so the match depends on the document
                // using the namespace URIs registered there, whatever prefixes it declares itself.
                XmlNodeList nodeList = elem.SelectNodes("/prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:MakeAndModel",
                    SetW3CNameSpace(doc));
                if ((nodeList != null) && (nodeList.Count > 0))
                {
                    XmlNode mmnode = nodeList[0];
                    if (mmnode != null)
                    {
                        // FirstChild.Value is the element's text. An empty element has a null
                        // FirstChild, and the resulting exception is swallowed, leaving the result
                        // empty.
                        MAKEANDMODEL = mmnode.FirstChild.Value;
                    }
                }
            }
            catch
            { }

            return MAKEANDMODEL;
        }

        /// <summary>
        /// gets the make and model base
        /// </summary>
        /// <param name="xmlTree">productconfigdyn</param>
        /// <returns>makeandmodelbase</returns>
        public static String GetMakeAndModelBase(String xmlTree)
        {
            // Same lookup as GetMakeAndModel, for the dd:MakeAndModelBase element.
            if (xmlTree == String.Empty ||
                xmlTree == null)
            {
                return String.Empty;
            }

            String MAKEANDMODELBASE = String.Empty;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlTree);
                XmlElement elem = doc.DocumentElement;
                XmlNodeList nodeList = elem.SelectNodes("/prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:MakeAndModelBase",
                    SetW3CNameSpace(doc));
                if ((nodeList != null) && (nodeList.Count > 0))
                {
                    XmlNode mmbnode = nodeList[0];
                    if (mmbnode != null)
                    {
                        MAKEANDMODELBASE = mmbnode.FirstChild.Value;
                    }
                }
            }
            catch
            { }

            return MAKEANDMODELBASE;
        }

        /// <summary>
        /// gets the firmware version
        /// </summary>
        /// <param name="xmlTree">the xmltree as string</param>
        /// <returns>version</returns>
        public static String GetVersion(String xmlTree)
        {
            // The value returned is the text of the dd:Date child of dd:Version.
            if (xmlTree == String.Empty ||
                xmlTree == null)
            {
                return String.Empty;
            }

            String VERSION = String.Empty;
            
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlTree);

                XmlElement elem = doc.DocumentElement;
                XmlNodeList nodeList = elem.SelectNodes("/prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:Version/dd:Date",
                    SetW3CNameSpace(doc));
                if ((nodeList != null) && (nodeList.Count > 0))
                {
                    XmlNode verNode = nodeList[0];
                    if (verNode != null)
                    {
                        VERSION = verNode.FirstChild.Value;
                    }
                }
            }
            catch
            { }
            return VERSION;
        }

        /// <summary>
        /// gets the serial number
        /// </summary>
        /// <param name="xmlTree">product config dynamic</param>
        /// <returns>serial number</returns>
        public static String GetSerialNumber(String xmlTree)
        {
            // Same lookup pattern, for dd:SerialNumber.
            if (xmlTree == String.Empty ||
                xmlTree == null)
            {
                return String.Empty;
            }
            
            String SERIALNUMBER = String.Empty;
            
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlTree);

                XmlElement elem = doc.DocumentElement;
                XmlNodeList nodeList = elem.SelectNodes("/prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:SerialNumber",
                    SetW3CNameSpace(doc));
                if ((nodeList != null) && (nodeList.Count > 0))
                {
                    XmlNode snNode = nodeList[0];
                    if (snNode != null)
                    {
                        SERIALNUMBER = snNode.FirstChild.Value;
                    }
                }
            }
            catch
            { }

            return SERIALNUMBER;
        }

        /// <summary>
        /// gets the uuid
        /// </summary>
        /// <param name="xmlTree"></param>
        /// <returns></returns>
        public static String GetUUID(String xmlTree)
        {
            // Same lookup pattern, for dd:UUID. DeviceInfo uses this value as the device GUID.
            if (xmlTree == String.Empty ||
                xmlTree == null)
            {
                return String.Empty;
            }
            
            String UUID = String.Empty;
            
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlTree);

                XmlElement elem = doc.DocumentElement;
            XmlNodeList nodeList = elem.SelectNodes("/prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:UUID",
                SetW3CNameSpace(doc));
            if ((nodeList != null) && (nodeList.Count > 0))
            {
                XmlNode sNode = nodeList[0];
                if (sNode != null)
                {
                    UUID = sNode.FirstChild.Value;
                }
            }
                
            }
            catch
            { }
            return UUID;
        }
        #endregion device info functions

        /// <summary>
        /// Builds a fixed prefix table that does not depend on the document's own declarations.
        /// XPath matches by namespace URI, so a document that uses other prefixes for these URIs
        /// still matches, but one that uses other URIs does not.
        /// </summary>
        public static XmlNamespaceManager SetW3CNameSpace(XmlDocument fromTicket)
        {
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(fromTicket.NameTable);
            nsMgr.AddNamespace("iocfgdyn2", "http://www.hp.com/schemas/imaging/con/ledm/ioconfigdyn/2009/03/17");
            nsMgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            nsMgr.AddNamespace("dd", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/");
            nsMgr.AddNamespace("dd2", "http://www.hp.com/schemas/imaging/con/dictionaries/2008/10/10");
            nsMgr.AddNamespace("dd3", "http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06");
            nsMgr.AddNamespace("iocfgdyn", "http://www.hp.com/schemas/imaging/con/ledm/ioconfigdyn/2007/11/1");
            nsMgr.AddNamespace("ledm", "http://www.hp.com/schemas/imaging/con/ledm/2007/09/21");
            nsMgr.AddNamespace("prdcfgdyn", "http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05");
            nsMgr.AddNamespace("prdcfgdyn2", "http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16");

            return (nsMgr);
        }
	}
}
