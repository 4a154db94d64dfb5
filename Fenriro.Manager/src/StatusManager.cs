using System;
using Fenriro.Common;
using Fenriro.SystemController;
using EngineController = Fenriro.SystemController.SystemController;

namespace Fenriro.Manager
{
    /// <summary>
    /// What the tray shows about the state of the backups.
    /// </summary>
    public static class StatusManager
    {
        /// <summary>
        /// The tray icon's tooltip, at most 63 characters (the longest a tray tooltip may be).
        /// </summary>
        public static string GetNotifyIconText()
        {
            string text;
            MessageEventArgs nm;
            if (!EngineController.Instance.IsEngineInitialised())
            {
                text = ProductBrandManager.ProductName + " is not running correctly";
            }
            else if (EngineController.Instance.IsFirstRun())
            {
                text = ProductBrandManager.ProductName + " has not been setup yet";
            }
            else if (EngineController.Instance.IsAnyModuleBusy())
            {
                text = ProductBrandManager.ProductName + " is backing up your files";
            }
            else if (!EngineController.Instance.IsChosenDriveConnected(out nm))
            {
                text = ProductBrandManager.ProductName + ": please connect your backup drive";
            }
            else
            {
                DateTime lastBackup = DateTime.MinValue;
                foreach (XMLModule m in EngineController.Instance.GetModuleList())
                {
                    DateTime t = EngineController.Instance.GetLastSnapshotTime(m.ModuleName);
                    if (t > lastBackup) lastBackup = t;
                }
                if (lastBackup == DateTime.MinValue) text = ProductBrandManager.ProductName + " is protecting your data";
                else text = ProductBrandManager.ProductName + " - last backup " + lastBackup.ToString("g");
            }

            if (text.Length > 63) text = text.Substring(0, 63);
            return text;
        }

        /// <summary>
        /// True when a backup folder with a schedule has had no backup for longer than its schedule
        /// allows: a month for monthly folders, a week for all others. Folders backed up only by
        /// hand, a first run and a running backup never count as overdue.
        /// </summary>
        public static bool ShowBackupReminder()
        {
            if (EngineController.Instance.IsFirstRun() || EngineController.Instance.IsAnyModuleBusy()) return false;

            foreach (XMLModule m in EngineController.Instance.GetModuleList())
            {
                if (m.Frequency == Definitions.Frequencies.MANUAL || m.Frequency == Definitions.Frequencies.MANUAL_DRIVE) continue;
                TimeSpan allowed = m.Frequency == Definitions.Frequencies.timer_monthly ? TimeSpan.FromDays(31) : TimeSpan.FromDays(7);
                if (DateTime.Now.Subtract(EngineController.Instance.GetLastSnapshotTime(m.ModuleName)) > allowed) return true;
            }
            return false;
        }
    }
}
