using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonClasses.Devices.Transport.ConnectProperties.POS
{
    /// <summary>
    /// Connection settings of a POS terminal: every mode carries the merchant id.
    /// </summary>
    public abstract class POSConnectPropertiesBase : ConnectPropertiesBase
    {
        [JsonProperty("merchant_id", Required = Required.Default)]
        public string MerchantId { get; set; } = string.Empty;
    }

    public class TCPConnectPropertiesPOS : POSConnectPropertiesBase
    {
        public override TransportTypes Mode => TransportTypes.tcp;

        [JsonProperty("host", Required = Required.Always)]
        public string Host { get; set; } = string.Empty;

        [JsonProperty("port", Required = Required.Always)]
        public uint Port { get; set; }

        /// <summary>
        /// The terminal's MAC address, used to find it again when its IP changes.
        /// </summary>
        [JsonProperty("mac", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MAC { get; set; }
    }

    /// <summary>
    /// A terminal on a numbered COM port (Windows).
    /// </summary>
    public class RS232ConnectPropertiesPOS : POSConnectPropertiesBase
    {
        public override TransportTypes Mode => TransportTypes.rs232;

        [JsonProperty("port", Required = Required.Always)]
        public uint Port { get; set; } = 1;

        [JsonProperty("baudrate", Required = Required.Always)]
        public uint Baudrate { get; set; } = 115200;
    }

    /// <summary>
    /// A terminal on a serial device addressed by path (Linux/Mac OS).
    /// </summary>
    public class LinuxRS232ConnectPropertiesPOS : POSConnectPropertiesBase
    {
        public override TransportTypes Mode => TransportTypes.serial;

        [JsonProperty("port", Required = Required.Always)]
        public string Port { get; set; } = string.Empty;

        [JsonProperty("baudrate", Required = Required.Always)]
        public uint Baudrate { get; set; } = 115200;
    }

    /// <summary>
    /// Picks the concrete POS connection settings by their "mode".
    /// </summary>
    public class POSConnectPropertiesJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(ConnectPropertiesBase).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            JObject obj = JObject.Load(reader);
            var mode = obj["mode"]?.ToString()?.ToLowerInvariant();

            switch (mode)
            {
                case "tcp":
                    return obj.ToObject<TCPConnectPropertiesPOS>(serializer);
                case "rs232":
                    return obj.ToObject<RS232ConnectPropertiesPOS>(serializer);
                case "serial":
                    return obj.ToObject<LinuxRS232ConnectPropertiesPOS>(serializer);
                default:
                    throw new JsonSerializationException($"Невідомий тип для properties: {mode}.");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject.FromObject(value, serializer).WriteTo(writer);
        }
    }
}
