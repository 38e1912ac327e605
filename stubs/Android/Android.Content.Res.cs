// Stand-in for the Android platform API (there is no Android workload on this machine). It is
// used so that Platform.android.cs builds and runs here.

using Android.OS;
using Android.Util;
using Java.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// The resources of a context, holding its current configuration.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// The live configuration; changing it changes the resources.
        /// </summary>
        public Configuration Configuration { get; private set; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>
        /// Makes the given configuration the resources' configuration. A null configuration and
        /// the metrics are ignored.
        /// </summary>
        public void UpdateConfiguration(Configuration configuration, DisplayMetrics metrics)
        {
            if (configuration != null) { Configuration = configuration; }
        }
    }

    /// <summary>
    /// A configuration with one locale; Locale and Locales show the same one.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Starts as the Java default locale at the time the configuration is created.
        /// </summary>
        public Locale Locale { get; set; } = Locale.Default;

        /// <summary>
        /// A list that holds only Locale.
        /// </summary>
        public LocaleList Locales => new LocaleList(Locale);

        public void SetLocale(Locale locale)
        {
            Locale = locale;
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// Display metrics; they have no members here.
    /// </summary>
    public class DisplayMetrics
    {
    }
}
