using Newtonsoft.Json;

namespace CommonClasses
{
    /// <summary>
    /// DTO-структура для списка продавцов
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class Merchants
    {
        [JsonProperty("merchants", Required = Required.Always)]
        public Merchant[] merchants { get; set; } = new Merchant[0];
    }
}
