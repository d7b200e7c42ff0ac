using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WebPrintAgent.Infrastructure;
using WebPrintAgent.Models;
using WebPrintAgent.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebPrintAgent.Tests
{
    /// <summary>
    /// The services joined as MainForm joins them, over a temporary LocalApplicationData and the
    /// CUPS queues of stubs/host.sh (run the tests through stubs/run).
    /// </summary>
    internal class TestHost
    {
        public static readonly string PdfOut = Environment.GetEnvironmentVariable("WPA_PDF_OUT") ?? "/var/spool/cups-pdf/out";
        public static readonly string NetPrinterOut = Environment.GetEnvironmentVariable("WPA_NETPRINTER_OUT") ?? "/var/spool/netprinter";

        static TestHost()
        {
            // Under Mono, LocalApplicationData is XDG_DATA_HOME.
            string data = Path.Combine(Path.GetTempPath(), "wpa-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WebPrintAgent");

        public AppSettings Settings = new AppSettings();
        public readonly PrinterDiscoveryService Discovery = new PrinterDiscoveryService();
        public readonly PrinterRoutingService Routing;
        public readonly JobHistoryService History;
        public readonly PrintService Print;
        public readonly Logger Logger;

        public TestHost()
        {
            Settings.AllowedOrigins = new List<string> { "https://shop.example.com", "https://*.apps.test", "[*.]erp.test" };
            Settings.NetworkScanRanges = new List<string> { "127.0.0.1/32" };
            Settings.ApiKey = "test-key";
            Settings.EnableLogging = true;
            Logger = new Logger(() => Settings);
            Routing = new PrinterRoutingService(() => Settings);
            History = new JobHistoryService();
            History.Clear();
            Print = new PrintService(Routing, Discovery, History, Logger);
        }

        public PrinterRoute AddRoute(string code, string type, string preset, string printer, bool isDefault = false)
        {
            PrinterRoute route = new PrinterRoute { RouteCode = code, DisplayName = code, PrinterType = type, WindowsPrinterName = printer, DefaultCopies = 1, IsDefault = isDefault, IsEnabled = true };
            PrintProfilePresetService.ApplyPreset(route, preset);
            Settings.Routes.Add(route);
            return route;
        }

        /// <summary>
        /// Runs an action and returns the files it made appear in a folder, waiting until
        /// `count` have come and are no longer growing.
        /// </summary>
        public static List<string> NewFiles(string folder, int count, Action action, string pattern = "*")
        {
            HashSet<string> before = new HashSet<string>(Directory.GetFiles(folder, pattern));
            action();
            DateTime end = DateTime.Now.AddSeconds(90);
            while (DateTime.Now < end)
            {
                List<string> added = Directory.GetFiles(folder, pattern).Where(x => !before.Contains(x) && !x.EndsWith(".part")).OrderBy(x => x).ToList();
                if (added.Count >= count)
                {
                    Thread.Sleep(1500);
                    return Directory.GetFiles(folder, pattern).Where(x => !before.Contains(x) && !x.EndsWith(".part")).OrderBy(x => x).ToList();
                }
                Thread.Sleep(250);
            }
            throw new TimeoutException("No output in " + folder);
        }

        public static string Run(string file, string arguments)
        {
            var psi = new System.Diagnostics.ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(psi))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
