/*
 * Gives each log level its own static method. Each method sends its text and the caller's file
 * path to _write, with the method's own name as the level text. _write reads the shared
 * Indentation field at the time of each call, so how far a message is indented depends on which
 * scopes are open when it is written. The exception overloads log e.ToString(), so the type,
 * message and stack trace go out together; a null exception logs null text.
 */
using System;
using System.Runtime.CompilerServices;
using ALVITIA.Logging;

/// <summary>
/// Hands each message, indented by <see cref="Indentation"/>, to the <see cref="LogHandler"/> of
/// <see cref="Wrappers.LatestInstance"/>; with no live wrapper it goes to the console directly.
/// </summary>
public static class Log
{
    /// <summary>
    /// The indentation step of the next messages; LogScope and LogIndentation raise and lower it.
    /// </summary>
    public static int Indentation;

    /// <summary>
    /// The number of open log scopes.
    /// </summary>
    public static int IndentationUsage;

    /// <summary>
    /// CallerFilePath fills file_path at compile time with the calling source file, so callers
    /// leave the optional arguments out.
    /// </summary>
    public static void Debug(string text, LogWithOptionalParameterList a = default, [CallerMemberName] string member_name = null, [CallerFilePath] string file_path = null, [CallerLineNumber] int line_number = 0)
    {
        _write(nameof(Debug), text, file_path);
    }

    public static void Warning(string text, LogWithOptionalParameterList a = default, [CallerMemberName] string member_name = null, [CallerFilePath] string file_path = null, [CallerLineNumber] int line_number = 0)
    {
        _write(nameof(Warning), text, file_path);
    }

    public static void Warning(Exception e, LogWithOptionalParameterList a = default, [CallerMemberName] string member_name = null, [CallerFilePath] string file_path = null, [CallerLineNumber] int line_number = 0)
    {
        _write(nameof(Warning), e?.ToString(), file_path);
    }

    public static void Fatal(string text, LogWithOptionalParameterList a = default, [CallerMemberName] string member_name = null, [CallerFilePath] string file_path = null, [CallerLineNumber] int line_number = 0)
    {
        _write(nameof(Fatal), text, file_path);
    }

    public static void Fatal(Exception e, LogWithOptionalParameterList a = default, [CallerMemberName] string member_name = null, [CallerFilePath] string file_path = null, [CallerLineNumber] int line_number = 0)
    {
        _write(nameof(Fatal), e?.ToString(), file_path);
    }

    public static void State(string text, LogWithOptionalParameterList a = default, [CallerMemberName] string member_name = null, [CallerFilePath] string file_path = null, [CallerLineNumber] int line_number = 0)
    {
        _write(nameof(State), text, file_path);
    }

    public static void Mail(string text, LogWithOptionalParameterList a = default, [CallerMemberName] string member_name = null, [CallerFilePath] string file_path = null, [CallerLineNumber] int line_number = 0)
    {
        _write(nameof(Mail), text, file_path);
    }

    public static void RemoveLater(string text, LogWithOptionalParameterList a = default, [CallerMemberName] string member_name = null, [CallerFilePath] string file_path = null, [CallerLineNumber] int line_number = 0)
    {
        _write(nameof(RemoveLater), text, file_path);
    }

    static void _write(string level, string text, string file_path)
    {
        // Two spaces per step, and a negative Indentation counts as 0. Indentation 3 prefixes six
        // spaces; -1 prefixes none.
        var indented = new string(' ', 2 * Math.Max(0, Indentation)) + text;
        var wrapper = Wrappers.LatestInstance;
        // The handler is looked up only on a wrapper that is still alive. A dead wrapper, no
        // wrapper, or a null TryGet result all fall back to the console.
        var handler = wrapper != null && wrapper.IsAlive ? wrapper.TryGet<LogHandler>() : null;
        if (handler != null)
        {
            handler.Handle(level, indented, file_path);
        }
        else
        {
            // FormatLine gets only the level and the text, so the file path is not written on this
            // path.
            Console.WriteLine(LogHandler.FormatLine(level, indented)); // logger not ready yet
        }
    }
}
