using ALVITIA.Logging;
using ALVITIA.Standard;
using ALVITIA.Standard.Concurrent;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Threading;

public static partial class Platform
{
    #region Get static informations

    /// <summary>
    /// Provides information about the current application.
    /// </summary>
    /// <remarks>
    /// Use <see cref="SetApplication"/> to set the information.
    /// </remarks>
    public static IApplicationInfo ApplicationDetails => _getApplicationInfo();

    /// <summary>
    /// Provides information about the current .NET runtime framework.
    /// </summary>
    /// <remarks>
    /// Use <see cref="SetRuntimeFramework"/> to set the information.
    /// </remarks>
    public static RuntimeFrameworkInfo RuntimeFrameworkDetails => _getRuntimeFrameworkInfo();

    /// <summary>
    /// Provides information about the current operating system.
    /// </summary>
    /// <remarks>
    /// Use <see cref="SetOperatingSystem"/> to set the information.
    /// </remarks>
    public static OperatingSystemInfo OperatingSystemDetails => _getOperatingSystemInfo();

    /// <summary>
    /// Provides information about the current hardware.
    /// </summary>
    /// <remarks>
    /// Use <see cref="SetHardware"/> to set the information.
    /// </remarks>
    public static HardwareInfo HardwareDetails => _getHardwareInfo();

    /// <summary>
    /// Provides information about the current local user's interface.
    /// </summary>
    /// <remarks>
    /// Use <see cref="SetUserInterface"/> to set the information.
    /// </remarks>
    public static UserInterfaceInfo UserInterfaceDetails => _getUserInterfaceInfo();

    /// <summary>
    /// Provides information about the current process.
    /// </summary>
    /// <remarks>
    /// Use <see cref="SetProcess"/> to set the information.
    /// </remarks>
    public static ProcessInfo ProcessDetails => _getProcessInfo();

    /// <summary>
    /// Cached details. Null means not yet set and not yet detected.
    /// </summary>
    static IApplicationInfo? _info_application = null;
    static RuntimeFrameworkInfo? _info_runtimeplatform = null;
    static OperatingSystemInfo? _info_operatingsystem = null;
    static HardwareInfo? _info_hardware = null;
    static UserInterfaceInfo? _info_userinterface = null;
    static ProcessInfo? _info_process = null;

    static MSBuildInfo _info_msbuild = new MSBuildInfo();
    public static MSBuildInfo MSBuild => _info_msbuild;

    static GlobalFlags _info_flags = new GlobalFlags();
    public static GlobalFlags Flags => _info_flags;

    static PlatformIndexer<AuthenticationInfo> _infos_authentication = new PlatformIndexer<AuthenticationInfo>(wrapper => new AuthenticationInfo(wrapper));
    internal static PlatformIndexer<AuthenticationInfo> AuthenticationDetails => _infos_authentication;

    static PlatformIndexer<HardwareGraphicsInfo> _infos_hardware_graphics = new PlatformIndexer<HardwareGraphicsInfo>(wrapper => new HardwareGraphicsInfo(wrapper));
    internal static PlatformIndexer<HardwareGraphicsInfo> HardwareGraphicsDetails => _infos_hardware_graphics;

    /// <summary>
    /// Application info has no detection fallback and stays null until SetApplication is called.
    /// </summary>
    static IApplicationInfo _getApplicationInfo()
    {
        return _info_application;
    }

    /// <summary>
    /// The first read of any detected kind runs detection for all three kinds that are still unset.
    /// </summary>
    static RuntimeFrameworkInfo _getRuntimeFrameworkInfo()
    {
        if (_info_runtimeplatform is null) { _autoDetect(); }
        return _info_runtimeplatform;
    }

    static OperatingSystemInfo _getOperatingSystemInfo()
    {
        if (_info_operatingsystem is null) { _autoDetect(); }
        return _info_operatingsystem;
    }

    static HardwareInfo _getHardwareInfo()
    {
        // Hardware and process have no detection: an empty instance is created on first read and
        // kept until the matching setter replaces it.
        if (_info_hardware is null) { _info_hardware = HardwareInfo.CreateEmpty(); }
        return _info_hardware;
    }

    static UserInterfaceInfo _getUserInterfaceInfo()
    {
        if (_info_userinterface is null) { _autoDetect(); }
        return _info_userinterface;
    }

    static ProcessInfo _getProcessInfo()
    {
        if (_info_process is null) { _info_process = ProcessInfo.CreateEmpty(); }
        return _info_process;
    }

    #endregion

    #region Get static informations (special)

    // See: http://stackoverflow.com/a/24404006/975437 (Thread Statics)
    [ThreadStatic]
    static string? ThreadName = null;

    /// <summary>
    /// Gets the <see cref="RuntimeFramework"/> of the current process.
    /// </summary>
    public static RuntimeFramework RuntimeFramework => _getRuntimeFrameworkInfo().Type;

    /// <summary>
    /// Gets the <see cref="OperatingSystem"/> of the current process.
    /// </summary>
    public static OperatingSystem OperatingSystem => _getOperatingSystemInfo().Type;

    /// <summary>
    /// Gets the <see cref="UserInterface"/> of the current process.
    /// </summary>
    public static UserInterface UserInterface => _getUserInterfaceInfo().Type;

    /// <summary>
    /// Determines whether this application is running in test mode, which is useful when replacing native implementations.
    /// </summary>
    public static bool TestMode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating that this application is running in foreground.
    /// </summary>
    public static bool IsForeground { get; set; }

    public static bool IsConsoleQueued { get; set; } = true;

    #endregion

    #region Providers (set)

    /// <summary>
    /// Registers an information from which information for the current application can be requested.
    /// </summary>
    public static void SetApplication(IApplicationInfo value)
    {
        _info_application = value;
    }

    /// <summary>
    /// Registers an information from which information about the current authentication can be requested.
    /// </summary>
    public static void SetAuthentication(AuthenticationInfo value)
    {
        // Entries are stored under the value's own wrapper, so each wrapper has one entry and a
        // later call for the same wrapper replaces it.
        _infos_authentication[value.Wrapper] = value;
    }

    /// <summary>
    /// Registers an information from which information for the current .NET runtime framework can be requested.
    /// </summary>
    public static void SetRuntimeFramework(RuntimeFrameworkInfo value)
    {
        _info_runtimeplatform = value;
    }

    /// <summary>
    /// Registers an information from which information for the current operating system can be requested.
    /// </summary>
    public static void SetOperatingSystem(OperatingSystemInfo value)
    {
        _info_operatingsystem = value;
    }

    /// <summary>
    /// Registers an information from which information for the current hardware can be requested.
    /// </summary>
    public static void SetHardware(HardwareInfo value)
    {
        _info_hardware = value;
    }

    /// <summary>
    /// Registers an information from which information about the current local user's interface can be requested.
    /// </summary>
    public static void SetUserInterface(UserInterfaceInfo value)
    {
        _info_userinterface = value;
    }

    /// <summary>
    /// Registers an information from which information for the current process can be requested.
    /// </summary>
    public static void SetProcess(ProcessInfo value)
    {
        _info_process = value;
    }

    #endregion

    /// <summary>
    /// This is a bitwise test, so a combined argument means "any of", e.g. Is(A | B) is true when
    /// the current value is A. An argument of 0 always gives false.
    /// </summary>
    public static bool Is(RuntimeFramework value) => (RuntimeFramework & value) != 0;
    public static bool Is(OperatingSystem value) => (OperatingSystem & value) != 0;
    public static bool Is(UserInterface value) => (UserInterface & value) != 0;

    public static bool IsNot(RuntimeFramework value) => !Is(value);
    public static bool IsNot(OperatingSystem value) => !Is(value);
    public static bool IsNot(UserInterface value) => !Is(value);

    #region Auto detection

    /// <summary>
    /// Configures this interface so that the current .NET runtime framework and operating system will be detected.
    /// </summary>
    public static void AutoDetect()
    {
        _autoDetect();
    }

    /// <summary>
    /// Configures this interface so that the current .NET runtime framework and operating system will be detected. As in <see cref="AutoDetect"/>, but force the detection.
    /// </summary>
    public static void ForceAutoDetect()
    {
        // Only the three detected kinds are cleared; application, hardware, process and
        // authentication details stay as they are.
        _info_runtimeplatform = null;
        _info_operatingsystem = null;
        _info_userinterface = null;

        _autoDetect();
    }

    /// <summary>
    /// Each kind is only detected while still null, so values given to the setters are kept. A
    /// failure in one kind falls back to its Dummy and does not stop the others.
    /// </summary>
    static void _autoDetect()
    {
        if (_info_runtimeplatform == null)
        {
            try
            {
                _info_runtimeplatform = RuntimeFrameworkInfo.AutoDetect();
            }
            catch (Exception e)
            {
                Console.WriteLine(e); // We can't log (logger not ready yet)
                _info_runtimeplatform = RuntimeFrameworkInfo.Dummy();
            }
        }

        if (_info_operatingsystem == null)
        {
            try
            {
                _info_operatingsystem = OperatingSystemInfo.AutoDetect();
            }
            catch (Exception e)
            {
                Console.WriteLine(e); // We can't log (logger not ready yet)
                _info_operatingsystem = OperatingSystemInfo.Dummy();
            }
        }

        if (_info_userinterface == null)
        {
            try
            {
                _info_userinterface = UserInterfaceInfo.AutoDetect();
            }
            catch (Exception e)
            {
                Console.WriteLine(e); // We can't log (logger not ready yet)
                _info_userinterface = UserInterfaceInfo.Dummy();
            }
        }
    }

    #endregion

    public static ImmutableArray<string> ToFormattedLines(Wrapper wrapper)
    {
        // The fields are read directly rather than through the getters, so no detection is
        // triggered and unset entries print as empty text.
        var lines = new[]
        {
            $"Platform:",
            $"  RuntimePlatform:     {_info_runtimeplatform}",
            $"  OperatingSystem:     {_info_operatingsystem}",
            $"  UserInterface:       {_info_userinterface}",
            $"  Hardware:            {_info_hardware}",
            $"  Hardware (Graphics): {_infos_hardware_graphics[wrapper]}"
        };

        return lines.ToImmutableArray();
    }

    public static string GetInternalDataDirectory() {
        // The presence of this container directory is taken to mean iOS, where the result is the
        // Library folder beside the Personal folder.
        if (Directory.Exists("/private/var/mobile/Containers")) { // ios
            // For iOS
            var documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var library = Path.Combine(documentsFolder, "..", "Library");
            return library;
        }

        // Everywhere else the result is the .apps/LOGS folder under the user profile.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".apps", "LOGS");
    }

    /// <summary>
    /// This always calls the Android implementation; no platform check is made here.
    /// </summary>
    public static void Exit()
    {
        Android.InternalExit();
    }

    public static bool Restart()
    {
        return Android.InternalRestart();
    }

    #region Thread info

    /// <summary>
    /// Null is ignored, so the thread keeps its previous name.
    /// </summary>
    public static void SetThreadName(string? value) {
        Platform.ThreadName = value ?? Platform.ThreadName;
    }

    /// <summary>
    /// The name is per thread because the field is ThreadStatic. A default such as "Thread-7" is
    /// built from the managed thread id on first read and then kept for that thread.
    /// </summary>
    public static string GetThreadName() {
        return Platform.ThreadName ?? (Platform.ThreadName = $"Thread-{Environment.CurrentManagedThreadId}");
    }

    #endregion
}
