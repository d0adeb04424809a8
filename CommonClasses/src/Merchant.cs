using Newtonsoft.Json;

namespace CommonClasses
{
    /// <summary>
    /// DTO-структура для отдельного продавца
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class Merchant
    {
        [JsonProperty("id", Required = Required.Always)]
        public string id { get; set; } = string.Empty;
        [JsonProperty("name", Required = Required.Default)]
        public string name { get; set; } = string.Empty;
    }
}
