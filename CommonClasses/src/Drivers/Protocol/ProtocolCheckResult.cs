using CommonClasses.SwaggerSchemas.Devices.POS;

namespace CommonClasses.Drivers.Protocol
{
    /// <summary>
    /// Represents the result of a protocol availability check on a POS terminal.
    /// </summary>
    public class ProtocolCheckResult
    {
        /// <summary>
        /// The protocol that was checked.
        /// </summary>
        public ProtocolType Protocol { get; set; }

        /// <summary>
        /// Indicates whether the protocol is available.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// The schema for the protocol if available, otherwise null.
        /// </summary>
        public POSProtocolSchema ProtocolSchema { get; set; }

        /// <summary>
        /// Error code, if available, otherwise 0.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Error message, if available, otherwise empty.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Error description, if available, otherwise empty.
        /// </summary>
        public string ErrorDescription { get; set; }
    }
}
