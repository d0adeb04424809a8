/*
 * Defines scale models and scale protocols as enums that carry string enum converters for both
 * Newtonsoft.Json and System.Text.Json. Newtonsoft's StringEnumConverter reads the EnumMember
 * values, such as "cas" or "mettler_toledo", as the names written and read. The Description texts
 * hold the human-readable labels.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace CommonClasses.ScalesServer.Devices
{
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ScaleModels
    {
        [EnumMember(Value = "cas")]
        [System.ComponentModel.Description("CAS")]
        CAS,
        [EnumMember(Value = "acom")]
        [System.ComponentModel.Description("Acom")]
        Acom,
        [EnumMember(Value = "mettler_toledo")]
        [System.ComponentModel.Description("MettlerToledo")]
        MettlerToledo,
        [EnumMember(Value = "vagar")]
        [System.ComponentModel.Description("Vagar")]
        Vagar,
        [EnumMember(Value = "dniproves")]
        [System.ComponentModel.Description("Дніпровес (всі моделі)")]
        Dniproves,
        [EnumMember(Value = "ppr")]
        [System.ComponentModel.Description("Промприлад (всі моделі)")]
        PPR,
        /// <summary>
        /// None covers any scale outside the listed models, and its Ukrainian label reads as other
        /// scales.
        /// </summary>
        [EnumMember(Value = "none")]
        [System.ComponentModel.Description("Інші ваги")]
        None
    }

    /// <summary>
    /// Protocols are declared separately from models, and nothing here ties a protocol to a model.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ScaleProtocols
    {
        [EnumMember(Value = "cas_ap")]
        [System.ComponentModel.Description("CAS AP")]
        CAS_AP,
        [EnumMember(Value = "mtte")]
        [System.ComponentModel.Description("Mettler Toledo Tiger E")]
        MettlerToledoTigerE
    }
}
