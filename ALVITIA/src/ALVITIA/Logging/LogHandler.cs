using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading;

namespace ALVITIA.Logging {

    /// <summary>
    /// The wrapper's log service: drops the messages its blacklist matches, stores the others in
    /// the wrapper and writes them to the console, queued for a background thread while background
    /// logging is on and <see cref="Platform.IsConsoleQueued"/>, else at once.
    /// </summary>
    public sealed class LogHandler : BaseService {

        readonly ConcurrentQueue<string> _queue = new ConcurrentQueue<string>();
        readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
        readonly object _lock_console = new object();
        ImmutableHashSet<BackgroundLoggingDisabledToken> _tokens = ImmutableHashSet<BackgroundLoggingDisabledToken>.Empty;
        volatile bool _is_stopped;

        public LogSettings Settings { get; set; }

        protected override void Load() {
            new Thread(_run) { IsBackground = true, Name = "LogHandler" }.Start();
            // A process that ends without shutting the wrapper down still writes its queued lines.
            AppDomain.CurrentDomain.ProcessExit += _onProcessExit;
        }

        protected override void Unload() {
            AppDomain.CurrentDomain.ProcessExit -= _onProcessExit;
            _is_stopped = true;
            _signal.Release();
            lock (_lock_console) {
                _flush();
            }
        }

        void _onProcessExit(object sender, EventArgs e) {
            Unload();
        }

        public BackgroundLoggingDisabledToken DisableBackgroundLogging() {
            var token = new BackgroundLoggingDisabledToken(this);
            ImmutableInterlocked.Update(ref _tokens, t => t.Add(token));
            return token;
        }

        public void EnableBackgroundLogging(BackgroundLoggingDisabledToken token) {
            ImmutableInterlocked.Update(ref _tokens, t => t.Remove(token));
        }

        internal static string FormatLine(string level, string text) => $"[{level}] {text}";

        internal void Handle(string level, string text, string file_path) {
            var file_name = LogHelper.GetFileName(file_path);
            foreach (var filter in Settings.BlacklistFilters) {
                if (_matches(filter, level, file_name)) {
                    return;
                }
            }

            _wrapper.Log(level, text);

            var line = FormatLine(level, text);
            if (_tokens.IsEmpty && Platform.IsConsoleQueued && !_is_stopped) {
                _queue.Enqueue(line);
                _signal.Release();
            }
            else {
                lock (_lock_console) {
                    // Lines queued before keep their place ahead of this one.
                    _flush();
                    Console.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// An empty level or file path matches all; a file path that ended in '*' matches every
        /// file name that starts with it.
        /// </summary>
        static bool _matches(LogMessageFilter filter, string level, string file_name) {
            if (filter.Level.Length > 0 && filter.Level != level) return false;
            if (filter.FilePathEndsWithWildcard) return file_name.StartsWith(filter.FilePath, StringComparison.Ordinal);
            return filter.FilePath.Length == 0 || filter.FilePath == file_name;
        }

        void _flush() {
            while (_queue.TryDequeue(out var line)) {
                Console.WriteLine(line);
            }
        }

        void _run() {
            while (!_is_stopped) {
                _signal.Wait();
                lock (_lock_console) {
                    _flush();
                }
            }
        }

    }

}
