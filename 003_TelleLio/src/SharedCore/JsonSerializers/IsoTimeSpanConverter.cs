using System;
using System.Xml;
using Newtonsoft.Json;

namespace SharedCore.JsonSerializers
{
    /// <summary>
    /// Writes TimeSpan values as ISO 8601 durations ("PT9H30M"), the form the WCF service reads and
    /// writes, and reads them back.
    /// </summary>
    public class IsoTimeSpanConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(XmlConvert.ToString((TimeSpan)value));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return objectType == typeof(TimeSpan?) ? null : (object)TimeSpan.Zero;
            }
            return XmlConvert.ToTimeSpan((string)reader.Value);
        }
    }
}
