/*
 * Keeps the contact type chosen for the current flow in a static field and derives from it an
 * option-type string, how the phone field is required, and a phone input mask. GetCTSType maps a
 * contact option's type, real type and identifier to a CTSTypes value. SFDCClient reads CTSType
 * and PhoneRequirement when it builds and checks a case. ActiveHPSA starts HPSF.exe for the
 * selected device, but only when a process named HPSF is already running. All state here is static
 * and shared across the process.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportAssistant.Engine.Contact;

namespace ContactTechnicalSupport.Model
{
    public enum CTSTypes{LMIChat, LMIChatCallback,LMIChatReboot, CallHP, CallMe, Call, TexttoCall, NONE, Service_Center_Locator}
    public class UIFeature
    {
        /// <summary>
        /// Until it is assigned, this static field holds the enum's first member, LMIChat, so the
        /// getters below act as they do for chat.
        /// </summary>
        private static CTSTypes _ctsType;
        private static string _CFCaseNumber;

        public static CTSTypes CTSType
        {
            set { _ctsType = value; }
            get { return _ctsType; }
        }

        /// <summary>
        /// Maps the current type to a ContactOptionType string. All three LMI chat variants give
        /// CHAT, while TexttoCall and NONE give an empty string.
        /// </summary>
        public static string OptionRealType
        {
            get
            {
                if (_ctsType == CTSTypes.LMIChat || _ctsType == CTSTypes.LMIChatCallback || _ctsType == CTSTypes.LMIChatReboot)
                {
                    return ContactOptionType.CHAT;
                }
                else if (_ctsType == CTSTypes.CallHP)
                {
                    return ContactOptionType.CALL_WITH_DATA;
                }
                else if (_ctsType == CTSTypes.CallMe)
                {
                    return ContactOptionType.CALL_ME;
                }
                else if (_ctsType == CTSTypes.Call)
                {
                    return ContactOptionType.PHONE;
                }
                else if (_ctsType == CTSTypes.Service_Center_Locator)
                {
                    return ContactOptionType.SERVICE_CENTER_LOCATOR;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// CallMe requires a phone, CallHP makes it optional and LMIChat shows none. Every other
        /// type, including LMIChatCallback and LMIChatReboot, yields None, so SFDCClient sends no
        /// phone for those types.
        /// </summary>
        public static PhoneRequirements PhoneRequirement
        {
            get
            {
                if (_ctsType == CTSTypes.CallMe)
                {
                    return PhoneRequirements.Mandatory;
                }
                else if (_ctsType == CTSTypes.CallHP)
                {
                    return PhoneRequirements.Optional;
                }
                else if (_ctsType == CTSTypes.LMIChat)
                {
                    return PhoneRequirements.NotPresent;
                }
                return PhoneRequirements.None;
            }
        }
        /// <summary>
        /// Returns "(iii) iii-iiii" only when the Country registry value is exactly "US" or "CA"
        /// and the type is CallMe or CallHP. A lowercase "us" passes the letters test but fails the
        /// case-sensitive comparison, so it gives "". A missing key, or any exception while
        /// reading, also gives an empty mask.
        /// </summary>
        public static string PhoneNumberMask
        {
            get
            {
                try
                {
                    using (RegistryKey optionKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF"))
                    {
                        if (optionKey != null)
                        {
                            // A registry value that is not a string makes this cast throw, and the
                            // catch turns that into an empty mask.
                            string cc = (string)optionKey.GetValue("Country", "");
                            if (!string.IsNullOrEmpty(cc) && cc.Length == 2 && Regex.IsMatch(cc, @"^[A-Za-z]+$"))
                            {
                                bool US_CA = cc == "US" || cc == "CA";
                                bool isCallMe_CallHP = _ctsType == CTSTypes.CallMe || _ctsType == CTSTypes.CallHP;
                                if (US_CA && isCallMe_CallHP)
                                {
                                    return "(iii) iii-iiii";
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                return "";
            }
        }
        public static string CFCaseNumber
        {
            set { _CFCaseNumber = value; }
            get { return _CFCaseNumber; }
        }

        /// <summary>
        /// Returns at once when no HPSF process is running. Otherwise it starts HPSF.exe from
        /// MainAppPath with "/L GetAssistCTS /Device:" followed by the selected serial number.
        /// Disposing the Process object releases only this handle and leaves the started program
        /// running.
        /// </summary>
        public static void ActiveHPSA()
        {
            if (Process.GetProcessesByName("HPSF").Length == 0)
            {
                return;
            }
            using (Process proc = new Process())
            {
                proc.StartInfo.FileName = Path.Combine(SupportAssistantCommon.MainAppPath, "HPSF.exe");
                proc.StartInfo.Arguments = @"/L GetAssistCTS /Device:" + RegistrationInfo.Instance.SelectDeviceSN;
                proc.Start();
            }
        }

        /// <summary>
        /// A null or empty real type always gives NONE. The first test is the only one that looks
        /// at contactOptionType: a CHAT option whose real type is "lmichat" in any casing is
        /// LMIChat. The other real types are compared case-sensitively with the ContactOptionType
        /// constants, and anything unmatched gives NONE.
        /// </summary>
        public static CTSTypes GetCTSType(string contactOptionType, string contactOptionRealType, string identifier)
        {
            if (!string.IsNullOrEmpty(contactOptionRealType))
            {
                if (contactOptionType == ContactOptionType.CHAT && contactOptionRealType.ToLowerInvariant() == "lmichat")
                {
                    return CTSTypes.LMIChat;
                }
                else if (contactOptionRealType == ContactOptionType.CHAT)
                {
                    // An identifier of "srdash" in any casing turns CHAT and CALL_WITH_DATA into
                    // NONE. For example, CALL_WITH_DATA with "SRDash" gives NONE, while
                    // CALL_WITH_DATA with a null identifier gives CallHP.
                    if (!string.IsNullOrEmpty(identifier)
                    && identifier.ToLowerInvariant() == "srdash")
                    {
                        return CTSTypes.NONE;
                    }
                    return CTSTypes.LMIChat;
                }
                else if (contactOptionRealType == ContactOptionType.CALL_WITH_DATA)
                {
                    if (!string.IsNullOrEmpty(identifier)
                    && identifier.ToLowerInvariant() == "srdash")
                    {
                        return CTSTypes.NONE;
                    }
                    return CTSTypes.CallHP;
                }
                else if (contactOptionRealType == ContactOptionType.CALL_ME)
                {
                    return CTSTypes.CallMe;
                }
                else if (contactOptionRealType == ContactOptionType.PHONE)
                {
                    return CTSTypes.Call;
                }
                else if (contactOptionRealType == ContactOptionType.SERVICE_CENTER_LOCATOR)
                {
                    return CTSTypes.Service_Center_Locator;
                }
                else
                {
                    return CTSTypes.NONE;
                }
            }
            return CTSTypes.NONE;
        }
        
    }
}
