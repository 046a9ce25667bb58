using System.Runtime.Serialization;

namespace ContactTechnicalSupport.Model
{
    /// <summary>The case proxy's answer; member names are the wire names.</summary>
    [DataContract]
    public class CareforceCase
    {
        [DataMember]
        public string CaseNumber { get; set; }
        [DataMember]
        public string ReturnMessage { get; set; }
        [DataMember]
        public string Estimated_Wait_Time { get; set; }
    }

    /// <summary>Status of the last case request for the usage report: "1" created, "0" not; time in ms; error text.</summary>
    public static class IISReport
    {
        public static string CFStatus { get; set; }
        public static string CFPerf { get; set; }
        public static string errMsg { get; set; }
    }
}
