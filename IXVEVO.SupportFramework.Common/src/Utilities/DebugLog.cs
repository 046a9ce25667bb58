using System;
using System.IO;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// The support framework's debug log: time-stamped, indented lines appended to one file per
    /// application. Callers check IsDebug themselves before writing.
    /// </summary>
    public static class DebugLog
    {
        public enum IndentType { None, Indent, Outdent }

        private static readonly object _sync = new object();
        private static string _logFile;
        private static int _depth;

        public static bool IsDebug { get; private set; }

        /// <summary>
        /// Sets the log file (its folder created when missing). Debug is on when forced, or when
        /// the value "Debug" under HKLM\registryPath is non-zero.
        /// </summary>
        public static void Init(string registryPath, string logDirectory, string logFileName, bool debug)
        {
            Directory.CreateDirectory(logDirectory);
            lock (_sync)
            {
                _logFile = Path.Combine(logDirectory, logFileName);
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                IsDebug = debug || (key != null && Convert.ToString(key.GetValue("Debug", "0")) != "0");
            }
        }

        public static void LogDebugMessage(string message)
        {
            LogDebugMessage(message, IndentType.None);
        }

        /// <summary>Outdent takes effect before the line, Indent after it.</summary>
        public static void LogDebugMessage(string message, IndentType indent)
        {
            lock (_sync)
            {
                if (indent == IndentType.Outdent && _depth > 0)
                    _depth--;
                if (_logFile != null)
                {
                    File.AppendAllText(_logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}{3}",
                        DateTime.Now, new string(' ', _depth * 2), message, Environment.NewLine));
                }
                if (indent == IndentType.Indent)
                    _depth++;
            }
        }
    }
}
