using System;
using Microsoft.Win32;

using HPWarrantyChecker.Utils;

namespace HPWarrantyChecker.Models
{
    /// <summary>
    /// A device of the warranty checker, kept as a subkey of Common.DevicesRegKey named by its
    /// serial number.
    /// </summary>
    public class AttachedDevice
    {
        private RegistryKey deviceKey;
        private string productName;

        public string SerialNumber { get; private set; }
        public string ProductNumber { get; private set; }
        public string IneligibilityReason { get; private set; }
        public int IneligibilityCode { get; private set; }

        /// <summary>Reads a device key.</summary>
        public AttachedDevice(ref RegistryKey deviceKey)
        {
            this.deviceKey = deviceKey;
            SerialNumber = deviceKey.Name.Substring(deviceKey.Name.LastIndexOf('\\') + 1);
            ProductNumber = deviceKey.GetValue("ProductNumber", String.Empty).ToString();
            productName = deviceKey.GetValue("ProductName", String.Empty).ToString();
        }

        /// <summary>
        /// Creates the device's key under Common.DevicesRegKey, or updates it when it exists, with
        /// what detection reported: device type, product number and name, default-printer flag.
        /// </summary>
        public AttachedDevice(string deviceType, string productNumber, string serialNumber, string productName, bool isDefaultPrinter, bool isIneligibilityCodePosted)
        {
            deviceKey = Common.DevicesRegKey.CreateSubKey(serialNumber);
            deviceKey.SetValue("DeviceType", deviceType);
            deviceKey.SetValue("ProductNumber", productNumber);
            deviceKey.SetValue("ProductName", productName);
            deviceKey.SetValue("IsDefaultPrinter", isDefaultPrinter.ToString());
            IsIneligibilityCodePosted = isIneligibilityCodePosted;
            SerialNumber = serialNumber;
            ProductNumber = productNumber;
            this.productName = productName;
        }

        /// <summary>Kept in the device's key, so an unposted code is reported again at the next read.</summary>
        public bool IsIneligibilityCodePosted
        {
            get { return Convert.ToBoolean(deviceKey.GetValue("IsIneligibilityCodePosted", "False")); }
            set { deviceKey.SetValue("IsIneligibilityCodePosted", value.ToString()); }
        }

        /// <summary>Offers need the 10-character serial number (code 1) and a product number (code 2).</summary>
        public bool IsEligibleForOffers()
        {
            if (SerialNumber.Length != 10)
            {
                IneligibilityCode = 1;
                IneligibilityReason = "The serial number is not 10 characters long";
                return false;
            }
            if (String.IsNullOrEmpty(ProductNumber))
            {
                IneligibilityCode = 2;
                IneligibilityReason = "No product number";
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return productName + " (" + SerialNumber + ":" + ProductNumber + ")";
        }
    }
}
