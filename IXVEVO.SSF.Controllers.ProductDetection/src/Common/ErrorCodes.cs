namespace IXVEVO.SSF.Common
{
    public static class ErrorCodes
    {
        public const string DeviceDetectionError = "DeviceDetectionError";

        /// <summary>The detection component's error number is appended to this prefix.</summary>
        public const string DeviceDetectionErrorCode = "DeviceDetectionErrorCode:";
    }
}
