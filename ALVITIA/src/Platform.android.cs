/*
 * Android part of the static Platform class. It holds the current activity behind a weak reference
 * and relays activity lifecycle changes as a static event. It also wraps system-service lookups,
 * API-level checks and locale changes, and it ends or restarts the process for Platform.Exit and
 * Platform.Restart. Because the reference is weak, CurrentActivity reads null before it is
 * assigned and after the activity has been collected, and Context then falls back to the
 * application context. WaitForActivityAsync combines that property with ActivityStateChanged so
 * callers can wait asynchronously until an activity exists. ActivityStateChangedEventArgs pairs
 * the activity with the state in each event.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hardware;
using Android.Hardware.Camera2;
using Android.Locations;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using ALVITIA.Logging;
using ALVITIA.Standard;
using Java.Util;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth = Android.Bluetooth;

public static partial class Platform
{
    public static partial class Android
    {
        #region Public API

        /// <summary>
        /// Gets the context of the application.
        /// </summary>
        /// <seealso cref="global::Android.App.Application.Context"/>
        public static Context AppContext => global::Android.App.Application.Context;

        /// <summary>
        /// Returns the current context of the application.
        /// </summary>
        public static Context Context => CurrentActivity ?? AppContext;

        /// <summary>
        /// Gets the current <see cref="global::Android.App.Activity"/>.
        /// </summary>
        public static global::Android.App.Activity CurrentActivity
        {
            get
            {
                // TryGetTarget fails when no activity has been set or the activity has been
                // collected. In that case null is returned even though the type is declared
                // non-nullable.
                if (!_currentActivity.TryGetTarget(out var activity)) { return null!; }
                return activity;
            }
            // SetTarget does not keep the activity alive; only other references do.
            set => _currentActivity.SetTarget(value);
        }

        /// <summary>
        /// Raised when the activity state has changed.
        /// </summary>
        public static event EventHandler<ActivityStateChangedEventArgs>? ActivityStateChanged;

        /// <summary>
        /// Do NOT use, may be removed or changed in the future.
        /// </summary>
        /// <remarks>
        /// Only public cause access from different assembly.
        /// </remarks>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public static void SendActivityStateChanged(global::Android.App.Activity activity, ActivityState ev)
        {
            // The sender is null because the event is static. With no subscribers, nothing
            // happens.
            ActivityStateChanged?.Invoke(null, new ActivityStateChangedEventArgs(activity, ev));
        }

        /// <summary>
        /// Gets a <see cref="global::Android.App.Activity"/> when it is available. If the app does currently not have an activity, it will wait until the activity becomes available (e.g. when the app comes into foreground) or the <see cref="CancellationToken"/> is canceled.
        /// </summary>
        public static async Task<global::Android.App.Activity> WaitForActivityAsync(CancellationToken cancelToken = default)
        {
            if (CurrentActivity != null) { return CurrentActivity; }

            // The task can be completed by the event, by cancellation or by the recheck below.
            // Every path uses TrySet, so the first one wins and the later attempts are ignored.
            var tcs = new TaskCompletionSource<global::Android.App.Activity>();

            var handler = new EventHandler<ActivityStateChangedEventArgs>((sender, args) =>
            {
                // Only the Created and Resumed states end the wait; events for any other state are
                // ignored.
                if (args.State == ActivityState.Created || args.State == ActivityState.Resumed)
                {
                    tcs.TrySetResult(args.Activity);
                }
            });

            try
            {
                // If the token is already canceled, Register runs the callback at once and the
                // await throws TaskCanceledException. The using block removes the registration
                // once the wait ends.
                using (cancelToken.Register(() => { tcs.TrySetCanceled(); }))
                {
                    ActivityStateChanged += handler;
                    // An activity that came between the first check and the subscription.
                    var activity = CurrentActivity;
                    if (activity != null) { tcs.TrySetResult(activity); }
                    // ConfigureAwait(false) lets the continuation run without returning to the
                    // caller's synchronization context.
                    return await tcs.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                // The handler is removed on success, cancellation or exception alike, so the
                // static event does not keep the handler and its task alive.
                ActivityStateChanged -= handler;
            }
        }

        /// <summary>
        /// Tries to return the current non-null <see cref="global::Android.App.Activity"/>.
        /// </summary>
        public static global::Android.App.Activity GetCurrentActivity(bool throw_on_null)
        {
            var activity = CurrentActivity;
            // When throw_on_null is false, a missing activity is returned as null instead of
            // throwing.
            if (throw_on_null && activity == null) { throw new NullReferenceException("The current Activity can not be detected. Ensure that you have called Init in your Activity or AndroidApplication class."); }
            return activity;
        }

        /// <summary>
        /// Returns whether the system has a feature or not.
        /// </summary>
        /// <param name="systemFeature">The system feature, must be an element of android.content.pm.PackageManager from the constants listed below each</param>
        internal static bool HasSystemFeature(string systemFeature)
        {
            foreach (var i in AppContext.PackageManager.GetSystemAvailableFeatures())
            {
                // The match is case-insensitive. An entry with a null name gives a null comparison
                // result, which is not true, so that entry is skipped.
                if (i?.Name?.Equals(systemFeature, StringComparison.OrdinalIgnoreCase) == true)
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool IsIntentSupported(Intent intent)
        {
            // Returns true when at least one activity matching the default category can handle the
            // intent.
            return AppContext.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Any();
        }

        /// <summary>
        /// These values are computed once, when the class is initialized, and are not checked
        /// again.
        /// </summary>
        internal static bool HasApiLevelN { get; } = HasApiLevel(BuildVersionCodes.N);
        internal static bool HasApiLevelNMr1 { get; } = HasApiLevel(BuildVersionCodes.NMr1);
        internal static bool HasApiLevelO { get; } = HasApiLevel(BuildVersionCodes.O);
        internal static bool HasApiLevelOMr1 { get; } = HasApiLevel(BuildVersionCodes.OMr1);
        internal static bool HasApiLevelP { get; } = HasApiLevel(BuildVersionCodes.P);
        internal static bool HasApiLevelQ { get; } = HasApiLevel(BuildVersionCodes.Q);

        /// <summary>
        /// The SDK integer is compared as an enum. For example, a device on API 28 passes the P
        /// check (28) and fails the Q check (29).
        /// </summary>
        internal static bool HasApiLevel(BuildVersionCodes versionCode) => (BuildVersionCodes)Build.VERSION.SdkInt >= versionCode;

        #endregion

        /// <summary>
        /// Each read calls GetSystemService again. The as cast yields null when the service is
        /// unavailable or has another type.
        /// </summary>
        internal static CameraManager CameraManager => AppContext.GetSystemService(Context.CameraService) as CameraManager;
        internal static ConnectivityManager ConnectivityManager => AppContext.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
        internal static Vibrator Vibrator => AppContext.GetSystemService(Context.VibratorService) as Vibrator;
        internal static WifiManager WifiManager => AppContext.GetSystemService(Context.WifiService) as WifiManager;
        internal static SensorManager SensorManager => AppContext.GetSystemService(Context.SensorService) as SensorManager;
        internal static ClipboardManager ClipboardManager => AppContext.GetSystemService(Context.ClipboardService) as ClipboardManager;
        internal static LocationManager LocationManager => AppContext.GetSystemService(Context.LocationService) as LocationManager;
        internal static PowerManager PowerManager => AppContext.GetSystemService(Context.PowerService) as PowerManager;
        internal static Bluetooth.BluetoothManager BluetoothManager => AppContext.GetSystemService(Context.BluetoothService) as Bluetooth.BluetoothManager;

        internal static Locale GetLocale()
        {
            var configuration = AppContext.Resources.Configuration;

            // From API N on, the first entry of the locale list is used; before that, the single
            // Locale property is read.
            return HasApiLevelN ? configuration.Locales.Get(0) : configuration.Locale;
        }

        internal static void SetLocale(Locale locale)
        {
            // The Java default locale is set first, then the application resources are updated, so
            // both Java formatting and resource lookup use the new locale.
            Locale.Default = locale;

            var resources = AppContext.Resources;
            var configuration = resources.Configuration;

            if (HasApiLevelN)
            {
                configuration.SetLocale(locale);
            }
            else
            {
                configuration.Locale = locale;
            }

            // Writes the changed configuration back to the application resources.
            resources.UpdateConfiguration(configuration, resources.DisplayMetrics);
        }

        #region Weak references

        /// <summary>
        /// Starts with a null target, so TryGetTarget fails until an activity is assigned.
        /// </summary>
        static WeakReference<global::Android.App.Activity> _currentActivity = new WeakReference<global::Android.App.Activity>(null!);

        #endregion

        #region Special Exit and Restart callbacks

        internal static void InternalExit()
        {
            try
            {
                // FinishAffinity closes this activity and the ones below it in its task. The
                // null-conditional skips the call when there is no activity.
                CurrentActivity?.FinishAffinity();
            }
            catch (Exception e)
            {
                // The inner try keeps a logging failure from stopping the exit.
                try { Log.Fatal($"{nameof(InternalExit)} failed: {e}"); } catch { }
            }

            Java.Lang.JavaSystem.Exit(0);
            System.Environment.Exit(0);
        }

        internal static bool InternalRestart()
        {
            try
            {
                // Builds a launch intent for the app's own package that restarts its task from its
                // base state.
                var intent = Intent.MakeRestartActivityTask(AppContext.PackageManager.GetLaunchIntentForPackage(AppContext.PackageName).Component);

                // Context already falls back to AppContext, so the second fallback only applies if
                // Context itself is null.
                var context = Context ?? AppContext;
                context?.StartActivity(intent);
            }
            catch (Exception e)
            {
                // false is returned only when logging succeeds. If Log.Fatal throws, execution
                // falls through and the process still exits.
                try { Log.Fatal($"{nameof(InternalRestart)} failed: {e}"); return false; } catch { }
            }

            // Restart of App
            Java.Lang.JavaSystem.Exit(0);
            System.Environment.Exit(0);
            return true;
        }

        #endregion
    }
}

/// <summary>
/// The constructor is internal, so only this assembly creates these arguments;
/// SendActivityStateChanged is where they are created.
/// </summary>
public class ActivityStateChangedEventArgs : EventArgs
{
    internal ActivityStateChangedEventArgs(Android.App.Activity activity, ActivityState ev)
    {
        State = ev;
        Activity = activity;
    }

    public ActivityState State { get; }
    public Android.App.Activity Activity { get; }
}
