// Stand-in for the Windows service control manager's knowledge of services, for
// System.ServiceProcess.ServiceController: here services are hosted by mono-service. A service's
// program is the .exe beside the calling program that carries the service's name
// ("<name>.exe", else the one "<name>.*.exe"); it runs when a live process of this machine
// (/proc/<pid>/cmdline) is mono-service hosting a program of that file name, the identity
// mono-service itself keys its lock file /tmp/<file name>.lock on.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace System.ServiceProcess
{
    internal static class MonoServiceHosts
    {
        private const string HostFileName = "mono-service.exe";

        /// <summary>
        /// The program of the named service beside the calling program; null when there is none,
        /// or more than one could be meant.
        /// </summary>
        internal static string FindProgram(string serviceName)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string exact = Path.Combine(folder, serviceName + ".exe");
            if (File.Exists(exact))
            {
                return exact;
            }
            string[] found = Directory.GetFiles(folder, serviceName + ".*.exe");
            return found.Length == 1 ? found[0] : null;
        }

        /// <summary>
        /// Whether a mono-service process of this machine hosts a program with the given file name.
        /// </summary>
        internal static bool IsHosted(string programPath)
        {
            string fileName = Path.GetFileName(programPath);
            foreach (string processFolder in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(processFolder), out pid))
                {
                    continue;
                }
                string[] arguments;
                try
                {
                    arguments = File.ReadAllText(processFolder + "/cmdline", Encoding.UTF8).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                catch (IOException)
                {
                    // The process ended while the list was read.
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                int host = -1;
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (host < 0 && Path.GetFileName(arguments[i]) == HostFileName)
                    {
                        host = i;
                    }
                    else if (host >= 0 && !arguments[i].StartsWith("-") && Path.GetFileName(arguments[i]) == fileName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts mono-service on the program, in the program's folder; mono-service puts itself in
        /// the background and returns.
        /// </summary>
        internal static void Start(string programPath)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "\"" + programPath + "\"");
            info.UseShellExecute = false;
            info.WorkingDirectory = Path.GetDirectoryName(programPath);
            // mono-service's app domain looks for the program's libraries only on MONO_PATH.
            info.EnvironmentVariables["MONO_PATH"] = info.WorkingDirectory;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }
}
