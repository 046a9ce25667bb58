namespace ContactTechnicalSupport.Model
{
    public enum ErrorCode { SUCCEED, TIMEOUT_SFDC, INVALID_SFCASE, UNKNOWN }

    /// <summary>Outcome of a case request: its code and, for a failure, the message to show.</summary>
    public class ErrorInfo
    {
        public bool ShowInProduction { get; set; }
        public ErrorCode ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
