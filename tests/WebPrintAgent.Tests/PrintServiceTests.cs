/*
 * Prints each document type through PrintService onto routes that target the CUPS stub queues,
 * then checks the output files. Page size and page count come from pdfinfo, text from pdftotext,
 * embedded images from pdfimages, and raw bytes are read from the network printer folder. Each
 * test adds its routes to a fresh TestHost and calls Print or a test-print method inside NewFiles
 * to catch the new file, then checks the returned job and sometimes the history. The failure cases
 * expect a bad route, a missing printer or an unknown type to return a FAILED job and a history
 * entry, not to throw.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WebPrintAgent.Models;
using Xunit;

namespace WebPrintAgent.Tests
{
    public class PrintServiceTests
    {
        private readonly TestHost _host = new TestHost();

        /// <summary>Page size in mm of the first page of a PDF, read by pdfinfo.</summary>
        private static double[] PageSizeMm(string pdf, out int pages)
        {
            // pdfinfo gives the size in points, so each side is divided by 72 and multiplied by
            // 25.4: for example, 226.77 pts gives 80 mm.
            string info = TestHost.Run("pdfinfo", "\"" + pdf + "\"");
            pages = int.Parse(Regex.Match(info, @"Pages:\s+(\d+)").Groups[1].Value);
            Match size = Regex.Match(info, @"Page size:\s+([\d.]+) x ([\d.]+) pts");
            return new[] { double.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) / 72 * 25.4, double.Parse(size.Groups[2].Value, CultureInfo.InvariantCulture) / 72 * 25.4 };
        }

        [Fact]
        public void TextOnReceiptProfileGivesAn80mmPageHoldingTheText()
        {
            // The route code "receipt_k80" and the DocumentType "text" are given in lower case and
            // are still expected to match.
            _host.AddRoute("RECEIPT_K80", "RECEIPT", "RECEIPT_80MM", "XP-80C");
            PrintJob job = null;
            string pdf = TestHost.NewFiles(TestHost.PdfOut, 1, () => job = _host.Print.Print(new PrintRequest { RouteCode = "receipt_k80", DocumentType = "text", Text = "HOA DON 0001\nTong cong: 125.000" }), "*.pdf").Single();

            Assert.Equal("SUCCESS", job.Status);
            int pages;
            double[] size = PageSizeMm(pdf, out pages);
            // 80 mm receipt width; for this profile the page height is expected to be about 297
            // mm, not shrunk to the two lines of text.
            Assert.InRange(size[0], 79, 81);
            Assert.InRange(size[1], 296, 298);
            string text = TestHost.Run("pdftotext", "\"" + pdf + "\" -");
            Assert.Contains("HOA DON 0001", text);
            Assert.Contains("Tong cong: 125.000", text);
            // The job must be at the head of the history, which is newest first.
            Assert.Equal(job.RequestId, _host.History.GetAll().First().RequestId);
        }
    
        /// <summary>
        /// Runs one print, waits for exactly one new PDF and fails with the job's message when the
        /// status is not SUCCESS.
        /// </summary>
        private string PrintOne(PrintRequest request, out PrintJob job)
        {
            PrintJob result = null;
            string pdf = TestHost.NewFiles(TestHost.PdfOut, 1, () => result = _host.Print.Print(request), "*.pdf").Single();
            job = result;
            Assert.True(job.Status == "SUCCESS", job.Message);
            return pdf;
        }

        private static string Text(string pdf)
        {
            return TestHost.Run("pdftotext", "\"" + pdf + "\" -");
        }

        [Fact]
        public void HtmlThroughEdgeNativeComesOutOnTheRoutePaperWithReadableText()
        {
            // An A5 route on the A4 printer: the PDF must come out at the route's A5 size, 148 x
            // 210 mm, not at the printer's paper size.
            _host.AddRoute("A5_PORTRAIT", "A5", "A5_PORTRAIT", "HP-LaserJet-A4");
            PrintJob job;
            string pdf = PrintOne(new PrintRequest { RouteCode = "A5_PORTRAIT", DocumentType = "HTML", Html = "<html><head><title>x</title></head><body><h1>Phieu xuat kho</h1><p>So luong: 12</p></body></html>" }, out job);

            int pages;
            double[] size = PageSizeMm(pdf, out pages);
            Assert.InRange(size[0], 147, 149);
            Assert.InRange(size[1], 209, 211);
            Assert.Contains("Phieu xuat kho", Text(pdf));
        }

        [Fact]
        public void HtmlThroughRasterHqWithAutoHeightPrintsABitmapAsTallAsTheContent()
        {
            PrinterRoute route = _host.AddRoute("RECEIPT_RASTER", "RECEIPT", "RECEIPT_80MM", "XP-80C");
            // With RASTER_HQ the HTML is expected to be printed as a bitmap, and AutoHeight is
            // expected to size the page to the content plus AutoHeightTailMm.
            route.HtmlPrintEngine = "RASTER_HQ";
            route.AutoHeight = true;
            route.AutoHeightTailMm = 10;
            PrintJob job;
            string pdf = PrintOne(new PrintRequest { RouteCode = "RECEIPT_RASTER", DocumentType = "HTML", Html = "<div style=\"height:200px;background:#000\"></div>" }, out job);

            int pages;
            double[] size = PageSizeMm(pdf, out pages);
            Assert.InRange(size[0], 79, 81);
            // 200 CSS px = 52.9 mm, plus the 10 mm tail.
            Assert.InRange(size[1], 60, 66);
            // pdfimages lists an image row, which shows that the page holds a bitmap.
            Assert.Contains("image", TestHost.Run("pdfimages", "-list \"" + pdf + "\""));
        }

        [Fact]
        public void ImageIsDrawnAtTheContentWidth()
        {
            // LABEL_100X50 profile: the 200 x 50 px black PNG has a 4:1 ratio, and the page is
            // expected to be 100 x 50 mm.
            _host.AddRoute("LABEL_BIG", "LABEL", "LABEL_100X50", "XP-80C");
            byte[] png;
            using (Bitmap bitmap = new Bitmap(200, 50))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.Black);
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            PrintJob job;
            string pdf = PrintOne(new PrintRequest { RouteCode = "LABEL_BIG", DocumentType = "IMAGE", ContentBase64 = Convert.ToBase64String(png) }, out job);

            int pages;
            double[] size = PageSizeMm(pdf, out pages);
            Assert.InRange(size[0], 99, 101);
            Assert.InRange(size[1], 49, 51);
            Assert.Contains("image", TestHost.Run("pdfimages", "-list \"" + pdf + "\""));
        }

        [Fact]
        public void PdfPrintsTheRequestedCopies()
        {
            _host.AddRoute("A4_PORTRAIT", "A4", "A4_PORTRAIT", "HP-LaserJet-A4");
            PrintJob job;
            // MinimalPdf builds a one-page PDF; two copies are expected as two pages in the single
            // output file, and the job message must state the copy count.
            string pdf = PrintOne(new PrintRequest { RouteCode = "A4_PORTRAIT", DocumentType = "PDF", Copies = 2, ContentBase64 = Convert.ToBase64String(TestHost.MinimalPdf("HOA DON PDF")) }, out job);

            int pages;
            PageSizeMm(pdf, out pages);
            Assert.Equal(2, pages);
            Assert.Contains("HOA DON PDF", Text(pdf));
            Assert.Contains("2 bản", job.Message);
        }

        [Fact]
        public void RawBytesArriveUnchangedOncePerCopyAndARequestIdIsNotPrintedTwice()
        {
            // RAW-9100 is a stub queue whose bytes land in NetPrinterOut, so the data can be
            // compared byte for byte.
            _host.AddRoute("LABEL_RAW", "LABEL", "LABEL_40X30", "RAW-9100");
            // All 256 byte values, so any change to control or high bytes on the way would show
            // up.
            byte[] data = Enumerable.Range(0, 256).Select(x => (byte)x).ToArray();
            PrintRequest request = new PrintRequest { RequestId = "raw-" + Guid.NewGuid().ToString("N"), RouteCode = "LABEL_RAW", DocumentType = "RAW", Copies = 2, ContentBase64 = Convert.ToBase64String(data) };
            PrintJob job = null;
            // Two copies are expected as two separate files.
            var files = TestHost.NewFiles(TestHost.NetPrinterOut, 2, () => job = _host.Print.Print(request));

            Assert.Equal("SUCCESS", job.Status);
            Assert.Equal(2, files.Count);
            Assert.All(files, f => Assert.Equal(data, File.ReadAllBytes(f)));

            // After a success the RequestId counts as a duplicate, and printing the same request
            // again must fail with a message naming the id.
            Assert.True(_host.Print.IsDuplicate(request.RequestId));
            PrintJob again = _host.Print.Print(request);
            Assert.Equal("FAILED", again.Status);
            Assert.Contains(request.RequestId, again.Message);
        }

        [Fact]
        public void UnknownRouteUninstalledPrinterAndBadTypeEachGiveAFailedJob()
        {
            // GONE points at a queue that is not installed.
            _host.AddRoute("GONE", "A4", "A4_PORTRAIT", "No-Such-Printer");
            _host.AddRoute("A4_PORTRAIT", "A4", "A4_PORTRAIT", "HP-LaserJet-A4");

            // Each of these failures comes back as a job rather than an exception, with the
            // offending value named in its message.
            PrintJob unknown = _host.Print.Print(new PrintRequest { RouteCode = "NOPE", DocumentType = "TEXT", Text = "x" });
            PrintJob uninstalled = _host.Print.Print(new PrintRequest { RouteCode = "GONE", DocumentType = "TEXT", Text = "x" });
            PrintJob badType = _host.Print.Print(new PrintRequest { RouteCode = "A4_PORTRAIT", DocumentType = "DOCX", Text = "x" });

            Assert.Contains("NOPE", unknown.Message);
            Assert.Contains("No-Such-Printer", uninstalled.Message);
            Assert.Contains("DOCX", badType.Message);
            var history = _host.History.GetAll();
            // All three failures are recorded in the history as FAILED.
            Assert.Equal(3, history.Count);
            Assert.All(history, x => Assert.Equal("FAILED", x.Status));
        }

        [Fact]
        public void TestPrintOfARouteNamesTheRouteAndItsProfile()
        {
            // A route on the 58 mm profile: the test print must be 57 to 59 mm wide and show both
            // the route code and the profile name.
            PrinterRoute route = _host.AddRoute("RECEIPT_K58", "RECEIPT", "RECEIPT_58MM", "XP-80C");
            PrintJob job = null;
            string pdf = TestHost.NewFiles(TestHost.PdfOut, 1, () => job = _host.Print.TestPrint(route), "*.pdf").Single();

            Assert.Equal("SUCCESS", job.Status);
            int pages;
            Assert.InRange(PageSizeMm(pdf, out pages)[0], 57, 59);
            string text = Text(pdf);
            Assert.Contains("RECEIPT_K58", text);
            Assert.Contains("RECEIPT_58MM", text);
        }

        [Fact]
        public void TestPrintToAPrinterPrintsATextPage()
        {
            PrintJob job = null;
            // A test print sent straight to a queue with no route; the page must name the printer.
            string pdf = TestHost.NewFiles(TestHost.PdfOut, 1, () => job = _host.Print.TestPrintToPrinter("HP-LaserJet-A4"), "*.pdf").Single();

            Assert.Equal("SUCCESS", job.Status);
            Assert.Contains("HP-LaserJet-A4", Text(pdf));
        }
    }
}
