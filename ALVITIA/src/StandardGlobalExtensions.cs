using System;
using ALVITIA.Standard.Services;

public static class StandardGlobalExtensions
{
    /// <summary>
    /// The text translated by the latest wrapper's <see cref="ITranslationService"/> when it can
    /// translate it, else the text unchanged.
    /// </summary>
    public static string Translate(this string text)
    {
        var service = Wrappers.LatestInstance?.TryGet<ITranslationService>();
        return service != null && service.CanTranslate(text) ? service.Translate(text) : text;
    }

    public static double Clamp(this double value, double min, double max) => Math.Clamp(value, min, max);
}
