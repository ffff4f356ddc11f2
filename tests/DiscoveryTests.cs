/*
 * The proxy's discovery: its own WS-Discovery listener that answers probes for hpDevice with one
 * ProbeMatch per device, the port it listens on, and the Hello sent to the WJA host.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// These tests send raw UDP datagrams to the proxy's discovery listener, which they expect on
    /// port 27893 unless the registry names another port.
    /// </summary>
    public class DiscoveryTests
    {
        /// <summary>
        /// A and D are the WS-Addressing and WS-Discovery namespaces, used both to build probes and
        /// to find elements in the answers.
        /// </summary>
        static readonly XNamespace A = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        static readonly XNamespace D = "http://schemas.xmlsoap.org/ws/2005/04/discovery";

        /// <summary>
        /// Builds a SOAP 1.2 Probe envelope; messageId becomes the MessageID that a match must echo
        /// back in RelatesTo, and types becomes the text of d:Types, such as hpDevice.
        /// </summary>
        internal static string Probe(string messageId, string types)
        {
            return "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"" + A + "\" xmlns:d=\"" + D + "\"><s:Header>"
                + "<a:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</a:Action><a:MessageID>" + messageId + "</a:MessageID>"
                + "<a:To>urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To></s:Header><s:Body><d:Probe><d:Types>" + types + "</d:Types></d:Probe></s:Body></s:Envelope>";
        }

        /// <summary>
        /// Sends the datagram and returns the answers that come back within the given time.
        /// </summary>
        internal static XDocument[] Send(string datagram, IPAddress to, int port, int milliseconds = 2000)
        {
            // Binding to loopback port 0 lets the system pick a free port, and the answers come
            // back to that port.
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                byte[] bytes = Encoding.UTF8.GetBytes(datagram);
                client.Send(bytes, bytes.Length, new IPEndPoint(to, port));
                return Receive(client, milliseconds);
            }
        }

        /// <summary>
        /// Collects up to most parsed answers. ReceiveTimeout applies to each Receive call, so
        /// while answers keep coming the total wait can exceed milliseconds. A timeout throws
        /// SocketException, which ends the loop and returns what has arrived, so an empty array
        /// means nothing came in time. An answer that is not XML makes XDocument.Parse throw, and
        /// that exception is not caught.
        /// </summary>
        static XDocument[] Receive(UdpClient client, int milliseconds, int most = 10)
        {
            client.Client.ReceiveTimeout = milliseconds;
            var answers = new System.Collections.Generic.List<XDocument>();
            try
            {
                while (answers.Count < most)
                {
                    // Receive fills in the sender's endpoint, which is not used.
                    IPEndPoint from = null;
                    answers.Add(XDocument.Parse(Encoding.UTF8.GetString(client.Receive(ref from))));
                }
            }
            catch (SocketException)
            {
            }
            return answers.ToArray();
        }

        [Fact]
        public void ProbeForHpDeviceGetsOneProbeMatchPerDevice()
        {
            using (new TestEnv())
            using (var proxy = new RunningProxy())
            {
                string transfer = proxy.TransferAddress(TestEnv.SampleGuid);
                // The same probe goes both to the multicast group and straight to loopback;
                // Single() demands exactly one answer each time, the one ProbeMatch for the single
                // sample printer.
                foreach (IPAddress to in new[] { IPAddress.Parse("239.255.255.250"), IPAddress.Loopback })
                {
                    XDocument match = Send(Probe("urn:uuid:aaaa0000-0000-0000-0000-000000000001", "hpDevice"), to, 27893).Single();
                    Assert.Equal("urn:uuid:aaaa0000-0000-0000-0000-000000000001", (string)match.Descendants(A + "RelatesTo").Single());
                    Assert.StartsWith("urn:uuid:", (string)match.Descendants(A + "MessageID").Single());
                    // The ProbeMatch's endpoint address must equal the WS-Transfer address the
                    // running proxy reports for the sample GUID.
                    Assert.Equal(transfer, (string)match.Descendants(D + "ProbeMatch").Single().Element(A + "EndpointReference").Element(A + "Address"));
                    // The vendor extension must carry the sample printer's serial number, its GUID
                    // as a urn:uuid, and Position 1.
                    XElement extension = match.Descendants(XName.Get("VendorExtension", "http://www.hp.com/schemas/imaging/con/discovery/2006/09/19")).Single();
                    Assert.Equal("CN12345678", (string)extension.Element(XName.Get("SerialNumber", "http://www.hp.com/schemas/imaging/con/pwg/sm/1.0")));
                    Assert.Equal("urn:uuid:" + TestEnv.SampleGuid, (string)extension.Element(XName.Get("UUID", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0")));
                    Assert.Equal("1", (string)extension.Element(XName.Get("Position", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0")));
                }
            }
        }

        [Fact]
        public void OtherProbesAndBadDatagramsGetNothingAndTheListenerGoesOn()
        {
            using (new TestEnv())
            using (new RunningProxy())
            {
                // Shorter waits are used here because no answer is expected: a wsdp:Device probe
                // and a datagram that is not XML both get none, and the final hpDevice probe
                // checks that the listener still answers after them.
                Assert.Empty(Send(Probe("urn:uuid:aaaa0000-0000-0000-0000-000000000002", "wsdp:Device"), IPAddress.Loopback, 27893, 1000));
                Assert.Empty(Send("not a probe", IPAddress.Loopback, 27893, 1000));
                Assert.Single(Send(Probe("urn:uuid:aaaa0000-0000-0000-0000-000000000003", "hpDevice"), IPAddress.Loopback, 27893));
            }
        }

        [Fact]
        public void ListenerTakesItsPortFromTheRegistry()
        {
            using (new TestEnv())
            {
                // LEDMDiscoveryPort is written before the proxy starts, so the listener is
                // expected on 27950 instead of 27893.
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\HPLedmProxyAgent").SetValue("LEDMDiscoveryPort", "27950");
                using (new RunningProxy())
                    Assert.Single(Send(Probe("urn:uuid:aaaa0000-0000-0000-0000-000000000004", "hpDevice"), IPAddress.Loopback, 27950));
            }
        }

        [Fact]
        public void HelloGoesToTheWjaHostAtStartAndEveryFifteenSecondsWhenTesting()
        {
            // The socket that receives as the WJA host is bound before either proxy starts, so no
            // Hello can arrive unheard, and it is kept open across both runs.
            using (var wja = new UdpClient(new IPEndPoint(IPAddress.Loopback, 27960)))
            {
                // Without the testing setting and the WJA registry values, no Hello may arrive
                // within one second.
                using (new TestEnv())
                using (new RunningProxy())
                    Assert.Empty(Receive(wja, 1000));

                using (new TestEnv("EnableTestingIPAddressChange", "true"))
                {
                    // WJAHostIP and WJADiscoveryPort go under the Wow6432Node key and point the
                    // Hello at the local socket on 27960.
                    RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\MellaDor\HPLedmProxyAgent");
                    key.SetValue("WJAHostIP", "127.0.0.1");
                    key.SetValue("WJADiscoveryPort", "27960");
                    using (var proxy = new RunningProxy())
                    {
                        // The first Hello must arrive within 3 seconds of start, with the Hello
                        // action and the sample printer's transfer address.
                        XDocument hello = Receive(wja, 3000, 1).Single();
                        Assert.Equal("http://schemas.xmlsoap.org/ws/2005/04/discovery/Hello", (string)hello.Descendants(A + "Action").Single());
                        Assert.Equal(proxy.TransferAddress(TestEnv.SampleGuid), (string)hello.Descendants(D + "Hello").Single().Element(A + "EndpointReference").Element(A + "Address"));
                        // The 16-second wait covers one 15-second period, so a second Hello must
                        // arrive while the proxy is still running.
                        Assert.Single(Receive(wja, 16000, 1));
                    }
                }
            }
        }
    }
}
