/*
 * Tests the contact module against the local machine registry and local HTTP endpoints. The
 * constructor writes the settings the module reads under the Hpsf key (test mode, UI language,
 * country and a device CN123 with its product line and number) and fills the process-wide
 * RegistrationInfo singleton. Dispose stops whatever server a test started, then removes those
 * keys and the temp folder. A test points the module at a server through ContactOption values:
 * either the WebServer program run under mono, or an HttpListener in this process that records the
 * last posted body. It then calls SFDCClient, UIFeature or ServiceCenterClient and checks the
 * results, the posted fields and what was written back to the registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>Part 003: the contact module's model (case creation, contact rules, hand-over to the assistant).</summary>
    public class ContactTests : IDisposable
    {
        /// <summary>
        /// Root of every registry value the module reads in these tests, under HKEY_LOCAL_MACHINE;
        /// its ContactOption and PCState subkeys hang below it.
        /// </summary>
        private const string Hpsf = @"Software\MellaDor\HPActiveSupport\HPSF";
        // GetCCC reads the 32-bit view (Wow6432Node) in a 64-bit process; the other readers use Set64BitPath ("" here).
        private static readonly string CccKey = @"Software\" + (IntPtr.Size == 8 ? @"Wow6432Node\" : "") + @"MellaDor\HPActiveSupport\HPSF";
        /// <summary>
        /// Four levels up from the test output folder (tests/bin/Release/net48/), which reaches the
        /// folder holding tests and stubs, so the built helper programs can be found.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// A new name per test class instance, and xUnit makes one instance per test, so no two
        /// tests share this folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "contact-" + Guid.NewGuid().ToString("N"));
        private Process _server;
        private HttpListener _listener;
        /// <summary>
        /// Written by the listener's background task before it waits and answers, so it is set by
        /// the time the client's call returns, including on timeout.
        /// </summary>
        private string _body;

        /// <summary>
        /// Runs before every test and resets the shared state that earlier tests may have changed,
        /// such as Phone, Email or the country.
        /// </summary>
        public ContactTests()
        {
            Directory.CreateDirectory(_dir);
            // The debug log is process-wide: keep it off, in a folder no test deletes.
            DebugLog.Init(Hpsf, Path.GetTempPath(), "debug.log", false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Hpsf))
            {
                key.SetValue("TestMode", "1");
                key.SetValue("UILanguage", "nb-NO");
            }
            // Country is written to both the Hpsf key and CccKey, because GetCCC reads one view
            // and the other readers read the other.
            SetCountry("US");
            // Device state read for the selected serial number; GetCase posts PL and ProductNumber
            // from here, which the posted-fields test checks as "4H" and "B9T23A".
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Hpsf + @"\PCState\CN123"))
            {
                key.SetValue("PL", "4H");
                key.SetValue("ProductNumber", "B9T23A");
            }
            // RegistrationInfo.Instance is one object for the whole process, so every field a test
            // changes is set again here.
            RegistrationInfo r = RegistrationInfo.Instance;
            r.FirstName = "Ana María";
            r.LastName = "Silva";
            r.Email = "ana@example.com";
            r.Phone = "555 1234";
            r.ProblemDescription = "Paper jam";
            r.SelectDeviceSN = "CN123";
            r.OptionSelect = ContactOptionType.CALL_ME;
        }

        /// <summary>
        /// Kill comes before WaitForExit so the server process is gone before the next test picks a
        /// port; closing the listener makes its blocked GetContext throw, which ends the background
        /// loop.
        /// </summary>
        public void Dispose()
        {
            if (_server != null)
            {
                _server.Kill();
                _server.WaitForExit();
            }
            if (_listener != null)
                _listener.Close();
            // Deleting Hpsf removes the ContactOption, ActiveSession and PCState subkeys the tests
            // created along with it.
            DeleteKey(Hpsf);
            DeleteKey(CccKey);
            Directory.Delete(_dir, true);
        }

        private static void SetCountry(string cc)
        {
            foreach (string path in new[] { Hpsf, CccKey })
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                    key.SetValue("Country", cc);
        }

        private static void SetOption(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Hpsf + @"\ContactOption"))
                key.SetValue(name, value);
        }

        // The key, then its parents up to Software while they are left empty.
        private static void DeleteKey(string path)
        {
            // The false argument means a key that is already absent raises no error.
            Registry.LocalMachine.DeleteSubKeyTree(path, false);
            // Cuts off the last segment on each turn, for example Software\A\B\C, then
            // Software\A\B, then Software\A; it stops at Software, at a missing parent, or at the
            // first parent still holding subkeys or values.
            while ((path = path.Substring(0, path.LastIndexOf('\\'))) != "Software")
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                    if (key == null || key.SubKeyCount + key.ValueCount > 0)
                        return;
                Registry.LocalMachine.DeleteSubKey(path);
            }
        }

        /// <summary>
        /// Port 0 lets the system pick an unused port; the socket is closed straight away, so the
        /// port is free at that moment but not held, and nothing listens on it until someone binds
        /// it.
        /// </summary>
        private static string FreeUrl()
        {
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        // The stand-in web server (stubs/WebServer) with its case proxy, as the test-mode proxy.
        private void UseStandIn()
        {
            string url = FreeUrl();
            // Runs the WebServer program under mono with the chosen URL as its only argument;
            // standard output is redirected so the next line can wait on it.
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "stubs/WebServer/bin/Release/net48/WebServer.exe") + "\" " + url)
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, taken here as the sign that it is
            // listening.
            _server.StandardOutput.ReadLine();
            // Two ContactOption values aim the case client and the service-centre client at the
            // server's two paths.
            SetOption("TestMode-SFDCProxy", url + "SfdcProxy/SfdcCaseCreate");
            SetOption("TestMode-ServiceCenters", url + "ServiceCenterLocator/Search");
        }

        // A proxy of the test's own: keeps each posted body and answers it after the delay.
        private void UseProxy(string answer, int delayMs)
        {
            string url = FreeUrl();
            _listener = new HttpListener();
            _listener.Prefixes.Add(url);
            _listener.Start();
            // Serves one request at a time until the listener is closed in Dispose.
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = _listener.GetContext();
                        _body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        // The delay is applied after the body is stored, so a client that gives up
                        // early still leaves its posted body behind.
                        Thread.Sleep(delayMs);
                        byte[] bytes = Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            // The listener answers on any path under its prefix, so the bare URL serves as the
            // case proxy address.
            SetOption("TestMode-SFDCProxy", url);
        }

        /// <summary>
        /// SFDCClient reads the static UIFeature.CTSType, so the contact type has to be set before
        /// GetCase is called.
        /// </summary>
        private static ErrorInfo GetCase(CTSTypes type, string destination, out CareforceCase cfCase)
        {
            UIFeature.CTSType = type;
            return new SFDCClient().GetCase("HPSA", destination, out cfCase);
        }

        /// <summary>
        /// Parses the last recorded body back into the client's own parameter type so single fields
        /// can be compared.
        /// </summary>
        private SFDCClient.SFDCProxyParameters Posted()
        {
            return JsonHelper.JsonDeserialize<SFDCClient.SFDCProxyParameters>(new MemoryStream(Encoding.UTF8.GetBytes(_body)));
        }

        /// <summary>
        /// Runs against the WebServer program and expects a case number, a wait time, CFStatus "1"
        /// and the session stored under ActiveSession keyed by the selected device serial.
        /// </summary>
        [Fact]
        public void C1_GetCase_CreatesCaseAndSavesSessionUnderDevice()
        {
            UseStandIn();
            CareforceCase cfCase;
            ErrorInfo info = GetCase(CTSTypes.CallMe, "careforce", out cfCase);

            Assert.Equal(ErrorCode.SUCCEED, info.ErrorCode);
            Assert.False(string.IsNullOrEmpty(cfCase.CaseNumber));
            Assert.False(string.IsNullOrEmpty(cfCase.Estimated_Wait_Time));
            Assert.Equal("1", IISReport.CFStatus);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Hpsf + @"\ContactOption\ActiveSession\CN123"))
            {
                Assert.Equal(cfCase.CaseNumber, key.GetValue("CaseNumber"));
                Assert.Equal("Paper jam", key.GetValue("Description"));
            }
        }

        /// <summary>
        /// With Phone blanked the server refuses a CallMe case with "Missing phone"; blanking Email
        /// then makes an LMIChat request fail too. After that CFStatus is "0" and no ActiveSession
        /// key exists.
        /// </summary>
        [Fact]
        public void GetCase_RequestsRefusedByProxy_AreInvalidCases()
        {
            UseStandIn();
            CareforceCase cfCase;
            RegistrationInfo.Instance.Phone = "";
            ErrorInfo callMe = GetCase(CTSTypes.CallMe, "careforce", out cfCase);
            Assert.Equal(ErrorCode.INVALID_SFCASE, callMe.ErrorCode);
            Assert.Equal("Missing phone", callMe.Message);
            Assert.Null(cfCase);

            RegistrationInfo.Instance.Email = "";
            Assert.Equal(ErrorCode.INVALID_SFCASE, GetCase(CTSTypes.LMIChat, "careforce", out cfCase).ErrorCode);
            Assert.Equal("0", IISReport.CFStatus);
            Assert.Null(Registry.LocalMachine.OpenSubKey(Hpsf + @"\ContactOption\ActiveSession"));
        }

        /// <summary>
        /// The same answer without Estimated_Wait_Time makes CallMe an invalid case carrying
        /// ReturnMessage as its message, yet CallHP succeeds, so only CallMe needs a wait time.
        /// </summary>
        [Fact]
        public void GetCase_CallMeWithoutWaitTime_IsInvalidCaseWithMessage()
        {
            UseProxy("{\"CaseNumber\":\"42\",\"ReturnMessage\":\"Success\"}", 0);
            CareforceCase cfCase;
            ErrorInfo info = GetCase(CTSTypes.CallMe, "careforce", out cfCase);
            Assert.Equal(ErrorCode.INVALID_SFCASE, info.ErrorCode);
            Assert.Equal("Success", info.Message);
            Assert.Equal(ErrorCode.SUCCEED, GetCase(CTSTypes.CallHP, "careforce", out cfCase).ErrorCode);
        }

        /// <summary>
        /// TimeOut "1" is far shorter than the proxy's 5000 ms delay; finishing in under 4000 ms
        /// shows that the registry value, not the proxy's answer, ended the call.
        /// </summary>
        [Fact]
        public void GetCase_LateProxy_TimesOutAfterRegistryTimeout()
        {
            SetOption("TimeOut", "1");
            UseProxy("{\"CaseNumber\":\"42\",\"ReturnMessage\":\"success\",\"Estimated_Wait_Time\":\"5\"}", 5000);
            Stopwatch watch = Stopwatch.StartNew();
            CareforceCase cfCase;
            Assert.Equal(ErrorCode.TIMEOUT_SFDC, GetCase(CTSTypes.CallMe, "careforce", out cfCase).ErrorCode);
            Assert.True(watch.ElapsedMilliseconds < 4000, watch.ElapsedMilliseconds + " ms");
            Assert.Null(cfCase);
        }

        /// <summary>
        /// Nothing listens on a fresh FreeUrl port, so the connection fails; the expected result is
        /// UNKNOWN with a message beginning "[Exception in ".
        /// </summary>
        [Fact]
        public void GetCase_ProxyStopped_IsUnknownWithMessage()
        {
            SetOption("TestMode-SFDCProxy", FreeUrl());
            CareforceCase cfCase;
            ErrorInfo info = GetCase(CTSTypes.CallMe, "careforce", out cfCase);
            Assert.Equal(ErrorCode.UNKNOWN, info.ErrorCode);
            Assert.StartsWith("[Exception in ", info.Message);
        }

        /// <summary>
        /// The destination "CareForce" in mixed case still gets encoded fields. For example, "Ana
        /// María" becomes "Ana+Mar%c3%ada": the space becomes +, and í becomes its UTF-8 bytes C3
        /// AD. CallBack is "1" for CallMe and "0" for CallHP, and language "no" comes from
        /// UILanguage nb-NO. A non-careforce destination gets the plain text, and Call posts no
        /// phone at all.
        /// </summary>
        [Fact]
        public void GetCase_PostsFieldsEncodedForCareforceOnly_PhoneOnlyForCallMeAndCallHP()
        {
            UseProxy("{\"CaseNumber\":\"42\",\"ReturnMessage\":\"success\",\"Estimated_Wait_Time\":\"5\"}", 0);
            CareforceCase cfCase;
            GetCase(CTSTypes.CallMe, "CareForce", out cfCase);
            SFDCClient.SFDCProxyParameters posted = Posted();
            Assert.Equal(new[] { "Ana+Mar%c3%ada", "555+1234", "1", "no", "US", "4H", "B9T23A", "CN123" },
                new[] { posted.firstName, posted.phone, posted.CallBack, posted.language, posted.country, posted.pl, posted.product, posted.serialNumber });
            Assert.Contains("|PL+4H|", posted.state);

            GetCase(CTSTypes.CallHP, "other", out cfCase);
            Assert.Equal(new[] { "Ana María", "555 1234", "0" }, new[] { Posted().firstName, Posted().phone, Posted().CallBack });

            GetCase(CTSTypes.Call, "careforce", out cfCase);
            Assert.Null(Posted().phone);
        }

        /// <summary>
        /// Choosing CALL_ME also fixes the values UIFeature derives from the type: the real option,
        /// a mandatory phone, and the US mask for the registry country set in the constructor.
        /// </summary>
        [Fact]
        public void C2_ContactTypeChosenThroughUIFeature_GivesItsRules()
        {
            UIFeature.CTSType = UIFeature.GetCTSType(ContactOptionType.CALL_ME, ContactOptionType.CALL_ME, "");
            Assert.Equal(CTSTypes.CallMe, UIFeature.CTSType);
            Assert.Equal(ContactOptionType.CALL_ME, UIFeature.OptionRealType);
            Assert.Equal(PhoneRequirements.Mandatory, UIFeature.PhoneRequirement);
            Assert.Equal("(iii) iii-iiii", UIFeature.PhoneNumberMask);
        }

        /// <summary>
        /// "SRDash" in any letter case turns CHAT and CALL_WITH_DATA into NONE but leaves CALL_ME.
        /// CHAT with "LMIChat" gives LMIChat even under srdash, while PHONE with "lmichat" gives
        /// NONE.
        /// </summary>
        [Fact]
        public void GetCTSType_SrdashSuppressesChatAndCallWithData_LmichatIsChat()
        {
            Assert.Equal(CTSTypes.NONE, UIFeature.GetCTSType("", ContactOptionType.CHAT, "SRDash"));
            Assert.Equal(CTSTypes.NONE, UIFeature.GetCTSType("", ContactOptionType.CALL_WITH_DATA, "srdash"));
            Assert.Equal(CTSTypes.CallMe, UIFeature.GetCTSType("", ContactOptionType.CALL_ME, "srdash"));
            Assert.Equal(CTSTypes.LMIChat, UIFeature.GetCTSType(ContactOptionType.CHAT, "LMIChat", "srdash"));
            Assert.Equal(CTSTypes.NONE, UIFeature.GetCTSType(ContactOptionType.PHONE, "lmichat", ""));
        }

        /// <summary>
        /// The mask is read fresh after each SetCountry call: CA with CallHP gets it, CA with Call
        /// does not, and FR gets none even with CallMe.
        /// </summary>
        [Fact]
        public void PhoneNumberMask_OnlyForUsOrCanadaWithCallMeOrCallHP()
        {
            SetCountry("CA");
            UIFeature.CTSType = CTSTypes.CallHP;
            Assert.Equal("(iii) iii-iiii", UIFeature.PhoneNumberMask);
            UIFeature.CTSType = CTSTypes.Call;
            Assert.Equal("", UIFeature.PhoneNumberMask);
            SetCountry("FR");
            UIFeature.CTSType = CTSTypes.CallMe;
            Assert.Equal("", UIFeature.PhoneNumberMask);
        }

        /// <summary>
        /// GetCCC returns the registry country only when it is two letters; "USA" is too long and
        /// "U1" holds a digit, so both give "".
        /// </summary>
        [Fact]
        public void GetCCC_GivesOnlyTwoLetterCodes()
        {
            Assert.Equal("US", SFDCClient.GetCCC());
            SetCountry("USA");
            Assert.Equal("", SFDCClient.GetCCC());
            SetCountry("U1");
            Assert.Equal("", SFDCClient.GetCCC());
        }

        /// <summary>
        /// HostProgram.exe is copied in as HPSF.exe, and MainAppPath points to this folder. The
        /// first ActiveHPSA call comes while no process named HPSF runs, and after one second no
        /// log exists. Then /bin/sleep is copied in as HPSF and run for 30 seconds, so a process of
        /// that name is running. The second call must produce a log ending in the launch command
        /// with the device serial; the test polls up to 100 × 100 ms for it and kills the sleeper
        /// in finally.
        /// </summary>
        [Fact]
        public void C3_ActiveHPSA_StartsAssistantWithDeviceOnlyWhenRunning()
        {
            File.Copy(Path.Combine(Root, "stubs/HostProgram/bin/Release/net48/HostProgram.exe"), Path.Combine(_dir, "HPSF.exe"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Hpsf))
                key.SetValue("MainAppPath", _dir);
            string log = Path.Combine(_dir, "HPSF.log");
            UIFeature.ActiveHPSA();
            Thread.Sleep(1000);
            Assert.False(File.Exists(log));

            File.Copy("/bin/sleep", Path.Combine(_dir, "HPSF"));
            using (Process running = Process.Start(Path.Combine(_dir, "HPSF"), "30"))
            {
                try
                {
                    UIFeature.ActiveHPSA();
                    for (int i = 0; i < 100 && !File.Exists(log); i++)
                        Thread.Sleep(100);
                    Assert.EndsWith("HPSF.exe /L GetAssistCTS /Device:CN123", File.ReadAllText(log).Trim());
                }
                finally
                {
                    running.Kill();
                }
            }
        }

        /// <summary>
        /// The results come from servicecenters.json next to the WebServer program. Mountain View
        /// within 20 km gives four cities nearest first, with Sunnyvale 4.7 km away; zip 94041
        /// within 5 km gives two, and a place the server cannot find gives an empty list.
        /// </summary>
        [Fact]
        public void C4_ServiceCenterSearch_GivesCentresInRadiusNearestFirst()
        {
            UseStandIn();
            ServiceCenterClient client = new ServiceCenterClient();
            var near = client.GetServiceCenters("Mountain View", 20);
            Assert.Equal(new[] { "Mountain View", "Sunnyvale", "Palo Alto", "San Jose" }, near.Select(c => c.city));
            Assert.Equal(4.7, near[1].distance);
            Assert.Equal(2, client.GetServiceCenters("94041", 5).Count);
            Assert.Empty(client.GetServiceCenters("Atlantis", 50));
        }
    }
}
