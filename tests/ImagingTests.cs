/*
 * Tests the imaging framework's settings store, performance settings, file vault, tracer, folder
 * finder, type tree, credential list and small helpers. The constructor keeps the bytes of both
 * settings files and points the process-wide debug log back at the tracing file; Dispose writes
 * those bytes back, or deletes a file that did not exist before. Every item name, vault folder and
 * log line is prefixed with the unique string of the test instance, so the tests can find their
 * own entries in shared files. Tests that need a singleton's first load start it inside a new
 * AppDomain and then reload the store in this domain to see what was written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Core.Framework.Utility;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using Xunit;

namespace Tests.Imaging
{
    /// <summary>
    /// The imaging core framework (005). The settings file is the real per-user one, so each test
    /// saves it (and the older-location file) and puts it back. A first load of the settings store
    /// runs in a fresh AppDomain, as it would in a newly started program.
    /// </summary>
    public class ImagingTests : IDisposable
    {
        /// <summary>
        /// Type name written into each property's &lt;type&gt; element; the first-load test expects
        /// the older file's type to be rewritten to this name.
        /// </summary>
        const string ItemType = "IXVEVO.Imaging.Wjp.Sdk.Core.Framework.ConfigurationItemString";
        static readonly string SettingsFile = DirectoryFinder.GetDynamicConfigDirectory("DiscoverySettings.config.xml");
        static readonly string OlderFile = DirectoryFinder.GetDynamicConfigDirectoryMerlin("DiscoverySettings.config.xml");
        /// <summary>
        /// A null entry means the file was absent before the test, and Restore then deletes it.
        /// </summary>
        readonly byte[] savedSettings, savedOlder;
        readonly string unique = "ImagingTests" + Guid.NewGuid().ToString("N");

        public ImagingTests()
        {
            savedSettings = File.Exists(SettingsFile) ? File.ReadAllBytes(SettingsFile) : null;
            savedOlder = File.Exists(OlderFile) ? File.ReadAllBytes(OlderFile) : null;
            // Other parts' tests point the process-wide debug log elsewhere: point it back at the
            // tracing file, as Tracer's static constructor does.
            IXVEVO.SupportFramework.Common.Utilities.DebugLog.Init(@"Software\MellaDor\HPSATest",
                Path.GetDirectoryName(TraceFile), Path.GetFileName(TraceFile), false);
        }

        public void Dispose()
        {
            Restore(SettingsFile, savedSettings);
            Restore(OlderFile, savedOlder);
        }

        static void Restore(string path, byte[] content)
        {
            // Deleting when nothing was saved keeps a file created by a test from surviving it.
            if (content == null) File.Delete(path); else File.WriteAllBytes(path, content);
        }

        /// <summary>
        /// For example, Property("X", null, "2") gives &lt;property
        /// name="X"&gt;&lt;value&gt;2&lt;/value&gt;&lt;/property&gt;; leaving out the type builds
        /// the bad property used in the F1 test.
        /// </summary>
        static string Property(string name, string type, string value)
        {
            return "<property name=\"" + name + "\">" + (type == null ? "" : "<type>" + type + "</type>") + "<value>" + value + "</value></property>";
        }

        /// <summary>
        /// Replaces the whole file, so only the given properties remain.
        /// </summary>
        static void WriteSettings(string path, params string[] properties)
        {
            File.WriteAllText(path, "<configuration>" + string.Concat(properties) + "</configuration>");
        }

        /// <summary>Runs the first use of the framework's singletons as a newly started program.</summary>
        static void InFreshDomain(CrossAppDomainDelegate start)
        {
            // The new domain reuses this domain's setup so the same assemblies load, and static
            // singletons there start empty. Unload in finally drops them even when the callback
            // throws.
            AppDomain domain = AppDomain.CreateDomain("ImagingTestsDomain", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(start); }
            finally { AppDomain.Unload(domain); }
        }

        /// <summary>
        /// Reading HasEntries only forces the singleton to be created, which loads the file; the
        /// value is not used.
        /// </summary>
        static void LoadSettings() { bool ignored = ConfigurationHelper.Instance.HasEntries; }

        static void StartPerformanceSettings() { object ignored = PerformanceTuningSettings.Instance; }

        /// <summary>
        /// Returns null both when the item is missing and when it is not a string item.
        /// </summary>
        static string StringItem(string name)
        {
            ConfigurationItemString item = ConfigurationHelper.Instance.GetConfigurationItem(name) as ConfigurationItemString;
            return item == null ? null : item.StringValue;
        }

        // F1: set, get, remove, kept in the file; UpdateConfigurationItems reloads the file.
        [Fact]
        public void F1_SettingsStoreKeepsItemsInItsFileAndReloads()
        {
            ConfigurationHelper helper = ConfigurationHelper.Instance;
            helper.SetConfigurationItem(new ConfigurationItemString(unique, null) { StringValue = "blue" });
            Assert.Equal("blue", StringItem(unique));
            Assert.Contains(unique, File.ReadAllText(SettingsFile));

            // The file is edited behind the store's back; UpdateConfigurationItems must pick up
            // "green" from disk.
            File.WriteAllText(SettingsFile, File.ReadAllText(SettingsFile).Replace(">blue<", ">green<"));
            helper.UpdateConfigurationItems();
            Assert.Equal("green", StringItem(unique));

            helper.RemoveConfigurationItem(unique, null);
            Assert.Null(helper.GetConfigurationItem(unique));
            Assert.DoesNotContain(unique, File.ReadAllText(SettingsFile));
        }

        [Fact]
        public void F1_BadPropertyKeepsTheItemsBeforeIt_AndTheFileIsNotRewritten()
        {
            // The middle property has no <type>. Loading keeps A, which comes before it, and stops
            // there, so C is never loaded.
            WriteSettings(SettingsFile, Property(unique + "A", ItemType, "1"), Property(unique + "Bad", null, "2"), Property(unique + "C", ItemType, "3"));
            ConfigurationHelper.Instance.UpdateConfigurationItems();
            Assert.Equal("1", StringItem(unique + "A"));
            Assert.Null(StringItem(unique + "C"));

            // A save after that failed load throws, and C is still in the file, so the failed save
            // did not rewrite it.
            Assert.Throws<ConfigurationException>(() => ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString(unique + "D", null) { StringValue = "4" }));
            Assert.Contains(unique + "C", File.ReadAllText(SettingsFile));
        }

        [Fact]
        public void F1_FirstLoadMovesTheOlderFileElseCopiesTheInstallDefault()
        {
            string installDefault = DirectoryFinder.GetStaticAppConfigDirectory("DiscoverySettings.config.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(installDefault));
            Directory.CreateDirectory(Path.GetDirectoryName(OlderFile));
            try
            {
                // With no current file, a first load has to take the older file or the install
                // default.
                File.Delete(SettingsFile);
                WriteSettings(OlderFile, Property(unique, "Old.Framework.ConfigurationItemString", "old"));
                WriteSettings(installDefault, Property(unique, ItemType, "default"));

                // The older file is moved: it no longer exists, its old type name becomes
                // ItemType, and the value "old" is kept.
                InFreshDomain(LoadSettings);
                Assert.False(File.Exists(OlderFile));
                string moved = File.ReadAllText(SettingsFile);
                Assert.Contains("<type>" + ItemType + "</type>", moved);
                Assert.Contains("<value>old</value>", moved);

                File.Delete(SettingsFile);
                // With neither the current nor the older file present, the first load copies the
                // install default text unchanged.
                InFreshDomain(LoadSettings);
                Assert.Equal(File.ReadAllText(installDefault), File.ReadAllText(SettingsFile));
            }
            finally
            {
                File.Delete(installDefault);
            }
        }

        // F2: string, int and bool items; a missing item returns its default and is written back.
        [Fact]
        public void F2_PerformanceSettingsReturnDefaultsAndWriteThemBack()
        {
            // A missing item returns the given default and is saved as the section name, a dot and
            // the item name; for example, Threads becomes unique + ".Threads" with "12".
            PerformanceTuningSettings settings = PerformanceTuningSettings.Instance;
            Assert.Equal("fast", settings.GetConfigItem(unique, "Mode", "fast"));
            Assert.Equal(12, settings.GetIntConfigItem(unique, "Threads", 12));
            Assert.False(settings.GetBoolConfigItem(unique, "Preview", false));
            Assert.Equal("12", StringItem(unique + ".Threads"));
            Assert.Contains(unique + ".Mode", File.ReadAllText(SettingsFile));

            // "TRUE" in capitals reads as true.
            ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString(unique + ".Preview", null) { StringValue = "TRUE" });
            Assert.True(settings.GetBoolConfigItem(unique, "Preview", false));
        }

        [Fact]
        public void F2_IntItemIsClampedToOneTo1024()
        {
            PerformanceTuningSettings settings = PerformanceTuningSettings.Instance;
            ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString(unique + ".High", null) { StringValue = "5000" });
            ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString(unique + ".Text", null) { StringValue = "many" });
            // "5000" is clamped to 1024. For "many" with default 0 the expected value is 1, the
            // lower bound.
            Assert.Equal(1024, settings.GetIntConfigItem(unique, "High", 10));
            Assert.Equal(1, settings.GetIntConfigItem(unique, "Text", 0));
        }

        [Fact]
        public void F2_MarkerFileSeedsTheCoreCountTableIntoAnEmptyStore()
        {
            // Under Mono the code's "C:\creatperf.file" is a file of that very name in the current
            // folder, which Mono's own file writers cannot create (they take the backslash as a
            // separator), so touch makes it.
            const string marker = @"C:\creatperf.file";
            // Both files are removed so the store starts empty when the performance settings first
            // load.
            File.Delete(SettingsFile);
            File.Delete(OlderFile);
            try
            {
                // The backslash is doubled only within the argument string; File.Exists on the
                // next line confirms a file of that exact name exists.
                Process.Start(new ProcessStartInfo("touch", marker.Replace(@"\", @"\\")) { UseShellExecute = false }).WaitForExit();
                Assert.True(File.Exists(marker));
                // Only a new AppDomain runs the singleton's first start again, which is where the
                // marker is looked at.
                InFreshDomain(StartPerformanceSettings);
            }
            finally
            {
                // The marker is removed even if the fresh-domain start throws.
                File.Delete(marker);
            }

            int cores = Environment.ProcessorCount;
            // For example, 8 cores give "50", 4 cores give "25", and 2 cores give "15".
            string expected = cores > 7 ? "50" : cores > 3 ? "25" : "15";
            // The other domain wrote the file, and this domain's store may still hold an older
            // copy, so it is reloaded first.
            ConfigurationHelper.Instance.UpdateConfigurationItems();
            Assert.Equal(expected, StringItem("AlertSubscriptionTask.ConcurrentSubscriptions"));
        }

        /// <summary>
        /// DeleteOnClose removes the temp file when the caller disposes the stream.
        /// </summary>
        static FileStream Source(string text, bool shortReads = false)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return shortReads ? new ShortReadStream(path) : new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
        }

        /// <summary>A file that hands out at most 100 bytes a read, as a pipe or a network share may.</summary>
        class ShortReadStream : FileStream
        {
            public ShortReadStream(string path) : base(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose) { }
            /// <summary>
            /// Caps every read at 100 bytes, so the 2500-byte source takes at least 25 reads and
            /// AddFile has to keep reading until the end.
            /// </summary>
            public override int Read(byte[] array, int offset, int count) { return base.Read(array, offset, Math.Min(count, 100)); }
        }

        // F3: add, list, read, exists, full name, delete, cleanup.
        [Fact]
        public void F3_FileVaultStoresListsReadsAndDeletesFiles()
        {
            FileVault vault = new FileVault();
            try
            {
                using (FileStream s = Source("one")) Assert.True(vault.AddFile("one.txt", s, unique));
                using (FileStream s = Source(new string('x', 2500), true)) Assert.True(vault.AddFile("two.txt", s, unique));
                List<string> names = new List<string>(vault.ListFiles(unique));
                names.Sort();
                Assert.Equal(new[] { "one.txt", "two.txt" }, names);
                using (StreamReader r = new StreamReader(vault.ReadFile("two.txt", unique))) Assert.Equal(2500, r.ReadToEnd().Length);
                Assert.Equal(Path.Combine(vault.GetFileStoreDir(unique), "one.txt"), vault.GetFullFilename("one.txt", unique));
                // A name that is not in the vault gives null rather than a path.
                Assert.Null(vault.GetFullFilename("none.txt", unique));

                vault.DeleteFile("one.txt", unique);
                Assert.False(vault.FileExists("one.txt", unique));
                // Cleanup leaves the folder with no files listed.
                vault.Cleanup(unique);
                Assert.Empty(vault.ListFiles(unique));
            }
            finally
            {
                // The test's vault folder is removed whatever the outcome.
                Directory.Delete(vault.GetFileStoreDir(unique), true);
            }
        }

        [Fact]
        public void F3_AddFileRefusesAnExistingFile()
        {
            FileVault vault = new FileVault();
            try
            {
                using (FileStream s = Source("first")) Assert.True(vault.AddFile("a.txt", s, unique));
                // A second add with the same name returns false and leaves the first content in
                // place.
                using (FileStream s = Source("second")) Assert.False(vault.AddFile("a.txt", s, unique));
                Assert.Equal("first", File.ReadAllText(vault.GetFullFilename("a.txt", unique)));
            }
            finally
            {
                Directory.Delete(vault.GetFileStoreDir(unique), true);
            }
        }

        /// <summary>
        /// The same path the constructor hands to DebugLog.Init, so the log assertions read the
        /// file the tracer writes to.
        /// </summary>
        static string TraceFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "MellaDor", "IXVEVO Support Framework", "Debug", Tracer.GetFriendlyName() + ".tracing");
            }
        }

        // F4: leveled lines in the debug log; LoggingLevel and the Is*Enabled checks.
        [Fact]
        public void F4_TracerWritesLeveledLinesAndSharesItsLevel()
        {
            Tracer tracer = new Tracer(unique);
            string before = tracer.LoggingLevel;
            try
            {
                // The level is set through a different Tracer and read back through this one, so
                // the level is shared, not per instance.
                new Tracer("other").LoggingLevel = "warn";
                // An unknown name such as "loud" leaves the level at "Warn", written with a
                // capital letter.
                tracer.LoggingLevel = "loud";
                Assert.Equal("Warn", tracer.LoggingLevel);
                Assert.True(tracer.IsWarningEnabled);
                Assert.False(tracer.IsInfoEnabled);

                // The line is expected in the file even though IsInfoEnabled is false at this
                // point.
                tracer.Info("{0} pages at {1}", 3, 1.5);
                Assert.Contains("[Info] [" + unique + "] 3 pages at 1.5", File.ReadAllText(TraceFile));
            }
            finally
            {
                // The level is shared, so it is put back for later tests.
                tracer.LoggingLevel = before;
            }
        }

        [Fact]
        public void F4_TracerLogsAnExceptionGivenAsLastArgument()
        {
            Tracer tracer = new Tracer(unique);
            // The trailing exception is not used by the format. The message ends with a space,
            // then a line break and the exception text.
            tracer.Error("{0} failed", "Open", new IOException("disk gone"));
            // Here the exception fills {1}, and that placeholder shows "(See exception object)"
            // before the exception text.
            tracer.Warning("{0} failed: {1}", new object[] { "Close", new IOException("disk gone") });
            string log = File.ReadAllText(TraceFile);
            Assert.Contains("[Error] [" + unique + "] Open failed \r\nSystem.IO.IOException: disk gone", log);
            Assert.Contains("[Warn] [" + unique + "] Close failed: (See exception object) \r\nSystem.IO.IOException: disk gone", log);
        }

        // F5: the folders, and FindFiles limited to a folder name.
        [Fact]
        public void F5_DirectoryFinderNamesTheFoldersAndFindsFiles()
        {
            // TrimEnd drops the trailing slash so GetDirectoryName returns the parent of the test
            // output folder, which the finder treats as the install folder.
            string install = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            Assert.Equal(install, DirectoryFinder.GetInstallDirectory());
            Assert.Equal(Path.Combine(install, "bin", "x.dll"), DirectoryFinder.GetBinDirectory("x.dll"));
            Assert.Equal(Path.Combine(install, "config", "DeviceDetection"), DirectoryFinder.GetStaticAppConfigDirectory());
            Assert.Equal(Path.Combine(install, "plugins"), DirectoryFinder.GetStaticPluginDirectory());
            Assert.Equal(Path.Combine(install, "views"), DirectoryFinder.GetStaticViewDirectory());
            // The per-user folders sit beside the settings file.
            string dynamicBase = Path.GetDirectoryName(SettingsFile);
            Assert.Equal(Path.Combine(dynamicBase, "plugins"), DirectoryFinder.GetDynamicPluginDirectory());
            Assert.Equal(Path.Combine(dynamicBase, "views"), DirectoryFinder.GetDynamicViewDirectory());
            Assert.Equal(Path.Combine(dynamicBase, "tracing"), DirectoryFinder.GetTracingDirectory());
            Assert.True(Directory.Exists(DirectoryFinder.GetCommonApplicationDirectory()));

            string root = Path.Combine(Path.GetTempPath(), unique);
            Directory.CreateDirectory(Path.Combine(root, "wanted", "inner"));
            Directory.CreateDirectory(Path.Combine(root, "other"));
            File.WriteAllText(Path.Combine(root, "wanted", "inner", "a.dll"), "");
            File.WriteAllText(Path.Combine(root, "other", "b.dll"), "");
            try
            {
                Assert.Equal(2, DirectoryFinder.FindFiles(root, "*.dll", null).Count);
                // "WANTED" matches the folder "wanted" despite the letter case, and a.dll lies one
                // level deeper in inner, so the match is not limited to the file's own folder.
                string found = Assert.Single(DirectoryFinder.FindFiles(root, "*.dll", "WANTED"));
                Assert.EndsWith("a.dll", found);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        // F6: items for a type, and for a type with its ancestors.
        [Fact]
        public void F6_TypeTreeGivesItemsForATypeAndItsAncestors()
        {
            // The tree is rooted at Exception. GetItems returns only the items of the exact type,
            // while GetItemsForAncestors returns them from the root down.
            TypeTree tree = new TypeTree(typeof(Exception));
            tree.Add(typeof(Exception), "root");
            tree.Add(typeof(IOException), "io");
            tree.Add(typeof(ArgumentException), "argument");
            Assert.Equal(new object[] { "argument" }, Items(tree.GetItems(typeof(ArgumentException))));
            Assert.Equal(new object[] { "root", "io" }, Items(tree.GetItemsForAncestors(typeof(IOException))));
            tree.Remove(typeof(IOException), "io");
            Assert.Empty(tree.GetItems(typeof(IOException)));
        }

        [Fact]
        public void F6_AncestorItemsComeFirstEvenWhenAddedLater()
        {
            TypeTree tree = new TypeTree(typeof(Exception));
            tree.Add(typeof(ArgumentNullException), "null");
            tree.Add(typeof(ArgumentException), "argument");
            tree.Add(typeof(Exception), "root");
            // The root is listed first even though it was added last; string is not under
            // Exception, so adding it throws.
            Assert.Equal(new object[] { "root", "argument", "null" }, Items(tree.GetItemsForAncestors(typeof(ArgumentNullException))));
            Assert.Throws<ArgumentException>(() => tree.Add(typeof(string), "not an exception"));
        }

        /// <summary>
        /// Copies the returned IList into an array so Assert.Equal compares elements.
        /// </summary>
        static object[] Items(IList list) { return new ArrayList(list).ToArray(); }

        /// <summary>
        /// Reference equality with a constant hash keeps default-built credentials distinct within
        /// the list.
        /// </summary>
        class TestCredential : Credential
        {
            public override int GetHashCode() { return 0; }
            public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
        }

        // F7: AddToHead, GetPromptList, and the timestamp of a credential that has worked.
        [Fact]
        public void F7_CredentialListOrdersAndFiltersCredentials()
        {
            TestCredential first = new TestCredential { State = CredentialState.Prompt };
            TestCredential head = new TestCredential { State = CredentialState.Prompt };
            TestCredential worked = new TestCredential();
            CredentialList list = new CredentialList { first, worked };
            list.AddToHead(head);

            // Taken before State becomes Worked, so Timestamp must fall between this and now.
            // GetPromptList keeps only Prompt credentials, in list order with the head first, and
            // a credential that never worked keeps MinValue.
            DateTime before = DateTime.UtcNow;
            worked.State = CredentialState.Worked;
            Assert.Equal(new Credential[] { head, first }, list.GetPromptList());
            Assert.Same(head, list[0]);
            Assert.InRange(worked.Timestamp, before, DateTime.UtcNow);
            Assert.Equal(DateTime.MinValue, first.Timestamp);
        }

        // F8: Guard, FVFile's digest text, IPV4AddressResolver.
        [Fact]
        public void F8_SmallUtilities()
        {
            Assert.Throws<ArgumentNullException>(() => Guard.ArgumentNotNull(null, "a"));
            Assert.Throws<ArgumentException>(() => Guard.ArgumentNotNullOrEmpty("", "a"));

            // MD5String is the Base64 form of the digest, and building from that string gives back
            // the same bytes.
            byte[] digest = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("scan"));
            FVFile file = new FVFile("scan.txt", "Example", digest);
            Assert.Equal(Convert.ToBase64String(digest), file.MD5String);
            Assert.Equal(digest, new FVFile("scan.txt", "Example", file.MD5String).MD5);

            // The result is null when no address is found; otherwise it must be a non-loopback
            // IPv4 address.
            System.Net.IPAddress address = IPV4AddressResolver.GetLocalIPv4Address();
            Assert.True(address == null || (address.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(address)));
        }
    }
}
