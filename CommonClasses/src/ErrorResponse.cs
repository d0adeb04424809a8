using Newtonsoft.Json;
using Swashbuckle.AspNetCore.Annotations;
using System.ComponentModel.DataAnnotations;

namespace CommonClasses
{
    /// <summary>
    /// Модел с параметрами результата ошибки.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [SwaggerSchema("ErrorResponse")]
    public class ErrorResponse
    {

        /// <summary>
        /// Полагается true, когда операция выполнена успешно.
        /// 
        /// </summary>
        [JsonProperty("success", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool success { get; set; }

        /// <summary>
        /// Код результата операции.
        /// </summary>
        [JsonProperty("code", Required = Required.Always)]
        public int code { get; set; }

        /// <summary>
        /// Код ошибки выполнения операции.
        /// </summary>
        [JsonProperty("error", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string error
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_error))
                    return description;
                else
                    return _error;
            }
            set => _error = value;
        }
        
        private string _error = string.Empty;

        /// <summary>Результат выполнения операции.</summary>
        [JsonProperty("result", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public object result { get; set; }

        /// <summary>
        /// Опис помилки
        /// 
        /// </summary>
        [JsonProperty("description", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string description { get; set; } = string.Empty;
    }
}
