/*
 * Turns the lists of a stored user into text slots and back. Strings are stored as a JSON array
 * and ids as comma-separated longs. Parsing reads a ReadOnlySpan<char> and splits it with
 * SpanSplitEnumerator, a ref struct that walks the span by slicing, so only the parsed parts are
 * turned into values. An empty slot parses to an empty id list; for strings, ParseStrings passes
 * null to the EquatableList constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVITIA.Standard
{
    /// <summary>
    /// The slot formats of <see cref="ServerSpecificUser.Serialize"/>: a string list as a JSON array,
    /// an id list as comma-separated numbers, an empty list as empty text.
    /// </summary>
    public static class UserSerializationExtensions
    {
        public static string StoreStrings(IEnumerable<string> values)
        {
            // An empty list is stored as empty text rather than "[]", so ParseStrings reads it
            // back through its IsEmpty branch.
            return values.Any() ? values.ToJson() : string.Empty;
        }

        public static string StoreIds(IEnumerable<RowIdentifier> values)
        {
            // Each id is cast to long; ids 3 and 5 give "3,5", and no ids give empty text.
            return string.Join(",", values.Select(v => (long)v));
        }

        public static EquatableList<string> ParseStrings(this ReadOnlySpan<char> value)
        {
            return new EquatableList<string>(value.IsEmpty ? null : value.ToString().FromJson<List<string>>());
        }

        public static EquatableList<RowIdentifier> ParseIds(this ReadOnlySpan<char> value)
        {
            var ids = new List<RowIdentifier>();
            var sp = value.Split(",".AsSpan());
            while (sp.MoveNext())
            {
                // Empty parts are skipped, so "3,,5" and "3,5," both give 3 and 5. A part that is
                // not a number makes long.Parse throw.
                if (!sp.Current.IsEmpty) { ids.Add((RowIdentifier)sp.Current.ToLong()); }
            }
            return new EquatableList<RowIdentifier>(ids);
        }

        /// <summary>
        /// Empty text is 0.
        /// </summary>
        public static long ToLong(this ReadOnlySpan<char> value)
        {
            return value.IsEmpty ? 0 : long.Parse(value);
        }

        public static SpanSplitEnumerator Split(this ReadOnlySpan<char> value, ReadOnlySpan<char> separator)
        {
            return new SpanSplitEnumerator(value, separator);
        }

        /// <summary>
        /// Walks the parts of a text between copies of a separator; past the last part,
        /// <see cref="Current"/> is empty.
        /// </summary>
        public ref struct SpanSplitEnumerator
        {
            ReadOnlySpan<char> _rest;
            readonly ReadOnlySpan<char> _separator;
            /// <summary>
            /// Set once the last part has been returned, so every later MoveNext returns false.
            /// </summary>
            bool _is_done;

            internal SpanSplitEnumerator(ReadOnlySpan<char> value, ReadOnlySpan<char> separator)
            {
                _rest = value;
                _separator = separator;
                _is_done = false;
                Current = default;
            }

            public ReadOnlySpan<char> Current { get; private set; }

            public bool MoveNext()
            {
                if (_is_done)
                {
                    Current = default;
                    return false;
                }
                // For "a,b", the first call yields "a" and keeps "b". The second finds no
                // separator, yields "b" and sets _is_done. The third returns false.
                var index = _rest.IndexOf(_separator);
                if (index < 0)
                {
                    // Text with no separator, including empty text, is yielded once as a whole, so
                    // empty input gives one empty part.
                    Current = _rest;
                    _is_done = true;
                }
                else
                {
                    Current = _rest.Slice(0, index);
                    _rest = _rest.Slice(index + _separator.Length);
                }
                return true;
            }
        }
    }
}
