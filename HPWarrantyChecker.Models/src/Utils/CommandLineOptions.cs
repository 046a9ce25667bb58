using System;

namespace HPWarrantyChecker.Utils
{
    /// <summary>The process's command-line switches: /HPSA and /MaxTimeout:N (seconds).</summary>
    public static class CommandLineOptions
    {
        public static bool IsForHPSA
        {
            get { return Array.Exists(Environment.GetCommandLineArgs(), a => a.Equals("/HPSA", StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>N from /MaxTimeout:N; 0 when the switch is missing or not a number.</summary>
        public static int MaxTimeout
        {
            get
            {
                const string prefix = "/MaxTimeout:";
                string arg = Array.Find(Environment.GetCommandLineArgs(), a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                int timeout;
                return arg != null && int.TryParse(arg.Substring(prefix.Length), out timeout) ? timeout : 0;
            }
        }
    }
}
