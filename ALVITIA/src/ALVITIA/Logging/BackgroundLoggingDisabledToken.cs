using System;

namespace ALVITIA.Logging
{
    /// <summary>
    /// This class is a token that can be used to enable the background logging again.
    /// When the token is disposed, the background logging gets enabled.
    /// </summary>
    public sealed class BackgroundLoggingDisabledToken : IDisposable
    {
        /// <summary>
        /// Not checked for null; a null handler makes Dispose throw.
        /// </summary>
        private readonly LogHandler _logservice;

        public BackgroundLoggingDisabledToken(LogHandler logservice)
        {
            this._logservice = logservice;
        }

        public void Dispose()
        {
            // Passes itself to the handler, which re-enables background logging.
            this._logservice.EnableBackgroundLogging(this);
        }
    }
}
