/*
 * Supplies the English text the backup interface shows and decides how each numeric engine code is
 * handled. Fixed labels live in a string-keyed dictionary. The static constructor fills it once,
 * and GetMessageString reads it, returning a placeholder for a bad key. Numeric codes go through
 * separate switch tables that share no state. TranslateError gives the text and GetMessageAction
 * the handling flags. SendLogTail, IsRestoreError and LeaveEntryInCacheAfterBackup each give a
 * yes/no answer, and TranslateFileWarning builds a title, detail and solution for per-file
 * warnings. A code has to be added to every table that should know about it, because a code absent
 * from one table silently gets that table's default.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Management;
using System.Runtime;
using Microsoft.Win32;

namespace Fenriro.Common
{
    /// <summary>
    /// Holds all user-facing text for the UI. Fixed labels are looked up by string key and engine
    /// codes by number, and every public member is static.
    /// </summary>
    public static class StatusMessages
    {
        // Common use text functions
        private static Dictionary<string, string> messages; // key/value store for English language text messages

        /// <summary>
        /// Runs once, before the first use of any member. If BuildMessageDictionary throws, every
        /// later use of this class fails with a TypeInitializationException.
        /// </summary>
        static StatusMessages()
        {
            // The dictionary must exist before BuildMessageDictionary runs, because that method
            // only calls Add on it. Swapping these two lines would throw NullReferenceException
            // inside the static constructor. The default comparer is ordinal and case sensitive,
            // so "button_ok" would not find "BUTTON_OK".
            messages = new Dictionary<string,string>();
            // Dictionary.Add throws on a repeated key. Every key added below must therefore be
            // unique, or this class can never be initialised.
            BuildMessageDictionary();
        }

        /// <summary>
        /// Returns the text stored under Key. It never throws.
        /// </summary>
        public static string GetMessageString(string Key)
        {
            // A missing key (KeyNotFoundException) and a null key (ArgumentNullException) both
            // land in the catch below.
            try
            {
                // Only BuildMessageDictionary writes to messages, and only during the static
                // constructor, so this indexer only ever reads a finished table. For example,
                // GetMessageString("BUTTON_OK") returns "OK", while a key that was never added
                // falls through to the catch.
                return messages[Key];
            }
            catch
            {
                // Callers always get a displayable string, so a mistyped key shows this
                // placeholder instead of crashing the form.
                return "Unknown Message";
            }
        }

        /// <summary>
        /// Fills the key/value store once. Texts that include ProductBrandManager.ProductName take
        /// its value at this moment, so a later change to the product name is not reflected in
        /// them.
        /// </summary>
        private static void BuildMessageDictionary()
        {
            // Keys follow the pattern SCREEN_ITEM_PART. Dialogs use a matching _TITLE and _MESSAGE
            // pair under the same prefix.
            messages.Add("BUTTON_OK", "OK");

            // QuickLaunch text

            messages.Add("QUICKLAUNCH_ALLMODULESDISABLED_TITLE", "Unable to start a Backup.");
            // One text names both conditions, backups in progress and no enabled backup folder, so
            // the same key serves either cause without telling the user which one applied.
            messages.Add("QUICKLAUNCH_ALLMODULESDISABLED_MESSAGE", "Please ensure that there are no backups currently in progress and that you have at least one backup folder enabled before taking a backup.");
            // Here the _TITLE text is already a full instruction, and the _MESSAGE on the next
            // line says the same thing in other words. The two are meant to be read together as
            // one dialog.
            messages.Add("QUICKLAUNCH_CANNOTBAK_NODRIVE_TITLE", "Please connect your backup drive before performing a Backup.");
            // Strings are stored exactly as written and GetMessageString returns them unchanged.
            // Any change to what the user reads therefore happens only in the literal on this
            // line.
            messages.Add("QUICKLAUNCH_CANNOTBAK_NODRIVE_MESSAGE", "You're backup drive must be connected before taking a backup.  Please connect it and try again.");

            // Button text
            messages.Add("QUICKLAUNCH_BACKUPBUTTON_ENABLED", "Backup Now");
            // The product name is fixed into this label when the dictionary is built. It is not
            // re-read at display time.
            messages.Add("QUICKLAUNCH_BACKUPBUTTON_DISABLED", ProductBrandManager.ProductName + " is busy...");
            // Shown in place of the backup button text while the backup drive is disconnected.
            messages.Add("QUICKLAUNCH_BACKUPBUTTON_DISABLED_DC", "Connect your Backup Drive"); // Used to show drive disconnected

            // FileSystem Browser

            messages.Add("FILESYSTEMBROWSER_BROWSEFOLDER_TITLE", "Unable to open the selected folder.");
            // Pairs with FILESYSTEMBROWSER_BROWSEFOLDER_TITLE. The text gives two possible causes,
            // a folder that no longer exists and one the user cannot open, without saying which
            // one occurred.
            messages.Add("FILESYSTEMBROWSER_BROWSEFOLDER_MESSAGE", "Please ensure that the folder exists and that you have access to it.");

            // Root Node text

            messages.Add("FILESYSTEMBROWSER_ROOTNODE_DESKTOP", "Desktop");
            // The ROOTNODE entries are display names only and hold no folder path. Editing them
            // changes what a tree node reads, not which folder it stands for.
            messages.Add("FILESYSTEMBROWSER_ROOTNODE_PICTURES", "My Pictures");
            messages.Add("FILESYSTEMBROWSER_ROOTNODE_MUSIC", "My Music");
            messages.Add("FILESYSTEMBROWSER_ROOTNODE_DOCUMENTS", "My Documents");
            // MYCOMPUTER is the fifth root label after Desktop, Pictures, Music and Documents.
            // Each label is read by its own key, so the order of these Add calls sets nothing
            // about the order in the tree.
            messages.Add("FILESYSTEMBROWSER_ROOTNODE_MYCOMPUTER", "My Computer");

            // DriveNode text

            messages.Add("FILESYSTEMBROWSER_DRIVENODE_UNTITLED", "Untitled Drive");

            // TreeNode Text                       

            messages.Add("FILESYSTEMBROWSER_LABEL1", " (calculating)");

            // SetupWizardBackupSourceOptions text

            // Error dialog title
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE", ProductBrandManager.ProductName + " Message");            
           
            // Message to user when the windows user account name cannot be read
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE1", "Cannot access current windows user account name.  Please try again.");

            // Message to user when the destination folder is already in use
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE2", "Destination folder on backup drive is already in use. Please delete manually.");

            // Message to user when the destination folder is invalid
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE3", "Destination folder is invalid.");

            // Confirmation message to user to overwrite an existing backup plan
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE4_TITLE", "Overwrite existing backup plan?");
            // Pairs with SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE4_TITLE. The text is phrased as a
            // yes/no question, so it suits a dialog where a Yes answer leads to the existing plan
            // being overwritten.
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE4_MESSAGE", "A backup plan is already setup for this computer.  Are you sure you would like to overwrite it?");

            // Confirmation message to user to skip backup
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE5_TITLE", "Leave without protecting your files?");
            // The question is worded so that Yes means skipping setup. A dialog built on this key
            // has to read a Yes answer as leaving without protection, not as continuing the setup.
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE5_MESSAGE", "Until you perform the initial setup your files will not be protected.  Are you sure you would like to skip this setup?");

            // Special header text for the User Profle group.  Displays in file tree and also as group header labels for excluded folders
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_USERPROFILEGROUP_KEY", "My User Profile Folder");
            // The _KEY and _HEADER entries hold the same text but are stored separately, so one
            // can change without the other.
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_USERPROFILEGROUP_HEADER", "My User Profile Folder");

            // Special header text for the Special Items group.  Displays in file tree and also as group header labels for excluded folders
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_SPECIALITEMSGROUP_KEY", "Special Items");
            // The _KEY and _HEADER entries hold the same text but are stored separately, so one
            // can change without the other.
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_SPECIALITEMSGROUP_HEADER", "Special Items");

            // The text shown for the default module and for fresh install config
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_DEFAULTMODULENAME", "Main Module");

            // Message to user when they try to finish but no folders selected
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_SELVALIDATIONERROR_MESSAGE", "Please choose one or more folders to backup from the folder tree view.");

            // Message to user when they try to finish with only special folders selected
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_SELVALIDATIONERROR_MESSAGE2", "You have only selected special folders, you must select at least one normal folder before proceeding.");

            // Text for size  (calculating)
            messages.Add("SETUPWIZARDBACKUPSOURCEOPTIONS_LABEL1", "(calculating)");

            // SetupWizardBackupDestinationOptions text

            // Message to user when they try to finish with a device that is not NTFS
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_NTFSVALIDATIONERROR_MESSAGE", "Please choose an NTFS backup device, or format the selected device as NTFS.  " + ProductBrandManager.ProductName + " does not support multiple versions on FAT32 drives.");

            // Message to user when they try to finish but have not selected a drive
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_SELVALIDATIONERROR_MESSAGE", "Please choose a backup device before proceeding.");

            // Message to user when the selected drive is not suitable
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_GENVALIDATIONERROR_MESSAGE", "The selected drive is not suitable as a backup drive.  Please select another drive or change the folders selected for backup.");

            // The bit in brackets by each removable drive in the Drive List
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL1", " (Contains one or more backup folders)");

            // The bit that says "GB Free" following the drive in the Drive List
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL2", " GB Free");

            // Text that says you will require x for the intial backup
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL3", "The first backup will require {0}% of the drive's free space.");

            // Text that says you don't have enough space on this drive
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL4", "There isn't enough free space on this drive.");

            // Text shown while calculating the space required for the first backup
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL5", "(calculating space required for first backup...)");

            // (warning that drive does not have enough free space)
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL6", " (Does not have enough free space.)");

            // SetupWizardBackup2DestinationOptions text

            // The bit in brackets by each removable drive in the Drive List
            messages.Add("SETUPWIZARDBACKUP2DESTINATIONOPTIONS_LABEL1", " (Contains one or more backup folders)");

            // The bit that says "GB Free" following the drive in the Drive List
            messages.Add("SETUPWIZARDBACKUP2DESTINATIONOPTIONS_LABEL2", " GB Free");

            // Text that says you will require x for replicating the backup
            messages.Add("SETUPWIZARDBACKUP2DESTINATIONOPTIONS_LABEL3", "Replicating your backup to this drive will require {0}% of its free space.");

            // Text that says you don't have enough space on this drive
            messages.Add("SETUPWIZARDBACKUP2DESTINATIONOPTIONS_LABEL4", "There isn't enough free space on this drive.");

            // Text shown while calculating the space required to replicate the backup
            messages.Add("SETUPWIZARDBACKUP2DESTINATIONOPTIONS_LABEL5", "(calculating space required to replicate your backup...)");

            // (warning that drive does not have enough free space)
            messages.Add("SETUPWIZARDBACKUP2DESTINATIONOPTIONS_LABEL6", " (Does not have enough free space.)");

            // Warning message to user when excluded folder and subfolders
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_EXCLUDEWARNING_TITLE", ProductBrandManager.ProductName + " has automatically excluded one or more folders");
            // Pairs with the EXCLUDEWARNING_TITLE above it, whose text begins with the product
            // name fixed when the dictionary was built. Although it follows the BACKUP2 entries,
            // its key uses the BACKUPDESTINATIONOPTIONS prefix, so it belongs with the first
            // destination page.
            messages.Add("SETUPWIZARDBACKUPDESTINATIONOPTIONS_EXCLUDEWARNING_MESSAGE", "The excluded folders were detected as system folders which do not need to be backed up.  They are denoted by the red icon in the list and can be unexcluded by using the Mouse Right Button.");

            // RestoreWizardBackupSourceOptions text

            // Message to user when they try to finish but have not selected a backup plan
            messages.Add("RESTOREWIZARDBACKUPSOURCEOPTIONS_SELVALIDATIONERROR_MESSAGE", "Please choose a backup plan before proceeding.");

            // ControlPanel text

            // Control Panel save configuration confirmation dialog title
            messages.Add("CONTROLPANEL_UNSAVEDCHANGES_TITLE", "You currently have unsaved changes");
            // The three UNSAVEDCHANGES pairs (CONTROLPANEL, MENU and BACKUPNOW) share one title
            // text but end with different questions. Each question names the action the user is
            // about to take: closing the Manager, closing a screen or starting a backup.
            messages.Add("CONTROLPANEL_UNSAVEDCHANGES_MESSAGE", "Are you sure you would like to close the Manager without saving your changes first?");

            // Control Panel and menu text

            messages.Add("MENU_UNSAVEDCHANGES_TITLE", "You currently have unsaved changes");
            // Same title as the CONTROLPANEL and BACKUPNOW pairs. Only this question differs, and
            // it asks about closing the current screen rather than the whole Manager.
            messages.Add("MENU_UNSAVEDCHANGES_MESSAGE", "Are you sure you would like to close the current screen without saving your changes first?");

            // Backup Now text

            messages.Add("BACKUPNOW_UNSAVEDCHANGES_TITLE", "You currently have unsaved changes");
            // This question is about performing a backup with unsaved changes rather than about
            // closing a window. A Yes answer therefore means backing up with the settings as they
            // were last saved.
            messages.Add("BACKUPNOW_UNSAVEDCHANGES_MESSAGE", "Are you sure you would like to perform a backup without saving your changes first?");

            // ProgressPanel text

            messages.Add("PROGRESSPANEL_STARTUPCHECK_BUSY", "Calculating backup size...");
            // The STARTUPCHECK keys name stages a progress panel can report, from BUSY through
            // DOINGRESTORE. Each key is looked up on its own, so the order in which they are added
            // does not matter.
            messages.Add("PROGRESSPANEL_STARTUPCHECK_DOINGCHECK", "Checking for changes...");
            // The wording is close to TranslateError 511, "Compiling list of changes.", but the
            // two are separate strings. Changing one leaves the other as it is.
            messages.Add("PROGRESSPANEL_STARTUPCHECK_DOINGLIST", "Compiling list of changes...");
            // Compare TranslateError 510, "Starting very first backup.". The panel uses its own
            // wording for the same moment, stored under this key.
            messages.Add("PROGRESSPANEL_STARTUPCHECK_DOINGFIRST", "Backing up for the first time...");
            // Compare TranslateError 513 and 524, which describe treeview processing in their own
            // words. Neither of those codes reads this dictionary.
            messages.Add("PROGRESSPANEL_STARTUPCHECK_DOINGTREE", "Processing changes in treeview...");
            // Holds the same text as PROGRESSSTATUS_STARTEDHISTORY below, under a separate key.
            // Editing one does not change the other.
            messages.Add("PROGRESSPANEL_STARTUPCHECK_DOINGHISTORY", "Versioning your files...");
            // "Backing up..." is also stored under PROGRESSSTATUS_SNAPSHOTPROGRESSCHANGED and
            // PROGRESSSTATUS_TREEVIEWPROGRESSCHANGED. Changing one of the three keys leaves the
            // other two as they were.
            messages.Add("PROGRESSPANEL_STARTUPCHECK_DOINGSNAP", "Backing up...");
            // DOINGROLLBACK and DOINGREVERT on the next line hold identical text, so a user sees
            // no difference between these two stages on the panel.
            messages.Add("PROGRESSPANEL_STARTUPCHECK_DOINGROLLBACK", "Rolling back to the previous backup...");
            // Also matches PROGRESSSTATUS_STARTEDREVERT and PROGRESSSTATUS_STARTEDROLLBACK below,
            // so four keys share this one sentence.
            messages.Add("PROGRESSPANEL_STARTUPCHECK_DOINGREVERT", "Rolling back to the previous backup...");
            // The last STARTUPCHECK stage. The PROGRESSSTATUS group that follows is a second set
            // of keys under the same PROGRESSPANEL prefix.
            messages.Add("PROGRESSPANEL_STARTUPCHECK_DOINGRESTORE", "Restoring files...");

            // The PROGRESSSTATUS keys are named after events (STARTED..., ...PROGRESSCHANGED,
            // ...FINISHED) rather than stages. STARTEDSNAPSHOT and STARTEDFIRSTSNAPSHOT on the
            // next line are separate keys, so a first backup can be announced with its own text.
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_STARTEDSNAPSHOT", "Backup Started...");
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_STARTEDFIRSTSNAPSHOT", "Started First Backup...");
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_SNAPSHOTPROGRESSCHANGED", "Backing up...");
            // MIRRORPROGRESSCHANGED is the only dictionary entry about a second drive.
            // TranslateError 9027 and 4058 hold the related busy and error texts for mirror
            // syncing.
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_MIRRORPROGRESSCHANGED", "Synchronizing to second drive...");
            // SNAPSHOTFINISHED and SNAPSHOTFINISHEDWITHERRORS form a success/failure pair. The
            // failure text says the backup was not completed rather than that it finished with
            // errors.
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_SNAPSHOTFINISHED", "Backup successful");
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_SNAPSHOTFINISHEDWITHERRORS", "Backup not completed");
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_STARTEDHISTORY", "Versioning your files...");
            // This is the only PROGRESSSTATUS entry about sorting files into included and
            // excluded, and it has no counterpart among the TranslateError codes.
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_STARTEDTREEVIEWUPDATE", "Identifying included / excluded files...");
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_TREEVIEWPROGRESSCHANGED", "Backing up...");
            // RESTOREFINISHEDERROR and RESTOREFINISHED form the restore success/failure pair,
            // parallel to the two SNAPSHOTFINISHED keys for backups.
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_RESTOREFINISHEDERROR", "Restore finished with errors");
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_RESTOREFINISHED", "Restore successful");
            // The restore start text ends with "..." like the other STARTED keys, while the two
            // finished texts above carry no ellipsis.
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_STARTEDRESTORE", "Restore Started...");
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_STARTEDREVERT", "Rolling back to the previous backup...");
            // STARTEDREVERT and STARTEDROLLBACK hold the same sentence, so the panel cannot show a
            // user which of the two started.
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_STARTEDROLLBACK", "Rolling back to the previous backup...");
            // The last entry added. messages is private and only this method writes to it, so no
            // caller can add or replace a key once the class has loaded.
            messages.Add("PROGRESSPANEL_PROGRESSSTATUS_RESTOREPROGRESSCHANGED", "Restoring...");
        }


        #region Translate Error Messaging

        /// <summary>
        /// Specifies whether the entry for this error should be left in the cache after a backup.
        /// </summary>
        /// 
        /// <param name="ErrorNo">The error number.</param>
        public static bool LeaveEntryInCacheAfterBackup(int ErrorNo)
        {
            // Only 2015 keeps its cache entry after a backup. Every other code, known or not,
            // returns false.
            switch (ErrorNo)
            {
                // Mapped drive folders can stay unreachable across backups, so the entry is kept
                // rather than cleared.
                case 2015: // Cannot access a mapped drive folder we're configured to backup.
                    // With true, the cached entry for 2015 survives the clearing after a backup.
                    // TranslateError gives 2015 a text that asks for a double click for more
                    // details.
                    return true;

                default:
                    // A new code that should stay cached needs its own case above this default.
                    // For example, 2016, the shorter mapped-drive text in TranslateError, returns
                    // false here.
                    return false;
            }
        }

        /// <summary>
        /// This method determines whether we need to display the most recent (from the engine)
        /// log file lines in the UI so that we can provide context in the UI when the Admin
        /// clicks Diagnose Recent  
        /// 
        /// Basically - we need to send logfile lines for messages specifying errors from the 
        /// module itself, and where the detail is not evident from the message we have in the 
        /// UI.
        /// </summary>
        /// <param name="ErrorNo">The error number.</param>
        public static bool SendLogTail(int ErrorNo)
        {
            // Returns true for codes whose UI text does not carry the detail, so recent engine log
            // lines are attached. Any unlisted code returns false.
            switch (ErrorNo)
            {
                // The special case 9999 sends the log tail even though GetMessageAction ignores
                // it.
                case 9999:
                    // TranslateError has no case for 9999, so it translates to an empty string.
                    // The log tail is then the only detail a caller can show for it.
                    return true;

                case 1002: // Error archiving old backup logs
                    // 1002 returns true here even though GetMessageAction gives it IGNORE. The two
                    // methods are independent, so a caller asking this one alone still gets true.
                    return true;

                case 1006: // General error
                    // 1006, 1008 and 1009 are the three codes GetMessageAction marks CACHE | LOG |
                    // REPORTERROR, and all three send the log tail.
                    return true;

                case 1008: // General error checking for changes
                    return true;

                case 1009: // General error backing up
                    return true;

                case 1111: // Cannot load backup drive details
                    // The 1111 text only asks for a restart if the error persists. The attached
                    // log lines carry the detail that short text leaves out.
                    return true;

                case 1112: // Needs to restart
                    // 1112 and 1114 both carry RESTARTME in GetMessageAction, and for 1114 WARNING
                    // is added as well. Both send the tail.
                    return true;

                case 1114: // Time-zone change
                    return true;

                // 3000 makes the program restart. Sending the tail keeps the error that came just
                // before the restart.
                case 3000: // So Log contains error just before restart
                    return true;

                case 3011: // Error checking for changes
                    // GetMessageAction gives 3011 only CACHE, with no LOG flag. Returning true
                    // here still attaches log lines independently of that.
                    return true;

                case 4000: // General error 
                    // From 4000 to 4019, every listed code returns true. 4011 and 4012 are not
                    // listed and return false. They are the user-abort texts in TranslateError.
                    return true;

                case 4001: // General error 
                    return true;

                case 4002: // General error 
                    // 4002 and 4003 share one TranslateError text, so only the code number and the
                    // attached log lines tell them apart.
                    return true;

                case 4003: // General error 
                    return true;

                case 4004: // General error 
                    return true;

                case 4005: // General error 
                    // The 4005 text itself tells the user to see the application log, and this
                    // case attaches recent log lines to match.
                    return true;

                case 4006: // General error 
                    return true;

                case 4007: // General error 
                    return true;

                case 4010: // General error 
                    // The list jumps from 4007 to 4010. 4008 and 4009 have no case in any table
                    // here, so they return false and fall to GetMessageAction's default LOG |
                    // REPORTERROR.
                    return true;

                case 4013: // General error 
                    return true;

                case 4014: // General error 
                    return true;

                case 4015: // General error 
                    return true;

                case 4016: // General error 
                    return true;

                case 4017: // General error 
                    return true;

                case 4018: // General error 
                    return true;

                case 4019: // General error 
                    return true;

                // 4020 to 4032 are also listed in IsRestoreError. Only 4020, 4021, 4026 and 4027
                // among them send a log tail.
                case 4020: // General error 			
                    return true;

                case 4021: // General error 		
                    return true;

                case 4026: // General error 
                    // 4026 and 4027 send the tail, while GetMessageAction gives them only
                    // POPUP_ALWAYS. 4028, the other popup restore code, does not send it.
                    return true;

                case 4027: // General error 
                    return true;

                case 4040: // General error 
                    // Among 4040 to 4089, the listed codes return true. 4045, 4050, 4058, 4077 and
                    // 4078 are not listed and return false, even though TranslateError has text
                    // for each of them.
                    return true;

                case 4041: // General error 
                    return true;

                case 4042: // General error 
                    return true;

                case 4043: // General error 
                    return true;

                case 4044: // General error 
                    // 4044 is listed here, but neither TranslateError nor GetMessageAction has a
                    // case for it. It therefore gets empty text and the default LOG | REPORTERROR.
                    return true;

                case 4046: // General error 
                    // 4046 is a drive-disconnected text without the trailing ": " that 4047, 4048
                    // and 4052 carry. All four of these codes send the tail.
                    return true;

                case 4047: // General error 
                    return true;

                case 4048: // General error 
                    return true;

                case 4049: // General error 
                    // 4049 and 4057 share a text saying the backup succeeded. Both are IGNORE in
                    // GetMessageAction, yet both return true here.
                    return true;

                case 4051: // General error 
                    // 4051 is the not-enough-space text for newly selected folders. 4042, the
                    // other space error, is also listed above.
                    return true;

                case 4052: // General error 
                    return true;

                case 4053: // General error 
                    return true;

                case 4054: // General error 
                    // 4054 to 4057 are IGNORE in GetMessageAction. The true returned here does not
                    // depend on that flag.
                    return true;

                case 4055: // General error 
                    return true;

                case 4056: // General error 
                    return true;

                case 4057: // General error 
                    return true;

                // 4060 to 4070 share one TranslateError text, "Backup failed: Error while
                // versioning your files...", so only the code and the log tail tell them apart.
                case 4060: // General error 
                    return true;

                case 4061: // General error 
                    return true;

                case 4062: // General error 
                    return true;

                case 4063: // General error 
                    return true;

                case 4064: // General error 
                    return true;

                case 4065: // General error 
                    return true;

                case 4066: // General error 
                    return true;

                case 4067: // General error 
                    return true;

                case 4068: // General error 
                    return true;

                case 4069: // General error 
                    return true;

                case 4070: // General error 
                    return true;

                case 4071: // General error 
                    return true;

                // 4071 to 4074 and 4076 are IGNORE in GetMessageAction but are still listed here,
                // so each of them sends log lines.
                case 4072: // General error 
                    return true;

                case 4073: // General error 
                    return true;

                case 4074: // General error 
                    return true;

                case 4075: // General error 
                    return true;

                case 4076: // General error 
                    return true;

                // 4079 to 4087 share the "check list of warnings" text. 4088 drops that phrase,
                // and 4089, the first-backup failure, names the support address.
                case 4079: // General error 
                    return true;

                case 4080: // General error 
                    return true;

                case 4081: // General error 
                    return true;

                case 4082: // General error 
                    return true;

                case 4083: // General error 
                    return true;

                case 4084: // General error 
                    return true;

                case 4085: // General error 
                    return true;

                case 4086: // General error 
                    return true;

                case 4087: // General error 
                    return true;

                case 4088: // General error 
                    return true;

                case 4089: // General error 
                    return true;

                // All ten rollback errors, 4200 to 4209, send the tail. In GetMessageAction they
                // share CACHE | LOG, and 4201 also has REPORTERROR.
                case 4200: // General error 
                    return true;

                case 4201: // General error 
                    return true;

                case 4202: // General error 
                    return true;

                case 4203: // General error 
                    return true;

                case 4204: // General error 
                    return true;

                case 4205: // General error 
                    return true;

                case 4206: // General error 
                    return true;

                case 4207: // General error 
                    return true;

                case 4208: // General error 
                    return true;

                case 4209: // General error 
                    return true;

                // 8000 to 8012 are start-up failures. There is no case for 8009 in TranslateError,
                // so that code sends a log tail with empty message text.
                case 8000: // General error initialising
                    return true;

                case 8001: // General error initialising
                    return true;

                case 8002: // General error initialising
                    return true;

                case 8003: // General error initialising
                    return true;

                case 8004: // General error initialising
                    return true;

                case 8005: // General error initialising
                    return true;

                case 8006: // General error initialising
                    return true;

                case 8007: // General error initialising
                    return true;

                case 8008: // General error initialising
                    return true;

                case 8009: // General error initialising
                    return true;

                case 8010: // General error initialising
                    return true;

                case 8011: // General error initialising
                    return true;

                case 8012: // General error initialising
                    // 8012 is the last start-up code listed. The exit texts 8100 to 8111 in
                    // TranslateError are not listed, so they return false.
                    return true;

                // 9202 returns only a title string in TranslateError, so the log tail supplies the
                // detail.
                case 9202:
                    return true;

                default:
                    // Every unlisted code returns false. This includes the status codes 1 to 59
                    // and 504 to 525, and all 9000s codes except 9202 and 9999.
                    return false;
            }
        }

        /// <summary>
        /// Whether this error belongs to a restore operation
        /// </summary>
        /// <param name="ErrorNo">The error number.</param>
        public static bool IsRestoreError(int ErrorNo)
        {
            // True only for 4020 to 4032 inclusive. Everything else, including 4025 (user abort),
            // is in range and counted as a restore error.
            switch (ErrorNo)
            {
                case 4020: // General error 			
                    // 4020 to 4032 form one unbroken run of cases, so the result equals the test
                    // 4020 <= ErrorNo && ErrorNo <= 4032. For example, 4026 gives true, while 4019
                    // and 4033 give false.
                    return true;

                case 4021: // General error 		
                    return true;

                case 4022: // General error 
                    // 4022 to 4024 and 4028 return true here but false from SendLogTail, so these
                    // restore errors are reported without log lines.
                    return true;

                case 4023: // General error 
                    return true;

                case 4024: // General error 
                    return true;

                case 4025: // General error 
                    // GetMessageAction handles the user abort 4025 with ROLLBACK | WARNING |
                    // ABORTRELOAD instead of a popup, yet it still counts as a restore error here.
                    return true;

                case 4026: // General error 
                    return true;

                case 4027: // General error 
                    return true;

                case 4028: // General error 
                    return true;

                case 4029: // General error 
                    // 4029 to 4032 are the email delivery failures. GetMessageAction sends them to
                    // HISTORY as warnings rather than popups, and they still return true here.
                    return true;

                case 4030: // General error 
                    return true;

                case 4031: // General error 
                    return true;

                case 4032: // General error 
                    // 4032 is the upper end of the run. A new restore code outside 4020 to 4032
                    // returns false until a case is added for it.
                    return true;

                default:
                    // Other 4000s codes fall here and return false. For example, 4011 for an
                    // aborted backup and 4040 for a transfer error are not restore errors.
                    return false;
            }
        }


        /// <summary>
        /// Maps an engine code to a combination of MessageHandlerType values joined with bitwise
        /// OR. Each case is a complete set, so adding a flag to one code does not affect any other.
        /// </summary>
        public static Definitions.MessageHandlerType GetMessageAction(int ErrorNo)
        {

            // Case order has no effect on matching. Cases are grouped by code range only for
            // reading.
            switch (ErrorNo)
            {
                //****************************************************
                // Miscellanious Errors
                //****************************************************
                case 1002: return Definitions.MessageHandlerType.IGNORE;
                // CACHE, LOG and REPORTERROR together. A general error is both kept and reported.
                case 1006: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.REPORTERROR;
                // 1007 and 1107 report a disconnected backup drive and get the WARNING |
                // POPUP_WARNING pair. 3010 and 4095 use the same pair.
                case 1007: return Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.POPUP_WARNING;
                case 1008: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.REPORTERROR;
                case 1009: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.REPORTERROR;
                // ROLLBACK together with WARNING. The failed network write is undone and the user
                // is warned.
                case 1010: return Definitions.MessageHandlerType.ROLLBACK | Definitions.MessageHandlerType.WARNING;
                // 1107 is handled the same way as 1007. The TranslateError texts differ only in
                // saying backup versus check for changes.
                case 1107: return Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.POPUP_WARNING;
                // 1110 is the drive-nearly-full warning: HISTORY | WARNING, with no LOG or CACHE
                // flag.
                case 1110: return Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                // 1111 gets LOG | WARNING and, from SendLogTail, the log tail. No CACHE or HISTORY
                // flag is set.
                case 1111: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.WARNING;
                // RESTARTME on its own. No log or history entry is requested for this code.
                case 1112: return Definitions.MessageHandlerType.RESTARTME;
                // 1113 shares its TranslateError text with 2009. 1113 adds HISTORY, while 2009
                // instead adds STOPMODULE and CALLHOME.
                case 1113: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                // A time-zone change restarts the program and also warns the user.
                case 1114: return Definitions.MessageHandlerType.RESTARTME | Definitions.MessageHandlerType.WARNING;
                // 1115 to 1118, 1120 and 1121 are backup-drive write or access failures, and all
                // of them get LOG | HISTORY | WARNING.
                case 1115: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 1116: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 1117: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 1118: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                // IGNORE, although TranslateError has a text for this code. The text is only seen
                // if a caller shows it directly.
                case 1119: return Definitions.MessageHandlerType.IGNORE;
                case 1120: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 1121: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                // 1122 is IGNORE as well, even though its text asks the user to click Yes and
                // names the support address.
                case 1122: return Definitions.MessageHandlerType.IGNORE;
                // 2000, a general request error, is IGNORE. Its TranslateError text is still there
                // for any caller that translates it.
                case 2000: return Definitions.MessageHandlerType.IGNORE;
                // 2008 and 2015 share LOG | HISTORY | WARNING | CALLHOME. Neither has STOPMODULE,
                // unlike 2009 to 2013.
                case 2008: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.CALLHOME;
                // STOPMODULE is used where nothing can be backed up, such as no folders selected,
                // so the module stops instead of retrying.
                case 2009: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.STOPMODULE | Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.CALLHOME;
                // 2010 matches 2009 flag for flag, and both texts report that no folders are
                // selected.
                case 2010: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.STOPMODULE | Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.CALLHOME;
                // 2011 to 2013 are permission failures. Compared with 2009 and 2010 they swap
                // WARNING for HISTORY and keep STOPMODULE and CALLHOME.
                case 2011: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.STOPMODULE | Definitions.MessageHandlerType.CALLHOME;
                case 2012: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.STOPMODULE | Definitions.MessageHandlerType.CALLHOME;
                case 2013: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.STOPMODULE | Definitions.MessageHandlerType.CALLHOME;
                // 2014, a missing special folder, is reported like 1113: LOG | HISTORY | WARNING,
                // without CALLHOME.
                case 2014: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                // CALLHOME is set here. The 9000s block instead uses DO_NOT_CALLHOME to suppress
                // it explicitly.
                case 2015: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.CALLHOME;// Display local folder warning in raw form for detailed info
                // 3000, 4000, 4001, 4006, 4007 and 9997 return only RESTARTME. Where
                // TranslateError has text for them, it reads "needs to restart...".
                case 3000: return Definitions.MessageHandlerType.RESTARTME;
                // ABORTRELOAD is used for user aborts, here and at 4011, 4012 and 4025.
                case 3006: return Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.ABORTRELOAD;

                // 3010 reports that no successful backup exists, and it is raised as a popup
                // warning.
                case 3010: return Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.POPUP_WARNING;
                // CACHE only. The item is not logged, shown in history or raised as a warning.
                case 3011: return Definitions.MessageHandlerType.CACHE;

                //****************************************************
                // Delta Indexing and Copy Errors
                //****************************************************
                case 4000: return Definitions.MessageHandlerType.RESTARTME;
                case 4001: return Definitions.MessageHandlerType.RESTARTME;
                // 4002 and 4003 are cached and logged only. No WARNING or HISTORY flag is set for
                // either.
                case 4002: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                case 4003: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                // 4004 and 4005 add HISTORY to CACHE | LOG. The same three flags are used for
                // 4010, 4013 to 4019 and most versioning codes from 4040 upward.
                case 4004: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4005: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4006: return Definitions.MessageHandlerType.RESTARTME;
                case 4007: return Definitions.MessageHandlerType.RESTARTME;
                case 4010: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                // 4011 returns WARNING | ABORTRELOAD and nothing else. 3006, an abort during the
                // check for changes, uses exactly the same pair.
                case 4011: return Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.ABORTRELOAD;
                // An aborted first backup also stops the module, unlike 4011, which is an ordinary
                // aborted backup.
                case 4012: return Definitions.MessageHandlerType.STOPMODULE | Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.ABORTRELOAD;
                case 4013: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4014: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4015: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4016: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4017: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4018: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4019: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                // POPUP_ALWAYS on its own. These restore failures are shown in a popup and not
                // logged here.
                case 4020: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                // 4021 to 4024 share POPUP_ALWAYS with 4020, which means no LOG, CACHE or HISTORY
                // flag for these restore failures.
                case 4021: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 4022: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 4023: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 4024: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                // A restore aborted by the user rolls back and reloads instead of showing a popup.
                case 4025: return Definitions.MessageHandlerType.ROLLBACK | Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.ABORTRELOAD;
                // 4026 and 4027 are popups that also send the log tail. 4028 is a popup without
                // it.
                case 4026: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 4027: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 4028: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                // 4029 to 4032 are email delivery failures after a restore. They go to history as
                // warnings, not popups.
                case 4029: return Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 4030: return Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 4031: return Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 4032: return Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;

                // 4040 and 4041 omit WARNING. 4042 on the next line adds it to the same three
                // flags.
                case 4040: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4041: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4042: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                // IGNORE for a versioning error. Compare 4042, just above, which is fully
                // reported.
                case 4043: return Definitions.MessageHandlerType.IGNORE;
                // 4045, a last snapshot time in the future, gets LOG | WARNING only. It is neither
                // cached nor written to history.
                case 4045: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.WARNING;
                // 4046 is the drive-disconnected code without CALLHOME. 4047, 4048 and 4052 have
                // the same four flags plus CALLHOME.
                case 4046: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                // 4047, 4048 and 4052 are drive-disconnected codes. Their text ends with ": ", and
                // all three call home.
                case 4047: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.CALLHOME;
                case 4048: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.CALLHOME;
                // 4049 and 4057 both carry the "backup taken successfully" text, and both are
                // IGNORE.
                case 4049: return Definitions.MessageHandlerType.IGNORE;

                // 4050, an exit before the backup completed, is IGNORE and is also absent from
                // SendLogTail.
                case 4050: return Definitions.MessageHandlerType.IGNORE;
                // 4051 gets exactly the flags of 4042, the other not-enough-space code.
                case 4051: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 4052: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.CALLHOME;
                // 4053 shares its text with 4014 and gets the same CACHE | LOG | HISTORY.
                case 4053: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                // 4054 to 4057 are IGNORE. The texts of 4054 to 4056 match those of 4043, 4071 to
                // 4074 and 4076 to 4078.
                case 4054: return Definitions.MessageHandlerType.IGNORE;
                case 4055: return Definitions.MessageHandlerType.IGNORE;
                case 4056: return Definitions.MessageHandlerType.IGNORE;
                case 4057: return Definitions.MessageHandlerType.IGNORE;
                // 4058 (mirror sync errors) is ignored even though it has its own text.
                case 4058: return Definitions.MessageHandlerType.IGNORE;

                // 4060 to 4070 all get CACHE | LOG | HISTORY. 4059 has no case and takes the
                // default LOG | REPORTERROR.
                case 4060: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4061: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4062: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4063: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4064: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4065: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4066: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4067: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4068: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4069: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4070: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                // 4071 to 4074 are IGNORE, 4075 is handled like 4060 to 4070, and 4076 to 4078 are
                // IGNORE again. The handling follows the texts: 4075 reads "Backup failed", the
                // others "encountered an error".
                case 4071: return Definitions.MessageHandlerType.IGNORE;
                case 4072: return Definitions.MessageHandlerType.IGNORE;
                case 4073: return Definitions.MessageHandlerType.IGNORE;
                case 4074: return Definitions.MessageHandlerType.IGNORE;
                case 4075: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4076: return Definitions.MessageHandlerType.IGNORE;

                // 4077 and 4078 are IGNORE and are also absent from SendLogTail, unlike 4076.
                case 4077: return Definitions.MessageHandlerType.IGNORE;
                case 4078: return Definitions.MessageHandlerType.IGNORE;

                // 4079 to 4089 get CACHE | LOG | HISTORY, and all of them send the log tail.
                case 4079: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4080: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4081: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4082: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4083: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4084: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4085: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4086: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4087: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4088: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4089: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;

                // Multiple renames force a check for changes. The user gets a popup warning.
                case 4095: return Definitions.MessageHandlerType.WARNING | Definitions.MessageHandlerType.POPUP_WARNING;

                // 4100 to 4105 are Shadow Copy failures where the backup continues, so there is no
                // HISTORY entry.
                case 4100: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.WARNING;
                // 4101 to 4103 keep WARNING. 4104 and 4105 below drop it, although their texts
                // also say the backup proceeds without Shadow Copy.
                case 4101: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.WARNING;
                case 4102: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.WARNING;
                case 4103: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.WARNING;
                case 4104: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                case 4105: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;

                // 4150 to 4155 are the Shadow Copy failures that stop the backup, so they are also
                // written to history.
                case 4150: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 4151: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 4152: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                case 4153: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY | Definitions.MessageHandlerType.WARNING;
                // 4154 and 4155, the pair that concerns the Windows Service, drop WARNING, as 4104
                // and 4105 do in the first group.
                case 4154: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;
                case 4155: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.HISTORY;

                //****************************************************
                // Rollback Errors
                //****************************************************
                case 4200: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                // The only rollback error that is also reported. Its text asks the user to contact
                // support.
                case 4201: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.REPORTERROR;
                // The other rollback errors are cached and logged only. Their shared text advises
                // backing up again.
                case 4202: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                case 4203: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                case 4204: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                case 4205: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                case 4206: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                case 4207: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                case 4208: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;
                case 4209: return Definitions.MessageHandlerType.CACHE | Definitions.MessageHandlerType.LOG;

                //****************************************************
                // Moved from Restore Lib
                //****************************************************
                case 4500: return Definitions.MessageHandlerType.IGNORE;
                // 4500 and 4501 are IGNORE. Their texts end with ": ", so a file name can be
                // appended.
                case 4501: return Definitions.MessageHandlerType.IGNORE;

                //****************************************************
                // Preparation and Finish Messages
                //****************************************************
                case 5000: return Definitions.MessageHandlerType.IGNORE;
                // 5000 to 5003 are preparation and finish markers and are all IGNORE. In
                // TranslateError, 5000 and 5002 carry the "<<<<<<<<" prefix.
                case 5001: return Definitions.MessageHandlerType.IGNORE;
                case 5002: return Definitions.MessageHandlerType.IGNORE;
                case 5003: return Definitions.MessageHandlerType.IGNORE;

                //****************************************************
                // Moved from Main app Window
                //****************************************************
                case 7006: return Definitions.MessageHandlerType.IGNORE;
                // 7006 to 7013 all read "needs to restart..." in TranslateError, yet they are
                // IGNORE rather than RESTARTME.
                case 7007: return Definitions.MessageHandlerType.IGNORE;
                case 7008: return Definitions.MessageHandlerType.IGNORE;
                case 7009: return Definitions.MessageHandlerType.IGNORE;
                case 7010: return Definitions.MessageHandlerType.IGNORE;
                case 7011: return Definitions.MessageHandlerType.IGNORE;
                case 7012: return Definitions.MessageHandlerType.IGNORE;
                case 7013: return Definitions.MessageHandlerType.IGNORE;

                //****************************************************
                // Engine Busy and Command Errors
                //****************************************************
                case 9000: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                // The 9000s texts are busy or refused-command messages. DO_NOT_CALLHOME is the
                // only flag each of them gets, so no LOG, WARNING or popup flag is set.
                case 9001: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9002: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9003: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9004: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9005: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9006: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9007: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9008: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9009: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9010: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9011: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9012: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9013: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9014: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9015: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9016: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9017: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9018: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                // 9024 to 9028 are listed before 9019 to 9023. Order does not matter in a switch.
                case 9024: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9025: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9026: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9027: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9028: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9019: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9020: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9021: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9022: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9023: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                // 9600 to 9605 and 9611 are busy messages. 9606 to 9610 have no case here and take
                // the default LOG | REPORTERROR, including 9607, 9608 and 9610, which do have
                // text.
                case 9600: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9601: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9602: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9603: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9604: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                case 9605: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                // 9611 repeats the text of 9604 and 9605 and gets the same flag.
                case 9611: return Definitions.MessageHandlerType.DO_NOT_CALLHOME;
                // 9800 to 9806 are failures when removing an item from the backup. They are always
                // shown in a popup.
                case 9800: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                // 9802 is the busy case in this run, but like the others it is always a popup.
                case 9801: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 9802: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 9803: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 9804: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 9805: return Definitions.MessageHandlerType.POPUP_ALWAYS;
                case 9806: return Definitions.MessageHandlerType.POPUP_ALWAYS;

                //****************************************************
                // Special Cases
                //****************************************************
                case 9997: return Definitions.MessageHandlerType.RESTARTME;
                // 9998 and 9999 are IGNORE. Neither has a TranslateError case, so both translate
                // to an empty string.
                case 9998: return Definitions.MessageHandlerType.IGNORE;
                case 9999: return Definitions.MessageHandlerType.IGNORE;

                //****************************************************
                // Unknown Errors - log and report
                //****************************************************
                default: return Definitions.MessageHandlerType.LOG | Definitions.MessageHandlerType.REPORTERROR;
            }
        }


        /// <summary>
        /// Returns the English text for an engine status or error code. An unlisted code returns an
        /// empty string, never null.
        /// </summary>
        public static string TranslateError(int ErrorNo)
        {
            // Each case returns at once, so nothing falls through and no state is kept. Texts that
            // use ProductBrandManager.ProductName or SupportEmail read those values on each call,
            // unlike the dictionary texts, which fixed them once.
            switch (ErrorNo)
            {
                //****************************************************
                // Status Messages (these are not errors)
                //****************************************************
                case 1:
                    // Codes 1 to 59 are scheduler and engine status lines, not errors. Some
                    // numbers in that range have no case and return an empty string.
                    return "No changes yet (still pending complete folder check).";
                // 2, 507, 508 and 515 all report that there are no changes, in different code
                // ranges.
                case 2:
                    return "No changes yet.";
                case 3:
                    return "Changes are pending: Will check for schedule match.";
                case 4:
                    // 4 and 7 both cover a possible first backup while the drive is absent. 6 and
                    // 9 share the text "First backup!".
                    return "No changes. Backup drive was recently missing. Could be first backup, pending time and drive check.";
                case 5:
                    // 5 and 19 share the same text.
                    return "Backup module is stopped and will be skipped.";
                case 6:
                    return "First backup!";
                case 7:
                    return "No changes. Could be first backup, but backup drive does not seem to be connected.";
                case 8:
                    return "Found changes. Pending time and drive check.";
                case 9:
                    return "First backup!";
                case 10:
                    return "Found changes. Pending time check. Backup drive does not seem to be connected.";
                // 11 to 17 name the schedule type that matched. 13 and 14 split the bi-hourly
                // schedule into odd and even.
                case 11:
                    return "Half hourly schedule.";
                case 12:
                    return "Hourly schedule.";
                case 13:
                    return "Bi-hourly schedule (odd).";
                case 14:
                    return "Bi-hourly schedule (even).";
                case 15:
                    return "Twice daily schedule.";
                case 16:
                    return "Daily schedule.";
                case 17:
                    return "Fuzzy schedule.";
                case 18:
                    return "Previously postponed.";
                case 19:
                    return "Backup module is stopped and will be skipped.";
                case 20:
                    return "Time to next backup has now elapsed.";
                // 21 has no case between 20 and 22, so it translates to an empty string.
                case 22:
                    return "Folder check already done.";
                case 23:
                    return "Not urgent enough to start.";
                case 24:
                    return "No folder check necessary as first backup has not been done.";
                // 25, 26, 29 and 30 trace a Shadow Copy run. 27 and 28 have no case and return
                // empty.
                case 25:
                    return "Started Volume Shadow Copy.";
                case 26:
                    return "Created Volume Snapshot.";
                case 29:
                    return "Stopped Volume Shadow Copy.";
                case 30:
                    return "Safety-stopped Volume Shadow Copy.";
                // 31 to 38 have no case. The numbering resumes here at 39 with drive detection.
                case 39:
                    return "Change in backup drive detected.";
                case 40:
                    return "Trying to detect presence of backup drive.";
                case 41:
                    return "Backup drive not yet present.";
                case 42:
                    return "Updating backup module.";
                case 43:
                    return "Initialising backup module.";
                // 44 and 46 have no case between the module messages, and neither do 48 and 49
                // between 47 and 50.
                case 45:
                    return "Removed backup module.";
                case 47:
                    return "Attempt manual backup.";
                case 50:
                    return "Idle time backup.";
                case 51:
                    return "Drive detected.";
                case 52:
                    return "Shutdown signal detected.";
                case 53:
                    return "Backup folders to be checked for changes.";
                case 54:
                    return "Module is rolling back a snapshot and will be skipped.";
                case 55:
                    return "All activity has been stopped. Shutting down engine.";
                // 56 is the only status line in this group that reports a failure, a remoting
                // timeout.
                case 56:
                    return "Cannot send renames to main application (Remoting timeout).";
                case 57:
                    return "Job list completed.";
                case 58:
                    return "Check for changes was aborted recently. Skipping module.";
                case 59:
                    // 59 is the last status line. Nothing is defined from 60 to 503, so every one
                    // of those codes returns an empty string.
                    return "Source has network drives. Will skip check for changes until backup time.";

                //****************************************************
                // New Status Messages - replace entire messaging system eventually - 
                //****************************************************
                case 504:
                    return "Started directory compare.";
                case 505:
                    // The text ends with "=", so on its own it reads only as a label.
                    return "File count =";
                case 506:
                    return "Directory compare completed.";
                // 507 and 508 share one text, and so do 517 and 518.
                case 507:
                    return "No changes since last backup.";
                case 508:
                    return "No changes since last backup.";
                // 509, 520 and 521 begin with ">>>>>>>>", which pairs with the "<<<<<<<<" prefix
                // on 5000 and 5002.
                case 509:
                    return ">>>>>>>> Backing up...";
                case 510:
                    return "Starting very first backup.";
                case 511:
                    return "Compiling list of changes.";
                case 512:
                    return "Doing Backup...";
                case 513:
                    return "Processing changes in treeview selections.";
                case 514:
                    return "Updating backup history.";
                case 515:
                    return "No changes yet in these backup folders.";
                case 516:
                    return "Folder check not performed yet. Starting now...";
                case 517:
                    return "Rolling back snapshot...";
                case 518:
                    return "Rolling back snapshot...";
                case 519:
                    return "Rollback of snapshot ended.";
                case 520:
                    return ">>>>>>>> Restoring files.";
                case 521:
                    return ">>>>>>>> Finished restore.";
                // 522 has no case between 521 and 523, so it returns an empty string.
                case 523:
                    return "Preparing to start backup...";

                case 524:
                    return "Processing treeview operations...";

                case 525:
                    // 525 is the last of these newer status lines. 526 to 1001 have no case.
                    return "Calculating size of treeview changes...";

                //****************************************************
                // General Errors
                //****************************************************
                case 1002:
                    // Code numbers below match the keys used in GetMessageAction and SendLogTail.
                    // Renumbering one means changing all of them.
                    return "Error archiving old backup logs.";
                // 1006, 1008 and 1009 differ only in the phrase after "error". All three ask the
                // user to restart if the error persists.
                case 1006:
                    return ProductBrandManager.ProductName + " has encountered an error while checking for changes. Please restart " + ProductBrandManager.ProductName + " if this error persists.";
                case 1007:
                    return "Cannot take a backup because your backup drive is not connected at this time.";
                case 1008:
                    return ProductBrandManager.ProductName + " has encountered an error. Please restart " + ProductBrandManager.ProductName + " if this error persists.";
                case 1009:
                    return ProductBrandManager.ProductName + " has encountered an error while backing up. Please restart " + ProductBrandManager.ProductName + " if this error persists.";
                // 1010 is the only text here that mentions a Windows Domain share.
                // GetMessageAction pairs it with ROLLBACK.
                case 1010:
                    return ProductBrandManager.ProductName + " cannot write to the backup network path. If the network path is on a Windows Domain, please make sure that this machine has the appropriate permissions to write to that share. For more information about this error, please visit wiki.backupvendor.example.";
                case 1107:
                    return "Cannot check for any changes because the chosen backup drive is not connected.";
                case 1110:
                    return "Your backup drive is nearly full!";
                case 1111:
                    return ProductBrandManager.ProductName + " could not load all the details of the newly selected backup drive. Please restart " + ProductBrandManager.ProductName + " if this error persists.";
                // 1112, 3000, 4000, 4001, 4006, 4007 and 7006 to 7013 all return this same restart
                // sentence.
                case 1112:
                    return ProductBrandManager.ProductName + " needs to restart...";
                case 1113:
                    return ProductBrandManager.ProductName + " cannot take a backup because no folders are selected yet!";
                case 1114:
                    return ProductBrandManager.ProductName + " has detected a change in time-zone and is updating its settings.";
                // 1115, 1116, 1118 and 1120 return the same write-failure sentence. 1117 and 1121
                // use the access variant.
                case 1115:
                    return "Cannot write to the backup drive. The drive may not be ready or may have been removed.";
                case 1116:
                    return "Cannot write to the backup drive. The drive may not be ready or may have been removed.";
                case 1117:
                    return "Cannot access the backup drive. The drive may not be ready or may have been removed.";
                case 1118:
                    return "Cannot write to the backup drive. The drive may not be ready or may have been removed.";
                case 1119:
                    // The text tells the user to click "Yes", so it suits a dialog that offers a
                    // Yes button.
                    return "Cannot find the backup folder on your backup drive!\n\nIf you want to restart your backup from scratch, click \"Yes\" below.";
                case 1120:
                    return "Cannot write to the backup drive. The drive may not be ready or may have been removed.";
                case 1121:
                    return "Cannot access the backup drive. The drive may not be ready or may have been removed.";
                case 1122:
                    // The support address comes from ProductBrandManager, so it follows branding.
                    return "Cannot find the backup history file in your configuration!\n\nPlease contact " + ProductBrandManager.SupportEmail + "\n\nIf you want to restart your backup from scratch, click \"Yes\" below.";
                // 1123 is the only 1100s code without a case in GetMessageAction, so it gets LOG |
                // REPORTERROR. SendLogTail returns false for it.
                case 1123:
                    return "Cannot access secondary drive.";

                //****************************************************
                // UI Errors
                //****************************************************
                case 2000:
                    return "Error processing request.";
                // 2008 and 2014 both report missing folders. 2014 adds advice about external
                // drives and special folders.
                case 2008:
                    return "Warning: one or more folders that you selected for backup cannot be found. Please confirm the folder selections from the treeview.";
                case 2009:
                    return ProductBrandManager.ProductName + " cannot take a backup because no folders are selected yet!";
                case 2010:
                    return "No folders selected for this backup module.";
                // 2011 and 2013 concern source folders, while 2012 between them concerns the
                // backup drive folder.
                case 2011:
                    return "Warning: access to a folder you are backing up is denied. Please check your permissions!";
                case 2012:
                    return "Warning: access to the backup drive folder is denied. Please check your permissions!";
                case 2013:
                    return "Warning: cannot access a folder you are backing up. Please check your permissions!";
                case 2014:
                    return "Warning: the folder that you selected for backup cannot be found.  If this folder is on an external drive, connect the drive and backup again. Otherwise reselect the special folder from the treeview.";
                case 2015:
                    // The text asks for a double click for details. GetMessageAction flags 2015
                    // for raw display, and it is the only code kept in the cache after a backup.
                    return "Warning: a mapped drive folder selected for backup cannot be found. [Error 2015 - Please double click this message for more details].";
                // 2016 is 2015 without the double-click hint. It has no case in GetMessageAction
                // or LeaveEntryInCacheAfterBackup, so it is logged and reported by default and not
                // kept in the cache.
                case 2016:
                    return "Warning: a mapped drive folder selected for backup cannot be found.";

                //****************************************************
                // Miscellanious Errors
                //****************************************************
                case 3000:
                    return ProductBrandManager.ProductName + " needs to restart...";

                // 3006 is the abort during a check for changes. 4011, 4012 and 4025 are the other
                // user-abort texts.
                case 3006:
                    return "You aborted while " + ProductBrandManager.ProductName + " was checking for any changes.";
                case 3010: return ProductBrandManager.ProductName + " could not find any successful backups and cannot check for any changes.";
                case 3011: return "Error encountered while checking for any changes since the last backup.";

                //****************************************************
                // Delta Indexing and Copy Errors
                //****************************************************
                case 4000:
                    return ProductBrandManager.ProductName + " needs to restart...";
                case 4001:
                    return ProductBrandManager.ProductName + " needs to restart...";
                case 4002:
                    return ProductBrandManager.ProductName + " encountered an error while compiling the list of changes. Please try backing up again.";
                case 4003:
                    return ProductBrandManager.ProductName + " encountered an error while compiling the list of changes. Please try backing up again.";
                case 4004:
                    return ProductBrandManager.ProductName + " encountered an error while processing the list of changes to backup. Please try backing up again.";
                case 4005:
                    return "Backup failed: General error during last backup. Please see application log.";
                case 4006:
                    return ProductBrandManager.ProductName + " needs to restart...";
                case 4007:
                    return ProductBrandManager.ProductName + " needs to restart...";
                case 4010:
                    return ProductBrandManager.ProductName + " encountered an error while completing a backup.";
                // 4011 and 4012 are both user aborts, and only 4012 tells the user the backup will
                // resume.
                case 4011:
                    return "You aborted the backup.";
                case 4012:
                    return "You aborted the first backup. The backup will resume upon the next scheduled or manual backup.";
                // 4013 and 4018 are first-backup failures. 4018 asks the user to delete old
                // folders by hand.
                case 4013:
                    return "First backup failed: cannot create folder structure on backup drive. Make sure you have the necessary privileges.";
                case 4014:
                    return "Backup failed: cannot update snapshot versioning data on backup drive.";
                case 4015:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4016:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4017:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4018:
                    return "First backup failed: cannot delete one or more old backup folders on backup drive. Please delete manually.";
                case 4019:
                    return "Backup failed: Error versioning the changes in treeview selections. Please see list of warnings in the Manager.";
                // 4020 and 4021 are general restore failures. 4020 names the product and 4021 does
                // not.
                case 4020:
                    return ProductBrandManager.ProductName + " encountered an error during the restore operation. Please try again.";
                case 4021:
                    return "An error occurred during the restore operation. Please try again.";
                // 4022 to 4024 and 4028 describe path and permission problems at the restore
                // source or destination.
                case 4022:
                    return "Cannot access the source path from which to restore!";
                case 4023:
                    return "Restore destination exists, and cannot delete one or more folders to prepare for restore. Check that you have the right permissions.";
                case 4024:
                    return "Cannot create one or more folders at the restore location. Check that you have the right permissions to write to the location where you want to restore. Otherwise restore to an alternate location.";
                case 4025:
                    return "Restore operation aborted by user.";
                case 4026:
                    return "Cannot access version data in one or more folders. Please restore any missing data manually from your backup drive.";
                // 4027 asks the user to try another snapshot time before contacting support.
                case 4027:
                    return "Cannot rebuild file from the delta data. Please try another snapshot time. Contact customer support if the problem persists.";
                case 4028:
                    return "Cannot restore the file. Close any applications that may be using this file and check that you have the right permissions to write to the folder where you want to restore. Otherwise restore to an alternate folder.";
                // 4029 to 4032 are the email delivery cases. 4031 adds that an earlier restore may
                // still be sending files.
                case 4029:
                    return "Cannot send restored files by email because no email settings have been saved yet.";
                case 4030:
                    return "Failed to send restored file by email.";
                case 4031:
                    return "Unable to email one or more restored files. Please verify the email settings are correct. " + ProductBrandManager.ProductName + " could be still busy sending files from a previous restoration.";
                case 4032:
                    return "Unable to email one or more restored files since the restored file size exceeded the limit allowed for email.";
                case 4040:
                    return "Backup failed: Error transferring versioned data during backup.";
                case 4041:
                    return "Error completing backup.";
                case 4042:
                    return "Not enough disk space to complete backup.";
                case 4043:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                // 4045 attributes a last snapshot time in the future to a change in system time.
                case 4045:
                    return "Cannot take snapshot yet because last snapshot time is in the future. This may be due to a change in the system time. Will try again later.";
                // 4046 says the backup will be attempted again, while 4047, 4048 and 4052 say it
                // will resume.
                case 4046:
                    return "The backup cannot continue because the backup drive has been disconnected. The backup will be attempted again once the backup drive is reconnected.";
                case 4047:
                    // 4047, 4048 and 4052 end with ": ", so the text reads as a lead-in to more
                    // text.
                    return "The backup cannot continue because the backup drive has been disconnected. The backup will resume once the drive is reconnected: ";
                case 4048:
                    return "The backup cannot continue because the backup drive has been disconnected. The backup will resume once the drive is reconnected: ";
                case 4049:
                    return "A backup for this folder has been taken successfully, but an error occurred which might prevent older versions from displaying correctly in the folder browser view.";
                case 4050:
                    return ProductBrandManager.ProductName + " was exited before the backup completed.";
                case 4051:
                    return "There is not be enough free space on your backup drive for the newly selected folders.";
                case 4052:
                    return "The backup cannot continue because the backup drive has been disconnected. The backup will resume once the drive is reconnected: ";
                case 4053:
                    return "Backup failed: cannot update snapshot versioning data on backup drive.";
                case 4054:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                case 4055:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                case 4056:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                case 4057:
                    return "A backup for this folder has been taken successfully, but an error occurred which might prevent older versions from displaying correctly in the folder browser view.";
                // 4058 is the only mirror-drive error text. 9027 is the matching busy text, and
                // PROGRESSSTATUS_MIRRORPROGRESSCHANGED is the progress label.
                case 4058:
                    return "Encountered errors while synchronizing to redundant mirror drive.";
                case 4060:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4061:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4062:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4063:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4064:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4065:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4066:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4067:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4068:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4069:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4070:
                    return "Backup failed: Error while versioning your files. Please see list of warnings in the Manager.";
                case 4071:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                case 4072:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                case 4073:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                case 4074:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                // 4075 drops the closing "in the Manager" that 4060 to 4070 carry.
                case 4075:
                    return "Backup failed: Error while versioning your files. Please see list of warnings.";
                case 4076:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                case 4077:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                case 4078:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                case 4079:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4080:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4081:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4082:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4083:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4084:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4085:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4086:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4087:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please check list of warnings and try backing up again.";
                case 4088:
                    return ProductBrandManager.ProductName + " encountered an error while versioning your files. Please try backing up again.";
                // 4089 builds in ProductBrandManager.SupportEmail, as do 1122, 4201, 8100 and
                // 8101.
                case 4089:
                    return ProductBrandManager.ProductName + " encountered an error while attempting the first backup. Please contact " + ProductBrandManager.SupportEmail + ".";
                case 4095:
                    return "Multiple renames detected. Forcing check for changes.";

                //****************************************************
                // Shadow Copy Errors
                //****************************************************
                case 4100: return "Your OS version does not support Windows Shadow Copy. Backup will proceed anyway without Shadow Copy.";
                // The limit of 3 drives is part of the message text only. It is not checked in
                // this class.
                case 4101: return "Cannot perform a Windows Shadow Copy for more than 3 different drives! Backup will proceed anyway without Shadow Copy.";
                // 4102 and 4152 both ask for local NTFS partitions. 4152 leaves out the "Backup
                // failed" words that 4150, 4151, 4154 and 4155 use.
                case 4102: return "Cannot create a Windows Shadow Copy of one or more drives. Make sure all source drives are local NTFS partitions. Backup will proceed anyway without Shadow Copy.";
                case 4103: return "Cannot create a Windows Shadow Copy at this time. Backup will proceed anyway without Shadow Copy.";
                case 4104: return "Cannot create a Windows Shadow Copy because the " + ProductBrandManager.ProductName + " Windows Service is not running. Backup will proceed anyway without Shadow Copy.";
                case 4105: return "Cannot create a Windows Shadow Copy: Cannot communicate with the service. Backup will proceed anyway without Shadow Copy.";
                case 4150: return "Your OS version does not support Windows Shadow Copy. Backup failed: you may disable this feature from Advanced Settings if this error persists.";
                case 4151: return "Cannot perform a Windows Shadow Copy for more than 3 different drives! Backup failed: you may disable this feature from Advanced Settings if this error persists.";
                case 4152: return "Cannot create a Windows Shadow Copy of one or more drives. Make sure all source drives are local NTFS partitions. You may disable this feature from Advanced Settings.";
                // 4153 is the only 4150s text that promises a retry within a few minutes.
                case 4153: return "Cannot create a Windows Shadow Copy. Will retry backup in a few minutes. You may disable this feature from Advanced Settings if this error persists.";
                case 4154: return "Cannot create a Windows Shadow Copy because the " + ProductBrandManager.ProductName + " Windows Service is not running. Backup failed: you may disable this feature from Advanced Settings if this error persists.";
                case 4155: return "Cannot create a Windows Shadow Copy: Cannot communicate with the service. Backup failed: you may disable this feature if this error persists.";

                //****************************************************
                // Rollback Errors
                //****************************************************
                case 4200: return "Error during rollback of snapshot. Last backup may be inconsistent. Backing up again will fix this problem.";
                // 4201 differs from the other rollback texts. It warns that some files may not be
                // restorable and names SupportEmail.
                case 4201: return "Error during rollback of snapshot. Backups may continue but the last backup may be inconsistent and it may not be possible to restore all files from that particular point in time. Contact " + ProductBrandManager.SupportEmail + " for help.";
                case 4202: return "Error during rollback of snapshot. Last backup may be inconsistent. Backing up again will fix this problem.";
                case 4203: return "Error during rollback of snapshot. Last backup may be inconsistent. Backing up again will fix this problem.";
                case 4204: return "Error during rollback of snapshot. Last backup may be inconsistent. Backing up again will fix this problem.";
                case 4205: return "Error during rollback of snapshot. Last backup may be inconsistent. Backing up again will fix this problem.";
                case 4206: return "Error during rollback of snapshot. Last backup may be inconsistent. Backing up again will fix this problem.";
                case 4207: return "Error during rollback of snapshot. Last backup may be inconsistent. Backing up again will fix this problem.";
                case 4208: return "Error during rollback of snapshot. Last backup may be inconsistent. Backing up again will fix this problem.";
                case 4209: return "Error during rollback of snapshot. Last backup may be inconsistent. Backing up again will fix this problem.";

                //****************************************************
                // Moved from Restore Lib
                //****************************************************
                case 4500: return "Illegal characters in file name: ";
                case 4501: return "Illegal characters in file name: ";

                //****************************************************
                // Status Messages (used to be unknown errors)
                //****************************************************
                case 5000: return "<<<<<<<< Finished preparation.";

                //****************************************************
                // Finish Messages
                //****************************************************
                case 5001: return "Finished preparation (with errors).";
                // 5002 pairs with 509 as the end of a backup. 5000 closes the preparation stage.
                case 5002: return "<<<<<<<< Finished backup.";
                // 5001 and 5003 report completion with errors and carry no arrow prefix.
                case 5003: return "Finished backup (with errors).";

                //****************************************************
                // About and Misc Messages
                //****************************************************
                case 7006: return ProductBrandManager.ProductName + " needs to restart...";
                case 7007: return ProductBrandManager.ProductName + " needs to restart...";
                case 7008: return ProductBrandManager.ProductName + " needs to restart...";
                case 7009: return ProductBrandManager.ProductName + " needs to restart...";
                case 7010: return ProductBrandManager.ProductName + " needs to restart...";
                case 7011: return ProductBrandManager.ProductName + " needs to restart...";
                case 7012: return ProductBrandManager.ProductName + " needs to restart...";
                case 7013: return ProductBrandManager.ProductName + " needs to restart...";



                // 8000 to 8012 are the start-up codes. 8002 to 8008 share one sentence.
                case 8000: return ProductBrandManager.ProductName + " cannot read the saved backup configuration from disk.";
                // Ends with a colon and refers to a date and time. 8101 begins with line breaks
                // and speaks of the time "shown above".
                case 8001: return "The latest " + ProductBrandManager.ProductName + " configuration could not be read. The configuration was rolled back to the last valid configuration at this date and time:";
                case 8002: return ProductBrandManager.ProductName + " cannot start up!";
                case 8003: return ProductBrandManager.ProductName + " cannot start up!";
                case 8004: return ProductBrandManager.ProductName + " cannot start up!";
                case 8005: return ProductBrandManager.ProductName + " cannot start up!";
                case 8006: return ProductBrandManager.ProductName + " cannot start up!";
                case 8007: return ProductBrandManager.ProductName + " cannot start up!";
                case 8008: return ProductBrandManager.ProductName + " cannot start up!";
                // 8010 to 8012 describe the Windows Service as not responding, not running or
                // busy.
                case 8010: return "The " + ProductBrandManager.ProductName + " Windows Service is not responding.";
                case 8011: return "The " + ProductBrandManager.ProductName + " Windows Service is not running.";
                case 8012: return "The " + ProductBrandManager.ProductName + " Windows Service may be busy and cannot communicate with the Management Console at this time. Please try again in after a few minutes.";
                // 8100 to 8111 are in neither SendLogTail nor GetMessageAction, so the latter
                // gives them LOG | REPORTERROR.
                case 8100: return "The application will now exit. The configuration file may have been corrupted. Please send an email to " + ProductBrandManager.SupportEmail + " for instructions on how to fix this problem.";
                // The leading "\r\n\t\n" separates this text from the rollback line it follows.
                case 8101: return "\r\n\t\nThe configuration file may have been corrupted during a shut down or reboot and was rolled back to the date and time shown above.\r\n\r\nAny changes to your backup setup since this date may have been lost, so please check your settings and folder selections again or send an email to " + ProductBrandManager.SupportEmail + " for assistance.";
                // 8102 to 8108 share one text. 8109 has no case and returns an empty string.
                case 8102: return "The application will now exit, but restarting " + ProductBrandManager.ProductName + " may resolve the problem. Please try again or send a bug report to help us fix this problem.";
                case 8103: return "The application will now exit, but restarting " + ProductBrandManager.ProductName + " may resolve the problem. Please try again or send a bug report to help us fix this problem.";
                case 8104: return "The application will now exit, but restarting " + ProductBrandManager.ProductName + " may resolve the problem. Please try again or send a bug report to help us fix this problem.";
                case 8105: return "The application will now exit, but restarting " + ProductBrandManager.ProductName + " may resolve the problem. Please try again or send a bug report to help us fix this problem.";
                case 8106: return "The application will now exit, but restarting " + ProductBrandManager.ProductName + " may resolve the problem. Please try again or send a bug report to help us fix this problem.";
                case 8107: return "The application will now exit, but restarting " + ProductBrandManager.ProductName + " may resolve the problem. Please try again or send a bug report to help us fix this problem.";
                case 8108: return "The application will now exit, but restarting " + ProductBrandManager.ProductName + " may resolve the problem. Please try again or send a bug report to help us fix this problem.";
                case 8110: return "Please ensure that the application is not already running under another user or restart the " + ProductBrandManager.ProductName + " Service from the Control Panel if this error persists.";
                case 8111: return "Please start the service manually from the Control Panel if this error persists.";

                //****************************************************
                // Miscellanious Errors
                //****************************************************
                case 9000: return "Cannot set backup drive settings because " + ProductBrandManager.ProductName + " is currently busy.";
                case 9001: return "Backup module does not exist.";
                case 9002: return ProductBrandManager.ProductName + " is currently busy.";
                case 9003: return "Backup module is currently disabled.";
                case 9004: return "Backup module is already enabled.";
                case 9005: return "Backup module is already disabled.";
                case 9006: return "Aborted.";
                case 9007: return "Batch operation not yet completed.";
                case 9008: return "Unknown operation.";
                // 9009 and 9021 return the same "Not implemented." text.
                case 9009: return "Not implemented.";

                case 9010: return "Application busy taking Windows Shadow Copy of your drive for the next backup.";
                case 9011: return "Cannot change backup drive settings because a module is about to start a backup or restore.";
                case 9012: return "A backup or restore operation is active.";
                case 9013: return "A backup or restore operation is already queued.";
                case 9014: return "Nothing pending for this backup module.";
                case 9015: return "Cannot restore at this time because " + ProductBrandManager.ProductName + " is perfoming one or more operations.";
                case 9016: return "Cannot restore at this time because an backup or restore operation is queued.";
                case 9017: return "Cannot remove special folder because it is currently enabled.";
                case 9018: return "Cannot rename special folder because it is currently enabled.";

                // 9024 to 9028 are busy states for rollback, special folders, schedule settings,
                // mirror sync and maintenance.
                case 9024: return ProductBrandManager.ProductName + " is busy rolling back your drive to the previous state after a failed backup.";
                case 9025: return "Cannot remove special folder because it is currently busy.";
                case 9026: return "Cannot update schedule settings because " + ProductBrandManager.ProductName + " is busy.";
                case 9027: return ProductBrandManager.ProductName + " is busy syncing your backup to the redundant mirror drive.";
                case 9028: return ProductBrandManager.ProductName + " is busy performing maintenance on your backup versions.";

                //****************************************************
                // New Fenriro stuff
                //****************************************************
                case 9019: return "Cannot find any special folder by this name.";
                case 9020: return "The name of the new special folder is already being used.";
                case 9021: return "Not implemented.";
                // 9022 and 9023 reject a rename where the new name equals the old one or already
                // exists.
                case 9022: return "Old and new names are identical.";
                case 9023: return "New name already exists.";

                //****************************************************
                // Diagnosis Messages
                //****************************************************
                case 9100: return "Wait for any ongoing operations to complete or abort any backup jobs.";
                // 9100 to 9128 are advice lines rather than descriptions. None has a case in
                // GetMessageAction or SendLogTail, so they get LOG | REPORTERROR and no log tail.
                case 9101: return "Try again or exit and restart " + ProductBrandManager.ProductName + " if the problem persists.";
                case 9102: return "Wait for the operation to complete or press abort.";
                case 9103: return "The operation was probably already completed when the command was sent.";
                case 9104: return "This instruction will have no effect.";
                case 9105: return "This instruction will have no effect.";
                // An empty text here gives the same result as an unknown code.
                case 9106: return "";
                case 9107: return "If you were adding removing or changing special folders, that operation needs to be saved or cancelled before sending this command.";
                case 9108: return "Please send a bug report to help us fix this.";
                case 9109: return "Please send a bug report to help us fix this.";
                case 9110: return ProductBrandManager.ProductName + " is busy preparing for the next backup. Please wait for the operation to complete. Once the backup starts, you may click the Abort button.";
                case 9111: return "Wait for any ongoing activity to complete, or click the Abort button.";
                case 9112: return "Wait for any ongoing activity to complete, or click the Abort button.";
                case 9113: return "A backup or restore is already queued and will start once any ongoing activity is complete.";
                case 9114: return "This instruction will have no effect.";
                case 9115: return "Please wait and try again later or abort any current activity and retry.";
                case 9116: return "Please wait for the backup to complete or cancel the queue for this backup module.";
                case 9117: return "Abort any current activity and try again.";
                case 9118: return "Abort any current activity and try again.";
                // 9124 to 9128 appear before 9119 to 9123. Order has no effect in a switch.
                case 9124: return "Please wait for current activity to complete.";
                case 9125: return "Please wait for current activity to complete.";
                case 9126: return "Please wait for current activity to complete.";
                case 9127: return "Please wait for current activity to complete.";
                case 9128: return "Please wait for current activity to complete.";

                case 9119: return "Try again or exit and restart " + ProductBrandManager.ProductName + " if the problem persists.";
                case 9120: return "Specify a different name for the new backup module(s).";
                case 9121: return "Please send a bug report to help us fix this.";
                case 9122: return "Choose a different name for this backup module.";
                case 9123: return "Choose a different name for this backup module.";

                // 9200 to 9202 return a title string, not a message body.
                case 9200: return ProductBrandManager.ProductName + " Message";
                case 9201: return ProductBrandManager.ProductName + " Message";
                case 9202: return ProductBrandManager.ProductName + " Message";

                // 9300 to 9302 and the 10001 to 15009 blocks reserve numbers with empty text.
                // Callers cannot tell them apart from unknown codes.
                case 9300: return "";
                case 9301: return "";
                case 9302: return "";

                // 9400 to 9403 and 9407 alternate between "cannot process the command" and "cannot
                // write your configuration". 9404 to 9406 have no case.
                case 9400: return ProductBrandManager.ProductName + " cannot process the command at this time.";
                case 9401: return ProductBrandManager.ProductName + " cannot write your configuration to disk.";
                case 9402: return ProductBrandManager.ProductName + " cannot process the command at this time.";
                case 9403: return ProductBrandManager.ProductName + " cannot write your configuration to disk.";
                case 9407: return ProductBrandManager.ProductName + " cannot process the command at this time.";

                // 9500 to 9503 and 9507 share one text. 9504 to 9506 return an empty string.
                case 9500: return "Try again or exit and restart " + ProductBrandManager.ProductName + " if the problem persists.";
                case 9501: return "Try again or exit and restart " + ProductBrandManager.ProductName + " if the problem persists.";
                case 9502: return "Try again or exit and restart " + ProductBrandManager.ProductName + " if the problem persists.";
                case 9503: return "Try again or exit and restart " + ProductBrandManager.ProductName + " if the problem persists.";
                case 9507: return "Try again or exit and restart " + ProductBrandManager.ProductName + " if the problem persists.";

                case 9600: return ProductBrandManager.ProductName + " is busy and may not be responsive for a few seconds.";
                case 9601: return ProductBrandManager.ProductName + " is busy and may not be responsive for a few seconds.";
                case 9602: return ProductBrandManager.ProductName + " is busy and may not be responsive for a few seconds.";
                case 9603: return ProductBrandManager.ProductName + " is busy and may not be responsive for a few seconds.";
                // 9604, 9605 and 9611 use the short busy text, and 9600 to 9603 the longer one.
                case 9604: return ProductBrandManager.ProductName + " is busy...";
                case 9605: return ProductBrandManager.ProductName + " is busy...";

                // 9606 and 9609 have no case and return an empty string.
                case 9607: return ProductBrandManager.ProductName + " cannot start up your configuration.";
                case 9608: return "Invalid Path.";
                case 9610: return ProductBrandManager.ProductName + " has encountered an error.";

                case 9611: return ProductBrandManager.ProductName + " is busy...";

                // 9700 to 9703 share one text. 9706 and 9709 have no case in this run.
                case 9700: return "If your command has no effect, please try again.";
                case 9701: return "If your command has no effect, please try again.";
                case 9702: return "If your command has no effect, please try again.";
                case 9703: return "If your command has no effect, please try again.";
                case 9704: return "Please wait for the current file to finish copying. The backup will then be aborted.";
                case 9705: return ProductBrandManager.ProductName + " will try to abort the current operation again shortly. You may try clicking the Abort button again in a few moments.";
                case 9707: return "This may be due to one or more selected folders being invalid. Please try again or exit and restart " + ProductBrandManager.ProductName + " if problem persists.";
                case 9708: return "The backup folder cannot be found on your computer.";
                case 9710: return "Please restart " + ProductBrandManager.ProductName + ".";
                // 9711 repeats 9705 word for word.
                case 9711: return ProductBrandManager.ProductName + " will try to abort the current operation again shortly. You may try clicking the Abort button again in a few moments.";

                // 9800, 9805 and 9806 share one text, and 9801 is the file version of it.
                case 9800: return "Cannot completely remove this folder from the backup.";
                case 9801: return "Cannot completely remove this file from the backup.";
                case 9802: return ProductBrandManager.ProductName + " is currently busy.";
                // 9803 and 9804 report partial success: the item was removed but the exclusion
                // rule was not added.
                case 9803: return "The folder has been removed from the backup, but " + ProductBrandManager.ProductName + " failed to add the new exclusion rule.";
                case 9804: return "The file has been removed from the backup, but " + ProductBrandManager.ProductName + " to add the new exclusion rule.";
                case 9805: return "Cannot completely remove this folder from the backup.";
                case 9806: return "Cannot completely remove this folder from the backup.";

                // 9900, 9901, 9905 and 9906 use a fixed support address instead of
                // ProductBrandManager.SupportEmail, so these texts do not change with branding.
                case 9900: return "Please try again or contact support@backupvendor.example";
                case 9901: return "Please try again or contact support@backupvendor.example";
                case 9902: return "Please try again later.";

                // 9903 and 9904 ask the user to exclude the item by hand, the folder case and the
                // file case respectively.
                case 9903: return "Please exclude the folder manually from the treeview.";
                case 9904: return "Please exclude the file manually from the treeview.";
                case 9905: return "Please try again or contact support@backupvendor.example";
                case 9906: return "Please try again or contact support@backupvendor.example";

                //****************************************************
                // Dialog and UI Title Strings
                //****************************************************
                case 10000: return ProductBrandManager.ProductName;
                case 10001: return "";
                case 10002: return "";
                case 10003: return "";
                case 10004: return "";
                case 10005: return "";
                case 10006: return "";
                case 10007: return "";
                case 10008: return "";
                case 10009: return "";

                //****************************************************
                // Dialog button Strings
                //****************************************************
                case 11000: return "";
                case 11001: return "";
                case 11002: return "";
                case 11003: return "";
                case 11004: return "";
                case 11005: return "";
                case 11006: return "";
                case 11007: return "";
                case 11008: return "";
                case 11009: return "";

                //****************************************************
                // Dialog Messages
                //****************************************************
                case 12000: return "";
                case 12001: return "";
                case 12002: return "";
                case 12003: return "";
                case 12004: return "";
                case 12005: return "";
                case 12006: return "";
                case 12007: return "";
                case 12008: return "";
                case 12009: return "";

                //****************************************************
                // Computer Label Strings
                //****************************************************
                case 13000: return "";
                case 13001: return "";
                case 13002: return "";
                case 13003: return "";
                case 13004: return "";
                case 13005: return "";
                case 13006: return "";
                case 13007: return "";
                case 13008: return "";
                case 13009: return "";

                //****************************************************
                // Tree View Labels Strings
                //****************************************************
                case 14000: return "";
                case 14001: return "";
                case 14002: return "";
                case 14003: return "";
                case 14004: return "";
                case 14005: return "";
                case 14006: return "";
                case 14007: return "";
                case 14008: return "";
                case 14009: return "";

                //****************************************************
                // Restore List Labels Strings
                //****************************************************
                case 15000: return "";
                case 15001: return "";
                case 15002: return "";
                case 15003: return "";
                case 15004: return "";
                case 15005: return "";
                case 15006: return "";
                case 15007: return "";
                case 15008: return "";
                // 15009 is the highest code with a case, so every larger number goes to the
                // default.
                case 15009: return "";

                default:
                    // An unknown code gives an empty string. Callers should check for empty text
                    // before showing a dialog.
                    return "";
            }
        }

        /// <summary>
        /// Explanation for one file warning code. It holds a title, detail, suggested solution and
        /// a knowledge base address.
        /// </summary>
        public class ErrorDetails
        {
            /// <summary>
            /// These are public fields, not properties, so callers assign them directly.
            /// TranslateFileWarning sets all four in every case.
            /// </summary>
            public string ErrorTitle;
            public string Detail;
            public string Solution;
            /// <summary>
            /// TranslateFileWarning sets this to an empty string in every case, so a caller that
            /// shows a link must check for empty text first.
            /// </summary>
            public string Knowledgebase_URL;

            /// <summary>
            /// Every field starts as an empty string, so callers never see null, even for fields a
            /// case leaves unset.
            /// </summary>
            public ErrorDetails()
            {
                this.ErrorTitle = "";
                this.Detail = "";
                this.Solution = "";
                this.Knowledgebase_URL = "";
            }
        }
        /// <summary>
        /// This method delivers the explanatory text and KB Url for a given file warning code
        /// </summary>
        /// <param name="ErrorCode">The file warning code</param>
        /// <returns>Structure containing error detail</returns>
        public static ErrorDetails TranslateFileWarning(int ErrorCode)
        {
            // A new instance is built on each call, so callers may change the result without
            // affecting later lookups.
            ErrorDetails TranslatedError = new ErrorDetails();

            // The comment above each case gives an engine code of its own, which often differs
            // from the case value. The case value is what is matched.
            switch (ErrorCode)
            {
                // Cannot delete file that's excluded
                case 500:
                    // 500 and 501 say the file cannot be moved. The title still reads "Cannot
                    // delete file."
                    TranslatedError.ErrorTitle = "Cannot delete file.";
                    // Detail reads ProductBrandManager.ProductName, and Solution reads
                    // SupportEmail, when this call runs.
                    TranslatedError.Detail = "The file matches a pattern was excluded from the backup, but  " + ProductBrandManager.ProductName + " cannot move the file on the backup.";
                    TranslatedError.Solution = "Please check the security permissions on this file for the logged in user and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    // This repeats the value the constructor already set, so removing these
                    // assignments would not change the result.
                    TranslatedError.Knowledgebase_URL = "";
                    // C# requires break here, because a case section that reaches the next label
                    // does not compile.
                    break;

                // Cannot delete file in an excluded folder
                case 501:
                    TranslatedError.ErrorTitle = "Cannot delete file.";
                    TranslatedError.Detail = "The file is part of a folder that was excluded from the backup, but " + ProductBrandManager.ProductName + " cannot move the file on the backup drive.";
                    TranslatedError.Solution = "Please check the security permissions on this file for the logged in user and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot create directory error 592 (S >> B)
                case 502:
                    TranslatedError.ErrorTitle = "Cannot create directory.";
                    // 502, 508 and 515 return the same create-directory result.
                    TranslatedError.Detail = ProductBrandManager.ProductName + " cannot create the directory on the backup drive.";
                    TranslatedError.Solution = "Please check the security permissions for the parent folder for the logged in user. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file, path too long error 509 (S >> B)
                case 503:
                    TranslatedError.ErrorTitle = "Cannot copy the file because the path is too long.";
                    // The 260 characters refers to the Windows path length limit. The text says
                    // the path must be shorter than that.
                    TranslatedError.Detail = "The file cannot be copied from the source folder to the backup because one or both of the files exceed the maximum path length which must be less than 260 characters. This is a limitation that the Windows operating system encforces on some file systems.";
                    // 503, 509 and 516 share this whole result. 534 uses the same title with a
                    // different Detail.
                    TranslatedError.Solution = "Please rename the original file in order to shorten the path. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 505 (S >> B)
                case 504:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    // 504, 505, 510, 511, 517 to 519 and 524 to 533 all return the identical
                    // copy-failure result.
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    // The Solution mentions open or locked files only for the case where VSS is
                    // disabled in Advanced Settings.
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 505 (S >> B)
                case 505:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy folder error 533 (S >> B)
                case 506:
                    TranslatedError.ErrorTitle = "Cannot copy folder to backup drive.";
                    // 506 and 512 share this access-denied result, and 507 and 513 share the
                    // general copy-folder result.
                    TranslatedError.Detail = "Access to the source or destination folder is denied.";
                    TranslatedError.Solution = "Please check the security permissions for the logged in user on these folders and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Copy folder error case 529 (S >> B)
                case 507:
                    TranslatedError.ErrorTitle = "Cannot copy folder to backup drive.";
                    TranslatedError.Detail = "An error occurred when attempting to copy the source folder to the backup destination.";
                    TranslatedError.Solution = "Please make sure the folder is accessible and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot create directory error 598 (S >> B)
                case 508:
                    TranslatedError.ErrorTitle = "Cannot create directory.";
                    TranslatedError.Detail = ProductBrandManager.ProductName + " cannot create the directory on the backup drive.";
                    TranslatedError.Solution = "Please check the security permissions for the parent folder for the logged in user. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file, path too long error 515 (S >> B)
                case 509:
                    TranslatedError.ErrorTitle = "Cannot copy the file because the path is too long.";
                    TranslatedError.Detail = "The file cannot be copied from the source folder to the backup because one or both of the files exceed the maximum path length which must be less than 260 characters. This is a limitation that the Windows operating system encforces on some file systems.";
                    TranslatedError.Solution = "Please rename the original file in order to shorten the path. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 526 (S >> B)
                case 510:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 527 (S >> B)
                case 511:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy folder error 540 (S >> B)
                case 512:
                    TranslatedError.ErrorTitle = "Cannot copy folder to backup drive.";
                    TranslatedError.Detail = "Access to the source or destination folder is denied.";
                    TranslatedError.Solution = "Please check the security permissions for the logged in user on these folders and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Copy folder error case 536 (S >> B)
                case 513:
                    TranslatedError.ErrorTitle = "Cannot copy folder to backup drive.";
                    TranslatedError.Detail = "An error occurred when attempting to copy the source folder to the backup destination.";
                    TranslatedError.Solution = "Please make sure the folder is accessible and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // First backup error
                case 514:
                    TranslatedError.ErrorTitle = "Cannot complete first backup.";
                    // 514 is the only first-backup case, and its Solution offers nothing beyond
                    // contacting support.
                    TranslatedError.Detail = "An error occurred that prevented the first backup from completing.";
                    TranslatedError.Solution = "If the error persists please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot create directory error 516 (S >> B)
                case 515:
                    TranslatedError.ErrorTitle = "Cannot create directory.";
                    TranslatedError.Detail = ProductBrandManager.ProductName + " cannot create the directory on the backup drive.";
                    TranslatedError.Solution = "Please check the security permissions for the parent folder for the logged in user. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file, path too long error 518 (S >> B)
                case 516:
                    TranslatedError.ErrorTitle = "Cannot copy the file because the path is too long.";
                    TranslatedError.Detail = "The file cannot be copied from the source folder to the backup because one or both of the files exceed the maximum path length which must be less than 260 characters. This is a limitation that the Windows operating system encforces on some file systems.";
                    TranslatedError.Solution = "Please rename the original file in order to shorten the path. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 521 (S >> B)
                case 517:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 522 (S >> B)
                case 518:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 523 (S >> B)
                case 519:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot delete directory error 594 (S >> B)
                case 520:
                    TranslatedError.ErrorTitle = "Cannot delete directory.";
                    // 520 is the only directory-delete case. Its Solution says the directory may
                    // be deleted by hand.
                    TranslatedError.Detail = ProductBrandManager.ProductName + " cannot delete the directory or part of its contents.";
                    TranslatedError.Solution = "One or more files in the directory may not be accessible and cannot be deleted. The directory may be deleted manually in order to fix this error. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot delete file
                case 591:
                    // 591 is placed among the 520s but matches only the value 591.
                    TranslatedError.ErrorTitle = "Cannot delete file.";
                    // 591, 521 and 522 return the same result for a file that was deleted at the
                    // source.
                    TranslatedError.Detail = "The file was deleted from the source folders, but " + ProductBrandManager.ProductName + " cannot move the file on the backup.";
                    TranslatedError.Solution = "Please check the security permissions on this file for the logged in user and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot delete file error 577 (S >> B)
                case 521:
                    TranslatedError.ErrorTitle = "Cannot delete file.";
                    TranslatedError.Detail = "The file was deleted from the source folders, but " + ProductBrandManager.ProductName + " cannot move the file on the backup.";
                    TranslatedError.Solution = "Please check the security permissions on this file for the logged in user and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot delete file error 578 (S >> B)
                case 522:
                    TranslatedError.ErrorTitle = "Cannot delete file.";
                    TranslatedError.Detail = "The file was deleted from the source folders, but " + ProductBrandManager.ProductName + " cannot move the file on the backup.";
                    TranslatedError.Solution = "Please check the security permissions on this file for the logged in user and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot rename folder error 579 (S >> B)
                case 523:
                    TranslatedError.ErrorTitle = "Cannot rename folder.";
                    // 523 is the only rename case. It suggests retrying before checking
                    // permissions on the backup drive.
                    TranslatedError.Detail = "The folder was renamed on the source but cannot be renamed on the backup destination.";
                    TranslatedError.Solution = "Please try the backup again. If the error persists, check the folder permissions on the backup drive. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 580 (S >> B)
                case 524:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 583 (S >> B)
                case 525:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 584  (S >> B)
                case 526:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 585 (S >> B)
                case 527:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 538 (S >> B)
                case 528:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 588 (S >> B)
                case 529:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 589 (S >> B)
                case 530:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 599 (S >> B)
                case 531:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;
						
				// 532 and 533 return the same result as 531.
				case 532:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;
				
				case 533:
                    TranslatedError.ErrorTitle = "Cannot copy the file to the backup drive.";
                    TranslatedError.Detail = "The file cannot be copied from the source to the destination path.";
                    TranslatedError.Solution = "Please make sure the file is accessible, has the right security permissions. If VSS (Shadow Copy) is disabled in the Advanced Settings view, please ensure the file is not currently open or locked. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file, path too long error 549 (S >> B)
                case 534:
                    TranslatedError.ErrorTitle = "Cannot copy the file because the path is too long.";
                    // The Detail for 534 speaks of the file name rather than "one or both of the
                    // files", and of copying or moving rather than copying alone.
                    TranslatedError.Detail = "The file cannot be copied or moved because the file name exceeds the maximum path length which must be less than 260 characters. This is a limitation that the Windows operating system encforces on some file systems.";
                    TranslatedError.Solution = "Please rename the original file in order to shorten the path. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Access to the file denied
                case 535:
                    // The title speaks of a folder, while the detail and solution speak of a file.
                    TranslatedError.ErrorTitle = "Cannot copy folder to backup drive.";
                    TranslatedError.Detail = "Access to the file is denied.";
                    TranslatedError.Solution = "Please check the security permissions for the logged in user on this file and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot move or copy file
                case 536:
                    TranslatedError.ErrorTitle = "Cannot move or copy file.";
                    // 536 and 542 return identical results.
                    TranslatedError.Detail = "An error occurred when attempting to move or copy the file.";
                    TranslatedError.Solution = "Please make sure the file is accessible and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot copy file error 537 (S >> B)
                case 537:
                    TranslatedError.ErrorTitle = "Cannot copy file to the backup drive.";
                    // 537 is the only case about illegal characters in a name. Compare
                    // TranslateError 4500 and 4501.
                    TranslatedError.Detail = "The file name may contain one or more illegal characters and cannot be copied.";
                    TranslatedError.Solution = "Please rename the file and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // List entry error 541 (S - main app)
                case 538:
                    TranslatedError.ErrorTitle = "Cannot add file to changes list.";
                    // 538 to 541 return one identical result for a file that could not be added to
                    // the changes list.
                    TranslatedError.Detail = "The file was detected as new or changed, but an error occurred when adding the file to the list of changes to back up.";
                    TranslatedError.Solution = "This could be caused by errors or illegal characters in the file name. Please try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // List entry error 542 (S - main app)
                case 539:
                    TranslatedError.ErrorTitle = "Cannot add file to changes list.";
                    TranslatedError.Detail = "The file was detected as new or changed, but an error occurred when adding the file to the list of changes to back up.";
                    TranslatedError.Solution = "This could be caused by errors or illegal characters in the file name. Please try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // List entry error 543 (S - main app)
                case 540:
                    TranslatedError.ErrorTitle = "Cannot add file to changes list.";
                    TranslatedError.Detail = "The file was detected as new or changed, but an error occurred when adding the file to the list of changes to back up.";
                    TranslatedError.Solution = "This could be caused by errors or illegal characters in the file name. Please try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // List entry error 544 (S - main app)
                case 541:
                    TranslatedError.ErrorTitle = "Cannot add file to changes list.";
                    TranslatedError.Detail = "The file was detected as new or changed, but an error occurred when adding the file to the list of changes to back up.";
                    TranslatedError.Solution = "This could be caused by errors or illegal characters in the file name. Please try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot move or copy file
                case 542:
                    TranslatedError.ErrorTitle = "Cannot move or copy file.";
                    TranslatedError.Detail = "An error occurred when attempting to move or copy the file.";
                    TranslatedError.Solution = "Please make sure the file is accessible and try again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 552 (VSM)
                case 600:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    // 600 to 609 differ only in the last sentence of Detail. Some say the backup
                    // was aborted, others that older versions may not be accessible.
                    TranslatedError.Detail = "The metadata information for this folder could not be saved on the backup drive. The backup was aborted for safety.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 553 (VSM)
                case 601:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    // 601, 605 and 606 end with the older-versions sentence. 600, 602 to 604, 607,
                    // 608 and 609 end with the aborted sentence.
                    TranslatedError.Detail = "The metadata information for this folder could not be saved on the backup drive. Older versions of this folder may not be accessible.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 554 (VSM)
                case 602:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    TranslatedError.Detail = "The metadata information for this folder could not be saved on the backup drive. The backup was aborted for safety.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 555 (VSM)
                case 603:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    TranslatedError.Detail = "The metadata information for this folder could not be saved on the backup drive. The backup was aborted for safety.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 556 (VSM)
                case 604:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    TranslatedError.Detail = "The metadata information for this folder could not be saved on the backup drive. The backup was aborted for safety.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 471 (VSM)
                case 605:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    TranslatedError.Detail = "The metadata information for this folder could not be saved on the backup drive. Older versions of this folder may not be accessible.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 472 (VSM)
                case 606:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    TranslatedError.Detail = "The metadata information for this folder could not be saved on the backup drive. Older versions of this folder may not be accessible.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 473 (VSM)
                case 607:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    TranslatedError.Detail = "The metadata information for this folder could not be saved on the backup drive. The backup was aborted for safety.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 474 (VSM)
                case 608:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    // 608 says the data could not be purged rather than saved. The title is the
                    // same as the rest of the 600s.
                    TranslatedError.Detail = "The metadata information for this folder could not be purged on the backup drive. The backup was aborted for safety.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // VSM Save time out 475 (VSM)
                case 609:
                    TranslatedError.ErrorTitle = "Error while saving version information.";
                    TranslatedError.Detail = "The metadata information for this folder could not be saved on the backup drive. The backup was aborted for safety.";
                    TranslatedError.Solution = "Please make sure the path is accessible and try the backup again. For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Cannot delete because not empty in history folder 0006 (Main app)
                case 774:
                    // 774 to 776 concern moving files from the latest backup folder into history.
                    // The only solution given is contacting support.
                    TranslatedError.ErrorTitle = "Folder to be deleted is not empty.";
                    TranslatedError.Detail = "Some or all files within this folder could not be moved to the backup history from your latest backup folder.";
                    TranslatedError.Solution = "Please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // File verification after copying 7 (Main app)
                case 775:
                    // 775 and 776 return the same verification-failed result.
                    TranslatedError.ErrorTitle = "File verification failed.";
                    TranslatedError.Detail = "This file cannot be moved from your latest backup folder to the backup history.";
                    TranslatedError.Solution = "Please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // File verification after copying 8 (Main app)
                case 776:
                    TranslatedError.ErrorTitle = "File verification failed.";
                    TranslatedError.Detail = "This file cannot be moved from your latest backup folder to the backup history.";
                    TranslatedError.Solution = "Please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;

                // Any code not listed, including numbers outside these ranges, gets this general
                // text rather than an empty result.
                default:
                    TranslatedError.ErrorTitle = "An error was encountered during the backup.";
                    // For example, TranslateFileWarning(543) matches no case and returns this
                    // general title and detail, with the SupportEmail solution.
                    TranslatedError.Detail = "On or more files could not be successfully backed up or versioned";
                    TranslatedError.Solution = "For more information, please contact support on " + ProductBrandManager.SupportEmail;
                    TranslatedError.Knowledgebase_URL = "";
                    break;
            }

            // Never null. Knowledgebase_URL is empty for every code.
            return TranslatedError;
        }
        #endregion
    }
}
