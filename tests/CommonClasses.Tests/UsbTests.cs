using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonClasses.Devices.Search;
using CommonClasses.Devices.Search.POS;
using CommonClasses.Devices.Search.USB;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using CommonClasses.Drivers;
using CommonClasses.Drivers.POSDevice;
using CommonClasses.TerminalsData;
using Newtonsoft.Json;
using Xunit;

namespace CommonClasses.Tests;

/// <summary>
/// USB/COM terminal search over the WMI stand-in: the device list is a file named by WMI_STUB_DEVICES.
/// </summary>
[Collection("Wmi")]
public class UsbTests : IDisposable
{
    private const string Hw = "USB\\VID_1234&PID_5678&REV_0100";
    private readonly string _dir = Directory.CreateTempSubdirectory("usb").FullName;
    private readonly Terminals _terminals;

    public UsbTests()
    {
        var catalog = Path.Combine(_dir, "terminals.json");
        File.WriteAllText(catalog, "[{\"vid\":\"VID_1234\",\"description\":\"Test vendor\",\"products\":" +
            "[{\"pid\":\"PID_5678\",\"description\":\"Test pad\",\"title\":\"Test Terminal\"}]}]");
        _terminals = new Terminals(catalog);
        Environment.SetEnvironmentVariable("WMI_STUB_DEVICES", Path.Combine(_dir, "devices.json"));
    }

    public void Dispose() => Environment.SetEnvironmentVariable("WMI_STUB_DEVICES", null);

    private static object Device(string name, string id, object hardwareId, int? code = 0) =>
        new { Name = name, Description = name, PNPDeviceID = id, DeviceID = id, HardwareID = hardwareId, ConfigManagerErrorCode = code };

    /// <summary>
    /// Replaces the device list in one rename, so WMI readers never see it half-written.
    /// </summary>
    private void Write(params object[] devices)
    {
        var path = Environment.GetEnvironmentVariable("WMI_STUB_DEVICES");
        File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(devices));
        File.Move(path + ".tmp", path, true);
    }

    /// <summary>
    /// One device per driver status, after a COM port without hardware ID and an unknown device
    /// without COM port, which are not reported.
    /// </summary>
    private void WriteStatusDevices() => Write(
        Device("Communications Port (COM1)", "ACPI\\1", null),
        Device("HID Keyboard", "HID\\1", "HID\\VID_AAAA&PID_0002"),
        Device("USB-to-Serial Comm Port (COM9)", "USB\\U1", "USB\\VID_AAAA&PID_0001"),
        Device("Test Terminal (COM3)", "USB\\T1", new[] { Hw, "USB\\VID_1234&PID_5678" }),
        Device("Test Terminal", "USB\\T2", new[] { Hw }, 28),
        Device("USB Serial Device (COM4)", "USB\\T3", new[] { Hw }),
        Device("Test Terminal", "USB\\T4", new[] { Hw }),
        Device("Test Terminal (COM5)", "USB\\T5", new[] { Hw }, 22),
        Device("Test Terminal (COM6)", "USB\\T6", new[] { Hw }, null));

    [Fact]
    public void USBDevicesCheck_GivesEachDriverStatus()
    {
        WriteStatusDevices();

        var results = VerifyDriverWindows.USBDevicesCheck(_terminals);

        Assert.Equal(new Dictionary<string, Statuses>
        {
            ["USB\\U1"] = Statuses.WrongDriver,   // unknown device on a COM port
            ["USB\\T1"] = Statuses.Installed,
            ["USB\\T2"] = Statuses.NotInstalled,
            ["USB\\T3"] = Statuses.WrongDriver,   // COM port named by another driver
            ["USB\\T4"] = Statuses.InstallFailed, // enabled but no COM port
            ["USB\\T5"] = Statuses.Disabled,
            ["USB\\T6"] = Statuses.Unknown,       // no error code
        }, results.ToDictionary(r => r.Device.PnpDeviceId, r => r.DriverStatus));
        var installed = results.Single(r => r.Device.PnpDeviceId == "USB\\T1").Device;
        Assert.Equal(("COM3", 3u, "Test vendor", "Test pad", "Test Terminal"),
            (installed.Port, installed.PortNumber.Value, installed.VendorDescription, installed.DeviceDescription, installed.DeviceName));
        var unknown = results.Single(r => r.Device.PnpDeviceId == "USB\\U1").Device;
        Assert.Equal(("VID_AAAA", "PID_0001", "COM9", null), (unknown.VendorId, unknown.DeviceId, unknown.Port, unknown.DeviceName));
    }

    [Fact]
    public void GetCOMUSBDevices_SplitsEveryCOMDeviceWithHardwareId()
    {
        WriteStatusDevices();

        var devices = USBDevices.GetCOMUSBDevices();

        Assert.Equal(new[] { ("VID_AAAA", "PID_0001", "COM9"), ("VID_1234", "PID_5678", "COM3"), ("VID_1234", "PID_5678", "COM4"),
            ("VID_1234", "PID_5678", "COM5"), ("VID_1234", "PID_5678", "COM6") }, devices.Select(d => (d.VendorId, d.DeviceId, d.Port)));
    }

    private sealed class Reports(Action<int> onReport = null) : List<int>, IProgress<int>
    {
        public void Report(int value)
        {
            Add(value);
            onReport?.Invoke(value);
        }
    }

    [Fact]
    public async Task UsbSearch_ReportsProgressAndStopsOnCancel()
    {
        WriteStatusDevices();
        var search = new UsbSearch(_terminals);

        var progress = new Reports();
        var found = await search.StartAsync(CancellationToken.None, progress);

        Assert.Null(found.Error);
        Assert.Equal(new[] { 14, 28, 42, 57, 71, 85, 100 }, progress);
        Assert.Equal(Statuses.Installed, found.Devices.Single(d => d.Port == "COM3").DriverStatus);

        using var cts = new CancellationTokenSource();
        var stopped = await search.StartAsync(cts.Token, new Reports(_ => cts.Cancel()));
        Assert.Single(stopped.Devices);
        Assert.Null(await search.StartAsync(cts.Token));
    }

    [Fact]
    public async Task ShippedCatalogTellsTheVendorDriverFromTheGenericOne()
    {
        var catalog = new Terminals(Path.Combine(AppContext.BaseDirectory, "config", "terminals.json"));
        Assert.True(catalog.isFoundTerminals("VID_11CA", "PID_0220", out var title));
        var hw = new[] { "USB\\VID_11CA&PID_0220&REV_0100" };
        Write(Device($"{title} (COM7)", "USB\\V1", hw), Device("USB Serial Device (COM8)", "USB\\V2", hw));

        var found = await new UsbSearch(catalog).StartAsync(CancellationToken.None);

        Assert.Equal(Statuses.Installed, found.Devices.Single(d => d.Port == "COM7").DriverStatus);
        Assert.Equal(Statuses.WrongDriver, found.Devices.Single(d => d.Port == "COM8").DriverStatus);
    }

    [Fact]
    public void SearchOnRS232_WritesThePortOfTheFirstKnownTerminal()
    {
        WriteStatusDevices();
        var properties = new RS232ConnectPropertiesPOS();

        var device = Assert.Single(SearchUSB.SearchOnRS232(properties, _terminals, new CancellationTokenSource()));

        Assert.Equal(("COM3", true, 3u), (device.Port, device.DriverInstalled, properties.Port));

        // A known terminal whose COM port another driver named is returned, its port not written.
        Write(Device("USB Serial Device (COM4)", "USB\\T3", Hw));
        properties.Port = 1;
        device = Assert.Single(SearchUSB.SearchOnRS232(properties, _terminals, new CancellationTokenSource()));
        Assert.Equal(("COM4", false, 1u), (device.Port, device.DriverInstalled, properties.Port));
    }

    [Fact]
    public void USBDeviceTracker_ReturnsADeviceAddedWhileWaiting()
    {
        var present = Device("Test Terminal (COM3)", "USB\\T1", Hw);
        Write(present);
        var tracking = Task.Run(() => new USBDeviceTracker().StartTracking(20));

        // The tracker takes its first snapshot at some point after the start: each round plugs in
        // another device, so one of them is plugged after it.
        for (int i = 1; i <= 5 && !tracking.IsCompleted; i++)
        {
            Write(present, Device($"USB Serial Device (COM1{i})", $"USB\\N{i}", "USB\\VID_AAAA&PID_0001"));
            tracking.Wait(TimeSpan.FromSeconds(2));
        }

        Assert.True(tracking.Wait(TimeSpan.FromSeconds(20)));
        Assert.NotEmpty(tracking.Result);
        Assert.All(tracking.Result, d => Assert.Matches(@"^USB\\N\d$", d.DeviceId));
        Assert.All(tracking.Result, d => Assert.StartsWith("COM1", d.Port));
    }
}
