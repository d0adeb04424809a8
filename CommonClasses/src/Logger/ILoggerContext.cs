using Serilog.Events;

namespace CommonClasses.Logger
{
    /// <summary>
    /// Defines the type of log message.
    /// Provides classification for logging messages into different severity levels.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Represents informational messages. These messages are used to track incoming requests, responses, 
        /// and successful operations.
        /// </summary>
        Info,

        /// <summary>
        /// Represents warning messages. These messages are used when atypical but handled situations occur, 
        /// such as validation errors or incomplete data.
        /// </summary>
        Warning,

        /// <summary>
        /// Represents error messages. These messages are used to log handled exceptions and issues that affect 
        /// a specific operation but do not cause the application to crash.
        /// </summary>
        Error,

        /// <summary>
        /// Used when application stability is compromised, or critical resources (such as the database or file system) 
        /// become unavailable.
        /// </summary>
        Fatal,

        /// <summary>
        /// Stores intermediate or diagnostic information useful for analyzing the flow of execution. 
        /// Enabled only in the development environment or during debugging.
        /// </summary>
        Debug
    }

    /// <summary>
    /// Context shared by the logger inside this assembly.
    /// </summary>
    internal interface ILoggerContext
    {
        /// <summary>
        /// Gets the log file name, which is based on the current date.
        /// </summary>
        string LogFileName { get; }
    }
}
