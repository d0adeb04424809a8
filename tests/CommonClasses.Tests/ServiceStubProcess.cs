using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace CommonClasses.Tests;

/// <summary>
/// Starts stubs/ServiceStub on a free loopback port over a folder the test lays out, and stops it.
/// </summary>
public sealed class ServiceStubProcess : IDisposable
{
    public string Root { get; }
    public string Logs => Path.Combine(Root, "logs");
    public int Port { get; private set; }
    public string Url => $"http://127.0.0.1:{Port}";
    private Process _process;

    public ServiceStubProcess(string root = null, int port = 0)
    {
        Root = root ?? Directory.CreateTempSubdirectory("stub").FullName;
        Start(port);
    }

    public void Start(int port = 0)
    {
        var dll = Path.Combine(AppContext.BaseDirectory, "ServiceStub.dll");
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var a in new[] { dll, port.ToString(), Root, Logs })
            info.ArgumentList.Add(a);
        _process = Process.Start(info);
        // The stub's first line names the port it listens on.
        Port = int.Parse(Regex.Match(_process.StandardOutput.ReadLine() ?? "", @"127\.0\.0\.1:(\d+)").Groups[1].Value);
        _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
    }

    public void Stop()
    {
        if (_process is { HasExited: false })
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    public void Dispose() => Stop();
}
