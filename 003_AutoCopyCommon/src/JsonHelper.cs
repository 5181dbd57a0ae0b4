/*
 * Central System.Text.Json setup. One shared options instance, built once in the static
 * constructor, writes IP addresses as strings and enums by name. Serialize, Deserialize and
 * DeepClone all go through it, so data written here reads back with the same converters.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AutoCopyCommon
{
    public static class JsonHelper
    {
        private class IPAddressConverter : JsonConverter<System.Net.IPAddress>
        {
            public override System.Net.IPAddress Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                string? str = reader.GetString();
                // Text that is not a valid IPv4 or IPv6 address becomes IPAddress.None instead of
                // throwing.
                return System.Net.IPAddress.TryParse(str, out var ip) ? ip : System.Net.IPAddress.None;
            }

            public override void Write(Utf8JsonWriter writer, System.Net.IPAddress value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.ToString());
            }
        }

        static JsonHelper()
        {
            options = new JsonSerializerOptions
            {
                WriteIndented = false
            };
            options.Converters.Add(new IPAddressConverter());
            options.Converters.Add(new JsonStringEnumConverter()); // JSON leggibile
        }
        private static readonly JsonSerializerOptions options;

        public static string Serialize<T>(T obj, bool indented = false)
        {
            // Options become read-only once used, so each call makes a copy with its own
            // WriteIndented. The copy keeps both converters.
            var opts = new JsonSerializerOptions(options) { WriteIndented = indented };
            return JsonSerializer.Serialize(obj, opts);
        }
        public static T? Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, options);

        /// <summary>
        /// Re-reads the element's raw JSON text with the shared options.
        /// </summary>
        public static T? Deserialize<T>(JsonElement element) => JsonSerializer.Deserialize<T>(element.GetRawText(), options);
        /// <summary>
        /// Fa una deep copy dell'oggetto serializzandolo e deserializzandolo.
        /// </summary>
        public static T? DeepClone<T>(T obj)
        {
            // Only members the serializer writes survive the round trip, and a null obj comes back
            // as null.
            var json = JsonHelper.Serialize(obj);
            return JsonHelper.Deserialize<T>(json);
        }
    }
}
