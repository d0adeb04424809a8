using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using CommonClasses.Devices;
using CommonClasses.SwaggerSchemas.Drivers.Protocol;

namespace CommonClasses.SwaggerSchemas.Devices.POS
{
    /// <summary>
    /// JSON shape of one terminal protocol. It is read and written by both Newtonsoft.Json and
    /// System.Text.Json, so each property carries attributes for both.
    /// </summary>
    public class POSProtocolSchema
    {
        /// <summary>
        /// Both serializers leave this out of JSON, so the protocol travels only as the string in
        /// Value.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ProtocolType Protocol { get; set; }

        /// <summary>
        /// The setter parses case-insensitively. An unknown name is ignored and leaves Protocol
        /// unchanged, which on a fresh object is the enum's zero value. A name read in any casing
        /// is written back in the enum's own spelling.
        /// </summary>
        [Required]
        [JsonPropertyName("value")]
        [Newtonsoft.Json.JsonProperty("value", Required = Newtonsoft.Json.Required.Always)]
        public string Value
        {
            get
            {
                return Protocol.ToString();
            }
            set
            {
                if (Enum.TryParse(value, true, out ProtocolType result))
                    Protocol = result;
            }
        }

        [Required]
        [JsonPropertyName("description")]
        [Newtonsoft.Json.JsonProperty("description", Required = Newtonsoft.Json.Required.Always)]
        public string Description { get; set; }

        /// <summary>
        /// flag to indicate whether driver is used to implement communication with terminal via a driver or custom implemented
        /// </summary>
        [Required]
        [JsonPropertyName("driver_used")]
        [Newtonsoft.Json.JsonProperty("driver_used", Required = Newtonsoft.Json.Required.Always)]
        public bool DriverUsed { get; set; }

        /// <summary>
        /// default TCP port for communication to this terminal via TCP IP
        /// </summary>
        [Required]
        [JsonPropertyName("tcp_port")]
        [Newtonsoft.Json.JsonProperty("tcp_port", Required = Newtonsoft.Json.Required.Always)]
        public uint DefaultTCPPort { get; set; }

        /// <summary>
        /// Newtonsoft uses Required.Default here, so it accepts a missing key and the list stays
        /// null despite the Required attribute.
        /// </summary>
        [Required]
        [JsonPropertyName("support_tcp_ports")]
        [Newtonsoft.Json.JsonProperty("support_tcp_ports", Required = Newtonsoft.Json.Required.Default)]
        public List<uint> SupportTCPPorts { get; set; }

        /// <summary>
        /// setting DefaultBaudrate, describes the baudrate of the protocol when communication through the COM port
        /// </summary>
        [Required]
        [JsonPropertyName("baudrate")]
        [Newtonsoft.Json.JsonProperty("baudrate", Required = Newtonsoft.Json.Required.Always)]
        public uint DefaultBaudrate { get; set; } = 115200;

        /// <summary>
        /// flag that the protocol supports connecting terminals via TCP / IP
        /// </summary>
        [JsonPropertyName("support_tcp_connection")]
        [Newtonsoft.Json.JsonProperty("support_tcp_connection", Required = Newtonsoft.Json.Required.Always)]
        public bool SupportTCPConnection { get; set; }

        /// <summary>
        /// flag that the protocol supports connecting terminals via serial port
        /// </summary>
        [JsonPropertyName("support_com_connection")]
        [Newtonsoft.Json.JsonProperty("support_com_connection", Required = Newtonsoft.Json.Required.Always)]
        public bool SupportCOMConnection { get; set; }

        /// <summary>
        /// flag indicating multiple accounts per terminal
        /// </summary>
        [JsonPropertyName("support_multi_merchants")]
        [Newtonsoft.Json.JsonProperty("support_multi_merchants", Required = Newtonsoft.Json.Required.Always)]
        public bool SupportMultiMerchants { get; set; }

        /// <summary>
        /// This starts non-null for objects built in code. When reading, Required.Always makes
        /// Newtonsoft reject a missing or null value.
        /// </summary>
        [Required]
        [JsonPropertyName("driver_protocol")]
        [Newtonsoft.Json.JsonProperty("driver_protocol", Required = Newtonsoft.Json.Required.Always)]
        public DriverProtocolSchema DriverProtocol { get; set; } = new DriverProtocolSchema();
    }
}
