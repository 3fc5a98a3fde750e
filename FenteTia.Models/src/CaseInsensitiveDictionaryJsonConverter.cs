using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenteTia.Models
{
    /// <summary>
    /// Reads a JSON object into a dictionary whose keys match regardless of case. Values stay as
    /// JsonElement; the printing side converts them.
    /// </summary>
    public class CaseInsensitiveDictionaryJsonConverter : JsonConverter<Dictionary<string, object>>
    {
        public override Dictionary<string, object> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }
            var values = JsonSerializer.Deserialize<Dictionary<string, object>>(ref reader, options);
            return new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
        }

        public override void Write(Utf8JsonWriter writer, Dictionary<string, object> value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, options);
        }
    }
}
