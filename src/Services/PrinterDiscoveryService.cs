/*
 * Builds a printer list from two sources: the queues Windows has installed, and hosts on the local
 * IPv4 network that accept TCP connections on printer ports. GetPrinters reads each installed
 * queue and adds its port, driver and attribute bits from the spooler's registry entries. It
 * derives an IPv4 address from the port name and flags network and virtual queues.
 * DiscoverNetworkPrintersAsync turns ranges into a capped host list and probes three ports on each
 * host under a shared concurrency limit. It keeps only hosts with at least one open port.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using WebPrintAgent.Models;

namespace WebPrintAgent.Services
{
    /// <summary>
    /// Lists the Windows printer queues and probes the LAN for devices that answer on the RAW
    /// 9100, IPP 631 or LPR 515 ports.
    /// </summary>
    public class PrinterDiscoveryService
    {
        /// <summary>
        /// Bit in the spooler's Attributes value that marks a queue as a network printer.
        /// </summary>
        private const int PrinterAttributeNetwork = 0x10;
        /// <summary>
        /// ProbePorts and ProbeNames are matched by index: an open ProbePorts[i] selects
        /// ProbeNames[i], so both arrays must keep the same order and length.
        /// </summary>
        private static readonly int[] ProbePorts = { 9100, 631, 515 };
        private static readonly string[] ProbeNames = { "RAW 9100", "IPP 631", "LPR 515" };
        /// <summary>
        /// Case-insensitive substrings looked for in the queue name, driver and port; any match
        /// marks the queue virtual.
        /// </summary>
        private static readonly string[] VirtualHints = { "PDF", "XPS", "OneNote", "Fax" };
        /// <summary>
        /// Compared against the whole port name, ignoring case; a match marks the queue virtual.
        /// </summary>
        private static readonly string[] FilePorts = { "FILE:", "PORTPROMPT:", "nul:" };

        /// <summary>
        /// Returns one entry per installed queue, in enumeration order, dropping virtual queues
        /// unless includeVirtual is true. Readiness here is only PrinterSettings.IsValid, not a
        /// live status query.
        /// </summary>
        public List<PrinterInfo> GetPrinters(bool includeVirtual)
        {
            List<PrinterInfo> result = new List<PrinterInfo>();
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                PrinterSettings settings = new PrinterSettings { PrinterName = name };
                PrinterInfo info = new PrinterInfo
                {
                    Name = name,
                    IsDefault = settings.IsDefaultPrinter,
                    IsReady = settings.IsValid,
                    Status = settings.IsValid ? "Ready" : "Không sẵn sàng",
                    IsInstalled = true,
                    DiscoverySource = "Windows"
                };

                // Stays 0 when the registry key is missing, so the network flag then rests only on
                // a UNC name.
                int attributes = 0;
                // The spooler keeps the port and driver of each queue here; a queue missing from
                // the key keeps them empty.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers\" + name))
                {
                    if (key != null)
                    {
                        info.PortName = Convert.ToString(key.GetValue("Port"));
                        info.DriverName = Convert.ToString(key.GetValue("Printer Driver"));
                        attributes = Convert.ToInt32(key.GetValue("Attributes") ?? 0);
                    }
                }

                // Example: a queue named \\server\office is network even with no attribute bit
                // set.
                info.IsNetwork = (attributes & PrinterAttributeNetwork) != 0 || name.StartsWith(@"\\", StringComparison.Ordinal);
                // Null for ports that carry no IPv4 address, such as USB001 or FILE:.
                info.IpAddress = IpFromPortName(info.PortName);
                // Contains returns false for a null driver or port, so a queue missing from the
                // registry is judged by its name alone.
                info.IsVirtual = VirtualHints.Any(x => Contains(name, x) || Contains(info.DriverName, x) || Contains(info.PortName, x))
                    || FilePorts.Any(x => string.Equals(info.PortName, x, StringComparison.OrdinalIgnoreCase));

                if (info.IsVirtual && !includeVirtual)
                    continue;
                result.Add(info);
            }
            return result;
        }

        /// <summary>
        /// Reads the address out of a Standard TCP/IP port name: IP_192.168.1.50, 192.168.1.50
        /// or 192.168.1.50_1.
        /// </summary>
        public static string IpFromPortName(string portName)
        {
            if (string.IsNullOrWhiteSpace(portName)) return null;
            string value = portName.Trim();
            if (value.StartsWith("IP_", StringComparison.OrdinalIgnoreCase))
                value = value.Substring(3);
            int underscore = value.IndexOf('_');
            if (underscore > 0)
                value = value.Substring(0, underscore);
            IPAddress address;
            return IPAddress.TryParse(value, out address) && address.AddressFamily == AddressFamily.InterNetwork && value.Count(c => c == '.') == 3
                ? address.ToString()
                : null;
        }

        public async Task<List<PrinterInfo>> DiscoverNetworkPrintersAsync(List<string> ranges, int timeoutMs, int maxHosts)
        {
            // With no ranges given, the /24 around each active local IPv4 address is scanned;
            // maxHosts caps the total.
            List<IPAddress> hosts = ExpandRanges(ranges != null && ranges.Count > 0 ? ranges : LocalSubnets(), maxHosts);
            // Many hosts are probed at once, but not all, so a /24 does not open 750 sockets.
            using (SemaphoreSlim gate = new SemaphoreSlim(64))
            {
                var probes = hosts.Select(async host =>
                {
                    // At most 64 hosts are probed at a time, each with three connections, so about
                    // 192 sockets at once.
                    await gate.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        // A host's three ports are probed in parallel, so one host takes at most
                        // about timeoutMs.
                        bool[] open = await Task.WhenAll(ProbePorts.Select(port => IsOpenAsync(host, port, timeoutMs))).ConfigureAwait(false);
                        // Example: open = {true, false, true} gives "RAW 9100, LPR 515".
                        List<string> protocols = ProbeNames.Where((x, i) => open[i]).ToList();
                        if (protocols.Count == 0) return null;
                        return new PrinterInfo
                        {
                            Name = host.ToString(),
                            IpAddress = host.ToString(),
                            Protocols = string.Join(", ", protocols),
                            IsNetwork = true,
                            IsInstalled = false,
                            IsReady = false,
                            DiscoverySource = "WiFi/LAN scan",
                            Status = "Phát hiện trên mạng, chưa cài vào Windows"
                        };
                    }
                    finally
                    {
                        // Released in finally so the slot is returned however the probe ends;
                        // otherwise waiting hosts could never start.
                        gate.Release();
                    }
                }).ToList();
                // Results keep the host list's order; the semaphore is disposed only after every
                // probe has finished.
                PrinterInfo[] found = await Task.WhenAll(probes).ConfigureAwait(false);
                return found.Where(x => x != null).ToList();
            }
        }

        /// <summary>
        /// Turns CIDR ranges and single addresses into host addresses, at most maxHosts of them;
        /// an entry that does not parse is skipped.
        /// </summary>
        public static List<IPAddress> ExpandRanges(IEnumerable<string> ranges, int maxHosts)
        {
            // Hosts are appended in input order; overlapping ranges give duplicate addresses.
            List<IPAddress> result = new List<IPAddress>();
            foreach (string raw in ranges)
            {
                // A null entry becomes empty and fails to parse; an entry without "/" keeps prefix
                // 32, a single host.
                string[] parts = (raw ?? string.Empty).Trim().Split('/');
                IPAddress address;
                int prefix = 32;
                if (parts.Length > 2 || !IPAddress.TryParse(parts[0], out address) || address.AddressFamily != AddressFamily.InterNetwork
                    || (parts.Length == 2 && (!int.TryParse(parts[1], out prefix) || prefix < 0 || prefix > 32)))
                    continue;

                // Prefix 0 is special-cased because a C# uint shift uses only the low five bits,
                // so shifting by 32 would leave all ones.
                uint mask = prefix == 0 ? 0 : uint.MaxValue << (32 - prefix);
                uint network = ToUInt(address) & mask;
                uint last = network | ~mask;
                // Network and broadcast addresses are left out where the range has them.
                uint first = prefix <= 30 ? network + 1 : network;
                if (prefix <= 30) last--;
                for (ulong value = first; value <= last && result.Count < maxHosts; value++)
                    result.Add(FromUInt((uint)value));
                // Once the cap is reached, later ranges are not read; maxHosts of 0 or less gives
                // an empty list.
                if (result.Count >= maxHosts) break;
            }
            return result;
        }

        private static List<string> LocalSubnets()
        {
            List<string> result = new List<string>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation unicast in nic.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(unicast.Address))
                        result.Add(FromUInt(ToUInt(unicast.Address) & 0xFFFFFF00) + "/24");
                }
            }
            return result.Distinct().ToList();
        }

        /// <summary>
        /// A port is open only if the connect finishes within timeoutMs; refusals, errors and
        /// timeouts return false.
        /// </summary>
        private static async Task<bool> IsOpenAsync(IPAddress host, int port, int timeoutMs)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    Task connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(timeoutMs)).ConfigureAwait(false) != connect)
                        return false;
                    // Awaiting the finished task rethrows a connect failure, which the catch turns
                    // into false.
                    await connect.ConfigureAwait(false);
                    return client.Connected;
                }
                catch
                {
                    return false;
                }
            }
        }

        private static uint ToUInt(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }

        private static IPAddress FromUInt(uint value)
        {
            return new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        private static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
