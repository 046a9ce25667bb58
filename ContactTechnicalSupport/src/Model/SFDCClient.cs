/*
 * Creates a support case by POSTing a JSON body to a case proxy and reading back a CareforceCase.
 * The body is built from the registration details, the product data and the device state. GetCase
 * starts an asynchronous request and blocks on a ManualResetEvent. GetRequestStreamCallback writes
 * the body and starts the response read; GetResponseCallback deserializes the reply and sets the
 * event. ResponseTimeoutCallback flags a timeout and aborts the request when either stage is not
 * done in time. Results pass from the thread-pool callbacks back to GetCase through the instance
 * fields.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using IXVEVO.SupportAssistant.Engine.Contact;
using System.Web;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.AppProperties;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Runtime.Serialization;

namespace ContactTechnicalSupport.Model
{
    internal class SFDCClient
    {
        /// <summary>
        /// Written by ResponseTimeoutCallback on a thread-pool thread and read by GetCase after the
        /// wait. It is checked before _CFCase, so a timeout is reported even if a case was also
        /// parsed.
        /// </summary>
        private bool _timeout = false;
        /// <summary>
        /// Names the callback that failed plus the exception text; it is reported only when no case
        /// was parsed.
        /// </summary>
        private string _exceptionMessage;
        /// <summary>
        /// Copied from GetCase's arguments so that PrepareParameters, which runs on a callback
        /// thread, can read them.
        /// </summary>
        private string _incomingChannels, _destination;
        /// <summary>
        /// Filled only by GetResponseCallback; it stays null after a timeout or an exception.
        /// </summary>
        private CareforceCase _CFCase = null;
        /// <summary>
        /// Created unsignaled. GetCase blocks on it until one of the callbacks calls Set;
        /// ResponseTimeoutCallback never sets it.
        /// </summary>
        private ManualResetEvent _allDone = new ManualResetEvent(false);
        public SFDCClient()
        {
        }

        /// <summary>
        /// Returns an ErrorInfo whose code is TIMEOUT_SFDC, INVALID_SFCASE, SUCCEED or UNKNOWN.
        /// Only on SUCCEED does cfCase receive the parsed case and the session get saved; on every
        /// other path cfCase stays null.
        /// </summary>
        public ErrorInfo GetCase(string incomingChannels,string destination,out CareforceCase cfCase)
        {
            cfCase = null;
            _incomingChannels = incomingChannels;
            _destination = destination;
            // The reported status starts at "0" and becomes "1" only on the success path below.
            IISReport.CFStatus = "0";
            ErrorInfo errorInfo = new ErrorInfo();
            errorInfo.ShowInProduction = false;

            HttpWebRequest request = WebRequest.Create(GetSFDCProxyURL()) as HttpWebRequest;
            request.Proxy = HttpWebRequest.DefaultWebProxy;
            request.ContentType = "application/json; charset=utf-8";
            request.Method = "POST";
            DateTime start = DateTime.Now;
            // This registration guards the request-stream stage; GetRequestStreamCallback
            // registers a second one for the response. With executeOnlyOnce set to true, each
            // registration fires once, either on completion or after GetResponseTimeout
            // milliseconds.
            ThreadPool.RegisterWaitForSingleObject(request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), request).AsyncWaitHandle, new WaitOrTimerCallback(ResponseTimeoutCallback), request, GetResponseTimeout(), true);
            // After a timeout, this wait relies on Abort completing the pending asynchronous
            // operation, so that its callback ends in the catch and calls Set.
            _allDone.WaitOne();
            TimeSpan costTime = DateTime.Now - start;
            // The elapsed time is rounded to whole milliseconds, for example 1234.6 ms becomes
            // "1235".
            IISReport.CFPerf = string.Format("{0:0}",costTime.TotalMilliseconds);            
            if (_timeout)
            {
                errorInfo.ErrorCode = ErrorCode.TIMEOUT_SFDC;
                return errorInfo;
            }

            if (_CFCase != null)
            {
                // A CallMe case needs ReturnMessage equal to "success" in any casing and a
                // non-empty Estimated_Wait_Time. For example, "Success" with a wait time of "5"
                // passes, while "Success" with an empty wait time returns INVALID_SFCASE carrying
                // the proxy's message.
                if (UIFeature.CTSType == CTSTypes.CallMe) {
                    if (!(!string.IsNullOrEmpty(_CFCase.ReturnMessage) && _CFCase.ReturnMessage.ToLowerInvariant() == "success") || string.IsNullOrEmpty(_CFCase.Estimated_Wait_Time))
                    {
                        IISReport.errMsg = _CFCase.ReturnMessage;
                        errorInfo.ErrorCode = ErrorCode.INVALID_SFCASE;
                        errorInfo.Message = _CFCase.ReturnMessage;
                        return errorInfo;
                    }
                }

                // A reply without a case number is rejected for every contact type.
                if (string.IsNullOrEmpty(_CFCase.CaseNumber))
                {
                    errorInfo.ErrorCode = ErrorCode.INVALID_SFCASE;
                    return errorInfo;
                }

                cfCase = _CFCase;
                IISReport.CFStatus = "1";
                // The session records the new case number, the current time, the problem
                // description and the selected option, and is stored under the selected device's
                // serial number.
                ActiveSession activeSession = new ActiveSession(_CFCase.CaseNumber, DateTime.Now,
                    RegistrationInfo.Instance.ProblemDescription, RegistrationInfo.Instance.OptionSelect);
                new ActiveSessionManager().SaveCurrentSession(RegistrationInfo.Instance.SelectDeviceSN,
                    activeSession);
                errorInfo.ErrorCode = ErrorCode.SUCCEED;
                return errorInfo;
            }
            // Reached when neither a timeout nor a case was recorded, for example after a
            // connection error or a JSON error.
            errorInfo.Message = _exceptionMessage;
            errorInfo.ErrorCode = ErrorCode.UNKNOWN;
            return errorInfo;
        }

        private string GetSFDCProxyURL()
        {
            return GetTestModeURL("TestMode-SFDCProxy", "https://caseproxy.example/SfdcProxy/SfdcCaseCreate");
        }

        /// <summary>
        /// Returns the registry value named valueName only when test mode is on, the key exists and
        /// the value is a well-formed absolute URI; otherwise it returns fixedUrl. A missing value
        /// is null, which fails the URI check and falls back to fixedUrl.
        /// </summary>
        internal static string GetTestModeURL(string valueName, string fixedUrl)
        {
            if (SupportAssistantCommon.IsTestMode)
            {
                using (RegistryKey optionKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF\ContactOption"))
                {
                    if (optionKey != null)
                    {
                        string url = (string)optionKey.GetValue(valueName);
                        if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                        {
                            return url;
                        }
                    }
                }
            }
            return fixedUrl;
        }

        /// <summary>
        /// Reads the TimeOut registry value as whole seconds and returns milliseconds. For example,
        /// "30" gives 30000, while "1.5", "-5" or an empty value fail the digits-only test and keep
        /// 60000. A number too large for an int makes Convert throw, and the catch also keeps
        /// 60000.
        /// </summary>
        private int GetResponseTimeout()
        {
            int timeout = 60000;
            try
            {
                string timeoutSeconds;
                using (RegistryKey optionKey = Registry.LocalMachine.OpenSubKey(@"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPActiveSupport\HPSF\ContactOption"))
                {
                    if (optionKey == null)
                    {
                        return timeout;
                    }
                    timeoutSeconds = (string)optionKey.GetValue("TimeOut", "");
                }
                if (!string.IsNullOrEmpty(timeoutSeconds) && Regex.IsMatch(timeoutSeconds, @"^[0-9]+$"))
                {
                    timeout = Convert.ToInt32(timeoutSeconds) * 1000;
                }
            }
            catch (Exception)
            {
            }
            return timeout;
        }

        /// <summary>
        /// timeout is true only when the wait expired before the handle was signaled. When the
        /// operation completes in time, this callback does nothing.
        /// </summary>
        private void ResponseTimeoutCallback(object state, bool timeout)
        {
            if (timeout)
            {
                _timeout = true;
                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once the request stream is available. It writes the UTF-8
        /// JSON body, then starts the response read under a fresh timeout registration. It sets the
        /// event only on failure and leaves the success case to GetResponseCallback.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

                using (Stream postStream = request.EndGetRequestStream(asynchronousResult))
                {
                    // The body is built here, on the callback thread, from the fields GetCase set
                    // before starting the request.
                    string postData = PrepareParameters();
                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                    postStream.Write(byteArray, 0, byteArray.Length);
                }
                ThreadPool.RegisterWaitForSingleObject(request.BeginGetResponse(new AsyncCallback(GetResponseCallback), request).AsyncWaitHandle, new WaitOrTimerCallback(ResponseTimeoutCallback), request, GetResponseTimeout(), true);
            }
            catch (Exception e)
            {
                _exceptionMessage = "[Exception in GetRequestStreamCallback] " + e.Message;
                _allDone.Set();
            }
        }

        /// <summary>
        /// Deserializes the response body into _CFCase and sets the event on both success and
        /// failure, which unblocks GetCase. An HTTP error status or an aborted request surfaces as
        /// an exception from EndGetResponse and lands in the catch.
        /// </summary>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                using (Stream streamResponse = response.GetResponseStream())
                {
                    _CFCase = JsonHelper.JsonDeserialize<CareforceCase>(streamResponse);
                    if (DebugLog.IsDebug )
                    { DebugLog.LogDebugMessage("[SFDCClient] [GetResponseCallback] Case number: " + _CFCase.CaseNumber); }
                }
                _allDone.Set();
            }
            catch (Exception e)
            {
                _exceptionMessage = "[Exception in GetResponseCallback] " + e.Message;
                if (DebugLog.IsDebug)
                { DebugLog.LogDebugMessage("[SFDCClient] [GetResponseCallback] Exception: " + e.Message); }
                _allDone.Set();
            }
        }

        /// <summary>
        /// Builds a pipe-separated list of key+value pairs describing the product with this serial
        /// number, such as "HpsaVersion+v|HpsaUpdateMode+m|...". Values are appended as they are,
        /// without escaping.
        /// </summary>
        public static string GetDeviceStateDataForCTS(string serialNumber)
        {
            PCStateData pcs = new PCStateData();
            StringBuilder s = new StringBuilder();
            s.Append("HpsaVersion+" + pcs.HpsaVersion);
            s.Append("|HpsaUpdateMode+" + pcs.HpsaUpdateMode);
            s.Append("|HpsaLastRun+" + pcs.HpsaLastRun);
            s.Append("|HpsaUpdateNb+" + pcs.HpsaUpdateNb);
            s.Append("|PL+" + pcs.GetProductLineCode(serialNumber));
            s.Append("|Memory+" + pcs.Memory);
            s.Append("|ProductNumber+" + pcs.GetProductNumber(serialNumber));
            s.Append("|ProductName+" + pcs.GetProductName(serialNumber));
            s.Append("|ProductNameOID+" + pcs.GetProductNameOID(serialNumber));
            // Host-PC fields are added only when a serial number was given. They come from the
            // same lookups called with an empty serial number.
            if (!string.IsNullOrEmpty(serialNumber)) {
                s.Append("|HostPC_PL+" + pcs.GetProductLineCode(""));
                s.Append("|HostPC_Pn+" + pcs.GetProductNumber(""));
                s.Append("|HostPC_Pname+" + pcs.GetProductName(""));
                s.Append("|HostPC_OID+" + pcs.GetProductNameOID(""));
            }
            s.Append("|LC+" + pcs.LC);
            s.Append("|CC+" + GetCCC());
            s.Append("|WSD+" + pcs.GetWSD(serialNumber));
            s.Append("|WED+" + pcs.GetValue("WED", serialNumber));
            s.Append("|CED+" + pcs.GetValue("CED", serialNumber));
            s.Append("|OS+" + pcs.OS);
            s.Append("|OSUpdateMode+" + pcs.OSUpdateMode);
            s.Append("|UAC+" + pcs.UAC);
            s.Append("|WifiStatus+" + pcs.WifiStatus);
            s.Append("|WifiStrength+" + pcs.WifiStrength);
            s.Append("|BluetoothStatus+" + pcs.BluetoothStatus);
            s.Append("|HDUsage+" + pcs.HDUsage);
            s.Append("|HDSmartStatus+" + pcs.HDSmartStatus);
            s.Append("|RcvrMedia+" + pcs.RcvrMedia);
            s.Append("|RcvrPart+" + pcs.RcvrPart);
            s.Append("|pcount+" + pcs.Getpcount(serialNumber));
            string result = s.ToString();
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(result);
            }
            return result;
        }

        /// <summary>
        /// Returns the Country registry value only if it is exactly two ASCII letters, otherwise an
        /// empty string. For example, "us" is returned unchanged, while "USA" or "U1" give "".
        /// </summary>
        public static string GetCCC()
        {
            string wow6432Path;
            // An 8-byte pointer means a 64-bit process, which reaches the 32-bit registry view
            // through Wow6432Node. This path is chosen here rather than by Set64BitPath.
            if (IntPtr.Size == 8)
            {
                wow6432Path = @"Wow6432Node\";
            }
            else
            {
                wow6432Path = "";
            }
            using (RegistryKey hpsfKey = Registry.LocalMachine.OpenSubKey(@"Software\" + wow6432Path + @"MellaDor\HPActiveSupport\HPSF"))
            {
                if (hpsfKey != null)
                {
                    object cc = hpsfKey.GetValue("Country");

                    if (cc != null && !string.IsNullOrEmpty(cc.ToString()) && cc.ToString().Length == 2 && Regex.IsMatch(cc.ToString(), "^[A-Za-z]+$"))
                    {
                        return cc.ToString();
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Builds the JSON request body from the fields GetCase set, the registration details, the
        /// product data, the device state, the country, the UI language and the contact type.
        /// </summary>
        private string PrepareParameters()
        {
            SFDCProxyParameters parameters = new SFDCProxyParameters();
            parameters.incomingChannel = _incomingChannels;
            // For the destination "careforce" in any casing, the name, email, description and
            // phone are URL-encoded before going into the JSON; for example, "Jane Doe" becomes
            // "Jane+Doe". Other destinations receive them raw. The phone is sent only for CallMe
            // or CallHP and only when it is non-empty; otherwise it stays null.
            if (!string.IsNullOrEmpty(_destination) && _destination.ToLowerInvariant().Equals("careforce"))
            {
                parameters.firstName = HttpUtility.UrlEncode(RegistrationInfo.Instance.FirstName);
                parameters.lastName = HttpUtility.UrlEncode(RegistrationInfo.Instance.LastName);
                parameters.email = HttpUtility.UrlEncode(RegistrationInfo.Instance.Email);
                parameters.description = HttpUtility.UrlEncode(RegistrationInfo.Instance.ProblemDescription);
                if ((UIFeature.PhoneRequirement == PhoneRequirements.Mandatory || UIFeature.PhoneRequirement == PhoneRequirements.Optional) && !string.IsNullOrEmpty(RegistrationInfo.Instance.Phone))
                {
                    parameters.phone = HttpUtility.UrlEncode(RegistrationInfo.Instance.Phone);
                }
            }
            else
            {
                parameters.firstName = RegistrationInfo.Instance.FirstName;
                parameters.lastName = RegistrationInfo.Instance.LastName;
                parameters.email = RegistrationInfo.Instance.Email;
                parameters.description = RegistrationInfo.Instance.ProblemDescription;
                if ((UIFeature.PhoneRequirement == PhoneRequirements.Mandatory || UIFeature.PhoneRequirement == PhoneRequirements.Optional) && !string.IsNullOrEmpty(RegistrationInfo.Instance.Phone))
                {
                    parameters.phone = RegistrationInfo.Instance.Phone;
                }
            }
            parameters.pl = Product.GetProductLine();
            parameters.product = Product.GetProductNumber();
            parameters.serialNumber = Product.GetSerialNumber();
            // With no device selected, the generic PCStateData.State is sent. Otherwise the
            // detailed state string is built for the serial number that Product.GetSerialNumber
            // returned.
            parameters.state = string.IsNullOrEmpty(RegistrationInfo.Instance.SelectDeviceSN) ? new PCStateData().State : GetDeviceStateDataForCTS(parameters.serialNumber);
            parameters.country = GetCCC();
            string uiLanguage = SupportAssistantCommon.UILanguage;
            if (!string.IsNullOrEmpty(uiLanguage) && uiLanguage.Length >= 2)
            {
                // The language is the first two letters of the UI culture, for example "fr-CA"
                // gives "fr", except "nb-NO", which maps to "no". A shorter or empty value leaves
                // language null.
                parameters.language = uiLanguage == "nb-NO" ? "no" : uiLanguage.Substring(0, 2);
            }
            // CallBack is "1" only for CallMe and "0" for every other type.
            if (UIFeature.CTSType == CTSTypes.CallMe)
            {
                parameters.CallBack = "1";
            }
            else
            {
                parameters.CallBack = "0";
            }
            // Current UTC time with a literal T and Z, in the pattern yyyy-MM-ddTHH:mm:ssZ.
            parameters.utcDateTimetoCallTZ = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            parameters.destination = _destination;
            return JsonHelper.JsonSerializer(parameters);
        }

        /// <summary>
        /// Members are serialized under their exact property names, so these names are the JSON
        /// keys that the proxy receives.
        /// </summary>
        [DataContract]
        public class SFDCProxyParameters
        {
            [DataMember]
            public string firstName { get; set; }
            [DataMember]
            public string lastName { get; set; }
            [DataMember]
            public string email { get; set; }
            [DataMember]
            public string phone { get; set; }
            [DataMember]
            public string language { get; set; }
            [DataMember]
            public string country { get; set; }
            [DataMember]
            public string description { get; set; }
            [DataMember]
            public string product { get; set; }
            [DataMember]
            public string serialNumber { get; set; }
            [DataMember]
            public string incomingChannel { get; set; }
            [DataMember]
            public string state { get; set; }
            [DataMember]
            public string pl { get; set; }
            [DataMember]
            public string CallBack { get; set; }
            [DataMember]
            public string utcDateTimetoCallTZ { get; set; }
            [DataMember]
            public string destination { get; set; }
        }
    }

}
