// Stands in for WMI (the Windows-only System.Management assembly). Win32_PnPEntity rows come from
// a JSON array of objects in the file named by the WMI_STUB_DEVICES environment variable, e.g.
// [{ "Name": "USB Serial Device (COM3)", "PNPDeviceID": "USB\\VID_11CA&PID_0220\\1",
//    "HardwareID": ["USB\\VID_11CA&PID_0220&REV_0100"], "ConfigManagerErrorCode": 0 }].
// Only the WQL shape the library sends is parsed: SELECT * FROM class [WHERE prop LIKE 'pattern' |
// prop = number]. Win32_DeviceChangeEvent events are raised by polling that file: EventType 2 when
// it gains a device, 3 when it loses one.
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly IDictionary<string, object> _properties;

        internal ManagementObject(IDictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Names are matched without regard to case; a property the entry lacks gives null.
        /// </summary>
        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName)
        {
            return _properties.TryGetValue(propertyName, out object value) ? value : null;
        }

        /// <summary>
        /// Holds no handle: the properties are plain values.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The rows a query gave; holds no handle.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        /// <summary>
        /// Reads the device file anew on every call.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var query = new Wql(_query, "Win32_PnPEntity");
            var collection = new ManagementObjectCollection();
            collection.AddRange(Wql.ReadEntities().Where(query.Matches).Select(entity => new ManagementObject(entity)));
            return collection;
        }

        public void Dispose()
        {
        }
    }

    public class WqlEventQuery
    {
        internal readonly string QueryString;

        public WqlEventQuery(string queryString)
        {
            QueryString = queryString;
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public class ManagementEventWatcher : IDisposable
    {
        private const int PollMilliseconds = 200;

        private readonly Wql _query;
        private readonly object _lock = new object();
        private Timer _timer;
        private HashSet<string> _known;

        public event EventHandler<EventArrivedEventArgs> EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            _query = new Wql(query.QueryString, "Win32_DeviceChangeEvent");
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_timer != null) return;
                _known = Keys(Wql.ReadEntities());
                _timer = new Timer(_ => Poll(), null, PollMilliseconds, PollMilliseconds);
            }
        }

        /// <summary>
        /// May be called more than once and from inside an EventArrived handler.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        public void Dispose() => Stop();

        /// <summary>
        /// A device is told apart by PNPDeviceID, then DeviceID, then Name.
        /// </summary>
        private static HashSet<string> Keys(List<IDictionary<string, object>> entities)
        {
            return new HashSet<string>(entities.Select(e =>
                (e.TryGetValue("PNPDeviceID", out object id) || e.TryGetValue("DeviceID", out id) || e.TryGetValue("Name", out id)) ? id?.ToString() : null),
                StringComparer.OrdinalIgnoreCase);
        }

        private void Poll()
        {
            List<int> eventTypes = new List<int>();

            lock (_lock)
            {
                if (_timer == null) return;
                HashSet<string> current;
                try
                {
                    current = Keys(Wql.ReadEntities());
                }
                catch (Exception)
                {
                    // A file caught half-written or missing is read again on the next poll.
                    return;
                }

                if (current.Except(_known).Any()) eventTypes.Add(2);
                if (_known.Except(current).Any()) eventTypes.Add(3);
                _known = current;
            }

            foreach (int eventType in eventTypes)
            {
                var changeEvent = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "EventType", (long)eventType } };
                if (_query.Matches(changeEvent))
                {
                    EventArrived?.Invoke(this, new EventArrivedEventArgs());
                }
            }
        }
    }

    /// <summary>
    /// A parsed "SELECT * FROM class [WHERE prop LIKE 'pattern' | prop = number]" query.
    /// </summary>
    internal class Wql
    {
        private static readonly Regex Shape = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s+(?:LIKE\s+'((?:[^']|'')*)'|=\s*(-?\d+)))?\s*$",
            RegexOptions.IgnoreCase);

        private readonly Func<IDictionary<string, object>, bool> _where = _ => true;

        public Wql(string query, string expectedClass)
        {
            Match m = Shape.Match(query);
            if (!m.Success) throw new InvalidOperationException($"Invalid query: {query}");
            if (!m.Groups[1].Value.Equals(expectedClass, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"Invalid class {m.Groups[1].Value}: the WMI stand-in serves only {expectedClass}");
            }

            string property = m.Groups[2].Value;
            if (m.Groups[3].Success)
            {
                // LIKE: % is any run of characters, _ any one character, case ignored.
                string text = m.Groups[3].Value.Replace("''", "'");
                var pattern = new Regex("^" + string.Concat(text.Select(c => c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()))) + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                _where = e => e.TryGetValue(property, out object v) && v is string s && pattern.IsMatch(s);
            }
            else if (m.Groups[4].Success)
            {
                long number = long.Parse(m.Groups[4].Value);
                _where = e => e.TryGetValue(property, out object v) && v != null && !(v is string) && Convert.ToInt64(v) == number;
            }
        }

        public bool Matches(IDictionary<string, object> entity) => _where(entity);

        /// <summary>
        /// Reads the device file into property maps: strings, string arrays, numbers (as long),
        /// booleans and nulls.
        /// </summary>
        public static List<IDictionary<string, object>> ReadEntities()
        {
            string path = Environment.GetEnvironmentVariable("WMI_STUB_DEVICES");
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new InvalidOperationException("WMI_STUB_DEVICES names no device file for the WMI stand-in");
            }

            return JArray.Parse(File.ReadAllText(path))
                .Select(entry => (IDictionary<string, object>)((JObject)entry).Properties().ToDictionary(
                    p => p.Name,
                    p => p.Value is JArray array ? array.ToObject<string[]>() : ((JValue)p.Value).Value,
                    StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
