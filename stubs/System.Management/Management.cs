// Stands in for WMI (the Windows-only System.Management assembly). Win32_PnPEntity rows come from
// a JSON array of objects in the file named by the WMI_STUB_DEVICES environment variable, e.g.
// [{ "Name": "USB Serial Device (COM3)", "PNPDeviceID": "USB\\VID_11CA&PID_0220\\1",
//    "HardwareID": ["USB\\VID_11CA&PID_0220&REV_0100"], "ConfigManagerErrorCode": 0 }].
// Only the WQL shapes the library sends are parsed: SELECT * | props FROM class
// [WHERE prop LIKE 'pattern' | prop = value, joined by AND / OR]. Win32_DeviceChangeEvent events
// are raised by polling that file: EventType 2 when it gains a device, 3 when it loses one.
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal readonly IDictionary<string, object> Properties;

        internal ManagementBaseObject(IDictionary<string, object> properties)
        {
            Properties = properties;
        }

        /// <summary>
        /// Names are matched without regard to case; a property the entry lacks gives null.
        /// </summary>
        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName)
        {
            return Properties.TryGetValue(propertyName, out object value) ? value : null;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(IDictionary<string, object> properties) : base(properties)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>
    {
        private readonly List<ManagementBaseObject> _items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            _items = items;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator() => _items.GetEnumerator();

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator() => GetEnumerator();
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

            return new ManagementObjectCollection(Wql.ReadEntities()
                .Where(query.Matches)
                .Select(entity => (ManagementBaseObject)new ManagementObject(query.Project(entity)))
                .ToList());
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

    public class ManagementEventWatcher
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
                var changeEvent = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "EventType", eventType } };
                if (_query.Matches(changeEvent))
                {
                    EventArrived?.Invoke(this, new EventArrivedEventArgs());
                }
            }
        }
    }

    /// <summary>
    /// A parsed "SELECT * | p1, p2 FROM class [WHERE condition]" query.
    /// </summary>
    internal class Wql
    {
        private static readonly Regex Token = new Regex(@"\s*('(?:[^']|'')*'|-?\d+|\w+|=|,|\*)", RegexOptions.Compiled);

        private readonly List<string> _tokens = new List<string>();
        private int _pos;
        private readonly List<string> _select = new List<string>();
        private readonly Func<IDictionary<string, object>, bool> _where = _ => true;

        public Wql(string query, string expectedClass)
        {
            int at = 0;
            for (Match m = Token.Match(query); m.Success && m.Index == at; m = m.NextMatch())
            {
                _tokens.Add(m.Groups[1].Value);
                at = m.Index + m.Length;
            }
            if (query.Substring(at).Trim().Length > 0) throw Error(query);

            Expect("SELECT");
            do
            {
                _select.Add(Next());
            } while (TryTake(","));
            if (_select.Contains("*") && _select.Count > 1) throw Error(query);
            Expect("FROM");
            string className = Next();
            if (!className.Equals(expectedClass, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"Invalid class {className}: the WMI stand-in serves only {expectedClass}");
            }
            if (TryTake("WHERE")) _where = ParseOr();
            if (_pos != _tokens.Count) throw Error(query);
        }

        public bool Matches(IDictionary<string, object> entity) => _where(entity);

        public IDictionary<string, object> Project(IDictionary<string, object> entity)
        {
            if (_select.Contains("*")) return entity;

            var projected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in _select)
            {
                if (entity.TryGetValue(name, out object value)) projected[name] = value;
            }
            return projected;
        }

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

        private Func<IDictionary<string, object>, bool> ParseOr()
        {
            var left = ParseAnd();
            while (TryTake("OR"))
            {
                var l = left;
                var r = ParseAnd();
                left = e => l(e) || r(e);
            }
            return left;
        }

        private Func<IDictionary<string, object>, bool> ParseAnd()
        {
            var left = ParseComparison();
            while (TryTake("AND"))
            {
                var l = left;
                var r = ParseComparison();
                left = e => l(e) && r(e);
            }
            return left;
        }

        /// <summary>
        /// prop LIKE 'pattern' (% any run, _ any one character, no case) or prop = 'text' | number.
        /// </summary>
        private Func<IDictionary<string, object>, bool> ParseComparison()
        {
            string property = Next();
            bool like = TryTake("LIKE");
            if (!like) Expect("=");
            string literal = Next();
            bool isText = literal.StartsWith("'");
            string text = isText ? literal.Substring(1, literal.Length - 2).Replace("''", "'") : literal;

            if (like)
            {
                if (!isText) throw Error(literal);
                var pattern = new Regex("^" + string.Concat(text.Select(c => c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()))) + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return e => e.TryGetValue(property, out object v) && v is string s && pattern.IsMatch(s);
            }

            if (isText)
            {
                return e => e.TryGetValue(property, out object v) && v is string s && s.Equals(text, StringComparison.OrdinalIgnoreCase);
            }

            long number = long.Parse(text);
            return e => e.TryGetValue(property, out object v) && v != null && !(v is string) && Convert.ToInt64(v) == number;
        }

        private string Next()
        {
            if (_pos >= _tokens.Count) throw Error("end of query");
            return _tokens[_pos++];
        }

        private bool TryTake(string keyword)
        {
            if (_pos < _tokens.Count && _tokens[_pos].Equals(keyword, StringComparison.OrdinalIgnoreCase))
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(string keyword)
        {
            if (!TryTake(keyword)) throw Error(_pos < _tokens.Count ? _tokens[_pos] : "end of query");
        }

        private static InvalidOperationException Error(string near) => new InvalidOperationException($"Invalid query near: {near}");
    }
}
