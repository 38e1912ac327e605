/*
 * Tests the static Log API, LogScope, LogIndentation, LogHandler's filter settings and its tokens
 * that turn off background logging. The constructor swaps Console.Out for a Capture and sets
 * Platform.IsConsoleQueued, so console lines can arrive later from another thread. Dispose runs
 * base.Dispose first and only then restores both. Messages go to the newest wrapper's log and to
 * the console as [Level] text, so the tests check both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ALVITIA.Logging;
using Xunit;

namespace ALVITIA.Tests;

public class LoggingTests : TestBase
{
    /// <summary>Console stand-in that records each line with the thread that wrote it.</summary>
    sealed class Capture : StringWriter
    {
        /// <summary>
        /// Locked because the queue thread writes while the test thread reads; Snapshot copies
        /// under the same lock.
        /// </summary>
        public readonly List<(string Line, int Thread)> Lines = new();
        /// <summary>
        /// Only WriteLine(string) is recorded; other writes fall through to the StringWriter
        /// buffer.
        /// </summary>
        public override void WriteLine(string value) { lock (Lines) { Lines.Add((value, Environment.CurrentManagedThreadId)); } }
        public (string Line, int Thread)[] Snapshot() { lock (Lines) { return Lines.ToArray(); } }
    }

    readonly TextWriter _out = Console.Out;
    readonly bool _queued = Platform.IsConsoleQueued;
    readonly Capture _console = new();

    public LoggingTests() { Console.SetOut(_console); Platform.IsConsoleQueued = true; }

    public override void Dispose()
    {
        base.Dispose();
        Console.SetOut(_out);
        Platform.IsConsoleQueued = _queued;
    }

    /// <summary>
    /// CallerLineNumber supplies the line of the call, which a scope on the same line reports as
    /// its file:line suffix.
    /// </summary>
    static int Line([CallerLineNumber] int n = 0) => n;
    static string[] Texts(Wrapper w) => w.PeekLogMessages().Select(m => m.Text).ToArray();
    static bool HasLine(Capture c, string line) => c.Snapshot().Any(l => l.Line == line);

    static void LogAt(string level, string text, string file)
    {
        switch (level)
        {
            case "Debug": Log.Debug(text, default, "M", file, 1); break;
            case "Warning": Log.Warning(text, default, "M", file, 1); break;
            case "Fatal": Log.Fatal(text, default, "M", file, 1); break;
            default: Log.State(text, default, "M", file, 1); break;
        }
    }

    [Fact]
    public void EveryLevelReachesLatestWrapperAndConsole()
    {
        var older = NewWrapper();
        var w = NewWrapper();
        // Messages carry two spaces per current indentation level, read here before anything is
        // logged.
        var pad = new string(' ', 2 * Log.Indentation);
        Log.Debug("m-debug"); Log.Warning("m-warning"); Log.Fatal("m-fatal");
        Log.State("m-state"); Log.Mail("m-mail"); Log.RemoveLater("m-removelater");
        Log.Fatal(new InvalidOperationException("m-fatal-ex"));
        Log.Warning(new ArgumentException("m-warning-ex"));
        var messages = w.PeekLogMessages();
        w.Shutdown(); // flushes the queued console lines

        // Each text is m- plus the lower-cased level: at depth 0, Debug gives m-debug and the
        // console line [Debug] m-debug.
        foreach (var level in new[] { "Debug", "Warning", "Fatal", "State", "Mail", "RemoveLater" })
        {
            var text = pad + "m-" + level.ToLowerInvariant();
            Assert.Contains(messages, m => m.Level == level && m.Text == text);
            Assert.True(HasLine(_console, $"[{level}] {text}"), level);
        }
        Assert.Contains(messages, m => m.Level == "Fatal" && m.Text.Contains("m-fatal-ex"));
        Assert.Contains(messages, m => m.Level == "Warning" && m.Text.Contains("m-warning-ex"));
        // Only the newest wrapper receives messages.
        Assert.DoesNotContain(older.PeekLogMessages(), m => m.Text.Contains("m-"));
    }

    [Fact]
    public void WithoutWrapperTheLineStillReachesConsole()
    {
        // With no wrapper alive, the line must still reach the console.
        Assert.Empty(Wrappers.Instances);
        Log.State("no-wrapper-line");
        Assert.Contains(_console.Snapshot(), l => l.Line.StartsWith("[State] ") && l.Line.EndsWith("no-wrapper-line"));
    }

    [Fact]
    public void ScopesAndIndentation()
    {
        var w = NewWrapper();
        var pad = new string(' ', 2 * Log.Indentation);
        const string member = nameof(ScopesAndIndentation);
        // Each scope shares a line with its Line() call, so the expected start and stop texts can
        // name that line. The message inside is indented two more spaces.
        var line = Line(); using (new LogScope("load")) { Log.Debug("inner"); }
        var bare = Line(); using (new LogScope()) { }
        var depth = Log.Indentation;
        var count = w.PeekLogMessages().Length;
        // A silent scope neither logs nor changes the indentation.
        using (new LogScope("quiet", silent: true)) { Assert.Equal(depth, Log.Indentation); }
        Assert.Equal(count, w.PeekLogMessages().Length);

        Assert.Equal(new[]
        {
            $"{pad}[start] {member}: load (LoggingTests.cs:{line})",
            $"{pad}  inner",
            $"{pad}[stop] {member}: load (LoggingTests.cs:{line})",
            $"{pad}[start] {member} (LoggingTests.cs:{bare})",
            $"{pad}[stop] {member} (LoggingTests.cs:{bare})",
        }, Texts(w).Where(t => t.Contains("inner") || t.Contains("[st")));

        // LogIndentation adds one level; the second Dispose must not take away another.
        var indentation = new LogIndentation();
        Assert.Equal(depth + 1, Log.Indentation);
        indentation.Dispose();
        indentation.Dispose();
        Assert.Equal(depth, Log.Indentation);
    }

    /// <summary>
    /// Each row sets one filter and says whether a message with that level and caller file is
    /// dropped. Both parts must match, and an empty part matches anything. The pattern is compared
    /// with the file name alone, for either slash style, and needs the extension. Server* matches
    /// names that begin with Server, so MyServer.cs passes.
    /// </summary>
    [Theory]
    [InlineData("Debug", "Settings.cs", "Debug", "/s/Settings.cs", true)]
    [InlineData("Debug", "Settings.cs", "Debug", @"C:\s\Settings.cs", true)]
    [InlineData("Debug", "Settings.cs", "Warning", "/s/Settings.cs", false)]
    [InlineData("Debug", "Settings.cs", "Debug", "/s/Other.cs", false)]
    [InlineData("Debug", "Settings", "Debug", "/s/Settings.cs", false)]
    [InlineData("", "Server*", "Fatal", "/s/ServerService.cs", true)]
    [InlineData("", "Server*", "State", "/s/Server.cs", true)]
    [InlineData("", "Server*", "Debug", "/s/MyServer.cs", false)]
    [InlineData("Warning", "", "Warning", "/s/Any.cs", true)]
    [InlineData("Warning", "", "State", "/s/Any.cs", false)]
    [InlineData("", "", "State", "/s/Any.cs", true)]
    public void BlacklistFilterRules(string level, string file, string log_level, string log_file, bool dropped)
    {
        var w = NewWrapper();
        w.Get<LogHandler>().Settings = new LogSettings(new[] { new LogMessageFilter(level, file) });
        LogAt(log_level, "filtered-text", log_file);
        Log.Debug("from-tests");
        // Trim removes the indentation padding.
        var texts = Texts(w).Select(t => t.Trim()).ToArray();
        Assert.Equal(!dropped, texts.Contains("filtered-text"));
        // from-tests is Debug from this file, so only the filter with both parts empty drops it.
        Assert.Equal(level == "" && file == "", !texts.Contains("from-tests"));
    }

    [Fact]
    public void TokensWriteOnCallersThreadAndBackgroundResumesInOrder()
    {
        var w = NewWrapper();
        var handler = w.Get<LogHandler>();
        var me = Environment.CurrentManagedThreadId;
        Log.Debug("tok-1");
        // While any token lives, lines are written on the calling thread and are on the console as
        // soon as the call returns. The second token keeps this going after the first is disposed.
        var first = handler.DisableBackgroundLogging();
        var second = handler.DisableBackgroundLogging();
        Log.Debug("tok-2");
        Assert.True(HasLine(_console, "[Debug] " + Texts(w).Last()));
        first.Dispose();
        Log.Debug("tok-3");
        Assert.True(HasLine(_console, "[Debug] " + Texts(w).Last()));
        second.Dispose();
        // With both tokens gone, writing returns to the queue thread.
        for (var i = 4; i <= 30; i++) { Log.Debug("tok-" + i); }

        // Polls up to ten seconds for all 30 lines.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        (string Line, int Thread)[] lines;
        while ((lines = _console.Snapshot().Where(l => l.Line.Contains("tok-")).ToArray()).Length < 30 && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(10);
        }
        // Call order holds across the switches, even for tok-1, which was queued before the first
        // token. tok-2 and tok-3 must come from this thread, and tok-4 onward from another.
        Assert.Equal(Enumerable.Range(1, 30).Select(i => "tok-" + i), lines.Select(l => l.Line.Split(' ').Last()));
        Assert.All(lines.Skip(1).Take(2), l => Assert.Equal(me, l.Thread));
        Assert.All(lines.Skip(3), l => Assert.NotEqual(me, l.Thread));
    }
}
