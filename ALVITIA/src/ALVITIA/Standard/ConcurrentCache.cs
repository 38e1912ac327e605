/*
 * Caches the values a caller's factory makes, keyed by wrapper id and key, so each wrapper keeps
 * its own entries. The constructor registers a reset with InternalCaches that removes one
 * wrapper's entries when it runs.
 */
using System;
using System.Collections.Concurrent;

namespace ALVITIA.Standard
{
    public static class ConcurrentCache
    {
        public static ConcurrentCache<TKey, TValue> Create<TKey, TValue>()
        {
            return new ConcurrentCache<TKey, TValue>();
        }
    }

    /// <summary>
    /// A thread-safe cache with one set of entries per wrapper; <see cref="InternalCaches.Reset"/>
    /// drops the entries of a wrapper.
    /// </summary>
    public sealed class ConcurrentCache<TKey, TValue>
    {
        readonly ConcurrentDictionary<(WrapperIdentifier, TKey), TValue> _entries = new ConcurrentDictionary<(WrapperIdentifier, TKey), TValue>();

        internal ConcurrentCache()
        {
            InternalCaches.Resets.Register(wrapper_id =>
            {
                // Keys returns a snapshot of the keys, so removing entries inside this loop is
                // allowed.
                foreach (var key in _entries.Keys)
                {
                    if (key.Item1 == wrapper_id) { _entries.TryRemove(key, out _); }
                }
            });
        }

        public TValue Get(Wrapper wrapper, TKey key, Func<TKey, TValue> factory)
        {
            // When threads race on the same key, the factory may run more than once, but only one
            // result is stored and returned to all of them.
            return _entries.GetOrAdd((wrapper.Id, key), k => factory(k.Item2));
        }
    }
}
