using System.Collections.Generic;

namespace CommonClasses.Devices.Search.Core
{
    /// <summary>
    /// What one search block found: the devices gathered, and the error that ended the search.
    /// </summary>
    public class FindDevices<T>
    {
        public List<T> Devices { get; set; } = new List<T>();

        /// <summary>
        /// Null when the search ran without an error.
        /// </summary>
        public string Error { get; set; }
    }
}
