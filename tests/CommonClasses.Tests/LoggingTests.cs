using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommonClasses.Analitics;
using Newtonsoft.Json;
using Xunit;

namespace CommonClasses.Tests;

// Console.Out, LoggerContext.PathToLogs, Log.Logger and the logging sink's client id are statics.
[Collection("Logging")]
public class LoggingTests
{
    private class FileLog : Logger.LoggerContext
    {
        public override string LogFileName => "file";
    }

    // The file sink keeps its file open for writing (shared: true).
    private static string Read(string path)
    {
        if (!File.Exists(path))
            return "";
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }

    private static async Task<string> WaitFor(string path, string text)
    {
        for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end && !Read(path).Contains(text);)
            await Task.Delay(100);
        return Read(path);
    }

    // As the program does: loading the config hands its client id to the logging sink.
    private static void LoadConfig(string dir, string client)
    {
        File.WriteAllText(Path.Combine(dir, "config.json"), JsonConvert.SerializeObject(new { client }));
        _ = new ServerConfig(Path.Combine(dir, "config.json"));
    }

    [Fact]
    public void LoggerContext_WritesADailyFileUnderTheLogsFolder()
    {
        var dir = Directory.CreateTempSubdirectory("logs").FullName;
        var saved = Logger.LoggerContext.PathToLogs;
        Logger.LoggerContext.PathToLogs = dir;
        try
        {
            new FileLog().Logger.Warning("disk {Left} low", 5);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \S+ \[WRN\] disk 5 low$", Read(Path.Combine(dir, $"file_{DateTime.Now:yyyyMMdd}.log")).TrimEnd());
        }
        finally
        {
            Logger.LoggerContext.PathToLogs = saved;
        }
    }

    [Fact]
    public void PosLog_EchoesToTheConsoleInTheShapeTheClientParses()
    {
        var dir = Directory.CreateTempSubdirectory("logs").FullName;
        var console = new StringWriter();
        var stdout = System.Console.Out;
        System.Console.SetOut(TextWriter.Synchronized(console));
        try
        {
            using var logger = Logs.loggerConfiguration(Path.Combine(dir, "pos_.log"), 31, null).CreateLogger();
            logger.ForContext("TerminalId", "T-7").ForContext("SessionId", "s1").Error("paid {Sum}", 10);
        }
        finally
        {
            System.Console.SetOut(stdout);
        }
        var line = console.ToString().Split('\n').First(l => l.Contains("paid 10")).TrimEnd('\r');

        // The two patterns of EventsViewModel.Add (AltaBex/src/ServerEvents/EventsViewModel.cs).
        var match = Regex.Match(line, @"^(?<date>[\d-:\s]+)\s\|\s\[(?<type>\w+)\]\s\|\s(?<message>.+)$");
        Assert.True(match.Success, line);
        Assert.Equal(DateTime.Today, DateTime.Parse(match.Groups["date"].Value).Date);
        Assert.Equal(Logger.LogType.Error, Logger.Console.GetLogType(match.Groups["type"].Value));
        match = Regex.Match(match.Groups["message"].Value, @"^(?<terminal_id>[\w-]+)\s\|\s(?<session_id>\w+)\s\|\s(?<message>.+)$");
        Assert.Equal(("T-7", "s1", "paid 10"), (match.Groups["terminal_id"].Value, match.Groups["session_id"].Value, match.Groups["message"].Value));
    }

    [Fact]
    public async Task DeleteLogs_RemovesOldFilesAndKeepsNewOnes()
    {
        var dir = Directory.CreateTempSubdirectory("logs").FullName;
        string old = Path.Combine(dir, "pos_20200101.log"), fresh = Path.Combine(dir, "pos_20200102.log");
        File.WriteAllText(old, "");
        File.WriteAllText(fresh, "");
        File.SetLastWriteTime(old, DateTime.Now.AddDays(-32));

        await Logs.DeleteLogsAsync(dir, "pos_*.log", DateTime.Now.AddDays(-31));

        Assert.False(File.Exists(old));
        Assert.True(File.Exists(fresh));
    }

    [Fact]
    public async Task Events_ReachTheLoggingServiceOnTheirRouteWithTheClientId()
    {
        using var stub = new ServiceStubProcess();
        var dir = Directory.CreateTempSubdirectory("logs").FullName;
        try
        {
            LoadConfig(dir, "client-6");
            using var logger = Logs.loggerConfiguration(Path.Combine(dir, "server_.log"), 31, null, stub.Url).CreateLogger();
            logger.Information("no event type");
            logger.Information("{EventType}", AnalyticEvents.App_start);
            logger.Information("{EventType} {EventData}", AnalyticEvents.Purchase, JsonConvert.SerializeObject(new BankTransactionDTO { rrn = "rrn-1", amount = 1250 }));
            logger.Error("{EventType} lost {Count}", AnalyticEvents.Devices, 2);
            // No payload, then a payload logged as an object.
            logger.Information("{EventType} {EventData}", AnalyticEvents.Refund, null);
            logger.Information("{EventType} {@EventData}", AnalyticEvents.Refund, new BankTransactionDTO { rrn = "rrn-2", amount = 300 });

            var errors = await WaitFor(Path.Combine(stub.Logs, "errors.log"), "lost");
            var analytics = await WaitFor(Path.Combine(stub.Logs, "analytics.log"), "rrn-2");
            var lines = analytics.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(4, lines.Length);
            Assert.All(lines.Append(errors), l => Assert.Contains("\"client_id\":\"client-6\"", l));
            Assert.Contains("\"event_name\":\"app_start\"", lines[0]);
            Assert.Contains("\"event_name\":\"purchase\"", lines[1]);
            Assert.Matches("\"bank_transaction\":\\{[^}]*\"rrn\":\"rrn-1\"[^}]*\"amount\":1250", lines[1]);
            Assert.Contains("\"event_name\":\"refund\"", lines[2]);
            Assert.Matches("\"bank_transaction\":\\{[^}]*\"rrn\":\"rrn-2\"[^}]*\"amount\":300", lines[3]);
            var error = Assert.Single(errors.Split('\n', StringSplitOptions.RemoveEmptyEntries));
            Assert.Contains("\"event_name\":\"devices\"", error);
            Assert.Contains("\"event_message\":\"Devices lost 2\"", error);
        }
        finally
        {
            SerilogLoggingServiceSink.SetClientID(string.Empty);
        }
    }

    [Fact]
    public async Task Event_QueuedWhileTheServiceIsDown_ArrivesOnceItIsUp()
    {
        using var stub = new ServiceStubProcess();
        var dir = Directory.CreateTempSubdirectory("logs").FullName;
        int port = stub.Port;
        stub.Stop();
        // Holds the port while the stand-in is down and hangs up on the sink's first try.
        var refuse = new TcpListener(IPAddress.Loopback, port);
        refuse.Start();
        try
        {
            LoadConfig(dir, "client-6b");
            using var logger = Logs.loggerConfiguration(Path.Combine(dir, "server_.log"), 31, null, stub.Url).CreateLogger();
            logger.Information("{EventType}", AnalyticEvents.App_stop);
            using (await refuse.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(30)))
            {
            }
            refuse.Stop();
            stub.Start(port);

            Assert.Contains("\"event_name\":\"app_stop\"", await WaitFor(Path.Combine(stub.Logs, "analytics.log"), "app_stop"));
        }
        finally
        {
            refuse.Stop();
            SerilogLoggingServiceSink.SetClientID(string.Empty);
        }
    }

    [Fact]
    public async Task Events_BeyondTheQueueLimitWhileTheServiceIsDown_DropTheOldest()
    {
        using var stub = new ServiceStubProcess();
        var dir = Directory.CreateTempSubdirectory("logs").FullName;
        int port = stub.Port;
        stub.Stop();
        try
        {
            LoadConfig(dir, "client-6c");
            using var logger = Logs.loggerConfiguration(Path.Combine(dir, "server_.log"), 31, null, stub.Url).CreateLogger();
            for (int i = 0; i < 1005; i++)
                logger.Error("{EventType} lost {Count}", AnalyticEvents.Devices, i);
            stub.Start(port);

            // Sent in queue order: once the newest is in, at most one failed send waits behind it.
            var errors = await WaitFor(Path.Combine(stub.Logs, "errors.log"), "Devices lost 1004\"");
            Assert.InRange(errors.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length, 1000, 1001);
        }
        finally
        {
            SerilogLoggingServiceSink.SetClientID(string.Empty);
        }
    }
}
