/*
 * Converts objects to and from compact JSON with Newtonsoft.Json. Both paths register the same
 * five custom converters, for dates, GUIDs, decimals, floats and nullable decimals, so text
 * written here reads back with matching formats. Settings are built fresh on every call, and
 * nothing is shared between calls.
 */
namespace GalneRa.Recover.Classes
{
    using Newtonsoft.Json;

    public class JsonSerializer
    {
        public static string SerializeToJson<T>(T value)
        {
            var jsonSerializerSettings = new JsonSerializerSettings();
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertDateTime());
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertGuid());
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertDecimal());
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertFloat());
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertNullableDecimal());
            // Formatting.None writes the whole object on one line without indentation.
            return JsonConvert.SerializeObject(value, Formatting.None, jsonSerializerSettings);
        }

        /// <summary>
        /// Newtonsoft throws if json is malformed or its shape doesn't fit T.
        /// </summary>
        public static T DeserializeJson<T>(string json)
        {
            var jsonSerializerSettings = new JsonSerializerSettings();
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertDateTime());
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertGuid());
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertDecimal());
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertFloat());
            jsonSerializerSettings.Converters.Add(new GalneRa.Framework.API.Rest.JsonCustomConverters.ConvertNullableDecimal());
            // Include assigns JSON nulls to members instead of skipping them, so a value set in
            // the constructor is overwritten by an explicit null.
            jsonSerializerSettings.NullValueHandling = NullValueHandling.Include;
            return JsonConvert.DeserializeObject<T>(json, jsonSerializerSettings);
        }
    }
}
