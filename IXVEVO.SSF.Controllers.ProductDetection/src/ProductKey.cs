/*
 * Defines the identifiers shared by product answers and the enumeration of discovery methods,
 * whose explicit numbers fix the value each name takes.
 */
namespace IXVEVO.SSF.Controllers.ProductDetection
{
    public enum DetectionMethod
    {
        UNKNOWN = 0,
        SYSTEM_BIOS = 1,
        USB = 2,
        WSD = 3,
        SLP = 4,
        SNMP = 5,
        ENUM_PRINTER = 6,
        DEF_PRINTER = 7
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Not supporting compares for this type.")]
    public class ProductKey
    {
        public string ProductInstance { get; set; }
        public string ProductNumber { get; set; }
        public long ProductNameOid { get; set; }
        public long SupportNameOid { get; set; }
        public string ProductName { get; set; }
        public long ProductSeriesOid { get; set; }
        public long ProductBigSeriesOid { get; set; }
        public string SerialNumber { get; set; }
        public string Pid { get; set; }
        /// <summary>
        /// Typed as the enumeration here, while DeviceResult carries its detection method as a
        /// string.
        /// </summary>
        public DetectionMethod DetectMethod { get; set; }
    }
}
