using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CommonClasses.Analitics
{
    /// <summary>
    /// Fields every event posted to the logging service carries.
    /// </summary>
    public abstract class LoggingBaseDTO
    {
        protected LoggingBaseDTO(string client_id)
        {
            this.client_id = client_id;
        }

        public string client_id { get; set; }

        public ClientInfoDTO client_info { get; set; }

        /// <summary>
        /// AnalyticEvents name in lower case, e.g. "app_start".
        /// </summary>
        public string event_name { get; set; }

        /// <summary>
        /// Microseconds since the Unix epoch.
        /// </summary>
        public long event_date { get; set; }
    }

    /// <summary>
    /// Posted to api/v1/logging/analytics.
    /// </summary>
    public class LoggingAnaliticsDTO : LoggingBaseDTO
    {
        public LoggingAnaliticsDTO(string client_id)
            : base(client_id)
        {
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BankTransactionDTO bank_transaction { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DeviceDTOExtended[] devices { get; set; }
    }

    /// <summary>
    /// Posted to api/v1/logging/errors.
    /// </summary>
    public class LoggingErrorDTO : LoggingBaseDTO
    {
        public LoggingErrorDTO(string client_id)
            : base(client_id)
        {
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public LogLevel log_level { get; set; }

        public string event_message { get; set; }
    }

    /// <summary>
    /// The terminal's answer to a purchase or refund, as the Purchase and Refund events carry it.
    /// </summary>
    public class BankTransactionDTO : ResponseDTO
    {
    }

    /// <summary>
    /// A configured device, as the Devices event lists them.
    /// </summary>
    public class DeviceDTOExtended : DeviceDTO
    {
    }
}
