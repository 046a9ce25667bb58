/*
 * Works out the segment to insert after "Software\" when opening the support product's keys under
 * HKLM: either "Wow6432Node\" or an empty string. SupportAssistantCommon and the contact example
 * build their HPSF key paths with it.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public static class SharedCommon
    {
        public static string Set64BitPath()
        {
            RegistryKey localMachineHpSupport = null;
            try
            {
                string wow6432Path = "";
                // final check to determine if this is 64bit OS
                localMachineHpSupport = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\MellaDor\HPActiveSupport");
                if ((localMachineHpSupport != null) && (localMachineHpSupport.GetValue("Version", null) != null))
                {
                    wow6432Path = @"Wow6432Node\";
                }
                else if (File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\syswow64\notepad.exe"))
                {
                    wow6432Path = @"Wow6432Node\";
                }

                return wow6432Path;
            }
            catch
            {
                // Any exception, such as denied registry access, falls back to the path without
                // "Wow6432Node".
                return "";
            }
            finally
            {
                // The key is closed on every return path, including after an exception.
                if (localMachineHpSupport != null)
                    localMachineHpSupport.Close();
            }
        }
    }
}
