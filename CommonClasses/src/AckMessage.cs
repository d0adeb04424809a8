using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CommonClasses
{
    /// <summary>
    /// DTO-структура формата подтверждения 
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class AckMessage
    {
        /// <summary>
        /// Поле, отвечающее за тип подтверждения
        /// </summary>
        [JsonProperty("type_ack", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        [Required(AllowEmptyStrings = false)]
        public TypeAck type_ack { get; set; }
    }
}
