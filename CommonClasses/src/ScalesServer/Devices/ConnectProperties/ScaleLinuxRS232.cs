/*
 * Serial connection settings for a scale on Linux, where the port is a device name string and the
 * mode is always serial.
 */
using CommonClasses.Devices.Transport;
using CommonClasses.ScalesServer.Devices.ConnectProperties;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CommonClasses.ScalesServer.Devices.ConnectProperties
{
    public class ScaleLinuxRS232 : ScaleConnectProperties
    {
        /// <summary>
        /// Mode has no setter, so deserialization cannot change it; both System.Text.Json and
        /// Newtonsoft write it under the same name.
        /// </summary>
        [JsonPropertyName("mode")]
        [JsonProperty("mode", Required = Required.Always)]
        public override TransportTypes Mode
        {
            get
            {
                return TransportTypes.serial;
            }
        }
        

        [JsonPropertyName("port")]
        [JsonProperty("port", Required = Required.Always)]
        [Required(AllowEmptyStrings = false)]
        public string port { get; set; } = string.Empty;

        /// <summary>
        /// Newtonsoft rejects JSON without baudrate because of Required.Always, so the 115200
        /// default only applies to objects built in code or read by System.Text.Json.
        /// </summary>
        [JsonPropertyName("baudrate")]
        [JsonProperty("baudrate", Required = Required.Always)]
        public uint baudrate { get; set; } = 115200;
    }
}
