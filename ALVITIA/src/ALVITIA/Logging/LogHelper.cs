namespace ALVITIA.Logging {

    public static class LogHelper {

        /// <summary>
        /// The file name of a caller path, for '\' and '/' separators alike.
        /// </summary>
        public static string GetFileName(string file_path) {
            if (file_path == null) return string.Empty;
            return file_path.Substring(file_path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

    }

}
