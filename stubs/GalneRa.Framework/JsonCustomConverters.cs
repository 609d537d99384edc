// Stand-in for the maker's framework library (GalneRa.Framework), holding only the JSON
// converters the kiosk's JsonSerializer adds. This is a stand-in, not the real library. Each
// converter writes and reads its type in one fixed, culture-invariant form:
//   DateTime and DateTime?  "yyyy-MM-ddTHH:mm:ss" string (no fraction, no zone), null for a null DateTime?
//   Guid                    "D" string, e.g. "0f8fad5b-d9cb-469f-a165-70867728950e"
//   decimal and decimal?    JSON number, invariant digits as decimal.ToString gives them, null for a null decimal?
//   float                   JSON number, invariant round-trip digits ("R")
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace GalneRa.Framework.API.Rest
{
    public class JsonCustomConverters
    {
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        private const string GuidFormat = "D";

        /// <summary>
        /// DateTime and DateTime? as "yyyy-MM-ddTHH:mm:ss". Fractions of a second are not written,
        /// and the kind is dropped, so a value reads back as the same wall-clock second.
        /// </summary>
        public class ConvertDateTime : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }
                writer.WriteValue(((DateTime)value).ToString(DateTimeFormat, CultureInfo.InvariantCulture));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return NullOrFail(objectType, reader);
                }
                // The reader may already have turned the string into a date.
                if (reader.TokenType == JsonToken.Date && reader.Value is DateTime)
                {
                    return (DateTime)reader.Value;
                }
                DateTime result;
                if (reader.TokenType == JsonToken.String
                    && DateTime.TryParseExact((string)reader.Value, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    return result;
                }
                throw Fail(reader, "a date as \"" + DateTimeFormat + "\"");
            }
        }

        /// <summary>
        /// Guid as its "D" form.
        /// </summary>
        public class ConvertGuid : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Guid);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(((Guid)value).ToString(GuidFormat));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                Guid result;
                if (reader.TokenType == JsonToken.String
                    && Guid.TryParseExact((string)reader.Value, GuidFormat, out result))
                {
                    return result;
                }
                throw Fail(reader, "a Guid in \"" + GuidFormat + "\" form");
            }
        }

        /// <summary>
        /// decimal as a plain invariant JSON number.
        /// </summary>
        public class ConvertDecimal : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(decimal);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteRawValue(((decimal)value).ToString(CultureInfo.InvariantCulture));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ReadDecimal(reader);
            }
        }

        /// <summary>
        /// decimal? as a plain invariant JSON number, or null.
        /// </summary>
        public class ConvertNullableDecimal : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(decimal?);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }
                writer.WriteRawValue(((decimal)value).ToString(CultureInfo.InvariantCulture));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                return ReadDecimal(reader);
            }
        }

        /// <summary>
        /// float as a plain invariant JSON number with round-trip digits. NaN and infinities have
        /// no such form and are refused.
        /// </summary>
        public class ConvertFloat : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(float);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                float number = (float)value;
                if (Single.IsNaN(number) || Single.IsInfinity(number))
                {
                    throw new JsonSerializationException("A float must be a finite number to be written as JSON: " + number.ToString(CultureInfo.InvariantCulture));
                }
                writer.WriteRawValue(number.ToString("R", CultureInfo.InvariantCulture));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float)
                {
                    return Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
                }
                throw Fail(reader, "a number");
            }
        }

        private static decimal ReadDecimal(JsonReader reader)
        {
            if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float)
            {
                return Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
            }
            throw Fail(reader, "a number");
        }

        private static object NullOrFail(Type objectType, JsonReader reader)
        {
            if (Nullable.GetUnderlyingType(objectType) != null)
            {
                return null;
            }
            throw Fail(reader, "a value, not null,");
        }

        private static JsonSerializationException Fail(JsonReader reader, string expected)
        {
            return new JsonSerializationException("Expected " + expected + " at " + reader.Path + " but found " + reader.TokenType + " " + Convert.ToString(reader.Value, CultureInfo.InvariantCulture) + ".");
        }
    }
}
