using System.Text.Json.Serialization;

namespace CommonClasses.SwaggerSchemas.Drivers.Protocol
{
    /// <summary>
    /// JSON shape of the driver a terminal protocol works through: its file, the COM object it
    /// registers and the tool that registers it. Read and written by both Newtonsoft.Json and
    /// System.Text.Json, like POSProtocolSchema.
    /// </summary>
    public class DriverProtocolSchema
    {
        [JsonPropertyName("driver_filename")]
        [Newtonsoft.Json.JsonProperty("driver_filename")]
        public string DriverFilename { get; set; }

        [JsonPropertyName("driver_instance")]
        [Newtonsoft.Json.JsonProperty("driver_instance")]
        public string DriverInstance { get; set; }

        [JsonPropertyName("driver_register")]
        [Newtonsoft.Json.JsonProperty("driver_register")]
        public string DriverRegister { get; set; }
    }
}
