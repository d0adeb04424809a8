namespace CommonClasses.Devices.Transport.Enums
{
    /// <summary>
    /// How a terminal is reached, as the terminal settings window offers it.
    /// </summary>
    public enum ConnectType
    {
        USB,
        TCP,
        BluetoothSPP
    }
}
