/*
 * Turns the platform enums into display text. An operating system of None, and any runtime value
 * other than the four named ones, map to fixed "unknown" phrases. Every other value uses the
 * enum's own name.
 */
using System;

public static class PlatformEnumExtensions
{
    public static string ToFriendlyString(this OperatingSystem me)
    {
        if (me == OperatingSystem.None) { return "unknown operating system"; }
        return me.ToString();
    }

    public static string ToFriendlyString(this RuntimeFramework me)
    {
        switch (me)
        {
            case RuntimeFramework.NETFramework: return ".NET Framework";
            case RuntimeFramework.NETCore: return ".NET Core";
            case RuntimeFramework.Mono: return "Mono";
            case RuntimeFramework.WebAssembly: return "WebAssembly";
        }

        return "unknown .NET runtime";
    }

    public static string ToFriendlyString(this UserInterface me)
    {
        return me.ToString();
    }
}
