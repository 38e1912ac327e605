using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace ALVITIA.Standard
{
    /// <summary>
    /// A list that is equal to another with the same values; a list never set has no values.
    /// </summary>
    public readonly struct EquatableList<T> : IEquatable<EquatableList<T>>
    {
        readonly ImmutableArray<T> _values;

        public EquatableList(IEnumerable<T> values)
        {
            _values = values?.ToImmutableArray() ?? ImmutableArray<T>.Empty;
        }

        public ImmutableArray<T> Values => _values.IsDefault ? ImmutableArray<T>.Empty : _values;

        /// <summary>
        /// The first value, or default when there is none.
        /// </summary>
        public T DefaultValue => Values.FirstOrDefault();

        public bool Equals(EquatableList<T> other) => Values.SequenceEqual(other.Values);
        public override bool Equals(object obj) => obj is EquatableList<T> other && Equals(other);
        public override int GetHashCode() => Values.Aggregate(0, (hash, value) => hash * 31 + (value?.GetHashCode() ?? 0));
        public override string ToString() => string.Join(",", Values);
    }
}
