using Newtonsoft.Json;
using Swashbuckle.AspNetCore.Annotations;
using System.ComponentModel;

namespace CommonClasses
{
    //
    // Сводка:
    //     parameters of performvoid
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [SwaggerSchema("PerformVoidDTO")]
    public class PerformVoidDTO : PaymentDTO
    {
        //
        // Сводка:
        //     Номер чека.
        [JsonProperty("invoicenum", Required = Required.Default)]
        [SwaggerSchema("invoicenum", Description = "Номер чека.")]
        public string invoicenum { get; set; } = string.Empty;

        /// <summary>Ид. транзакции.</summary>
        [JsonProperty("rrn", Required = Required.Default)]
        [Description("Ідентифікатор транзакції.")]
        [SwaggerSchema("rrn", Description = "Ідентифікатор транзакції.")]
        public string rrn { get; set; } = string.Empty;

        //
        // Сводка:
        //     Код авторизации.
        [JsonProperty("auth_code", Required = Required.Default)]
        [Description("Код авторизації.")]
        [SwaggerSchema("auth_code", Description = "Код авторизації.")]
        public string auth_code { get; set; } = string.Empty;
    }
}
