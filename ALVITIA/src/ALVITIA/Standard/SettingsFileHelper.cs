using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace ALVITIA.Standard
{
    /// <summary>
    /// Stores one setting per file: the empty value as an empty file, any other value as a JSON
    /// string, so every string reads back unchanged.
    /// </summary>
    public static class SettingsFileHelper
    {
        public enum LoadStringResult
        {
            STRING_SUCCESS,
            FILE_IS_EMPTY,
            UNKNOWN_ERROR,
            FILE_DOES_NOT_EXIST,
            STRING_DESERIALIZATION_FAILED_FILE_CORRUPTED,
        }

        /// <summary>
        /// Writes the value to each path, creating its folder; success is false when a write fails.
        /// </summary>
        public static void Save(Wrapper wrapper, SettingsKey key, SettingsValue value, string[] paths, int attempt, out bool success)
        {
            string text = value;
            var content = text.Length == 0 ? string.Empty : JsonConvert.ToString(text);
            try
            {
                foreach (var path in paths)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, content, Encoding.UTF8);
                }
                success = true;
            }
            catch (Exception e)
            {
                Log.Warning($"Saving the setting {key} failed (attempt {attempt}): {e.Message}");
                success = false;
            }
        }

        /// <summary>
        /// Reads the first path that exists. Exceptions of the read are not caught here.
        /// </summary>
        public static void Load(Wrapper wrapper, string[] paths, int attempt, out string value, out LoadStringResult result)
        {
            value = null;
            foreach (var path in paths)
            {
                if (!File.Exists(path))
                {
                    continue;
                }
                // A read that throws (e.g. the file is held open elsewhere) reaches the caller,
                // which tries again.
                var content = File.ReadAllText(path, Encoding.UTF8);
                if (content.Length == 0)
                {
                    value = string.Empty;
                    result = LoadStringResult.FILE_IS_EMPTY;
                    return;
                }
                try
                {
                    value = JsonConvert.DeserializeObject<string>(content);
                }
                catch (JsonException)
                {
                    value = null;
                }
                result = value == null ? LoadStringResult.STRING_DESERIALIZATION_FAILED_FILE_CORRUPTED : LoadStringResult.STRING_SUCCESS;
                return;
            }
            result = LoadStringResult.FILE_DOES_NOT_EXIST;
        }
    }
}
