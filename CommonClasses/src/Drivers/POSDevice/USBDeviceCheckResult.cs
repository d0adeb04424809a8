using CommonClasses.TerminalsData;

namespace CommonClasses.Drivers.POSDevice
{
    /// <summary>
    /// Represents the result of a USB device check on a POS terminal.
    /// </summary>
    public class USBDeviceCheckResult
    {
        /// <summary>
        /// The overall driver status.
        /// </summary>
        public Statuses DriverStatus { get; set; }

        /// <summary>
        /// The USB device data, if available, otherwise null.
        /// </summary>
        public DeviceDataUSB Device { get; set; }

        /// <summary>
        /// Error code, if any.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Error message, if any.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error description, if any.
        /// </summary>
        public string ErrorDescription { get; set; }
    }
}
