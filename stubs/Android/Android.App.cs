// Stand-in for the Android platform API (there is no Android workload on this machine). It is
// used so that Platform.android.cs builds and runs here.

using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>
    /// Holds the application context.
    /// </summary>
    public class Application
    {
        /// <summary>
        /// The application context. By default it belongs to a package named after the entry
        /// assembly, and that package has one launch activity installed.
        /// </summary>
        public static Context Context { get; set; } = CreateDefaultContext();

        static Context CreateDefaultContext()
        {
            var context = new Context();
            var main_activity = new ComponentName(context.PackageName, context.PackageName + ".MainActivity");
            context.PackageManager.Activities.Add(new ResolveInfo(Intent.ActionMain, main_activity));
            return context;
        }
    }

    /// <summary>
    /// An activity, which is a context of its own.
    /// </summary>
    public class Activity : Context
    {
        /// <summary>
        /// True once FinishAffinity has been called.
        /// </summary>
        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Marks this activity as finishing.
        /// </summary>
        public void FinishAffinity()
        {
            IsFinishing = true;
        }
    }
}
