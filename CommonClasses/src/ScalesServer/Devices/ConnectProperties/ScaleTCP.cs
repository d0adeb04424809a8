/*
 * TCP scale connection settings with a fixed tcp mode, a host, and a port that defaults to 3000.
 */
using CommonClasses.Devices.Transport;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CommonClasses.ScalesServer.Devices.ConnectProperties
{
    public class ScaleTCP : ScaleConnectProperties
    {
        [JsonPropertyName("mode")]
        [JsonProperty("mode", Required = Required.Always)]
        public override TransportTypes Mode
        {
            get
            {
                return TransportTypes.tcp;
            }
        }


        [JsonPropertyName("host")]
        [JsonProperty("host", Required = Required.Always)]
        [Required(AllowEmptyStrings = false)]
        public string host { get; set; }

        [JsonPropertyName("port")]
        [JsonProperty("port", Required = Required.Always)]
        public uint port { get; set; } = 3000;
    }
}
