/*
 * Catalogues which terminal models each bank device type offers, which protocol a model speaks,
 * and the connection settings of each protocol. GetBankDevices gives the per-bank model list, and
 * GetDeviceModels intersects enum values with the PaymentModeAttribute on each field.
 * GetProtocolInformation builds a POSProtocolSchema from per-protocol defaults, overriding ports
 * from the two bank/protocol tables. The list overload of GetProtocolType assembles those schemas
 * for one bank and model pair. Human-readable names come from DescriptionAttribute and fall back
 * to the enum name.
 */
using CommonClasses.SwaggerSchemas.Drivers.Protocol;
using CommonClasses.SwaggerSchemas.Devices.POS;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;

namespace CommonClasses.TerminalModels
{
    public static class Terminals
    {
        #region GetDescription

        /// <summary>
        /// Reads the DescriptionAttribute on the enum field named by value. SingleOrDefault means
        /// more than one such attribute throws, while none returns the plain enum name. A value
        /// with no matching field, or a null value, throws before any attribute is read.
        /// </summary>
        public static string GetDescription<T>(T value)
        {
            var description = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)
                .SingleOrDefault() as DescriptionAttribute;

            if (description != null)
            {
                return description.Description;
            }
            else
            {
                return value.ToString();
            }
        }

        #endregion GetDescription

        #region PaymentMode

        /// <summary>
        /// A field without a PaymentModeAttribute returns false, so it is left out of every
        /// payment-mode list below. Only the first attribute of that type is considered, since
        /// GetCustomAttribute expects at most one.
        /// </summary>
        private static bool IsPaymentMode<T>(T value, PaymentMode paymentMode) where T : Enum
        {
            var attr = (PaymentModeAttribute)Attribute.GetCustomAttribute(
                value
                .GetType()
                .GetField(value.ToString()), typeof(PaymentModeAttribute));

            return attr != null && attr.PaymentModes.Contains(paymentMode);
        }

        #endregion PaymentMode

        #region GetBankDevices

        /// <summary>
        /// Builds a fresh list on each call, in the order the entries are added. Device types with
        /// no case here get an empty list. DeviceType.none returns every model except none and QR.
        /// </summary>
        public static List<Device> GetBankDevices(DeviceType deviceType)
        {
            List<Device> list_devices = new List<Device>();

            switch (deviceType)
            {
                case DeviceType.oschadbank:
                    {
                        list_devices.Add(new Device() { Value = DeviceModel.Ingenico_All, Description = GetDescription<DeviceModel>(DeviceModel.Ingenico_All) });
                        list_devices.Add(new Device() { Value = DeviceModel.Verifone_All, Description = GetDescription<DeviceModel>(DeviceModel.Verifone_All) });
                        break;
                    }
                case DeviceType.privatbank:
                    {
                        list_devices.Add(new Device() { Value = DeviceModel.Ingenico_All, Description = GetDescription<DeviceModel>(DeviceModel.Ingenico_All) });
                        list_devices.Add(new Device() { Value = DeviceModel.PAX_A930, Description = GetDescription<DeviceModel>(DeviceModel.PAX_A930) });
                        list_devices.Add(new Device() { Value = DeviceModel.NEWLAND_N950, Description = GetDescription<DeviceModel>(DeviceModel.NEWLAND_N950) });
                        list_devices.Add(new Device() { Value = DeviceModel.PAX_S800, Description = GetDescription<DeviceModel>(DeviceModel.PAX_S800) });
                        list_devices.Add(new Device() { Value = DeviceModel.Verifone_V520, Description = GetDescription<DeviceModel>(DeviceModel.Verifone_V520) });
                        list_devices.Add(new Device() { Value = DeviceModel.Verifone_V675, Description = GetDescription<DeviceModel>(DeviceModel.Verifone_V675) });

                        break;
                    }
                case DeviceType.monobank:
                    {
                        list_devices.Add(new Device() { Value = DeviceModel.Verifone_All, Description = GetDescription<DeviceModel>(DeviceModel.Verifone_All) });
                        break;
                    }
                // These four device types share the single Ingenico_All entry.
                case DeviceType.pivdennyybank:
                case DeviceType.ukrgasbank:
                case DeviceType.ukrsibbank:
                case DeviceType.vostokbank:
                    {
                        list_devices.Add(new Device() { Value = DeviceModel.Ingenico_All, Description = GetDescription<DeviceModel>(DeviceModel.Ingenico_All) });
                        break;
                    }
                case DeviceType.avalbank:
                    {
                        list_devices.Add(new Device() { Value = DeviceModel.Verifone_All, Description = GetDescription<DeviceModel>(DeviceModel.Verifone_All) });
                        list_devices.Add(new Device() { Value = DeviceModel.Castles_Saturn_1000, Description = GetDescription<DeviceModel>(DeviceModel.Castles_Saturn_1000) });
                        list_devices.Add(new Device() { Value = DeviceModel.Ingenico_All, Description = GetDescription<DeviceModel>(DeviceModel.Ingenico_All) });
                        break;
                    }
                case DeviceType.pumb:
                    {
                        list_devices.Add(new Device() { Value = DeviceModel.Verifone_All, Description = GetDescription<DeviceModel>(DeviceModel.Verifone_All) });
                        list_devices.Add(new Device() { Value = DeviceModel.Castles_Saturn_1000, Description = GetDescription<DeviceModel>(DeviceModel.Castles_Saturn_1000) });
                        break;
                    }
                case DeviceType.sensbank:
                    {
                        list_devices.Add(new Device() { Value = DeviceModel.Verifone_All, Description = GetDescription<DeviceModel>(DeviceModel.Verifone_All) });
                        list_devices.Add(new Device() { Value = DeviceModel.Ingenico_All, Description = GetDescription<DeviceModel>(DeviceModel.Ingenico_All) });
                        break;
                    }
                case DeviceType.ukrposhta:
                    {
                        list_devices.Add(new Device() { Value = DeviceModel.Verifone_All, Description = GetDescription<DeviceModel>(DeviceModel.Verifone_All) });
                        list_devices.Add(new Device() { Value = DeviceModel.Ingenico_All, Description = GetDescription<DeviceModel>(DeviceModel.Ingenico_All) });
                        break;
                    }
                case DeviceType.abank:
                    {
                        list_devices.Add(new Device() { Value = DeviceModel.Ingenico_All, Description = GetDescription<DeviceModel>(DeviceModel.Ingenico_All) });
                        break;
                    }

                // Acts as the unfiltered catalogue. It walks the models in enum declaration order,
                // so this list follows that order.
                case DeviceType.none:
                    {
                        foreach (DeviceModel device in Enum.GetValues(typeof(DeviceModel)))
                        {
                            switch (device)
                            {
                                // none is not a real model and QR is not a physical terminal, so
                                // neither is offered here.
                                case DeviceModel.none:
                                case DeviceModel.QR:
                                    break;
                                default:
                                    {
                                        list_devices.Add(new Device() { Value = device, Description = GetDescription<DeviceModel>(device) });
                                        break;
                                    }
                            }
                        }

                        break;
                    }
            }

            return list_devices;
        }

        #endregion GetBankDevices

        #region DeviceList

        /// <summary>
        /// Keeps only device types whose PaymentModeAttribute lists the requested mode, in enum
        /// declaration order.
        /// </summary>
        public static DeviceType[] GetDeviceTypes(PaymentMode paymentMode)
        {
            return
            Enum.GetValues(typeof(DeviceType))
                .Cast<DeviceType>()
                .Where(e => IsPaymentMode(e, paymentMode))
                .ToArray();
        }

        /// <summary>
        /// Keeps models whose PaymentModeAttribute includes the mode, regardless of bank.
        /// </summary>
        public static DeviceModel[] GetDeviceModels(PaymentMode paymentMode)
        {
            return
            Enum.GetValues(typeof(DeviceModel))
                .Cast<DeviceModel>()
                .Where(e => IsPaymentMode(e, paymentMode))
                .ToArray();
        }

        /// <summary>
        /// The result follows enum declaration order, not the order of GetBankDevices. For example,
        /// if the mode is on PAX_A930 but not on Ingenico_All, privatbank yields only PAX_A930. A
        /// bank with an empty device list yields an empty array.
        /// </summary>
        public static DeviceModel[] GetDeviceModels(DeviceType deviceType, PaymentMode paymentMode)
        {
            var bankDevices = GetBankDevices(deviceType);
            return
            Enum.GetValues(typeof(DeviceModel))
                .Cast<DeviceModel>()
                .Where(e => IsPaymentMode(e, paymentMode) && bankDevices.Any(d => d.Value == e))
                .ToArray();
        }

        #endregion DeviceList

        /// <summary>
        /// Returns the single primary protocol of a model. Models without a case here, such as
        /// NEWLAND_N950 and none, give ProtocolType.none, even though the list overload below still
        /// returns schemas for NEWLAND_N950.
        /// </summary>
        public static ProtocolType GetProtocolType(DeviceModel deviceModel)
        {
            var protocol = ProtocolType.none;

            switch (deviceModel)
            {
                case DeviceModel.Ingenico_All:
                    {
                        protocol = ProtocolType.IngenicoBPOS;
                        break;
                    }
                case DeviceModel.PAX_A930:
                case DeviceModel.PAX_S800:
                case DeviceModel.Verifone_V520:
                case DeviceModel.Verifone_V675:
                    {
                        protocol = ProtocolType.PrivatJSON;
                        break;
                    }
                case DeviceModel.QR:
                    {
                        protocol = ProtocolType.QRPay;
                        break;
                    }
                case DeviceModel.Verifone_All:
                case DeviceModel.Castles_Saturn_1000:
                    {
                        protocol = ProtocolType.VerifonePrintec;
                        break;
                    }
                case DeviceModel.Tactilion_P2000L:
                    {
                        protocol = ProtocolType.Asap_PEC;
                        break;
                    }
            }

            return protocol;
        }

        /// <summary>
        /// Bank-specific default TCP port per bank/protocol pair. Pairs missing here use the
        /// fallback written in each case of GetProtocolInformation. Every default listed here also
        /// appears in that pair's _portMap list, for example oschadbank's 2100 is in 2000, 2100,
        /// 3000.
        /// </summary>
        private static readonly Dictionary<(DeviceType, ProtocolType), uint> _defaultPortMap =
        new Dictionary<(DeviceType, ProtocolType), uint>
        {
            { (DeviceType.privatbank, ProtocolType.IngenicoBPOS), 2000 },
            { (DeviceType.ukrsibbank, ProtocolType.IngenicoBPOS), 2001 },
            { (DeviceType.oschadbank, ProtocolType.IngenicoBPOS), 2100 }
        };

        /// <summary>
        /// Bank-specific list of allowed TCP ports. Pairs absent here get a one-element list
        /// holding the protocol's fallback port.
        /// </summary>
        private static readonly Dictionary<(DeviceType, ProtocolType), List<uint>> _portMap =
            new Dictionary<(DeviceType, ProtocolType), List<uint>>
            {
                { (DeviceType.privatbank,  ProtocolType.IngenicoBPOS),     new List<uint> { 2000 } },
                { (DeviceType.ukrsibbank,  ProtocolType.IngenicoBPOS),     new List<uint> { 2001, 2100, 3000 } },
                { (DeviceType.oschadbank,  ProtocolType.IngenicoBPOS),     new List<uint> { 2000, 2100, 3000 } },   
                { (DeviceType.abank,       ProtocolType.IngenicoBPOS),     new List<uint> { 2000, 3000 } },
                { (DeviceType.pumb,        ProtocolType.VerifonePrintec),  new List<uint> { 2000, 5000, 5001 } }
            };

        /// <summary>
        /// Extension on ProtocolType that builds a new schema per call. Ports are keyed by (bank,
        /// protocol), so the same protocol can default to different ports per bank. Protocols
        /// without a case, including none, return null. Every protocol the list overload passes in
        /// has a case, so that list never contains null.
        /// </summary>
        public static POSProtocolSchema GetProtocolInformation(this ProtocolType protocolType, DeviceType bank)
        {
            switch (protocolType)
            {
                // BPOS1_NO_CONFIRM shares this configuration, but Protocol keeps the requested
                // variant. Only IngenicoBPOS keys exist in the port tables, so BPOS1_NO_CONFIRM
                // always gets 3000 and the list 3000. For IngenicoBPOS, privatbank gets 2000 and
                // the list 2000, and ukrsibbank gets 2001 and the list 2001, 2100, 3000. abank has
                // no default entry, so it gets 3000 with the list 2000, 3000.
                case ProtocolType.IngenicoBPOS:
                case ProtocolType.BPOS1_NO_CONFIRM:
                    {
                        // This driver-backed protocol names the COM ProgID that the Drivers class
                        // maps back to the same string.
                        return new POSProtocolSchema()
                        {
                            Protocol = protocolType,
                            Description = GetDescription(protocolType),
                            DefaultBaudrate = 115200,
                            DefaultTCPPort = _defaultPortMap.TryGetValue((bank, protocolType), out var port) ? port : 3000,
                            SupportTCPPorts = _portMap.TryGetValue((bank, protocolType), out var ports) ? ports : new List<uint> { 3000 },
                            SupportCOMConnection = true,
                            SupportTCPConnection = true,
                            SupportMultiMerchants = true,
                            DriverUsed = true,
                            DriverProtocol = new DriverProtocolSchema
                            {
                                DriverFilename = "ECRcommX.dll",
                                DriverInstance = "ECRCommX.BPOS1Lib",
                                DriverRegister = "regsvr32"
                            }
                        };
                    }
                // No table entry uses PrivatJSON, so every bank gets port 2000 and the list 2000.
                // No driver is declared for it.
                case ProtocolType.PrivatJSON:
                    {
                        return new POSProtocolSchema()
                        {
                            Protocol = protocolType,
                            Description = GetDescription(protocolType),
                            DefaultBaudrate = 115200,
                            DefaultTCPPort = _defaultPortMap.TryGetValue((bank, protocolType), out var port) ? port : 2000,
                            SupportTCPPorts = _portMap.TryGetValue((bank, protocolType), out var ports) ? ports : new List<uint> { 2000 },
                            SupportCOMConnection = true,
                            SupportTCPConnection = true,
                            SupportMultiMerchants = true
                        };
                    }
                // This is the only protocol here built with COM disabled, so it is TCP only.
                // Without table entries it uses port 3000.
                case ProtocolType.SSIJson:
                    {
                        return new POSProtocolSchema()
                        {
                            Protocol = protocolType,
                            Description = GetDescription(protocolType),
                            DefaultBaudrate = 115200,
                            DefaultTCPPort = _defaultPortMap.TryGetValue((bank, protocolType), out var port) ? port : 3000,
                            SupportTCPPorts = _portMap.TryGetValue((bank, protocolType), out var ports) ? ports : new List<uint> { 3000 },
                            SupportCOMConnection = false,
                            SupportTCPConnection = true,
                            SupportMultiMerchants = true
                        };
                    }

                // Declares a COM driver but does not assign SupportMultiMerchants, unlike the
                // other driver-backed protocols here. It falls back to port 2000 with the list
                // 2000.
                case ProtocolType.SSIECR:
                    {
                        return new POSProtocolSchema()
                        {
                            Protocol = protocolType,
                            Description = GetDescription(protocolType),
                            DefaultBaudrate = 115200,
                            DefaultTCPPort = _defaultPortMap.TryGetValue((bank, protocolType), out var port) ? port : 2000,
                            SupportTCPPorts = _portMap.TryGetValue((bank, protocolType), out var ports) ? ports : new List<uint> { 2000 },
                            SupportCOMConnection = true,
                            SupportTCPConnection = true,
                            DriverUsed = true,
                            DriverProtocol = new DriverProtocolSchema
                            {
                                DriverFilename = "AxECR98.dll",
                                DriverInstance = "AxECR98.AxECRClass98",
                                DriverRegister = "regsvr32"
                            }
                        };
                    }
                // pumb has a port list but no default entry. It therefore gets the fallback 5001,
                // which is also in its list 2000, 5000, 5001. Other banks get 5001 and the list
                // 5001. Only the driver file name is set, with no instance or register command.
                case ProtocolType.VerifonePrintec:
                    {
                        return new POSProtocolSchema()
                        {
                            Protocol = protocolType,
                            Description = GetDescription(protocolType),
                            DefaultBaudrate = 115200,
                            DefaultTCPPort = _defaultPortMap.TryGetValue((bank, protocolType), out var port) ? port : 5001,
                            SupportTCPPorts = _portMap.TryGetValue((bank, protocolType), out var ports) ? ports : new List<uint> { 5001 },
                            SupportCOMConnection = true,
                            SupportTCPConnection = true,
                            SupportMultiMerchants = true,
                            DriverUsed = true,
                            DriverProtocol = new DriverProtocolSchema()
                            {
                                DriverFilename = "posnet.dll"
                            }
                        };
                    }
                // The TCP port is 0 and no port list is assigned, although TCP is flagged as
                // supported.
                case ProtocolType.KKM_2_0:
                    {
                        return new POSProtocolSchema()
                        {
                            Protocol = protocolType,
                            Description = GetDescription(protocolType),
                            DefaultBaudrate = 115200,
                            DefaultTCPPort = 0,
                            SupportCOMConnection = true,
                            SupportTCPConnection = true
                        };
                    }

                case ProtocolType.KKM_3_0:
                    {
                        return new POSProtocolSchema()
                        {
                            Protocol = protocolType,
                            Description = GetDescription(protocolType),
                            DefaultBaudrate = 115200,
                            DefaultTCPPort = 0,
                            SupportCOMConnection = true,
                            SupportTCPConnection = true
                        };
                    }

                // Only the protocol and description are filled in. No baud rate, ports or
                // connection flags are set.
                case ProtocolType.QRPay:
                    {
                        return new POSProtocolSchema()
                        {
                            Protocol = protocolType,
                            Description = GetDescription(protocolType)
                        };
                    }

                // No table entry uses Asap_PEC, so every bank gets 57771 and the list 57771.
                case ProtocolType.Asap_PEC:
                    {
                        return new POSProtocolSchema()
                        {
                            Protocol = protocolType,
                            Description = GetDescription(protocolType),
                            DefaultBaudrate = 115200,
                            DefaultTCPPort = _defaultPortMap.TryGetValue((bank, protocolType), out var port) ? port : 57771,
                            SupportTCPPorts = _portMap.TryGetValue((bank, protocolType), out var ports) ? ports : new List<uint> { 57771 },
                            SupportCOMConnection = true,
                            SupportTCPConnection = true,
                            SupportMultiMerchants = true,
                            DriverUsed = true,
                            DriverProtocol = new DriverProtocolSchema()
                            {
                                DriverFilename = "asapecr.dll"
                            }
                        };
                    }

                // Unrecognised protocols yield null rather than throwing.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lists every protocol schema a model supports for a bank, with each schema carrying that
        /// bank's ports. Order follows the Add calls. For example, Verifone_V520 with privatbank
        /// gives six entries: PrivatJSON, VerifonePrintec, SSIJson, SSIECR, KKM_2_0 and KKM_3_0.
        /// Any other bank gives the last five. Models without a case, such as none, return an empty
        /// list.
        /// </summary>
        public static List<POSProtocolSchema> GetProtocolType(DeviceType deviceType, DeviceModel deviceModel)
        {
            var l_protocol = new List<POSProtocolSchema>();

            switch (deviceModel)
            {
                case DeviceModel.Ingenico_All:
                    {
                        l_protocol.Add(GetProtocolInformation(ProtocolType.IngenicoBPOS, deviceType));

                        // privatbank adds two more options after IngenicoBPOS, giving three
                        // entries in total.
                        if (deviceType == DeviceType.privatbank)
                        {
                            l_protocol.Add(GetProtocolInformation(ProtocolType.PrivatJSON, deviceType));
                            l_protocol.Add(GetProtocolInformation(ProtocolType.BPOS1_NO_CONFIRM, deviceType));
                        };

                        break;
                    }
                // PrivatJSON is offered for this model whatever the bank.
                case DeviceModel.PAX_A930:
                    {
                        l_protocol.Add(GetProtocolInformation(ProtocolType.PrivatJSON, deviceType));
                        break;
                    }
                case DeviceModel.PAX_S800:
                    {
                        // Other banks still get the two KKM variants, so this list is never empty.
                        if (deviceType == DeviceType.privatbank)
                        {
                            l_protocol.Add(GetProtocolInformation(ProtocolType.PrivatJSON, deviceType));
                        };

                        l_protocol.Add(GetProtocolInformation(ProtocolType.KKM_2_0, deviceType));
                        l_protocol.Add(GetProtocolInformation(ProtocolType.KKM_3_0, deviceType));
                        break;
                    }
                case DeviceModel.Verifone_V520:
                    {
                        if (deviceType == DeviceType.privatbank)
                        {
                            l_protocol.Add(GetProtocolInformation(ProtocolType.PrivatJSON, deviceType));
                        }

                        l_protocol.Add(GetProtocolInformation(ProtocolType.VerifonePrintec, deviceType));
                        l_protocol.Add(GetProtocolInformation(ProtocolType.SSIJson, deviceType));
                        l_protocol.Add(GetProtocolInformation(ProtocolType.SSIECR, deviceType));

                        l_protocol.Add(GetProtocolInformation(ProtocolType.KKM_2_0, deviceType));
                        l_protocol.Add(GetProtocolInformation(ProtocolType.KKM_3_0, deviceType));
                        break;
                    }
                case DeviceModel.Verifone_V675:
                    {
                        if (deviceType == DeviceType.privatbank)
                        {
                            l_protocol.Add(GetProtocolInformation(ProtocolType.PrivatJSON, deviceType));
                        }

                        l_protocol.Add(GetProtocolInformation(ProtocolType.SSIJson, deviceType));

                        l_protocol.Add(GetProtocolInformation(ProtocolType.KKM_2_0, deviceType));
                        l_protocol.Add(GetProtocolInformation(ProtocolType.KKM_3_0, deviceType));
                        break;
                    }
                case DeviceModel.QR:
                    {
                        l_protocol.Add(GetProtocolInformation(ProtocolType.QRPay, deviceType));
                        break;
                    }
                case DeviceModel.Verifone_All:
                    {
                        // monobank is limited to SSIJson alone. Every other bank gets the full
                        // set, with PrivatJSON prepended only for privatbank.
                        if (deviceType == DeviceType.monobank)
                        {
                            l_protocol.Add(GetProtocolInformation(ProtocolType.SSIJson, deviceType));
                        }
                        else
                        {
                            if (deviceType == DeviceType.privatbank)
                            {
                                l_protocol.Add(GetProtocolInformation(ProtocolType.PrivatJSON, deviceType));
                            }

                            l_protocol.Add(GetProtocolInformation(ProtocolType.VerifonePrintec, deviceType));
                            l_protocol.Add(GetProtocolInformation(ProtocolType.SSIJson, deviceType));
                            l_protocol.Add(GetProtocolInformation(ProtocolType.SSIECR, deviceType));

                            l_protocol.Add(GetProtocolInformation(ProtocolType.KKM_2_0, deviceType));
                            l_protocol.Add(GetProtocolInformation(ProtocolType.KKM_3_0, deviceType));
                        }

                        break;
                    }
                // Always a single VerifonePrintec entry. For pumb its ports come from the table.
                case DeviceModel.Castles_Saturn_1000:
                    {
                        l_protocol.Add(GetProtocolInformation(ProtocolType.VerifonePrintec, deviceType));
                        break;
                    }
                case DeviceModel.Tactilion_P2000L:
                    {
                        l_protocol.Add(GetProtocolInformation(ProtocolType.Asap_PEC, deviceType));
                        break;
                    }
                // privatbank gets PrivatJSON then SSIJson, and other banks only SSIJson.
                case DeviceModel.NEWLAND_N950:
                    {
                        if (deviceType == DeviceType.privatbank)
                        {
                            l_protocol.Add(GetProtocolInformation(ProtocolType.PrivatJSON, deviceType));
                        }

                        l_protocol.Add(GetProtocolInformation(ProtocolType.SSIJson, deviceType));
                        break;
                    }

            }

            return l_protocol;
        }
    }
}
