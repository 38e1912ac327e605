using System.Collections.Generic;

namespace ALVITIA.Collections
{
    /// <summary>
    /// A dictionary whose <see cref="Get"/> gives default for a missing key.
    /// </summary>
    public class DefaultDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public TValue Get(TKey key)
        {
            return TryGetValue(key, out var value) ? value : default;
        }
    }
}
