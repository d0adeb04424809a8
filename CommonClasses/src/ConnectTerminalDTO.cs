using CommonClasses;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace CommonClasses
{
    [Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "mode")]
    [JsonInheritance("tcp", typeof(TCPConnectPropertiesPOS))]
    [JsonInheritance("rs232", typeof(RS232ConnectPropertiesPOS))]
    [JsonInheritance("serial", typeof(LinuxRS232ConnectPropertiesPOS))]
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    //
    // Сводка:
    //     Свойства подключения
    //     поддерживаемые терминалом.
    public class ConnectProperties
    {
        [JsonProperty("merchant_id", Required = Required.Always)]
        public string merchant_id { get; set; }

        [JsonProperty("mode", Required = Required.Always)]
        [Required(AllowEmptyStrings = false)]
        public ConnectType mode { get; private set; } = ConnectType.serial;

        public ConnectProperties(ConnectType connectType)
        {
            mode = connectType;
        }
    }


    public class ConnectPropertiesTypes
    {
        [JsonProperty("type", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.List<object> list { get; } = new System.Collections.Generic.List<object>
                    {
                        new TCPConnectPropertiesPOS(),
                        new RS232ConnectPropertiesPOS()
                    };
    }

    /// <summary>
    /// Connect to terminal result dto.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
     public class ConnectTerminalDTO
            { 
        /// <summary>
        /// Описание подключаемого устройства
        /// </summary>
        [JsonProperty("name", Required = Required.Always)]
        [Required(AllowEmptyStrings = false)]
        public string name { get; set; }

        /// <summary>
        /// Свойства подключения поддерживаемые терминалом.
        /// </summary>
        [JsonProperty("properties", Required = Required.Always)]
        public ConnectProperties properties { get; set; }
    }
}
