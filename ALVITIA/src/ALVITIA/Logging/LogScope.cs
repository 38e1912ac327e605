/*
 * Brackets a block in the log. Unless the scope is silent, construction raises
 * Log.IndentationUsage, writes a "[start]" debug line and then indents. The first Dispose
 * unindents, writes "[stop]" and lowers the usage count, so both lines sit at the outer indent.
 * The label comes from the caller member, file and line that the compiler fills in.
 */
using System.Runtime.CompilerServices;


namespace ALVITIA.Logging {

    public sealed class LogScope : System.IDisposable {

        private readonly string _scope_name;
        private bool _silent;

        public LogScope(string scope_name = null, bool silent = false, LogWithOptionalParameterList a = default(LogWithOptionalParameterList), [CallerMemberName] string member_name = null, [CallerFilePath] string file_path = null, [CallerLineNumber] int line_number = 0) {
            var file_name = LogHelper.GetFileName(file_path);
            _scope_name = string.IsNullOrEmpty(scope_name) ? $"{member_name} ({file_name}:{line_number})" : $"{member_name}: {scope_name} ({file_name}:{line_number})";
            _silent = silent;
            _init();
        }

        private void _init() {
            if (!_silent) {
                Log.IndentationUsage++;
                Log.Debug($"[start] {_scope_name}");
                Log.Indentation++;
            }
        }

        private bool disposedValue = false;

        private void Dispose(bool disposing) {
            if (!this.disposedValue) {
                if (disposing) {
                    if (!_silent) {
                        Log.Indentation--;
                        Log.Debug($"[stop] {_scope_name}");
                        Log.IndentationUsage--;
                    }
                }

                this.disposedValue = true;
            }
        }

        public void Dispose() {
            this.Dispose(true);
        }

    }

}
