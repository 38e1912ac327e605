/*
 * Global switch, off by default, for serializing objects into options.
 */
using Newtonsoft.Json;

namespace ALVITIA.DatabaseSchema
{
    public static class SchemaOptions
    {
        public static bool SerializeObjectsIntoOptions = false;
    }
}
