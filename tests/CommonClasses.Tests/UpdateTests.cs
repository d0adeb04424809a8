using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CommonClasses.Consts;
using CommonClasses.Drivers;
using CommonClasses.Routes;
using Xunit;

namespace CommonClasses.Tests;

/// <summary>
/// Update check and download, and driver packages, against stubs/ServiceStub over a laid-out folder.
/// </summary>
[Collection("DefaultProxy")]
public class UpdateTests
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    static void Put(string root, string file, string text)
    {
        var path = Path.Combine(root, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    // Versions 1.0.0 and 1.1.0 of channel "stable" on the stand-in; the installed 1.0.0 differs from 1.1.0 in app.dll only.
    static Update Lay(ServiceStubProcess stub)
    {
        var files = "components/paylink/stable/{0}/linux-x86_64/files/";
        var app = Path.Combine(stub.Root, "app");
        Put(stub.Root, string.Format(files, "1.0.0") + "app.dll", "v1");
        foreach (var (file, text) in new[] { ("app.dll", "v2"), ("readme.txt", "same"), ("config/server.json", "{}") })
        {
            Put(stub.Root, string.Format(files, "1.1.0") + file, text);
            Put(app, file, file == "app.dll" ? "v1" : text);
        }
        var settings = new ProgramSettings(Array.Empty<string>()).ConstsEnv; // the folders the application makes at startup
        foreach (var dir in new[] { TypeConst.pathLangs, TypeConst.pathUpdate, TypeConst.pathBackup })
        {
            Directory.CreateDirectory(Path.Combine(app, Path.GetFileName((string)settings[dir])));
        }
        return new Update("127.0.0.1", stub.Port, "update-service", "v1", "paylink", "stable")
        {
            CurrentVersion = "1.0.0",
            OS = "linux-x86_64",
            PathApplication = app,
            PathUpdate = Path.Combine(app, "update"),
            PathBackup = Path.Combine(app, "backup")
        };
    }

    [Fact]
    public async Task NewerVersionIsFoundAndOnlyChangedFilesAreLoaded()
    {
        using var stub = new ServiceStubProcess();
        var update = Lay(stub);
        var info = new TaskCompletionSource<VersionInfo[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        var ready = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        update.OnInfoUpdatesChanged += (s, e) => info.TrySetResult(e.InfoUpdates);
        update.OnUpdateIsReady += (s, e) => ready.TrySetResult(e.UpdateIsReady);

        Assert.Equal("stable", update.GetChannels().Single().name);
        using (var cts = new CancellationTokenSource())
        {
            _ = update.StartCheckUpdates(3600, cts.Token);
            Assert.Equal("1.1.0", (await info.Task.WaitAsync(Wait)).Single().actual_version);
            Assert.True(await ready.Task.WaitAsync(Wait));
            cts.Cancel();
        }

        await update.StartLoadUpdate(CancellationToken.None);
        var loaded = Path.Combine(update.PathUpdate, "1.1.0");
        Assert.Equal("v2", File.ReadAllText(Path.Combine(loaded, "app.dll")));
        Assert.Equal("{}", File.ReadAllText(Path.Combine(loaded, "config", "server_new.json")));
        Assert.False(File.Exists(Path.Combine(loaded, "readme.txt")));
        Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(update.PathUpdate, "update.ver")));
        Assert.Equal("v1", File.ReadAllText(Path.Combine(update.PathBackup, "1.0.0", "app.dll")));
        Assert.True(Directory.Exists(Path.Combine(update.PathBackup, "1.0.0", "localization")));
        Assert.True(update.isVersionLoaded("1.1.0"));
    }

    [Fact]
    public void OlderOrEqualVersionIsNotOffered()
    {
        using var stub = new ServiceStubProcess();
        Assert.False(Lay(stub).IsUpdateAvailable("stable", "1.1.0", out var info));
        Assert.Null(info);
    }

    [Fact]
    public async Task WithTheServiceDown_LoadingStopsAndRunUpdateTakesTheLoadedVersion()
    {
        using var stub = new ServiceStubProcess();
        var update = Lay(stub);
        stub.Stop();

        await update.StartLoadUpdate(CancellationToken.None);
        Assert.True(update.UpdateLoadError);

        File.WriteAllText(Path.Combine(update.PathUpdate, "update.ver"), "1.1.0");
        update.RunUpdate();
        Assert.Contains(Path.Combine(update.PathUpdate, "1.1.0"), File.ReadAllText(Path.Combine(update.PathUpdate, "update.bat")));
    }

    [Fact]
    public void FileOutsideUpdateFolderIsRefused()
    {
        using var stub = new ServiceStubProcess();
        var update = Lay(stub);
        // the server would serve it (the URL collapses to files/app.dll), but it would land in update/files
        Assert.False(update.DownloadFilesChanged(new[] { "../files/app.dll" }, Path.Combine(update.PathUpdate, "1.1.0")));
        Assert.False(File.Exists(Path.Combine(update.PathUpdate, "files", "app.dll")));
    }

    [Fact]
    public async Task DriverInstallerIsRunAndItsExitCodeDecides()
    {
        using var stub = new ServiceStubProcess();
        var marker = Path.Combine(stub.Root, "installed");
        Put(stub.Root, $"drivers/vendor/0b00/product/0001/os/linux/{Path.GetRandomFileName()}.sh", $"#!/bin/sh\ntouch '{marker}'\n");
        Put(stub.Root, $"drivers/vendor/0b00/product/0002/os/linux/{Path.GetRandomFileName()}.sh", "#!/bin/sh\nexit 3\n");
        Put(stub.Root, $"drivers/bank/privat_bank/terminal_model/Ingenico_All/{Path.GetRandomFileName()}", "package");

        // The code names the update host; as with http_proxy, requests go through the stand-in.
        var proxy = HttpClient.DefaultProxy;
        HttpClient.DefaultProxy = new WebProxy(stub.Url, true);
        try
        {
            Assert.True(await POSTerminals.DownloadAndInstallDeviceDriver("0b00", "0001", "Linux"));
            Assert.True(File.Exists(marker));
            Assert.False(await POSTerminals.DownloadAndInstallDeviceDriver("0b00", "0002", "Linux"));
            Assert.Equal("package", File.ReadAllText(new Drivers.Drivers().LoadPackageInstall(DeviceType.privatbank, DeviceModel.Ingenico_All)));
        }
        finally
        {
            HttpClient.DefaultProxy = proxy;
        }
    }
}
