/*
 * Raises the shared Log.Indentation on construction and lowers it on the first Dispose only, so
 * the log lines inside a using block are indented.
 */
using System;


namespace ALVITIA.Logging {

    public sealed class LogIndentation : IDisposable {

        public LogIndentation() {
            Log.Indentation++;
        }

        private bool disposedValue;

        private void Dispose(bool disposing) {
            if (!this.disposedValue) {
                if (disposing) {
                    Log.Indentation--;
                }

                this.disposedValue = true;
            }
        }

        public void Dispose() {
            this.Dispose(true);
        }

    }

}
