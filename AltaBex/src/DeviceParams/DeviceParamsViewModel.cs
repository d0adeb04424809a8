using AltaBex.DeviceParams.Models;
using AltaBex.DeviceParams.Services;
using AltaBex.Models;
using CommonClasses;
using CommonClasses.ClassesExtension;
using CommonClasses.Consts;
using CommonClasses.Devices;
using CommonClasses.Devices.POSTerminal.Statuses;
using CommonClasses.Devices.Transport.ConnectProperties;
using CommonClasses.Devices.Transport.ConnectProperties.ConnectPropertiesList;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using CommonClasses.SwaggerSchemas.Devices.POS;
using CommonClasses.TerminalsData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Catalog = CommonClasses.TerminalModels.Terminals;
using ConnectType = CommonClasses.Devices.Transport.Enums.ConnectType;

namespace AltaBex.DeviceParams
{
    /// <summary>
    /// State of the terminal settings window: the drop-down lists filled from the terminal catalog,
    /// the values entered, and the search, connection test, driver install and save behind its
    /// buttons. The tabs of tab_ConnectParams are TCP/IP (0), RS232 (1) and Serial (2); the one
    /// selected decides which connection settings are tested and saved.
    /// </summary>
    internal class DeviceParamsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TabControl tab_ConnectParams { get; set; }

        /// <summary>
        /// The terminal being edited, or null when a new one is added.
        /// </summary>
        public POSDeviceDTO deviceConfig { get; }

        public List<ItemData> listBanks { get; private set; } = new List<ItemData>();
        public List<ItemData> listModels { get; private set; } = new List<ItemData>();
        public List<ItemData> listProtocols { get; private set; } = new List<ItemData>();
        public List<ItemData> listTypeConnect { get; private set; } = new List<ItemData>();
        public List<ItemData> listRS232 { get; private set; } = new List<ItemData>();
        public List<uint> listBaudrate { get; private set; } = new List<uint> { 9600, 19200, 38400, 57600, 115200 };

        public List<WizardPage> WizardPages { get; private set; }

        private readonly SearchDevices searchDevices = new SearchDevices();
        private readonly DeviceParamsDriverService driverService = new DeviceParamsDriverService();
        private readonly List<CancellationTokenSource> tokenSources = new List<CancellationTokenSource>();
        private DeviceManager testDevice;
        private bool templateUpdates = true;

        public DeviceParamsViewModel()
        {
        }

        public DeviceParamsViewModel(POSDeviceDTO deviceDTO)
        {
            deviceConfig = deviceDTO;
        }

        /// <summary>
        /// Fills the lists and picks the first entries; an edited terminal's values are applied
        /// after, so the defaults of its protocol don't overwrite them.
        /// </summary>
        public void Initializing()
        {
            WizardPages = new List<WizardPage>
            {
                new WizardPage
                {
                    PageType = WizardPageTypes.ConfigName,
                    Validate = () => Task.FromResult(!string.IsNullOrWhiteSpace(ConfigName) && SelectedProtocol != null)
                },
                new WizardPage
                {
                    PageType = WizardPageTypes.TypeConnect,
                    Initialize = RefreshPortsRS232
                }
            };
            IdxPageWizard = 0;

            listBanks = Catalog.GetDeviceTypes(PaymentMode.classic)
                .Select(t => new ItemData { value = t, description = Catalog.GetDescription(t) })
                .ToList();
            OnPropertyChanged(nameof(listBanks));
            RefreshPortsRS232();

            if (deviceConfig == null)
            {
                SelectedBank = listBanks.FirstOrDefault();
                return;
            }

            // An existing name is the user's own, so the template no longer writes it.
            templateUpdates = false;
            ConfigName = deviceConfig.Name;
            UserBankName = deviceConfig.BankName;
            SelectedBank = listBanks.FirstOrDefault(x => x.value.Equals(deviceConfig.Type)) ?? listBanks.FirstOrDefault();
            SelectedModel = listModels.FirstOrDefault(x => x.value.Equals(deviceConfig.Model)) ?? SelectedModel;
            SelectedProtocol = listProtocols.FirstOrDefault(x => (x.value as POSProtocolSchema).Protocol == deviceConfig.Protocol) ?? SelectedProtocol;

            switch (deviceConfig.properties)
            {
                case TCPConnectPropertiesPOS tcp:
                    SelectedTypeConnect = FindTypeConnect(ConnectType.TCP);
                    SelectedTerminalTCPIP = tcp.Host;
                    SelectedTerminalTCPPort = tcp.Port.ToString();
                    break;
                case RS232ConnectPropertiesPOS com:
                    SelectedTypeConnect = FindTypeConnect(ConnectType.USB);
                    SelectedPortRS232 = listRS232.FirstOrDefault(x => x.value.Equals(com.Port));
                    SelectedBaudrate = com.Baudrate;
                    break;
                case LinuxRS232ConnectPropertiesPOS serial:
                    SelectedTypeConnect = FindTypeConnect(ConnectType.USB);
                    tab_ConnectParams.SelectedIndex = 2;
                    SelectedSerialPort = serial.Port;
                    SelectedBaudrate = serial.Baudrate;
                    break;
            }
        }

        #region Wizard

        private int idxPageWizard;
        public int IdxPageWizard
        {
            get => idxPageWizard;
            set
            {
                Set(ref idxPageWizard, value);
                OnPropertyChanged(nameof(SelectedPageType));
                OnPropertyChanged(nameof(IdxMainSection));
            }
        }

        public WizardPageTypes SelectedPageType => WizardPages[IdxPageWizard].PageType;

        /// <summary>
        /// The tab of tab_MainSections showing the page: the tabs follow WizardPageTypes' order.
        /// </summary>
        public int IdxMainSection => (int)SelectedPageType;

        #endregion

        #region Terminal

        private string configName = string.Empty;
        public string ConfigName
        {
            get => configName;
            set => Set(ref configName, value);
        }

        /// <summary>
        /// From the first key the user types in the name box on, the name is no longer made from
        /// the bank and model.
        /// </summary>
        public void DisableTemplateUpdates()
        {
            templateUpdates = false;
        }

        private void UpdateNameFromTemplate()
        {
            if (templateUpdates)
                ConfigName = $"{SelectedBank?.description} {SelectedModel?.description}".Trim();
        }

        private ItemData selectedBank;
        public ItemData SelectedBank
        {
            get => selectedBank;
            set
            {
                Set(ref selectedBank, value);

                var previous = selectedModel?.value;
                listModels = selectedBank == null
                    ? new List<ItemData>()
                    : Catalog.GetBankDevices((DeviceType)selectedBank.value)
                        .Select(d => new ItemData { value = d.Value, description = d.Description })
                        .ToList();
                OnPropertyChanged(nameof(listModels));
                SelectedModel = listModels.FirstOrDefault(x => x.value.Equals(previous)) ?? listModels.FirstOrDefault();
                UpdateNameFromTemplate();
            }
        }

        private bool IsOtherBank => selectedBank != null && (DeviceType)selectedBank.value == DeviceType.none;

        /// <summary>
        /// The bank name box shows only for a bank not in the list ("other bank").
        /// </summary>
        public GridLength BankEditSplitterColumnWidth => IsOtherBank ? new GridLength(8) : new GridLength(0);

        public GridLength BankEditColumnWidth => IsOtherBank ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

        private string userBankName = string.Empty;
        public string UserBankName
        {
            get => userBankName;
            set => Set(ref userBankName, value);
        }

        private ItemData selectedModel;
        public ItemData SelectedModel
        {
            get => selectedModel;
            set
            {
                Set(ref selectedModel, value);

                var previous = (selectedProtocol?.value as POSProtocolSchema)?.Protocol;
                listProtocols = (selectedBank == null || selectedModel == null)
                    ? new List<ItemData>()
                    : Catalog.GetProtocolType((DeviceType)selectedBank.value, (DeviceModel)selectedModel.value)
                        .Where(p => p != null)
                        .Select(p => new ItemData { value = p, description = p.Description })
                        .ToList();
                OnPropertyChanged(nameof(listProtocols));
                SelectedProtocol = listProtocols.FirstOrDefault(x => (x.value as POSProtocolSchema).Protocol == previous) ?? listProtocols.FirstOrDefault();
                UpdateNameFromTemplate();
            }
        }

        private ItemData selectedProtocol;
        /// <summary>
        /// Choosing a protocol offers the connection types it supports and sets its default TCP
        /// port and baud rate.
        /// </summary>
        public ItemData SelectedProtocol
        {
            get => selectedProtocol;
            set
            {
                Set(ref selectedProtocol, value);
                var schema = selectedProtocol?.value as POSProtocolSchema;

                var previous = selectedTypeConnect?.value;
                listTypeConnect = new List<ItemData>();
                if (schema?.SupportTCPConnection == true)
                    listTypeConnect.Add(new ItemData { value = ConnectType.TCP, description = (string)App._loc["TCP", "TCP/IP"] });
                if (schema?.SupportCOMConnection == true)
                {
                    listTypeConnect.Add(new ItemData { value = ConnectType.USB, description = (string)App._loc["USB", "USB"] });
                    listTypeConnect.Add(new ItemData { value = ConnectType.BluetoothSPP, description = (string)App._loc["BluetoothSPP", "Bluetooth SPP"] });
                }
                OnPropertyChanged(nameof(listTypeConnect));
                SelectedTypeConnect = listTypeConnect.FirstOrDefault(x => x.value.Equals(previous)) ?? listTypeConnect.FirstOrDefault();

                if (schema != null)
                {
                    SelectedTerminalTCPPort = schema.DefaultTCPPort.ToString();
                    if (!listBaudrate.Contains(schema.DefaultBaudrate))
                    {
                        listBaudrate = listBaudrate.Concat(new[] { schema.DefaultBaudrate }).OrderBy(b => b).ToList();
                        OnPropertyChanged(nameof(listBaudrate));
                    }
                    SelectedBaudrate = schema.DefaultBaudrate;
                }
            }
        }

        #endregion

        #region Connection

        private ItemData selectedTypeConnect;
        /// <summary>
        /// TCP shows the TCP/IP tab; USB and Bluetooth SPP both reach the terminal on a COM port.
        /// </summary>
        public ItemData SelectedTypeConnect
        {
            get => selectedTypeConnect;
            set
            {
                Set(ref selectedTypeConnect, value);
                if (tab_ConnectParams != null && selectedTypeConnect != null)
                    tab_ConnectParams.SelectedIndex = (ConnectType)selectedTypeConnect.value == ConnectType.TCP ? 0 : 1;
            }
        }

        private ItemData FindTypeConnect(ConnectType type)
        {
            return listTypeConnect.FirstOrDefault(x => x.value.Equals(type)) ?? SelectedTypeConnect;
        }

        /// <summary>
        /// Read on the window's thread, as the search and the test run on a worker.
        /// </summary>
        private int ConnectParamsTab => tab_ConnectParams?.Dispatcher.Invoke(() => tab_ConnectParams.SelectedIndex) ?? 0;

        private string selectedTerminalTCPIP = string.Empty;
        public string SelectedTerminalTCPIP
        {
            get => selectedTerminalTCPIP;
            set => Set(ref selectedTerminalTCPIP, value);
        }

        private string selectedTerminalTCPPort = string.Empty;
        public string SelectedTerminalTCPPort
        {
            get => selectedTerminalTCPPort;
            set => Set(ref selectedTerminalTCPPort, value);
        }

        private ItemData selectedPortRS232;
        public ItemData SelectedPortRS232
        {
            get => selectedPortRS232;
            set => Set(ref selectedPortRS232, value);
        }

        private uint selectedBaudrate = 115200;
        public uint SelectedBaudrate
        {
            get => selectedBaudrate;
            set => Set(ref selectedBaudrate, value);
        }

        private string selectedSerialPort = string.Empty;
        public string SelectedSerialPort
        {
            get => selectedSerialPort;
            set => Set(ref selectedSerialPort, value);
        }

        /// <summary>
        /// The COM ports this machine has now, e.g. "COM3" with value 3; the chosen port stays
        /// chosen when it is still there.
        /// </summary>
        private void RefreshPortsRS232()
        {
            var previous = selectedPortRS232?.value;
            listRS232 = SerialPort.GetPortNames()
                .Where(p => p.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && uint.TryParse(p.Substring(3), out _))
                .Select(p => new ItemData { value = uint.Parse(p.Substring(3)), description = p.ToUpper() })
                .OrderBy(x => (uint)x.value)
                .ToList();
            OnPropertyChanged(nameof(listRS232));
            SelectedPortRS232 = listRS232.FirstOrDefault(x => x.value.Equals(previous)) ?? listRS232.FirstOrDefault();
        }

        /// <summary>
        /// The connection settings of the selected tab; null, with the reason in error, while they
        /// are incomplete. The merchant id of an edited terminal is kept.
        /// </summary>
        private POSConnectPropertiesBase BuildProperties(out string error)
        {
            error = string.Empty;
            var old = deviceConfig?.properties as POSConnectPropertiesBase;
            string merchantId = old?.MerchantId ?? string.Empty;

            switch (ConnectParamsTab)
            {
                case 0:
                    if (!IPAddress.TryParse(SelectedTerminalTCPIP ?? string.Empty, out _) || !uint.TryParse(SelectedTerminalTCPPort, out uint port))
                    {
                        error = (string)App._loc["msgErrorTCPParams", "Enter the terminal's IP address and port."];
                        return null;
                    }
                    // The MAC belongs to the terminal at the old address only.
                    var oldTcp = old as TCPConnectPropertiesPOS;
                    return new TCPConnectPropertiesPOS
                    {
                        Host = SelectedTerminalTCPIP,
                        Port = port,
                        MerchantId = merchantId,
                        MAC = oldTcp?.Host == SelectedTerminalTCPIP ? oldTcp?.MAC : null
                    };
                case 1:
                    if (SelectedPortRS232 == null)
                    {
                        error = (string)App._loc["msgErrorCOMParams", "Choose the terminal's COM port."];
                        return null;
                    }
                    return new RS232ConnectPropertiesPOS { Port = (uint)SelectedPortRS232.value, Baudrate = SelectedBaudrate, MerchantId = merchantId };
                default:
                    if (string.IsNullOrWhiteSpace(SelectedSerialPort))
                    {
                        error = (string)App._loc["msgErrorSerialParams", "Enter the terminal's serial port."];
                        return null;
                    }
                    return new LinuxRS232ConnectPropertiesPOS { Port = SelectedSerialPort.Trim(), Baudrate = SelectedBaudrate, MerchantId = merchantId };
            }
        }

        #endregion

        #region Operations

        private CancellationTokenSource NewTokenSource()
        {
            var tokenSource = new CancellationTokenSource();
            lock (tokenSources)
                tokenSources.Add(tokenSource);
            return tokenSource;
        }

        /// <summary>
        /// Stops every search started from this window.
        /// </summary>
        public void CancelAllTokens()
        {
            lock (tokenSources)
            {
                foreach (var tokenSource in tokenSources)
                    tokenSource.Cancel();
                tokenSources.Clear();
            }
        }

        /// <summary>
        /// Drops the connection a test is opening. The transport is disposed directly, as
        /// DeviceManager.Dispose waits for the lock that a running Open holds.
        /// </summary>
        public void CancelAllOperations()
        {
            testDevice?.Transport?.Dispose();
        }

        /// <summary>
        /// TCP searches the network on the port in the box (the protocol's port unless changed);
        /// the other types search the COM ports for a known terminal. devices is then a
        /// SearchTerminalResult of addresses, the RS232 settings of a terminal ready to use, or
        /// the list of terminals whose driver is missing.
        /// </summary>
        public TerminalStatuses SearchTerminal(out object devices, out string resultOperation)
        {
            devices = null;
            var tokenSource = NewTokenSource();

            try
            {
                if (SelectedTypeConnect == null || (ConnectType)SelectedTypeConnect.value == ConnectType.TCP)
                {
                    if (!uint.TryParse(SelectedTerminalTCPPort, out uint port))
                        port = (SelectedProtocol?.value as POSProtocolSchema)?.DefaultTCPPort ?? 0;

                    var result = searchDevices.SearchNetworkTerminals((int)port, tokenSource.Token);
                    devices = result;
                    // The window knows the "no IP found" text by this exact lookup.
                    resultOperation = result.TerminalStatuses == TerminalStatuses.Success
                        ? string.Join(", ", result.Devices)
                        : (string)App._loc["msgSearchNotResultIP"];
                    return result.TerminalStatuses;
                }

                var properties = new RS232ConnectPropertiesPOS { Baudrate = SelectedBaudrate };
                var terminals = new Terminals(Path.Combine((string)App.programSettings.ConstsEnv[TypeConst.pathApp], "config", "terminals.json"));
                var (status, found) = searchDevices.SearchOnRS232Async(properties, terminals, tokenSource).GetAwaiter().GetResult();

                // A terminal plugged in after the page opened brings its port with it.
                RefreshPortsRS232();
                devices = status == TerminalStatuses.Success ? (object)properties : found;
                resultOperation = status == TerminalStatuses.NoTerminal
                    ? (string)App._loc["msgSearchNotResultCOM", "No known terminal was found on the COM ports."]
                    : $"{found[0].DeviceDescription} ({found[0].Port})";
                return status;
            }
            catch (Exception ex)
            {
                resultOperation = ex.Message;
                return TerminalStatuses.NoTerminal;
            }
        }

        /// <summary>
        /// Opens the selected tab's connection and closes it again. Serial paths are not opened:
        /// DeviceManager reaches numbered COM ports only.
        /// </summary>
        public bool TestConnect(out string resultOperation)
        {
            IConnectProperties connectProperties;
            switch (BuildProperties(out resultOperation))
            {
                case null:
                    return false;
                case TCPConnectPropertiesPOS tcp:
                    connectProperties = new TCPConnectProperties { host = tcp.Host, port = tcp.Port };
                    break;
                case RS232ConnectPropertiesPOS com:
                    connectProperties = new RS232ConnectProperties { port = com.Port, baudrate = com.Baudrate };
                    break;
                default:
                    resultOperation = (string)App._loc["msgTestConnectSerial", "The connection test is for TCP/IP and COM ports."];
                    return false;
            }

            DeviceManager manager = null;
            try
            {
                manager = new DeviceManager(connectProperties, Serilog.Log.Logger);
                testDevice = manager;

                bool opened = manager.Open();
                resultOperation = opened
                    ? string.Format((string)App._loc["msgTestConnectSuccess", "The terminal answers on {0}."], manager.GetConnectionPath())
                    : string.Format((string)App._loc["msgTestConnectFail", "No connection to {0}.\n{1}"], manager.GetConnectionPath(), manager.Exception?.Message);
                return opened;
            }
            catch (Exception ex)
            {
                resultOperation = ex.Message;
                return false;
            }
            finally
            {
                testDevice = null;
                manager?.Dispose();
            }
        }

        public bool InstallDriverTerminal(DeviceDataUSB deviceData, out string resultOperation)
        {
            bool installed = false;
            try
            {
                installed = driverService.InstallDriverTerminalAsync(deviceData).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.Message);
            }

            resultOperation = installed
                ? string.Format((string)App._loc["msgDriverInstalled", "The driver for terminal {0} is installed.\nSearch for the terminal again."], deviceData?.DeviceDescription)
                : string.Format((string)App._loc["msgDriverNotInstalled", "The driver for terminal {0} could not be installed."], deviceData?.DeviceDescription);
            return installed;
        }

        /// <summary>
        /// Writes the terminal into devices.json of the config folder: an entry with the same Id
        /// is replaced, a new terminal gets a new Id. bNeedRestart tells that the saved entry's
        /// protocol or connection changed.
        /// </summary>
        public bool SaveConfig(out string resultOperation, out bool bNeedRestart)
        {
            bNeedRestart = false;

            if (string.IsNullOrWhiteSpace(ConfigName) || SelectedProtocol == null)
            {
                resultOperation = (string)App._loc["msgConfigNotFilled", "Fill in the configuration name, bank, model and protocol."];
                return false;
            }

            var properties = BuildProperties(out resultOperation);
            if (properties == null)
                return false;

            var device = new POSDeviceDTO
            {
                Id = string.IsNullOrWhiteSpace(deviceConfig?.Id) ? Guid.NewGuid().ToString() : deviceConfig.Id,
                Name = ConfigName.Trim(),
                Type = (DeviceType)SelectedBank.value,
                BankName = IsOtherBank ? UserBankName : string.Empty,
                Model = (DeviceModel)SelectedModel.value,
                Protocol = (SelectedProtocol.value as POSProtocolSchema).Protocol,
                properties = properties
            };

            // A file that exists but can't be read is not overwritten with this one terminal.
            string file = Path.Combine((string)App.programSettings.ConstsEnv[TypeConst.pathConfig], "devices.json");
            var devicesConfig = new DevicesConfig();
            if (!devicesConfig.LoadFromFile(file) && File.Exists(file))
            {
                resultOperation = string.Format((string)App._loc["msgSaveConfigReadError", "The devices file {0} can't be read."], file);
                return false;
            }

            int idx = devicesConfig.Devices.FindIndex(x => x.Id == device.Id);
            if (idx >= 0)
            {
                if (devicesConfig.Devices[idx] is POSDeviceDTO saved)
                    bNeedRestart = ToDeviceDTO(saved).HasImportantChanges(ToDeviceDTO(device));
                devicesConfig.Devices[idx] = device;
            }
            else
            {
                devicesConfig.Devices.Add(device);
            }

            if (!devicesConfig.SaveConfig())
            {
                bNeedRestart = false;
                resultOperation = string.Format((string)App._loc["msgSaveConfigError", "The devices file {0} can't be written."], file);
                return false;
            }

            resultOperation = bNeedRestart
                ? (string)App._loc["msgSaveConfigRestart", "The configuration is saved.\nRestart the service to connect the terminal with the new settings."]
                : (string)App._loc["msgSaveConfigSuccess", "The configuration is saved."];
            return true;
        }

        /// <summary>
        /// HasImportantChanges weighs only the protocol and the connection settings.
        /// </summary>
        private static DeviceDTO ToDeviceDTO(POSDeviceDTO device)
        {
            return new DeviceDTO { protocol = device.Protocol, properties = device.properties as POSConnectPropertiesBase };
        }

        #endregion

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
