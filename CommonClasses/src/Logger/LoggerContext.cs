/*
 * Gives each derived logging class a Serilog logger that writes to a file named after its
 * LogFileName, with one logger per name shared by all instances through a static cache. The static
 * constructor creates the global Log.Logger under the default name, so contexts using that name
 * reuse it. Each instance takes its folder from PathToLogs, or from RootPathToLogs when PathToLogs
 * is blank, and RootPathToLogs defaults to a logs folder next to the assembly.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using Serilog;

namespace CommonClasses.Logger
{
    public abstract class LoggerContext : ILoggerContext
    {
        protected ILogger _logger;

        /// <summary>
        /// Keyed by file name; because of GetOrAdd, the first path registered for a name wins, and
        /// later changes to PathToLogs do not move that logger.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ILogger> _loggers = new ConcurrentDictionary<string, ILogger>();
        public static string RootPathToLogs { get; set; } = string.Empty;
        /// <summary>
        /// Reads RootPathToLogs during type initialization, while it is still empty, so PathToLogs
        /// stays empty until set and the constructor then falls back to RootPathToLogs.
        /// </summary>
        public static string PathToLogs { get; set; } = RootPathToLogs;
        private const string defaultLogFileName = "default";
        public static string DefaultLogFileName { get; set; } = defaultLogFileName;
        private string _logFile;

        public virtual string LogFileName
        {
            // Falls back to the static default name when a derived class sets no name of its own.
            get => _logFile ?? DefaultLogFileName;
            protected set => _logFile = value;
        }
        public ILogger Logger { get => _logger; }

        static LoggerContext()
        {
            if (string.IsNullOrWhiteSpace(RootPathToLogs))
            {
                RootPathToLogs = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");
            }
            string name = DefaultLogFileName;
            string logFilePath = Path.Combine(RootPathToLogs, DefaultLogFileName + "_.log");
            System.Console.WriteLine("static LoggerContext > " + logFilePath);
            Log.Logger = Logs.loggerConfiguration(logsFile: logFilePath, daysFileCountLimit: 31, SentryPointLog: SentryPointLog).CreateLogger();
            _loggers.GetOrAdd(name, (key) => Log.Logger);

        }


        public LoggerContext()
        {
            if(string.IsNullOrWhiteSpace(RootPathToLogs)){
                RootPathToLogs = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");
            }
            // LogFileName is virtual and is read here during base construction, so an override
            // runs before the derived constructor body.
            string name = string.IsNullOrWhiteSpace(LogFileName) ? DefaultLogFileName : LogFileName;
            // Example: LogFileName "pos" with an empty PathToLogs gives the assembly folder's
            // logs\pos_.log.
            string logFilePath = Path.Combine(string.IsNullOrWhiteSpace(PathToLogs) ? RootPathToLogs : PathToLogs, name + "_.log");
            System.Console.WriteLine("public LoggerContext > " + logFilePath);
            _logger = _loggers.GetOrAdd(name, (key) => Logs.loggerConfiguration(logsFile: logFilePath, daysFileCountLimit: 31, SentryPointLog: SentryPointLog).CreateLogger());
        }

        static string SentryPointLog = "https://SENTRY_PUBLIC_KEY@sentry.example/0";

        protected void LogInformation(string message)
        {
            _logger.Information(message);
        }
    }
}
