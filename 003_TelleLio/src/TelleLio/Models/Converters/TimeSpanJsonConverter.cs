/*
 * Newtonsoft.Json converter that maps TimeSpan and TimeSpan? to duration strings of the form
 * PT{h}H{m}M{s}S. Writing formats the hours, minutes and seconds components. Reading accepts an
 * optional leading minus and fills any missing unit with 0 to rebuild a full PT...H...M...S
 * string; it then reads each number back out of that string by the positions of its unit letters.
 * Strings without the PT prefix fall back to TimeSpan.Parse, and any token other than a string or
 * null is rejected.
 */
using Newtonsoft.Json;
using System;

namespace TelleLio.Models.Converters
{
    public class TimeSpanJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            if (value is TimeSpan)
            {
                TimeSpan timeSpan = (TimeSpan)value;
                // Only the Hours, Minutes and Seconds components are used, so days and fractions
                // are left out: 1.02:03:04.5 is written as PT2H3M4S.
                string timeString = String.Format("PT{0}H{1}M{2}S", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                writer.WriteValue(timeString);
            }
            else
            {
                throw new JsonSerializationException("Expected TimeSpan object value.");
            }
        }

        private bool IsNullableType(Type objectType)
        {
            return objectType.IsGenericType && (objectType.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            bool isNullable = IsNullableType(objectType);
            if (reader.TokenType == JsonToken.Null)
            {
                // Null is accepted only when the target is TimeSpan?; a plain TimeSpan target gets
                // an exception.
                if (isNullable == false)
                {
                    throw new JsonSerializationException(String.Format("Cannot convert null value to {0}.", objectType));
                }

                return null;
            }

            Type t = (isNullable) ? Nullable.GetUnderlyingType(objectType) : objectType;

            if (reader.TokenType == JsonToken.String)
            {
                string timeString = reader.Value.ToString();
                string timeStringCorrect = "PT";
                string sign = "";
                // Only PT and -PT count as the duration form, so strings like 01:30:00 or P1DT2H
                // take the TimeSpan.Parse route, and whatever Parse throws is replaced by the PT
                // message.
                if (timeString.StartsWith("PT") == false && timeString.StartsWith("-PT") == false)
                {
                    //if it doesn't, attempt to parse, throw exception on failure
                    try
                    {
                        return TimeSpan.Parse(timeString);
                    }
                    catch (Exception ex)
                    {
                    }
                    throw new JsonSerializationException("TimeSpan text should start with PT");
                }
                else
                {
                    // The sign is removed so "PT" sits at index 0 for the substring offsets; it is
                    // applied to every unit at the end.
                    if (timeString.StartsWith("-"))
                    {
                        sign = "-";
                        timeString = timeString.Substring(1);
                    }

                    // Each position is the first H, M or S, so the units must appear in that
                    // order; otherwise a substring length below goes negative and an exception is
                    // thrown.
                    int hours = timeString.IndexOf("H");
                    int minutes = timeString.IndexOf("M");
                    int seconds = timeString.IndexOf("S");

                    if (hours == -1)
                    {
                        timeStringCorrect += "0H";
                    }
                    else
                    {
                        timeStringCorrect += timeString.Substring(2, hours - 2) + "H";
                    }

                    // From here hours and minutes point into the rebuilt string, and the parse
                    // steps take their start offsets from there.
                    hours = timeStringCorrect.IndexOf("H");

                    if (minutes == -1)
                    {
                        timeStringCorrect += "0M";
                    }
                    else if (timeString.IndexOf("H") == -1)
                    {
                        timeStringCorrect += timeString.Substring(2, minutes - 2) + "M";
                    }
                    else if (timeString.IndexOf("H") != -1)
                    {
                        // hours now indexes the rebuilt string, but the rebuilt prefix up to H was
                        // copied unchanged from the input, so the same offset works in timeString:
                        // PT1H30M gives Substring(4, 2) = 30.
                        timeStringCorrect += timeString.Substring(hours + 1, minutes - hours - 1) + "M";
                    }

                    minutes = timeStringCorrect.IndexOf("M");

                    // Seconds start after M when M is present, else after H, else right after PT;
                    // PT45S becomes PT0H0M45S.
                    if (seconds == -1)
                    {
                        timeStringCorrect += "0S";
                    }
                    else if (timeString.IndexOf("H") == -1 && timeString.IndexOf("M") == -1)
                    {
                        timeStringCorrect += timeString.Substring(2, seconds - 2) + "S";
                    }
                    else if (timeString.IndexOf("M") != -1)
                    {
                        timeStringCorrect += timeString.Substring(timeString.IndexOf("M") + 1, seconds - timeString.IndexOf("M") - 1) + "S";
                    }
                    else
                    {
                        timeStringCorrect += timeString.Substring(hours + 1, seconds - hours - 1) + "S";
                    }

                    seconds = timeStringCorrect.IndexOf("S");

                    // Each unit must be a whole integer, so PT1.5S ends in the S exception; the
                    // rebuilt PT1H30M0S reads back as 1, 30 and 0.
                    int hour = 0;
                    if (hours != -1 && int.TryParse(timeStringCorrect.Substring(2, hours - 2), out hour) == false)
                    {
                        throw new JsonSerializationException("H could not be converted to Int32");
                    }

                    int minute = 0;
                    if (minutes != -1 && int.TryParse(timeStringCorrect.Substring(hours + 1, minutes - hours - 1), out minute) == false)
                    {
                        throw new JsonSerializationException("M could not be converted to Int32");
                    }

                    int second = 0;
                    if (seconds != -1 && int.TryParse(timeStringCorrect.Substring(minutes + 1, seconds - minutes - 1), out second) == false)
                    {
                        throw new JsonSerializationException("S could not be converted to Int32");
                    }

                    // The sign is applied to every unit, so -PT1H30M becomes -01:30:00.
                    if (sign.Equals("-"))
                    {
                        hour *= -1;
                        minute *= -1;
                        second *= -1;
                    }

                    // The TimeSpan constructor carries overflow between units, so PT90M yields
                    // 01:30:00.
                    return new TimeSpan(hour, minute, second);
                }
            }

            // Numbers and other tokens that are neither null nor string end here.
            throw new JsonSerializationException(String.Format("Unexpected token {0} when parsing TimeSpan.", reader.TokenType));
        }


        public override bool CanConvert(Type objectType)
        {
            var targetType = IsNullableType(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType;
            return typeof(TimeSpan) == targetType;
        }

    }
}
