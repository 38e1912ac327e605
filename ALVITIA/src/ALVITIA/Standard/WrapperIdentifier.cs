/*
 * A wrapper id held as an int, which compares, orders, hashes and prints as that int.
 */
using System;

namespace ALVITIA.Standard
{
    /// <summary>
    /// The id of a <see cref="Wrapper"/>; each new wrapper takes the next one.
    /// </summary>
    public readonly struct WrapperIdentifier : IEquatable<WrapperIdentifier>, IComparable<WrapperIdentifier>
    {
        readonly int _value;

        /// <summary>
        /// Private, so ids come only from default, which holds 0, and from ++.
        /// </summary>
        WrapperIdentifier(int value)
        {
            _value = value;
        }

        /// <summary>
        /// ++ builds a new id one higher and leaves the old one as it is; default incremented gives
        /// 1.
        /// </summary>
        public static WrapperIdentifier operator ++(WrapperIdentifier id) => new WrapperIdentifier(id._value + 1);
        public static bool operator ==(WrapperIdentifier left, WrapperIdentifier right) => left._value == right._value;
        public static bool operator !=(WrapperIdentifier left, WrapperIdentifier right) => left._value != right._value;

        public bool Equals(WrapperIdentifier other) => _value == other._value;
        public int CompareTo(WrapperIdentifier other) => _value.CompareTo(other._value);
        public override bool Equals(object obj) => obj is WrapperIdentifier other && Equals(other);
        /// <summary>
        /// The hash is the int itself, which agrees with Equals.
        /// </summary>
        public override int GetHashCode() => _value;
        public override string ToString() => _value.ToString();
    }
}
