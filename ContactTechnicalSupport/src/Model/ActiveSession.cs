using System;
using System.Globalization;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ContactTechnicalSupport.Model
{
    /// <summary>An open support case: its number, when it was created, the problem and the contact option.</summary>
    public class ActiveSession
    {
        public string CaseNumber { get; private set; }
        public DateTime Time { get; private set; }
        public string Description { get; private set; }
        public string Option { get; private set; }

        public ActiveSession(string caseNumber, DateTime time, string description, string option)
        {
            CaseNumber = caseNumber;
            Time = time;
            Description = description;
            Option = option;
        }
    }

    /// <summary>
    /// Keeps the open case of each device under HKLM\Software\[Wow6432Node\]MellaDor\HPActiveSupport\HPSF\ContactOption\ActiveSession\[serial]
    /// (the host PC's under the ActiveSession key itself), one session a device.
    /// </summary>
    public class ActiveSessionManager
    {
        public void SaveCurrentSession(string deviceSerial, ActiveSession session)
        {
            string path = @"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF\ContactOption\ActiveSession";
            if (!string.IsNullOrEmpty(deviceSerial))
            {
                path += @"\" + deviceSerial;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue("CaseNumber", session.CaseNumber);
                key.SetValue("Time", session.Time.ToString("o", CultureInfo.InvariantCulture));
                key.SetValue("Description", session.Description ?? "");
                key.SetValue("Option", session.Option ?? "");
            }
        }
    }
}
