using CommonClasses.Devices;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace CommonClasses
{
    //
    // Сводка:
    //     Device dto. Устройство.
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DeviceDTO
    {
        [JsonProperty("name", Required = Required.Always)]
        [Required(AllowEmptyStrings = false)]
        public string name { get; set; }

        [JsonProperty("device_category", Required = Required.Default)]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceCategory DeviceCategory => DeviceCategory.POS;

        [JsonProperty("type", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceType type { get; set; }

        [JsonProperty("model", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceModel model { get; set; }

        [JsonProperty("protocol", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ProtocolType protocol { get; set; }

        [JsonProperty("properties", Required = Required.Always)]
        [JsonConverter(typeof(POSConnectPropertiesJsonConverter))]
        public POSConnectPropertiesBase properties { get; set; }

        [JsonProperty("connected", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool connected { get; set; }

        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [Required(AllowEmptyStrings = true)]
        public string id { get; set; } = string.Empty;

        [JsonProperty("bank_name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [Required(AllowEmptyStrings = true)]
        public string BankName { get; set; } = string.Empty;

        [JsonProperty("last_operation_id", Required = Required.Default)]
        [Required(AllowEmptyStrings = true)]
        public string lastOperationId { get; set; } = string.Empty;

        [JsonProperty("verify_payment_system", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool verifyPaymentSystem { get; set; }

        [JsonProperty("code_registration", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [Required(AllowEmptyStrings = true)]
        public string codeRegistation { get; set; } = string.Empty;
       
    }
}
