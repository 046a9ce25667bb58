/*
 * A display text and address pair, used for the FAQ, manual, support and software links of an
 * identified product.
 */
namespace IXVEVO.SSF.Controllers.ProductDetection
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Not supporting compares for this type.")]
    public class Link
    {
        public string Text { get; set; }
        public string Uri { get; set; }
    }
}
