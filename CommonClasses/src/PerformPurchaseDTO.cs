using Newtonsoft.Json;
using Swashbuckle.AspNetCore.Annotations;

namespace CommonClasses
{
    /// <summary>perform the purchase</summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [SwaggerSchema("PerformPurchaseDTO")]
    public class PerformPurchaseDTO : PaymentDTO
    {
        [JsonProperty("facepay", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool facepay { get; set; }
    }
}
