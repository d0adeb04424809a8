/*
 * Discovers POS terminals on the local network and reads the configured ones from a local device
 * server. ServerContext fetches the device list over HTTP and keeps the addresses of one
 * connection type. Network scans the IPv4 subnets of each up, non-loopback interface in two ways.
 * Start hands address slices to background threads that share the static _mainSearch, its
 * semaphore and its found flag, and a slice thread ends on its first open port and records it.
 * ScanAddressesAsync instead awaits blocks of ping or port probes and returns every hit, and its
 * other overloads list subnet hosts, optionally dropping those with PC ports open. Search carries
 * the thread count, the semaphore and the result, and CheckDevicesParams carries one slice.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

using CommonClasses.Devices.Transport.ConnectProperties;
using CommonClasses.Devices.Transport.ConnectProperties.POS;

using Newtonsoft.Json;
using Serilog;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;

namespace CommonClasses.SearchingTerminals
{
    static class ServerContext
    {
        /// <summary>
        /// The three server fields are public and mutable, so a caller can retarget the request
        /// before GetTerminalsTypeConnect builds its URL.
        /// </summary>
        public static string Server_IP = "127.0.0.1";

        public static uint Server_Port = 9020;

        public static string RouteDevices = "api/devices/";
        /// <summary>
        /// Addresses of the terminals of connectType in the local server's device list: "host:port"
        /// for tcp, "COM{port}" for rs232, the device path for serial. Empty when the list can't be read.
        /// </summary>
        public static string[] GetTerminalsTypeConnect(ConnectType connectType)
        {
            List<string> TerminalsAvailability = new List<string>();
            try
            {
                // A new client is created per call and disposed at the end; the 10 s timeout
                // bounds how long the caller stays blocked.
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    string json = client.GetStringAsync($"http://{Server_IP}:{Server_Port}/{RouteDevices}").ConfigureAwait(false).GetAwaiter().GetResult();

                    // A JSON null deserializes to null, and the ?? turns it into an empty list, so
                    // the loop then runs zero times.
                    foreach (var device in JsonConvert.DeserializeObject<List<DeviceDTO>>(json) ?? new List<DeviceDTO>())
                    {
                        if (device.properties is TCPConnectPropertiesPOS tcp && connectType == ConnectType.tcp)
                            TerminalsAvailability.Add($"{tcp.Host}:{tcp.Port}");
                        else if (device.properties is RS232ConnectPropertiesPOS rs232 && connectType == ConnectType.rs232)
                            TerminalsAvailability.Add($"COM{rs232.Port}");
                        else if (device.properties is LinuxRS232ConnectPropertiesPOS serial && connectType == ConnectType.serial)
                            TerminalsAvailability.Add(serial.Port);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the route and the message are logged. Connection errors, a timeout
                // (TaskCanceledException) and bad JSON all end up here.
                Log.Error($"GET {RouteDevices} > {e.Message}");
            }
            return TerminalsAvailability.ToArray();
        }
    }
    /// <summary>
    /// The Start overloads and the CheckOpenPort thread body communicate only through the static
    /// _mainSearch, and each Start call overwrites it. Only one Start-based search is therefore
    /// tracked at a time.
    /// </summary>
    public static class Network
    {
        private static int _timeout = 1000;

        /// <summary>
        /// Set by Start and read by the slice threads, which use it to report a hit and to release
        /// semaphore slots.
        /// </summary>
        private static Search _mainSearch;
        /// <summary>
        /// Stops after the first interface that leaves found set. Slices run on threads of their
        /// own, so this check sees only hits already reported when that interface's slices have
        /// been started.
        /// </summary>
        public static void Start(this Search search, int port)
        {
            // The null check runs before any interface is touched.
            _mainSearch = search ?? throw new ArgumentNullException(nameof(search));
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in interfaces)
            {
                search.Start(networkInterface, port);

                if (_mainSearch.found)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Splits each IPv4 subnet into numThreads slices and starts one CheckOpenPort thread
        /// per slice. It returns once they are started, not when they finish.
        /// </summary>
        public static void Start(this Search search, NetworkInterface networkInterface, int port)
        {
            // Returning here starts no threads and takes no semaphore slots.
            if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            {
                return;
            }

            _mainSearch = search ?? throw new ArgumentNullException(nameof(search));
            // Rounded up so the slices reach offset 254: with 10 threads this is 26, so slices
            // start at offsets 1, 27, 53 and so on up to 235 from the network address.
            int addressesPerCheck = (254 + _mainSearch.numThreads - 1) / _mainSearch.numThreads;

            // Проходим по всем адресам интерфейса
            foreach (var unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
            {
                // IPv6 addresses are ignored; only IPv4 addresses get a mask for
                // CalculateNetworkAddress.
                if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    IPAddress ipAddress = unicastAddress.Address;
                    IPAddress subnetMask = unicastAddress.IPv4Mask;
                    IPAddress networkAddress = CalculateNetworkAddress(ipAddress, subnetMask);

                    // Поиск на каждом адресе интерфейса
                    for (int i = 0; i < _mainSearch.numThreads; i++)
                    {
                        // The semaphore holds numThreads slots, so this blocks while earlier
                        // slices, from this address or an earlier interface, still hold them. Each
                        // slot taken here is returned either by its CheckOpenPort thread or, when
                        // no thread starts, just below.
                        _mainSearch.semaphore.WaitOne();
                        // The offset is i*addressesPerCheck+1 from the network address. With 10
                        // threads and a network ending in .0, slice 3 starts at .79.
                        IPAddress startAddress = IncrementIpAddress(networkAddress, i * addressesPerCheck + 1);
                        if (startAddress == null)
                        {
                            // The slice would start past the last host address.
                            _mainSearch.semaphore.Release();
                            break;
                        }

                        // LocalAddress lets the thread skip the interface's own address.
                        CheckDevicesParams checkDevicesParams = new CheckDevicesParams(startAddress, addressesPerCheck, port, ipAddress);
                        Log.Debug("Start check open port with ip " + startAddress.ToString() + ", addresses/thread " + addressesPerCheck);
                        // A thread of its own, as for the probes of ScanAddressesAsync: a slice blocks on
                        // each connect, whose completion comes through the thread pool on Linux.
                        new Thread(CheckOpenPort) { IsBackground = true }.Start(checkDevicesParams);
                    }
                }
            }
            // Logged as soon as all slices have been started; found shows only the hits reported
            // by then.
            Log.Debug(string.Format("Stop search in \"{0}\", is found device {1}", networkInterface.Name, _mainSearch.found));
        }


        /// <summary>
        /// Runs the async scan on the thread pool and blocks the caller until it ends. The scan
        /// task closes the wait form itself when it completes.
        /// </summary>
        public static List<IPAddress> ScanAddresses(this Search search, int port, CancellationToken cancellationToken)
        {
            var task = Task.Run(async () =>
            {
                var res = await ScanAddressesAsync(search, port, cancellationToken);
                search.CloseWaitForm();

                return res;
            }, cancellationToken);

            // The wait form is shown only if the scan has not already finished; both form methods
            // are empty in Search.
            if (!task.IsCompleted)
            {
                search.ShowWaitForm();
            }
            // Throws OperationCanceledException if the token is cancelled during the wait. A
            // failure inside the scan comes out wrapped in an AggregateException.
            task.Wait(cancellationToken);

            return task.Result;
        }

        /// <summary>
        /// Interfaces are scanned one after another, each awaited before the next, and their hits
        /// are joined in interface order.
        /// </summary>
        public static async Task<List<IPAddress>> ScanAddressesAsync(this Search search, int port, CancellationToken cancellationToken)
        {
            var availableAddresses = new List<IPAddress>();

            // Get all network interfaces
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in interfaces)
            {
                var result = await search.ScanAddressesAsync(networkInterface, port, cancellationToken);

                availableAddresses.AddRange(result);
            }

            return availableAddresses;
        }

        /// <summary>
        /// A port of 0 pings each host, and any other port makes a TCP connect probe. The result
        /// holds every address that answered.
        /// </summary>
        public static async Task<List<IPAddress>> ScanAddressesAsync(this Search search, NetworkInterface networkInterface, int port, CancellationToken cancellationToken)
        {
            Log.Debug("Start check interface " + networkInterface.Name);
            var availableAddresses = new List<IPAddress>();

            // Only process upped non-loopback interfaces
            if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            {
                Log.Debug("Stop check interface");
                return availableAddresses;
            }

            // Blocks are awaited one at a time, so at most addressesPerBlock probes are in flight;
            // with 10 threads that is 26, rounded up so the blocks reach offset 254.
            int addressesPerBlock = (254 + search.numThreads - 1) / search.numThreads;

            // Get IP addresses and subnet mask of the network interface
            var ipProperties = networkInterface.GetIPProperties();

            // Iterate through the unicast addresses
            foreach (var unicastAddress in ipProperties.UnicastAddresses)
            {
                // Each IPv4 address on the interface gets its own pass. Two addresses on the same
                // subnet are scanned twice and can add the same host twice.
                if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    IPAddress ipAddress = unicastAddress.Address;
                    IPAddress subnetMask = unicastAddress.IPv4Mask;
                    IPAddress networkAddress = CalculateNetworkAddress(ipAddress, subnetMask);

                    // Scan each block of addresses separately
                    for (int block = 0; block < search.numThreads; block++)
                    {
                        // A new list for each block, so the await below waits for this block's
                        // probes only.
                        var tasks = new List<Task>();
                        // Block b starts at offset b*addressesPerBlock+1. With 10 threads, block 9
                        // covers offsets 235 to 260, and the targets from .255 on come back null
                        // and are skipped.
                        int startAddress = block * addressesPerBlock + 1;

                        // Scan each address within the current block
                        for (int i = 0; i < addressesPerBlock; i++)
                        {
                            // This is null when the last octet would come out as 0, 255 or past it.
                            IPAddress targetIpAddress = IncrementIpAddress(networkAddress, startAddress + i);

                            // Skip empty and own addresses, gateway, DNS
                            bool isGateway = ipProperties.GatewayAddresses.Any(gw => gw.Address.Equals(targetIpAddress));
                            // Both checks run even when the target is null. IPAddress.Equals(null)
                            // is false, so a null target drops out only in the test below.
                            bool isDns = ipProperties.DnsAddresses.Any(dns => dns.Equals(targetIpAddress));
                            // The interface's own address, its gateways and its DNS servers are
                            // never probed.
                            if (targetIpAddress != null && !Equals(targetIpAddress, ipAddress) && !isGateway && !isDns)
                            {
                                // Create a task to check if the host on the targetIpAddress is available
                                if (port == 0)
                                {
                                    // Ping probes run on pool threads, and each can take up to 5
                                    // s.
                                    Task task = Task.Run(() =>
                                    {
                                        if (IsHostAvailable(targetIpAddress))
                                        {
                                            // All tasks add to the same list, so each addition is
                                            // locked.
                                            lock (availableAddresses)
                                            {
                                                // Add the target IP address to the list of available addresses
                                                availableAddresses.Add(targetIpAddress);
                                            }
                                        }
                                    });
                                    tasks.Add(task);
                                }
                                else
                                {
                                    // A thread of its own: the probe blocks on its connect, whose completion
                                    // comes through the thread pool on Linux, so blocked pool threads would
                                    // let it miss its 500 ms.
                                    Task task = Task.Factory.StartNew(() =>
                                    {
                                        // A 500 ms connect probe. A miss, or an exception inside
                                        // the probe, adds nothing.
                                        if (CheckOpenPort(targetIpAddress, port))
                                        {
                                            lock (availableAddresses)
                                            {
                                                // Add the target IP address to the list of available addresses
                                                availableAddresses.Add(targetIpAddress);
                                            }
                                        }
                                    }, TaskCreationOptions.LongRunning);
                                    tasks.Add(task);
                                }
                            }
                        }

                        // Wait for all tasks in the current block to complete
                        await Task.WhenAll(tasks);
                    }
                }
            }
            Log.Debug("Stop check interface");
            return availableAddresses;
        }

        /// <summary>
        /// Lists candidate hosts without looking for a device on them. The list holds every address
        /// in each interface's IPv4 subnets, minus its own, gateway and DNS addresses, and by
        /// default minus hosts that look like PCs.
        /// </summary>
        public static async Task<List<IPAddress>> ScanAddressesAsync(this Search search, bool excludePCs = true, int timeout = 180000, CancellationToken cancellationToken = default)
        {
            var availableAddresses = new List<IPAddress>();

            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in interfaces)
            {
                // A cancel ends the current interface with its partial list. Each later interface
                // then returns with no address added, because the token stays cancelled.
                var result = await search.ScanAddressesAsync(networkInterface, excludePCs, timeout, cancellationToken);

                availableAddresses.AddRange(result);
            }

            return availableAddresses;
        }

        public static async Task<List<IPAddress>> ScanAddressesAsync(this Search search, NetworkInterface networkInterface, bool excludePCs = true, int timeout = 180000, CancellationToken cancellationToken = default)
        {
            var result = new List<IPAddress>();

            // Only process interfaces that are operational and not loopback
            if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            {
                return result;
            }

            var ipProperties = networkInterface.GetIPProperties();

            // localIPs and subnetMasks use the same filter over the same sequence, so index k of
            // one belongs to index k of the other.
            var localIPs = ipProperties
                .UnicastAddresses
                .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(x => x.Address)
                .ToList();

            var subnetMasks = ipProperties
                .UnicastAddresses
                .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(x => x.IPv4Mask)
                .ToList();

            // Gateways are not filtered by address family, unlike the DNS list.
            var gateways = ipProperties
                .GatewayAddresses
                .Select(x => x.Address)
                .ToList();

            var dnsServers = ipProperties
                .DnsAddresses
                .Where(x => x.AddressFamily == AddressFamily.InterNetwork)
                .ToList();

            foreach (var localIP in localIPs)
            {
                // IndexOf returns the first equal address, which is this address's own index
                // unless the interface lists the same address twice.
                var subnetMask = subnetMasks[localIPs.IndexOf(localIP)];

                var networkAddress = CalculateNetworkAddress(localIP, subnetMask);
                // A /24 gives 254 addresses and a /16 gives 65 534, each of which may get up to
                // five port probes when excludePCs is set.
                var allAddresses = GetAllAddressesInSubnet(networkAddress, subnetMask);

                foreach (var addr in allAddresses)
                {
                    // Checked before each address, so a cancel takes effect after at most one
                    // address's PC probe and returns what has been collected.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return result;
                    }

                    if (localIPs.Contains(addr) ||
                        gateways.Contains(addr) ||
                        dnsServers.Contains(addr))
                    {
                        continue;
                    }

                    // When no PC port answers, an address costs five sequential 200 ms attempts,
                    // about 1 s.
                    if (excludePCs && await IsPCAsync(addr))
                    {
                        continue;
                    }

                    result.Add(addr);
                }
            }

            return result;
        }


        /// <summary>
        /// A host counts as a PC if any of these TCP ports accepts within 200 ms. The ports are
        /// tried in order, and the first open one ends the check.
        /// </summary>
        public static async Task<bool> IsPCAsync(IPAddress ip)
        {
            int[] pcPorts = { 135, 139, 445, 3389, 22 }; // RPC (TCP 135), NetBIOS (TCP 139), SMB (TCP 445), RDP (TCP 3389), SSH (TCP 22)

            foreach (int port in pcPorts)
            {
                bool isOpen = await IsPortOpenAsync(ip, port, 200);
                if (isOpen)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Races the connect against a timer. The catch covers exceptions thrown synchronously by
        /// the client or by ConnectAsync.
        /// </summary>
        public static async Task<bool> IsPortOpenAsync(IPAddress ip, int port, int timeout)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    var connectTask = client.ConnectAsync(ip, port);
                    await Task.WhenAny(connectTask, Task.Delay(timeout));

                    // IsCompleted is also true for a faulted connect, so client.Connected decides.
                    // On timeout the connect is still pending when the client is disposed.
                    return connectTask.IsCompleted && client.Connected;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Thread body started by Start that scans one slice. It gives back the semaphore slot
        /// taken by Start once: on a hit before returning, otherwise after the loop.
        /// </summary>
        private static void CheckOpenPort(object state)
        {
            CheckDevicesParams checkDevicesParams = (CheckDevicesParams)state;

            // Сканирование адресов устройств с текущим адресом сети
            for (int i = 0; i < checkDevicesParams.AddressesPerCheck; i++)
            {
                // Offsets start at 0 because StartAddress is already the slice's first host.
                // Offsets whose last octet reaches 255 give null and are skipped.
                IPAddress targetIpAddress = IncrementIpAddress(checkDevicesParams.StartAddress, i);

                // Пропуск широковещательных адресов (null) и адресов локальной сети
                if (targetIpAddress == null || Equals(targetIpAddress, checkDevicesParams.LocalAddress))
                {
                    continue;
                }

                try
                {
                    // A new socket for each address, disposed after its probe.
                    using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp))
                    {
                        // ReceiveTimeout does not limit the connect; the 500 ms WaitOne below
                        // does.
                        socket.ReceiveTimeout = 500;

                        // WaitOne returns false when the connect has not completed within 500 ms.
                        // A refused connect completes, so WaitOne returns true, but Connected
                        // stays false.
                        var result = socket.BeginConnect(targetIpAddress, checkDevicesParams.Port, null,null).AsyncWaitHandle.WaitOne(500, true);
                        if (result && socket.Connected)
                        {
                            socket.Close();

                            // Writes the hit into the shared Search; a later hit from another
                            // slice overwrites connectProperties.
                            _mainSearch.found = true;
                            // Host and Port come from the probe; MerchantId is a fixed value.
                            _mainSearch.connectProperties = new TCPConnectPropertiesPOS
                            {
                                Host = targetIpAddress.ToString(),
                                Port = (uint)checkDevicesParams.Port,
                                MerchantId = "1"
                            };

                            // The slot is released before returning, so this slice's remaining
                            // addresses are not probed.
                            _mainSearch.semaphore.Release();
                            Log.Debug(string.Format("Check open port with ip {0}:{1} - Found device", targetIpAddress.ToString(), checkDevicesParams.Port));
                            return;
                        }
                        else
                        {
                            Log.Debug(string.Format("Check open port with ip {0}:{1} - Not found device", targetIpAddress.ToString(), checkDevicesParams.Port));
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }

            Log.Debug("End check open port with ip " + checkDevicesParams.StartAddress.ToString() + ", addresses/thread " + checkDevicesParams.AddressesPerCheck);
            // Reached when the slice ends without a hit. Probe exceptions are swallowed inside the
            // loop, so one failed probe does not skip this release.
            _mainSearch.semaphore.Release();
        }

        /// <summary>
        /// Probes one address for ScanAddressesAsync with the same 500 ms connect. It returns true
        /// on a connect and false on timeout, refusal or exception.
        /// </summary>
        private static bool CheckOpenPort(IPAddress ipAddress, int port)
        {
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp))
                {
                    socket.ReceiveTimeout = 500;

                    var result = socket.BeginConnect(ipAddress, port, null, null).AsyncWaitHandle.WaitOne(500, true);
                    if (result && socket.Connected)
                    {
                        socket.Close();
                        Log.Debug(string.Format("Check open port with ip {0}:{1} - Found device", ipAddress.ToString(), port));
                        return true;
                    }
                }
            }
            catch (Exception)
            {

            }

            Log.Debug(string.Format("Check open port with ip {0}:{1} - Not found device", ipAddress.ToString(), port));
            return false;
        }


        /// <summary>
        /// Setting found makes Start(search, port) stop after the interface it is on; the state
        /// argument is not read.
        /// </summary>
        private static void CancelRemainingThreads(object state)
        {
            _mainSearch.found = true;
        }

        private static List<IPAddress> GetAllAddressesInSubnet(IPAddress network, IPAddress mask)
        {
            var addresses = new List<IPAddress>();

            var networkBytes = network.GetAddressBytes();
            var maskBytes = mask.GetAddressBytes();


            // The bytes are reversed so that, with a little-endian BitConverter, the uint holds
            // the address's numeric value and i++ steps the last octet first.
            var networkAddress = BitConverter.ToUInt32(Enumerable.Reverse(networkBytes).ToArray(), 0);
            var subnetMask = BitConverter.ToUInt32(Enumerable.Reverse(maskBytes).ToArray(), 0);

            var broadcastAddress = networkAddress | ~subnetMask;

            // A /31 or /32 mask yields no addresses, because the broadcast address is then at most
            // network+1.
            for (uint i = networkAddress + 1; i < broadcastAddress; i++)
            {
                var addr = Enumerable.Reverse(BitConverter.GetBytes(i)).ToArray();
                addresses.Add(new IPAddress(addr));
            }

            return addresses;
        }

        private static IPAddress CalculateNetworkAddress(IPAddress ipAddress, IPAddress subnetMask)
        {
            var ipBytes = ipAddress.GetAddressBytes();
            var subnetBytes = subnetMask.GetAddressBytes();

            byte[] networkBytes = new byte[ipBytes.Length];
            for (int i = 0; i < ipBytes.Length; i++)
            {
                networkBytes[i] = (byte)(ipBytes[i] & subnetBytes[i]);
            }

            return new IPAddress(networkBytes);
        }

        private static IPAddress IncrementIpAddress(IPAddress ipAddress, int value)
        {
            var ipBytes = ipAddress.GetAddressBytes();

            int last = ipBytes[ipBytes.Length - 1] + value;

            if (last <= 0 || last >= 255)
            {
                return null; // Skip network (0) and broadcast (255) addresses, and any past them
            }

            ipBytes[ipBytes.Length - 1] = (byte)last;

            return new IPAddress(ipBytes);
        }

        /// <summary>
        /// Pings with a 5 s timeout, and any exception counts as unreachable.
        /// </summary>
        private static bool IsHostAvailable(IPAddress ipAddress)
        {
            bool isAvailable = false;

            try
            {
                using (Ping ping = new Ping())
                {
                    var pingReply = ping.Send(ipAddress, 5000);
                    isAvailable = pingReply.Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                // Ping failed or timed out, host is not reachable
            }

            return isAvailable;
        }

        /// <summary>
        /// Accepts a host name or an address string. It returns true only if the connect finishes
        /// within 5 s and the client then reports Connected.
        /// </summary>
        private static bool isPortOpen(this Search search, string ipAddress, int port)
        {
            bool isOpen = false;

            try
            {
                using (var client = new TcpClient())
                {
                    IAsyncResult result = client.BeginConnect(ipAddress, port, null, null);
                    isOpen = result.AsyncWaitHandle.WaitOne(5000) && client.Connected;
                }
            }
            catch (Exception)
            {
                // Connection failed or timed out, port is not open
            }

            return isOpen;
        }
    }
    /// <summary>
    /// Work item for one CheckOpenPort thread: where the slice begins, how many offsets to try, the
    /// port, and the interface's own address to skip.
    /// </summary>
    class CheckDevicesParams
    {
        /// <summary>
        /// Адрес с которого будет проходить scan
        /// </summary>
        public IPAddress StartAddress { get; set; }
        /// <summary>
        /// Кол-во адресов устройств для проверки
        /// </summary>
        public int AddressesPerCheck { get; set; }
        public int Port { get; set; }
        public IPAddress LocalAddress { get; set; }

        public CheckDevicesParams(IPAddress startAddress, int addressesPerCheck, int port, IPAddress localAddress)
        {
            StartAddress = startAddress;
            AddressesPerCheck = addressesPerCheck;
            Port = port;
            LocalAddress = localAddress;
        }
    }

    /// <summary>
    /// State for one search, shared between Network and its caller: the thread count, the semaphore
    /// that caps running slice threads, and the found flag and connectProperties written by a slice
    /// that hits.
    /// </summary>
    public class Search
    {
        private int _numThreads = 10;
        private Semaphore _semaphore;
        /// <summary>
        /// Set by the slice threads and by CancelRemainingThreads; Search itself never clears it.
        /// </summary>
        public bool found;
        /// <summary>
        /// Null until a slice connects, and a TCPConnectPropertiesPOS after that.
        /// </summary>
        public ConnectPropertiesBase connectProperties;
        public Search()
        {
            createSemaphore();
        }
        public Search(int numThreads)
        {
            // 0 becomes 1 so that the slice sizes in Network never divide by zero. A negative
            // value makes the Semaphore constructor throw.
            _numThreads = numThreads == 0 ? 1 : numThreads;

            createSemaphore();
        }


        public int numThreads
        {
            get
            {
                return _numThreads;
            }
        }
        public Semaphore semaphore
        {
            get
            {
                return _semaphore;
            }
        }

        private void createSemaphore()
        {
            // Starts with every slot free; Start takes one slot per slice, and the slice's thread
            // gives it back.
            _semaphore = new Semaphore(_numThreads, _numThreads);
        }

        /// <summary>
        /// Both are empty; ScanAddresses calls them around the scan.
        /// </summary>
        public void ShowWaitForm() { }
        public void CloseWaitForm() { }
    }
}
