using System;
using System.Globalization;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;

namespace IXVEVO.SupportFramework.Common.AppProperties
{
    /// <summary>
    /// The support assistant's application settings, read from its HPSF registry key
    /// (HKLM\Software\[Wow6432Node\]MellaDor\HPActiveSupport\HPSF): TestMode ("0" off, else on),
    /// UILanguage (a culture name such as "en-US") and MainAppPath (the assistant's folder).
    /// </summary>
    public static class SupportAssistantCommon
    {
        public static bool IsTestMode
        {
            get { return GetValue("TestMode", "0") != "0"; }
        }

        public static string UILanguage
        {
            get { return GetValue("UILanguage", ""); }
        }

        public static string MainAppPath
        {
            get { return GetValue("MainAppPath", ""); }
        }

        /// <summary>True when the culture of UILanguage is written right to left.</summary>
        public static bool IsBidirectionalLanguage
        {
            get { return new CultureInfo(UILanguage).TextInfo.IsRightToLeft; }
        }

        private static string GetValue(string name, string defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF"))
            {
                return key == null ? defaultValue : Convert.ToString(key.GetValue(name, defaultValue));
            }
        }
    }
}
