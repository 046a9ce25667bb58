/*
 * Adds language and country codes and the identify-as-detected switch to the detection parameters.
 */
namespace IXVEVO.SSF.Controllers.ProductDetection
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Not supporting compares for this type.")]
    public class IdentifyParams : ProductDetectionParams
    {
        public string Lc { get; set; }
        public string Cc { get; set; }
        [IXVEVO.SSF.Common.OptionalParameter]
        public bool IdentifyAsDetected { get; set; }

        /// <summary>
        /// Appends language then country to the base key, e.g. ".1.0.0.1.0.0.1.en.us";
        /// IdentifyAsDetected is not part of it.
        /// </summary>
        public override string GetKey()
        {
            return string.Format(base.GetKey() + ".{0}.{1}", Lc, Cc);
        }
    }
}
