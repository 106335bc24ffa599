/*
 * Json.NET converter that writes any enum as its name string via ToString; ReadJson throws
 * NotSupportedException, so it only works for writing.
 */
using Newtonsoft.Json;
using System;

namespace Assets.Scripts.Serialization.CustomJsonConverters
{
    public class RawEnumConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var castedEnum = (Enum)value;

            writer.WriteValue(castedEnum.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType.IsEnum;
        }
    }
}
