/*
 * RS232 scale connection settings with a numeric port; the mode is always rs232, and both JSON
 * libraries use the same lowercase names.
 */
using CommonClasses.Devices.Transport;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CommonClasses.ScalesServer.Devices.ConnectProperties
{
    public class ScaleRS232 : ScaleConnectProperties
    {
        [JsonPropertyName("mode")]
        [JsonProperty("mode", Required = Required.Always)]
        public override TransportTypes Mode
        {
            get 
            { 
                return TransportTypes.rs232; 
            }
        }

        /// <summary>
        /// The defaults of port 1 and 115200 baud fill absent fields only under System.Text.Json,
        /// because Newtonsoft requires both fields to be present.
        /// </summary>
        [JsonPropertyName("port")]
        [JsonProperty("port", Required = Required.Always)]
        [Required(AllowEmptyStrings = false)]
        public uint port { get; set; } = 1;

        [JsonPropertyName("baudrate")]
        [JsonProperty("baudrate", Required = Required.Always)]
        public uint baudrate { get; set; } = 115200;
    }
}
