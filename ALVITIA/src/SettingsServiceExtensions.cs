/*
 * Returns one settings object per wrapper id and caches it in an immutable dictionary, which is
 * replaced whenever a new id is added. Modify reads a value, lets the callback change it by
 * reference, and writes it back only when the callback returns true.
 */
using ALVITIA.Standard;
using ALVITIA.Standard.Services;
using System.Collections.Immutable;

public static class SettingsServiceExtensions
{
    static ImmutableDictionary<WrapperIdentifier, ISettings> _instances = ImmutableDictionary<WrapperIdentifier, ISettings>.Empty;

    public static ISettings Settings(this Wrapper wrapper)
    {
        if (_instances.TryGetValue(wrapper.Id, out var result))
        {
            return result;
        }

        result = new SettingsImpl(wrapper);
        _instances = _instances.SetItem(wrapper.Id, result);
        return result;
    }

    public static void Modify(this ISettings settings, SettingsKey key, SettingsModifyValueFunc func)
    {
        var current = settings.Get(key);

        if (func.Invoke(ref current))
        {
            settings.Set(key, current);
        }
    }
}
