using System;

namespace IXVEVO.SSF.Common
{
    /// <summary>A scan's latest state: percent done, when it was reported, the results or the error.</summary>
    public class ScanResult
    {
        public int Progress { get; set; }
        public DateTime Time { get; set; }
        public object Results { get; set; }
        public string Error { get; set; }
    }
}
