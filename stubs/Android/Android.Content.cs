// Stand-in for the Android platform API (there is no Android workload on this machine). It is
// used so that Platform.android.cs builds and runs here.

using Android.Content.PM;
using Android.Content.Res;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Android.Content
{
    /// <summary>
    /// A context of a package, with its own package manager, resources and system services.
    /// </summary>
    public class Context
    {
        public const string CameraService = "camera";
        public const string ConnectivityService = "connectivity";
        public const string VibratorService = "vibrator";
        public const string WifiService = "wifi";
        public const string SensorService = "sensor";
        public const string ClipboardService = "clipboard";
        public const string LocationService = "location";
        public const string PowerService = "power";
        public const string BluetoothService = "bluetooth";

        /// <summary>
        /// Creates a context for the package named after the entry assembly ("app" if there is
        /// none).
        /// </summary>
        public Context() : this(DefaultPackageName())
        {
        }

        /// <summary>
        /// Creates a context for the given package.
        /// </summary>
        public Context(string package_name)
        {
            PackageName = package_name;
            PackageManager = new PackageManager();
            Resources = new Resources();
        }

        public PackageManager PackageManager { get; }
        public string PackageName { get; }
        public Resources Resources { get; }

        /// <summary>
        /// The services GetSystemService returns, by service name. Empty at first.
        /// </summary>
        public Dictionary<string, object> SystemServices { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Every intent passed to StartActivity, in order.
        /// </summary>
        public List<Intent> StartedActivities { get; } = new List<Intent>();

        /// <summary>
        /// Returns the entry of SystemServices for the name, or null.
        /// </summary>
        public object GetSystemService(string name)
        {
            if (name == null) { return null; }
            return SystemServices.TryGetValue(name, out var service) ? service : null;
        }

        /// <summary>
        /// Records the intent in StartedActivities and writes one line to the console.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            StartedActivities.Add(intent);
            Console.WriteLine($"[android stand-in] StartActivity {intent}");
        }

        static string DefaultPackageName()
        {
            var package_name = Assembly.GetEntryAssembly()?.GetName().Name;
            return string.IsNullOrEmpty(package_name) ? "app" : package_name;
        }
    }

    /// <summary>
    /// An action, optionally aimed at one component.
    /// </summary>
    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public ComponentName Component { get; set; }

        /// <summary>
        /// Returns a MAIN intent for the given component.
        /// </summary>
        public static Intent MakeRestartActivityTask(ComponentName main_activity)
        {
            return new Intent(ActionMain) { Component = main_activity };
        }

        public override string ToString()
        {
            return Component == null ? $"Intent {{ act={Action} }}" : $"Intent {{ act={Action} cmp={Component} }}";
        }
    }

    /// <summary>
    /// Names one class of one package.
    /// </summary>
    public class ComponentName
    {
        public ComponentName(string package_name, string class_name)
        {
            PackageName = package_name;
            ClassName = class_name;
        }

        public string PackageName { get; }
        public string ClassName { get; }

        public override string ToString()
        {
            return $"{PackageName}/{ClassName}";
        }
    }

    /// <summary>
    /// The clipboard service; it has no members here.
    /// </summary>
    public class ClipboardManager
    {
    }
}
