using CommonClasses.TerminalsData;
using System.Collections.Generic;

namespace AltaBex.DeviceParams.Models
{
    internal class SearchTerminalResult<T>
    {
        public List<T> Devices { get; set; } = new List<T>();
    }
}
