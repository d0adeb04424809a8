using Serilog.Core;
using Serilog.Events;

namespace CommonClasses.Logger
{
    /// <summary>
    /// Sets ConnectionId to "terminal | session | " from the event's TerminalId and SessionId
    /// properties (e.g. added with ILogger.ForContext), so a line reads
    /// "date | [LVL] | terminal | session | message", the shape the client's event list takes the
    /// terminal from. Events without both get no ConnectionId, and the template renders nothing.
    /// </summary>
    internal class ConnectionIdEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (logEvent.Properties.TryGetValue("TerminalId", out var terminalId)
             && logEvent.Properties.TryGetValue("SessionId", out var sessionId))
            {
                logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("ConnectionId", Text(terminalId) + " | " + Text(sessionId) + " | "));
            }
        }

        /// <summary>
        /// Raw text of a value; strings are not quoted.
        /// </summary>
        private static string Text(LogEventPropertyValue value)
        {
            return value is ScalarValue scalar ? scalar.Value?.ToString() : value.ToString();
        }
    }
}
