/*
 * The common utilities (001): the logger's filtering by LogLevel, the port lookup order and its
 * saving, and the URI template that REST requests are matched with.
 */
using System;
using System.IO;
using IXVEVO.Common.Utils;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Each test runs inside a using block over TestEnv, which several tests give a setting name
    /// and value, such as LogLevel and Warning, that the code under test then reads.
    /// </summary>
    public class CommonUtilsTests
    {
        [Fact]
        public void LoggerWritesOnlyTheConfiguredLevelAndMustWrite()
        {
            // With LogLevel Warning, a logger built with severity All drops the Error line but
            // keeps the WarningSevere line and the MustWrite line.
            using (var env = new TestEnv("LogLevel", "Warning"))
            {
                string log = Path.Combine(env.Folder, "test.log");
                var logger = new Logger(log, EnumLogSeverity.All);
                logger.WriteLine("an error", EnumLogSeverity.Error);
                logger.WriteLine("a warning", EnumLogSeverity.WarningSevere);
                logger.WriteLine("a must", EnumLogSeverity.MustWrite);
                // A second logger on the same file, built with severity Message, must not add its
                // MustWrite line, so MustWrite is still bounded by the logger's own severity; the
                // final check on "beyond" depends on both loggers writing to the same path.
                new Logger(log, EnumLogSeverity.Message).WriteLine("a must beyond the severity", EnumLogSeverity.MustWrite);
                string text = File.ReadAllText(log);
                Assert.DoesNotContain("an error", text);
                Assert.Contains("a warning", text);
                Assert.Contains("a must", text);
                Assert.DoesNotContain("beyond", text);
            }
        }

        [Fact]
        public void LoggerWithLevelAllWritesEverySeverityUpToItsOwn()
        {
            // LogLevel is given in lower case here; with a logger built with Warning, ERROR is
            // expected to pass and INFORM to be dropped, so under this level the logger's own
            // severity is the cut-off.
            using (var env = new TestEnv("LogLevel", "all"))
            {
                string log = Path.Combine(env.Folder, "test.log");
                var logger = new Logger(log, EnumLogSeverity.Warning);
                logger.WriteLine("an error", EnumLogSeverity.ERROR);
                logger.WriteLine("a message", EnumLogSeverity.INFORM);
                string text = File.ReadAllText(log);
                Assert.Contains("an error", text);
                Assert.DoesNotContain("a message", text);
            }
        }

        [Fact]
        public void PortComesFromTheDefaultKeyThenTheFallbackKey()
        {
            using (new TestEnv())
            {
                // The Port value under the default key is expected both from the $PORT$ expansion
                // and in the AssignedPort config entry.
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MellaDor\HPLedmProxyAgent").SetValue("Port", "9123");
                Assert.Equal("9123", PathUtils.GetExpandedPath("$PORT$"));
                Assert.Equal("9123", TestEnv.ConfigValue("AssignedPort"));

                // Once the Wow6432Node key also holds a Port, its 9124 wins over the default key's
                // 9123, both for the expansion and for GetAssignedPort.
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\MellaDor\HPLedmProxyAgent").SetValue("Port", "9124");
                Assert.Equal("9124", PathUtils.GetExpandedPath("$PORT$"));
                Assert.Equal("9124", PathUtils.GetAssignedPort());
            }
        }

        [Fact]
        public void FreePortFromDefaultPortIsSavedToRegistryAndConfig()
        {
            using (new TestEnv("DefaultPort", "8300"))
            {
                // Holding 8300 open on the host's IPv4 address makes DefaultPort busy, so the
                // expansion is expected to step to the next port, 8301.
                var taken = new System.Net.Sockets.TcpListener(PathUtils.GetHostIPV4Address(), 8300);
                taken.Start();
                try
                {
                    Assert.Equal("8301", PathUtils.GetExpandedPath("$PORT$"));
                }
                finally
                {
                    // The listener is stopped before the checks below, so 8300 is free when $PORT$
                    // is expanded the last time.
                    taken.Stop();
                }
                Assert.Equal("8301", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\HPLedmProxyAgent").GetValue("Port"));
                Assert.Equal("8301", TestEnv.ConfigValue("AssignedPort"));
                // The saved port is used from now on, even though 8300 is free again.
                Assert.Equal("8301", PathUtils.GetExpandedPath("$PORT$"));
            }
        }

        [Fact]
        public void UriTemplateTakesGuidAndTypeUnderTheBaseAddress()
        {
            using (new TestEnv())
            {
                // The base address expands to http, the host's IPv4 address and a port; a match
                // splits a request path into the device GUID, which is the first segment, and the
                // rest.
                string baseAddress = PathUtils.GetExpandedPath(ConfigInfo.BASE_ADDRESS);
                Assert.StartsWith("http://" + PathUtils.GetHostIPV4AddressAsString() + ":", baseAddress);
                UriTemplateMatch match = URIUtils.IsUriValid(new Uri(baseAddress + "/abc/DevMgmt/ProductConfigDyn.xml"));
                Assert.Equal("abc", URIUtils.GetDeviceGuid(match));
                Assert.Equal("/DevMgmt/ProductConfigDyn.xml", URIUtils.GetRequestedUri(match));
                // A path with only the GUID and no request part does not match the template, so
                // IsUriValid returns null; the GetDeviceGuid overload that takes a Uri still reads
                // the GUID from a two-segment transfer path.
                Assert.Null(URIUtils.IsUriValid(new Uri(baseAddress + "/abc")));
                Assert.Equal("abc", URIUtils.GetDeviceGuid(new Uri(baseAddress + "/abc/transfer")));
            }
        }
    }
}
