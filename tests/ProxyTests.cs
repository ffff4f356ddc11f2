/*
 * The device proxy (002, as 003 starts it): start and stop, the REST pass-through to the printer,
 * WS-Transfer Get and the service metadata, and the rules they rest on.
 */
using System;
using System.IO;
using System.Linq;
using IXVEVO.Device.Proxy;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests
{
    public class ProxyTests
    {
        /// <summary>
        /// Within this class the name Guid refers to this constant rather than System.Guid; it is
        /// the GUID the sample printer on USB001 is reached by.
        /// </summary>
        const string Guid = TestEnv.SampleGuid;

        [Fact]
        public void StartHostsThePrinterAndStopClosesIt()
        {
            // With WCF's own discovery asked for, which Mono cannot serve, the host still opens.
            using (new TestEnv("EnableCustomDiscovery", "false"))
            {
                // The log is deleted first, so the checks after the stop read only what this run
                // wrote.
                string log = Path.Combine(IXVEVO.Common.Utils.PathUtils.GetInstallDirectory(), "HPWSProxyServiceLog.log");
                File.Delete(log);
                int port, transferPort;
                using (var proxy = new RunningProxy())
                {
                    // The ports are copied out so that they can still be checked after the proxy
                    // is disposed.
                    port = proxy.Port;
                    // With no port saved yet, 8080 is expected as the assigned port in both the
                    // registry and the config.
                    Assert.Equal("8080", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\HPLedmProxyAgent").GetValue("Port"));
                    Assert.Equal("8080", TestEnv.ConfigValue("AssignedPort"));
                    Assert.Contains("Endpoint is " + proxy.BaseAddress + "/" + Guid, proxy.Output);
                    // With no WSTransferPort in the registry, the transfer endpoint is expected on
                    // 8090; the error line that the log check below looks for names this missing
                    // value.
                    transferPort = new Uri(proxy.TransferAddress(Guid)).Port;
                    Assert.Equal(8090, transferPort);
                    Assert.Contains("Services are hosted successfully", proxy.Output);
                    Assert.True(TestEnv.Listening(port));
                    Assert.True(TestEnv.Listening(transferPort));
                    // A GET that reaches the sample printer through the REST endpoint shows the
                    // host serves requests and does not just listen.
                    Assert.Equal(200, TestEnv.Send("GET", proxy.BaseAddress + "/" + Guid + "/DevMgmt/ProductConfigDyn.xml").Item1);
                }
                // Eventually polls, so the two ports need not refuse connections at the very
                // moment Dispose returns.
                Assert.True(TestEnv.Eventually(() => TestEnv.Refused(port) && TestEnv.Refused(transferPort)));
                // LogLevel Error: the error lines only.
                Assert.Contains("No WSTransferPort information present in the registry", File.ReadAllText(log));
                Assert.DoesNotContain("Services are hosted successfully", File.ReadAllText(log));
            }
        }

        [Fact]
        public void SimulatedModeHostsTwoFakeDevices()
        {
            // In simulated mode two fake devices, GUID_USBOO0 and GUID_USBOO1, are hosted instead
            // of the sample printer, whose GUID must not appear in the output.
            using (new TestEnv("SimulatedMode", "true"))
            using (var proxy = new RunningProxy())
            {
                Assert.Contains("Endpoint is " + proxy.BaseAddress + "/GUID_USBOO0", proxy.Output);
                Assert.Contains("Endpoint is " + proxy.BaseAddress + "/GUID_USBOO1", proxy.Output);
                Assert.NotEmpty(proxy.TransferAddress("GUID_USBOO1"));
                Assert.DoesNotContain("/" + Guid, proxy.Output);
                // The fake device's transfer address must have a port that is really listening,
                // not just appear in the output.
                Assert.True(TestEnv.Listening(new Uri(proxy.TransferAddress("GUID_USBOO0")).Port));
            }
        }

        [Fact]
        public void RestRequestsReachEachPrinter()
        {
            using (var env = new TestEnv())
            {
                // A second printer folder on USB002 with its own serial and GUID, so each request
                // must reach the folder that matches the GUID in its URL.
                const string secondGuid = "aaaaaaaa-bbbb-cccc-dddd-000000000002";
                string second = env.AddPrinter("USB002", "CN87654321", secondGuid);
                using (var proxy = new RunningProxy())
                {
                    // Each tuple holds a GUID, the serial expected in that printer's product
                    // configuration, and that printer's folder, so the file checks look straight
                    // into the right folder.
                    foreach (var printer in new[] { Tuple.Create(Guid, "CN12345678", env.Printer), Tuple.Create(secondGuid, "CN87654321", second) })
                    {
                        string device = proxy.BaseAddress + "/" + printer.Item1;
                        var get = TestEnv.Send("GET", device + "/DevMgmt/ProductConfigDyn.xml");
                        Assert.Equal(200, get.Item1);
                        Assert.Contains("<dd:SerialNumber>" + printer.Item2 + "</dd:SerialNumber>", get.Item2);
                        // The printer's 404 for a file it does not have comes back unchanged.
                        Assert.Equal(404, TestEnv.Send("GET", device + "/DevMgmt/Missing.xml").Item1);

                        // PUT writes the body into the printer's folder at the requested path,
                        // creating DevMgmt if needed; the GET after it reads the body back through
                        // the proxy.
                        Assert.Equal(200, TestEnv.Send("PUT", device + "/DevMgmt/New.xml", "<a>put</a>").Item1);
                        Assert.Contains("<a>put</a>", File.ReadAllText(Path.Combine(printer.Item3, "DevMgmt", "New.xml")));
                        Assert.Contains("<a>put</a>", TestEnv.Send("GET", device + "/DevMgmt/New.xml").Item2);
                        Assert.Equal(200, TestEnv.Send("DELETE", device + "/DevMgmt/New.xml").Item1);
                        Assert.False(File.Exists(Path.Combine(printer.Item3, "DevMgmt", "New.xml")));
                        // The second DELETE finds no file, so the printer's 404 comes back.
                        Assert.Equal(404, TestEnv.Send("DELETE", device + "/DevMgmt/New.xml").Item1);
                    }
                }
            }
        }

        [Fact]
        public void FaultingRestRequestGetsA500AndTheProxyGoesOn()
        {
            using (new TestEnv("SimulatedMode", "true"))
            using (var proxy = new RunningProxy())
            {
                // The fake devices have no DeviceInfo, so their requests fault.
                Assert.Equal(500, TestEnv.Send("GET", proxy.BaseAddress + "/GUID_USBOO0/DevMgmt/ProductConfigDyn.xml").Item1);
                Assert.Equal(500, TestEnv.Send("GET", proxy.BaseAddress + "/GUID_USBOO1/DevMgmt/ProductConfigDyn.xml").Item1);
                // After both faults the service root still answers 200, so a faulting request does
                // not take the host down.
                Assert.Equal(200, TestEnv.Send("GET", proxy.BaseAddress + "/").Item1);
            }
        }

        [Fact]
        public void StatusCodesCredentialsAndMethodsAreMapped()
        {
            using (var env = new TestEnv())
            using (var proxy = new RunningProxy())
            {
                string device = proxy.BaseAddress + "/" + Guid;
                // The printer's 201 for POST comes back as 200.
                Assert.Equal(200, TestEnv.Send("POST", device + "/DevMgmt/Posted.xml", "<b>post</b>").Item1);
                Assert.Contains("<b>post</b>", File.ReadAllText(Path.Combine(env.Printer, "DevMgmt", "Posted.xml")));
                // OPTIONS is none of GET, PUT, POST and DELETE, so the printer's 405 is expected
                // back.
                Assert.Equal(405, TestEnv.Send("OPTIONS", device + "/DevMgmt/Posted.xml").Item1);

                // Firmware paths answer 404 without asking the printer.
                Directory.CreateDirectory(Path.Combine(env.Printer, "Firmware"));
                File.WriteAllText(Path.Combine(env.Printer, "Firmware", "Image.xml"), "<f/>");
                // The Firmware file does exist in the printer's folder, yet GET gets 404, and PUT
                // also gets 404 and leaves its content as <f/>.
                Assert.Equal(404, TestEnv.Send("GET", device + "/Firmware/Image.xml").Item1);
                Assert.Equal(404, TestEnv.Send("PUT", device + "/Firmware/Image.xml", "<g/>").Item1);
                Assert.Equal("<f/>", File.ReadAllText(Path.Combine(env.Printer, "Firmware", "Image.xml")));

                // Once .password exists, the printer compares each request's password with the
                // file's trimmed text, so a wrong password and no password both get 401.
                File.WriteAllText(Path.Combine(env.Printer, ".password"), "secret");
                Assert.Equal(401, TestEnv.Send("GET", device + "/DevMgmt/ProductConfigDyn.xml", user: "admin", password: "wrong").Item1);
                Assert.Equal(401, TestEnv.Send("GET", device + "/DevMgmt/ProductConfigDyn.xml").Item1);
                Assert.Equal(200, TestEnv.Send("GET", device + "/DevMgmt/ProductConfigDyn.xml", user: "admin", password: "secret").Item1);
                // The credentials of one request do not stay for the next.
                Assert.Equal(401, TestEnv.Send("GET", device + "/DevMgmt/ProductConfigDyn.xml").Item1);
            }
        }

        [Fact]
        public void WsTransferGetAnswersTheDeviceMetadata()
        {
            using (new TestEnv())
            using (var proxy = new RunningProxy())
            {
                string to = proxy.TransferAddress(Guid);
                // A WS-Transfer Get with an anonymous ReplyTo and an empty body, addressed to the
                // sample printer's transfer endpoint.
                string request = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"><s:Header>"
                    + "<a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2004/09/transfer/Get</a:Action><a:MessageID>urn:uuid:0f0e0d0c-0000-1111-2222-333344445555</a:MessageID>"
                    + "<a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo><a:To s:mustUnderstand=\"1\">" + to + "</a:To>"
                    + "</s:Header><s:Body/></s:Envelope>";
                var reply = TestEnv.Send("POST", to, request, "application/soap+xml; charset=utf-8");
                Assert.Equal(200, reply.Item1);
                // The last child of the reply envelope is taken as the Body, and its single child
                // must be a mex Metadata element.
                var body = System.Xml.Linq.XDocument.Parse(reply.Item2).Root.Elements().Last().Elements().Single();
                Assert.Equal("{http://schemas.xmlsoap.org/ws/2004/09/mex}Metadata", body.Name.ToString());
                // The metadata values come from the sample printer's files, and the hosted service
                // points at the device's DiscoveryTree.xml under the REST base address.
                Assert.Contains("<wsdp:SerialNumber>CN12345678</wsdp:SerialNumber>", reply.Item2);
                Assert.Contains("<wsdp:FirmwareVersion>2016-05-20</wsdp:FirmwareVersion>", reply.Item2);
                Assert.Contains("<wsdp:ModelNumber>M402dn</wsdp:ModelNumber>", reply.Item2);
                Assert.Contains("<wsdp:ModelUrl>http://www.hp.com/support/ljm402series/</wsdp:ModelUrl>", reply.Item2);
                Assert.Contains("<wsa:Address>" + proxy.BaseAddress + "/" + Guid + "/DevMgmt/DiscoveryTree.xml</wsa:Address>", reply.Item2);
                Assert.Contains("<wsdp:ServiceId>http://www.hp.com/schemas/imaging/con/ledm/discoverytree/2007/07/01</wsdp:ServiceId>", reply.Item2);
            }
        }

        [Fact]
        public void ModelNumberAndUrlComeFromTheLastWordOfTheModel()
        {
            using (var env = new TestEnv())
            {
                // The model text in the product configuration is replaced, so the derivation is
                // checked on a second shape of model name.
                string config = Path.Combine(env.Printer, "DevMgmt", "ProductConfigDyn.xml");
                File.WriteAllText(config, File.ReadAllText(config).Replace("Sample Printer M402dn", "Sample Color MFP CM1415fnw"));
                // GetDeviceMetadata is called directly, with no proxy running; the second metadata
                // section holds the model.
                var metadata = new HPLEDMDeviceImpl().GetDeviceMetadata(new DeviceInfo("USB001"), Guid);
                string model = metadata.MetadataSection[1].Item.OuterXml;
                // Traced from the expected values: the last word of "Sample Color MFP CM1415fnw"
                // is CM1415fnw, which becomes the model number, and the URL path takes it
                // lower-cased with the letters after the digits dropped, as ljcm1415series, just
                // as M402dn gave ljm402series.
                Assert.Contains("<wsdp:ModelNumber>CM1415fnw</wsdp:ModelNumber>", model);
                Assert.Contains("<wsdp:ModelUrl>http://www.hp.com/support/ljcm1415series/</wsdp:ModelUrl>", model);
            }
        }

        [Fact]
        public void UsbPrinterListLeavesFaxPrintersOut()
        {
            using (var env = new TestEnv())
            {
                // A second printer is added, then the later of the two driver names, taken as
                // USB002's entry, is renamed to a fax driver, so only USB001 should be listed.
                env.AddPrinter("USB002", "CN87654321", "aaaaaaaa-bbbb-cccc-dddd-000000000002");
                string repository = File.ReadAllText(env.Repository);
                int second = repository.LastIndexOf("Sample Printer M402dn PCL 6");
                File.WriteAllText(env.Repository, repository.Substring(0, second) + "Sample Fax Driver" + repository.Substring(second + "Sample Printer M402dn PCL 6".Length));
                Assert.Equal(new[] { "USB001" }, Win32_Printer.GetUSBPrinterList().Select(p => p.PortName));
            }
        }

        [Fact]
        public void DeviceInfoReadsTheDeviceIdAndEachNetworkLayout()
        {
            using (var env = new TestEnv())
            {
                // A default namespace on the root of the IO configuration.
                string ioConfig = Path.Combine(env.Printer, "DevMgmt", "IOConfigDyn.xml");
                // Adds a default namespace to the root of IOConfigDyn.xml; the hardware and IP
                // addresses must still be read from it.
                File.WriteAllText(ioConfig, File.ReadAllText(ioConfig).Replace("<iocfgdyn2:IOConfigDyn ", "<iocfgdyn2:IOConfigDyn xmlns=\"urn:default\" "));
                // A device ID whose MCV value ends the string.
                string deviceId = Path.Combine(env.Printer, ".deviceid");
                File.WriteAllText(deviceId, "MFG:Sample;MDL:Sample Printer M402dn;MCT:MF;MCL:DI;MCV:1");
                var info = new DeviceInfo("USB001");
                // MCID turns MCT, MCL and MCV into wsmct, wsmcl and wsmcv, keeping their order and
                // values, even when MCV ends the string with no closing semicolon.
                Assert.Equal("00112233AABB", info.HardwareAddress);
                Assert.Equal("192.0.2.15", info.IPV4Address);
                Assert.Equal("2001:db8::211:22ff:fe33:aabb", info.IPV6Address);
                Assert.Equal("wsmct:MF;wsmcl:DI;wsmcv:1", info.MCID);

                // No IO configuration: the addresses come from the network profile the manifest names.
                File.Delete(ioConfig);
                // The namespace declarations shared by the manifest and the profile written below.
                string io = "xmlns:io=\"http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30\" xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\"";
                Directory.CreateDirectory(Path.Combine(env.Printer, "IoMgmt", "Adapters", "Wired", "Profiles"));
                // The manifest names one ethernet adapter whose resource is
                // /IoMgmt/Adapters/Wired, and the profile is written at Profiles/Active under that
                // path.
                File.WriteAllText(Path.Combine(env.Printer, "IoMgmt", "IoMgmtManifest.xml"), "<io:Adapters " + io + " xmlns:map=\"http://www.hp.com/schemas/imaging/con/ledm/map/2008/11/30\"><io:Adapter>"
                    + "<io:HardwareConfig><dd:DeviceConnectivityPortType>ethernet</dd:DeviceConnectivityPortType></io:HardwareConfig>"
                    + "<map:ResourceNode><map:ResourceLink><dd:ResourceURI>/IoMgmt/Adapters/Wired</dd:ResourceURI></map:ResourceLink></map:ResourceNode></io:Adapter></io:Adapters>");
                File.WriteAllText(Path.Combine(env.Printer, "IoMgmt", "Adapters", "Wired", "Profiles", "Active"), "<io:Profile " + io + "><io:NetworkProfile>"
                    + "<io:IPv4Network><dd:IPAddress>192.0.2.16</dd:IPAddress></io:IPv4Network><io:IPv6Network><dd:IPAddress>2001:db8::16</dd:IPAddress></io:IPv6Network></io:NetworkProfile></io:Profile>");
                // A device ID without MCV.
                File.WriteAllText(deviceId, "MFG:Sample;MDL:Sample Printer M402dn;MCT:MF;MCL:DI;");
                // A new DeviceInfo reads the files again, so its addresses come from the profile,
                // and MCID ends after wsmcl with the trailing semicolon kept.
                info = new DeviceInfo("USB001");
                Assert.Equal("192.0.2.16", info.IPV4Address);
                Assert.Equal("2001:db8::16", info.IPV6Address);
                Assert.Equal("wsmct:MF;wsmcl:DI;", info.MCID);
            }
        }

        [Fact]
        public void ServiceMetadataIsServedOnTheBaseAddress()
        {
            using (new TestEnv())
            using (var proxy = new RunningProxy())
            {
                // ?wsdl on the base address must return a document containing definitions, the
                // WSDL root element's name, and the base address itself must answer 200.
                var wsdl = TestEnv.Send("GET", proxy.BaseAddress + "/?wsdl");
                Assert.Equal(200, wsdl.Item1);
                Assert.Contains("definitions", wsdl.Item2);
                Assert.Equal(200, TestEnv.Send("GET", proxy.BaseAddress + "/").Item1);
            }
        }
    }
}
