namespace CommonClasses.TerminalsData
{
    /// <summary>
    /// A COM-port device as WMI shows it, with its vendor and product looked up among the known
    /// terminals.
    /// </summary>
    public class DeviceDataUSB
    {
        /// <summary>
        /// Vendor code with its prefix, e.g. "VID_11CA".
        /// </summary>
        public string VendorId { get; set; }

        public string VendorDescription { get; set; }

        /// <summary>
        /// Product code with its prefix, e.g. "PID_0220"; GetUSBDevices puts the WMI DeviceID here.
        /// </summary>
        public string DeviceId { get; set; }

        public string DeviceDescription { get; set; }

        public string PnpDeviceId { get; set; }

        /// <summary>
        /// "COM3", or null when the device name shows no COM port.
        /// </summary>
        public string Port { get; set; }

        public uint? PortNumber { get; set; }

        /// <summary>
        /// The full WMI device name, e.g. "USB Serial Device (COM3)".
        /// </summary>
        public string DevicePortName { get; set; }

        /// <summary>
        /// The known terminal's title, or the WMI name in GetUSBDevices.
        /// </summary>
        public string DeviceName { get; set; }

        public bool DriverInstalled { get; set; }
    }
}
