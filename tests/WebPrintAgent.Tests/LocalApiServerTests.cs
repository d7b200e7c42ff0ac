/*
 * Runs the local HTTP API on a free loopback port against a TestHost and drives it with a real
 * HttpClient. The tests cover health, a text print end to end, key and origin checks, request-size
 * and JSON errors, CORS preflight and a port clash. The constructor starts the server and Dispose
 * stops it, so each test gets its own server and host. A second class checks the order in which
 * routes are chosen for a request.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using WebPrintAgent.Infrastructure;
using WebPrintAgent.Models;
using WebPrintAgent.Services;
using Xunit;

namespace WebPrintAgent.Tests
{
    public class LocalApiServerTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();
        private readonly LocalApiServer _api;
        private readonly HttpClient _http = new HttpClient();
        private readonly string _base;

        public LocalApiServerTests()
        {
            // Binding port 0 makes the OS pick a free port; the probe is stopped so the server can
            // bind that same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _host.Settings.LocalPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _base = "http://127.0.0.1:" + _host.Settings.LocalPort;
            // Settings are passed as a delegate, so later changes to _host.Settings, such as
            // MaxRequestSizeMb, reach the running server.
            _api = new LocalApiServer(() => _host.Settings, _host.Discovery, _host.Print, _host.Logger);
            _api.Start();
        }

        public void Dispose()
        {
            _api.Dispose();
            _http.Dispose();
        }

        /// <summary>
        /// The key defaults to the host's test-key; passing null leaves the header out entirely,
        /// which is how the missing-key case is built.
        /// </summary>
        private HttpResponseMessage Send(HttpMethod method, string path, string body = null, string key = "test-key", string origin = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, _base + path);
            if (key != null) request.Headers.Add("X-API-Key", key);
            if (origin != null) request.Headers.Add("Origin", origin);
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            // .Result blocks, and transport failures arrive wrapped in AggregateException, which
            // the health test unwraps.
            return _http.SendAsync(request).Result;
        }

        [Fact]
        public void HealthAnswersOverHttpWithoutAKey()
        {
            bool changed = false;
            _api.StateChanged += delegate { changed = true; };
            // Health is requested with no key at all and is still expected to answer 200.
            HttpResponseMessage response = Send(HttpMethod.Get, "/api/health", key: null);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var health = JsonHelper.Deserialize<ApiResponse<HealthInfo>>(response.Content.ReadAsStringAsync().Result);
            Assert.True(health.Success);
            Assert.Equal(_host.Settings.LocalPort, health.Data.Port);
            Assert.Equal("Enterprise Web Print Agent", health.Data.ApplicationName);
            Assert.False(string.IsNullOrEmpty(health.Data.Version));

            // Stop must raise StateChanged and clear IsRunning; after it a request fails at the
            // connection, so the AggregateException from .Result is unwrapped to its
            // HttpRequestException.
            _api.Stop();
            Assert.True(changed);
            Assert.False(_api.IsRunning);
            Assert.Throws<HttpRequestException>(() => { try { Send(HttpMethod.Get, "/api/health"); } catch (AggregateException ex) { throw ex.InnerException; } });
        }

        [Fact]
        public void TextPrintPostedEndToEndAnswersSuccessAndLandsInTheHistory()
        {
            // Default RECEIPT route on XP-80C, so a request giving only PrinterType finds it.
            _host.AddRoute("RECEIPT_K80", "RECEIPT", "RECEIPT_80MM", "XP-80C", true);
            string body = JsonHelper.Serialize(new PrintRequest { RequestId = "web-1", PrinterType = "RECEIPT", DocumentType = "TEXT", Text = "API TEXT" });
            HttpResponseMessage response = null;
            // The post runs inside NewFiles so the new PDF in the PDF output folder is caught;
            // Single also fails if more than one appeared.
            string pdf = TestHost.NewFiles(TestHost.PdfOut, 1, () => response = Send(HttpMethod.Post, "/api/print", body, origin: "https://shop.example.com"), "*.pdf").Single();

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var result = JsonHelper.Deserialize<ApiResponse<PrintJob>>(response.Content.ReadAsStringAsync().Result);
            Assert.Equal("SUCCESS", result.Data.Status);
            // An allowed Origin is expected to be echoed back in the CORS header.
            Assert.Equal("https://shop.example.com", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Contains("API TEXT", TestHost.Run("pdftotext", "\"" + pdf + "\" -"));
            Assert.Equal("web-1", _host.History.GetAll().Single().RequestId);

            // Same body and the same RequestId, so the second post is expected to be refused as a
            // duplicate with 409.
            Assert.Equal((HttpStatusCode)409, Send(HttpMethod.Post, "/api/print", body).StatusCode);
        }

        [Fact]
        public void KeyOriginSizePathAndJsonAreChecked()
        {
            // Wrong and missing keys on a protected endpoint both give 401, while health skips the
            // key check.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "/api/printers", key: "wrong").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "/api/printers", key: null).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Get, "/api/health", origin: "https://evil.example.net").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, Send(HttpMethod.Get, "/api/health", origin: "https://apps.test.evil.net").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "/api/health", origin: "https://pos.apps.test").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "/api/health", origin: "http://erp.test:8080").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "/api/health", origin: "https://a.b.erp.test").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "/api/nothing").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "/api/print", "{not json").StatusCode);

            // A 1 MB limit set live through the settings delegate; a body one byte over 1024 *
            // 1024 must give 413.
            _host.Settings.MaxRequestSizeMb = 1;
            Assert.Equal((HttpStatusCode)413, Send(HttpMethod.Post, "/api/print", new string('x', 1024 * 1024 + 1)).StatusCode);

            // The printer list is expected to leave out the virtual PDF queue by default.
            var printers = JsonHelper.Deserialize<ApiResponse<System.Collections.Generic.List<PrinterInfo>>>(Send(HttpMethod.Get, "/api/printers").Content.ReadAsStringAsync().Result);
            Assert.Contains(printers.Data, x => x.Name == "XP-80C");
            Assert.DoesNotContain(printers.Data, x => x.Name == "Microsoft_Print_to_PDF");
        }

        [Fact]
        public void PreflightOfAnAllowedOriginGetsTheCorsHeaders()
        {
            // A preflight carries no X-API-Key; its origin has a trailing slash that must be
            // dropped in the echoed header.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Options, _base + "/api/print");
            request.Headers.Add("Origin", "https://shop.example.com/");
            request.Headers.Add("Access-Control-Request-Method", "POST");
            // Private Network Access request header; the answer must grant it with
            // Access-Control-Allow-Private-Network set to true.
            request.Headers.Add("Access-Control-Request-Private-Network", "true");
            HttpResponseMessage response = _http.SendAsync(request).Result;

            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            Assert.Equal("https://shop.example.com", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Contains("X-API-Key", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
            Assert.Contains("POST", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
            Assert.Equal("true", response.Headers.GetValues("Access-Control-Allow-Private-Network").Single());
        }

        [Fact]
        public void StartThrowsWhenThePortIsTaken()
        {
            // Same settings, so the same port that _api already holds; Start must throw and leave
            // IsRunning false.
            LocalApiServer second = new LocalApiServer(() => _host.Settings, _host.Discovery, _host.Print, _host.Logger);
            Assert.ThrowsAny<SocketException>(() => second.Start());
            Assert.False(second.IsRunning);
        }
    }

    public class PrinterRoutingServiceTests
    {
        private readonly TestHost _host = new TestHost();

        [Fact]
        public void RoutesResolveByCodeThenTypeDefaultThenFirstOfType()
        {
            // Five routes: two RECEIPT routes where only K80_BAR is default, an A4 pair whose
            // first route is disabled, and a LABEL route with no printer set.
            _host.AddRoute("K80", "RECEIPT", "RECEIPT_80MM", "XP-80C");
            _host.AddRoute("K80_BAR", "RECEIPT", "RECEIPT_80MM", "HP-LaserJet-A4", true);
            _host.AddRoute("A4_OFF", "A4", "A4_PORTRAIT", "HP-LaserJet-A4").IsEnabled = false;
            _host.AddRoute("A4_ON", "A4", "A4_PORTRAIT", "XP-80C");
            _host.AddRoute("LABEL_NEW", "LABEL", "LABEL_40X30", "");

            // A RouteCode wins over PrinterType and is trimmed and matched without case, so " k80
            // " with type A4 still gives K80.
            Assert.Equal("K80", _host.Routing.Resolve(new PrintRequest { RouteCode = " k80 ", PrinterType = "A4" }).RouteCode);
            // With no code, the type's default route wins even though K80 was added first.
            Assert.Equal("K80_BAR", _host.Routing.Resolve(new PrintRequest { PrinterType = "receipt" }).RouteCode);
            // There is no A4 default, so the first enabled A4 route is used and disabled A4_OFF is
            // skipped.
            Assert.Equal("A4_ON", _host.Routing.Resolve(new PrintRequest { PrinterType = "A4" }).RouteCode);

            // A disabled route named by code, an unknown type and a route without a printer each
            // throw InvalidOperationException whose message names the problem.
            Assert.Contains("A4_OFF", Assert.Throws<InvalidOperationException>(() => _host.Routing.Resolve(new PrintRequest { RouteCode = "A4_OFF" })).Message);
            Assert.Contains("A5", Assert.Throws<InvalidOperationException>(() => _host.Routing.Resolve(new PrintRequest { PrinterType = "A5" })).Message);
            Assert.Contains("Định tuyến in", Assert.Throws<InvalidOperationException>(() => _host.Routing.Resolve(new PrintRequest { RouteCode = "LABEL_NEW" })).Message);
        }
    }
}
