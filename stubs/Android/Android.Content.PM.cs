// Stand-in for the Android platform API (there is no Android workload on this machine). It is
// used so that Platform.android.cs builds and runs here.

using Android.Content;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content.PM
{
    /// <summary>
    /// Answers from the features and activities a caller has put in its lists.
    /// </summary>
    public class PackageManager
    {
        /// <summary>
        /// The features the device has. Empty at first.
        /// </summary>
        public List<FeatureInfo> SystemAvailableFeatures { get; } = new List<FeatureInfo>();

        /// <summary>
        /// The installed activities, of any package. Empty at first.
        /// </summary>
        public List<ResolveInfo> Activities { get; } = new List<ResolveInfo>();

        /// <summary>
        /// Returns a copy of SystemAvailableFeatures.
        /// </summary>
        public FeatureInfo[] GetSystemAvailableFeatures()
        {
            return SystemAvailableFeatures.ToArray();
        }

        /// <summary>
        /// Returns the activities whose action equals the intent's action. The flags are ignored.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            ArgumentNullException.ThrowIfNull(intent);
            return Activities.Where(activity => activity != null && activity.Action == intent.Action).ToList();
        }

        /// <summary>
        /// Returns a new MAIN intent for the first MAIN activity of the package, or null if the
        /// package has none.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string package_name)
        {
            foreach (var activity in Activities)
            {
                if (activity?.Action == Intent.ActionMain && activity.Component?.PackageName == package_name)
                {
                    return new Intent(Intent.ActionMain) { Component = activity.Component };
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A device feature, known by name.
    /// </summary>
    public class FeatureInfo
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// An installed activity and the action it handles.
    /// </summary>
    public class ResolveInfo
    {
        public ResolveInfo(string action, ComponentName component)
        {
            Action = action;
            Component = component;
        }

        public string Action { get; }
        public ComponentName Component { get; }
    }

    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 65536,
    }
}
