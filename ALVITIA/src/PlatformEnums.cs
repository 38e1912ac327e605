using System;

/// <summary>
/// The operating systems that <see cref="OperatingSystemInfo.AutoDetect"/> tells apart.
/// </summary>
[Flags]
public enum OperatingSystem
{
    None = 0,
    Android = 1,
    iOS = 2,
    Windows = 4,
    Linux = 8,
}

/// <summary>
/// The .NET runtimes that <see cref="RuntimeFrameworkInfo.AutoDetect"/> tells apart.
/// </summary>
[Flags]
public enum RuntimeFramework
{
    None = 0,
    NETFramework = 1,
    NETCore = 2,
    Mono = 4,
    WebAssembly = 8,
}

/// <summary>
/// The kinds of user interface that <see cref="UserInterfaceInfo.AutoDetect"/> tells apart from
/// the platform alone.
/// </summary>
[Flags]
public enum UserInterface
{
    None = 0,
    Console = 1,
    Android = 2,
    iOS = 4,
    Browser = 8,
}

/// <summary>
/// The steps of an activity's lifecycle that <see cref="Platform.Android.SendActivityStateChanged"/>
/// reports.
/// </summary>
public enum ActivityState
{
    Created,
    Started,
    Resumed,
    Paused,
    Stopped,
    Destroyed,
}
