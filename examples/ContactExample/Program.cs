using System;
using Microsoft.Win32;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ContactExample
{
    /// <summary>
    /// Does the host's part for the contact module's model (no screen is shown):
    ///   ContactExample.exe COUNTRY MAIN_APP_PATH DEVICE_SERIAL [CONTACT_OPTION [REAL_TYPE [IDENTIFIER]]]
    /// records the assistant's country and folder in its registry key, fills the registration info,
    /// prints the contact rules for each contact option, chooses the one given (default CallMe)
    /// through UIFeature and hands the selected device to the running assistant (ActiveHPSA).
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: ContactExample.exe COUNTRY MAIN_APP_PATH DEVICE_SERIAL [CONTACT_OPTION [REAL_TYPE [IDENTIFIER]]]");
                return 2;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF"))
            {
                key.SetValue("Country", args[0]);
                key.SetValue("MainAppPath", args[1]);
            }
            RegistrationInfo.Instance.FirstName = "Ana";
            RegistrationInfo.Instance.LastName = "Silva";
            RegistrationInfo.Instance.Email = "ana.silva@example.com";
            RegistrationInfo.Instance.Phone = "5551234567";
            RegistrationInfo.Instance.ProblemDescription = "The printer does not print";
            RegistrationInfo.Instance.SelectDeviceSN = args[2];

            Console.WriteLine("country {0}", args[0]);
            foreach (string option in new[] { ContactOptionType.CHAT, ContactOptionType.CALL_WITH_DATA, ContactOptionType.CALL_ME, ContactOptionType.PHONE, ContactOptionType.SERVICE_CENTER_LOCATOR })
            {
                UIFeature.CTSType = UIFeature.GetCTSType(option, option, "");
                Console.WriteLine("{0,-22} type {1,-22} phone {2,-10} mask '{3}'", option, UIFeature.CTSType, UIFeature.PhoneRequirement, UIFeature.PhoneNumberMask);
            }

            string chosen = args.Length > 3 ? args[3] : ContactOptionType.CALL_ME;
            UIFeature.CTSType = UIFeature.GetCTSType(chosen, args.Length > 4 ? args[4] : chosen, args.Length > 5 ? args[5] : "");
            RegistrationInfo.Instance.OptionSelect = UIFeature.OptionRealType;
            Console.WriteLine("chosen {0}: type {1}, option '{2}', phone {3}, mask '{4}'", chosen, UIFeature.CTSType, UIFeature.OptionRealType, UIFeature.PhoneRequirement, UIFeature.PhoneNumberMask);

            UIFeature.ActiveHPSA();
            Console.WriteLine("ActiveHPSA called for device {0}", RegistrationInfo.Instance.SelectDeviceSN);
            return 0;
        }
    }
}
