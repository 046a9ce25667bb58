// Stand-in for Windows host programs that cannot be had here: netsh.exe and regsvr32.exe (Mono's
// system folder is "", so the code's <System>\netsh.exe is /netsh.exe), the detection executable
// HPDeviceDetection3.exe that the warranty checker registers, and HPSF.exe. A copy of this program
// under each of those names records the command line it was started with: it prints it and
// appends it to <own name>.log beside itself, then exits 0.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace HostProgram
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Started as "\netsh.exe" from /work, Mono reports the file as "/work/\netsh.exe":
            // with backslashes made slashes, the real path starts at the last "//".
            string self = Assembly.GetEntryAssembly().Location.Replace('\\', '/');
            self = self.Substring(self.LastIndexOf("//", StringComparison.Ordinal) + 1);

            string line = self + " " + string.Join(" ", args.Select(a => a.Contains(" ") || a.Length == 0 ? "\"" + a + "\"" : a));
            Console.WriteLine(line);
            File.AppendAllText(Path.ChangeExtension(self, ".log"), line + Environment.NewLine);
            return 0;
        }
    }
}
