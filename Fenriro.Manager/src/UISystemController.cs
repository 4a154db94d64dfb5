using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Fenriro.Common;

namespace Fenriro.Manager
{
    /// <summary>
    /// Process-wide state of the manager, shared by the tray host, the control panel and the setup
    /// wizard through static members.
    /// </summary>
    public static class UISystemController
    {
        /// <summary>
        /// Modules whose first snapshot starts when the engine reports them enabled.
        /// </summary>
        static List<string> moduleQueue = new List<string>();
        static public List<string> ModuleQueue { get => moduleQueue; }

        static bool lockUI = false;
        static public bool LockUI { get => lockUI; set => lockUI = value; }

        static ControlPanel.Mode controlPanelMode = ControlPanel.Mode.Manager;
        static public ControlPanel.Mode ControlPanelMode { get => controlPanelMode; set => controlPanelMode = value; }

        static ProductBrandManager.VersionTypes versionType = ProductBrandManager.VersionTypes.Evaluation;
        static public ProductBrandManager.VersionTypes VersionType { get => versionType; set => versionType = value; }

        /// <summary>
        /// Days left in the trial; 0 in evaluation mode means the trial has expired.
        /// </summary>
        static int evaluationDaysLeft = 0;
        static public int EvaluationDaysLeft { get => evaluationDaysLeft; set => evaluationDaysLeft = value; }

        static bool incompleteDriveList = false;
        static public bool IncompleteDriveList { get => incompleteDriveList; set => incompleteDriveList = value; }

        static XMLLicenseKey xmlLicenseKey = null;
        /// <summary>
        /// Read from the licence file under the master path on first use. Without a readable file
        /// it is a new XMLLicenseKey: no key, and the trial not yet started.
        /// </summary>
        static public XMLLicenseKey XMLLicenseKey
        {
            get
            {
                if (xmlLicenseKey == null)
                {
                    try
                    {
                        xmlLicenseKey = XMLLicenseKey.Deserialize(XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.LICENSE_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.LICENSE_FILE);
                    }
                    catch (Exception)
                    {
                        xmlLicenseKey = new XMLLicenseKey();
                    }
                }
                return xmlLicenseKey;
            }
            set => xmlLicenseKey = value;
        }

        static bool sizeCalculationRequired = true;
        static public bool SizeCalculationRequired { get => sizeCalculationRequired; set => sizeCalculationRequired = value; }

        static long backupSize = 0;
        static public long BackupSize { get => backupSize; set => backupSize = value; }

        static string backupSizeLabel = "";
        static public string BackupSizeLabel { get => backupSizeLabel; set => backupSizeLabel = value; }

        static bool autoStartNewModuleBackup = true;
        static public bool AutoStartNewModuleBackup { get => autoStartNewModuleBackup; set => autoStartNewModuleBackup = value; }

        /// <summary>
        /// File names of temporary and system files that the change lists count as hidden: Office
        /// owner files (~$...), *.tmp, Thumbs.db and desktop.ini.
        /// </summary>
        static List<Regex> hiddenFilesRegularExpressions = new List<Regex>
        {
            new Regex(@"^~\$", RegexOptions.IgnoreCase),
            new Regex(@"\.tmp$", RegexOptions.IgnoreCase),
            new Regex(@"^thumbs\.db$", RegexOptions.IgnoreCase),
            new Regex(@"^desktop\.ini$", RegexOptions.IgnoreCase)
        };
        static public IEnumerable<Regex> HiddenFilesRegularExpressions { get => hiddenFilesRegularExpressions; }

        /// <summary>
        /// Raised after the backup schedule was paused or resumed, so open pages can reload.
        /// </summary>
        static public event EventHandler BackupScheduleChangedEvent;

        static public void FireBackupScheduleChangedEvent()
        {
            if (BackupScheduleChangedEvent != null) BackupScheduleChangedEvent(null, EventArgs.Empty);
        }
    }
}
