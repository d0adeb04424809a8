namespace CommonClasses.SystemErrors
{
    /// <summary>
    /// Code, message and solution of an error, taken from ErrorType.
    /// </summary>
    public class ErrorAdditionalData
    {
        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; } = string.Empty;

        /// <summary>
        /// The suggested solution; empty for errors that carry none.
        /// </summary>
        public string ErrorDescription { get; set; } = string.Empty;
    }
}
