/*
 * A temporary file goes through a read stream into the vault under the name "scan.txt" and the
 * vault name "Example". The later ListFiles and GetFullFilename calls must repeat both names to
 * find it. After that, the folder lookups need no earlier step.
 */
using System;
using System.IO;
using IXVEVO.Imaging.Wjp.Core.Framework;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

// A caller of the imaging core framework: reads its settings, keeps a file in the vault, then
// shows the settings file and the folders the framework uses.
class Program
{
    static void Main()
    {
        PerformanceTuningSettings settings = PerformanceTuningSettings.Instance;
        Console.WriteLine("ImagingExample.WorkerThreads = " + settings.GetIntConfigItem("ImagingExample", "WorkerThreads", 8));
        Console.WriteLine("ImagingExample.Preview = " + settings.GetBoolConfigItem("ImagingExample", "Preview", true));

        FileVault vault = new FileVault();
        string source = Path.GetTempFileName();
        // The "s" format writes the time as yyyy-MM-ddTHH:mm:ss.
        File.WriteAllText(source, "scanned at " + DateTime.Now.ToString("s"));
        using (FileStream stream = File.OpenRead(source))
        {
            // The program reports a false result from AddFile as the file already being stored.
            Console.WriteLine("AddFile scan.txt to Example: " + (vault.AddFile("scan.txt", stream, "Example") ? "stored" : "refused, already stored"));
        }
        // The using block has already closed the stream. On Windows, deleting a file that is still
        // open fails.
        File.Delete(source);
        Console.WriteLine("Vault Example holds: " + string.Join(", ", vault.ListFiles("Example")));
        Console.WriteLine("scan.txt is " + vault.GetFullFilename("scan.txt", "Example"));

        string settingsFile = DirectoryFinder.GetDynamicConfigDirectory("DiscoverySettings.config.xml");
        Console.WriteLine();
        Console.WriteLine("Settings file " + settingsFile + ":");
        // ReadAllText throws if the settings file does not exist, and the program then ends before
        // printing any folder.
        Console.WriteLine(File.ReadAllText(settingsFile));
        Console.WriteLine();
        Console.WriteLine("Install directory:    " + DirectoryFinder.GetInstallDirectory());
        Console.WriteLine("Bin directory:        " + DirectoryFinder.GetBinDirectory());
        Console.WriteLine("App config directory: " + DirectoryFinder.GetStaticAppConfigDirectory());
        Console.WriteLine("Config directory:     " + DirectoryFinder.GetDynamicConfigDirectory());
        Console.WriteLine("Plugin directory:     " + DirectoryFinder.GetDynamicPluginDirectory());
        Console.WriteLine("Tracing directory:    " + DirectoryFinder.GetTracingDirectory());
        Console.WriteLine("Common directory:     " + DirectoryFinder.GetCommonApplicationDirectory());
    }
}
