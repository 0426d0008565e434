/*
 * Converts DateTime values for System.Text.Json: Write always emits UTC with millisecond
 * precision, and Read returns times adjusted to UTC.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.Tracking.Events.JsonConverters
{
    /// <summary>
    /// Writes a time as UTC in ISO 8601 and reads it back as UTC.
    /// </summary>
    internal class UtcDateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // AssumeUniversal treats a string without an offset as UTC, and AdjustToUniversal
            // converts one with an offset, so "+02:00" yields a time two hours earlier.
            return DateTime.Parse(reader.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            // An Unspecified or Local value is converted as local time; ticks below a millisecond
            // are dropped, so a round trip can lose them.
            writer.WriteStringValue(value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
        }
    }
}
