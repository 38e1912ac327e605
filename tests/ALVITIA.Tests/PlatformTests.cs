/*
 * Tests the process-wide Platform state: detection of runtime, operating system and user
 * interface, the explicit setters, the formatted report, hardware, authentication and application
 * details, thread names, and StoragePathService directories. The expected detection result is .NET
 * Core on Linux in a console. Platform is static, so Dispose puts hardware and detection back
 * before the wrappers are shut down. WithHome points HOME at "/h" and restores it afterwards, so
 * the Linux paths can be checked against H.
 */
using System;
using System.IO;
using System.Threading;
using ALVITIA.Standard.Services;
using Xunit;
using static System.Environment;
using OS = OperatingSystem;
using RF = RuntimeFramework;
using UI = UserInterface;

namespace ALVITIA.Tests;

public sealed class PlatformTests : TestBase
{
    /// <summary>
    /// Each test may replace hardware or the detected values, and these live in static state. They
    /// are reset here so that the next test starts from empty hardware and fresh detection.
    /// base.Dispose then shuts down the wrappers and deletes the folder.
    /// </summary>
    public override void Dispose()
    {
        Platform.SetHardware(HardwareInfo.CreateEmpty());
        Platform.ForceAutoDetect();
        base.Dispose();
    }

    /// <summary>
    /// The expected Linux base directory when HOME is "/h": the home path plus ".apps/DATA".
    /// </summary>
    const string H = "/h/.apps/DATA";

    /// <summary>
    /// Clearing all three values makes the next read detect them again, unless a test sets one
    /// explicitly in between.
    /// </summary>
    static void Unset()
    {
        Platform.SetRuntimeFramework(null);
        Platform.SetOperatingSystem(null);
        Platform.SetUserInterface(null);
    }

    static (RF, OS, UI) Current => (Platform.RuntimeFramework, Platform.OperatingSystem, Platform.UserInterface);

    [Fact]
    public void DetectionAndSetters()
    {
        Unset();
        Assert.Equal((RF.NETCore, OS.Linux, UI.Console), Current);
        // Is takes a flag set and holds when the current value is in it. The empty set (OS)0 never
        // matches.
        Assert.True(Platform.Is(OS.Linux | OS.Windows));
        Assert.False(Platform.Is((OS)0));
        Assert.True(Platform.IsNot(OS.Windows) && Platform.Is(RF.NETCore) && Platform.IsNot(UI.Browser));
        Platform.SetRuntimeFramework(new RuntimeFrameworkInfo(RF.Mono, "m"));
        Platform.SetOperatingSystem(new OperatingSystemInfo(OS.Windows, "w"));
        Platform.SetUserInterface(new UserInterfaceInfo(UI.Browser));
        // AutoDetect keeps values that were set explicitly (Mono, Windows, Browser).
        // ForceAutoDetect overwrites them with the detected ones.
        Platform.AutoDetect();
        Assert.Equal((RF.Mono, OS.Windows, UI.Browser), Current);
        Platform.ForceAutoDetect();
        Assert.Equal((RF.NETCore, OS.Linux, UI.Console), Current);
        // A combined flag value such as Mono | NETCore has no single name and is reported as an
        // unknown runtime.
        Assert.Equal(("unknown operating system", "Linux", ".NET Core", "unknown .NET runtime", "Console"), (OS.None.ToFriendlyString(),
            OS.Linux.ToFriendlyString(), RF.NETCore.ToFriendlyString(), (RF.Mono | RF.NETCore).ToFriendlyString(), UI.Console.ToFriendlyString()));
    }

    [Fact]
    public void FormattedLinesWithoutDetection()
    {
        var w = NewWrapper();
        var s = w.Settings();
        // The graphics line is built from these wrapper settings, in vendor, renderer, version,
        // texturesize order.
        s.Set(StandardSettings.HardwareGraphicsVendor, "NV");
        s.Set(StandardSettings.HardwareGraphicsRenderer, "R1");
        s.Set(StandardSettings.HardwareGraphicsVersion, "3.2");
        s.Set(StandardSettings.HardwareGraphicsTextureSize, "4096");
        Platform.SetHardware(new HardwareInfo("Acme", "M1"));
        Unset();
        Platform.SetOperatingSystem(new OperatingSystemInfo(OS.Windows, "Win 11"));
        // After Unset, only the operating system was set, so the runtime and UI lines stay blank.
        // The OS line shows the enum name with the description in parentheses.
        var expected = new[] { "Platform:", "  RuntimePlatform:     ", "  OperatingSystem:     Windows (Win 11)", "  UserInterface:       ",
            "  Hardware:            Acme M1", "  Hardware (Graphics): vendor=NV, renderer=R1, version=3.2, texturesize=4096" };
        Assert.Equal(expected, Platform.ToFormattedLines(w));
        // A second call gives the same lines, so formatting neither detects nor changes Platform
        // state. Detection fills the runtime line only after AutoDetect.
        Assert.Equal(expected, Platform.ToFormattedLines(w));
        Platform.AutoDetect();
        Assert.StartsWith("  RuntimePlatform:     .NET Core (", Platform.ToFormattedLines(w)[1]);
    }

    [Fact]
    public void HardwareAuthenticationApplication()
    {
        // Hardware starts as two empty strings, the state Dispose restores.
        Assert.Equal(("", ""), (Platform.HardwareDetails.Manufacturer, Platform.HardwareDetails.ModelCode));
        Platform.SetHardware(new HardwareInfo("Acme", "M1"));
        Assert.Equal(("Acme", "M1"), (Platform.HardwareDetails.Manufacturer, Platform.HardwareDetails.ModelCode));
        var (w1, w2) = (NewWrapper(), NewWrapper());
        var a = new AuthenticationInfo(w1);
        Platform.SetAuthentication(new AuthenticationInfo(w1));
        // Setting authentication twice for w1 keeps the later object. w2 never had one set, yet it
        // reports details bound to itself.
        Platform.SetAuthentication(a);
        Assert.Same(a, w1.AuthenticationDetails);
        Assert.Same(w2, w2.AuthenticationDetails.Wrapper);
        // ApplicationDetails is the TestApp instance that TestBase registered.
        Assert.Same(App, Platform.ApplicationDetails);
    }

    [Fact]
    public void ThreadNamesAndDataDirectory()
    {
        string first = null, second = null;
        // A fresh thread is used so that the name it sets cannot change the test runner's thread.
        var t = new Thread(() =>
        {
            first = Platform.GetThreadName();
            Platform.SetThreadName("worker");
            Platform.SetThreadName(null);
            second = Platform.GetThreadName();
        });
        t.Start();
        t.Join();
        // An unnamed thread reports "Thread-" plus its managed id. SetThreadName(null) leaves the
        // earlier "worker" in place.
        Assert.Equal(($"Thread-{t.ManagedThreadId}", "worker"), (first, second));
        Assert.NotEqual("worker", Platform.GetThreadName());
        Assert.Equal(Path.Combine(GetFolderPath(SpecialFolder.UserProfile), ".apps", "LOGS"), Platform.GetInternalDataDirectory());
    }

    // HOME=/h and a wrapper whose internal base is not overridden.
    void WithHome(Action<StoragePathService> test)
    {
        // A plain Wrapper is used instead of NewWrapper so the internal base is not redirected to
        // Folder. It is not tracked by TestBase, so it is shut down here, and HOME is restored
        // even when an assertion fails.
        var home = GetEnvironmentVariable("HOME");
        SetEnvironmentVariable("HOME", "/h");
        Platform.ForceAutoDetect();
        var w = new Wrapper();
        try { test(w.Get<StoragePathService>()); }
        finally
        {
            w.Shutdown();
            SetEnvironmentVariable("HOME", home);
        }
    }

    [Fact]
    public void StoragePaths() => WithHome(sp =>
    {
        // The app directory is the base plus "syvonex/scan". The ESR flag appends "_esr", a
        // session name adds "session/<name>", and an empty name removes it again.
        Assert.Equal(H + "/syvonex/scan", sp.GetInternalAppDirectory());
        App.IsExtendedSupportRelease = true;
        Assert.Equal(H + "/syvonex/scan_esr", sp.GetInternalAppDirectory());
        App.IsExtendedSupportRelease = false;
        sp.SetSessionDirectoryName("abc");
        Assert.Equal(H + "/syvonex/scan/session/abc", sp.GetInternalAppDirectory());
        sp.SetSessionDirectoryName("");
        sp.SetInternalBaseDirectory("/i");
        sp.SetExternalBaseDirectory(() => "/e");
        Assert.Equal(("/i/syvonex/scan", "/e/syvonex/scan"), (sp.GetInternalAppDirectory(), sp.GetExternalAppDirectory()));
        // Clearing both overrides with null falls back to the OS default, H, for both bases.
        sp.SetInternalBaseDirectory((string)null);
        sp.SetExternalBaseDirectory(() => null);
        Assert.Equal((H, H), (sp.GetInternalBaseDirectory(), sp.GetExternalBaseDirectory()));

        string D(string name) => Path.Combine(Folder, name);
        // With no candidates, the sdcard base falls back to H.
        Assert.Equal(H, sp.GetSdcardBaseDirectory());
        Directory.CreateDirectory(D("plain"));
        Directory.CreateDirectory(Path.Combine(D("card1"), "syvonex", "scan"));
        Directory.CreateDirectory(Path.Combine(D("card2"), "syvonex", "scan"));
        sp.SetPossibleSdcardBaseDirectories(() => new[] { D("missing"), D("plain"), D("card1"), D("card2") });
        // Candidates are checked in order and the first existing one that contains "syvonex/scan"
        // wins. "missing" and "plain" are skipped, and "card2" is never reached.
        Assert.Equal(D("card1"), sp.GetSdcardBaseDirectory());
        sp.SetPossibleSdcardBaseDirectories(() => new[] { D("missing"), D("plain") });
        Assert.Equal(H, sp.GetSdcardBaseDirectory());
        // A candidate whose check throws (no app name) is skipped.
        sp.SetPossibleSdcardBaseDirectories(() => new[] { D("card1") });
        App.AppNameShort = null;
        Assert.Equal(H, sp.GetSdcardBaseDirectory());
    });

    [Fact]
    public void StoragePathRulesPerOs() => WithHome(sp =>
    {
        string F(SpecialFolder f, params string[] rest) => Path.Combine(GetFolderPath(f), Path.Combine(rest));
        // Each row pairs an OS with its expected internal app directory and external base. On
        // Android both equal the documents folder, and on iOS they sit in Library beside the
        // documents folder.
        var rules = new (OS, string, string)[] {
            (OS.Android, F(SpecialFolder.MyDocuments), F(SpecialFolder.MyDocuments)),
            (OS.iOS, F(SpecialFolder.MyDocuments, "..", "Library", "syvonex", "scan"), F(SpecialFolder.MyDocuments, "..", "Library")),
            (OS.Windows, F(SpecialFolder.UserProfile, ".apps", "DATA", "syvonex", "scan"), F(SpecialFolder.UserProfile, ".apps", "DATA")),
            (OS.Linux, H + "/syvonex/scan", H),
            (OS.None, F(SpecialFolder.LocalApplicationData, "syvonex", "scan"), F(SpecialFolder.ApplicationData)) };
        foreach (var (os, app_dir, external) in rules)
        {
            // Only the OS changes between rows while the same service is reused, so the paths are
            // worked out from the current OS on every call.
            Platform.SetOperatingSystem(new OperatingSystemInfo(os, "x"));
            Assert.Equal((app_dir, external), (sp.GetInternalAppDirectory(), sp.GetExternalBaseDirectory()));
        }
    });
}
