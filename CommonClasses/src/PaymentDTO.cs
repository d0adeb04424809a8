using Newtonsoft.Json;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace CommonClasses
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [SwaggerSchema("PaymentDTO")]
    public class PaymentDTO
    {
        /// <summary>Сумма (все в копейках).</summary>
        [JsonProperty("amount", Required = Required.Always)]
        [Required(ErrorMessage = "Field 'amount' is required.")]
        [Numeric()]
        public ulong amount { get; set; }

        /// <summary>Скидка.</summary>
        [JsonProperty("discount", Required = Required.Default)]
        public ulong discount { get; set; }

        /// <summary>Количество частей.</summary>
        [JsonProperty("amountOfParts", Required = Required.Default)]
        public ulong amountOfParts { get; set; }

        /// <summary>Сумма со скидкой.</summary>
        [JsonProperty("discountedAmount", Required = Required.Default)]
        public ulong discountedAmount { get; set; }

        /// <summary>Ид. мерчанта.</summary>
        [JsonProperty("merchant_id", Required = Required.Default)]
        public string merchant_id { get; set; }

        /// <summary>Внутренний идентификатор операции в пределах сессии.</summary>
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 12);

        [JsonProperty("step", Required = Required.Default)]
        public uint step { get; set; }

        //
        // Сводка:
        //     Необходимо ли подтверждать транзакцию.
        [JsonProperty("require_ack", Required = Required.Default)]
        public bool RequireAck { get; set; }
    }
}
