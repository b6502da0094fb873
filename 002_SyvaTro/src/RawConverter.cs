/*
 * Reads any JSON value, object, array or scalar, as its raw JSON text into a string, and writes
 * such a string back out verbatim as raw JSON rather than as a quoted string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;

namespace SyvaTro
{
    public class RawConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null token yields a null string rather than the text "null".
            if (reader.TokenType == JsonToken.Null) return null;
            var raw = JRaw.Create(reader);            
            return raw.ToString(CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteRawValue((string)value);
        }
    }    
}
