using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CommonClasses.Devices.Helpers
{
    /// <summary>
    /// Checks network terminals by MAC against the ARP table (/proc/net/arp on Linux, "arp -a" on
    /// Windows). MACs compare without separators and case, so "aa:bb:.." matches "AA-BB-..".
    /// </summary>
    public class MACHelper
    {
        private const int PingTimeout = 1000;

        // Hosts that answered a ping here: the ARP table may keep a host's old address for a while
        // after it moved, and that stale entry must not count as its current one.
        private readonly HashSet<string> _answered = new HashSet<string>();

        /// <summary>
        /// Pings every host so the ARP table holds their current MACs. A host that doesn't answer, or
        /// whose MAC isn't found there, may have moved, so the local subnet holding that host (at most
        /// its /24) is pinged too.
        /// </summary>
        public void RefreshArpForDevices(IEnumerable<(string Host, string Mac)> devices)
        {
            var list = devices.ToList();

            PingAll(list.Select(d => d.Host).Distinct());

            var table = ReadArpTable();
            var moved = list.Where(d => !_answered.Contains(d.Host) || !table.Any(e => e.Ip == d.Host && e.Mac == NormalizeMac(d.Mac)));

            PingAll(moved.SelectMany(d => LocalSubnet(d.Host)).Distinct());
        }

        /// <summary>
        /// Returns ip when the MAC is at that address, the MAC's other address when it moved, or
        /// null when the ARP table doesn't hold the MAC. Addresses that answered a ping win over the
        /// rest (a terminal that blocks ping is judged by the ARP table alone).
        /// </summary>
        public string VerifyOrFindNewIp(string ip, string mac)
        {
            string wanted = NormalizeMac(mac);
            var ips = ReadArpTable().Where(e => e.Mac == wanted).Select(e => e.Ip).ToList();

            if (ips.Any(_answered.Contains))
                ips = ips.Where(_answered.Contains).ToList();

            return ips.Contains(ip) ? ip : ips.FirstOrDefault();
        }

        private static string NormalizeMac(string mac)
        {
            return Regex.Replace(mac ?? string.Empty, "[^0-9A-Fa-f]", string.Empty).ToUpperInvariant();
        }

        private void PingAll(IEnumerable<string> hosts)
        {
            Task.WaitAll(hosts.Select(PingAsync).ToArray());
        }

        private async Task PingAsync(string host)
        {
            try
            {
                using (var ping = new Ping())
                {
                    if ((await ping.SendPingAsync(host, PingTimeout).ConfigureAwait(false)).Status == IPStatus.Success)
                    {
                        lock (_answered)
                            _answered.Add(host);
                    }
                }
            }
            catch (Exception e)
            {
                // An unreachable or unknown host only leaves no ARP entry.
                Serilog.Log.Debug($"Ping {host} > {e.Message}");
            }
        }

        /// <summary>
        /// Addresses of the up interface's IPv4 network that holds host, narrowed to host's /24 in
        /// a larger network; empty when no interface is on host's network (a routed host has no
        /// ARP entry of its own).
        /// </summary>
        private static IEnumerable<string> LocalSubnet(string host)
        {
            if (!IPAddress.TryParse(host, out IPAddress address) || address.AddressFamily != AddressFamily.InterNetwork)
                return Enumerable.Empty<string>();

            uint target = ToUInt(address);

            var unicast = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(u => u.Address.AddressFamily == AddressFamily.InterNetwork && u.IPv4Mask != null
                                     && (ToUInt(u.Address) & ToUInt(u.IPv4Mask)) == (target & ToUInt(u.IPv4Mask)));

            if (unicast == null)
                return Enumerable.Empty<string>();

            uint mask = ToUInt(unicast.IPv4Mask) | 0xFFFFFF00;
            uint network = target & mask;

            // Skips the network and broadcast addresses and this machine's own address.
            return Enumerable.Range(1, Math.Max((int)~mask - 1, 0))
                .Select(i => FromUInt(network | (uint)i))
                .Where(a => !a.Equals(unicast.Address))
                .Select(a => a.ToString());
        }

        private static uint ToUInt(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static IPAddress FromUInt(uint value)
        {
            return new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        /// <summary>
        /// Complete entries of the ARP table as (IP, normalized MAC).
        /// </summary>
        private static List<(string Ip, string Mac)> ReadArpTable()
        {
            var entries = new List<(string Ip, string Mac)>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // "  192.168.1.10          aa-bb-cc-dd-ee-ff     dynamic"
                foreach (Match m in Regex.Matches(RunArp(), @"^\s*(\d+\.\d+\.\d+\.\d+)\s+([0-9A-Fa-f]{2}(?:[-:][0-9A-Fa-f]{2}){5})\s", RegexOptions.Multiline))
                    entries.Add((m.Groups[1].Value, NormalizeMac(m.Groups[2].Value)));
            }
            else if (File.Exists("/proc/net/arp"))
            {
                // "IP address  HW type  Flags  HW address  Mask  Device"; flags 0x0 marks an
                // incomplete entry whose MAC is all zeros.
                foreach (string line in File.ReadAllLines("/proc/net/arp").Skip(1))
                {
                    string[] cols = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                    if (cols.Length >= 4 && cols[2] != "0x0")
                        entries.Add((cols[0], NormalizeMac(cols[3])));
                }
            }

            return entries;
        }

        private static string RunArp()
        {
            var startInfo = new ProcessStartInfo("arp", "-a")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
