using System;
using System.Globalization;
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
            string info = TestHost.Run("pdfinfo", "\"" + pdf + "\"");
            pages = int.Parse(Regex.Match(info, @"Pages:\s+(\d+)").Groups[1].Value);
            Match size = Regex.Match(info, @"Page size:\s+([\d.]+) x ([\d.]+) pts");
            return new[] { double.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) / 72 * 25.4, double.Parse(size.Groups[2].Value, CultureInfo.InvariantCulture) / 72 * 25.4 };
        }

        [Fact]
        public void TextOnReceiptProfileGivesAn80mmPageHoldingTheText()
        {
            _host.AddRoute("RECEIPT_K80", "RECEIPT", "RECEIPT_80MM", "XP-80C");
            PrintJob job = null;
            string pdf = TestHost.NewFiles(TestHost.PdfOut, 1, () => job = _host.Print.Print(new PrintRequest { RouteCode = "receipt_k80", DocumentType = "text", Text = "HOA DON 0001\nTong cong: 125.000" }), "*.pdf").Single();

            Assert.Equal("SUCCESS", job.Status);
            int pages;
            double[] size = PageSizeMm(pdf, out pages);
            Assert.InRange(size[0], 79, 81);
            Assert.InRange(size[1], 296, 298);
            string text = TestHost.Run("pdftotext", "\"" + pdf + "\" -");
            Assert.Contains("HOA DON 0001", text);
            Assert.Contains("Tong cong: 125.000", text);
            Assert.Equal(job.RequestId, _host.History.GetAll().First().RequestId);
        }
    }
}
