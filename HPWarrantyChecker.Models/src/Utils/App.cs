using System.Collections.Generic;

namespace HPWarrantyChecker.Utils
{
    /// <summary>The running app as the device enumeration sees it: its metrics object.</summary>
    public class App
    {
        public Metrics MetricsObj { get; set; }
    }

    /// <summary>The app's metrics: it keeps the error entries it is given for the app to send.</summary>
    public class Metrics
    {
        public bool CIPSet { get; set; }

        public List<KeyValuePair<int, string>> ErrorInfo { get; } = new List<KeyValuePair<int, string>>();

        public void AddErrorInfo(int errorCode, string errorInfo)
        {
            ErrorInfo.Add(new KeyValuePair<int, string>(errorCode, errorInfo));
        }
    }
}
