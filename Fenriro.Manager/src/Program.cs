using System;
using System.IO;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.UICommon;

namespace Fenriro.Manager
{
    static class Program
    {
        private static FileStream instanceLock;

        /// <summary>
        /// Starts the manager, once per user. The running manager holds a lock on Launcher.lock in
        /// the Launcher folder under the master path. A second start finds it locked, writes
        /// Launcher.dat into that folder, where the running manager's fswLauncher opens the
        /// browser (or the setup wizard on a first run), and exits.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string launcherPath = Path.Combine(XMLMasterFile.GetMasterPath(), "Launcher");
            Directory.CreateDirectory(launcherPath);
            instanceLock = new FileStream(Path.Combine(launcherPath, "Launcher.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                instanceLock.Lock(0, 1);
            }
            catch (IOException)
            {
                instanceLock.Dispose();
                // A new file each time: the running manager acts on Created only.
                File.Delete(Path.Combine(launcherPath, "Launcher.dat"));
                File.WriteAllText(Path.Combine(launcherPath, "Launcher.dat"), "");
                return;
            }

            UICommonSystemController.SendErrorUsageReports = Properties.Settings.Default.SendErrorUsageReports;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmManager());
            instanceLock.Dispose();
        }

        /// <summary>
        /// Gives up the lock before this manager has ended, so that the manager Application.Restart
        /// starts (Mono starts it before this one closes) can take it.
        /// </summary>
        internal static void ReleaseInstanceLock()
        {
            if (instanceLock != null) instanceLock.Dispose();
        }
    }
}
