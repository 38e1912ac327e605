// Stand-in for the Android platform API (there is no Android workload on this machine). It is
// used so that Platform.android.cs builds and runs here.

using System;
using System.Globalization;

namespace Java.Util
{
    /// <summary>
    /// A language with an optional country. The language is kept in lower case and the country
    /// in upper case.
    /// </summary>
    public class Locale
    {
        public Locale(string language, string country = "")
        {
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
        }

        public string Language { get; }
        public string Country { get; }

        /// <summary>
        /// The default locale of the process. Starts from the current culture ("en" if it has no
        /// language).
        /// </summary>
        public static Locale Default { get; set; } = FromCulture(CultureInfo.CurrentCulture);

        /// <summary>
        /// Gives "en_US", or just "en" when there is no country.
        /// </summary>
        public override string ToString()
        {
            return Country.Length == 0 ? Language : Language + "_" + Country;
        }

        static Locale FromCulture(CultureInfo culture)
        {
            if (culture == null || string.IsNullOrEmpty(culture.Name)) { return new Locale("en"); }

            var country = "";
            if (!culture.IsNeutralCulture)
            {
                try { country = new RegionInfo(culture.Name).TwoLetterISORegionName; }
                catch (ArgumentException) { }
            }
            return new Locale(culture.TwoLetterISOLanguageName, country);
        }
    }
}

namespace Java.Lang
{
    public static class JavaSystem
    {
        /// <summary>
        /// Ends the process with the given exit code.
        /// </summary>
        public static void Exit(int status)
        {
            Environment.Exit(status);
        }
    }
}
