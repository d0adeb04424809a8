using CommonClasses.Devices.POSTerminal.Statuses;
using Newtonsoft.Json;
using System.ComponentModel;

namespace CommonClasses
{
    //
    // Сводка:
    //     Base response dto. Базовый
    //     ответ на команду.
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class BaseResponseDTO
    {
        //  Текущий статус терминала.
        [Description("Статус термінала")]
        [JsonProperty("terminal_status", Required = Required.Default)]
        public TerminalStatuses terminalStatus { get; set; }

        //
        // Сводка:
        //     Полагается true, когда
        //     операция выполнена успешно.
        [Description("Статус успішного виконання операції. При значенні False дані про помилку повертаються в полях \"code\", \"error\" та додатково \"message\"")]
        [JsonProperty("success", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool success { get; set; } = true;

        //
        // Сводка:
        //     Код ошибки выполнения операции.
        [Description("Код помилки")]
        [JsonProperty("code", Required = Required.Default)]
        public int code { get; set; }
        //
        // Сводка:
        //     Описание ошибки.
        [Description("Опис помилки")]
        [JsonProperty("error", Required = Required.Default)]
        public string error { get; set; } = string.Empty;
        //
        // Сводка:
        //     текстовое сообщение о успешности выполнения операции
        [Description("Додаткове повідомлення про помилку")]
        [JsonProperty("message", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string msg { get; set; }
        //
        // Сводка:
        //     Внутренний идентификатор
        //     операции в пределах сессии.
        [Description("Ідентифікатор операції")]
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; }
        //
        // Сводка:
        //     Результат выполнения операции.
        [Description("Результат виконання операції на терміналі")]
        [JsonProperty("result", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public ResponseDTO result { get; set; }
    }
}
