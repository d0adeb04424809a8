/*
 * Describes a configured device for JSON: a fixed category from each subclass, a name, a model and
 * protocol of the subclass's chosen types, connection properties and an optional id. Every field
 * except id must be present when reading JSON.
 */
using Newtonsoft.Json;
using CommonClasses.Devices.Transport.ConnectProperties;
using ConnectPropertiesJsonConverter = CommonClasses.Devices.Transport.ConnectProperties.POS.POSConnectPropertiesJsonConverter;

namespace CommonClasses.Devices
{
    [SwaggerIgnore]
    public abstract class DeviceBase<TModel, TProtocol> : IDevice
    {
        [JsonProperty("device_category", Required = Required.Always)]
        public abstract DeviceCategory DeviceCategory { get; }

        [JsonProperty("name", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        [JsonProperty("model", Required = Required.Always)]
        public TModel Model { get; set; }

        [JsonProperty("protocol", Required = Required.Always)]
        public TProtocol Protocol { get; set; }

        /// <summary>
        /// Connection properties are read and written through the POS connect-properties converter,
        /// whichever device subclass holds them.
        /// </summary>
        [JsonProperty("properties", Required = Required.Always)]
        [JsonConverter(typeof(ConnectPropertiesJsonConverter))]
        public ConnectPropertiesBase properties { get; set; }

        /// <summary>
        /// Id may be missing from JSON. It starts empty and is left out of output only when set to
        /// null, so the empty default is still written.
        /// </summary>
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public string Id { get; set; } = string.Empty;
    }
}
