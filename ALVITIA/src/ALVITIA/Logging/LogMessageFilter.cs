/*
 * Holds one log filter as a level and a file path, with null turned into empty and trailing
 * asterisks on the path turned into a wildcard flag.
 */
namespace ALVITIA.Logging {

    public readonly struct LogMessageFilter {

        private readonly string _level;
        private readonly string _file_path;
        private readonly bool _file_path_ends_with_wildcard;

        /// <summary>
        /// A default(LogMessageFilter) skips the constructor and leaves the fields null, so these
        /// getters return empty for it.
        /// </summary>
        public string Level => _level ?? string.Empty;
        public string FilePath => _file_path ?? string.Empty;
        public bool FilePathEndsWithWildcard => _file_path_ends_with_wildcard;

        public LogMessageFilter(string level, string file_path) {
            if (level == null) level = string.Empty;
            if (file_path == null) file_path = string.Empty;
            var file_path_ends_with_wildcard = false;
            if ((file_path.Length > 0) && (file_path[file_path.Length - 1] == '*')) {
                file_path_ends_with_wildcard = true;
                file_path = file_path.TrimEnd('*');
            }
            _level = level;
            _file_path = file_path;
            _file_path_ends_with_wildcard = file_path_ends_with_wildcard;
        }

    }

}
