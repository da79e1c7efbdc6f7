using System.Collections.Generic;

namespace Starfish.Common.Infrastructure
{
    /// <summary>
    /// A dictionary where a missing key reads as the default value instead of throwing.
    /// </summary>
    public class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SafeDictionary()
        {
        }

        public SafeDictionary(IDictionary<TKey, TValue> other) : base(other)
        {
        }

        public new TValue this[TKey key]
        {
            get => TryGetValue(key, out var value) ? value : default(TValue);
            set => base[key] = value;
        }
    }
}
