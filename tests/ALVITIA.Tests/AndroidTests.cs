/*
 * Tests Platform.Android against the Android API types. Each test runs with a new Context
 * installed as Application.Context. Dispose puts back that context, the default locale and the SDK
 * level, and clears the current activity, because all of these are static and shared between
 * tests. The tests cover the fallback from activity to application context, activity state events
 * and WaitForActivityAsync, lookups of features, intents, API level and system services,
 * SetLocale, and exit and restart in a child process.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Activity = Android.App.Activity;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Camera2;
using Android.OS;
using Java.Util;
using Xunit;

namespace ALVITIA.Tests
{
    // Each test gets a fresh application context; Dispose restores what the tests change.
    public class AndroidTests : TestBase
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so these capture the static values
        /// from before this test replaces Application.Context.
        /// </summary>
        readonly Context _saved_context = Application.Context;
        readonly Locale _saved_locale = Locale.Default;
        readonly BuildVersionCodes _saved_sdk = Build.VERSION.SdkInt;
        readonly Context _context = new Context("tests.app");

        public AndroidTests()
        {
            Application.Context = _context;
        }

        public override void Dispose()
        {
            Application.Context = _saved_context;
            // Cleared rather than restored, because no earlier value is kept.
            Platform.Android.CurrentActivity = null;
            Locale.Default = _saved_locale;
            Build.VERSION.SdkInt = _saved_sdk;
            base.Dispose();
        }

        [Fact]
        public void Context_falls_back_to_the_app_context_without_an_activity()
        {
            // With no current activity, both properties give the application context.
            // GetCurrentActivity(false) gives null, and GetCurrentActivity(true) throws
            // NullReferenceException.
            Assert.Same(_context, Platform.Android.AppContext);
            Assert.Same(_context, Platform.Android.Context);
            Assert.Null(Platform.Android.GetCurrentActivity(false));
            Assert.Throws<NullReferenceException>(() => Platform.Android.GetCurrentActivity(true));

            // Once an activity is current, Context prefers it to the application context.
            var activity = new Activity();
            Platform.Android.CurrentActivity = activity;
            Assert.Same(activity, Platform.Android.CurrentActivity);
            Assert.Same(activity, Platform.Android.Context);
            Assert.Same(activity, Platform.Android.GetCurrentActivity(true));
        }

        [Fact]
        public async Task Activity_events_feed_WaitForActivityAsync()
        {
            ActivityStateChangedEventArgs seen = null;
            EventHandler<ActivityStateChangedEventArgs> handler = (s, e) => seen = e;
            Platform.Android.ActivityStateChanged += handler;
            var paused = new Activity();
            Platform.Android.SendActivityStateChanged(paused, ActivityState.Paused);
            // Detached at once, so the later state changes in this test cannot overwrite seen.
            Platform.Android.ActivityStateChanged -= handler;
            Assert.Same(paused, seen.Activity);
            Assert.Equal(ActivityState.Paused, seen.State);

            // No activity is current here, so the wait stays pending through a Paused event and
            // completes with the activity of the next Resumed event. WaitAsync bounds the await at
            // five seconds.
            var wait = Platform.Android.WaitForActivityAsync();
            Platform.Android.SendActivityStateChanged(paused, ActivityState.Paused);
            Assert.False(wait.IsCompleted);
            var resumed = new Activity();
            Platform.Android.SendActivityStateChanged(resumed, ActivityState.Resumed);
            Assert.Same(resumed, await wait.WaitAsync(TimeSpan.FromSeconds(5)));

            using (var cancel = new CancellationTokenSource())
            {
                var cancelled = Platform.Android.WaitForActivityAsync(cancel.Token);
                // Cancelling the token ends the pending wait with an OperationCanceledException or
                // a subclass, hence ThrowsAnyAsync.
                cancel.Cancel();
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
            }

            Platform.Android.CurrentActivity = resumed;
            // With an activity already current, the task comes back completed and needs no event.
            var at_once = Platform.Android.WaitForActivityAsync();
            Assert.True(at_once.IsCompletedSuccessfully);
            Assert.Same(resumed, await at_once);
        }

        [Fact]
        public void Features_intents_api_level_and_services()
        {
            _context.PackageManager.SystemAvailableFeatures.Add(new FeatureInfo { Name = "android.hardware.camera" });
            // Feature names match without regard to case: the registered android.hardware.camera
            // is found as ANDROID.hardware.Camera.
            Assert.True(Platform.Android.HasSystemFeature("ANDROID.hardware.Camera"));
            Assert.False(Platform.Android.HasSystemFeature("android.hardware.nfc"));

            _context.PackageManager.Activities.Add(new ResolveInfo("action.VIEW", new ComponentName("tests.app", "Viewer")));
            // An intent counts as supported when the package manager lists an activity for its
            // action.
            Assert.True(Platform.Android.IsIntentSupported(new Intent("action.VIEW")));
            Assert.False(Platform.Android.IsIntentSupported(new Intent("action.EDIT")));

            Build.VERSION.SdkInt = BuildVersionCodes.P;
            // With SdkInt at P (28), HasApiLevel accepts P and rejects the higher Q (29).
            Assert.True(Platform.Android.HasApiLevel(BuildVersionCodes.P));
            Assert.False(Platform.Android.HasApiLevel(BuildVersionCodes.Q));

            var camera = new CameraManager();
            _context.SystemServices[Context.CameraService] = camera;
            // An entry of the wrong type reads as null, as does a service that was never
            // registered (PowerManager).
            _context.SystemServices[Context.VibratorService] = "not a vibrator";
            Assert.Same(camera, Platform.Android.CameraManager);
            Assert.Null(Platform.Android.Vibrator);
            Assert.Null(Platform.Android.PowerManager);
        }

        [Fact]
        public void SetLocale_changes_the_configuration_and_the_default()
        {
            var locale = new Locale("de", "at");
            // Locale upper-cases the country to AT, and SetLocale puts this same instance into the
            // resource configuration and into Locale.Default.
            Platform.Android.SetLocale(locale);
            Assert.Same(locale, Platform.Android.GetLocale());
            Assert.Same(locale, _context.Resources.Configuration.Locale);
            Assert.Same(locale, Locale.Default);
        }

        [Theory]
        [InlineData("exit", false)]
        [InlineData("restart", true)]
        public void Exit_and_restart_end_the_example_with_code_0(string mode, bool restarts)
        {
            // Runs in a separate process because the example ends the process it runs in.
            // DOTNET_HOST_PATH names the dotnet host running the tests, with dotnet from the path
            // as the fallback.
            var start = new System.Diagnostics.ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Example.dll"), Folder, mode },
                RedirectStandardOutput = true,
            };
            using var process = System.Diagnostics.Process.Start(start);
            // Output is read to the end before waiting, so a full pipe cannot stall the child.
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(0, process.ExitCode);
            Assert.Contains("greeting = hello", output);
            // Only restart mode may print the StartActivity line for the MAIN intent of
            // Example.MainActivity.
            Assert.Equal(restarts, output.Contains("[android stand-in] StartActivity Intent { act=android.intent.action.MAIN cmp=Example/Example.MainActivity }"));
        }
    }
}
