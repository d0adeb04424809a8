using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonClasses.Devices;
using CommonClasses.Devices.Transport;
using CommonClasses.Devices.Transport.ConnectProperties.ConnectPropertiesList;
using CommonClasses.ScalesServer.Devices.ConnectProperties;
using Xunit;

namespace CommonClasses.Tests;

/// <summary>
/// DeviceManager over TCP (a listener on loopback) and over a serial port (a socat pty pair whose
/// end A is linked as COM&lt;n&gt; in the current folder; the test drives end B).
/// </summary>
public class TransportTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static TcpListener Listen()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return listener;
    }

    private static DeviceManager Tcp(TcpListener listener) =>
        new DeviceManager(new TCPConnectProperties { host = "127.0.0.1", port = (uint)((IPEndPoint)listener.LocalEndpoint).Port }, null);

    private static byte[] ReadExactly(Stream stream, int count)
    {
        var buffer = new byte[count];
        Assert.True(Task.Run(() => stream.ReadExactly(buffer)).Wait(Wait));
        return buffer;
    }

    private sealed class SerialPair : IDisposable
    {
        public uint Port { get; } = (uint)Random.Shared.Next(10000, 60000);
        public FileStream B { get; }
        private readonly string _dir = Directory.CreateTempSubdirectory("pty").FullName;
        private readonly string _link;
        private readonly Process _socat;

        public SerialPair()
        {
            _link = Path.Combine(Directory.GetCurrentDirectory(), "COM" + Port);
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={_dir}/A pty,raw,echo=0,link={_dir}/B");
            Assert.True(SpinWait.SpinUntil(() => File.Exists(_dir + "/A") && File.Exists(_dir + "/B"), Wait));
            File.CreateSymbolicLink(_link, _dir + "/A");
            B = new FileStream(_dir + "/B", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        }

        public void Dispose()
        {
            B.Dispose();
            File.Delete(_link);
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }
    }

    [Fact]
    public void TcpRoundTripThroughDeviceManager()
    {
        var listener = Listen();
        var manager = Tcp(listener);
        try
        {
            Assert.True(manager.Open());
            using var peer = listener.AcceptTcpClient();
            Assert.Equal("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, manager.GetConnectionPath());

            manager.WriteData(Encoding.ASCII.GetBytes("ping"));
            Assert.Equal("ping", Encoding.ASCII.GetString(ReadExactly(peer.GetStream(), 4)));

            peer.GetStream().Write(Encoding.ASCII.GetBytes("pong"));
            var buffer = new byte[4];
            Assert.Equal(4, manager.ReadAsync(buffer, 0, 4, new CancellationTokenSource(Wait).Token).Result);
            Assert.Equal("pong", Encoding.ASCII.GetString(buffer));

            Assert.True(manager.Close());
            Assert.False(manager.IsConnected);
        }
        finally
        {
            manager.Dispose();
            listener.Stop();
        }
    }

    [Fact]
    public void SerialRoundTripThroughDeviceManager()
    {
        using var pair = new SerialPair();
        var properties = new ScaleRS232 { port = pair.Port, baudrate = 9600 };
        var manager = new DeviceManager(properties, null);
        try
        {
            Assert.True(manager.Open(), manager.Exception?.Message);
            Assert.Equal("COM" + pair.Port, manager.GetConnectionPath());
            Assert.Equal(properties.GetConnectionPath(), manager.GetConnectionPath());

            Assert.Equal(4, manager.WriteAsync(Encoding.ASCII.GetBytes("ping"), 0, 4, CancellationToken.None).Result);
            Assert.Equal("ping", Encoding.ASCII.GetString(ReadExactly(pair.B, 4)));

            pair.B.Write(Encoding.ASCII.GetBytes("pong"));
            Assert.True(SpinWait.SpinUntil(() => manager.InBufferBytesCount == 4, Wait));
            Assert.Equal("pong", Encoding.ASCII.GetString(manager.ReadData(16)));

            Assert.True(manager.SetParameter("BaudRate", 19200), manager.Exception?.Message);
            Assert.True(manager.GetParameter("BaudRate", out var baudRate));
            Assert.Equal(19200, baudRate);
            Assert.True(manager.Close());

            // A slice of a larger buffer goes out alone.
            using var transport = new RS232Transport("COM" + pair.Port, 9600, 1000, null);
            Assert.True(transport.Open());
            transport.Write(Encoding.ASCII.GetBytes("--abc--"), 2, 3);
            Assert.Equal("abc", Encoding.ASCII.GetString(ReadExactly(pair.B, 3)));
        }
        finally
        {
            manager.Dispose();
        }
    }

    [Fact]
    public void OpenFailureIsReportedThroughException()
    {
        var listener = Listen();
        listener.Stop();
        var tcp = Tcp(listener);
        Assert.False(tcp.Open());
        Assert.IsType<SocketException>(tcp.Exception);
        Assert.False(tcp.IsConnected);

        var serial = new DeviceManager(new RS232ConnectProperties { port = (uint)Random.Shared.Next(60000, 70000) }, null);
        Assert.False(serial.Open());
        Assert.NotNull(serial.Exception);
        Assert.False(serial.IsConnected);
    }

    [Fact]
    public void TcpOpensAgainAfterTheConnectionDrops()
    {
        var listener = Listen();
        var manager = Tcp(listener);
        try
        {
            Assert.True(manager.Open());
            var peer = listener.AcceptTcpClient();
            peer.Client.LingerState = new LingerOption(true, 0);
            peer.Close();
            Assert.True(SpinWait.SpinUntil(() =>
            {
                try { manager.WriteData(new byte[] { 1 }); } catch (IOException) { }
                return !manager.IsConnected;
            }, Wait));

            Assert.True(manager.Open(), manager.Exception?.Message);
            listener.AcceptTcpClient().Dispose();
        }
        finally
        {
            manager.Dispose();
            listener.Stop();
        }
    }

    [Fact]
    public void SetParameterRejectsUnknownAndReadOnlyNames()
    {
        var listener = Listen();
        listener.Stop();
        var manager = Tcp(listener);

        Assert.False(manager.SetParameter("NoSuchParameter", 1));
        Assert.Contains("not found", Assert.IsType<ArgumentException>(manager.Exception).Message);

        Assert.False(manager.SetParameter("Connected", true));
        Assert.Contains("read-only", Assert.IsType<ArgumentException>(manager.Exception).Message);

        Assert.True(manager.SetParameter("ReceiveTimeout", 500));
        Assert.Null(manager.Exception);
    }

    [Fact]
    public void ReadAsyncReturnsNullOnCancellation()
    {
        var listener = Listen();
        var tcp = Tcp(listener);
        using var pair = new SerialPair();
        var serial = new DeviceManager(new RS232ConnectProperties { port = pair.Port }, null);
        try
        {
            Assert.True(tcp.Open());
            using var peer = listener.AcceptTcpClient();
            Assert.Null(tcp.ReadAsync(new byte[4], 0, 4, new CancellationTokenSource(100).Token).Result);

            Assert.True(serial.Open(), serial.Exception?.Message);
            Assert.Null(serial.ReadAsync(new byte[4], 0, 4, new CancellationToken(true)).Result);
            Assert.Null(serial.ReadAsync(new byte[4], 0, 4, new CancellationTokenSource(100).Token).Result);
        }
        finally
        {
            tcp.Dispose();
            serial.Dispose();
            listener.Stop();
        }
    }
}
