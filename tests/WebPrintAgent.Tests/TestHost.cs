/*
 * Builds the service graph the tests share (settings, discovery, routing, history, printing and
 * logging) over a temporary data folder. It also provides helpers to wait for output files, run
 * command-line tools and build a small PDF. The static constructor points the data folder at a new
 * temporary directory once per run, and each instance starts with its own settings and a cleared
 * history. Parallel test runs are turned off for the assembly, since the tests share the data
 * folder, the output folders and the registry.
 */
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
        /// <summary>
        /// The output folders come from environment variables when set, otherwise from the stub
        /// defaults.
        /// </summary>
        public static readonly string PdfOut = Environment.GetEnvironmentVariable("WPA_PDF_OUT") ?? "/var/spool/cups-pdf/out";
        public static readonly string NetPrinterOut = Environment.GetEnvironmentVariable("WPA_NETPRINTER_OUT") ?? "/var/spool/netprinter";

        static TestHost()
        {
            // Under Mono, LocalApplicationData is XDG_DATA_HOME.
            string data = Path.Combine(Path.GetTempPath(), "wpa-tests-" + Guid.NewGuid().ToString("N"));
            // This is done in the static constructor, so it is in place before any TestHost member
            // is used, and the GUID folder keeps each run apart from the others.
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        /// <summary>
        /// Computed on each read, so it follows the XDG_DATA_HOME set above.
        /// </summary>
        public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WebPrintAgent");

        /// <summary>
        /// A plain field rather than readonly; the services read it through delegates, so the
        /// tests' edits to it or to its lists are seen live.
        /// </summary>
        public AppSettings Settings = new AppSettings();
        public readonly PrinterDiscoveryService Discovery = new PrinterDiscoveryService();
        public readonly PrinterRoutingService Routing;
        public readonly JobHistoryService History;
        public readonly PrintService Print;
        public readonly Logger Logger;

        public TestHost()
        {
            // One exact origin and two wildcard forms for the API tests; the /30 scan range covers
            // the two loopback stub hosts.
            Settings.AllowedOrigins = new List<string> { "https://shop.example.com", "https://*.apps.test", "[*.]erp.test" };
            Settings.NetworkScanRanges = new List<string> { "127.0.0.0/30" };
            Settings.ApiKey = "test-key";
            Settings.EnableLogging = true;
            Logger = new Logger(() => Settings);
            Routing = new PrinterRoutingService(() => Settings);
            History = new JobHistoryService();
            // The history is stored in the data folder, which is shared by every TestHost in the
            // run, so it is emptied here.
            History.Clear();
            Print = new PrintService(Routing, Discovery, History, Logger);
        }

        public PrinterRoute AddRoute(string code, string type, string preset, string printer, bool isDefault = false)
        {
            PrinterRoute route = new PrinterRoute { RouteCode = code, DisplayName = code, PrinterType = type, WindowsPrinterName = printer, DefaultCopies = 1, IsDefault = isDefault, IsEnabled = true };
            // The preset fills the route before it joins the live routes, and later edits by a
            // test change the same object the services read.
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
            // Snapshot taken first so files that are already present are ignored.
            HashSet<string> before = new HashSet<string>(Directory.GetFiles(folder, pattern));
            action();
            DateTime end = DateTime.Now.AddSeconds(90);
            while (DateTime.Now < end)
            {
                // .part files are left out because they are still being written.
                List<string> added = Directory.GetFiles(folder, pattern).Where(x => !before.Contains(x) && !x.EndsWith(".part")).OrderBy(x => x).ToList();
                if (added.Count >= count)
                {
                    // Once enough files have appeared, a 1.5 s pause lets the writes finish and
                    // any extra files arrive before the list is taken again, so a caller's Single
                    // also catches unexpected extra output.
                    Thread.Sleep(1500);
                    return Directory.GetFiles(folder, pattern).Where(x => !before.Contains(x) && !x.EndsWith(".part")).OrderBy(x => x).ToList();
                }
                Thread.Sleep(250);
            }
            // Reached when fewer than count files appear within 90 s.
            throw new TimeoutException("No output in " + folder);
        }

        public static string Run(string file, string arguments)
        {
            var psi = new System.Diagnostics.ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(psi))
            {
                // All output is read before WaitForExit, so a full pipe cannot stall the child
                // process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    
        /// <summary>
        /// A one-page A4 PDF that shows a line of text.
        /// </summary>
        public static byte[] MinimalPdf(string text)
        {
            string stream = "BT /F1 24 Tf 72 700 Td (" + text + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + stream.Length + " >>\nstream\n" + stream + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                // Each offset is its object's byte position; StringBuilder length equals the byte
                // count because the text is written as ASCII.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The xref has one entry more than there are objects: entry 0 is the free-list head,
            // then one 10-digit offset per object, so five objects give "0 6".
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            // The trailer points at the catalog, object 1, and startxref gives the byte offset of
            // the xref.
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return System.Text.Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
