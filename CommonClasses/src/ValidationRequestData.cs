using Newtonsoft.Json;
using Swashbuckle.AspNetCore.Annotations;
using System.ComponentModel.DataAnnotations;
namespace CommonClasses
{
    /// <summary>
    /// Модел с результатом проверки запроса.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [SwaggerSchema("ValidationRequestData")]
    public class ValidationRequestData
    {
        /// <summary>
        /// Полагается true, когда операция выполнена успешно.
        /// 
        /// </summary>
        [JsonProperty("success", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool success { get; set; }

        /// <summary>
        /// Код результата выполнения операции.
        /// </summary>
        [JsonProperty("code", Required = Required.Always)]
        public int code { get; set; }

        /// <summary>
        /// Текстовое пояснение ошибки.
        /// </summary>
        [JsonProperty("error", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string error { get; set; } = string.Empty;

        /// <summary>Результат выполнения операции.</summary>
        [JsonProperty("result", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public object result { get; set; }

        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        [JsonProperty("description", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string description { get; set; } = string.Empty;
    }
}
