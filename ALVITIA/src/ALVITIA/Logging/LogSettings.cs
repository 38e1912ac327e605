/*
 * Holds the blacklist log filters as an immutable array built from any sequence given, or an empty
 * array for null.
 */
using System.Collections.Generic;
using System.Collections.Immutable;


namespace ALVITIA.Logging {
    public readonly struct LogSettings {

        private readonly ImmutableArray<LogMessageFilter> _blacklist_filters;

        /// <summary>
        /// A default(LogSettings) leaves the array default, which would throw on enumeration, so it
        /// is mapped to empty here.
        /// </summary>
        public ImmutableArray<LogMessageFilter> BlacklistFilters => _blacklist_filters.IsDefault ? ImmutableArray<LogMessageFilter>.Empty : _blacklist_filters;

        public LogSettings(IEnumerable<LogMessageFilter> blacklist_filters) {
            _blacklist_filters = blacklist_filters != null ? blacklist_filters.ToImmutableArray() : ImmutableArray<LogMessageFilter>.Empty;
        }

    }

}
