using System;
using System.Runtime.InteropServices;

/// <summary>
/// The .NET runtime of this process, as detected or as given to <see cref="Platform.SetRuntimeFramework"/>.
/// </summary>
public class RuntimeFrameworkInfo
{
    public RuntimeFramework Type { get; }
    public string Description { get; }

    public RuntimeFrameworkInfo(RuntimeFramework type, string description)
    {
        Type = type;
        Description = description;
    }

    public static RuntimeFrameworkInfo AutoDetect()
    {
        var description = RuntimeInformation.FrameworkDescription;
        if (global::System.OperatingSystem.IsBrowser()) { return new RuntimeFrameworkInfo(RuntimeFramework.WebAssembly, description); }
        if (System.Type.GetType("Mono.Runtime") != null) { return new RuntimeFrameworkInfo(RuntimeFramework.Mono, description); }
        if (description.StartsWith(".NET Framework", StringComparison.Ordinal)) { return new RuntimeFrameworkInfo(RuntimeFramework.NETFramework, description); }
        return new RuntimeFrameworkInfo(RuntimeFramework.NETCore, description);
    }

    public static RuntimeFrameworkInfo Dummy() => new RuntimeFrameworkInfo(RuntimeFramework.None, string.Empty);

    public override string ToString() => $"{Type.ToFriendlyString()} ({Description})";
}

/// <summary>
/// The operating system of this process, as detected or as given to <see cref="Platform.SetOperatingSystem"/>.
/// </summary>
public class OperatingSystemInfo
{
    public OperatingSystem Type { get; }
    public string Description { get; }

    public OperatingSystemInfo(OperatingSystem type, string description)
    {
        Type = type;
        Description = description;
    }

    public static OperatingSystemInfo AutoDetect()
    {
        var type = global::System.OperatingSystem.IsAndroid() ? OperatingSystem.Android
            : global::System.OperatingSystem.IsIOS() ? OperatingSystem.iOS
            : global::System.OperatingSystem.IsWindows() ? OperatingSystem.Windows
            : global::System.OperatingSystem.IsLinux() ? OperatingSystem.Linux
            : OperatingSystem.None;
        return new OperatingSystemInfo(type, RuntimeInformation.OSDescription);
    }

    public static OperatingSystemInfo Dummy() => new OperatingSystemInfo(OperatingSystem.None, string.Empty);

    public override string ToString() => $"{Type.ToFriendlyString()} ({Description})";
}

/// <summary>
/// The user interface of this process, as detected from the platform or as given to
/// <see cref="Platform.SetUserInterface"/>.
/// </summary>
public class UserInterfaceInfo
{
    public UserInterface Type { get; }

    public UserInterfaceInfo(UserInterface type)
    {
        Type = type;
    }

    public static UserInterfaceInfo AutoDetect()
    {
        var type = global::System.OperatingSystem.IsAndroid() ? UserInterface.Android
            : global::System.OperatingSystem.IsIOS() ? UserInterface.iOS
            : global::System.OperatingSystem.IsBrowser() ? UserInterface.Browser
            : UserInterface.Console;
        return new UserInterfaceInfo(type);
    }

    public static UserInterfaceInfo Dummy() => new UserInterfaceInfo(UserInterface.None);

    public override string ToString() => Type.ToFriendlyString();
}

/// <summary>
/// The device this process runs on, as given to <see cref="Platform.SetHardware"/>.
/// </summary>
public class HardwareInfo
{
    public string Manufacturer { get; }
    public string ModelCode { get; }

    public HardwareInfo(string manufacturer, string model_code)
    {
        Manufacturer = manufacturer;
        ModelCode = model_code;
    }

    public static HardwareInfo CreateEmpty() => new HardwareInfo(string.Empty, string.Empty);

    public override string ToString() => $"{Manufacturer} {ModelCode}";
}

/// <summary>
/// Details of this process, as given to <see cref="Platform.SetProcess"/>.
/// </summary>
public class ProcessInfo
{
    public static ProcessInfo CreateEmpty() => new ProcessInfo();
}

/// <summary>
/// Details of the build.
/// </summary>
public class MSBuildInfo
{
}

/// <summary>
/// Process-wide switches.
/// </summary>
public class GlobalFlags
{
}

/// <summary>
/// The authentication of one wrapper, as given to <see cref="Platform.SetAuthentication"/>.
/// </summary>
public class AuthenticationInfo
{
    public Wrapper Wrapper { get; }

    public AuthenticationInfo(Wrapper wrapper)
    {
        Wrapper = wrapper;
    }
}

/// <summary>
/// The graphics details that a wrapper's settings hold under the hardware.graphics.* keys.
/// </summary>
public class HardwareGraphicsInfo
{
    readonly Wrapper _wrapper;

    public HardwareGraphicsInfo(Wrapper wrapper)
    {
        _wrapper = wrapper;
    }

    public string Vendor => (string)_wrapper.Settings().Get(StandardSettings.HardwareGraphicsVendor);
    public string Renderer => (string)_wrapper.Settings().Get(StandardSettings.HardwareGraphicsRenderer);
    public string Version => (string)_wrapper.Settings().Get(StandardSettings.HardwareGraphicsVersion);
    public string TextureSize => (string)_wrapper.Settings().Get(StandardSettings.HardwareGraphicsTextureSize);

    public override string ToString() => $"vendor={Vendor}, renderer={Renderer}, version={Version}, texturesize={TextureSize}";
}
