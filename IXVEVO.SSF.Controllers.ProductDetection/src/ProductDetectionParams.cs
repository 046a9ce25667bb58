/*
 * Holds the switches for each discovery method, a timeout and a force flag, and turns the switches
 * into a cache key.
 */
using IXVEVO.SSF.Common;

namespace IXVEVO.SSF.Controllers.ProductDetection
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Not supporting compares for this type.")]
    public class ProductDetectionParams : IForceable
    {
        public bool USB { get; set; }
        public bool SystemBios { get; set; }
        public bool HTTP { get; set; }
        public bool SNMP { get; set; }
        public bool EnumPrinter { get; set; }
        public bool SLP { get; set; }
        public bool WSD { get; set; }
        [OptionalParameter]
        public int MaximumTimeOut { get; set; }

        [OptionalParameter]
        public bool Force { get; set; }

        public virtual string GetKey()
        {
            // bool.GetHashCode gives 1 for true and 0 for false, so USB and WSD alone yield
            // ".1.0.0.0.0.0.1"; requests differing only in MaximumTimeOut or Force share a key.
            return string.Format(".{0}.{1}.{2}.{3}.{4}.{5}.{6}", USB.GetHashCode(), SystemBios.GetHashCode(),
            HTTP.GetHashCode(), SNMP.GetHashCode(), EnumPrinter.GetHashCode(), SLP.GetHashCode(), WSD.GetHashCode());
        }

        public ProductDetectionParams()  
        {
            // Default of 30, kept unless the request sets a value.
            MaximumTimeOut = 30;
        }
    }
}
