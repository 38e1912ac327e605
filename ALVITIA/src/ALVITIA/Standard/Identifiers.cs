/*
 * Wraps raw numbers and strings in distinct id types so a server id, tenant id, row id and row key
 * can't be mixed up; each compares and hashes by its wrapped value. ServerIdentifier and
 * TenantIdentifier carry IdentifierJsonConverter, which writes them as JSON numbers and reads them
 * back through their explicit conversions from long.
 */
using System;
using Newtonsoft.Json;

namespace ALVITIA.Standard
{
    /// <summary>
    /// The id of a <see cref="Server"/>; <see cref="None"/> (0) stands for no server. JSON holds it
    /// as a number.
    /// </summary>
    [JsonConverter(typeof(IdentifierJsonConverter))]
    public readonly struct ServerIdentifier : IEquatable<ServerIdentifier>, IComparable<ServerIdentifier>
    {
        /// <summary>
        /// default leaves _value at 0, so None equals any id made from 0 and is what an unset
        /// ServerIdentifier field holds.
        /// </summary>
        public static readonly ServerIdentifier None = default;

        readonly int _value;

        ServerIdentifier(int value)
        {
            _value = value;
        }

        /// <summary>
        /// The cast to int keeps only the low 32 bits of a long, so 4294967297 (2^32 + 1) becomes
        /// 1.
        /// </summary>
        public static explicit operator ServerIdentifier(long value) => new ServerIdentifier((int)value);
        /// <summary>
        /// Implicit to int, so an id can be used wherever an int is expected; going back needs the
        /// explicit cast from long.
        /// </summary>
        public static implicit operator int(ServerIdentifier id) => id._value;

        public bool Equals(ServerIdentifier other) => _value == other._value;
        public override bool Equals(object obj) => obj is ServerIdentifier other && Equals(other);
        public override int GetHashCode() => _value;
        public int CompareTo(ServerIdentifier other) => _value.CompareTo(other._value);
        public override string ToString() => _value.ToString();
    }

    /// <summary>
    /// The id of a tenant. JSON holds it as a number.
    /// </summary>
    [JsonConverter(typeof(IdentifierJsonConverter))]
    public readonly struct TenantIdentifier : IEquatable<TenantIdentifier>
    {
        readonly long _value;

        TenantIdentifier(long value)
        {
            _value = value;
        }

        public static explicit operator TenantIdentifier(long value) => new TenantIdentifier(value);
        /// <summary>
        /// A tenant id turns into a long implicitly, while making one from a long needs an explicit
        /// cast.
        /// </summary>
        public static implicit operator long(TenantIdentifier id) => id._value;

        public bool Equals(TenantIdentifier other) => _value == other._value;
        public override bool Equals(object obj) => obj is TenantIdentifier other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.ToString();
    }

    /// <summary>
    /// The id of a database row.
    /// </summary>
    public readonly struct RowIdentifier : IEquatable<RowIdentifier>
    {
        readonly long _value;

        RowIdentifier(long value)
        {
            _value = value;
        }

        public static explicit operator RowIdentifier(long value) => new RowIdentifier(value);
        /// <summary>
        /// Both directions are explicit, so a row id never becomes a number, or a number a row id,
        /// without a cast.
        /// </summary>
        public static explicit operator long(RowIdentifier id) => id._value;

        public bool Equals(RowIdentifier other) => _value == other._value;
        public override bool Equals(object obj) => obj is RowIdentifier other && Equals(other);
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.ToString();
    }

    /// <summary>
    /// The key that identifies one database row everywhere.
    /// </summary>
    public readonly struct RowUniqueIdentifier : IEquatable<RowUniqueIdentifier>
    {
        readonly string _value;

        public RowUniqueIdentifier(string value)
        {
            _value = value;
        }

        public static bool operator ==(RowUniqueIdentifier left, RowUniqueIdentifier right) => left.Equals(right);
        public static bool operator !=(RowUniqueIdentifier left, RowUniqueIdentifier right) => !left.Equals(right);

        public bool Equals(RowUniqueIdentifier other) => _value == other._value;
        public override bool Equals(object obj) => obj is RowUniqueIdentifier other && Equals(other);
        /// <summary>
        /// A default instance holds null, which hashes to 0, equals only another null-valued key,
        /// and gives null from ToString.
        /// </summary>
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public override string ToString() => _value;
    }

    public enum ServerClusterIdentifier : byte
    {
        None = 0,
    }

    /// <summary>
    /// Gives a URL for the path a request might go to.
    /// </summary>
    public delegate string UrlFunc(string path_hint);

    /// <summary>
    /// Reads and writes <see cref="ServerIdentifier"/> and <see cref="TenantIdentifier"/> as JSON
    /// numbers.
    /// </summary>
    sealed class IdentifierJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type object_type) => object_type == typeof(ServerIdentifier) || object_type == typeof(TenantIdentifier);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A ServerIdentifier reaches long through its implicit int conversion; any other value
            // is unboxed as a TenantIdentifier.
            writer.WriteValue(value is ServerIdentifier server_id ? (long)server_id : (long)(TenantIdentifier)value);
        }

        public override object ReadJson(JsonReader reader, Type object_type, object existing_value, JsonSerializer serializer)
        {
            // A JSON null reads as 0, that is ServerIdentifier.None or tenant 0. Convert.ToInt64
            // also accepts a numeric string.
            var number = reader.Value == null ? 0L : Convert.ToInt64(reader.Value);
            // The cast to object lets both branches of ?: share one type, and each result is boxed
            // as the requested id type.
            return object_type == typeof(ServerIdentifier) ? (object)(ServerIdentifier)number : (TenantIdentifier)number;
        }
    }
}
