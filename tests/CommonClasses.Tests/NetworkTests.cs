using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonClasses.Devices.Helpers;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using CommonClasses.Devices.Search.POS;
using CommonClasses.SearchingTerminals;
using Xunit;

namespace CommonClasses.Tests;

/// <summary>
/// Network terminal search, the configured-terminal list and MAC checks against the hosts that
/// tests/run.sh makes (ccscan 10.231.0.1/28; cct1 .2 and cct2 .3 echo on port 2000; cct3 .4 silent;
/// cct4 .252, at host offset 252 through a host route, echoes on port 2001).
/// Scans and pings walk every up interface, so they run only inside ccscan (CC_TEST_NETNS=1).
/// </summary>
[Collection("ServerContext")]
public sealed class NetworkTests : IDisposable
{
    static bool NetNs => Environment.GetEnvironmentVariable("CC_TEST_NETNS") == "1";
    const string Mac2 = "02:00:00:00:00:02", Mac4 = "02:00:00:00:00:04", MacAbsent = "02:00:00:00:00:09";
    const string Rs232 = """{"id":"r1","name":"r1","type":"privatbank","model":"none","protocol":"none","properties":{"mode":"rs232","port":7,"baudrate":115200}}""";
    static string Tcp(string id, string host, string mac) =>
        $$$"""{"id":"{{{id}}}","name":"{{{id}}}","type":"privatbank","model":"none","protocol":"none","properties":{"mode":"tcp","host":"{{{host}}}","port":2000,"mac":"{{{mac}}}"}}""";

    readonly string _ip = ServerContext.Server_IP;
    readonly uint _port = ServerContext.Server_Port;
    ServiceStubProcess _stub;

    /// <summary>Starts the local server's stand-in holding these devices and points ServerContext at it.</summary>
    void ServeDevices(params string[] devices)
    {
        _stub = new ServiceStubProcess();
        File.WriteAllText(Path.Combine(_stub.Root, "devices.json"), "[" + string.Join(",", devices) + "]");
        (ServerContext.Server_IP, ServerContext.Server_Port) = ("127.0.0.1", (uint)_stub.Port);
    }

    public void Dispose()
    {
        _stub?.Dispose();
        (ServerContext.Server_IP, ServerContext.Server_Port) = (_ip, _port);
    }

    // Moving back also forgets the scanner's neighbours, so no stale entry outlives the test.
    static void MoveCct3(string from, string to, bool back = false)
    {
        var commands = new System.Collections.Generic.List<string> { $"-n cct3 addr del {from}/28 dev eth0", $"-n cct3 addr add {to}/28 dev eth0" };
        if (back)
            commands.Add("-n ccscan neigh flush all");
        foreach (var args in commands)
        {
            using var ip = Process.Start("ip", args);
            Assert.True(ip.WaitForExit(10000) && ip.ExitCode == 0, "ip " + args);
        }
    }

    [Fact]
    public void GetTerminalsTypeConnect_ListsConfiguredAddressesOfThatType()
    {
        ServeDevices(Tcp("t2", "10.231.0.3", "02:00:00:00:00:03"), Rs232);
        Assert.Equal(new[] { "10.231.0.3:2000" }, ServerContext.GetTerminalsTypeConnect(ConnectType.tcp));
        Assert.Equal(new[] { "COM7" }, ServerContext.GetTerminalsTypeConnect(ConnectType.rs232));

        _stub.Stop();
        Assert.Empty(ServerContext.GetTerminalsTypeConnect(ConnectType.tcp));
    }

    [Fact]
    public void SearchNetworkTerminals_FindsListeningHostsButNotConfiguredOnes()
    {
        if (!NetNs) return;
        ServeDevices(Tcp("t2", "10.231.0.3", "02:00:00:00:00:03"));

        var listening = new Search().ScanAddresses(2000, CancellationToken.None).Select(a => a.ToString()).OrderBy(a => a);
        Assert.Equal(new[] { "10.231.0.2", "10.231.0.3" }, listening);
        Assert.Equal(new[] { IPAddress.Parse("10.231.0.2") }, SearchTCP.SearchNetworkTerminals(2000, CancellationToken.None));
    }

    [Fact]
    public async Task PingScan_FindsLiveHosts()
    {
        if (!NetNs) return;
        var live = await new Search().ScanAddressesAsync(0, CancellationToken.None);
        Assert.Equal(new[] { "10.231.0.2", "10.231.0.252", "10.231.0.3", "10.231.0.4" }, live.Select(a => a.ToString()).OrderBy(a => a));
    }

    [Fact]
    public void Start_FindsATerminalOnAnyHostOffset()
    {
        if (!NetNs) return;
        // Ten slices must reach offset 254; three reach 255, which is no host.
        foreach (var (threads, port, host) in new[] { (10, 2001, @"^10\.231\.0\.252$"), (3, 2000, @"^10\.231\.0\.[23]$") })
        {
            var search = new Search(threads);
            search.Start(port);
            // Every slice gives its slot back when it ends.
            for (int i = 0; i < threads; i++)
                Assert.True(search.semaphore.WaitOne(TimeSpan.FromSeconds(60)));
            Assert.Matches(host, (search.connectProperties as TCPConnectPropertiesPOS)?.Host ?? "");
        }
    }

    [Fact]
    public async Task SubnetListing_LeavesOutOwnAddressAndPCs()
    {
        if (!NetNs) return;
        // cct2 looks like a PC while it listens on SSH's port; socat -d -d says when it listens.
        var info = new ProcessStartInfo("ip", "netns exec cct2 socat -d -d TCP-LISTEN:22,fork,reuseaddr EXEC:cat") { RedirectStandardError = true };
        using var pc = Process.Start(info);
        try
        {
            for (string line; (line = pc.StandardError.ReadLine()) != null && !line.Contains("listening");) { }
            var listed = await new Search().ScanAddressesAsync(excludePCs: true);
            Assert.Equal(Enumerable.Range(2, 13).Where(i => i != 3).Select(i => $"10.231.0.{i}"), listed.Select(a => a.ToString()));
        }
        finally
        {
            pc.Kill();
            pc.WaitForExit();
        }
    }

    [Fact]
    public void MACHelper_TellsKeptMovedAndMissingMacs()
    {
        if (!NetNs) return;
        var before = new MACHelper();
        before.RefreshArpForDevices(new[] { ("10.231.0.4", Mac4) });
        Assert.Equal("10.231.0.4", before.VerifyOrFindNewIp("10.231.0.4", "02-00-00-00-00-04"));

        // The ARP table still holds .4 for cct3 after it moved to .5.
        MoveCct3("10.231.0.4", "10.231.0.5");
        try
        {
            var after = new MACHelper();
            after.RefreshArpForDevices(new[] { ("10.231.0.4", Mac4), ("10.231.0.6", MacAbsent) });
            Assert.Equal("10.231.0.5", after.VerifyOrFindNewIp("10.231.0.4", Mac4));
            Assert.Null(after.VerifyOrFindNewIp("10.231.0.6", MacAbsent));
        }
        finally
        {
            MoveCct3("10.231.0.5", "10.231.0.4", back: true);
        }
    }

    [Fact]
    public void MacIpResolver_PrintsKeptMovedAndMissingTcpTerminals()
    {
        if (!NetNs) return;
        var dir = Directory.CreateTempSubdirectory("macip").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "config"));
        File.WriteAllText(Path.Combine(dir, "config", "config.json"),
            $"[{Tcp("t1", "10.231.0.2", Mac2)},{Tcp("t3", "10.231.0.4", Mac4)},{Tcp("t9", "10.231.0.6", MacAbsent)},{Rs232}]");

        MoveCct3("10.231.0.4", "10.231.0.5");
        try
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "MacIpResolver.dll"))
            {
                WorkingDirectory = dir, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8
            };
            using var resolver = Process.Start(info);
            var output = resolver.StandardOutput.ReadToEndAsync();
            Assert.True(output.Wait(60000) && resolver.WaitForExit(10000));

            Assert.Contains($"[t1] MAC {Mac2} відповідає IP 10.231.0.2", output.Result);
            Assert.Contains($"[t3] MAC {Mac4} змінив IP: 10.231.0.4 → 10.231.0.5", output.Result);
            Assert.Contains($"[t9] MAC {MacAbsent} не знайдено у мережі", output.Result);
            Assert.DoesNotContain("[r1]", output.Result);
        }
        finally
        {
            MoveCct3("10.231.0.5", "10.231.0.4", back: true);
        }
    }
}
