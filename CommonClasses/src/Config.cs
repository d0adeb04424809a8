using CommonClasses.ScalesServer.Devices.ConnectProperties;
using CommonClasses.Devices.Transport.ConnectProperties;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using CommonClasses.ScalesServer.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Text.Json.Serialization;
using CommonClasses.Analitics;
using CommonClasses.AppEnvironment;

namespace CommonClasses
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum ConnectType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"tcp")]
        [System.ComponentModel.Description("Wi-Fi/Internet")]
        tcp = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"rs232")]
        [System.ComponentModel.Description("USB (Windows)")]
        rs232 = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"serial")]
        [System.ComponentModel.Description("USB (Linux/Mac OS)")]
        serial = 2,

    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum DeviceModel
    {
        [System.Runtime.Serialization.EnumMember(Value = @"none")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("none")]
        none = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"Ingenico_All")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Ingenico (всі термінали)")]
        Ingenico_All = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"Ingenico_Desk_3200")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Ingenico Desk/3200")]
        Ingenico_Desk_3200 = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"PAX_A930")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("PAX A930")]
        PAX_A930 = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"PAX_S800")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("PAX s800")]
        PAX_S800 = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"Verifone_V520")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Verifone V*520")]
        Verifone_V520 = 5,

        [System.Runtime.Serialization.EnumMember(Value = @"Verifone_V675")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Verifone V*675")]
        Verifone_V675 = 6,

        [System.Runtime.Serialization.EnumMember(Value = @"QR")]
        [PaymentMode(PaymentMode.QR)]
        [System.ComponentModel.Description("QR")]
        QR = 7,

        [System.Runtime.Serialization.EnumMember(Value = @"Verifone_All")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Verifone (всі термінали)")]
        Verifone_All = 8,

        [System.Runtime.Serialization.EnumMember(Value = @"Castles_Saturn_1000")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Castles Saturn 1000")]
        Castles_Saturn_1000 = 9,

        [System.Runtime.Serialization.EnumMember(Value = @"Tactilion_P2000L")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Tactilion P2000L")]
        Tactilion_P2000L = 10,

        [System.Runtime.Serialization.EnumMember(Value = @"NEWLAND_N950")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("NEWLAND N950")]
        NEWLAND_N950 = 11,

    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum DeviceType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"privatbank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Приватбанк")]
        privatbank = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"oschadbank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Ощадбанк")]
        oschadbank = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"monobank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Monobank")]
        monobank = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"avalbank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Райффайзен Банк")]
        avalbank = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"vostokbank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Банк ВОСТОК")]
        vostokbank = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"ukrgasbank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Укргазбанк")]
        ukrgasbank = 5,

        [System.Runtime.Serialization.EnumMember(Value = @"ukrsibbank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("УКРСИББАНК")]
        ukrsibbank = 6,

        [System.Runtime.Serialization.EnumMember(Value = @"pivdennyybank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Банк ПІВДЕННИЙ")]
        pivdennyybank = 7,

        [System.Runtime.Serialization.EnumMember(Value = @"pumb")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("ПУМБ")]
        pumb = 8,

        [System.Runtime.Serialization.EnumMember(Value = @"sensbank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Банк Сенс")]
        sensbank = 9,

        [System.Runtime.Serialization.EnumMember(Value = @"ukrposhta")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Укрпошта")]
        ukrposhta = 10,

        [System.Runtime.Serialization.EnumMember(Value = @"abank")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("А-Банк")]
        abank = 11,

        [System.Runtime.Serialization.EnumMember(Value = @"none")]
        [PaymentMode(PaymentMode.classic)]
        [System.ComponentModel.Description("Інший банк")]
        none = 9999,

    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum ProtocolType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"none")]
        [System.ComponentModel.Description("none")]
        none = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"Ingenico BPOS")]
        [System.ComponentModel.Description("Ingenico BPOS")]
        IngenicoBPOS = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"Privat JSON")]
        [System.ComponentModel.Description("Privat JSON")]
        PrivatJSON = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"SSI JSON")]
        [System.ComponentModel.Description("SSI JSON")]
        SSIJson = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"SSI ECR")]
        [System.ComponentModel.Description("SSI ECR")]
        SSIECR = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"Verifone Printec")]
        [System.ComponentModel.Description("Verifone Printec (PosApi)")]
        VerifonePrintec = 5,

        [System.Runtime.Serialization.EnumMember(Value = @"Excellio")]
        [System.ComponentModel.Description("Excellio")]
        Excellio = 6,

        [System.Runtime.Serialization.EnumMember(Value = @"GPE")]
        [System.ComponentModel.Description("GPE")]
        GPE = 7,

        [System.Runtime.Serialization.EnumMember(Value = @"QRPay")]
        [System.ComponentModel.Description("QR pay")]
        QRPay = 8,

        [System.Runtime.Serialization.EnumMember(Value = @"BPOS1 (NO CONFIRM)")]
        [System.ComponentModel.Description("BPOS1 (NO CONFIRM)")]
        BPOS1_NO_CONFIRM = 9,

        [System.Runtime.Serialization.EnumMember(Value = @"KKM 2.0")]
        [System.ComponentModel.Description("KKM 2.0")]
        KKM_2_0 = 10,

        [System.Runtime.Serialization.EnumMember(Value = @"KKM 3.0")]
        [System.ComponentModel.Description("KKM 3.0")]
        KKM_3_0 = 11,

        [System.Runtime.Serialization.EnumMember(Value = @"Asap (PEK)")]
        [System.ComponentModel.Description("Asap (PEK)")]
        Asap_PEC = 12,

    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum TypeAck
    {
        [System.Runtime.Serialization.EnumMember(Value = @"none")]
        [System.ComponentModel.Description("Невідомо")]
        None = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"delivery")]
        [System.ComponentModel.Description("Доставлено")]
        Delivery = 1,

    }

    public enum TransactionType : byte
    {
        undefined = 0,

        Purchase = 1,

        Refund = 2,

        Void = 3,

        Completion = 4,

        XBalance = 5,

        ZBalance = 6,

        TxnNum = 7,

        Connection = 8,

        PrintZBalance = 9,

        PrintBatchJournal = 10,

        Confirm = 11,

        ReadDiscount = 12,

        TxnDataByInv = 13,

        TxnDataByOrder = 14,

        BalanceInq = 15,

        Deposit = 16,

        StartScenario = 17,

        FileReceived = 18,

        Ping = 19,

        CashAdvance = 20,

        AccountFunding = 21,

        AccountConfirmation = 22,

        PurchaseWithCashback = 23,

        Preauthorization = 24,

        SalePreauth = 25,

        VoidPreauth = 26,

        Cash = 27,

        Balance = 28,

        Echo = 29,

        PartialVoid = 30,

    }

    public enum Language
    {
        En = 0,

        Uk = 1,

    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum PaymentMode
    {
        [System.Runtime.Serialization.EnumMember(Value = @"classic")]
        [System.ComponentModel.Description("Класична оплата")]
        classic = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"QR")]
        [System.ComponentModel.Description("QR-оплата")]
        QR = 1,

    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum typeOS
    {
        [System.Runtime.Serialization.EnumMember(Value = @"unknown")]
        unknown = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"win")]
        win = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"linux")]
        linux = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"mac")]
        mac = 3,

    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum OSFamily
    {
        [System.Runtime.Serialization.EnumMember(Value = @"unknown")]
        unknown = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"win-x86")]
        win_x86 = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"linux-x86_64")]
        linux_x86_64 = 2,

    }

}

namespace CommonClasses.AppEnvironment
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum OSType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"unknown")]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"win")]
        Win = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"linux")]
        Linux = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"mac")]
        Mac = 3,
    }
}

namespace CommonClasses.AppEnvironment
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum ArchitectureType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"unknown")]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"X86")]
        x86 = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"X64")]
        x64 = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"ARM")]
        ARM = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"ARM64")]
        ARM64 = 4,
    }
}

namespace CommonClasses.AppEnvironment
{
    public interface IAppEnvironment
    {
        [System.Text.Json.Serialization.JsonIgnore]
        string EnvType { get; }
        void Build();
    }
}

namespace CommonClasses.Consts
{
    public enum TypeConst
    {
        typeOS = 0,
        appName = 1,
        appVersion = 2,
        appBuild = 3,
        pathApp = 4,
        pathConfig = 5,
        pathLogs = 6,
        pathLangs = 7,
        pathBackup = 8,
        pathUpdate = 9,
        pathDB = 10,
        pathReports = 11,
        architecture = 12,
        appLang = 13,
        levelStartUp = 14,
        installProtocolDriver = 15,
        installPOSTerminalDriver = 16
    }

}

namespace CommonClasses.Devices
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    public interface IScaleDevice : IDevice
    {
        ScaleModels Model { get; set; }
        ScaleProtocols Protocol { get; set; }
        ScaleConnectProperties Properties { get; set; }
    }
    
    public interface IDevice
    {
        string Id { get; set; }
        string Name { get; set; }
        DeviceCategory DeviceCategory { get; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public enum DeviceCategory
    {
        [System.Runtime.Serialization.EnumMember(Value = @"unknown")]
        [System.ComponentModel.Description("Unknown")]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"pos")]
        [System.ComponentModel.Description("POS terminal")]
        POS = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"scale")]
        [System.ComponentModel.Description("Scale")]
        Scale = 2
    }
}

namespace CommonClasses.Analitics
{
    public enum AnalyticEvents
    {
        None = 0,
        Client_info = 1,
        App_start = 2,
        App_stop = 3,
        App_restart = 4,
        Purchase = 5,
        Refund = 6,
        Devices = 7,
        Add_devices = 8,
        Del_devices = 9,
    }

    enum EventTypes
    {
        None = 0,
        Client_info = 1,
        App_start = 2,
        App_stop = 3,
        App_restart = 4,
        Devices = 5,
        Add_devices = 6,
        Del_devices = 7,
        Purchase = 8,
        Refund = 9,
    }
    
    public enum LogLevel
    {
        [System.Runtime.Serialization.EnumMember(Value = @"none")]
        None = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"info")]
        Info = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"warning")]
        Warning = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"error")]
        Error = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"debug")]
        Debug = 4
    }
}
