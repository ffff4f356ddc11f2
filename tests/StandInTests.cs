/*
 * The printers the proxy finds and what it reads from them, through the project's own classes over
 * the stand-ins: WMI's USB printer list, the supported-printer check, the device cache and the
 * hardware address through NetBIOS.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.Common.Utils;
using IXVEVO.Device.Proxy;
using IXVEVO.Web.Services;
using Xunit;

namespace Backend.Tests
{
    public class StandInTests
    {
        [Fact]
        public void UsbPrinterListHoldsIdleUsbPrintersOnly()
        {
            using (var env = new TestEnv())
            {
                // The sample repository yields a single printer, idle on USB001; Single fails the
                // test if the list holds none or several.
                var printers = Win32_Printer.GetUSBPrinterList();
                Assert.Equal("USB001", printers.Single().PortName);
                Assert.Equal(PrinterStatus.Idle, printers.Single().PrinterStatus);

                // Each of the three instances fails one condition, except the last: USB002 has
                // status 4 (printing), LPT1: is idle but not on USB, and only USB003 is both idle
                // and on a USB port.
                env.WriteRepository(
                    TestEnv.Instance("Win32_Printer", "Name", "String", "Busy", "DriverName", "String", "D", "PortName", "String", "USB002", "PrinterStatus", "UInt16", "4"),
                    TestEnv.Instance("Win32_Printer", "Name", "String", "Lpt", "DriverName", "String", "D", "PortName", "String", "LPT1:", "PrinterStatus", "UInt16", "3"),
                    TestEnv.Instance("Win32_Printer", "Name", "String", "Idle", "DriverName", "String", "D", "PortName", "String", "USB003", "PrinterStatus", "UInt16", "3"));
                Assert.Equal("USB003", Win32_Printer.GetUSBPrinterList().Single().PortName);
            }
        }

        [Fact]
        public void SupportedPrintersAreThoseWhoseDiscoveryTreeAnswers()
        {
            using (var env = new TestEnv())
            {
                Assert.Equal(new[] { "USB001" }, DeviceManager.Instance.GetUSBPortDetailsOfSupportedPrinters());
                // Deletes the file from this test's own copy of the printer, so the supported
                // check can be shown to depend on that file while later tests still find it.
                File.Delete(Path.Combine(env.Printer, "DevMgmt", "DiscoveryTree.xml"));
                Assert.Empty(DeviceManager.Instance.GetUSBPortDetailsOfSupportedPrinters());
            }
        }

        [Fact]
        public void DeviceInfoReadsThePrinter()
        {
            using (new TestEnv())
            {
                var device = new DeviceInfo("USB001");
                Assert.Equal("Sample Printer M402dn", device.MakeAndModel);
                Assert.Equal("Sample Printer M402", device.MakeAndModelBase);
                Assert.Equal("CN12345678", device.SerialNumber);
                // The last twelve digits of SampleGuid match the hardware address read below.
                Assert.Equal(TestEnv.SampleGuid, device.GUID);
                Assert.Equal("2016-05-20", device.FirmwareVersion);
                Assert.Equal("00112233AABB", device.HardwareAddress);
                Assert.Equal("192.0.2.15", device.IPV4Address);
                Assert.Equal("2001:db8::211:22ff:fe33:aabb", device.IPV6Address);
                Assert.Equal("wsmct:MF;wsmcl:DI;wsmcv:3.0", device.MCID);
            }
        }

        [Fact]
        public void DeviceInfoOfAPortWithoutPrinterStaysEmpty()
        {
            using (new TestEnv())
            {
                // No printer is copied onto USB009, so the properties asked here come back as
                // empty strings and the constructor does not throw.
                var device = new DeviceInfo("USB009");
                Assert.Equal(string.Empty, device.GUID);
                Assert.Equal(string.Empty, device.SerialNumber);
            }
        }

        [Fact]
        public void MacAddressIsTheHardwareAddressOfTheInterfaceHoldingTheAddress()
        {
            // Needs the rights to add links. A veth pair gives an interface whose address the test
            // sets, and Run fails the test if ip exits nonzero.
            Run("ip link add testmac0 type veth peer name testmac1");
            try
            {
                Run("ip link set testmac0 address 02:11:22:aa:bb:cc");
                Run("ip addr add 10.77.0.1/32 dev testmac0");
                Assert.Equal("02:11:22:aa:bb:cc", DeviceProxyServiceImpl.GetMACAddress("10.77.0.1"));
                // An address that no interface holds yields the string EXIT, not null or an
                // exception.
                Assert.Equal("EXIT", DeviceProxyServiceImpl.GetMACAddress("10.77.0.2"));
            }
            finally
            {
                // Deleting one end of a veth pair also removes its peer, and finally runs this
                // even when an assertion fails.
                Run("ip link del testmac0");
            }
        }

        internal static void Run(string command)
        {
            // The command is wrapped in double quotes for sh -c, so it must not contain double
            // quotes itself; output is not redirected and reaches the test's console.
            var process = Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false });
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}
