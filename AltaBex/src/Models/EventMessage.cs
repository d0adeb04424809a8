using System;
using CommonClasses.Logger;

namespace AltaBex.Models
{
    /// <summary>
    /// One line of the server log as the events list shows it.
    /// </summary>
    public class EventMessage
    {
        public DateTime Timestamp { get; set; }
        public LogType Type { get; set; }
        public string TerminalId { get; set; }
        public string Message { get; set; }
    }
}
