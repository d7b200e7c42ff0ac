using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WebPrintAgent.Infrastructure;
using WebPrintAgent.Models;

namespace WebPrintAgent.Services
{
    /// <summary>
    /// The local print API: a small HTTP/1.1 server on 127.0.0.1:LocalPort (a TcpListener, so
    /// Windows asks for no admin rights or URL ACL). Settings are read on every request.
    /// </summary>
    public class LocalApiServer : IDisposable
    {
        private const int MaxHeaderBytes = 64 * 1024;
        private readonly Func<AppSettings> _settingsAccessor;
        private readonly PrinterDiscoveryService _discovery;
        private readonly PrintService _printService;
        private readonly Logger _logger;
        private TcpListener _listener;

        public event EventHandler StateChanged;

        public LocalApiServer(Func<AppSettings> settingsAccessor, PrinterDiscoveryService discovery, PrintService printService, Logger logger)
        {
            _settingsAccessor = settingsAccessor;
            _discovery = discovery;
            _printService = printService;
            _logger = logger;
        }

        public bool IsRunning => _listener != null;

        public void Start()
        {
            if (IsRunning) return;
            int port = _settingsAccessor().LocalPort;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            // Throws when the port is taken; the caller shows that.
            listener.Start();
            _listener = listener;
            new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "LocalApiServer" }.Start();
            _logger.Info("Local API started on http://127.0.0.1:" + port);
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            TcpListener listener = _listener;
            if (listener == null) return;
            _listener = null;
            listener.Stop();
            _logger.Info("Local API stopped");
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch
                {
                    // Stop() closes the listener, which ends this loop.
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 30000;
                    Request request = ReadHead(stream);
                    if (request == null) return;
                    Response response = Handle(request, stream);
                    Write(stream, request, response);
                    Drain(client, stream);
                    if (response.Status >= 400)
                        _logger.Error(request.Method + " " + request.Path + " -> " + response.Status + " " + response.Message);
                    else
                        _logger.Info(request.Method + " " + request.Path + " -> " + response.Status);
                }
                catch (Exception ex)
                {
                    _logger.Error("Local API: " + ex.Message);
                }
            }
        }

        private Response Handle(Request request, Stream stream)
        {
            AppSettings settings = _settingsAccessor();
            // A request from a browser carries its Origin, which must be on the allowlist; a
            // request without one (not from a browser) passes this check.
            string origin;
            if (request.Headers.TryGetValue("Origin", out origin))
            {
                origin = OriginUtility.NormalizeOriginRule(origin);
                if (!IsOriginAllowed(origin, settings.AllowedOrigins))
                    return Fail<string>(403, "Origin không được phép: " + origin);
                request.AllowedOrigin = origin;
            }

            if (request.Method == "OPTIONS")
                return new Response { Status = 204 };

            long length = 0;
            string lengthText;
            if (request.Headers.TryGetValue("Content-Length", out lengthText) && !long.TryParse(lengthText, out length))
                return Fail<string>(400, "Content-Length không hợp lệ.");
            if (length > settings.MaxRequestSizeMb * 1024L * 1024L)
                return Fail<string>(413, "Request vượt quá giới hạn " + settings.MaxRequestSizeMb + " MB.");

            string route = request.Method + " " + request.Path.TrimEnd('/').ToLowerInvariant();
            if (route != "GET /api/health" && route != "GET /api/printers" && route != "POST /api/print")
                return Fail<string>(404, "Không tìm thấy " + request.Method + " " + request.Path);

            if (route == "GET /api/health")
            {
                return Ok(200, new HealthInfo
                {
                    Status = "OK",
                    Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    ApplicationName = settings.ApplicationName,
                    CompanyName = settings.CompanyName,
                    Port = settings.LocalPort,
                    ServerTime = DateTime.Now
                }, "OK");
            }

            string key;
            if (!request.Headers.TryGetValue("X-API-Key", out key) || !string.Equals(key, settings.ApiKey, StringComparison.Ordinal))
                return Fail<string>(401, "API key không hợp lệ.");

            if (route == "GET /api/printers")
                return Ok(200, _discovery.GetPrinters(settings.ShowVirtualPrinters), "OK");

            byte[] body = ReadBody(stream, (int)length);
            PrintRequest print;
            try
            {
                print = JsonHelper.Deserialize<PrintRequest>(Encoding.UTF8.GetString(body));
            }
            catch (Exception ex)
            {
                return Fail<PrintJob>(400, "JSON không hợp lệ: " + ex.Message);
            }
            if (print == null)
                return Fail<PrintJob>(400, "Thiếu nội dung request.");
            if (_printService.IsDuplicate(print.RequestId))
                return Fail<PrintJob>(409, "RequestId '" + print.RequestId + "' đã được in thành công trước đó.");

            PrintJob job = _printService.Print(print);
            return job.Status == "SUCCESS"
                ? Ok(200, job, job.Message)
                : new Response { Status = 500, Message = job.Message, Body = JsonHelper.Serialize(new ApiResponse<PrintJob> { Success = false, Message = job.Message, Data = job }) };
        }

        /// <summary>
        /// An origin matches a rule that is the same origin, a rule with * wildcards
        /// (https://*.example.com, or * alone), or [*.]example.com: that host and its
        /// subdomains on any scheme and port.
        /// </summary>
        private static bool IsOriginAllowed(string origin, IEnumerable<string> rules)
        {
            Uri uri;
            string host = Uri.TryCreate(origin, UriKind.Absolute, out uri) ? uri.Host : null;
            foreach (string rule in OriginUtility.NormalizeOriginRules(rules))
            {
                if (rule == "*" || string.Equals(rule, origin, StringComparison.OrdinalIgnoreCase))
                    return true;
                if (rule.StartsWith("[*.]", StringComparison.Ordinal))
                {
                    string domain = rule.Substring(4);
                    if (host != null && (string.Equals(host, domain, StringComparison.OrdinalIgnoreCase) || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase)))
                        return true;
                }
                else if (rule.IndexOf('*') >= 0 &&
                    Regex.IsMatch(origin, "^" + Regex.Escape(rule).Replace("\\*", "[^/]*") + "$", RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static Response Ok<T>(int status, T data, string message)
        {
            return new Response { Status = status, Body = JsonHelper.Serialize(ApiResponse<T>.Ok(data, message)) };
        }

        private static Response Fail<T>(int status, string message)
        {
            return new Response { Status = status, Message = message, Body = JsonHelper.Serialize(ApiResponse<T>.Fail(message)) };
        }

        private static Request ReadHead(Stream stream)
        {
            MemoryStream head = new MemoryStream();
            int matched = 0;
            while (matched < 4)
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                if (head.Length >= MaxHeaderBytes) throw new InvalidDataException("HTTP header quá lớn.");
                head.WriteByte((byte)b);
                matched = (b == (matched % 2 == 0 ? '\r' : '\n')) ? matched + 1 : (b == '\r' ? 1 : 0);
            }

            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] first = lines[0].Split(' ');
            if (first.Length < 2) throw new InvalidDataException("Request line không hợp lệ.");
            Request request = new Request { Method = first[0].ToUpperInvariant(), Path = first[1].Split('?')[0] };
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return request;
        }

        private static byte[] ReadBody(Stream stream, int length)
        {
            byte[] body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0) throw new EndOfStreamException("Request body bị cắt.");
                read += n;
            }
            return body;
        }

        /// <summary>
        /// Lingering close: the answer is sent, then what the client still sends (a body left
        /// unread) is discarded for a few seconds, so closing does not reset the connection
        /// before the client has read the answer.
        /// </summary>
        private static void Drain(TcpClient client, NetworkStream stream)
        {
            client.Client.Shutdown(SocketShutdown.Send);
            stream.ReadTimeout = 2000;
            byte[] sink = new byte[64 * 1024];
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            try
            {
                while (DateTime.UtcNow < end && stream.Read(sink, 0, sink.Length) > 0) { }
            }
            catch (IOException)
            {
            }
        }

        private static void Write(Stream stream, Request request, Response response)
        {
            byte[] body = Encoding.UTF8.GetBytes(response.Body ?? string.Empty);
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(Reason(response.Status)).Append("\r\n");
            if (body.Length > 0)
                head.Append("Content-Type: application/json; charset=utf-8\r\n");
            head.Append("Content-Length: ").Append(body.Length).Append("\r\nConnection: close\r\n");
            if (request.AllowedOrigin != null)
            {
                head.Append("Access-Control-Allow-Origin: ").Append(request.AllowedOrigin).Append("\r\n")
                    .Append("Vary: Origin\r\n")
                    .Append("Access-Control-Allow-Headers: Content-Type, X-API-Key\r\n")
                    .Append("Access-Control-Allow-Methods: GET, POST, OPTIONS\r\n");
                string privateNetwork;
                if (request.Method == "OPTIONS" && request.Headers.TryGetValue("Access-Control-Request-Private-Network", out privateNetwork) &&
                    string.Equals(privateNetwork, "true", StringComparison.OrdinalIgnoreCase))
                    head.Append("Access-Control-Allow-Private-Network: true\r\n");
            }
            head.Append("\r\n");
            byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 204: return "No Content";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 409: return "Conflict";
                case 413: return "Payload Too Large";
                default: return "Internal Server Error";
            }
        }

        private class Request
        {
            public string Method;
            public string Path;
            public string AllowedOrigin;
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private class Response
        {
            public int Status;
            public string Message;
            public string Body;
        }
    }
}
