using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace ALVITIA.Standard {

    public class BetterEnumConverter : StringEnumConverter {

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            var reader_string = reader.Value?.ToString();
            // A null or empty JSON value gives index 0 of Enum.GetValues instead of reaching the
            // base converter. That is the lowest member by underlying value, not the first
            // declared. A nullable enum is left to the base converter, which reads it as null.
            if (string.IsNullOrEmpty(reader_string) && Nullable.GetUnderlyingType(objectType) == null) {
                var enums = Enum.GetValues(objectType);
                return enums.GetValue(0);
            }
            return base.ReadJson(reader, objectType, existingValue, serializer);
        }

    }

}
