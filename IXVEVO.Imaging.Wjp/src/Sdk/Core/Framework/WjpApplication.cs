namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    public static class WjpApplication
    {
        /// <summary>The application's folder under the install config directory.</summary>
        public const string AppID = "DeviceDetection";
    }
}
