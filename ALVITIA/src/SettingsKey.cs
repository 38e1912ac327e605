/// <summary>
/// The name under which a setting is stored.
/// </summary>
public readonly struct SettingsKey
{
    readonly string _key;

    public SettingsKey(string key)
    {
        _key = key;
    }

    public string Key => _key ?? string.Empty;

    public static implicit operator SettingsKey(string key) => new SettingsKey(key);
    public static implicit operator string(SettingsKey key) => key.Key;

    public override string ToString() => Key;
}
