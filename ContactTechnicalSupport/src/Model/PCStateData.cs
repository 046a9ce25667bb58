/*
 * Reads string values that the assistant recorded in the registry for the host PC and for each
 * device. GetValue builds the key path, adding the serial number as a subkey when one is given,
 * and every property and Get method goes through it. Product passes the serial held by the
 * RegistrationInfo singleton to look up the selected device's product line and number. Each read
 * opens the key again and nothing is cached, so a value reflects the registry at the moment of the
 * call.
 */
using System;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// State of the host PC and of its devices as the assistant recorded it: named values under
    /// HKLM\Software\[Wow6432Node\]MellaDor\HPActiveSupport\HPSF\PCState (the host PC) and under its
    /// subkey named by a device's serial number (that device). A missing value reads as "".
    /// </summary>
    public class PCStateData
    {
        public string GetValue(string name, string serialNumber)
        {
            string path = @"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF\PCState";
            // A null or empty serial keeps the PCState key itself, which is the host PC; a serial
            // "ABC123" reads the subkey PCState\ABC123 instead.
            if (!string.IsNullOrEmpty(serialNumber))
            {
                path += @"\" + serialNumber;
            }
            // OpenSubKey opens the key read-only and gives null when it is missing. The using
            // block closes the handle after the value has been read and before it is returned.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                // Convert.ToString turns a non-string value such as a DWORD 5 into "5". A missing
                // value falls back to the "" default.
                return key == null ? "" : Convert.ToString(key.GetValue(name, ""));
            }
        }

        /// <summary>
        /// The host-PC properties pass "" as the serial, so they always read the PCState key itself
        /// and never a device subkey.
        /// </summary>
        public string State { get { return GetValue("State", ""); } }
        public string HpsaVersion { get { return GetValue("HpsaVersion", ""); } }
        public string HpsaUpdateMode { get { return GetValue("HpsaUpdateMode", ""); } }
        public string HpsaLastRun { get { return GetValue("HpsaLastRun", ""); } }
        public string HpsaUpdateNb { get { return GetValue("HpsaUpdateNb", ""); } }
        public string Memory { get { return GetValue("Memory", ""); } }
        public string LC { get { return GetValue("LC", ""); } }
        public string OS { get { return GetValue("OS", ""); } }
        public string OSUpdateMode { get { return GetValue("OSUpdateMode", ""); } }
        public string UAC { get { return GetValue("UAC", ""); } }
        public string WifiStatus { get { return GetValue("WifiStatus", ""); } }
        public string WifiStrength { get { return GetValue("WifiStrength", ""); } }
        public string BluetoothStatus { get { return GetValue("BluetoothStatus", ""); } }
        public string HDUsage { get { return GetValue("HDUsage", ""); } }
        public string HDSmartStatus { get { return GetValue("HDSmartStatus", ""); } }
        public string RcvrMedia { get { return GetValue("RcvrMedia", ""); } }
        public string RcvrPart { get { return GetValue("RcvrPart", ""); } }

        /// <summary>
        /// These take a serial so that a device's own subkey is read; passing "" reads the host
        /// PC's values instead.
        /// </summary>
        public string GetProductLineCode(string serialNumber) { return GetValue("PL", serialNumber); }
        public string GetProductNumber(string serialNumber) { return GetValue("ProductNumber", serialNumber); }
        public string GetProductName(string serialNumber) { return GetValue("ProductName", serialNumber); }
        public string GetProductNameOID(string serialNumber) { return GetValue("ProductNameOID", serialNumber); }
        public string GetWSD(string serialNumber) { return GetValue("WSD", serialNumber); }
        public string Getpcount(string serialNumber) { return GetValue("pcount", serialNumber); }
    }

    /// <summary>The selected device (RegistrationInfo.SelectDeviceSN; "" is the host PC) as the case names it.</summary>
    public static class Product
    {
        /// <summary>
        /// PCStateData holds no fields, so a new instance each call carries nothing over. A null
        /// SelectDeviceSN also reads the host PC.
        /// </summary>
        public static string GetProductLine()
        {
            return new PCStateData().GetProductLineCode(RegistrationInfo.Instance.SelectDeviceSN);
        }

        public static string GetProductNumber()
        {
            return new PCStateData().GetProductNumber(RegistrationInfo.Instance.SelectDeviceSN);
        }

        public static string GetSerialNumber()
        {
            return RegistrationInfo.Instance.SelectDeviceSN;
        }
    }
}
