namespace ContactTechnicalSupport.Model
{
    public enum PhoneRequirements { Mandatory, Optional, NotPresent, None }

    /// <summary>What the user entered for the case, and the device and contact option chosen; one per process.</summary>
    public class RegistrationInfo
    {
        public static readonly RegistrationInfo Instance = new RegistrationInfo();

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string ProblemDescription { get; set; }
        public string SelectDeviceSN { get; set; }
        public string OptionSelect { get; set; }
    }
}
