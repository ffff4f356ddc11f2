/*
 * The proxy's restarts, when WMI reports a USB printer removed and when the host's address
 * changes, and its HTTPS mode with Basic credentials handed on to the printer.
 */
using System;
using System.IO;
using System.Net;
using IXVEVO.Common.Utils;
using Xunit;

namespace Backend.Tests
{
    public class RestartAndHttpsTests
    {
        [Fact]
        public void RemovedUsbPrinterRestartsTheProxyWithoutIt()
        {
            using (var env = new TestEnv())
            using (var proxy = new RunningProxy())
            {
                // The port is copied out so its refusal can be checked once the proxy has
                // restarted.
                int port = proxy.Port;
                Assert.Equal(200, TestEnv.Send("GET", proxy.BaseAddress + "/" + TestEnv.SampleGuid + "/DevMgmt/DiscoveryTree.xml").Item1);
                // Rewriting the repository here, going by the messages expected, leaves no
                // supported USB printer; Eventually waits with the larger limit 20 for the restart
                // to report it.
                env.WriteRepository();
                Assert.True(TestEnv.Eventually(() => proxy.Output.Contains("No Supported USB devices present"), 20));
                Assert.Contains("a USB device has been removed", proxy.Output);
                Assert.True(TestEnv.Eventually(() => TestEnv.Refused(port)));
                // After the restart the device manager no longer knows the sample GUID.
                Assert.Null(IXVEVO.Web.Services.DeviceManager.Instance.GetDeviceInfo(TestEnv.SampleGuid));
            }
        }

        [Fact]
        public void NewHostAddressRestartsTheProxyOnIt()
        {
            using (new TestEnv())
            {
                // The proxy is created outside a using so the finally block can dispose it before
                // the test interface is deleted.
                var proxy = new RunningProxy();
                // A veth pair is created through the shell; deleting testaddr0 in the finally
                // block also removes its peer.
                StandInTests.Run("ip link add testaddr0 type veth peer name testaddr1");
                try
                {
                    StandInTests.Run("ip addr add 10.88.0.1/24 dev testaddr0 && ip link set testaddr0 up");
                    // The address comes from the output: the restart rewrites the config while it runs.
                    var restarted = new System.Text.RegularExpressions.Regex(@"Hosting endpoint at (http://10\.88\.0\.1:\d+)/[\s\S]*Services are hosted successfully");
                    Assert.True(TestEnv.Eventually(() => restarted.IsMatch(proxy.Output), 30));
                    Assert.Equal(200, TestEnv.Send("GET", restarted.Match(proxy.Output).Groups[1].Value + "/" + TestEnv.SampleGuid + "/DevMgmt/DiscoveryTree.xml").Item1);
                    // The restarted listener joins the multicast group again.
                    Assert.Single(DiscoveryTests.Send(DiscoveryTests.Probe("urn:uuid:aaaa0000-0000-0000-0000-000000000005", "hpDevice"), IPAddress.Parse("239.255.255.250"), 27893));
                }
                finally
                {
                    proxy.Dispose();
                    StandInTests.Run("ip link del testaddr0");
                }
            }
        }

        [Fact]
        public void HttpsHandsTheCredentialsToThePrinter()
        {
            using (var env = new TestEnv("EnableHTTPS", "true"))
            {
                // The certificate folder under the test folder holds the key and certificate for
                // port 8080; makecert makes a self-signed pair and httpcfg binds it to that port.
                string certificates = Path.Combine(env.Folder, "certificate");
                Directory.CreateDirectory(certificates);
                StandInTests.Run("cd " + certificates + " && makecert -r -n CN=proxy -sv 8080.pvk 8080.cer >/dev/null && httpcfg -add -port 8080 -pvk 8080.pvk -cert 8080.cer >/dev/null");
                // The callback accepts any server certificate in this process, so the self-signed
                // one passes; it is reset to null in the finally block.
                ServicePointManager.ServerCertificateValidationCallback = delegate { return true; };
                try
                {
                    using (var proxy = new RunningProxy())
                    {
                        string url = "https://" + PathUtils.GetHostIPV4AddressAsString() + ":8080/" + TestEnv.SampleGuid + "/DevMgmt/ProductConfigDyn.xml";
                        // The password file is written after start, so each request's Basic
                        // credentials must reach the printer for it to answer 200 or 401.
                        File.WriteAllText(Path.Combine(env.Printer, ".password"), "secret");
                        var right = TestEnv.Send("GET", url, user: "admin", password: "secret");
                        Assert.Equal(200, right.Item1);
                        Assert.Contains("CN12345678", right.Item2);
                        Assert.Equal(401, TestEnv.Send("GET", url, user: "admin", password: "wrong").Item1);
                        // The service metadata on the base address also answers over HTTPS.
                        Assert.Equal(200, TestEnv.Send("GET", "https://" + PathUtils.GetHostIPV4AddressAsString() + ":8080/?wsdl", user: "admin", password: "secret").Item1);
                    }
                }
                finally
                {
                    ServicePointManager.ServerCertificateValidationCallback = null;
                    // Removes the binding on port 8080 so that later tests using that port start
                    // without it.
                    StandInTests.Run("httpcfg -del -port 8080 >/dev/null");
                }
            }
        }
    }
}
