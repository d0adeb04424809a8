using System;
using CommonClasses.ScalesServer.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace CommonClasses.Devices
{
    /// <summary>
    /// A POS terminal entry of the devices config.
    /// </summary>
    public class POSDeviceDTO : DeviceBase<DeviceModel, ProtocolType>
    {
        public override DeviceCategory DeviceCategory => DeviceCategory.POS;

        /// <summary>
        /// The bank the terminal serves.
        /// </summary>
        [JsonProperty("type", Required = Required.Default)]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceType Type { get; set; }

        /// <summary>
        /// The bank's name as the user typed it, for a bank not in the list (DeviceType.none).
        /// </summary>
        [JsonProperty("bank_name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string BankName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Reads a device of the devices config as a POS terminal or a scale by its "device_category".
    /// </summary>
    public class DeviceJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IDevice);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            JObject obj = JObject.Load(reader);
            var category = obj["device_category"]?.ToObject<DeviceCategory>(serializer);

            switch (category)
            {
                case DeviceCategory.POS:
                    return obj.ToObject<POSDeviceDTO>(serializer);
                case DeviceCategory.Scale:
                    return obj.ToObject<ScaleDeviceDTO>(serializer);
                default:
                    throw new JsonSerializationException($"Unknown device_category '{obj["device_category"]}'.");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
