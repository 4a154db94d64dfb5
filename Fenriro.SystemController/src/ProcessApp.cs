using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Fenriro.Common;

namespace Fenriro.SystemController
{
    //This class is in charge of launching the Fenriro engine process
    internal class ProcessApp
    {
#if true
        private System.Diagnostics.Process WhProcess;
        private string strFullPathToFile;

        public ProcessApp()
        {
            InitialiseProcess();
        }

        private void InitialiseProcess()
        {
            try
            {
                Process[] procs = Process.GetProcessesByName(ProductBrandManager.EngineExecutableName);
                foreach (Process proc in procs)
                {
                    try { proc.Kill(); }
                    catch { }
                }

                WhProcess = new Process();
                WhProcess.StartInfo.CreateNoWindow = true;
                WhProcess.StartInfo.ErrorDialog = false;
                WhProcess.StartInfo.Arguments = "OOPSSC";


                // The engine exe sits in the application's base folder (bin/), beside this
                // assembly; the entry exe may be a host elsewhere, such as a test runner.
                string strAppFolder = AppDomain.CurrentDomain.BaseDirectory;
                strFullPathToFile = Path.Combine(strAppFolder, ProductBrandManager.EngineExecutableName + ".exe");
                WhProcess.StartInfo.WorkingDirectory = strAppFolder;

                WhProcess.StartInfo.FileName = strFullPathToFile;
                WhProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            catch
            {
            }
        }

        private void WhProcess_Exited(object sender, EventArgs e)
        {
            if (WhProcess != null)
            {
                WhProcess.Dispose();
            }
        }

        /// <summary>
        /// Start underlying process. Returns true if the process could not be started.
        /// </summary>
        public bool StartProcess()
        {
            if (!File.Exists(strFullPathToFile)) return true;
            if (!WhProcess.Start()) return true;

            WhProcess.PriorityClass = ProcessPriorityClass.BelowNormal;
            return false;
        }

        public void Unsubscribe()
        {
            WhProcess.Exited -= new EventHandler(WhProcess_Exited);
        }

        /// <summary>
        /// Waits for the process to exit after a close signal was sent
        /// </summary>
        public bool WaitForExitAfterShutdownSignal()
        {
            try
            {
                WhProcess.WaitForExit(5000);
                if (!WhProcess.HasExited) return false;
                else return true;
            }
            catch { return false; }
        }

        public void KillProcess()
        {
            try
            {
                WhProcess.WaitForExit(2000);
                if (!WhProcess.HasExited) 
                {
                    WhProcess.Kill();
                }
            }
            catch { }
        }

        public bool IsProcessRunning()
        {
            if (WhProcess == null) return false;
            try { return !WhProcess.HasExited; }
            catch (InvalidOperationException) { return false; }
        }
#endif
    }
}
