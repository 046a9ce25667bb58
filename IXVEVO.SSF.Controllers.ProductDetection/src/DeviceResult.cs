/*
 * Holds one detected device as plain strings and a default-printer flag, with a copy method and a
 * check for whether the device carries enough data to be sent for identification.
 */
namespace IXVEVO.SSF.Controllers.ProductDetection
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Not supporting compares for this type.")]
    public class DeviceResult
    {
        public string DetectMethod { get; set; }
        public string DeviceType { get; set; }
        public string FullSerialNumber { get; set; }
        public string IpAddress { get; set; }
        public bool IsDefaultPrinter { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public string VidPid { get; set; }

        /// <summary>
        /// Every property is a string or bool, so the copy shares nothing that can be changed
        /// through the original.
        /// </summary>
        public DeviceResult Clone()
        {
            return new DeviceResult
            {
                DetectMethod = DetectMethod,
                DeviceType = DeviceType,
                FullSerialNumber = FullSerialNumber,
                IpAddress = IpAddress,
                IsDefaultPrinter = IsDefaultPrinter,
                ModelName = ModelName,
                SerialNumber = SerialNumber,
                ModelNumber = ModelNumber,
                VidPid = VidPid,
        };
        }

        /// <summary>
        /// Needs a model number, a serial number and a model name that differs from the model
        /// number; two nulls count as equal, so a device with neither name nor number fails the
        /// first test.
        /// </summary>
        public bool IsIdentifiable()
        {
            if (ModelName == ModelNumber)
            {
                return false;
            }
            if (string.IsNullOrEmpty(ModelNumber))
            {
                return false;
            }
            if (string.IsNullOrEmpty(SerialNumber))
            {
                return false;
            }
            return true;
        }
    }
}
