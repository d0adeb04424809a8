/*
 * Builds Serilog configurations for the application's file logs and removes old log files. Each
 * loggerConfiguration overload works out where the log file lives and creates its folder under a
 * lock. It returns an unbuilt LoggerConfiguration that writes to a daily rolling file and to the
 * logging-service sink. A console sink is added when the path contains pos_ or scales_. The caller
 * still has to create the logger from the result. DeleteLogs removes files older than a cutoff,
 * and DeleteLogsAsync and StartDeleteLogs run it away from the calling thread.
 */
using CommonClasses.Analitics;
using CommonClasses.Logger;
using Microsoft.AspNetCore.Routing;
using Serilog;
using Serilog.Configuration;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.File;
using Serilog.Sinks.SystemConsole.Themes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CommonClasses;

public static class Logs
{
    /// <summary>
    /// Serializes the folder check and creation between threads that build loggers at the same
    /// time.
    /// </summary>
    private static readonly object lockObject = new();

    /// <summary>
    /// Example: "pos_terminal.log" has no directory part, so it is placed under
    /// LoggerContext.PathToLogs, or under RootPathToLogs when that is blank. Because the name
    /// contains pos_, the console sink is added as well.
    /// </summary>
    public static LoggerConfiguration loggerConfiguration(string logsFile, int daysFileCountLimit, string SentryPointLog)
    {
        AnsiConsoleTheme themeConsoleTheme = new(new Dictionary<ConsoleThemeStyle, string> {
            [ConsoleThemeStyle.Text]                        = "\x1b[37m",   // White
            [ConsoleThemeStyle.SecondaryText]               = "\x1b[37m",
            [ConsoleThemeStyle.TertiaryText]                = "\x1b[90m",   // Gray
            [ConsoleThemeStyle.Invalid]                     = "\x1b[31m",   // Red
            [ConsoleThemeStyle.Null]                        = "\x1b[1;30m", // Bold Black
            [ConsoleThemeStyle.Name]                        = "\x1b[37m",   // White
            [ConsoleThemeStyle.String]                      = "\x1b[36m",   // Cyan
            [ConsoleThemeStyle.Number]                      = "\x1b[32m",   // Green
            [ConsoleThemeStyle.Boolean]                     = "\x1b[32m",   // Green
            [ConsoleThemeStyle.Scalar]                      = "\x1b[32m",   // Green
            [ConsoleThemeStyle.LevelVerbose]                = "\x1b[37m",   // White
            [ConsoleThemeStyle.LevelDebug]                  = "\x1b[37m",   // White
            [ConsoleThemeStyle.LevelInformation]            = "\x1b[37m",   // White
            [ConsoleThemeStyle.LevelWarning]                = "\x1b[33m",   // Yellow
            [ConsoleThemeStyle.LevelError]                  = "\x1b[31m",   // Red
            [ConsoleThemeStyle.LevelFatal]                  = "\x1b[1;31m", // Bold Red
        });

        // A bare file name yields an empty directory part. A relative or absolute path keeps its
        // own folder and is used as given.
        string? PathLog = Path.GetDirectoryName(logsFile);
        if (string.IsNullOrEmpty(PathLog))
        {
            PathLog = string.IsNullOrWhiteSpace(LoggerContext.PathToLogs) ? LoggerContext.RootPathToLogs : LoggerContext.PathToLogs;
            logsFile = Path.Combine(PathLog, logsFile);
        }

        lock (lockObject)
        {
            // A failure here is only logged, and the file sink is still configured with the same
            // path.
            try
            {
                if (!Directory.Exists(PathLog))
                {
                    Directory.CreateDirectory(PathLog);
                }
            }
            catch (Exception e)
            {
                Log.Fatal("Verify log directory > " + e.Message, e);
            }
        }

        const string outputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}";
        string LogDelivery = "https://logging-service.example";

        // Debug is the floor, so Verbose events are dropped. The file sink starts a new file each
        // day and keeps at most daysFileCountLimit files. Once a day's file reaches 1,073,741,824
        // bytes (1 GiB), further events for that day are not written to it. Shared mode lets
        // several processes append to the same file. ClientInfoBase is attached to every event and
        // destructured as an object because the last argument is true.
        LoggerConfiguration loggerConfiguration = new LoggerConfiguration()
                        .MinimumLevel.Debug()
                        .Enrich.With(new ConnectionIdEnricher())
                        .WriteTo
                        .File(logsFile, outputTemplate: outputTemplate, fileSizeLimitBytes: 1_073_741_824L, shared: true, rollingInterval: RollingInterval.Day, retainedFileCountLimit: daysFileCountLimit, encoding: Encoding.UTF8)
                        .Enrich.FromLogContext()
                        .Enrich.WithProperty("ClientInfoBase", new ClientInfoBaseDTO(), true)
                        .WriteTo
                        .LoggingService(LogDelivery);

        // The test looks at the whole path, folder included, and ignores case, so .../POS_main.log
        // matches. The console sink uses its own shorter template, which includes ConnectionId.
        if (logsFile.IndexOf("pos_", StringComparison.OrdinalIgnoreCase) >= 0
         || logsFile.IndexOf("scales_", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            loggerConfiguration = loggerConfiguration.WriteTo.Sink(new CustomConsoleSink("{Timestamp:yyyy-MM-dd HH:mm:ss} | [{Level:u3}] | {ConnectionId}{Message:lj}{NewLine}{Exception}",
                                                                                            CultureInfo.CurrentCulture));
        }
        return loggerConfiguration;
    }

    /// <summary>
    /// Works the same as the overload above, except that the logging-service sink receives
    /// LoggingPointLog as its endpoint.
    /// </summary>
    public static LoggerConfiguration loggerConfiguration(string logsFile, int daysFileCountLimit, string SentryPointLog, string LoggingPointLog)
    {
        AnsiConsoleTheme themeConsoleTheme = new(new Dictionary<ConsoleThemeStyle, string> {
            [ConsoleThemeStyle.Text]                        = "\x1b[37m",   // White
            [ConsoleThemeStyle.SecondaryText]               = "\x1b[37m",
            [ConsoleThemeStyle.TertiaryText]                = "\x1b[90m",   // Gray
            [ConsoleThemeStyle.Invalid]                     = "\x1b[31m",   // Red
            [ConsoleThemeStyle.Null]                        = "\x1b[1;30m", // Bold Black
            [ConsoleThemeStyle.Name]                        = "\x1b[37m",   // White
            [ConsoleThemeStyle.String]                      = "\x1b[36m",   // Cyan
            [ConsoleThemeStyle.Number]                      = "\x1b[32m",   // Green
            [ConsoleThemeStyle.Boolean]                     = "\x1b[32m",   // Green
            [ConsoleThemeStyle.Scalar]                      = "\x1b[32m",   // Green
            [ConsoleThemeStyle.LevelVerbose]                = "\x1b[37m",   // White
            [ConsoleThemeStyle.LevelDebug]                  = "\x1b[37m",   // White
            [ConsoleThemeStyle.LevelInformation]            = "\x1b[37m",   // White
            [ConsoleThemeStyle.LevelWarning]                = "\x1b[33m",   // Yellow
            [ConsoleThemeStyle.LevelError]                  = "\x1b[31m",   // Red
            [ConsoleThemeStyle.LevelFatal]                  = "\x1b[1;31m", // Bold Red
        });

        string? PathLog = Path.GetDirectoryName(logsFile);
        if (string.IsNullOrEmpty(PathLog))
        {
            PathLog = string.IsNullOrWhiteSpace(LoggerContext.PathToLogs) ? LoggerContext.RootPathToLogs : LoggerContext.PathToLogs;
            logsFile = Path.Combine(PathLog, logsFile);
        }

        lock (lockObject)
        {
            try
            {
                if (!Directory.Exists(PathLog))
                {
                    Directory.CreateDirectory(PathLog);
                }
            }
            catch (Exception e)
            {
                Log.Fatal("Verify log directory > " + e.Message, e);
            }
        }

        const string outputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}";
        LoggerConfiguration loggerConfiguration = new LoggerConfiguration()
                        .MinimumLevel.Debug()
                        .Enrich.With(new ConnectionIdEnricher())
                        .WriteTo
                        .File(logsFile, outputTemplate: outputTemplate, fileSizeLimitBytes: 1_073_741_824L, shared: true, rollingInterval: RollingInterval.Day, retainedFileCountLimit: daysFileCountLimit, encoding: Encoding.UTF8)
                        .Enrich.FromLogContext()
                        .Enrich.WithProperty("ClientInfoBase", new ClientInfoBaseDTO(), true)
                        .WriteTo
                        .LoggingService(LoggingPointLog);

        if (logsFile.IndexOf("pos_", StringComparison.OrdinalIgnoreCase) >= 0
         || logsFile.IndexOf("scales_", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            loggerConfiguration = loggerConfiguration.WriteTo.Sink(new CustomConsoleSink("{Timestamp:yyyy-MM-dd HH:mm:ss} | [{Level:u3}] | {ConnectionId}{Message:lj}{NewLine}{Exception}",
                                                                                            CultureInfo.CurrentCulture));
        }
        return loggerConfiguration;
    }

    private static void SetLogTemplate(this LoggerSinkConfiguration LogConfig, string LogsFile, string Key)
    {
        System.Console.WriteLine("LogFileName > " + LogsFile);

        LogConfig.File( LogsFile,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} | [{Level:u3}] | {ConnectionId}{Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: 1_073_741_824L,
                        rollingInterval: RollingInterval.Day,
                        retainedFileCountLimit: 31);
    }

    private static string LogFileSelector()
    {
        var httpContext = new Microsoft.AspNetCore.Http.HttpContextAccessor().HttpContext;
        var routeValues = httpContext?.GetRouteData()?.Values;

        if (routeValues is not null)
        {
            if (routeValues.TryGetValue("controller", out var controller))
            {
                return controller?.ToString()?.ToLower() ?? "server";
            }
        }

        return "server";
    }

    #region [  DeleteLogsAsync  ]

    /// <summary>
    /// Deletes files at the top level of directoryPath that match the filePattern wildcard, such as
    /// "*.log", and whose LastWriteTime is strictly earlier than deleteBeforeDate. LastWriteTime is
    /// local, so the cutoff should be local too. Example: with a cutoff of today minus 31 days, a
    /// file last written 40 days ago is deleted. A file written 31 days ago at a later clock time
    /// stays. Any exception ends the pass and is logged, and files already deleted stay deleted.
    /// </summary>
    public static void DeleteLogs(string directoryPath, string filePattern, DateTime deleteBeforeDate)
    {
        try
        {
            // Получаем информацию о папке
            DirectoryInfo directoryInfo = new(directoryPath);

            if (directoryInfo.Exists)
            {
                // Получаем все файлы в папке
                FileInfo[] files = directoryInfo.GetFiles(filePattern);

                // Фильтруем файлы по дате
                var filesToDelete = files.Where(file => file.LastWriteTime < deleteBeforeDate).ToArray();

                // Удаляем файлы
                foreach (var file in filesToDelete)
                {
                    file.Delete();
                    Logger.Console.Log("Deleted file > " + file.Name, LogType.Info);
                }
            }
            else
            {
                Logger.Console.Log("Directory " + directoryPath + " not found.", LogType.Info);
            }
        }
        catch (Exception e)
        {
            Logger.Console.Log("Exception: " + e.Message, LogType.Fatal);
        }
    }

    /// <summary>
    /// Runs DeleteLogs on a thread-pool thread. DeleteLogs catches its own exceptions, so awaiting
    /// this normally completes without error.
    /// </summary>
    public static async Task DeleteLogsAsync(string directoryPath, string filePattern, DateTime deleteBeforeDate)
    {
        try
        {
            await Task.Run(() =>
            {
                DeleteLogs(directoryPath, filePattern, deleteBeforeDate);
            });
        }
        catch (ArgumentNullException e)
        {
            Log.Fatal("ArgumentNullException > " + e.Message);
        }
    }

    /// <summary>
    /// A fire-and-forget entry point that returns at once while the deletion runs in the
    /// background. The caller cannot tell when it ends. Any exception escaping DeleteLogsAsync is
    /// logged inside the task instead of reaching the caller.
    /// </summary>
    public static void StartDeleteLogs(string directoryPath, string filePattern, DateTime deleteBeforeDate)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                await DeleteLogsAsync(directoryPath, filePattern, deleteBeforeDate);
            }
            catch(Exception ex)
            {
                Log.Fatal("Exception > " + ex.Message);
            }
        });
    }

    #endregion
}
