/*
 * Describes the service's answer for one device: the ProductKey identifiers plus image addresses,
 * help links, category data and the way the match was made.
 */
namespace IXVEVO.SSF.Controllers.ProductDetection
{
    public enum IdentificationMethod
    {
        UNIDENTIFIED = 0,
        PRODUCT_NUMBER,
        PRODUCT_NAME_OID,
        SUPPORT_NAME_OID,
        PRODUCT_NAME,
        PRODUCT_SERIES_OID,
        PRODUCT_BIG_SERIES_OID,
        SERIAL_NUMBER
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Not supporting compares for this type.")]
    public class IdentifiedProduct: ProductKey
    {
        public string LgImgUri { get; set; }
        public string SmImgUri { get; set; }
        public Link FaqLink { get; set; }
        public Link ManualLink { get; set; }
        public Link SupportLink { get; set; }
        public Link SoftwareLink { get; set; }
        public long SupportSubcategoryOid { get; set; }
        public long ProductNumberOid { get; set; }
        public string ProductLineCode { get; set; }
        public string Audience { get; set; }

        /// <summary>
        /// An answer that leaves this out deserializes to 0, UNIDENTIFIED, which the identification
        /// controller treats as no match.
        /// </summary>
        public IdentificationMethod IdMethod { get; set; }
    }
}
