namespace AltaBex.DeviceParams.Models
{
    /// <summary>
    /// Pages of the terminal settings wizard, one for each tab of DeviceParams.xaml.
    /// </summary>
    public enum WizardPageTypes
    {
        Authorization,
        CashRegister,
        ConfigName,
        TypeConnect,
        Merchants,
        AutoConnecting,
        Error,
        Other
    }
}
