/*
 * A string key in which every comparison goes through the cast to string, and that cast turns a
 * null inner value into empty text. So default(OptionKey), new OptionKey(null) and Empty are
 * equal, hash alike and sort first. Ids become keys through their numeric text, a server id as a
 * long and a cluster id as a byte, so id 7 gives key "7".
 */
using System;
using ALVITIA.Standard;
using Newtonsoft.Json;

/// <summary>
/// The key of an <see cref="Option"/>. Null and empty text are the same empty key; JSON holds the
/// key as its string.
/// </summary>
[JsonConverter(typeof(OptionKeyJsonConverter))]
public readonly struct OptionKey : IEquatable<OptionKey>, IComparable<OptionKey>, IComparable
{
    public static readonly OptionKey Empty = new OptionKey(string.Empty);

    readonly string _key;

    public OptionKey(string key)
    {
        _key = key;
    }

    public bool IsEmpty => string.IsNullOrEmpty(_key);

    public static implicit operator OptionKey(string key) => new OptionKey(key);
    public static implicit operator string(OptionKey key) => key._key ?? string.Empty;
    public static explicit operator OptionKey(ServerIdentifier id) => new OptionKey(((long)id).ToString());
    public static explicit operator OptionKey(ServerClusterIdentifier id) => new OptionKey(((byte)id).ToString());

    public bool Equals(OptionKey other) => (string)this == (string)other;
    public override bool Equals(object obj) => obj is OptionKey other && Equals(other);
    /// <summary>
    /// Hashes the null-to-empty text so that equal keys hash alike.
    /// </summary>
    public override int GetHashCode() => ((string)this).GetHashCode();

    /// <summary>
    /// The comparison is ordinal, so "B" sorts before "a" and "10" before "9".
    /// </summary>
    public int CompareTo(OptionKey other) => string.CompareOrdinal(this, other);

    /// <summary>
    /// Compares with another key, the key of an <see cref="Option"/>, or a string.
    /// </summary>
    public int CompareTo(object obj)
    {
        switch (obj)
        {
            case OptionKey key: return CompareTo(key);
            case Option option: return CompareTo(option.Key);
            // Any other object, including null, goes through the as cast; a non-string becomes an
            // empty key and so compares equal to Empty.
            default: return CompareTo(new OptionKey(obj as string));
        }
    }

    public override string ToString() => this;

    sealed class OptionKeyJsonConverter : JsonConverter<OptionKey>
    {
        public override void WriteJson(JsonWriter writer, OptionKey value, JsonSerializer serializer)
        {
            writer.WriteValue((string)value);
        }

        public override OptionKey ReadJson(JsonReader reader, Type object_type, OptionKey existing_value, bool has_existing_value, JsonSerializer serializer)
        {
            // A JSON null gives a null inner value, which the key treats as empty; a number token
            // becomes its text, so 7 reads as "7".
            return new OptionKey(reader.Value?.ToString());
        }
    }
}
