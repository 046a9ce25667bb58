// Example of the warranty checker's device enumeration (jobs W1-W3): ./start.sh warranty
// Argument: the app folder, holding HPDeviceDetection3.exe and Interop.DeviceDetectionCOMLib.dll.
using System;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.Win32;

using HPWarrantyChecker.Models;
using HPWarrantyChecker.Utils;
using IXVEVO.SupportFramework.Common.Utilities;

namespace WarrantyExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string appPath = args[0];
            // Passing true forces debug logging on, whatever the registry holds. Init also creates
            // appPath if it is missing and points the log at appPath\WarrantyChecker.log. This
            // must happen before the enumerator runs, or its log lines have no file.
            DebugLog.Init(@"Software\MellaDor\HPWarrantyChecker", appPath, "WarrantyChecker.log", true);

            // The checker's keys with cached devices, named by serial number.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\MellaDor\HPWarrantyChecker", false);
            // The Devices key is rebuilt after the checker's whole tree is deleted. The false
            // argument means a missing tree does not throw. Each run therefore starts from only
            // the five devices below.
            using (RegistryKey devices = Registry.LocalMachine.CreateSubKey(@"Software\MellaDor\HPWarrantyChecker\Devices"))
            {
                AddDevice(devices, "CN1A2B3C4D", "CZ101A", "LaserJet One");             // 10 characters
                AddDevice(devices, "CN5E6F7G8H", "OLD202", "Old name");                 // 10 characters, with a full-length twin
                AddDevice(devices, "CN5E6F7G8HJK01", "CZ202B", "OfficeJet Two");        // its twin
                AddDevice(devices, "MY9Z8Y7X6WAB12", "CZ303C", "DeskJet Three");        // 14 characters, no twin
                AddDevice(devices, "SG1234", "CZ404D", "Short serial");                 // ineligible
            }
            // The metrics object set here is the one whose ErrorInfo is printed at the end.
            Common.AppInstance = new App { MetricsObj = new Metrics { CIPSet = true } };

            var enumerator = new DeviceEnumerator();
            Collection attached = enumerator.GetAttachedProductsListFromCache();
            Print("W1 devices from the cache:", attached);
            Print("W1 a second read posts nothing new:", enumerator.GetAttachedProductsListFromCache());

            // What detection finds: one already listed, one new, one with a 12-character serial.
            string list = Path.Combine(appPath, "devices.txt");
            // Each line follows the detection format
            // DetectMethod|DeviceType|IpAddress|IsDefaultPrinter|ModelName|ModelNumber|SerialNumber|VidPid.
            // The fourth field "0" means not the default printer. The first serial differs from
            // the cached CN1A2B3C4D only in letter case.
            File.WriteAllLines(list, new[]
            {
                "USB|PRN||0|LaserJet One|CZ101A|cn1a2b3c4d|03F0:1234",
                "SNMP|PRN|192.0.2.20|0|Color Five|CZ505E|TH3C4D5E6F|",
                "WSD|PRN|192.0.2.21|0|Color Six|CZ606F|VN7G8H9J0KLM|",
            });
            // The detection component reads the list's path from this variable when it scans, so
            // it has to be set beforehand.
            Environment.SetEnvironmentVariable("DEVICE_DETECTION_LIST", list);
            Console.WriteLine("W2/W3 scan (the host-program stand-ins print their command lines):");
            // The list is passed by reference. Whatever attached holds after the scan is what gets
            // printed next.
            enumerator.GetAttachedProductsListFromDeviceScan(appPath, ref attached);
            Print("W2 devices after the scan:", attached);
            Console.WriteLine("W3 RegisterDLL:");
            enumerator.RegisterDLL(Path.Combine(appPath, "Interop.DeviceDetectionCOMLib.dll"));
            Print("W1 the cache after the scan:", enumerator.GetAttachedProductsListFromCache());

            Console.WriteLine("Metrics error entries:");
            foreach (var entry in Common.AppInstance.MetricsObj.ErrorInfo)
                Console.WriteLine("  " + entry.Key + ": " + entry.Value);
            // Before the scan, AddDevice gave this key only ProductNumber "OLD202" and
            // ProductName. The values shown here are what the checker left after it.
            using (RegistryKey twin = Common.DevicesRegKey.OpenSubKey("CN5E6F7G8H"))
                Console.WriteLine("CN5E6F7G8H FullSerialNumber=" + twin.GetValue("FullSerialNumber") + " ProductNumber=" + twin.GetValue("ProductNumber"));
            Console.WriteLine("Debug log: " + Path.Combine(appPath, "WarrantyChecker.log"));
        }

        /// <summary>
        /// Makes one subkey per serial under Devices with two string values. CreateSubKey opens an
        /// existing key, so a repeated serial overwrites its values.
        /// </summary>
        private static void AddDevice(RegistryKey devices, string serial, string productNumber, string productName)
        {
            using (RegistryKey device = devices.CreateSubKey(serial))
            {
                device.SetValue("ProductNumber", productNumber);
                device.SetValue("ProductName", productName);
            }
        }

        /// <summary>
        /// Prints each device's ToString text. IneligibilityReason is added only when
        /// IsEligibleForOffers returns false.
        /// </summary>
        private static void Print(string title, Collection devices)
        {
            Console.WriteLine(title);
            foreach (AttachedDevice device in devices)
                Console.WriteLine("  " + device + (device.IsEligibleForOffers() ? "" : "  ineligible: " + device.IneligibilityReason));
        }
    }
}
