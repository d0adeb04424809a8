using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using System;
using System.IO;

namespace CommonClasses.Logger
{
    /// <summary>
    /// Writes each event as plain text in outputTemplate, coloured per level the same way as
    /// Console.Log, so redirected output holds no escape codes for a reader to parse around.
    /// </summary>
    internal class CustomConsoleSink : ILogEventSink
    {
        private static readonly object _lock = new object();
        private readonly MessageTemplateTextFormatter _formatter;

        public CustomConsoleSink(string outputTemplate, IFormatProvider formatProvider)
        {
            _formatter = new MessageTemplateTextFormatter(outputTemplate, formatProvider);
        }

        public void Emit(LogEvent logEvent)
        {
            var text = new StringWriter();
            _formatter.Format(logEvent, text);

            LogType logType;
            switch (logEvent.Level)
            {
                case LogEventLevel.Verbose:
                case LogEventLevel.Debug:
                    logType = LogType.Debug;
                    break;
                case LogEventLevel.Warning:
                    logType = LogType.Warning;
                    break;
                case LogEventLevel.Error:
                    logType = LogType.Error;
                    break;
                case LogEventLevel.Fatal:
                    logType = LogType.Fatal;
                    break;
                default:
                    logType = LogType.Info;
                    break;
            }

            // One writer at a time, so the colour and the line of one event stay together.
            lock (_lock)
            {
                var defaultForeColor = System.Console.ForegroundColor;
                Console.GetLogTypeStr(logType); // sets the colour
                System.Console.Write(text.ToString());
                System.Console.ForegroundColor = defaultForeColor;
            }
        }
    }
}
