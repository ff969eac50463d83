/*
 * Newtonsoft.Json converter for DateTime and DateTime? that keeps only the calendar date. Writing
 * emits midnight of the value's day in ISO form, and reading cuts off whatever time the token
 * carries. JSON null passes through as null in both directions, and any other value type makes
 * WriteJson throw.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;

namespace TelleLio.Models.Converters
{
    public class DateTimeJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                // These settings stay on the writer after this call, so later dates written
                // through the same writer also get ISO format and UTC handling.
                writer.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                writer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;

                writer.WriteValue(new DateTime(date.Year, date.Month, date.Day));
            }
            else
            {
                throw new JsonSerializationException("Expected DateTime object value.");
            }

        }


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // A DateTimeOffset gives its clock time at its own offset, not UTC, so 22:30 at +02:00
            // keeps that day; strings are parsed with the invariant culture.
            DateTime date = reader.Value is DateTimeOffset ? ((DateTimeOffset)reader.Value).DateTime : Convert.ToDateTime(reader.Value, CultureInfo.InvariantCulture);

            return new DateTime(date.Year, date.Month, date.Day);
 
        }

        public override bool CanConvert(Type objectType)
        {
            var targetType = IsNullableType(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType;
            return typeof(DateTime) == targetType;
        }

        private bool IsNullableType(Type objectType)
        {
            return objectType.IsGenericType && (objectType.GetGenericTypeDefinition() == typeof(Nullable<>));
        }
    }
}
