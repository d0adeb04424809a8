using System;

using CommonClasses.ScalesServer.Devices.ConnectProperties;
using CommonClasses.Devices.Transport.ConnectProperties;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonClasses.ScalesServer.Devices
{
    class ConnectPropertiesJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IConnectProperties).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            var mode = obj["mode"]?.ToString()?.ToLowerInvariant();

            switch (mode)
            {
                case "rs232":
                    {
                        return obj.ToObject<ScaleRS232>(serializer);
                    }
                case "serial":
                    {
                        return obj.ToObject<ScaleLinuxRS232>(serializer);
                    }
                case "tcp":
                    {
                        return obj.ToObject<ScaleTCP>(serializer);
                    }
                default:
                    throw new InvalidOperationException($"Невідомий тип для properties: {mode}.");
            }
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject.FromObject(value, serializer).WriteTo(writer);
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ScaleDeviceDTO : CommonClasses.Devices.IScaleDevice
    {
        /// <summary>
        /// ID устройства.
        /// </summary>
        /// <example>c6d5831d-2e0d-4314-a78f-6a3a6d177fba</example>
        [Newtonsoft.Json.JsonProperty("id", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string? Id { get; set; }

        /// <summary>
        /// Имя устройства.
        /// </summary>
        /// <example>POS-терминал Ingenico iSC480</example>
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false)]
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Категория устройства.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("device_category", Required = Newtonsoft.Json.Required.Always)]
        [System.Text.Json.Serialization.JsonPropertyName("device_category")]
        public CommonClasses.Devices.DeviceCategory DeviceCategory { get => CommonClasses.Devices.DeviceCategory.Scale; }

        /// <summary>
        /// Модель устройства.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("model", Required = Newtonsoft.Json.Required.Always)]
        [System.Text.Json.Serialization.JsonPropertyName("model")]
        public ScaleModels Model { get; set; }

        /// <summary>
        /// Протокол обмена данными.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("protocol", Required = Newtonsoft.Json.Required.Always)]
        [System.Text.Json.Serialization.JsonPropertyName("protocol")]
        public ScaleProtocols Protocol { get; set; }

        /// <summary>
        /// Параметры подключения.
        /// </summary>
        [JsonConverter(typeof(ConnectPropertiesJsonConverter))]
        [System.ComponentModel.DataAnnotations.Required]
        [Newtonsoft.Json.JsonProperty("properties", Required = Newtonsoft.Json.Required.Always)]
        [System.Text.Json.Serialization.JsonPropertyName("properties")]
        public ConnectProperties.ScaleConnectProperties Properties { get; set; }

        [Newtonsoft.Json.JsonProperty("code_registration", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonPropertyName("code_registration")]
        public string? codeRegistation { get; set; } = string.Empty;
    }

}
namespace CommonClasses.ScalesServer.Devices.ConnectProperties
{
    public abstract class ScaleConnectProperties : CommonClasses.Devices.Transport.ConnectProperties.IConnectProperties
    {
        /// <summary>
        /// Режим подключения. 
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("mode")]
        [Newtonsoft.Json.JsonProperty("mode", Required = Newtonsoft.Json.Required.Always)]
        public abstract CommonClasses.Devices.Transport.TransportTypes Mode { get; }
    }
}
