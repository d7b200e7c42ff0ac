using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace WebPrintAgent.Services
{
    public class NetworkPrinterInstallOptions
    {
        public string IpAddress { get; set; }
        public string PrinterName { get; set; }
        public string DriverName { get; set; }
        public string PortName { get; set; }
        public int PortNumber { get; set; }
    }

    public class NetworkPrinterInstallResult
    {
        public bool Success { get; set; }
        public bool Cancelled { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Reads the installed drivers and adds a Standard TCP/IP (RAW) port and printer queue
    /// through the PrintManagement cmdlets of PowerShell.
    /// </summary>
    public class NetworkPrinterInstallService
    {
        private const int ErrorCancelled = 1223;

        public List<string> GetInstalledDriverNames()
        {
            ProcessStartInfo psi = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -Command \"Get-PrinterDriver | Select-Object -ExpandProperty Name\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (Process process = Process.Start(psi))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim())
                    .Where(x => x.Length > 0)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
        }

        public NetworkPrinterInstallResult InstallRawPrinter(NetworkPrinterInstallOptions options)
        {
            string port = Quote(options.PortName);
            string script =
                "$ErrorActionPreference = 'Stop'\n" +
                "if (-not (Get-PrinterPort -Name " + port + " -ErrorAction SilentlyContinue)) { Add-PrinterPort -Name " + port + " -PrinterHostAddress " + Quote(options.IpAddress) + " -PortNumber " + options.PortNumber + " }\n" +
                "Add-Printer -Name " + Quote(options.PrinterName) + " -DriverName " + Quote(options.DriverName) + " -PortName " + port + "\n";

            // The script goes as -EncodedCommand (UTF-16LE Base64), so no value can break the
            // command line; single quotes inside values are doubled above.
            ProcessStartInfo psi = new ProcessStartInfo("powershell.exe",
                "-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(script)))
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };

            try
            {
                using (Process process = Process.Start(psi))
                {
                    process.WaitForExit();
                    if (process.ExitCode == 0)
                        return new NetworkPrinterInstallResult { Success = true, Message = "Đã cài máy in '" + options.PrinterName + "' trên port " + options.PortName + " (" + options.IpAddress + ":" + options.PortNumber + ")." };
                    return new NetworkPrinterInstallResult { Message = "PowerShell trả về mã lỗi " + process.ExitCode + " khi tạo port/printer queue." };
                }
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
            {
                return new NetworkPrinterInstallResult { Cancelled = true, Message = "Đã hủy cài máy in: quyền Administrator không được cấp." };
            }
        }

        private static string Quote(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}
