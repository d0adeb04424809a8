using CommonClasses.Localization;

namespace CommonClasses.Devices.POSTerminal.Statuses
{
    /// <summary>
    /// Status of a terminal operation. Success is 0, the default of a new response; the other codes
    /// start at 1000 so they stay apart from the SystemErrors.ErrorType codes sent in the same field.
    /// </summary>
    public enum TerminalStatuses
    {
        Success = 0,

        NoTerminal = 1000,

        SPP_DriverNotInstalled = 1001,

        [LocalizedDescription(Language.En, "Invalid argument", "Check the request parameters")]
        [LocalizedDescription(Language.Uk, "Некоректний аргумент", "Перевірте параметри запиту")]
        ArgumentError = 1002
    }
}
