/*
 * Checks printer discovery against the stub queues. It lists installed queues with their default
 * flag, port, driver and IP, and hides virtual queues unless asked. It scans loopback addresses
 * for RAW and IPP services and expands CIDR ranges without connecting. The last test installs a
 * raw TCP printer through NetworkPrinterInstallService, checks that discovery lists it and that a
 * test print reaches the network stub, then removes the queue and its registry key in finally.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using WebPrintAgent.Models;
using WebPrintAgent.Services;
using Xunit;

namespace WebPrintAgent.Tests
{
    public class PrinterDiscoveryTests
    {
        private readonly TestHost _host = new TestHost();

        [Fact]
        public void InstalledQueuesAreListedWithTheDefaultAndVirtualOnesOnRequest()
        {
            // false leaves virtual queues out; the same call with true must include
            // Microsoft_Print_to_PDF marked as virtual.
            var printers = _host.Discovery.GetPrinters(false);
            Assert.True(printers.Single(x => x.Name == "XP-80C").IsDefault);
            Assert.False(printers.Single(x => x.Name == "HP-LaserJet-A4").IsDefault);
            // IpAddress is derived from an IP_ port name, while a USB port gives null.
            Assert.Contains(printers, x => x.Name == "RAW-9100" && x.IsInstalled && x.IsReady && x.PortName == "IP_127.0.0.1" && x.IpAddress == "127.0.0.1");
            Assert.Contains(printers, x => x.Name == "XP-80C" && x.PortName == "USB001" && x.DriverName == "XP-80C Printer" && x.IpAddress == null);
            Assert.DoesNotContain(printers, x => x.Name == "Microsoft_Print_to_PDF");
            Assert.True(_host.Discovery.GetPrinters(true).Single(x => x.Name == "Microsoft_Print_to_PDF").IsVirtual);
        }

        [Fact]
        public void ScanOfLoopbackFindsTheRawAndIppServices()
        {
            var found = _host.Discovery.DiscoverNetworkPrintersAsync(_host.Settings.NetworkScanRanges, 1000, 254).Result.OrderBy(x => x.IpAddress).ToList();

            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, found.Select(x => x.IpAddress));
            Assert.Equal(new[] { "RAW 9100, IPP 631", "RAW 9100" }, found.Select(x => x.Protocols));
            Assert.All(found, x => Assert.False(x.IsInstalled));
            Assert.All(found, x => Assert.True(x.IsNetwork));
        }

        [Fact]
        public void RangesExpandToHostsWithoutConnecting()
        {
            Assert.Equal(new[] { "10.1.2.1", "10.1.2.2" }, PrinterDiscoveryService.ExpandRanges(new[] { "10.1.2.3/30" }, 254).Select(x => x.ToString()));
            // Malformed entries, a /33 prefix and empty strings are skipped, and a bare address
            // stands for itself.
            Assert.Equal(new[] { "127.0.0.9" }, PrinterDiscoveryService.ExpandRanges(new[] { "bad", "1.2.3.4/33", "", "127.0.0.9" }, 254).Select(x => x.ToString()));
            // The last argument caps the total: a /24 alone has 254 hosts, but only 5 are
            // returned.
            Assert.Equal(5, PrinterDiscoveryService.ExpandRanges(new[] { "192.168.7.0/24", "127.0.0.1" }, 5).Count);
            // Both the IP_ prefix and a _n suffix are stripped, and a port name that is not an IP
            // gives null.
            Assert.Equal("192.168.1.50", PrinterDiscoveryService.IpFromPortName("IP_192.168.1.50"));
            Assert.Equal("192.168.1.50", PrinterDiscoveryService.IpFromPortName("192.168.1.50_1"));
            Assert.Null(PrinterDiscoveryService.IpFromPortName("USB001"));
        }

        [Fact]
        public void RawPrinterInstalledThroughPowerShellIsListedAndItsTestPrintReachesTheNetwork()
        {
            NetworkPrinterInstallService install = new NetworkPrinterInstallService();
            var drivers = install.GetInstalledDriverNames();
            Assert.Contains("Generic PostScript Printer", drivers);
            // Driver names must come back sorted without regard to case.
            Assert.Equal(drivers.OrderBy(x => x, StringComparer.OrdinalIgnoreCase), drivers);

            // A random queue name, so each run adds a new queue.
            string name = "Net-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                NetworkPrinterInstallResult result = install.InstallRawPrinter(new NetworkPrinterInstallOptions { IpAddress = "127.0.0.2", PrinterName = name, DriverName = "Generic PostScript Printer", PortName = "IP_127.0.0.2", PortNumber = 9100 });
                Assert.True(result.Success, result.Message);
                Assert.Contains(name, result.Message);
                Assert.Contains(_host.Discovery.GetPrinters(false), x => x.Name == name && x.PortName == "IP_127.0.0.2" && x.DriverName == "Generic PostScript Printer" && x.IpAddress == "127.0.0.2");

                PrintJob job = null;
                TestHost.NewFiles(TestHost.NetPrinterOut, 1, () => job = _host.Print.TestPrintToPrinter(name));
                Assert.Equal("SUCCESS", job.Status);

                // An unknown driver must make the install fail.
                Assert.False(install.InstallRawPrinter(new NetworkPrinterInstallOptions { IpAddress = "127.0.0.2", PrinterName = name + "-x", DriverName = "No Such Driver", PortName = "IP_127.0.0.2", PortNumber = 9100 }).Success);
            }
            finally
            {
                // Cleanup removes the CUPS queue and the printer's registry key even after a
                // failed assertion; false stops DeleteSubKeyTree from throwing when the key is
                // absent.
                TestHost.Run("lpadmin", "-x " + name);
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Control\Print\Printers\" + name, false);
            }
        }
    }
}
