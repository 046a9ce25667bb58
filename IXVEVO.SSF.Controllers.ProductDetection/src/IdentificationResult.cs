/*
 * Pairs one detected device with the service's answer for it; ProductIdentification stays null
 * when no lookup was made or the lookup failed.
 */
namespace IXVEVO.SSF.Controllers.ProductDetection
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Not supporting compares for this type.")]
    public class IdentificationResult
    {
        public string ErrorMessage { get; set; }
        public DeviceResult DeviceDetection { get; set; } // device detection result. 
        public IdentifiedProduct ProductIdentification { get; set; }        
    }
}
