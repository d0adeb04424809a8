using CommonClasses.Devices.POSTerminal.Statuses;
using System.Collections.Generic;

namespace AltaBex.DeviceParams
{
    /// <summary>
    /// Represents the result of a search operation for terminals.
    /// </summary>
    /// <typeparam name="T">The type of device.</typeparam>
    internal class SearchTerminalResult<T>
    {
        /// <summary>
        /// Gets or sets the statuses of the terminals.
        /// </summary>
        public TerminalStatuses TerminalStatuses { get; set; }

        /// <summary>
        /// Gets or sets the list of devices found.
        /// </summary>
        public List<T> Devices = new List<T>();
    }
}
