/*
 * Runs the detection service in the same process over HTTP and checks its JSON answers end to end.
 * Each test instance writes a device list into a fresh temp folder, points the service at it
 * through environment variables, and starts the listener with its own InMemoryCache, which some
 * tests fill directly. Tests poll a query until progress reaches 100 and inspect the whole
 * sequence of answers through Items and Models. Identification requests post to PidsPort, which is
 * served by an external server process (Pids), by a listener inside one test, or by nothing at
 * all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using IXVEVO.SSF.Common;
using IXVEVO.SSF.Controllers.ProductDetection;
using Xunit;

/// <summary>The product detection service (001) through its own listener, on a fresh cache each test.</summary>
public class ProductDetectionTests : IDisposable
{
    /// <summary>
    /// Only USB and SNMP are on, so the WSD row of the device list never appears in any result.
    /// </summary>
    private const string UsbAndSnmp = "USB=true&SystemBios=false&HTTP=false&SNMP=true&EnumPrinter=false&SLP=false&WSD=false";
    /// <summary>
    /// JavaScriptSerializer turns JSON objects into Dictionary&lt;string, object&gt;, arrays into
    /// ArrayList and whole numbers into int, which the casts in Poll, Items and the asserts rely
    /// on.
    /// </summary>
    private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
    /// <summary>
    /// Chosen once per process because the static constructor writes it into shared settings; every
    /// identification endpoint in these tests must listen on this port.
    /// </summary>
    private static readonly int PidsPort = FreePort();
    /// <summary>
    /// xUnit builds a new instance for each test, so this folder, the cache and the service
    /// listener are all per test.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// Handed to Program.Start, which lets a test place a ScanResult in the cache before requesting
    /// and then see how the service treats it.
    /// </summary>
    private readonly InMemoryCache<ScanResult> _cache = new InMemoryCache<ScanResult>();
    private readonly HttpListener _service;
    private readonly string _url;

    static ProductDetectionTests()
    {
        // Read once by IdentificationController; nothing listens there unless a test starts the stand-in.
        SsfConfigurationManager.AppSettings["ProductIdentificationServiceBaseUri"] = "http://127.0.0.1:" + PidsPort;
    }

    public ProductDetectionTests()
    {
        // USB: found by product number, name equal to number, no serial, unknown; SNMP: found by name; WSD stays off.
        Directory.CreateDirectory(_dir);
        // Fields are separated by '|'; the sixth is the model number that Models reads back, and
        // devices are reported in file order within a channel.
        File.WriteAllLines(Path.Combine(_dir, "devices.txt"), new[]
        {
            "USB|Printer||1|Sample Printer 100|SP100A|CN1A|03F0:1001",
            "USB|Printer||0|SAME1|SAME1|CN2B|",
            "USB|Printer||0|Nameless|NL1||",
            "USB|Printer||0|Unknown 7|UK7|CN4D|",
            "SNMP|Printer|192.168.1.20|0|Sample Printer 200|Q200X|CN5E|",
            "WSD|Printer|192.168.1.30|0|Off Printer|OF1|CN6F|",
        });
        Environment.SetEnvironmentVariable("DEVICE_DETECTION_LIST", Path.Combine(_dir, "devices.txt"));
        // 300 ms per step against Poll's 50 ms wait leaves several polls inside the step that
        // reports progress 50 with only the USB rows.
        Environment.SetEnvironmentVariable("DEVICE_DETECTION_STEP_MS", "300");
        _url = "http://127.0.0.1:" + FreePort() + "/";
        _service = Program.Start(_url, _cache);
    }

    public void Dispose()
    {
        _service.Close();
        // Environment variables are process-wide, so they are cleared before the next test runs.
        Environment.SetEnvironmentVariable("DEVICE_DETECTION_LIST", null);
        Environment.SetEnvironmentVariable("DEVICE_DETECTION_STEP_MS", null);
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void ProductDetection_StartsAtZero_ReportsProgressUpTo98_EndsAt100WithDevicesOfTheChannelsOn()
    {
        var answers = Poll("ProductDetection?" + UsbAndSnmp);

        // The first request only starts the scan, so it answers progress 0 with no Results yet.
        Assert.Equal(0, answers[0]["Progress"]);
        Assert.Null(answers[0]["Results"]);
        Assert.Contains(answers, a => (int)a["Progress"] == 50 && Models(a) == "SP100A,SAME1,NL1,UK7");
        // Every answer before the last stays between 0 and 98; only the final one reaches 100, the
        // value that ends Poll.
        Assert.All(answers.Take(answers.Count - 1), a => Assert.InRange((int)a["Progress"], 0, 98));
        Assert.Equal("SP100A,SAME1,NL1,UK7,Q200X", Models(answers.Last()));
    }

    [Fact]
    public void Identification_NamesTheProductOfEachDevice_InOrder()
    {
        using (new Pids())
        {
            var last = Poll("Identification?" + UsbAndSnmp + "&Lc=en&Cc=us").Last();

            var products = Items(last).Select(r => (Dictionary<string, object>)r["ProductIdentification"]).ToList();
            Assert.Equal("SP100A,SAME1,NL1,UK7,Q200X", Models(last));
            // Model Q200X comes back as product SP200A, so the product number is the server's
            // answer and not the listed model.
            Assert.Equal(new object[] { "SP100A", null, null, null, "SP200A" }, products.Select(p => p["ProductNumber"]));
            Assert.Equal(new object[] { 1, 0, 0, 0, 4 }, products.Select(p => p["IdMethod"]));
        }
    }

    [Fact]
    public void RepeatedRequest_IsAnsweredFromTheCache_UnlessForced()
    {
        var done = Poll("ProductDetection?" + UsbAndSnmp).Last();

        var again = Get("ProductDetection?" + UsbAndSnmp);
        Assert.Equal(100, again["Progress"]);
        // An equal Time shows that the second answer is the stored result and not a new scan.
        Assert.Equal(done["Time"], again["Time"]);
        // Force=true skips the stored result and restarts the scan at progress 0.
        Assert.Equal(0, Get("ProductDetection?" + UsbAndSnmp + "&Force=true")["Progress"]);
    }

    [Fact]
    public void CachedScan_IsAnsweredWhenFinishedOrUpdated_AndRestartedOnceStalled()
    {
        // The Get calls below answer with whatever is stored under this key, so it is the entry
        // for the UsbAndSnmp request.
        const string key = "ProductDetectionController.1.0.0.1.0.0.0";
        // A finished entry that is five minutes old is still served.
        _cache.Set(key, new ScanResult { Progress = 100, Time = DateTime.UtcNow.AddMinutes(-5) });
        Assert.Equal(100, Get("ProductDetection?" + UsbAndSnmp)["Progress"]);

        _cache.Set(key, new ScanResult { Progress = 50, Time = DateTime.UtcNow });
        Assert.Equal(50, Get("ProductDetection?" + UsbAndSnmp)["Progress"]);

        // Unfinished and five minutes old counts as stalled: the request starts a new scan at 0,
        // and polling that scan reaches 100.
        _cache.Set(key, new ScanResult { Progress = 50, Time = DateTime.UtcNow.AddMinutes(-5) });
        Assert.Equal(0, Get("ProductDetection?" + UsbAndSnmp)["Progress"]);
        Assert.Equal(100, Poll("ProductDetection?" + UsbAndSnmp).Last()["Progress"]);
    }

    [Fact]
    public void RequestWithoutARequiredParameter_IsRefusedNamingIt()
    {
        var request = WebRequest.Create(_url + "ProductDetection?" + UsbAndSnmp.Replace("USB=true&", ""));
        // WebRequest throws WebException for an error status, and the response travels on the
        // exception.
        var e = Assert.Throws<WebException>(() => request.GetResponse());

        var response = (HttpWebResponse)e.Response;
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("USB", new StreamReader(response.GetResponseStream()).ReadToEnd());
    }

    [Fact]
    public void DetectionError_EndsAt100WithTheErrorCode()
    {
        // Set after the service has started and still in effect, so the list path is read when the
        // scan runs; this file does not exist.
        Environment.SetEnvironmentVariable("DEVICE_DETECTION_LIST", Path.Combine(_dir, "missing.txt"));

        var last = Poll("ProductDetection?" + UsbAndSnmp).Last();

        // The failed scan still ends at 100, which lets Poll stop, and it reports the detection
        // error code instead of results.
        Assert.Equal(ErrorCodes.DeviceDetectionErrorCode + "2", last["Error"]);
        Assert.Null(last["Results"]);
    }

    [Fact]
    public void Identification_ListsOnlyIdentifiableDevicesWhileScanning_AndEveryDeviceWithTheFailureTextWhenTheServiceIsDown()
    {
        // Nothing listens on PidsPort here, so every identification call fails.
        var answers = Poll("Identification?" + UsbAndSnmp + "&Lc=en&Cc=us");

        // SAME1 (name equal to number) and NL1 (no serial number) are not identifiable.
        Assert.Contains(answers, a => (int)a["Progress"] == 50 && Models(a) == "SP100A,UK7");
        Assert.Equal("SP100A,SAME1,NL1,UK7,Q200X", Models(answers.Last()));
        Assert.All(Items(answers.Last()), r =>
        {
            Assert.Equal("Product Identification Service call failed or service not available.", r["ErrorMessage"]);
            Assert.Null(r["ProductIdentification"]);
        });
    }

    [Fact]
    public void IdentifyAsDetected_ListsOnlyTheDevicesIdentifiedSoFar()
    {
        using (new Pids())
        {
            var answers = Poll("Identification?" + UsbAndSnmp + "&Lc=en&Cc=us&IdentifyAsDetected=true");

            Assert.Contains(answers, a => (int)a["Progress"] == 50 && Models(a) == "SP100A");
            Assert.Equal("SP100A,SAME1,NL1,UK7,Q200X", Models(answers.Last()));
        }
    }

    [Fact]
    public void IdentifyAsDetected_PassesOverADeviceTheServiceFailedFor()
    {
        // A service that answers null (failed) for the first posted device and a product for each other one.
        var pids = new HttpListener();
        pids.Prefixes.Add("http://127.0.0.1:" + PidsPort + "/");
        pids.Start();
        // A background thread, so a GetContext that is still blocked cannot keep the test process
        // alive.
        new Thread(() =>
        {
            try
            {
                // Ends only when pids.Close in the finally block makes GetContext throw the
                // HttpListenerException caught below.
                while (true)
                {
                    HttpListenerContext context = pids.GetContext();
                    var posted = Json.Deserialize<Dictionary<string, object>>(new StreamReader(context.Request.InputStream).ReadToEnd());
                    // Answers with an array parallel to "pk": null at index 0, and at every other
                    // index a product that echoes the posted name and number.
                    byte[] answer = Encoding.UTF8.GetBytes(Json.Serialize(((ArrayList)posted["pk"]).Cast<Dictionary<string, object>>().Select((d, i) => i == 0 ? null :
                        new Dictionary<string, object> { { "IdMethod", "PRODUCT_NUMBER" }, { "ProductName", d["ModelName"] }, { "ProductNumber", d["ModelNumber"] } })));
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
            }
        }) { IsBackground = true }.Start();
        try
        {
            var answers = Poll("Identification?" + UsbAndSnmp + "&Lc=en&Cc=us&IdentifyAsDetected=true");

            Assert.All(answers, a => Assert.Null(a["Error"]));
            // Halfway only UK7 is listed, so the device that got a null answer is passed over
            // without putting an Error on any answer.
            Assert.Contains(answers, a => (int)a["Progress"] == 50 && Models(a) == "UK7");
        }
        finally
        {
            pids.Close();
        }
    }

    private Dictionary<string, object> Get(string pathAndQuery)
    {
        using (var client = new WebClient())
        {
            return Json.Deserialize<Dictionary<string, object>>(client.DownloadString(_url + pathAndQuery));
        }
    }

    /// <summary>Every answer from the first request until progress 100.</summary>
    private List<Dictionary<string, object>> Poll(string pathAndQuery)
    {
        var answers = new List<Dictionary<string, object>> { Get(pathAndQuery) };
        // The 200-answer cap limits a scan that never finishes to about 10 s of waits (200 × 50
        // ms) plus request time.
        while ((int)answers.Last()["Progress"] != 100 && answers.Count < 200)
        {
            Thread.Sleep(50);
            answers.Add(Get(pathAndQuery));
        }
        return answers;
    }

    private static IEnumerable<Dictionary<string, object>> Items(Dictionary<string, object> answer)
    {
        // Results is null while a scan is starting or after an error; that case yields no items
        // instead of a failed cast.
        return ((ArrayList)answer["Results"] ?? new ArrayList()).Cast<Dictionary<string, object>>();
    }

    /// <summary>The model numbers of the devices in an answer, detection or identification.</summary>
    private static string Models(Dictionary<string, object> answer)
    {
        // Identification results wrap the device in "DeviceDetection", while detection results are
        // the device itself. No items join to an empty string.
        return string.Join(",", Items(answer).Select(r =>
            (r.ContainsKey("DeviceDetection") ? (Dictionary<string, object>)r["DeviceDetection"] : r)["ModelNumber"]));
    }

    /// <summary>The product identification stand-in (stubs/WebServer) on PidsPort, killed when disposed.</summary>
    private sealed class Pids : IDisposable
    {
        private readonly Process _process;

        public Pids()
        {
            // Climbs four folders from the test output directory, then goes down into the server's
            // Release build.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "WebServer", "bin", "Release", "net48", "WebServer.exe");
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" http://127.0.0.1:{PidsPort}/")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server prints its first line, so requests made after construction
            // find it listening.
            _process.StandardOutput.ReadLine(); // "listening on ..."
        }

        public void Dispose()
        {
            _process.Kill();
            // Waiting for the exit releases PidsPort before another test binds it.
            _process.WaitForExit();
            _process.Dispose();
        }
    }

    private static int FreePort()
    {
        // Port 0 lets the operating system pick a free loopback port, which is read back from
        // LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
