using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CommonClasses.Devices.Search.Core
{
    /// <summary>
    /// What every found device shows, whatever search block found it.
    /// </summary>
    public class DeviceInfoBase
    {
        /// <summary>
        /// Имя устройства для показа
        /// </summary>
        [Required]
        [JsonPropertyName("display_name")]
        [JsonProperty("display_name", Required = Required.Default)]
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Адрес устройства: Com-порт или сетевой адрес
        /// </summary>
        [Required]
        [JsonPropertyName("address")]
        [JsonProperty("address", Required = Required.Default)]
        public string Address { get; set; } = string.Empty;
    }
}
