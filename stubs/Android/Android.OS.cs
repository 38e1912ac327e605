// Stand-in for the Android platform API (there is no Android workload on this machine). It is
// used so that Platform.android.cs builds and runs here.

using Java.Util;

namespace Android.OS
{
    /// <summary>
    /// Information about the build of the device.
    /// </summary>
    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The API level of the device. Platform.android.cs reads it once, when its type is
            /// initialised, so set it before that.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;
        }
    }

    public enum BuildVersionCodes
    {
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
    }

    /// <summary>
    /// An ordered list of locales.
    /// </summary>
    public class LocaleList
    {
        readonly Locale[] _locales;

        public LocaleList(params Locale[] locales)
        {
            _locales = locales ?? new Locale[0];
        }

        /// <summary>
        /// Returns the locale at the index, or null if the index is out of range.
        /// </summary>
        public Locale Get(int index)
        {
            return index >= 0 && index < _locales.Length ? _locales[index] : null;
        }
    }

    /// <summary>
    /// The vibrator service; it has no members here.
    /// </summary>
    public class Vibrator
    {
    }

    /// <summary>
    /// The power service; it has no members here.
    /// </summary>
    public class PowerManager
    {
    }
}
