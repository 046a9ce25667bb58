/*
 * Writes trace messages through the support framework's DebugLog, each prefixed with a level name
 * and the tracer's source name. The static constructor runs once, before any Tracer is used: it
 * sets the level shared by all instances, which is Error unless a registry LogLevel value
 * overrides it, and then initialises DebugLog with a file named after the application. Every
 * public logging overload ends in Log, either directly, through LogParms, which formats arguments,
 * or through LogParmsWithPossibleException, which first pulls a trailing exception out of a params
 * list. Log writes whatever it is handed without comparing against the level.
 */
using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using log4net;
using log4net.Core;
using System.IO;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Diagnostics;
using System.Collections.Generic;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    internal class Tracer : ITracer
    {
        /// <summary>
        /// Upper-case names the LoggingLevel setter accepts; a name outside this list is ignored
        /// there rather than parsed.
        /// </summary>
        private static List<string> _supportedLogLevels;
        static Tracer()
        {
            _supportedLogLevels = new List<string>();
            _supportedLogLevels.Add("ALL");
            _supportedLogLevels.Add("VERBOSE");
            _supportedLogLevels.Add("DEBUG");
            _supportedLogLevels.Add("INFO");
            _supportedLogLevels.Add("WARN");
            _supportedLogLevels.Add("ERROR");
            _supportedLogLevels.Add("CRITICAL");
            _supportedLogLevels.Add("FATAL");
            _supportedLogLevels.Add("OFF");

            // This default stays in force when the registry key or its LogLevel value is missing
            // or empty.
            _loggingLevel = Level.Error;
            // Set64BitPath supplies either Wow6432Node\ or an empty string, so the path is either
            // Software\Wow6432Node\… or Software\…; the same path is later handed to
            // DebugLog.Init.
            string regPath = @"Software\" + Tracer.Set64BitPath() + @"MellaDor\HPSATest";
            // OpenSubKey returns null for an absent key, which leaves the default level in place.
            RegistryKey hkLocalMachineKey = Registry.LocalMachine.OpenSubKey(regPath);
            if (hkLocalMachineKey != null)
            {
                // A missing value reads as null; a value of a non-string registry type makes the
                // cast throw.
                string logLevelName = (string)hkLocalMachineKey.GetValue("LogLevel");
                hkLocalMachineKey.Close();
                if (!string.IsNullOrEmpty(logLevelName))
                {
                    // Parsing here is case-sensitive, unlike in the LoggingLevel setter. A name
                    // Enum.Parse cannot match throws, and an exception escaping a static
                    // constructor leaves the Tracer type unusable for the rest of the process.
                    _loggingLevel = (Level)Enum.Parse(typeof(Level), logLevelName);
                }
            }

            // The trace file goes under the all-users application data folder, in a fixed
            // subfolder path.
            string debuglogPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                            + @"\MellaDor\IXVEVO Support Framework\Debug";

            string friendlyName = GetFriendlyName();

            // The file name follows GetFriendlyName, so a friendly name of Agent gives
            // Agent.tracing, and processes that resolve to the same name get the same file name.
            string debuglogFile = friendlyName + ".tracing";

            DebugLog.Init(regPath, debuglogPath, debuglogFile, false);
        }

        /// <summary>
        /// Returns "Wow6432Node\" or ""; the check is the support framework's own.
        /// </summary>
        internal static string Set64BitPath()
        {
            return SharedCommon.Set64BitPath();
        }

        #region Fields

        private string _source;
        /// <summary>
        /// Static, so a level set through any one instance applies to every Tracer in the process.
        /// </summary>
        private static Level _loggingLevel;

        #endregion


        #region Constructor

        /// <summary>
        /// No check is made on name; a null source prints as an empty tag, because string.Format
        /// renders null arguments as empty.
        /// </summary>
        public Tracer(string name)
        {
            _source = name;
        }

        #endregion

        #region Properties

        public string Source
        {
            get { return _source; }
        }

        /// <summary>
        /// Like each Is…Enabled property, this returns true when the shared level compares less
        /// than or equal to the property's own level, so setting a lower level turns more of them
        /// on; Log itself does not consult these properties.
        /// </summary>
        public bool IsFatalEnabled
        {
            get
            {
                if (_loggingLevel <= Level.Fatal)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsCriticalEnabled
        {
            get
            {
                if (_loggingLevel <= Level.Critical)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsErrorEnabled
        {
            get
            {
                if (_loggingLevel <= Level.Error)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsWarningEnabled
        {
            get
            {
                if (_loggingLevel <= Level.Warn)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                if (_loggingLevel <= Level.Info)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsDebugEnabled
        {
            get
            {
                if (_loggingLevel <= Level.Debug)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsVerboseEnabled
        {
            get
            {
                if (_loggingLevel <= Level.Verbose)
                {
                    return true;
                }

                return false;
            }
        }

        public string LoggingLevel
        {
            get
            {
                // Returns the member name of the shared level as Enum.GetName gives it, which need
                // not be upper case like the names the setter checks.
                return Enum.GetName(typeof(Level), _loggingLevel);
            }
            set
            {
                // A null, or a name not in _supportedLogLevels after upper-casing, is silently
                // ignored. An accepted name is parsed ignoring case, so "warn" and "WARN" both set
                // Warn, while "Warning" changes nothing.
                if (value != null)
                {
                    if (_supportedLogLevels.Contains(value.ToUpperInvariant()))
                    {
                        _loggingLevel = (Level)Enum.Parse(typeof(Level), value, true);
                    }
                }
            }
        }

        #endregion

        #region Methods

        #region Fatal

        public void Fatal(string message)
        {
            // The plain-message overloads hand the text to Log unformatted, so braces in it are
            // written as they are.
            Log(Level.Fatal, message, null);
        }

        /// <summary>
        /// In the params overloads, a trailing Exception argument is split off and attached rather
        /// than formatted; see LogParmsWithPossibleException.
        /// </summary>
        public void Fatal(string format, params object[] parameters)
        {
            LogParmsWithPossibleException(Level.Fatal, format, parameters);
        }

        /// <summary>
        /// The message is not run through String.Format, and the exception's full ToString() text
        /// follows it on a new line.
        /// </summary>
        public void Fatal(string message, Exception exception)
        {
            Log(Level.Fatal, message, exception);
        }

        #endregion

        #region Critical

        public void Critical(string message)
        {
            Log(Level.Critical, message, null);
        }

        public void Critical(string format, params object[] parameters)
        {
            LogParmsWithPossibleException(Level.Critical, format, parameters);
        }


        public void Critical(string message, Exception exception)
        {
            Log(Level.Critical, message, exception);
        }

        #endregion

        #region Error

        public void Error(string message)
        {
            Log(Level.Error, message, null);
        }

        public void Error(string format, params object[] parameters)
        {
            LogParmsWithPossibleException(Level.Error, format, parameters);
        }

        public void Error(string message, Exception exception)
        {
            Log(Level.Error, message, exception);
        }

        #endregion

        #region Warning

        public void Warning(string message)
        {
            Log(Level.Warn, message, null);
        }

        public void Warning(string format, params object[] parameters)
        {
            LogParmsWithPossibleException(Level.Warn, format, parameters);
        }

        public void Warning(string message, Exception exception)
        {
            Log(Level.Warn, message, exception);
        }

        #endregion

        #region Info

        public void Info(string message)
        {
            Log(Level.Info, message, null);
        }

        public void Info(string format, params object[] parameters)
        {
            LogParmsWithPossibleException(Level.Info, format, parameters);
        }

        public void Info(string message, Exception exception)
        {
            Log(Level.Info, message, exception);
        }

        #endregion

        #region Debug

        public void Debug(string message)
        {
            Log(Level.Debug, message, null);
        }

        public void Debug(string format, params object[] parameters)
        {
            LogParmsWithPossibleException(Level.Debug, format, parameters);
        }

        public void Debug(string message, Exception exception)
        {
            Log(Level.Debug, message, exception);
        }

        #endregion

        #region Verbose

        public void Verbose(string message)
        {
            Log(Level.Verbose, message, null);
        }

        public void Verbose(string format, params object[] parameters)
        {
            LogParmsWithPossibleException(Level.Verbose, format, parameters);
        }

        public void Verbose(string message, Exception exception)
        {
            Log(Level.Verbose, message, exception);
        }

        #endregion

        #region Fatal with parameteres

        /// <summary>
        /// In these fixed-arity overloads the exception is passed separately, so the format's
        /// {0}…{4} refer only to parm1 onward.
        /// </summary>
        public void Fatal(string format, object parm1, Exception err)
        {
            LogParms(Level.Fatal, format, err, parm1);
        }

        /// <summary>
        /// A call such as Fatal("Copy {0} to {1}", src, dst, ex) binds here rather than to the
        /// params form, because the compiler prefers a non-params match.
        /// </summary>
        public void Fatal(string format, object parm1, object parm2, Exception err)
        {
            LogParms(Level.Fatal, format, err, parm1, parm2);
        }

        public void Fatal(string format, object parm1, object parm2, object parm3, Exception err)
        {
            LogParms(Level.Fatal, format, err, parm1, parm2, parm3);
        }

        public void Fatal(string format, object parm1, object parm2, object parm3, object parm4, Exception err)
        {
            LogParms(Level.Fatal, format, err, parm1, parm2, parm3, parm4);
        }

        public void Fatal(string format, object parm1, object parm2, object parm3, object parm4, object parm5, Exception err)
        {
            LogParms(Level.Fatal, format, err, parm1, parm2, parm3, parm4, parm5);
        }
        
        #endregion

        #region Critical with parameteres

        public void Critical(string format, object parm1, Exception err)
        {
            LogParms(Level.Critical, format, err, parm1);
        }

        public void Critical(string format, object parm1, object parm2, Exception err)
        {
            LogParms(Level.Critical, format, err, parm1, parm2);
        }

        public void Critical(string format, object parm1, object parm2, object parm3, Exception err)
        {
            LogParms(Level.Critical, format, err, parm1, parm2, parm3);
        }

        public void Critical(string format, object parm1, object parm2, object parm3, object parm4, Exception err)
        {
            LogParms(Level.Critical, format, err, parm1, parm2, parm3, parm4);
        }

        public void Critical(string format, object parm1, object parm2, object parm3, object parm4, object parm5, Exception err)
        {
            LogParms(Level.Critical, format, err, parm1, parm2, parm3, parm4, parm5);
        }

        #endregion

        #region Error with parameteres

        /// <summary>
        /// Same mapping as the Fatal group: Error("{0} failed", name, ex) logs "name failed" with
        /// ex attached.
        /// </summary>
        public void Error(string format, object parm1, Exception err)
        {
            LogParms(Level.Error, format, err, parm1);
        }

        public void Error(string format, object parm1, object parm2, Exception err)
        {
            LogParms(Level.Error, format, err, parm1, parm2);
        }

        public void Error(string format, object parm1, object parm2, object parm3, Exception err)
        {
            LogParms(Level.Error, format, err, parm1, parm2, parm3);
        }

        public void Error(string format, object parm1, object parm2, object parm3, object parm4, Exception err)
        {
            LogParms(Level.Error, format, err, parm1, parm2, parm3, parm4);
        }

        public void Error(string format, object parm1, object parm2, object parm3, object parm4, object parm5, Exception err)
        {
            LogParms(Level.Error, format, err, parm1, parm2, parm3, parm4, parm5);
        }

        #endregion

        #region Warning with parameteres

        public void Warning(string format, object parm1, Exception err)
        {
            LogParms(Level.Warn, format, err, parm1);
        }

        public void Warning(string format, object parm1, object parm2, Exception err)
        {
            LogParms(Level.Warn, format, err, parm1, parm2);
        }

        public void Warning(string format, object parm1, object parm2, object parm3, Exception err)
        {
            LogParms(Level.Warn, format, err, parm1, parm2, parm3);
        }

        public void Warning(string format, object parm1, object parm2, object parm3, object parm4, Exception err)
        {
            LogParms(Level.Warn, format, err, parm1, parm2, parm3, parm4);
        }

        public void Warning(string format, object parm1, object parm2, object parm3, object parm4, object parm5, Exception err)
        {
            LogParms(Level.Warn, format, err, parm1, parm2, parm3, parm4, parm5);
        }

        #endregion

        #region Info with parameteres

        public void Info(string format, object parm1, Exception err)
        {
            LogParms(Level.Info, format, err, parm1);
        }

        public void Info(string format, object parm1, object parm2, Exception err)
        {
            LogParms(Level.Info, format, err, parm1, parm2);
        }

        public void Info(string format, object parm1, object parm2, object parm3, Exception err)
        {
            LogParms(Level.Info, format, err, parm1, parm2, parm3);
        }

        public void Info(string format, object parm1, object parm2, object parm3, object parm4, Exception err)
        {
            LogParms(Level.Info, format, err, parm1, parm2, parm3, parm4);
        }

        public void Info(string format, object parm1, object parm2, object parm3, object parm4, object parm5, Exception err)
        {
            LogParms(Level.Info, format, err, parm1, parm2, parm3, parm4, parm5);
        }
        
        #endregion

        #region Debug with parameteres

        public void Debug(string format, object parm1, Exception err)
        {
            LogParms(Level.Debug, format, err, parm1);
        }

        public void Debug(string format, object parm1, object parm2, Exception err)
        {
            LogParms(Level.Debug, format, err, parm1, parm2);
        }

        public void Debug(string format, object parm1, object parm2, object parm3, Exception err)
        {
            LogParms(Level.Debug, format, err, parm1, parm2, parm3);
        }

        public void Debug(string format, object parm1, object parm2, object parm3, object parm4, Exception err)
        {
            LogParms(Level.Debug, format, err, parm1, parm2, parm3, parm4);
        }

        public void Debug(string format, object parm1, object parm2, object parm3, object parm4, object parm5, Exception err)
        {
            LogParms(Level.Debug, format, err, parm1, parm2, parm3, parm4, parm5);
        }
        
        #endregion

        #region Verbose with parameteres

        public void Verbose(string format, object parm1, Exception err)
        {
            LogParms(Level.Verbose, format, err, parm1);
        }

        public void Verbose(string format, object parm1, object parm2, Exception err)
        {
            LogParms(Level.Verbose, format, err, parm1, parm2);
        }

        public void Verbose(string format, object parm1, object parm2, object parm3, Exception err)
        {
            LogParms(Level.Verbose, format, err, parm1, parm2, parm3);
        }

        public void Verbose(string format, object parm1, object parm2, object parm3, object parm4, Exception err)
        {
            LogParms(Level.Verbose, format, err, parm1, parm2, parm3, parm4);
        }

        public void Verbose(string format, object parm1, object parm2, object parm3, object parm4, object parm5, Exception err)
        {
            LogParms(Level.Verbose, format, err, parm1, parm2, parm3, parm4, parm5);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Only the last params element is treated specially. Example: parameters {name, ex} give
        /// count 2 and exceptionPos 1; ex is attached as the exception and the arguments become
        /// {name, "(See exception object)"}, so a {1} in the format still resolves.
        /// </summary>
        private void LogParmsWithPossibleException(Level level, string format, params object[] parameters)
        {
            // If the last parameter is an exception, it is logged as the exception of the
            // message and its place among the format arguments is taken by a placeholder text.

            if (parameters == null)
            {
                // A null array, as from passing (object[])null, logs the format text unformatted.
                Log(level, format, null);
                return;
            }

            int count = parameters.Length;

            if (count == 0)
            {
                // With no arguments the format is written as-is, so literal braces survive without
                // escaping.
                Log(level, format, null);
                return;
            }
            int exceptionPos = count - 1;

            // Only the last position is checked; an exception earlier in the list is formatted
            // like any other argument, through its ToString().
            Exception e = parameters[exceptionPos] as Exception;
            if (e == null)
            {
                // No trailing exception: every element, including a null last one, is used as a
                // format argument.
                LogParms(level, format, null, parameters);
                return;
            }
            
            // A new array of the same length is built, so the caller's array is left unchanged and
            // format indices keep their positions.
            object[] paramsNoException = new object[count];
            for (int i = 0; i < exceptionPos; i++)
            {
                paramsNoException[i] = parameters[i];
            }
            // The placeholder keeps index exceptionPos filled, so a format that refers to that
            // index still formats instead of failing.
            paramsNoException[exceptionPos] = "(See exception object)";

            if (paramsNoException.Length == 0)
            {
                Log(level, format, e);
                return;
            }

            LogParms(level, format, e, paramsNoException);
        }



        private void LogParms(Level level, string format, Exception exception, params object[] parameters)
        {
            if (format == null)
            {
                // A null format becomes the text <null>, so String.Format is never given null.
                format = "<null>";
            }

            object traceString = format;

            // A null argument array skips formatting and logs the format text as it is.
            if (parameters != null)
            {
                try
                {
                    using (new TemporaryCulture(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // A mismatched format, such as {2} with only two arguments, throws
                        // FormatException, which the catch turns into logging the raw format text.
                        traceString = String.Format(format, parameters);
                    }
                }
                catch (Exception)
                {
                    // there was a problem supporting parameters
                    // log the message without any replacement strings

                    traceString = format;
                }
            }

            Log(level, traceString, exception);
        }


        /// <summary>
        /// Every logging path ends here. Example without an exception: level Error, source "Vault"
        /// and message "x" give "[Error] [Vault] x"; with an exception, a CRLF and the exception's
        /// ToString() follow.
        /// </summary>
        private void Log(Level level, object traceMessage, Exception exception)
        {
            if (traceMessage == null)
            {
                // A null message from the plain overloads is written as <null>.
                traceMessage = "<null>";
            }

            string levelName = Enum.GetName(typeof(Level), level);

            if (exception == null)
            {
                IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
                    string.Format("[{0}] [{1}] {2}", levelName,  _source, traceMessage.ToString()),
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);

                return;
            }

            IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage(
                    string.Format("[{0}] [{1}] {2} \r\n{3}", levelName, _source, traceMessage.ToString(), exception.ToString()), 
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);

        }
        #endregion
        #endregion

        /// <summary>
        /// Reduces the AppDomain's friendly name to a bare file-name stem. Example:
        /// "C:\svc\Agent.Host.exe", if that file exists, becomes "Agent.Host", then "Agent" after
        /// cutting at the first dot.
        /// </summary>
        internal static string GetFriendlyName()
        {
            string friendlyName = System.AppDomain.CurrentDomain.FriendlyName;
            if (File.Exists(friendlyName))
                friendlyName = Path.GetFileNameWithoutExtension(friendlyName);
            // Removes "domain-" wherever it appears, not only as a prefix.
            friendlyName = friendlyName.Replace(@"domain-", string.Empty);
            if (friendlyName.IndexOf('.') != -1)
                friendlyName = friendlyName.Substring(0, friendlyName.IndexOf('.'));
            // A default-domain name, or one still holding characters not allowed in file names, is
            // replaced by the process name; "DefaultDomain", for instance, becomes the current
            // process's name.
            if (friendlyName.StartsWith(@"DefaultDomain", System.StringComparison.InvariantCultureIgnoreCase)
                ||
                friendlyName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
                friendlyName = Process.GetCurrentProcess().ProcessName;

            return friendlyName;
        }
    }
}
