/*
 * Schema that pairs a terminal's device record with its merchants, with every member initialised
 * non-null. The USB data is left out of both JSON serializers, while device and merchants are
 * required in both.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using CommonClasses.TerminalsData;

namespace CommonClasses.SwaggerSchemas.Devices.POS
{
    public class POSTerminalSchema
    {
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public DeviceDataUSB DeviceUSB { get; set; } = new DeviceDataUSB();

        [Required]
        [JsonPropertyName("device")]
        [Newtonsoft.Json.JsonProperty("device", Required = Newtonsoft.Json.Required.Always)]
        public DeviceDTO Device { get; set; } = new DeviceDTO();

        [Required]
        [JsonPropertyName("merchants")]
        [Newtonsoft.Json.JsonProperty("merchants", Required = Newtonsoft.Json.Required.Always)]
        public Merchant[] Merchants { get; set; } = new Merchant[0];
    }
}
