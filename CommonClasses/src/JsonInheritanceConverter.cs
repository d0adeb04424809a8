using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonClasses
{
    /// <summary>
    /// Reads and writes a type by the JsonInheritance attributes on it: the discriminator property
    /// names the concrete type.
    /// </summary>
    public class JsonInheritanceConverter : JsonConverter
    {
        private readonly string _discriminator;

        [ThreadStatic]
        private static bool _isWriting;

        public JsonInheritanceConverter(string discriminator)
        {
            _discriminator = discriminator;
        }

        public override bool CanWrite => !_isWriting;

        public override bool CanConvert(Type objectType)
        {
            return objectType.GetTypeInfo().GetCustomAttributes<JsonInheritanceAttribute>(true).Any();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            JObject obj = JObject.Load(reader);
            var key = obj[_discriminator]?.ToString();
            var subtype = objectType.GetTypeInfo().GetCustomAttributes<JsonInheritanceAttribute>(true)
                .FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase))?.Type;

            if (subtype == null)
                throw new JsonSerializationException($"Unknown {_discriminator} '{key}' for {objectType.Name}.");

            return obj.ToObject(subtype, serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            try
            {
                _isWriting = true;
                // Each concrete type carries the discriminator as a property of its own.
                JObject.FromObject(value, serializer).WriteTo(writer);
            }
            finally
            {
                _isWriting = false;
            }
        }
    }
}
