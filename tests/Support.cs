/*
 * What the tests share: a copy of the stand-ins' sample data per test, the proxy's config with
 * some elements changed, a clean registry, and plain HTTP requests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml.Linq;
using IXVEVO.Common.Utils;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Copies the sample printer and WMI repository of stubs/ to a folder of the test's own, points
    /// the stand-ins at it, writes the config with the given elements (null removes one) and empties
    /// the proxy's registry keys; Dispose puts the shipped config back.
    /// </summary>
    public class TestEnv : IDisposable
    {
        public const string SampleGuid = "434e3132-3334-3536-3738-00112233aabb";
        public static readonly string Root = Path.GetFullPath(Path.Combine(PathUtils.GetInstallDirectory(), "..", ".."));
        public static readonly string ConfigFile = Path.Combine(PathUtils.GetInstallDirectory(), "ProxyServiceConfig.xml");
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

        public TestEnv(params string[] elementsAndValues)
        {
            Directory.CreateDirectory(Folder);
            CopyFolder(Path.Combine(Root, "stubs", "UnifiedIODotNET", "devices"), Devices);
            File.Copy(Path.Combine(Root, "stubs", "System.Management", "repository.xml"), Repository);
            Environment.SetEnvironmentVariable("UIO_DEVICES", Devices);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Repository);
            WriteConfig(elementsAndValues);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MellaDor", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\MellaDor", false);
        }

        public string Devices { get { return Path.Combine(Folder, "devices"); } }
        public string Printer { get { return Path.Combine(Devices, "USB001"); } }
        public string Repository { get { return Path.Combine(Folder, "repository.xml"); } }

        public static void WriteConfig(params string[] elementsAndValues)
        {
            XDocument config = XDocument.Load(Path.Combine(Root, "IXVEVO", "ProxyServiceConfig.xml"));
            for (int i = 0; i < elementsAndValues.Length; i += 2)
            {
                XElement element = config.Root.Element(elementsAndValues[i]);
                if (elementsAndValues[i + 1] == null)
                    element.Remove();
                else
                    element.Value = elementsAndValues[i + 1];
            }
            config.Save(ConfigFile);
        }

        public static string ConfigValue(string element)
        {
            return (string)XDocument.Load(ConfigFile).Root.Element(element);
        }

        /// <summary>
        /// Replaces the repository's instances with those of the given classes and properties.
        /// </summary>
        public void WriteRepository(params XElement[] instances)
        {
            new XDocument(new XElement("Repository", instances)).Save(Repository);
        }

        /// <summary>
        /// Adds a copy of the sample printer on the given port, with its own serial number and
        /// UUID, and a copy of its Win32_Printer instance.
        /// </summary>
        public string AddPrinter(string port, string serial, string uuid)
        {
            string folder = Path.Combine(Devices, port);
            CopyFolder(Printer, folder);
            string config = Path.Combine(folder, "DevMgmt", "ProductConfigDyn.xml");
            File.WriteAllText(config, File.ReadAllText(config).Replace("CN12345678", serial).Replace(SampleGuid, uuid));
            XDocument repository = XDocument.Load(Repository);
            var printer = new XElement(repository.Root.Elements().First(i => (string)i.Attribute("Class") == "Win32_Printer"));
            printer.Elements().First(p => (string)p.Attribute("Name") == "PortName").Value = port;
            repository.Root.Add(printer);
            repository.Save(Repository);
            return folder;
        }

        public static XElement Instance(string className, params object[] namesTypesValues)
        {
            var instance = new XElement("Instance", new XAttribute("Class", className));
            for (int i = 0; i < namesTypesValues.Length; i += 3)
                instance.Add(new XElement("Property", new XAttribute("Name", namesTypesValues[i]),
                    new XAttribute("Type", namesTypesValues[i + 1]), namesTypesValues[i + 2]));
            return instance;
        }

        public void Dispose()
        {
            WriteConfig();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MellaDor", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\MellaDor", false);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        static void CopyFolder(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(from, to));
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to));
        }

        /// <summary>
        /// Sends one request and returns its status code and body.
        /// </summary>
        public static Tuple<int, string> Send(string method, string url, string body = null, string contentType = "text/xml", string user = null, string password = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = 15000;
            request.Proxy = null;
            // Mono may reuse a kept-alive connection that an earlier test's proxy has closed.
            request.KeepAlive = false;
            if (user != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            if (body != null)
            {
                request.ContentType = contentType;
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream s = request.GetRequestStream())
                    s.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return Tuple.Create((int)response.StatusCode, reader.ReadToEnd());
        }

        /// <summary>
        /// Whether the condition comes true within the given seconds.
        /// </summary>
        public static bool Eventually(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// True when a connection to the port on the host, or on this host, is refused.
        /// </summary>
        public static bool Refused(int port, string host = null)
        {
            try
            {
                using (new System.Net.Sockets.TcpClient(host ?? PathUtils.GetHostIPV4AddressAsString(), port))
                    return false;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return true;
            }
        }

        /// <summary>
        /// True while something listens on the TCP port.
        /// </summary>
        public static bool Listening(int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(ep => ep.Port == port);
        }
    }
}

namespace Backend.Tests
{
    /// <summary>
    /// A proxy started as the console program starts it, with its console output kept; Dispose
    /// stops it as the program does and lets go of what the process keeps for it.
    /// </summary>
    public class RunningProxy : IDisposable
    {
        public readonly IXVEVO.Device.Proxy.DeviceProxyServiceImpl Proxy = new IXVEVO.Device.Proxy.DeviceProxyServiceImpl();
        readonly TextWriter _console = Console.Out;
        readonly Tee _output;

        public RunningProxy()
        {
            _output = new Tee(_console);
            Console.SetOut(_output);
            Proxy.StartProxy();
        }

        /// <summary>
        /// Keeps what is written and hands it on to the console it replaces, so that the lines
        /// the runner writes while a proxy runs, failures included, are not lost.
        /// </summary>
        class Tee : StringWriter
        {
            readonly TextWriter _console;

            public Tee(TextWriter console) { _console = console; }

            public override void Write(char value) { lock (this) { base.Write(value); _console.Write(value); } }

            public override void Write(string value) { lock (this) { base.Write(value); _console.Write(value); } }

            public override void Write(char[] buffer, int index, int count) { lock (this) { base.Write(buffer, index, count); _console.Write(buffer, index, count); } }

            public override string ToString() { lock (this) return base.ToString(); }
        }

        public string Output { get { return _output.ToString(); } }

        public int Port { get { return int.Parse(PathUtils.GetExpandedPath("$PORT$")); } }

        public string BaseAddress { get { return "http://" + PathUtils.GetHostIPV4AddressAsString() + ":" + Port; } }

        public string TransferAddress(string guid)
        {
            return System.Text.RegularExpressions.Regex.Match(Output, @"Endpoint is (http://\S+/" + guid + "/transfer)").Groups[1].Value;
        }

        public void Dispose()
        {
            try
            {
                // A restart runs on the thread of the event that asked for it and ends by starting
                // the WMI watcher again; one stopped before that would leave the watcher running.
                var watching = typeof(IXVEVO.Device.Proxy.DeviceProxyServiceImpl).GetField("_bWatchStarted",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                TestEnv.Eventually(() => (bool)watching.GetValue(Proxy), 30);
                Proxy.StopProxy();
                // Mono closes its netlink socket when the last NetworkAddressChanged handler goes,
                // with a receive still pending on the descriptor that then takes the data of the
                // next socket given that number; a file kept open on it keeps the number taken.
                int netlink = NetlinkDescriptor();
                NetworkChange.NetworkAddressChanged -= Proxy.OnEventNetworkAddressChanged;
                HoldDescriptor(netlink);
                foreach (System.Text.RegularExpressions.Match hosted in System.Text.RegularExpressions.Regex.Matches(Output, @"Hosting endpoint at \S+/(\S+)"))
                    IXVEVO.Web.Services.DeviceManager.Instance.RemoveDevice(hosted.Groups[1].Value);
                // Mono closes the HTTP listeners a moment after Close; one that is still closing
                // when the next proxy opens the same port takes that proxy's connections with it.
                foreach (System.Text.RegularExpressions.Match endpoint in System.Text.RegularExpressions.Regex.Matches(Output, @"Endpoint is \w+://([^/]+):(\d+)/"))
                    TestEnv.Eventually(() => TestEnv.Refused(int.Parse(endpoint.Groups[2].Value), endpoint.Groups[1].Value));
            }
            finally
            {
                Console.SetOut(_console);
            }
        }

        static int NetlinkDescriptor()
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance;
            object change = typeof(NetworkChange).GetField("networkChange", flags).GetValue(null);
            var socket = change == null ? null : (System.Net.Sockets.Socket)change.GetType().GetField("nl_sock", flags).GetValue(change);
            return socket == null ? -1 : socket.Handle.ToInt32();
        }

        /// <summary>
        /// Opens /dev/null until it is given the descriptor, and leaves that file open.
        /// </summary>
        static void HoldDescriptor(int descriptor)
        {
            var others = new System.Collections.Generic.List<FileStream>();
            while (descriptor >= 0)
            {
                var file = new FileStream("/dev/null", FileMode.Open, FileAccess.Read);
                int given = file.SafeFileHandle.DangerousGetHandle().ToInt32();
                if (given == descriptor)
                {
                    // Mono's handle of the closed socket still closes the number once collected,
                    // so the file is never closed or finalized here.
                    GC.SuppressFinalize(file);
                    GC.SuppressFinalize(file.SafeFileHandle);
                    break;
                }
                others.Add(file);
                if (given > descriptor)
                    break;
            }
            others.ForEach(file => file.Dispose());
        }
    }
}
