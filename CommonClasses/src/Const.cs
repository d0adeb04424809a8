using System.Collections.Generic;

namespace CommonClasses.Consts
{
    /// <summary>
    /// Startup constants by key. A key never set reads as default(TValue), so callers can read it
    /// before it is filled.
    /// </summary>
    public class Const<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get => values.TryGetValue(key, out TValue value) ? value : default;
            set => values[key] = value;
        }
    }
}
