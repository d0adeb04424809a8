using Serilog;
using Serilog.Configuration;

namespace CommonClasses.Analitics
{
    public static class LoggingServiceSinkExtensions
    {
        /// <summary>
        /// Writes events to the logging service at url through SerilogLoggingServiceSink.
        /// </summary>
        public static LoggerConfiguration LoggingService(this LoggerSinkConfiguration sinkConfiguration, string url)
        {
            return sinkConfiguration.Sink(new SerilogLoggingServiceSink(url));
        }
    }
}
