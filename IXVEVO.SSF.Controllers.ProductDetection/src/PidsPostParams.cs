/*
 * Identification request body; the serializer uses these lowercase property names as JSON keys,
 * and pk's order fixes how answers pair with devices.
 */
namespace IXVEVO.SSF.Controllers.ProductDetection
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Not supporting compares for this type.")]
    public class PidsPostParams
    {
        public string client { get; set; }
        public string lc { get; set; }
        public string cc { get; set; }
        public DeviceResult[] pk { get; set; }
    }
}
