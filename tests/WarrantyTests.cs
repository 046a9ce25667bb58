/*
 * Exercises DeviceEnumerator against device keys under CheckerPath in the local machine registry,
 * with a temporary app folder that holds the debug log. The constructor creates the Devices key
 * and sets Common.AppInstance, so ineligibility codes land in _metrics.ErrorInfo; Dispose deletes
 * the whole registry tree and the folder. Tests create keys with Device, run a cache read or a
 * scan, and then read keys back through Key and Value. Scans and registrations run copies of
 * HostProgram.exe under the names the enumerator calls, and the tests read the command lines those
 * copies log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HPWarrantyChecker.Models;
using HPWarrantyChecker.Utils;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The warranty checker's device enumeration (004) on its own registry keys, removed after each
/// test. Mono's registry keeps key names in lower case, so names are compared ignoring case.
/// </summary>
public class WarrantyTests : IDisposable
{
    /// <summary>
    /// Every key the tests create lives under this path, so Dispose removes all of them in one
    /// call.
    /// </summary>
    private const string CheckerPath = @"Software\MellaDor\HPWarrantyChecker";
    private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    private readonly string _app = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// Whether codes are posted again depends on CIPSet; the eligibility test turns it off for one
    /// call.
    /// </summary>
    private readonly Metrics _metrics = new Metrics { CIPSet = true };
    private readonly DeviceEnumerator _enumerator = new DeviceEnumerator();

    public WarrantyTests()
    {
        Directory.CreateDirectory(_app);
        // The log is written into the per-test folder, so Log sees only this test's lines.
        DebugLog.Init(CheckerPath, _app, "debug.log", true);
        Registry.LocalMachine.CreateSubKey(CheckerPath + @"\Devices").Close();
        // The enumerator reaches the metrics through Common.AppInstance, and that is how ErrorInfo
        // fills.
        Common.AppInstance = new App { MetricsObj = _metrics };
        // Clears copies left at / by an earlier run, so a missing-program case really finds
        // nothing there.
        RemoveRootHosts();
    }

    public void Dispose()
    {
        Common.AppInstance = null;
        // The false argument matters because the scan-skip test deletes this tree itself, and a
        // missing tree must not throw here.
        Registry.LocalMachine.DeleteSubKeyTree(CheckerPath, false);
        // The debug log is process-wide: turn it off and out of the folder deleted here.
        DebugLog.Init(CheckerPath, Path.GetTempPath(), "debug.log", false);
        Directory.Delete(_app, true);
        RemoveRootHosts();
    }

    /// <summary>The host-program stand-ins at /, where Mono's system folder puts netsh.exe and regsvr32.exe.</summary>
    private static void RemoveRootHosts()
    {
        // File.Delete does nothing for a file that does not exist, so this can run both before and
        // after every test.
        foreach (string file in new[] { "/netsh.exe", "/netsh.log", "/regsvr32.exe", "/regsvr32.log" })
            File.Delete(file);
    }

    private static void Device(string serial, params string[] nameValues)
    {
        // nameValues alternates value names and values; a serial that contains a backslash creates
        // a nested subkey such as Offers.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CheckerPath + @"\Devices\" + serial))
            for (int i = 0; i < nameValues.Length; i += 2)
                key.SetValue(nameValues[i], nameValues[i + 1]);
    }

    private static RegistryKey Key(string serial)
    {
        // Returns null for a missing key, which the asserts use for keys that must be gone.
        return Registry.LocalMachine.OpenSubKey(CheckerPath + @"\Devices\" + serial);
    }

    private static string Value(string serial, string name)
    {
        using (RegistryKey key = Key(serial))
            return (string)key.GetValue(name);
    }

    private static string[] Serials(Collection devices)
    {
        // Upper-cased and sorted because Mono's registry returns lower-case names and the asserts
        // fix the order.
        return devices.Cast<AttachedDevice>().Select(d => d.SerialNumber.ToUpperInvariant()).OrderBy(s => s).ToArray();
    }

    private string Log()
    {
        return File.ReadAllText(Path.Combine(_app, "debug.log"));
    }

    private static string[] HostLog(string path)
    {
        return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
    }

    /// <summary>An app folder with the detection executable and the interop assembly, and /netsh.exe.</summary>
    private void AppFolder(bool withInterop, params string[] detected)
    {
        // One executable serves both as netsh and as the detection program, and each copy logs its
        // command line.
        File.Copy(Path.Combine(Bin, "HostProgram.exe"), "/netsh.exe", true);
        File.Copy(Path.Combine(Bin, "HostProgram.exe"), Path.Combine(_app, "HPDeviceDetection3.exe"));
        // Without this assembly the detection object cannot be created, which is the case the
        // scan-skip test covers.
        if (withInterop)
            File.Copy(Path.Combine(Bin, "Interop.DeviceDetectionCOMLib.dll"), Path.Combine(_app, "Interop.DeviceDetectionCOMLib.dll"));
        File.WriteAllLines(Path.Combine(_app, "devices.txt"), detected);
        Environment.SetEnvironmentVariable("DEVICE_DETECTION_LIST", Path.Combine(_app, "devices.txt"));
    }

    [Fact]
    public void W1_CacheMergesRenamesReturnsAllAndPostsIneligibleCodesOnce()
    {
        // AB12345678 (10 characters) has a 14-character twin, XY98765432EF56 has none, and SHORT1
        // is only 6 characters long.
        Device("AB12345678", "ProductNumber", "OLD1");
        Device("AB12345678CD34", "ProductNumber", "CZ100A");
        Device("XY98765432EF56", "ProductNumber", "CZ200B");
        Device("SHORT1", "ProductNumber", "CZ300C");

        Collection devices = _enumerator.GetAttachedProductsListFromCache();
        _enumerator.GetAttachedProductsListFromCache();

        // Three keys remain: the twin merged into its 10-character prefix, the lone 14-character
        // key renamed to its prefix, and SHORT1 unchanged.
        Assert.Equal(new[] { "AB12345678", "SHORT1", "XY98765432" }, Serials(devices));
        Assert.Equal("CZ100A", ((AttachedDevice)devices["AB12345678"]).ProductNumber);
        // The full serial is kept as a value on the shortened key; the comparison ignores case
        // because Mono lowers key names.
        Assert.Equal("AB12345678CD34", Value("AB12345678", "FullSerialNumber"), true);
        Assert.Equal("XY98765432EF56", Value("XY98765432", "FullSerialNumber"), true);
        using (RegistryKey devicesKey = Common.DevicesRegKey)
            Assert.Equal(3, devicesKey.SubKeyCount);
        // Only SHORT1 is ineligible here, so there is one code "1", posted once across the two
        // calls.
        Assert.Equal(new[] { new KeyValuePair<int, string>(1, "1") }, _metrics.ErrorInfo);
    }

    [Fact]
    public void W2_ScanRunsHostCommandsAndAddsEligiblePrintersNotListed()
    {
        Device("AB12345678", "ProductNumber", "CZ100A");
        // The USB row matches the listed AB12345678 ignoring case; the rows with a 12-character
        // serial, no product number or no serial are left out, so only the SNMP row is added.
        AppFolder(true,
            "USB|PRN||0|Listed|CZ100A|ab12345678|",
            "SNMP|PRN|192.0.2.1|0|New|CZ200B|cd12345678|",
            "WSD|PRN|192.0.2.2|0|Long serial|CZ300C|EF1234567890|",
            "HTTP|PRN|192.0.2.3|0|No product number||GH12345678|",
            "USB|PRN||0|No serial|CZ400D||");
        Collection devices = _enumerator.GetAttachedProductsListFromCache();

        _enumerator.GetAttachedProductsListFromDeviceScan(_app, ref devices);

        Assert.Equal(new[] { "AB12345678", "CD12345678" }, Serials(devices));
        string[] netsh = HostLog("/netsh.log");
        // The firewall rule is deleted first and then added, in two netsh runs.
        Assert.Equal(2, netsh.Length);
        Assert.StartsWith("/netsh.exe advfirewall firewall delete rule", netsh[0]);
        Assert.StartsWith("/netsh.exe advfirewall firewall add rule", netsh[1]);
        Assert.EndsWith("HPDeviceDetection3.exe /regserver", HostLog(Path.Combine(_app, "HPDeviceDetection3.log")).Single());
    }

    [Fact]
    public void W2_ScanSkippedAndLoggedWithoutCheckerOrInteropAssembly()
    {
        Device("AB12345678", "ProductNumber", "CZ100A");
        AppFolder(false, "SNMP|PRN|192.0.2.1|0|New|CZ200B|CD12345678|");
        Collection devices = _enumerator.GetAttachedProductsListFromCache();

        _enumerator.GetAttachedProductsListFromDeviceScan(_app, ref devices);

        Assert.Equal(new[] { "AB12345678" }, Serials(devices));
        // Creation fails even after registering; the failure is logged and the new device is added
        // to neither the collection nor the registry.
        Assert.Contains("Error instantiating even after registering", Log());
        Assert.Null(Key("CD12345678"));

        Registry.LocalMachine.DeleteSubKeyTree(CheckerPath);
        // Emptied so that the asserts below see only the second scan's lines.
        File.WriteAllText(Path.Combine(_app, "debug.log"), "");
        _enumerator.GetAttachedProductsListFromDeviceScan(_app, ref devices);
        // With the checker key gone, the scan stops before any netsh run.
        Assert.Contains("Warranty checker is not initialized", Log());
        Assert.DoesNotContain("firewall", Log());
    }

    [Fact]
    public void W3_RegisterRunsCommandsAndLogsMissingPrograms()
    {
        File.Copy(Path.Combine(Bin, "HostProgram.exe"), Path.Combine(_app, "HPDeviceDetection3.exe"));

        // Joined with a backslash, yet the host log shows the path with '/'.
        _enumerator.RegisterEXE(_app + "\\HPDeviceDetection3.exe");
        // /regsvr32.exe does not exist yet, so this call logs Error in RegisterDLL and writes no
        // regsvr32.log line.
        _enumerator.RegisterDLL(Path.Combine(_app, "detection.dll"));
        File.Copy(Path.Combine(Bin, "HostProgram.exe"), "/regsvr32.exe");
        // This time it runs once with the DLL path and /s; the DLL file itself need not exist.
        _enumerator.RegisterDLL(Path.Combine(_app, "detection.dll"));
        _enumerator.RegisterEXE(_app + "\\missing.exe");

        Assert.Equal(_app + "/HPDeviceDetection3.exe /regserver", HostLog(Path.Combine(_app, "HPDeviceDetection3.log")).Single());
        Assert.Equal("/regsvr32.exe " + _app + "/detection.dll /s", HostLog("/regsvr32.log").Single());
        Assert.Contains("Error in RegisterDLL", Log());
        Assert.Contains("Error in RegisterEXE", Log());
    }

    [Fact]
    public void Merge_TwinValuesAndSubkeysWinOtherValuesKeptNonPrintersLeftAlone()
    {
        // The short key has an extra Note and a stale FullSerialNumber; its twin holds an Offers
        // subkey and the newer product number.
        Device("AB12345678", "ProductNumber", "OLD1", "Note", "kept", "FullSerialNumber", "stale");
        Device(@"AB12345678CD34\Offers", "Offer", "care pack");
        Device("AB12345678CD34", "ProductNumber", "CZ100A");
        // No twin, so its own FullSerialNumber stays.
        Device("CD12345678", "ProductType", "1", "FullSerialNumber", "CD12345678XY");
        // These ProductType 2 keys form a 10/14 pair but are not merged.
        Device("EF12345678", "ProductType", "2", "ProductNumber", "PC1");
        Device("EF12345678GH90", "ProductType", "2", "ProductNumber", "PC2");

        _enumerator.GetAttachedProductsListFromCache();

        // Values present on the twin overwrite the short key's, other values such as Note stay,
        // the subkey moves across, and the twin key is deleted.
        Assert.Equal("CZ100A", Value("AB12345678", "ProductNumber"));
        Assert.Equal("kept", Value("AB12345678", "Note"));
        Assert.Equal("AB12345678CD34", Value("AB12345678", "FullSerialNumber"), true);
        Assert.Equal("care pack", Value(@"AB12345678\Offers", "Offer"));
        Assert.Null(Key("AB12345678CD34"));
        Assert.Equal("CD12345678XY", Value("CD12345678", "FullSerialNumber"));
        Assert.Null(Value("EF12345678", "FullSerialNumber"));
        Assert.Equal("PC2", Value("EF12345678GH90", "ProductNumber"));
    }

    [Fact]
    public void Rename_OnlyPrinterKeysOf11To14Characters()
    {
        // XY98765432E has 11 characters, ProductType 1 and a subkey; LONG5678901234X has 15
        // characters.
        Device(@"XY98765432E\Offers", "Offer", "care pack");
        Device("XY98765432E", "ProductType", "1", "ProductNumber", "CZ200B");
        Device("LONG5678901234X", "ProductNumber", "CZ300C");

        Collection devices = _enumerator.GetAttachedProductsListFromCache();

        // The 11-character key is cut to its first 10 characters with its subkey and values, while
        // the 15-character key stays as it is without FullSerialNumber.
        Assert.Equal(new[] { "LONG5678901234X", "XY98765432" }, Serials(devices));
        Assert.Equal("XY98765432E", Value("XY98765432", "FullSerialNumber"), true);
        Assert.Equal("care pack", Value(@"XY98765432\Offers", "Offer"));
        Assert.Equal("CZ200B", Value("XY98765432", "ProductNumber"));
        Assert.Null(Key("XY98765432E"));
        Assert.Null(Value("LONG5678901234X", "FullSerialNumber"));
    }

    [Fact]
    public void Eligibility_CodesJoinedAndPostedAgainUntilCIPSet()
    {
        // SHORT1 has a product number but a short serial, AB12345678 has no product number, and
        // CD12345678 has both.
        Device("SHORT1", "ProductNumber", "CZ100A");
        Device("AB12345678");
        Device("CD12345678", "ProductNumber", "CZ200B");
        _metrics.CIPSet = false;

        Collection devices = _enumerator.GetAttachedProductsListFromCache();
        _metrics.CIPSet = true;
        _enumerator.GetAttachedProductsListFromCache();
        _enumerator.GetAttachedProductsListFromCache();

        AttachedDevice noProduct = (AttachedDevice)devices["AB12345678"];
        Assert.False(noProduct.IsEligibleForOffers());
        Assert.Equal(2, noProduct.IneligibilityCode);
        Assert.True(((AttachedDevice)devices["CD12345678"]).IsEligibleForOffers());
        // Two posts over three calls: the first with CIPSet false, the second after it turned
        // true, and then none. The codes are sorted first, so their order inside the joined string
        // does not matter.
        Assert.Equal(new[] { "1,2", "1,2" }, _metrics.ErrorInfo.Select(e => string.Join(",", e.Value.Split(',').OrderBy(c => c))));
    }
}
