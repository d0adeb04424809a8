/*
 * Implements the code-behind of a wizard window for setting up a payment terminal's connection:
 * type, bank, model, protocol, IP or port, and the related pages. The window builds a
 * DeviceParamsViewModel, either empty or from a given POSDeviceDTO, and makes it the DataContext,
 * so the view model holds every selection and the window only reacts to it. Combo-box handlers are
 * attached once the window has loaded and then run once, which brings the search button's state
 * and caption in line with the current connection type. Search and test-connect run SearchTerminal
 * and TestConnect on the thread pool, with the related controls disabled meanwhile, and then show
 * a localized result dialog. A successful save sets DialogResult and closes the window, and
 * closing cancels the view model's tokens and operations.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using AltaBex.ClassesExtension;
using AltaBex;
using AltaBex.Extensions;
using AltaBex.Interfaces;
using System.Threading.Tasks;
using System.Runtime.Remoting.Contexts;
using System.Threading;
using AltaBex.DialogWindow;
using System.ComponentModel;
using System.Net;
using AltaBex.Controls;
using System.Windows.Threading;
using System.Linq;
using CommonClasses;
using CommonClasses.Devices.POSTerminal.Statuses;
using CommonClasses.Devices.Transport.Enums;
using CommonClasses.Devices.Transport.ConnectProperties.POS;
using AltaBex.DeviceParams.Models;
using CommonClasses.TerminalsData;
using MessageBox = AltaBex.DialogWindow.MessageBox;
using ConnectType = CommonClasses.Devices.Transport.Enums.ConnectType;

namespace AltaBex.DeviceParams
{
    /// <summary>
    /// Логика взаимодействия для DeviceParams.xaml
    /// </summary>
    public partial class DeviceParams : Window, IDimControl
    {
        /// <summary>
        /// The single view model behind every binding; handlers read SelectedTypeConnect,
        /// IdxPageWizard, WizardPages and the selection lists from it.
        /// </summary>
        private readonly DeviceParamsViewModel viewModel;
        /// <summary>
        /// Replaced each time InitializeRotationStoryboard finds its image, so it holds the most
        /// recently started storyboard.
        /// </summary>
        private Storyboard rotationStoryboard;
        private bool _isSearching;
        /// <summary>
        /// Set by btnSave_Click, OK after a successful save and Cancel after a failed one, for the
        /// caller to read once the window is gone.
        /// </summary>
        public DialogResult SelectedButton { get; private set; }
        /// <summary>
        /// Exposes DarkOverlay through IDimControl; btnSearch_Click also shows the same overlay
        /// while a driver installs.
        /// </summary>
        public Border Overlay => DarkOverlay; // Возвращает элемент, который нужно затемнить

        /// <summary>
        /// The order matters. InitializeComponent must run first because tab_ConnectParams and the
        /// other named elements are used next. PropertyChanged is subscribed before Initializing,
        /// so any change raised during initialization reaches the handler. setLocalization runs
        /// last because it reads viewModel.deviceConfig.
        /// </summary>
        public DeviceParams()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            viewModel = new DeviceParamsViewModel();
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            viewModel.tab_ConnectParams = tab_ConnectParams;
            viewModel.Initializing();
            this.DataContext = viewModel;
            setLocalization();
        }

        /// <summary>
        /// Same sequence as the parameterless constructor, except that the view model is built from
        /// an existing device description.
        /// </summary>
        public DeviceParams(CommonClasses.Devices.POSDeviceDTO deviceDTO)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            viewModel = new DeviceParamsViewModel(deviceDTO);
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            viewModel.tab_ConnectParams = tab_ConnectParams;
            viewModel.Initializing();
            this.DataContext = viewModel;
            setLocalization();
        }

        /// <summary>
        /// Attaches the selection handlers and then calls each parameterless handler by hand, so
        /// the search button's enabled state and caption match the selections the view model
        /// already holds when the window first appears.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AddSelectionChangedEvents();
            Bank_SelectionChanged();
            SetTCP_Port();
            Model_SelectionChanged();
            TypeConnect_SelectionChanged();
            ApplySearchButtonIsEnabled();
        }

        /// <summary>
        /// Runs on every close path: btnCancel, a successful save, and the close action in the
        /// search error dialog. Background searches and tests get cancelled through the view model.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            (DataContext as DeviceParamsViewModel)?.CancelAllTokens();
            (DataContext as DeviceParamsViewModel)?.CancelAllOperations();
        }

        /// <summary>
        /// Called only from Window_Loaded; a second call would subscribe each handler again and
        /// make every selection change run it twice.
        /// </summary>
        private void AddSelectionChangedEvents()
        {
            Protocol.SelectionChanged += Protocol_SelectionChanged;
            Model.SelectionChanged += Model_SelectionChanged;
            Bank.SelectionChanged += Bank_SelectionChanged;
            TypeConnect.SelectionChanged += TypeConnect_SelectionChanged;

        }

        /// <summary>
        /// Reacts only to SelectedBank. The bank-name columns are re-sized from the view model's
        /// widths only when the splitter column's numeric width differs, so an unchanged layout is
        /// not reassigned.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(viewModel.SelectedBank):
                    if (column_SplitterBankName.Width.Value != viewModel.BankEditSplitterColumnWidth.Value)
                    {
                        column_SplitterBankName.Width = viewModel.BankEditSplitterColumnWidth;
                        column_UserBankName.Width = viewModel.BankEditColumnWidth;
                    }
                    break;
            }
        }


        /// <summary>
        /// Chooses the title key by whether a saved configuration exists. A null deviceConfig or a
        /// blank Id gives "FormDeviceParams", and any other Id gives "FormDeviceParamsEdit". Every
        /// lookup passes the element's current text together with the key.
        /// </summary>
        private void setLocalization()
        {
            string titleKey = (viewModel.deviceConfig == null || string.IsNullOrWhiteSpace(viewModel.deviceConfig.Id)) ? "FormDeviceParams" : "FormDeviceParamsEdit";
            this.Title = (string)App._loc[titleKey, this.Title];

            ChangeElementContent(btn_Instruction, "Instruction");
            ChangeElementContent(btn_Support, "Support");
            ChangeElementContent(btnBack, "Back");
            ChangeElementContent(btnNext, "Next");
            ChangeElementContent(btnSave, "Save");

            ChangeElementContent(btnSearch, "PortSearch");
            // ButtonContentOnLoading is the caption the button shows while its RunningOperation is
            // set, for example "Search" during a port search.
            btnSearch.ButtonContentOnLoading = (string)App._loc["Search", btnSearch.ButtonContent];

            ChangeElementContent(btnTestConnect, "TestConnect"); 
            btnTestConnect.ButtonContentOnLoading = (string)App._loc["Connect", btnTestConnect.ButtonContent];

            // These text boxes carry their label text in Tag, so Tag is localized instead of
            // Content.
            this.ConfigName.Tag = App._loc["ConfigName", (string)this.ConfigName.Tag];
            this.CodeRegistation.Tag = App._loc["CodeRegistation", (string)this.CodeRegistation.Tag];

            ChangeElementContent(TypeConnect, "TypeConnect");


            this.Bank.Caption = (string)App._loc["Bank", this.Bank.Caption];
            this.UserBankName.Tag = App._loc["BankName", (string)this.UserBankName.Tag];
            this.Model.Caption = (string)App._loc["Model", this.Model.Caption];
            this.Protocol.Caption = (string)App._loc["Protocol", this.Protocol.Caption];

            this.VerificationPaymentSystem.Text = (string)App._loc["VerifyPaymentSystem", this.VerificationPaymentSystem.Text];

            this.TCP_IP.Caption = (string)App._loc["IP", this.TCP_IP.Caption];
            this.TCP_IP.ErrorCaption = (string)App._loc["IpError", this.TCP_IP.ErrorCaption];
            this.TCP_Port.Tag = App._loc["Port", (string)this.TCP_Port.Tag];

            ChangeElementContent(RS232_Port, "Port");
            ChangeElementContent(RS232_Baudrate, "Baudrate");
            this.Serial_Port.Tag = App._loc["Port", (string)this.Serial_Port.Tag];
            ChangeElementContent(Serial_Baudrate, "Baudrate");
            ChangeElementContent(Merchant, "MerchantID");

            // A single "Choose" lookup, with Bank's current prefix passed alongside the key, is
            // shared by all three combo boxes.
            var loc = App._loc["Choose", Bank.PrefixForExpandedList];
            Bank.PrefixForExpandedList = (string)loc;
            Model.PrefixForExpandedList = (string)loc;
            Protocol.PrefixForExpandedList = (string)loc;
        }

        /// <summary>
        /// Walks the element recursively and returns true once one text has been localized.
        /// TextBlock sets Text. A Button with string content sets Content, and any other content is
        /// recursed into. A StackPanel stops at its first child that succeeds.
        /// ButtonWithLoadingOperation is handled like Button through ButtonContent, and
        /// ComboBoxCustom sets Caption. Example: a Button whose Content is a StackPanel of an Image
        /// and a TextBlock recurses into the panel, where the Image returns false and the TextBlock
        /// is set, so the result is true.
        /// </summary>
        private bool ChangeElementContent(object _obj, string _key)
        {
            bool bOK = false;
            try
            {
                // A null element or an empty key changes nothing and returns false; an element of
                // any other type also falls through and returns false.
                if (_obj == null || string.IsNullOrEmpty(_key)) return bOK;

                if (_obj is TextBlock)
                {
                    (_obj as TextBlock).Text = (string)App._loc[_key, (_obj as TextBlock).Text];
                    bOK = true;
                }
                else
                if (_obj is Button)
                {
                    // A button with null content is left alone and returns false.
                    if ((_obj as Button).Content != null)
                    {
                        if ((_obj as Button).Content is string)
                        {
                            (_obj as Button).Content = App._loc[_key, (string)(_obj as Button).Content];
                            bOK = true;
                        }
                        else
                            return ChangeElementContent((_obj as Button).Content, _key);
                    }
                }
                else
                if (_obj is StackPanel)
                {
                    // The break keeps only the first matching child localized; later TextBlocks in
                    // the same panel keep their text.
                    foreach (var ch in (_obj as StackPanel).Children)
                    {
                        if (ChangeElementContent(ch, _key))
                        {
                            bOK = true;
                            break;
                        }
                    }
                }
                else
                if (_obj is ButtonWithLoadingOperation)
                {
                    if ((_obj as ButtonWithLoadingOperation).ButtonContent != null)
                    {
                        if ((_obj as ButtonWithLoadingOperation).ButtonContent is string)
                        {
                            (_obj as ButtonWithLoadingOperation).ButtonContent = App._loc[_key, (_obj as ButtonWithLoadingOperation).ButtonContent];
                            bOK = true;
                        }
                        else
                            return ChangeElementContent((_obj as ButtonWithLoadingOperation).ButtonContent, _key);
                    }
                }
                else
                if (_obj is ComboBoxCustom)
                {
                    if ((_obj as ComboBoxCustom).Caption != null)
                    {
                        if ((_obj as ComboBoxCustom).Caption != null)
                        {
                            (_obj as ComboBoxCustom).Caption = (string)App._loc[_key, (_obj as ComboBoxCustom).Caption];
                            bOK = true;
                        }
                        else
                            return ChangeElementContent((_obj as ComboBoxCustom).Caption, _key);
                    }
                }
            }
            catch (Exception)
            { }
            return bOK;
        }

        /// <summary>
        /// Both buttons' Loaded handlers call this, and each time it looks in btnTestConnect's
        /// template for "waitTestConnect". FindName returns null until that template is applied,
        /// and then nothing is built. Otherwise a new storyboard is started and stored, replacing
        /// any earlier one.
        /// </summary>
        private void InitializeRotationStoryboard()
        {
            Image rotatingImage = (Image)btnTestConnect.Template.FindName("waitTestConnect", btnTestConnect);
            if (rotatingImage != null)
            {

                rotationStoryboard = new Storyboard();
                // One turn from 0 to 360 takes five seconds and repeats without end until the
                // storyboard is stopped.
                DoubleAnimation rotationAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = 360,
                    Duration = TimeSpan.FromSeconds(5),
                    RepeatBehavior = RepeatBehavior.Forever
                };

                Storyboard.SetTarget(rotationAnimation, rotatingImage);
                Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(RotateTransform.AngleProperty));

                rotationStoryboard.Children.Add(rotationAnimation);
                rotationStoryboard.Begin();
            }
        }

        /// <summary>
        /// Any key press in the config name box, before the box itself handles it, calls
        /// DisableTemplateUpdates on the view model.
        /// </summary>
        private void ConfigName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            viewModel?.DisableTemplateUpdates();
        }

        private void ConfigName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void ConfigName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Each event handler forwards to a parameterless overload, so Window_Loaded can call the
        /// same logic without event arguments.
        /// </summary>
        private void Bank_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Bank_SelectionChanged();
        }

        private void Bank_SelectionChanged()
        {
        }

        private void Model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model_SelectionChanged();
        }

        private void Model_SelectionChanged()
        {
        }

        private void Protocol_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// A protocol change re-runs SetTCP_Port, which Window_Loaded also calls once at start-up.
        /// </summary>
        private void Protocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetTCP_Port();
        }

        private void SetTCP_Port()
        {
        }

        private void TypeConnect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeConnect_SelectionChanged();
        }

        /// <summary>
        /// A null selection counts as USB. The search caption becomes "IPSearch" only for TCP; USB,
        /// serial and Bluetooth all get "PortSearch", though Bluetooth SPP also leaves the button
        /// disabled.
        /// </summary>
        private void TypeConnect_SelectionChanged()
        {
            var _type = viewModel.SelectedTypeConnect == null ? ConnectType.USB : (ConnectType)viewModel.SelectedTypeConnect?.value;

            ApplySearchButtonIsEnabled();

            var searchKey = _type == ConnectType.TCP ? "IPSearch" : "PortSearch";
            btnSearch.ButtonContent = App._loc[searchKey, btnSearch.ButtonContent];
        }

        /// <summary>
        /// Only BluetoothSPP disables search; every other type, and a null selection treated as
        /// USB, enables it.
        /// </summary>
        private void ApplySearchButtonIsEnabled()
        {
            var _type = viewModel.SelectedTypeConnect == null ? ConnectType.USB : (ConnectType)viewModel.SelectedTypeConnect?.value;
            btnSearch.IsEnabled = _type != ConnectType.BluetoothSPP;
        }

        /// <summary>
        /// Hidden pages are stepped over in the direction of travel. The page being left
        /// validates first and, on false, the wizard stays; the page reached is initialized, and
        /// the view model's index then shows its tab.
        /// </summary>
        private async void SelectWizardPage(int pageNum)
        {
            var pages = viewModel.WizardPages;
            // A target below the current index walks backwards, and any other target walks
            // forwards. Example: from page 2 with page 3 hidden and page 4 visible, Next tries 3
            // and moves to 4. From page 2 with page 1 hidden, Back ends on 0.
            int step = pageNum < viewModel.IdxPageWizard ? -1 : 1;
            while (pageNum >= 0 && pageNum < pages.Count && !pages[pageNum].Visibility)
                pageNum += step;

            // Running off either end, for instance when every later page is hidden, or landing on
            // the current page leaves the wizard where it is without validating.
            if (pageNum < 0 || pageNum >= pages.Count || pageNum == viewModel.IdxPageWizard)
                return;

            // The method is async void, so the click handler returns at once while validation is
            // awaited; the index read here is the page being left.
            if (!await pages[viewModel.IdxPageWizard].Validate())
                return;

            // Initialize runs before the index changes, so the page is prepared before its tab
            // becomes the one shown.
            pages[pageNum].Initialize();
            viewModel.IdxPageWizard = pageNum;
        }

        /// <summary>
        /// Back and Next only pass current index ±1; SelectWizardPage does the skipping of hidden
        /// pages and the bounds check.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            SelectWizardPage(viewModel.IdxPageWizard - 1);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            SelectWizardPage(viewModel.IdxPageWizard + 1);
        }

        /// <summary>
        /// SaveConfig reports success and supplies the message text shown in the dialog. The modal
        /// dialog is shown before anything else, so the window stays open until the user has seen
        /// the result.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string resultOperation = string.Empty;
            bool bNeedRestart = false;
            bool success = viewModel.SaveConfig(out resultOperation, out bNeedRestart);

            var icon = new Image { Source = new BitmapImage(new Uri($"pack://application:,,,/SelriVia;component/Resources/{(success ? "success" : "fail")}.png")) };

            var messageBox = new MessageBox(
                resultOperation,
                success ? (string)App._loc["SaveConfig", "Save config"] : (string)App._loc["Error", "Error"],
                MessageBoxButtons.OK,
                new[] { (string)App._loc["Yes", "Yes"] },
                icon)
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Width = 400,
                Height = 280
            };
            this.ShowDialogAbove(messageBox); // Показать MessageBox поверх текущего окна

            if (success)
            {
                // Setting DialogResult closes a window opened with ShowDialog; the explicit Close
                // follows it.
                DialogResult = true;
                SelectedButton = System.Windows.Forms.DialogResult.OK;
                Close();
            }
            else
            {
                SelectedButton = System.Windows.Forms.DialogResult.Cancel;
            }

            // Clears logical focus within btnSave's focus scope and then keyboard focus, but only
            // when btnSave itself holds focus, which matters on the failure path where the window
            // stays open.
            if (btnSave.IsFocused)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(btnSave), null);
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// btnSearch's Loaded also starts the rotation on btnTestConnect's template image, through
        /// the shared InitializeRotationStoryboard.
        /// </summary>
        private void btnSearch_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeRotationStoryboard();
        }

        /// <summary>
        /// Names are resolved with FindName in the window's name scope; a name that is not found,
        /// or an element that is not a UIElement, is skipped.
        /// </summary>
        private void SetElementsAvailability(string[] elements, bool isEnabled)
        {
            foreach (var name in elements)
            {
                var element = FindName(name) as UIElement;
                if (element != null)
                {
                    element.IsEnabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Searches for the terminal, optionally installs a missing driver, fills the found IP or
        /// port into the view model, test-connects, and reports. SearchTerminal's devices output
        /// has a runtime type that varies with what was found, and later branches test that type.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ButtonWithLoadingOperation button)
            {
                // RunningOperation makes a second click a no-op while an earlier search is still
                // awaited.
                if (button.RunningOperation)
                {
                    return;
                }

                button.RunningOperation = true;

                // btnSearch is not in this list because its own RunningOperation flag already
                // blocks it during the search.
                var disabledElements = new[]
                {
                    "TypeConnect",
                    "tab_ConnectParams",
                    "btnTestConnect",
                    "ButtonsAdvancedSettingsMode"
                };

                SetElementsAvailability(disabledElements, false);

                bool success = false;
                TerminalStatuses status = TerminalStatuses.Success;

                string resultOperation = string.Empty;
                object devices = null;

                try
                {
                    // status, devices and resultOperation are assigned on a pool thread and read
                    // after the await, back on the UI thread.
                    await Task.Run(() =>
                    {
                        status = viewModel.SearchTerminal(out devices, out resultOperation);
                    });
                }
                finally
                {
                    // RunningOperation is reset even when the search throws.
                    button.RunningOperation = false;
                }

                // For a missing Bluetooth serial driver, devices is read as a List<DeviceDataUSB>
                // and its first entry is used. When it is not such a list or is empty, deviceData
                // is null: the message shows "Unknown" and "None", and the port lookup matches
                // "COM1".
                if (status == TerminalStatuses.SPP_DriverNotInstalled)
                {
                    var deviceData = ((devices as List<DeviceDataUSB>)?.Count > 0)
                        ? (devices as List<DeviceDataUSB>)[0]
                        : null;
                    var type = deviceData?.DeviceDescription ?? "Unknown";
                    var comPort = deviceData?.Port ?? "None";

                    string message = String.Format((string)App._loc["msgSearchDriverNotInstalledInstalling", "Found terminal {0} on com port {1}.\nNeed to install driver."], type, comPort);
                    // Picks the RS-232 entry whose description equals the found port;
                    // FirstOrDefault leaves the selection null if none matches.
                    viewModel.SelectedPortRS232 = viewModel.listRS232.Where(x => x.description.Equals(deviceData?.Port ?? "COM1")).FirstOrDefault();

                    var icon = new Image { Source = new BitmapImage(new Uri($"pack://application:,,,/SelriVia;component/Resources/success.png")) };

                    var messageBox = MessageBox.CreateAdapted(
                                        message,
                                        (string)App._loc["Search", "Search"],
                                        MessageBoxButtons.OKCancel,
                                        new[] { (string)App._loc["DownloadAndInstall", "Download and install"], (string)App._loc["No", "No"] },
                                        icon,
                                        null,
                                        null);
                    messageBox.Owner = this;
                    messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    messageBox.Width = 450;
                    messageBox.Height = 280;

                    // Installs only when the dialog returns true and OK was chosen; any other
                    // outcome replaces resultOperation with the localized "driver missing" text
                    // for that device type.
                    if (this.ShowDialogAbove(messageBox) == true && messageBox.SelectedButton == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            // The dark overlay and install indicator stay up for the whole
                            // install, and the finally block hides both even if the install
                            // throws.
                            DarkOverlay.Visibility = Visibility.Visible;
                            DownloadAndInstallDriver.Visibility = Visibility.Visible;

                            await Task.Run(() =>
                            {
                                // status stays SPP_DriverNotInstalled, so the Success branch is
                                // skipped and the final dialog reports the install result and
                                // message.
                                success = viewModel.InstallDriverTerminal(deviceData, out resultOperation);
                            });
                        }
                        finally
                        {
                            DarkOverlay.Visibility = Visibility.Collapsed;
                            DownloadAndInstallDriver.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        resultOperation = String.Format((string)App._loc["msgSearchDriverNotInstalledCanceled", "The device driver is missing.\nInstall the driver for terminal {0}."], type);
                    }
                }

                // The controls are re-enabled whatever the search or install returned.
                SetElementsAvailability(disabledElements, true);

                // Only a Success status fills in the connection. A List<IPAddress> or
                // SearchTerminalResult<IPAddress> sets the first address as the TCP IP. An
                // RS232ConnectPropertiesPOS selects the listRS232 entry whose value equals its
                // Port, defaulting to 1. Any other devices type leaves the selection as it was.
                if (status == TerminalStatuses.Success)
                {
                    if (devices is List<IPAddress>)
                    {
                        if ((devices as List<IPAddress>).Count > 0)
                        {
                            viewModel.SelectedTerminalTCPIP = (devices as List<IPAddress>)[0].ToString();
                        }
                    }
                    else if (devices is SearchTerminalResult<IPAddress>)
                    {
                        if ((devices as SearchTerminalResult<IPAddress>)?.Devices.Count > 0)
                        {
                            viewModel.SelectedTerminalTCPIP = (devices as SearchTerminalResult<IPAddress>).Devices[0].ToString();
                        }
                    }
                    else if (devices is RS232ConnectPropertiesPOS _rs232)
                    {
                        viewModel.SelectedPortRS232 = viewModel.listRS232.Where(x => x.value.Equals(_rs232?.Port ?? 1)).FirstOrDefault();
                    }

                    // TestConnect then overwrites success and resultOperation, so the dialog
                    // reports the connection test rather than the search.
                    await Task.Run(() =>
                    {
                        success = viewModel.TestConnect(out resultOperation);
                    });
                }

                // Skips the dialog when the window was closed or hidden while the work ran.
                if (this.IsLoaded && this.Visibility == Visibility.Visible)
                {
                    var icon = new Image();

                    // The actions and labels are chosen by the message text and used only in the
                    // failure dialog.
                    var actions = GetDialogActions(resultOperation);
                    var buttonsLabels = GetButtonsLabels(resultOperation);

                    if (success == true)
                    {
                        icon = new Image { Source = new BitmapImage(new Uri($"pack://application:,,,/SelriVia;component/Resources/success.png")) };

                        var messageBox = new MessageBox(resultOperation,
                            (string)App._loc["Search", "Search"],
                            MessageBoxButtons.OK,
                            new[] { (string)App._loc["Yes", "Yes"] },
                            icon)
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Width = 400,
                            Height = 280
                        };
                        this.ShowDialogAbove(messageBox);
                    }
                    else
                    {
                        icon = new Image { Source = new BitmapImage(new Uri($"pack://application:,,,/SelriVia;component/Resources/fail.png")) };

                        var messageBox = MessageBox.CreateAdapted(resultOperation,
                            (string)App._loc["Error", "Error"],
                            MessageBoxButtons.OK,
                            buttonsLabels ?? new[] { (string)App._loc["Yes", "Yes"] },
                            icon,
                            null,
                            actions);
                        messageBox.Owner = this;
                        messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        messageBox.Width = 400;
                        messageBox.Height = 280;
                        this.ShowDialogAbove(messageBox);
                    }
                }
            }
        }

        /// <summary>
        /// Matches the message text exactly against the localized "msgSearchNotResultIP". On a
        /// match OK opens the instruction page; otherwise Yes closes this window. The view model
        /// must return that localized string unchanged for the instruction action to apply.
        /// </summary>
        private Dictionary<DialogResult, Action> GetDialogActions(string resultOperation)
        {
            var actions = new Dictionary<DialogResult, Action>();

            if (resultOperation == (string)App._loc["msgSearchNotResultIP"])
            {
                actions.Add(System.Windows.Forms.DialogResult.OK, () => App.openWebPage(App.UrlInstruction));
            }
            else
            {
                actions.Add(System.Windows.Forms.DialogResult.Yes, () => Close());
            }

            return actions;
        }

        /// <summary>
        /// Uses the same text match as GetDialogActions: an "Instruction" label when no IP was
        /// found, otherwise "Yes". The result is never null.
        /// </summary>
        private string[] GetButtonsLabels(string resultOperation)
        {
            return resultOperation == (string)App._loc["msgSearchNotResultIP"]
                ? new[] { (string)App._loc["Instruction", "Instruction"] }
                : new[] { (string)App._loc["Yes", "Yes"] };
        }

        private void btnTestConnect_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeRotationStoryboard();
        }

        /// <summary>
        /// Follows the same pattern as search: a re-entry guard, the connection controls disabled,
        /// TestConnect run on a pool thread, and a result dialog shown only while the window is
        /// still loaded and visible.
        /// </summary>
        private async void btnTestConnect_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ButtonWithLoadingOperation button)
            {
                if (button.RunningOperation)
                {
                    return; // Если операция уже выполняется, прекращаем выполнение
                }
                button.RunningOperation = true; // Устанавливаем состояние "операция выполняется"

                var disabledElements = new[]
                {
                    "TypeConnect",
                    "tab_ConnectParams",
                    "btnSearch",
                    "ButtonsAdvancedSettingsMode"
                };

                SetElementsAvailability(disabledElements, false);

                bool success = false;
                string resultOperation = string.Empty;

                try
                {
                    await Task.Run(() =>
                    {
                        success = viewModel.TestConnect(out resultOperation);
                    });
                }
                finally
                {
                    button.RunningOperation = false;
                    SetElementsAvailability(disabledElements, true);
                    // The generic re-enable above turns btnSearch back on, so the Bluetooth SPP
                    // rule from ApplySearchButtonIsEnabled is applied again afterwards.
                    var _type = viewModel.SelectedTypeConnect == null ? ConnectType.USB : (ConnectType)viewModel.SelectedTypeConnect?.value;
                    btnSearch.IsEnabled = _type != ConnectType.BluetoothSPP;
                }

                if (this.IsLoaded && this.Visibility == Visibility.Visible)
                {
                    var icon = new Image { Source = new BitmapImage(new Uri($"pack://application:,,,/SelriVia;component/Resources/{(success ? "success" : "fail")}.png")) };

                    var messageBox = new MessageBox(resultOperation,
                        success ? (string)App._loc["TestConnect", "Test connection"] : (string)App._loc["Error", "Error"],
                        MessageBoxButtons.OK,
                        new[] { (string)App._loc["Yes", "Yes"] },
                        icon)
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Width = 400,
                        Height = 250
                    };
                    this.ShowDialogAbove(messageBox);
                }
            }
        }

        /// <summary>
        /// Returns true for an empty string, because the loop never runs. Char.IsDigit accepts any
        /// Unicode decimal digit, not only 0–9.
        /// </summary>
        private static bool AreAllValidNumericChars(string str)
        {
            foreach (Char c in str)
            {
                if (!Char.IsDigit(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Marking the input handled drops any typed text that contains a non-digit before it
        /// reaches the box.
        /// </summary>
        private void TCP_Port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericChars(e.Text);
        }

        private void TCP_Port_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void TCP_Port_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void btn_Instruction_Click(object sender, RoutedEventArgs e)
        {
            // Opens the instruction page at App.UrlInstruction, the same page the "no IP found"
            // dialog action opens.
            App.openWebPage(App.UrlInstruction);
        }

        private void btn_Support_Click(object sender, RoutedEventArgs e)
        {
            // Opens the support address held in App.UrlTelegramBot.
            App.openWebPage(App.UrlTelegramBot);
        }

        private void CodeRegistation_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericChars(e.Text);
        }

        private void CodeRegistation_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void CodeRegistation_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void UserBankName_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void TCP_IP_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing runs Window_Closing, which cancels the view model's tokens and operations.
            Close();
        }

        private async void btnStartAddTerminal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Task.Run(() => {
                });
            }
            finally
            {
                cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Created once with the window; Cancel is called on it by btnStartAddTerminal_Click, and a
        /// cancelled source stays cancelled.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        private void SystemDevices_Click(object sender, RoutedEventArgs e)
        {
            // Launches the Windows Device Manager console through App.startProcess.
            App.startProcess(@"devmgmt.msc");
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selection changes in combo boxes inside the tabs
        /// also reach this handler. It only reads the view model's SelectedPageType, and whenever
        /// that is Authorization it focuses Cashier.
        /// </summary>
        private void tab_MainSections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedTab = viewModel?.SelectedPageType;
            if (selectedTab == WizardPageTypes.Authorization)
            {
                // Устанавливаем фокус на Cashier
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Cashier.SetFocus(); // Устанавливаем фокус на текстовое поле
                }), DispatcherPriority.ContextIdle);
            }
        }

        private void Cashier_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Cashier_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Cashier_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void Cashier_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        
    }
}
