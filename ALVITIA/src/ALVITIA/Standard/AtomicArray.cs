using System.Collections.Immutable;

namespace ALVITIA.Standard
{
    /// <summary>
    /// A thread-safe list that swaps whole immutable arrays, so readers never take a lock.
    /// </summary>
    public sealed class AtomicArray<T>
    {
        ImmutableArray<T> _array = ImmutableArray<T>.Empty;

        public ImmutableArray<T> ImmutableArray => _array;

        public void Add(T value)
        {
            ImmutableInterlocked.Update(ref _array, a => a.Add(value));
        }

        public void Clear()
        {
            _array = ImmutableArray<T>.Empty;
        }
    }

    /// <summary>
    /// A thread-safe dictionary that swaps whole immutable dictionaries, so readers never take a
    /// lock. Adding a key that is present replaces its value.
    /// </summary>
    public sealed class AtomicDictionary<TKey, TValue>
    {
        ImmutableDictionary<TKey, TValue> _dictionary = ImmutableDictionary<TKey, TValue>.Empty;

        public ImmutableDictionary<TKey, TValue> ImmutableDictionary => _dictionary;

        public void Add(TKey key, TValue value)
        {
            ImmutableInterlocked.Update(ref _dictionary, d => d.SetItem(key, value));
        }

        public void Remove(TKey key)
        {
            ImmutableInterlocked.Update(ref _dictionary, d => d.Remove(key));
        }

        public void Clear()
        {
            _dictionary = ImmutableDictionary<TKey, TValue>.Empty;
        }
    }
}
