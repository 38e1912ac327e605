/*
 * Keeps a process-wide record of the active load prohibition tokens and the set of their unique
 * keys. AddToken and RemoveToken replace both immutable collections under one lock, so each token
 * is held at most once. Readers take the current collections without locking.
 */
using ALVITIA.Standard;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace ALVITIA.DatabaseSchema
{
    public static class ModelDatabaseLoadProhibitionTokenExtensions
    {
        /// <summary>
        /// Writers replace these fields with new immutable instances rather than changing them, so
        /// an array already handed to a caller never changes afterward.
        /// </summary>
        private static ImmutableArray<ModelDatabaseLoadProhibitionToken> _tokens = ImmutableArray<ModelDatabaseLoadProhibitionToken>.Empty;
        private static ImmutableHashSet<RowUniqueIdentifier> _unique_ids = ImmutableHashSet<RowUniqueIdentifier>.Empty;
        private static readonly object _lock = new object();

        internal static void AddToken(ModelDatabaseLoadProhibitionToken value)
        {
            lock (_lock)
            {
                if (!_tokens.Contains(value))
                {
                    _tokens = _tokens.Add(value);
                    _unique_ids = _unique_ids.Add(value.UniqueKey);
                }
            }
        }

        internal static void RemoveToken(ModelDatabaseLoadProhibitionToken value)
        {
            // This unlocked check skips the lock when the token is absent; it is repeated inside
            // the lock because another thread may remove the token in between.
            if (_tokens.Contains(value))
            {
                lock (_lock)
                {
                    if (_tokens.Contains(value))
                    {
                        _tokens = _tokens.Remove(value);

                        var value_unique_key = value.UniqueKey;
                        if (_tokens.None(t => t.UniqueKey == value_unique_key))
                        {
                            _unique_ids = _unique_ids.Remove(value.UniqueKey);
                        }
                    }
                }
            }
        }

        internal static bool IsTokenActive(ModelDatabaseLoadProhibitionToken value)
        {
            return _tokens.Contains(value);
        }

        public static ImmutableArray<ModelDatabaseLoadProhibitionToken> GetActiveTokens()
        {
            return _tokens;
        }

        public static ImmutableHashSet<RowUniqueIdentifier> GetActiveUniqueKeys()
        {
            return _unique_ids;
        }
    }
}
