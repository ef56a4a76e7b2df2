/*
 * Runs the Windows service tool sc.exe to create, start, stop or delete a service by name, each
 * call as a child process that this code waits for. Every method acts only when the process runs
 * in an interactive session. Otherwise it does nothing, except that when closes is true it ends
 * the whole process with exit code 2. After an interactive call, closes true ends the process with
 * code 0 whatever sc.exe reported, so a caller that must keep running passes false. No state is
 * kept between calls.
 */
using System.Diagnostics;

namespace Jalsanix_Cloud_Online_Orders_Cfg.Classes
{
    public class ServiceManager
    {
        public void Install(string name, string binpath, bool closes = true)
        {
            if (Environment.UserInteractive)
            {
                // A missing binary path returns early without exiting, even when closes is true,
                // so the caller keeps running.
                if (!File.Exists(binpath))
                {
                    return;
                }

                using (Process process = new())
                {
                    process.StartInfo.FileName = "sc.exe";
                    // sc.exe expects each keyword ending in '=' and its value as separate tokens;
                    // ArgumentList keeps them apart and quotes a path that contains spaces.
                    process.StartInfo.ArgumentList.Add("create");
                    // A null name is passed as an empty argument rather than dropped, so the
                    // positional order sc.exe expects is kept.
                    process.StartInfo.ArgumentList.Add(name ?? string.Empty);
                    process.StartInfo.ArgumentList.Add("binpath=");
                    process.StartInfo.ArgumentList.Add(binpath);
                    process.StartInfo.ArgumentList.Add("start=");
                    process.StartInfo.ArgumentList.Add("delayed-auto");
                    process.StartInfo.ArgumentList.Add("DisplayName=");
                    process.StartInfo.ArgumentList.Add("Jalsanix Online Order Api");
                    process.StartInfo.Verb = "runas";
                    process.Start();
                    // Waiting ensures the service command has finished before the process may exit
                    // below.
                    process.WaitForExit();
                }

                if (closes)
                {
                    Environment.Exit(0);
                }
            }
            else
            {
                if (closes)
                {
                    Environment.Exit(2);
                }
            }
        }

        public void Start(string name, bool closes = true)
        {
            if (Environment.UserInteractive)
            {
                using (Process process = new())
                {
                    process.StartInfo.FileName = "sc.exe";
                    // Same pattern as Install but with no file check; any name, including an empty
                    // one, is handed to sc.exe.
                    process.StartInfo.ArgumentList.Add("start");
                    process.StartInfo.ArgumentList.Add(name ?? string.Empty);
                    process.StartInfo.Verb = "runas";
                    process.Start();
                    process.WaitForExit();
                }

                if (closes)
                {
                    Environment.Exit(0);
                }
            }
            else
            {
                if (closes)
                {
                    Environment.Exit(2);
                }
            }
        }

        public void Stop(string name, bool closes = true)
        {
            if (Environment.UserInteractive)
            {
                using (Process process = new())
                {
                    process.StartInfo.FileName = "sc.exe";
                    process.StartInfo.ArgumentList.Add("stop");
                    process.StartInfo.ArgumentList.Add(name ?? string.Empty);
                    process.StartInfo.Verb = "runas";
                    process.Start();
                    process.WaitForExit();
                }

                if (closes)
                {
                    Environment.Exit(0);
                }
            }
            else
            {
                if (closes)
                {
                    Environment.Exit(2);
                }
            }
        }

        public void Remove(string name, bool closes = true)
        {
            if (Environment.UserInteractive)
            {
                using (Process process = new())
                {
                    process.StartInfo.FileName = "sc.exe";
                    process.StartInfo.ArgumentList.Add("delete");
                    process.StartInfo.ArgumentList.Add(name ?? string.Empty);
                    process.StartInfo.Verb = "runas";
                    process.Start();
                    process.WaitForExit();
                }

                if (closes)
                {
                    Environment.Exit(0);
                }
            }
            else
            {
                if (closes)
                {
                    Environment.Exit(2);
                }
            }
        }

    }
}
