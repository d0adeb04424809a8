using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace CommonClasses
{
    /// <summary>
    /// DTO-структура ответа терминала
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ResponseDTO
    {
        [Description("Ідентифікатор терміналу (застаріло)")]
        [JsonProperty("terminal_id", NullValueHandling = NullValueHandling.Ignore)]
        public string terminal_id { get; set; }
        [Description("Ідентифікатор терміналу")]
        [JsonProperty("terminal", NullValueHandling = NullValueHandling.Ignore)]
        public string terminal { get => terminal_id; set => terminal_id = value; }
        [Description("Ідентифікатор продавця")]
        [JsonProperty("merchant_id", NullValueHandling = NullValueHandling.Ignore)]
        public string merchant_id { get; set; }
        private string _pan = string.Empty;
        [Description("PAN")]
        [JsonProperty("pan", NullValueHandling = NullValueHandling.Ignore)]
        public string pan
        {
            get => _pan;
            set
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(value)) _pan = "****";
                    else
                        _pan = Regex.Match(value, @"[xXхХ\*]").Success
                               ? value
                               : MaskCardNumber(value);
                }
                catch (Exception e)
                {
                    _pan = "****";
                    Log.Fatal($"MaskCardNumber => {e.Message}");
                }
            }
        }
        [Description("Номер карти з накладеною маскою")]
        [JsonProperty("card_mask", NullValueHandling = NullValueHandling.Ignore)]
        public string card_mask { get => pan; set => pan = value; }
        [Description("Термін придатності картки у форматі РРММ")]
        [JsonProperty("exp_date", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string exp_date { get; set; } = DateTime.Now.ToString("yyMM");
        [Description("Номер транзакції")]
        [JsonProperty("rrn", NullValueHandling = NullValueHandling.Ignore)]
        public string rrn { get; set; }
        [Description("Назва грошової одиниці згідно стандарту. Наприклад, ГРН")]
        [JsonProperty("currency", NullValueHandling = NullValueHandling.Ignore)]
        public string currency { get; set; }
        [Description("Код грошової одиниці. Наприклад, 980")]
        [JsonProperty("currency_code", NullValueHandling = NullValueHandling.Ignore)]
        public string currency_code { get; set; }
        [Description("Код авторизації")]
        [JsonProperty("auth_code", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string auth_code { get; set; }
        private string _date_time = DateTime.Now.ToString();
        [Description("Дата та час проведення операції")]
        [JsonProperty("date_time", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public string date_time { 
            get 
            { 
                if(string.IsNullOrEmpty(_date_time))
                    return DateTime.Now.ToString();
                else
                    return _date_time;
            } 
            set => _date_time = value; 
        }
        [Description("Номер чеку (застаріло)")]
        [JsonProperty("invoice_num", NullValueHandling = NullValueHandling.Ignore)]
        public uint invoice_num { get; set; }
        /// <summary>
        /// Данные для отображения в чеке
        /// </summary>
        [Description("Номер чеку")]
        [JsonProperty("receipt_no", NullValueHandling = NullValueHandling.Ignore)]
        public string receipt_no 
        { 
            get => invoice_num.ToString();
            set 
            { 
                if (uint.TryParse(value,out var invoiceNum)) invoice_num = invoiceNum; 
            } 
        }
        [Description("Власник картки (застаріло)")]
        [JsonProperty("card_holder", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string card_holder { get; set; }
        [Description("Власник картки")]
        [JsonProperty("owner_name", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string owner_name { get => card_holder; set => card_holder = value; }
        [Description("Назва емітента")]
        [JsonProperty("issuer_name", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string issuer_name { get; set; }
        [Description("Платіжна система")]
        [JsonProperty("payment_system", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string payment_system { get; set; }
        /// <summary>
        /// Данные сводки (дневной отчет)
        /// </summary>
        [Description("Загальна кількість чеків за операційний день")]
        [JsonProperty("totals_debit_num", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public uint totals_debit_num { get; set; }
        [JsonProperty("totals_debit_amt", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public uint totals_debit_amt { get; set; }
        [Description("Загальна кількість чеків за операційний день")]
        [JsonProperty("totals_credit_num", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public uint totals_credit_num { get; set; }
        [JsonProperty("totals_credit_amt", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public uint totals_credit_amt { get; set; }
        [Description("Загальна кількість чеків повернення за операційний день")]
        [JsonProperty("totals_cancelled_num", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public uint totals_cancelled_num { get; set; }
        [JsonProperty("totals_cancelled_amt", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public uint totals_cancelled_amt { get; set; }
        [Description("Підпис власника (застаріло)")]
        [JsonProperty("sign_verif", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool sign_verif { get; set; }
        [Description("Підпис власника")]
        [JsonProperty("signature_required", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public bool signature_required { get => sign_verif; set => sign_verif = value; }
        [Description("Номер транзакції")]
        [JsonProperty("txn_num", NullValueHandling = NullValueHandling.Ignore)]
        public uint txn_num { get; set; }
        [Description("Сума операції (застаріло)")]
        [JsonProperty("amount", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public uint amount { get; set; }
        [Description("Сума операції")]
        [JsonProperty("value", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public uint value { get => amount; set => amount = value; }
        [Description("Сума знижки")]
        [JsonProperty("add_amount", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public uint add_amount { get; set; }
        [Description("Сума знижки на певні діапазони БІН номерів карт")]
        [JsonProperty("discountedAmount", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public ulong discountedAmount { get; set; }
        [Description("Тип транзакції")]
        [JsonProperty("txn_type", NullValueHandling = NullValueHandling.Ignore)]
        public byte txn_type { get; set; }
        [Description("Метод введення картки")]
        [JsonProperty("entry_mode", NullValueHandling = NullValueHandling.Ignore)]
        public ushort entry_mode { get; set; }
        [JsonProperty("emv_aid", NullValueHandling = NullValueHandling.Ignore)]
        public string emv_aid { get; set; }
        [JsonProperty("scenario_data", NullValueHandling = NullValueHandling.Ignore)]
        public string scenario_data { get; set; }
        [Description("Інформація про термінал")]
        [JsonProperty("terminal_info", NullValueHandling = NullValueHandling.Ignore)]
        public string terminal_info { get; set; }
        private string _bankAcquirer = string.Empty;
        [Description("Банк-еквайринг (застаріло)")]
        [JsonProperty("bank_acquirer", NullValueHandling = NullValueHandling.Ignore)]
        public string bankAcquirer 
        {
            get 
            {
                if (string.IsNullOrEmpty(_bankAcquirer))
                   return terminal_id;
                else
                   return _bankAcquirer; 
            }
            set => _bankAcquirer = value; 
        }
        [Description("Банк-еквайринг")]
        [JsonProperty("bank_name", NullValueHandling = NullValueHandling.Ignore)]
        public string bank_name { get => bankAcquirer; set => bankAcquirer = value; }
        [JsonProperty("acquirer_and_seller", NullValueHandling = NullValueHandling.Ignore)]
        public string acquirer_and_seller { get => bankAcquirer; set => bankAcquirer = value; }
        /// <summary>
        /// Коллекция данных для возврата дополнительной информации от терминала 
        /// </summary>
        [Description("Додаткова інформація від терміналу")]
        [JsonProperty("additional_properties", Required = Required.Default)]
        public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
        [Description("Тип провайдера")]
        [JsonProperty("provider_type", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string provider_type { get => "POSCONTROL"; set { } }
        [JsonProperty("receipt", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string receipt { get; set; } = string.Empty;

        private string MaskCardNumber(string cardNumber)
        {
            if (string.IsNullOrWhiteSpace(cardNumber))
                return "****";

            char[] chars = cardNumber.Replace(" ", "").ToCharArray();
            for (int i = 4; i < chars.Length - 2; i++)
                chars[i] = '*';

            return new string(chars);
        }
    }
}
