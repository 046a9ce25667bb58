using Microsoft.Win32;

namespace HPWarrantyChecker.Utils
{
    /// <summary>
    /// The warranty checker's shared state: its registry keys, opened for writing on each read so
    /// they follow the registry as it is now, and the running app.
    /// </summary>
    public static class Common
    {
        private const string WarrantyCheckerPath = @"Software\MellaDor\HPWarrantyChecker";

        /// <summary>HKLM\Software\MellaDor\HPWarrantyChecker; null when the checker is not set up.</summary>
        public static RegistryKey WarrantyCheckerRegKey
        {
            get { return Registry.LocalMachine.OpenSubKey(WarrantyCheckerPath, true); }
        }

        /// <summary>The checker's Devices subkey, one subkey a device named by its serial; null when missing.</summary>
        public static RegistryKey DevicesRegKey
        {
            get { return Registry.LocalMachine.OpenSubKey(WarrantyCheckerPath + @"\Devices", true); }
        }

        public static App AppInstance { get; set; }
    }
}
