/*
 * Resolves the service's runtime settings: the folder of the running assembly, the host's
 * addresses, the http/https choice and the listening port. Most lookups reload
 * ProxyServiceConfig.xml from the install folder with external entity resolution turned off.
 * GetExpandedPath fills the $...$ tokens by calling the other lookups. Its $PORT$ step runs the
 * registry read, which can fall through to FindFreePort. A port taken from the registry or found
 * free is written back to the config's AssignedPort element and saved, and FindFreePort also
 * stores it in the registry, so expanding any path may change both.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;
using System.ServiceModel;

namespace IXVEVO.Common.Utils
{
    public static class PathUtils
    {
        #region member variables
        /// <summary>
        /// Protocol names returned by GetProtocolValue and substituted for the $PROTOCOL$ token.
        /// </summary>
        public const string HTTPS = "https";
        public const string HTTP = "http";
        #endregion

        #region Public Methods

        /// <summary>
        /// This function returns the executing assembly location
        /// </summary>
        /// <returns>Directory path as string</returns>
        public static string GetInstallDirectory()
        {
            // Location is the on-disk path of the assembly holding this class, so the result is
            // this library's own folder, which is where the config files are loaded from.
            string fullPath = Assembly.GetExecutingAssembly().Location;
            return Path.GetDirectoryName(fullPath);
        }

        /// <summary>
        /// This function returns the proxy service hostname's IPV4 address
        /// </summary>
        /// <returns> Host IPV4 address </returns>
        public static string GetHostIPV4AddressAsString()
        {
            return GetHostIPV4Address().ToString();

        }

        public static IPAddress GetHostIPV4Address()
        {
            // Resolves this machine's own name through DNS; a failed lookup surfaces as a
            // SocketException to the caller.
            IPHostEntry ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());

            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
            for (int i = 0; i < ipHostInfo.AddressList.Length; i++)
            {
                ep = new IPEndPoint(ipHostInfo.AddressList[i], 0);
                if (isPublicIPv4(ep))
                {
                    ep.Address = ipHostInfo.AddressList[i];
                    break;
                }
            }
            return ep.Address;
        }

        private static bool isPublicIPv4(IPEndPoint ep)
        {
            if (ep.AddressFamily == AddressFamily.InterNetwork &&
                ep.Address.GetAddressBytes()[0] != 192)
            { return true; }
            return false;
        }

        /// <summary>
        /// This function returns the proxy service hostname
        /// </summary>
        /// <returns> Hostname </returns>
        public static string GetHostName()
        {
            return Dns.GetHostName();
        }

        /// <summary>
        /// This function returns the proxy service hostname's IPV6 address
        /// </summary>
        /// <returns> Host IPV6 address </returns>
        public static string GetHostIPV6Address()
        {
            String strHostName = Dns.GetHostName();
            IPHostEntry ProxyHost = Dns.GetHostEntry(strHostName);
            string strIP = string.Empty;

            // Keeps only the first IPv6 address, because the empty-string check stops later
            // matches from overwriting it; the empty string is returned when the host has none.
            foreach (IPAddress prxyIP in ProxyHost.AddressList)
            {
                // Both enums render as InterNetworkV6, so this text comparison matches IPv6
                // addresses.
                if ((prxyIP.AddressFamily).ToString() == (ProtocolFamily.InterNetworkV6).ToString()
                    && strIP == string.Empty)
                { strIP = prxyIP.ToString(); }
            }

            return strIP;
        }
        /// <summary>
        /// This function returns the protocol HTTP/HTTPS
        /// </summary>
        /// <returns>  protocol value as string e.g. https/http</returns>
        public static string GetProtocolValue()
        {
            string Protocol = string.Empty;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // HTTPS is the default: a missing file, unreadable XML, an absent EnableHTTPS element
            // or an empty one all end in the catch below with this flag still true.
            bool IsHTTPS = true;
            try
            {
                string InstallDir = GetInstallDirectory();
                string fileName = ConfigInfo.CONFIG_FILE.Replace("$INSTALLDIR$", InstallDir);
                xmlDoc.Load(fileName);
                XmlElement root = xmlDoc.DocumentElement;
                XmlNodeList nodeList = root.SelectNodes("/ProxyServiceConfig/EnableHTTPS");
                if (nodeList != null && nodeList.Count > 0)
                {
                    XmlNode xmlNode = nodeList[0];
                    // Only the text false, in any letter case, selects plain http; any other text
                    // keeps https. An empty element has no FirstChild and throws into the catch.
                    if (xmlNode.FirstChild.Value.ToUpper() == "FALSE")
                    {
                        IsHTTPS = false;
                    }
                }
            }
            catch
            {
            }

            if (IsHTTPS == true)
            {
                Protocol = HTTPS;
            }
            else
            {
                Protocol = HTTP;
            }

            return Protocol;
        }

        /// <summary>
        /// This function returns the full path for $INSTALLDIR$, $LOCALHOST$,$PROTOCOL$, $PORT$ and
        ///  $TEMP$ keyword based on input argument
        /// </summary>
        public static string GetExpandedPath(string stringToExpand)
        {
            string InstallDir = PathUtils.GetInstallDirectory();

            string ExpandedPath = stringToExpand.Replace("$INSTALLDIR$", InstallDir);
            ExpandedPath = ExpandedPath.Replace("$LOCALHOST$", PathUtils.GetHostIPV4AddressAsString());
            ExpandedPath = ExpandedPath.Replace("$TEMP$", System.IO.Path.GetTempPath());
            ExpandedPath = ExpandedPath.Replace("$PROTOCOL$", GetProtocolValue());
            // This step calls ReadPortInformationFromRegistry even when the input has no $PORT$
            // token, so every expansion reads the config and registry and may pick and store a
            // port.
            ExpandedPath = ExpandedPath.Replace("$PORT$", ReadPortInformationFromRegistry());
            return ExpandedPath;
        }

        /// <summary>
        /// Get port number assigned for Proxy.
        /// </summary>
        public static string GetAssignedPort()
        {
            string assignedPort = string.Empty;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // Throws if the config cannot be loaded, and returns the empty string when there is no
            // AssignedPort element. The value is read as stored, so it is whatever port the
            // registry read or FindFreePort last saved.
            xmlDoc.Load(GetExpandedPath(ConfigInfo.CONFIG_FILE));
            XmlElement root = xmlDoc.DocumentElement;
            XmlNodeList nodeList = root.SelectNodes("/ProxyServiceConfig/AssignedPort");
            if (nodeList != null && nodeList.Count > 0)
            {
                XmlNode xmlNode = nodeList[0];
                assignedPort = xmlNode.FirstChild.Value;
            }
            return assignedPort;
        }

        /// <summary>
        /// Read port information from registry.
        /// </summary>
        private static string ReadPortInformationFromRegistry()
        {
            // Stays 0, and is returned as "0", when the config has no DefaultRegistryPath element.
            int portNumber = 0;

            //Load Config file as xmlDocument
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            string InstallDir = GetInstallDirectory();
            string fileName = ConfigInfo.CONFIG_FILE;
            fileName = fileName.Replace("$INSTALLDIR$", InstallDir);

            // Unlike in GetProtocolValue, load errors here are not caught and reach the caller.
            xmlDoc.Load(fileName);
            XmlElement root = xmlDoc.DocumentElement;
            //Get the Default registry path Node
            XmlNodeList nodeList = root.SelectNodes("/ProxyServiceConfig/DefaultRegistryPath");
            if (nodeList != null && nodeList.Count > 0)
            {
				// Keys are opened read-only under HKEY_LOCAL_MACHINE, using the path text from the
				// config. Order of preference: a Port value under DefaultRegistryPath, then one
				// under RegistryPath, then a newly found free port.
				RegistryKey registryKey;
                //Open Registry at Default registry path
                XmlNode xmlNode = nodeList[0];
                //Read key value Port and set it to Port variable
                registryKey = Registry.LocalMachine.OpenSubKey(xmlNode.InnerText);
                  
                // If we have default registry path in configuration file and
                // there is no registry key with designated default registry path.
                 if (registryKey == null)
                {
                    // Then we gets backup path from configuration file and 
                    // open that registry key also.
                    nodeList = root.SelectNodes("/ProxyServiceConfig/RegistryPath");
                    // Fallback path, used only when the key at DefaultRegistryPath does not exist.
                    if (nodeList != null && nodeList.Count > 0)
                    {
                        xmlNode = nodeList[0];
                        registryKey = Registry.LocalMachine.OpenSubKey(xmlNode.InnerText);
                        if(registryKey == null )
                        {
                            Console.WriteLine("No Port is assigned");

                            // Neither key exists, so a free port is searched for; FindFreePort
                            // itself saves it to the registry and the config.
                            int freePortNumber = FindFreePort();
                            return freePortNumber.ToString();
                        }
                        else if (registryKey.GetValueNames().Contains("Port") == true)
                        {
                            //Second time port to be re-assigned be  same as before from last entry
                            portNumber = Convert.ToInt32(registryKey.GetValue("Port").ToString());
                            // The stored Port is copied into AssignedPort and the config is saved,
                            // so GetAssignedPort later returns the same number. The config must
                            // contain an AssignedPort element, since the first match is used
                            // without a check. Convert.ToInt32 throws if the registry text is not
                            // an integer.
                            XmlNode tmp = xmlDoc.SelectNodes("/ProxyServiceConfig/AssignedPort")[0];
                            tmp.InnerText = portNumber.ToString();
                            xmlDoc.Save(fileName);
                        }
                        else
                        {
                            registryKey.Close();
                            int freePortNumber = FindFreePort();
                            return freePortNumber.ToString();
                        }
                    }
                }
                else if (registryKey.GetValueNames().Contains("Port") == true)
                {
                    //first time port to be given with same port number as before from default path
                    portNumber = Convert.ToInt32(registryKey.GetValue("Port").ToString());
                    // Same copy as in the fallback branch, here taken from the key at
                    // DefaultRegistryPath.
                    XmlNode tmp = xmlDoc.SelectNodes("/ProxyServiceConfig/AssignedPort")[0];
                    tmp.InnerText = portNumber.ToString();
                    xmlDoc.Save(fileName);
                }
                else
                {
                    // The default key exists but has no Port value; in this case the RegistryPath
                    // fallback is not consulted.
                    registryKey.Close();
                    return FindFreePort().ToString();
                }
                // Null when the default key is missing and the config names no RegistryPath.
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
            return portNumber.ToString();
        }

        /// <summary>
        /// Finding free port number and assign the same in registry. 
        /// Unable to find any free port number between configured 'DefaultPort' 
        /// and 65535 then it will throw a SocketException.
        /// </summary>
        private static int FindFreePort()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // Start of the scan. It stays 0 when DefaultPort is missing or its text is not a valid
            // Int32, since those parse errors are only printed. Errors from loading the file are
            // not caught and propagate.
            int portNumber = 0;
            try
            {
                //Load Config file 
                string InstallDir = GetInstallDirectory();
                string fileName = ConfigInfo.CONFIG_FILE;
                fileName = fileName.Replace("$INSTALLDIR$", InstallDir);
                xmlDoc.Load(fileName);
                XmlElement root = xmlDoc.DocumentElement;
                // Get the Default port from xmlDoc
                XmlNodeList nodeList = root.SelectNodes("/ProxyServiceConfig/DefaultPort");
                if (nodeList != null && nodeList.Count > 0)
                {
                    XmlNode xmlNode = nodeList[0];
                    // For example, DefaultPort 8080 makes the loop below try 8080, 8081 and so on
                    // up to 65535.
                    portNumber = Convert.ToInt32(xmlNode.FirstChild.Value);
                }
            }
            catch (System.FormatException e)
            {
                Console.WriteLine("Input string is not a sequence of digits. " + e.Message);
            }
            catch (System.OverflowException e)
            {
                Console.WriteLine("The number cannot fit in an Int32. " + e.Message);
            }
           
            // Finding free port in range of Start range to Max port number
            for (int port = portNumber; port <= 65535; port++)
            {
                // First we get host entry
                string HostName = Dns.GetHostName();
                IPHostEntry host = Dns.GetHostEntry(HostName);

                // Create a socket to check whether port number is free
                Socket soc = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                    ProtocolType.Tcp);

                // A port counts as free when a TCP socket can bind to it on the address from
                // GetHostIPV4Address. The socket is closed at once, so nothing holds the port
                // after this method returns.
                try
                {
                    // Bind newly created socket to an EndPoint
                    soc.Bind(new IPEndPoint(GetHostIPV4Address(), port));

                    // Close the socket
                    soc.Close();

                    // Make entry in registry
                    string registryRoot = xmlDoc.SelectNodes("/ProxyServiceConfig/RegistryPath")[0].FirstChild.Value;
                    // Records the port as the Port value of the configured RegistryPath under
                    // HKEY_LOCAL_MACHINE; CreateSubKey opens the key if it already exists. Without
                    // write access there, the error is rethrown by the general catch below.
                    RegistryKey key = Registry.LocalMachine.CreateSubKey(registryRoot);
                    key.SetValue("Port", port.ToString());
                    key.Close();

                    // Set value in AssignedPort tag
                    XmlNode tmp = xmlDoc.SelectNodes("/ProxyServiceConfig/AssignedPort")[0];
                    // AssignedPort must exist in the config, since the first match is used without
                    // a check.
                    tmp.InnerText = port.ToString();
                    string InstallDir = GetInstallDirectory();
                    string fileName = ConfigInfo.CONFIG_FILE;
                    fileName = fileName.Replace("$INSTALLDIR$", InstallDir);
                    xmlDoc.Save(fileName);

                    return port;
                }
                // If port number allocated for other processes
                // then next code will throw "AddressAlreadyInUseException"
                // So we check exception and goto next port
                catch (System.ServiceModel.AddressAlreadyInUseException)
                {
                    soc.Close();
                    continue;
                }
                // If port is allocated for other users then
                // SocketException will get thrown with ErrorCode 10013
                // If port is allocated for system 10048.
                catch (System.Net.Sockets.SocketException exp)
                {
                    // Any other socket error code is rethrown and ends the search at this port.
                    if (exp.ErrorCode == (int)SocketError.AddressAlreadyInUse || exp.ErrorCode == (int)SocketError.AccessDenied)
                    {
                        soc.Close();
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception)
                {
                    // Something bad happened, Throw the exception
                    // so that we can log
                    throw;
                }

            }
            // We could not find free port, 
            // Therefor rise socket exception to indicate.
            throw new SocketException((int)SocketError.AddressAlreadyInUse);
        }

        #endregion
    }
}
