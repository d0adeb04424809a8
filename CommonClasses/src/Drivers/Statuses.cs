/*
 * Declares driver checking and installation states, plus a separate bank selection enum whose
 * first member is none.
 */
namespace CommonClasses.Drivers
{
    public enum Statuses
    {
        Unknown,
        Checking,
        Installed,
        NotInstalled,
        WrongDriver,
        Downloading,
        Installing,
        InstallSuccess,
        InstallFailed,
        Disabled,
        Canceled
    }

    public enum banks
    {
        none,
        privat_bank,
        oschad_bank
    }
}
