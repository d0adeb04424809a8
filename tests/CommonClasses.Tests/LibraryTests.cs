using System;
using System.IO;
using System.Net.Sockets;
using CommonClasses.ClassesExtension;
using CommonClasses.Consts;
using CommonClasses.Devices;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using CommonClasses.Helpers;
using CommonClasses.ScalesServer.Devices;
using CommonClasses.ScalesServer.Devices.ConnectProperties;
using CommonClasses.SystemErrors;
using ControlStartUp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommonClasses.Tests;

/// <summary>
/// Library behaviour that needs no host, grouped by area.
/// </summary>
public class LibraryTests
{
    static string TempDir() => Directory.CreateTempSubdirectory("lib").FullName;

    public class ProgramSettingsArgs
    {
        [Fact]
        public void OptionsFillConstsAndDefaultsCreateFolders()
        {
            var d = TempDir();
            var s = new ProgramSettings(new[] { "--config", Path.Combine(d, "a", "b", "cfg"), "--protocol", "--logs", Path.Combine(d, "lg"), "--startup", "user", "--loaddriver", "drv.exe" }).ConstsEnv;
            Assert.Equal(Path.Combine(d, "a", "b", "cfg"), s[TypeConst.pathConfig]);
            Assert.True(Directory.Exists(Path.Combine(d, "a", "b", "cfg")));
            Assert.Equal(Path.Combine(d, "lg"), s[TypeConst.pathLogs]);
            Assert.True(Directory.Exists(Path.Combine(d, "lg")));
            Assert.Equal(true, s[TypeConst.installProtocolDriver]);
            Assert.Equal(LevelStartUp.User, s[TypeConst.levelStartUp]);
            Assert.Equal("drv.exe", s[TypeConst.installPOSTerminalDriver]);
            Assert.Equal(Path.Combine((string)s[TypeConst.pathApp], "localization"), s[TypeConst.pathLangs]);
            Assert.Equal(typeOS.linux, s[TypeConst.typeOS]);
        }

        [Fact]
        public void RepeatedFlagLastWinsUnknownStartupConsumedTrailingFlagIgnored()
        {
            var d = TempDir();
            var s = new ProgramSettings(new[] { "--logs", "x", "--logs", d, "--startup", "--protocol", "--config" }).ConstsEnv;
            Assert.Equal(d, s[TypeConst.pathLogs]);
            Assert.Equal(LevelStartUp.None, s[TypeConst.levelStartUp]);
            Assert.Equal(false, s[TypeConst.installProtocolDriver]);
            Assert.Equal(Path.Combine((string)s[TypeConst.pathApp], "config"), s[TypeConst.pathConfig]);
        }
    }

    // Loading a config sets the logging sink's client id, which LoggingTests read.
    [Collection("Logging")]
    public class ServerConfigFile
    {
        [Fact]
        public void MissingFileIsCreatedThenSavedValuesReload()
        {
            var file = Path.Combine(TempDir(), "sub", "server.json");
            var c = new ServerConfig(file);
            Assert.False((bool)JObject.Parse(File.ReadAllText(file))["is_windows_7_or_lower_allowed"]);
            c.port = 9100;
            c.channel = "beta";
            Assert.True(c.SaveConfig());
            var r = new ServerConfig(file);
            Assert.Equal(9100u, r.port);
            Assert.Equal("beta", r.channel);
            Assert.True(r.ChangedChannel);
            Assert.False(string.IsNullOrEmpty(r.client));
            Assert.Equal(r.client, (string)JObject.Parse(File.ReadAllText(file))["client"]);
        }

        [Fact]
        public void OutOfRangeValuesAreCorrectedAndWritten()
        {
            var file = Path.Combine(TempDir(), "server.json");
            File.WriteAllText(file, "{\"check_updates_frequency\":1000,\"limitDaysLogs\":6}");
            var c = new ServerConfig(file);
            Assert.Equal(60u, c.check_updates_frequency);
            Assert.Equal(7u, c.limitDaysLogs);
            Assert.True(c.is_windows_7_or_lower_allowed);
            var saved = JObject.Parse(File.ReadAllText(file));
            Assert.Equal(60, (int)saved["check_updates_frequency"]);
            Assert.True((bool)saved["is_windows_7_or_lower_allowed"]);
        }

        [Fact]
        public void ValidFileIsNotRewrittenAndNoPathCannotSave()
        {
            var file = Path.Combine(TempDir(), "server.json");
            var text = "{ \"client\": \"c1\", \"check_updates_frequency\": 999, \"limitDaysLogs\": 7, \"is_windows_7_or_lower_allowed\": false }";
            File.WriteAllText(file, text);
            Assert.Equal(999u, new ServerConfig(file).check_updates_frequency);
            Assert.Equal(text, File.ReadAllText(file));
            Assert.False(new ServerConfig().SaveConfig());
        }

        [Fact]
        public void BareFileNameIsCreatedInTheCurrentFolder()
        {
            var file = Path.GetRandomFileName() + ".json";
            try
            {
                _ = new ServerConfig(file);
                Assert.True(File.Exists(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    public class DevicesConfigFile
    {
        [Fact]
        public void PosAndScaleDevicesRoundTrip()
        {
            var file = Path.Combine(TempDir(), "cfg", "devices.json");
            var c = new DevicesConfig(file);
            c.Devices.Add(new POSDeviceDTO { Id = "p1", Name = "pos", Model = DeviceModel.PAX_A930, Protocol = ProtocolType.PrivatJSON,
                properties = new TCPConnectPropertiesPOS { Host = "10.231.0.2", Port = 2000, MerchantId = "m1", MAC = "02:00:00:00:00:02" } });
            c.Devices.Add(new ScaleDeviceDTO { Id = "s1", Name = "scale", Model = ScaleModels.CAS, Properties = new ScaleLinuxRS232 { port = "/dev/ttyUSB0", baudrate = 9600 } });
            Assert.True(c.SaveConfig());

            var r = new DevicesConfig(file).Devices;
            var pos = Assert.IsType<POSDeviceDTO>(r[0]);
            Assert.Equal(("pos", DeviceModel.PAX_A930, ProtocolType.PrivatJSON), (pos.Name, pos.Model, pos.Protocol));
            var tcp = Assert.IsType<TCPConnectPropertiesPOS>(pos.properties);
            Assert.Equal(("10.231.0.2", 2000u, "m1", "02:00:00:00:00:02"), (tcp.Host, tcp.Port, tcp.MerchantId, tcp.MAC));
            var scale = Assert.IsType<ScaleDeviceDTO>(r[1]);
            Assert.Equal(("s1", ScaleModels.CAS), (scale.Id, scale.Model));
            Assert.Equal("/dev/ttyUSB0", Assert.IsType<ScaleLinuxRS232>(scale.Properties).port);
        }

        [Fact]
        public void UnknownCategoryOrMissingRequiredFailsLoad()
        {
            var file = Path.Combine(TempDir(), "devices.json");
            File.WriteAllText(file, "{\"Devices\":[{\"device_category\":\"printer\",\"name\":\"x\"}]}");
            Assert.False(new DevicesConfig().LoadFromFile(file));
            File.WriteAllText(file, "{\"Devices\":[{\"device_category\":\"pos\",\"name\":\"x\",\"model\":\"QR\",\"protocol\":\"QRPay\"}]}");
            Assert.False(new DevicesConfig().LoadFromFile(file));
            Assert.False(new DevicesConfig().SaveConfig());
        }
    }

    public class DeviceDtoJson
    {
        static DeviceDTO Read(string props) => JsonConvert.DeserializeObject<DeviceDTO>(
            "{\"name\":\"t\",\"type\":\"privatbank\",\"model\":\"PAX_A930\",\"protocol\":\"Privat JSON\",\"properties\":" + props + "}");

        [Fact]
        public void PropertiesFollowModeAndImportantChangesAreSeen()
        {
            var tcp = Read("{\"mode\":\"tcp\",\"host\":\"10.231.0.2\",\"port\":2000}");
            Assert.Equal("10.231.0.2", Assert.IsType<TCPConnectPropertiesPOS>(tcp.properties).Host);
            Assert.Equal(3u, Assert.IsType<RS232ConnectPropertiesPOS>(Read("{\"mode\":\"RS232\",\"port\":3,\"baudrate\":9600}").properties).Port);
            Assert.Equal("/dev/ttyS0", Assert.IsType<LinuxRS232ConnectPropertiesPOS>(Read("{\"mode\":\"serial\",\"port\":\"/dev/ttyS0\",\"baudrate\":9600}").properties).Port);
            Assert.Equal("tcp", (string)JObject.Parse(JsonConvert.SerializeObject(tcp))["properties"]["mode"]);

            Assert.False(tcp.HasImportantChanges(Read("{\"mode\":\"tcp\",\"host\":\"10.231.0.2\",\"port\":2000}")));
            Assert.True(tcp.HasImportantChanges(Read("{\"mode\":\"tcp\",\"host\":\"10.231.0.3\",\"port\":2000}")));
        }

        [Fact]
        public void UnknownModeRejectedAndChangeRules()
        {
            Assert.Throws<JsonSerializationException>(() => Read("{\"mode\":\"bluetooth\"}"));
            var com = Read("{\"mode\":\"rs232\",\"port\":3,\"baudrate\":9600}");
            Assert.False(com.HasImportantChanges(null));
            Assert.True(com.HasImportantChanges(Read("{\"mode\":\"rs232\",\"port\":3,\"baudrate\":9600,\"merchant_id\":\"m2\"}")));
            Assert.True(com.HasImportantChanges(Read("{\"mode\":\"serial\",\"port\":\"COM3\",\"baudrate\":9600}")));
            var other = Read("{\"mode\":\"rs232\",\"port\":3,\"baudrate\":9600}");
            other.protocol = ProtocolType.SSIJson;
            Assert.True(com.HasImportantChanges(other));
        }
    }

    public class TerminalCatalog
    {
        static TerminalsData.Terminals Load() => new(Path.Combine(AppContext.BaseDirectory, "config", "terminals.json"));

        [Fact]
        public void HardwareIdFindsKnownTerminal()
        {
            Assert.True(TerminalsData.Terminals.GetVidPidFromHardwareId(@"USB\VID_11CA&PID_0220&REV_0100", out var vid, out var pid));
            Assert.Equal(("VID_11CA", "PID_0220"), (vid, pid));
            var t = Load();
            Assert.True(t.isFoundTerminals("vid_11ca", pid, out var title));
            Assert.Equal("Verifone USB", title);
            Assert.Equal("VeriFone Inc", t.getVendorDescription(vid));
            Assert.Equal("PIN Pad VX 805", t.getProductDescription(vid, pid));
        }

        [Fact]
        public void UnknownIdsFindNothing()
        {
            Assert.False(TerminalsData.Terminals.GetVidPidFromHardwareId(@"usb\vid_11ca&pid_0220", out var vid, out var pid));
            Assert.Equal(("", ""), (vid, pid));
            var t = Load();
            Assert.False(t.isFoundTerminals("VID_0B00", "PID_0001", out var title));
            Assert.Null(title);
            Assert.Null(t.getVendorDescription("VID_FFFF"));
            Assert.Null(t.getProductDescription("VID_11CA", "PID_FFFF"));
        }
    }

    public class Validation
    {
        [Fact]
        public void EnumAndJsonValidationReportErrorData()
        {
            Assert.Equal(DeviceType.monobank, "monobank".VerificationEnum<DeviceType>().result);
            var bad = "bogus".VerificationEnum<DeviceType>();
            Assert.Equal((false, 1002), (bad.success, bad.code));
            Assert.Contains("Cannot convert 'bogus'", bad.error);
            Assert.Equal("Check the request parameters", bad.description);
            Assert.False("99".VerificationEnum<DeviceType>().success);
            var json = JObject.Parse(JsonConvert.SerializeObject(bad));
            Assert.Equal((bad.error, bad.description), ((string)json["error"], (string)json["description"]));

            Assert.Equal(5ul, Assert.IsType<PaymentDTO>("{\"amount\":5}".VerificationJSONData<PaymentDTO>().result).amount);
            var missing = "{}".VerificationJSONData<PaymentDTO>();
            Assert.Equal((false, (int)ErrorType.JsonException, "General JSON error"), (missing.success, missing.code, missing.error));
            Assert.Equal((int)ErrorType.JsonReaderException, "{\"amount\":x}".VerificationJSONData<PaymentDTO>().code);
            Assert.Contains("null or empty", "".VerificationJSONData<PaymentDTO>(Language.Uk).error);
        }

        [Fact]
        public void AdditionalDataMapsByTypeBaseAndSocketError()
        {
            var io = new DirectoryNotFoundException().AdditionalData();
            Assert.Equal((4, "Input/output error", "Check the resource availability"), (io.ErrorCode, io.ErrorMessage, io.ErrorDescription));
            Assert.Equal("Аргумент не може бути null", new ArgumentNullException().AdditionalData(Language.Uk).ErrorMessage);
            Assert.Equal(30000, new SocketException((int)SocketError.ConnectionRefused).AdditionalData().ErrorCode);
            Assert.Equal(30005, new SocketException((int)SocketError.AccessDenied).AdditionalData().ErrorCode);
            var unknown = new Exception().AdditionalData();
            Assert.Equal((99999, "Unknown error"), (unknown.ErrorCode, unknown.ErrorMessage));
        }
    }

    public class PaymentHelpers
    {
        [Fact]
        public void HelpersMapNamesCodesAndText()
        {
            Assert.Equal("MasterCard", PaymentSystems.GetPaymentSystemName("Debit MASTERCARD World"));
            Assert.Equal(TransactionType.Refund, TransactionTypeHelper.GetTransactionType(2));
            Assert.Equal("Оплата ✓", Base64Helper.Base64ToString(Base64Helper.StringToBase64("Оплата ✓")));
            Assert.Equal(new[] { DeviceModel.QR }, TerminalModels.Terminals.GetDeviceModels(PaymentMode.QR));
            Assert.Equal(new[] { DeviceModel.Verifone_All }, TerminalModels.Terminals.GetDeviceModels(DeviceType.monobank, PaymentMode.classic));
            Assert.Equal(ProtocolType.QRPay, Assert.Single(TerminalModels.Terminals.GetProtocolType(DeviceType.none, DeviceModel.QR)).Protocol);
        }

        [Fact]
        public void HelperFallbacks()
        {
            Assert.Equal("ПриватБанк Card", PaymentSystems.GetPaymentSystemName("ПриватБанк Card"));
            Assert.Equal("None", PaymentSystems.GetPaymentSystemName("visa none"));
            Assert.Equal(string.Empty, PaymentSystems.GetPaymentSystemName(null));
            Assert.Equal(TransactionType.undefined, TransactionTypeHelper.GetTransactionType(250));
            Assert.Null(Base64Helper.Base64ToString(""));
            Assert.Throws<FormatException>(() => Base64Helper.Base64ToString("@@"));
            Assert.False(new NumericAttribute().IsValid("42"));
        }
    }
}
