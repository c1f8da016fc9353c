/*
 * Swaps the launcher's program file for a downloaded ".new" copy in the updater's own folder and
 * restarts it. Main returns early unless both files exist, kills running launcher processes, polls
 * until the old file opens exclusively, then replaces it with the new one and starts the
 * launcher from that folder.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace IceUpdater
{
    class Program
    {
        static void Main(string[] args)
        {
            string curPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // If either file is missing, nothing is killed or changed.
            if (!File.Exists(curPath + @"\IceColdLauncher.exe") || !File.Exists(curPath + @"\IceColdLauncher.exe.new"))
            {
                return;
            }
            foreach (Process proc in Process.GetProcessesByName("IceColdLauncher"))
            {
                try
                {
                    proc.Kill();
                }
                catch {}
            }
            int attempts = 0;
            while (true)
            {
                attempts++;
                try
                {
                    // With FileShare.None, the open succeeds only once no process still holds the
                    // file.
                    using (FileStream stream = new FileStream(curPath + @"\IceColdLauncher.exe",
                        FileMode.Open, FileAccess.ReadWrite, FileShare.None, 100))
                    {
                        stream.ReadByte();
                        break;
                    }
                }
                catch 
                {
                    // The sixth failed open returns after five one-second waits, leaving the old
                    // file in place.
                    if (attempts > 5)
                    {
                        return;
                    }
                    Thread.Sleep(1000);
                }
            }

            try
            {
                // Any error here is swallowed and keeps the old file, so the launcher is still started.
                File.Replace(curPath + @"\IceColdLauncher.exe.new", curPath + @"\IceColdLauncher.exe", null);
            }
            catch {}
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WorkingDirectory = curPath;
            startInfo.FileName = curPath + @"\IceColdLauncher.exe";
            try
            {
                Process.Start(startInfo);
            }
            catch {}
        }
    }
}
