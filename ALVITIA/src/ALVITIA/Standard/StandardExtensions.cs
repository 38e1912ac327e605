/*
 * String, object and sequence helpers. FromJson and ToJson share one static settings object, so
 * both directions use the same property naming rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ALVITIA.Standard
{
    public static class StandardStringExtensions
    {
        /// <summary>
        /// JSON with camel-cased property names and dictionary keys as they are.
        /// </summary>
        static readonly JsonSerializerSettings _json_settings = new JsonSerializerSettings { ContractResolver = new CamelCaseExceptDictionaryKeysResolver() };

        public static string UppercaseFirst(this string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Only the first character is upper-cased, using the current culture, and the rest is
            // kept as it is; "abc" gives "Abc". Null and empty text are returned unchanged.
            return char.ToUpper(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// The number the text holds, or default_value when it holds none.
        /// </summary>
        public static int ToInteger(this string value, int default_value)
        {
            // TryParse fails on null, empty, non-numeric and out-of-range text such as
            // "3000000000", and each of these yields default_value.
            return int.TryParse(value, out var result) ? result : default_value;
        }

        public static string NullIfEmpty(this string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _json_settings);
        }

        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value, _json_settings);
        }
    }

    public static class StandardCollectionExtensions
    {
        public static string Join(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        public static bool None<T>(this IEnumerable<T> values, Func<T, bool> predicate)
        {
            // True when no element matches, so an empty sequence gives true.
            return !values.Any(predicate);
        }
    }
}
