using CommonClasses.Devices.Search.Core;
using CommonClasses.Drivers;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace CommonClasses.Devices.Search.USB
{
    /// <summary>
    /// Описывает устройство подключённое через Usb
    /// </summary>
    public class UsbDeviceInfo : DeviceInfoBase
    {
        /// <summary>
        /// Номер порта
        /// </summary>
        [Required]
        [JsonPropertyName("port_number")]
        [JsonProperty("port_number", Required = Required.DisallowNull)]
        public uint? PortNumber { get; set; } = null;

        /// <summary>
        /// Pnp идентификатор устройства
        /// </summary>
        [Required]
        [JsonPropertyName("pnp_device_id")]
        [JsonProperty("pnp_device_id", Required = Required.Default)]
        public string PnpDeviceId { get; set; } = null;

        /// <summary>
        /// Статус установки драйвера на ПК
        /// </summary>
        [Required]
        [JsonPropertyName("driver_status")]
        [JsonProperty("driver_status", Required = Required.Default)]
        public Statuses DriverStatus { get; set; }

        /// <summary>
        /// Требуется перезагрузка компьютера для установки драйвера устройства
        /// </summary>
        [Required]
        [JsonPropertyName("need_reboot")]
        [JsonProperty("need_reboot", Required = Required.Always)]
        public bool NeedReboot { get; set; } = false;

        /// <summary>
        /// Идентификатор производителя устройства
        /// </summary>
        [Required]
        [JsonPropertyName("vendor_id")]
        [JsonProperty("vendor_id", Required = Required.Always)]
        public string VendorId { get; set; } = string.Empty;

        /// <summary>
        /// Производитель
        /// </summary>
        [Required]
        [JsonPropertyName("vendor_description")]
        [JsonProperty("vendor_description", Required = Required.Always)]
        public string VendorDescription { get; set; } = string.Empty;

        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        [Required]
        [JsonPropertyName("device_id")]
        [JsonProperty("device_id", Required = Required.Always)]
        public string DeviceId { get; set; } = string.Empty;

        /// <summary>
        /// Устройство
        /// </summary>
        [Required]
        [JsonPropertyName("device_description")]
        [JsonProperty("device_description", Required = Required.Always)]
        public string DeviceDescription { get; set; } = string.Empty;

        /// <summary>
        /// Com-порт
        /// </summary>
        [Required]
        [JsonPropertyName("port")]
        [JsonProperty("port", Required = Required.Always)]
        public string Port { get; set; } = string.Empty;

        /// <summary>
        /// Имя Com-порта
        /// </summary>
        [Required]
        [JsonPropertyName("port_name")]
        [JsonProperty("port_name", Required = Required.Always)]
        public string DevicePortName { get; set; } = string.Empty;

        /// <summary>
        /// Имя устройства
        /// </summary>
        [Required]
        [JsonPropertyName("device_name")]
        [JsonProperty("device_name", Required = Required.Always)]
        public string DeviceName { get; set; } = string.Empty;
    }

}
