/*
 * Represents a selectable entry that has an OptionKey and a title, and only the key and title are
 * serialized to JSON. Equality, hashing, ordering and the == operator all compare only Key, so two
 * options with the same key and different titles are equal. The factory methods build options from
 * strings, colors or lookup tables: they pass the title through Translate and return EmptyOption
 * when no key is given. Extra values can be attached in a parameter dictionary, keyed by type name
 * or settings key, that is created on first use; Clone copies its entries.
 */
using ALVITIA.Collections;
using ALVITIA.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

[JsonObject(MemberSerialization.OptIn)]
public class Option : Item, IEquatable<Option>, IComparable<Option>, IComparable
{
    public static readonly string SPECIAL_ID_NEW = "NEW";
    public static readonly string SPECIAL_ID_OTHER = "OTHER";

    public static string EmptyTitle => "#please select".Translate();
    public static string EmptyTitleForLabel => "#please select".Translate();
    public static string EmptyTitleForList => "#empty option in list".Translate();

    /// <summary>
    /// Each read builds a new instance, so a caller that changes the returned option does not
    /// affect other callers.
    /// </summary>
    public static Option EmptyOption => new Option { Title = EmptyTitle, Key = OptionKey.Empty };
    public bool IsEmpty => Key.IsEmpty;

    public bool IsNewEntry => Key == SPECIAL_ID_NEW;
    public bool IsOtherEntry => Key == SPECIAL_ID_OTHER;

    [JsonProperty("key")]
    public OptionKey Key { get; set; }
    [JsonProperty("title")]
    public string Title { get; set; }

    public override ItemSearchability IsSearchable { get; set; } = ItemSearchability.SEARCHABLE;

    public Option()
    {
        this.Key = OptionKey.Empty;
        this.Title = string.Empty;
    }

    #region Code behind

    public override int Index { get; set; }

    /// <summary>
    /// The getter returns the option itself. The setter only logs a fatal message and discards the
    /// value.
    /// </summary>
    public override object Payload
    {
        get => this;
        protected set => Log.Fatal($"This should never be called. {Environment.StackTrace}");
    }

    /// <summary>
    /// The option is already an option, so the parameters are ignored and the same instance is
    /// returned.
    /// </summary>
    public override Option ToOption(OptionConversionParameters p) => this;

    public PortableColor Color { get; set; }
    public string Extra_ImagePath { get; set; }

    /// <summary>
    /// Lazy delays creating the dictionary until Params is first read, so options that never carry
    /// parameters do not allocate one.
    /// </summary>
    private Lazy<DefaultDictionary<string, object>> _lazyParams = new Lazy<DefaultDictionary<string, object>>(() => new DefaultDictionary<string, object>());
    public DefaultDictionary<string, object> Params => this._lazyParams.Value;

    /// <summary>
    /// The key is the type's short name without its namespace, so SetParam&lt;string&gt;(x) stores
    /// the value under "String".
    /// </summary>
    public override void SetParam<T>(T o) => this.Params[typeof(T).Name] = o;
    public override void SetParam<T>(SettingsKey key, T o) => this.Params[key] = o;

    /// <summary>
    /// These return this so that parameters can be chained onto a factory call.
    /// </summary>
    public Option WithParam<T>(T o) { this.SetParam<T>(o); return this; }
    public Option WithParam(SettingsKey key, object o) { this[key] = o; return this; }

    /// <summary>
    /// This is a hard cast, so a stored value of another type throws. The SettingsKey overload
    /// instead returns default when the type does not match.
    /// </summary>
    public override T GetParam<T>()
    {
        if (this.Params.TryGetValue(typeof(T).Name, out object param))
        {
            return (T)param;
        }

        return default;
    }

    public override T GetParam<T>(SettingsKey key)
    {
        if (this.Params.TryGetValue(key, out object param) && param is T obj)
        {
            return obj;
        }

        return default;
    }

    public object this[string key]
    {
        get => this.Params.Get(key);
        set => this.Params[key] = value;
    }

    /// <summary>
    /// The rank is the term's length when the lowercased label contains the term, and 0 otherwise.
    /// For example, title "Red" with key "R1" gives the label "redr1": the term "red" ranks 3 and
    /// "blue" ranks 0. The term itself is not lowercased, so a term with uppercase letters never
    /// matches.
    /// </summary>
    private long _searchRankingInternal(string search_term, SearchOptions search_options)
    {
        // The label is cached on the first search, so later changes to Title or Key are not seen
        // by searches.
        if (this._lowerSearchLabel == null)
        {
            this._lowerSearchLabel = this._getSearchLabel().ToLower() ?? string.Empty;
        }

        return this._lowerSearchLabel.Contains(search_term) ? search_term.Length : 0;
    }

    protected virtual string _getSearchLabel() => this.Title + (string)this.Key;

    protected override long _searchRanking(string search_term, SearchOptions search_options) => this._searchRankingInternal(search_term, search_options);

    private string? _lowerSearchLabel;

    #endregion

    #region Conversions

    public override string ToString() => this.Title;

    /// <summary>
    /// The key keeps the untranslated input and only the title is translated, so the key stays the
    /// same in every language. A null name gives an empty key and an empty title.
    /// </summary>
    public static Option FromString(string name)
    {
        var new_title = name ?? string.Empty;
        new_title = new_title.Translate();
        return new Option { Title = new_title ?? string.Empty, Key = name ?? string.Empty }; // SPECIAL TREATMENT: Value instead of Title
    }

    public static Option From(OptionKey key, string title)
    {
        var new_title = title ?? string.Empty;
        new_title = new_title.Translate();
        return new Option { Title = new_title ?? string.Empty, Key = key };
    }

    /// <summary>
    /// The key is the color's hex text, such as "#FF0000" for opaque red, so alpha is not part of
    /// the key. If Translate returns null, the hex text is used as the title.
    /// </summary>
    public static Option From(PortableColor color, string colorname)
    {
        var new_title = colorname.Translate();
        return new Option { Color = color, Title = new_title ?? color.ToString(), Key = color?.ToString() ?? string.Empty }; // SPECIAL TREATMENT: Value instead of Title
    }

    /// <summary>
    /// A blank key gives EmptyOption. The key "0" gives EmptyOption when the mapping lacks it. Any
    /// other missing key becomes its own title: for example, an absent "7" gives an option titled
    /// Translate("7").
    /// </summary>
    public static Option FromMapping(OptionKey key, IReadOnlyDictionary<OptionKey, string> mapping)
    {
        var keyName = (string)key;

        if (string.IsNullOrWhiteSpace(keyName))
        {
            return EmptyOption;
        }
        else if (keyName == "0")
        {
            return mapping.TryGetValue(key, out var title) ? From(key, title) : EmptyOption;
        }
        else
        {
            return mapping.TryGetValue(key, out var title) ? From(key, title) : From(key, keyName);
        }
    }

    /// <summary>
    /// Returns an option from a pre-existing option collection based on the given key value. Returns EmptyOption if no result
    /// </summary>
    public static Option FromMapping(OptionKey key, IReadOnlyList<Option> mapping)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return EmptyOption;
        }

        // This returns the list's own instance rather than a copy. If several entries share the
        // key, the first one wins.
        return mapping.FirstOrDefault(o => o.Key == key) ?? EmptyOption;
    }

    #endregion

    #region IEquatable, IComparable

    public bool Equals(Option? other)
    {
        if (other == null) { return false; }
        return this.Key == other.Key;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Option);
    }

    public override int GetHashCode() => this.Key.GetHashCode();

    /// <summary>
    /// The null-forgiving operator means a null other throws NullReferenceException.
    /// </summary>
    int IComparable<Option>.CompareTo(Option? other) => this.Key.CompareTo(other!.Key);
    int IComparable.CompareTo(object? obj) => this.Key.CompareTo(obj);

    /// <summary>
    /// Two nulls are equal. Otherwise the comparison falls through to the key-based Equals.
    /// </summary>
    public static bool operator ==(Option? left, Option? right)
    {
        if (left is null) { return right is null; }
        return left.Equals(right);
    }

    public static bool operator !=(Option? left, Option? right)
    {
        return !(left == right);
    }

    #endregion

    #region Clone

    /// <summary>
    /// Key, title, index, color and each parameter entry are copied, and the parameter values
    /// themselves are shared with the original. Extra_ImagePath stays null, and the cached search
    /// label is rebuilt on the first search.
    /// </summary>
    public Option Clone()
    {
        var option = new Option
        {
            Key = this.Key,
            Title = this.Title,
            Index = this.Index,
            Color = this.Color
        };

        foreach (var (itemKey, itemValue) in this.Params)
        {
            option[itemKey] = itemValue;
        }

        return option;
    }

    #endregion
}
