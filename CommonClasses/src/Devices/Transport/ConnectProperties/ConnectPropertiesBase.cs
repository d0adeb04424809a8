using Newtonsoft.Json;

namespace CommonClasses.Devices.Transport.ConnectProperties
{
    /// <summary>
    /// Base of the connection settings stored in device configs; the mode tells which transport
    /// the settings are for.
    /// </summary>
    public abstract class ConnectPropertiesBase : IConnectProperties
    {
        [JsonProperty("mode", Required = Required.Always)]
        public abstract TransportTypes Mode { get; }
    }
}

namespace CommonClasses.Devices.Transport.ConnectProperties.ConnectPropertiesList
{
    /// <summary>
    /// TCP connection settings that DeviceManager opens a TCPTransport with.
    /// </summary>
    public class TCPConnectProperties : ConnectPropertiesBase
    {
        public override TransportTypes Mode => TransportTypes.tcp;

        [JsonProperty("host", Required = Required.Always)]
        public string host { get; set; }

        [JsonProperty("port", Required = Required.Always)]
        public uint port { get; set; }
    }

    /// <summary>
    /// Serial settings that DeviceManager opens an RS232Transport with; port 3 is "COM3".
    /// </summary>
    public class RS232ConnectProperties : ConnectPropertiesBase
    {
        public override TransportTypes Mode => TransportTypes.rs232;

        [JsonProperty("port", Required = Required.Always)]
        public uint port { get; set; } = 1;

        [JsonProperty("baudrate", Required = Required.Always)]
        public uint baudrate { get; set; } = 115200;
    }
}
