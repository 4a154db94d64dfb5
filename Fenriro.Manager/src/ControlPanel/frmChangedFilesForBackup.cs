/*
 * Shows the files recorded in one backup snapshot's log and marks each row as backed up or not
 * backed up. The constructor stores the snapshot and calls LoadChangedFiles, which first fills
 * errorDictionary from the snapshot's error document, then reads the log document, drops hidden or
 * temporary entries unless the user asked to see them, sorts the rest and passes each to AddChange
 * to build a ListView row. AddChange looks up each row's path in errorDictionary to choose its
 * status, so the dictionary must be filled before any row is added. UpdateWarnings swaps the list
 * for the "no changes" panel when nothing is listed and nothing was hidden, and the double-click
 * and context-menu handlers act on the selected row's Tag path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Fenriro.Common;
using Fenriro.UICommon;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// Changed Files For Backup
    /// </summary>
    public partial class frmChangedFilesForBackup : Form
    {
        //--------------------------------------------------
        // Members
        //-------------------------------------------------

        private bool showHiddenTemporaryFiles = false;
        /// <summary>
        /// Counts the entries hidden in the last load and is reset to 0 each time the log loads. An
        /// entry is counted once per test it matches, so a file with the Hidden attribute that also
        /// matches two expressions adds 3.
        /// </summary>
        private int hiddenTemporyFilesCount;

        /// <summary>
        /// Maps a path to the first error recorded for it. AddChange reads it to mark failed rows,
        /// so it is rebuilt at the start of every load.
        /// </summary>
        private Dictionary<string, XMLError> errorDictionary = new Dictionary<string, XMLError>();

        private XMLResults Snapshot;

        /// <summary>
        /// Snapshot must not be null, because LoadChangedFiles reads it right away.
        /// </summary>
        public frmChangedFilesForBackup(XMLResults Snapshot)
        {
            // Must run before LoadChangedFiles, which fills controls created here.
            InitializeComponent();

            this.Icon = ProductBrandManager.ProductIcon;
            this.Snapshot = Snapshot;
            LoadChangedFiles();
        }


        /// <summary>
        /// May run more than once, because the show-hidden button reloads, so the list and error
        /// cache are cleared at the start of each pass.
        /// </summary>
        private void LoadChangedFiles()
        {
            lstChanges.Items.Clear();

            // Header shows the long date plus short time of the snapshot.
            lblTimeStamp.Text = Snapshot.SnapshotTime.ToLongDateString() + " " + Snapshot.SnapshotTime.ToShortTimeString();

            //List the errors
            try
            {
                //Clear cache
                errorDictionary.Clear();

                var xmlErrors = new Fenriro.Common.XMLErrors();
                // Errors are read only when the document loads with Success, and any exception
                // while reading them is swallowed. In that case the cache may be empty or
                // part-filled, and the affected rows show as successful.
                if (XMLErrorsFile.GetDocument(ref xmlErrors, Snapshot.ModuleName, Snapshot.SnapshotTime) == Definitions.ReturnResult.Success)
                {
                    foreach (Fenriro.Common.XMLError sessionError in xmlErrors.SnapshotErrors)
                    {
                        // Errors with an empty Path are skipped and never mark a row.
                        if (sessionError.Path != "")
                        {
                            // Check if there is a source path e.g. for selective restore
                            string path = sessionError.Path;
                            try
                            {
                                // The key is chosen in this order: SourcePath when set, else the
                                // text before the first '|', else Path.
                                if (sessionError.SourcePath != "")
                                {
                                    path = sessionError.SourcePath;
                                }
                                else if (sessionError.Path.Contains("|"))
                                {
                                    // For example, "C:\a\b.txt|x" gives the key "C:\a\b.txt".
                                    var items = sessionError.Path.Split('|');

                                    if (items.Length >= 2)
                                    {
                                        path = items[0];
                                    }
                                }
                            }
                            catch { }

                            //-- Insert only when required (this can be a very big dictionary)
                            if (!errorDictionary.ContainsKey(path))
                            {
                                // Only the first error for a path is kept, and later duplicates
                                // are ignored.
                                errorDictionary.Add(path, sessionError);
                            }
                        }
                    }

                }
            }
            catch { }

            var xmlLog = new Fenriro.Common.XMLLog();
            // If the log fails to load, no rows are added and UpdateWarnings decides alone whether
            // the "no changes" panel appears.
            if (XMLLogFile.GetDocument(ref xmlLog, Snapshot.ModuleName, Snapshot.SnapshotTime) == Definitions.ReturnResult.Success)
            {
                bool specFolder = false;
                bool alternate = false;

                //Show files/changes
                splMain.Panel1Collapsed = true;
                // The list is shown and the error panel collapsed. UpdateWarnings may reverse this
                // later.
                splMain.Panel2Collapsed = false;

                hiddenTemporyFilesCount = 0;
                var LogEntries = new List<XMLLogEntry>();

                //--------------------------------------------------
                // Start looping through log entries
                //-------------------------------------------------
                foreach (XMLLogEntry logEntry in xmlLog.LogEntries)
                {
                    // When showHiddenTemporaryFiles is true, every entry is kept and the count
                    // stays 0, so the hidden-changes toolbar disappears after a reload.
                    bool isHidden = false;

                    if (!this.showHiddenTemporaryFiles)
                    {
                        #region Check if the file is hidden or temporary
                        string uncPath = logEntry.FileName;

                        // Takes the last path segment for the regex test. "C:\docs\sub\" loses its
                        // trailing backslash and becomes "sub", while "C:\a.txt" becomes "a.txt".
                        // A name with no backslash stays whole because LastIndexOf returns -1.
                        string filename = uncPath;
                        if (filename.EndsWith(@"\")) filename = filename.Substring(0, filename.LastIndexOf(@"\"));
                        filename = filename.Substring(filename.LastIndexOf(@"\") + 1);

                        // File.Exists is false for folders, so folders can only be hidden by the
                        // expressions. File-system errors here are swallowed.
                        try
                        {
                            // Check file attribute
                            if (System.IO.File.Exists(uncPath) && (System.IO.File.GetAttributes(uncPath) & FileAttributes.Hidden) == FileAttributes.Hidden)
                            {
                                hiddenTemporyFilesCount++;
                                isHidden = true;
                            }

                        }
                        catch { }

                        try
                        {
                            // Check reg-exp
                            foreach (var regExpression in UISystemController.HiddenFilesRegularExpressions)
                            {
                                // The loop has no break, so each matching expression adds to the
                                // count again.
                                if (regExpression.IsMatch(filename))
                                {
                                    hiddenTemporyFilesCount++;
                                    isHidden = true;
                                }
                            }
                        }
                        catch { }

                        #endregion
                    }

                    if (!isHidden)
                    {
                        //Add in spec module change
                        logEntry.ModuleName = Snapshot.moduleName;

                        LogEntries.Add(logEntry);
                    }
                }

                // Uses XMLLogEntry's default comparison to order the rows.
                LogEntries.Sort();

                // Both controls are reset before the check, so a reload with nothing hidden
                // removes the toolbar.
                btnShowHiddenChanges.Visible = false;
                tlsMoreOptions.Visible = false;

                if (hiddenTemporyFilesCount > 0)
                {
                    btnShowHiddenChanges.Visible = true;
                    tlsMoreOptions.Visible = true;
                    btnShowHiddenChanges.Text = string.Format("Show {0} hidden change(s)...", hiddenTemporyFilesCount);
                }

                try
                {
                    //Add in changed files
                    lstChanges.Items.Clear();

                    foreach (XMLLogEntry le in LogEntries)
                    {
                        bool renamedFolder = false;
                        try
                        {
                            //--------------------------------------------------
                            // Add a change
                            //-------------------------------------------------

                            alternate = !alternate;

                            bool bIsFolder = false;
                            // The entry counts as a folder when either its name or its renamed
                            // name ends with a backslash.
                            if (le.FileName.EndsWith(@"\") || le.Renamed.EndsWith(@"\"))
                            {
                                bIsFolder = true;
                            }

                            // FileName is passed both as the display name and as Path, so the
                            // error lookup and the row's Tag both use the log's FileName.
                            AddChange(le.ModuleName, false, le.DateTime, le.ChangeType, le.FileName, bIsFolder, le.FileName, alternate, out renamedFolder);

                            if (renamedFolder)
                            {
                                specFolder = true;
                            }

                        }
                        catch (Exception e)
                        {
                            UILogProvider.WriteToLog("ChangesControl - Cannot list change entry - Exception: " + e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    UILogProvider.WriteToLog("ChangesControl - Cannot set templates - Exception: " + e.Message);
                }

                //Auto-size columns
                lstChanges.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.ColumnContent);
                // Columns 1 (message) and 3 (module) are sized to their content.
                lstChanges.AutoResizeColumn(3, ColumnHeaderAutoResizeStyle.ColumnContent);

                // Set when any row has a module other than "Main Module". The module column is
                // then moved first; otherwise each row is indented by one.
                if (specFolder)
                {
                    lstChanges.Columns[3].DisplayIndex = 0;
                }
                else
                {
                    foreach (ListViewItem lvi in lstChanges.Items)
                    {
                        lvi.IndentCount = 1;
                    }
                }
            }
            UpdateWarnings();
        }

        /// <summary>
        /// UpdateWarnings
        /// </summary>
        public void UpdateWarnings()
        {
            // Shows the error panel only when nothing is listed and nothing was hidden. This
            // method never hides the panel, but a later successful load collapses it again.
            if (lstChanges.Items.Count == 0 &&
                 this.hiddenTemporyFilesCount == 0)
            {
                pnlError.Visible = true;
                splMain.Panel1Collapsed = false;
                splMain.Panel2Collapsed = true;
            }

        }

        /// <summary>
        /// AddChange
        /// </summary>
        public ListViewItem AddChange(string ModuleName, bool PendingBackup, DateTime TimeStamp, string Action, string FileName, bool Folder, string Path, bool alternate, out bool specFolder)
        {
            // Set to true only when the module column is added to this row.
            specFolder = false;
            string act = "";
            string timeStampFriendly = "";

            // Example: an entry from two days before today at 14:05 gives "2 Days Ago at 14:05".
            // DateTime.MinValue gives "Unknown Time", and anything older than three days gives the
            // long date.
            if (TimeStamp == DateTime.MinValue)
            {
                timeStampFriendly = "Unknown Time";
            }
            else if (TimeStamp.Date == DateTime.Today) timeStampFriendly = "Today at " + TimeStamp.ToString("HH:mm");
            else if (TimeStamp.Date == DateTime.Today.AddDays(-1)) timeStampFriendly = "Yesterday at " + TimeStamp.ToString("HH:mm");
            else if (TimeStamp.Date == DateTime.Today.AddDays(-2)) timeStampFriendly = "2 Days Ago at " + TimeStamp.ToString("HH:mm");
            else if (TimeStamp.Date == DateTime.Today.AddDays(-3)) timeStampFriendly = "3 Days Ago at " + TimeStamp.ToString("HH:mm");
            else timeStampFriendly = TimeStamp.ToLongDateString() + " at " + TimeStamp.ToString("HH:mm");


            // Maps the three "TVO: " codes case-insensitively. Any other action, such as
            // "Changed", is shown as it is.
            switch (Action.ToUpper())
            {
                case "TVO: ADD":
                    Action = "Added";
                    break;
                case "TVO: DELETE":
                    Action = "Removed";
                    break;
                case "TVO: EXCLUDE":
                    Action = "Excluded";
                    break;
            }

            string fileType = "";
            // Folders get " the folder". Other items get " the file" unless the action is
            // "Deleted", which gets no noun.
            if (Folder) fileType = " the folder";
            else if (Action.ToUpper() != "DELETED") fileType = " the file";
            else fileType = "";

            // Example: action "TVO: ADD" on the file "C:\a.txt" gives "You added the file
            // 'C:\a.txt'."
            string rdString = string.Format("You {2}{0} '{1}'.", fileType, FileName, Action.ToLower());
            act = Action;

            // Starts with image 0, the blank icon, until an error or action icon replaces it
            // below.
            ListViewItem item = lstChanges.Items.Add(timeStampFriendly, 0);
            // The Tag holds the path that the exclude menu item and its Opening check read.
            item.Tag = Path;

            // Turned off so each sub-item's own colors take effect.
            item.UseItemStyleForSubItems = false;
            item.SubItems.Add(rdString);

            // Status order: pending first, then an error recorded for Path, otherwise success.
            if (PendingBackup)
            {
                item.ForeColor = Color.DimGray;
                var subItem = item.SubItems.Add("Pending Backup");
                subItem.ForeColor = Color.DimGray;
            }
            else if (errorDictionary.ContainsKey(Path))
            {
                //Error
                item.ForeColor = Color.Red;
                // Image 5 marks error rows. The double-click handler and the action-icon step
                // below both test for it.
                item.ImageIndex = 5;
                var subItem = item.SubItems.Add("Not Backed Up (Double-Click to View Errors)");
                subItem.ForeColor = Color.DimGray;
            }
            else
            {
                item.ForeColor = Color.Green;
                var subItem = item.SubItems.Add("Backup Successful");
                subItem.ForeColor = Color.DimGray;
            }

            // The fourth cell is added only for other modules, so a row has three or four cells.
            if (ModuleName != "Main Module")
            {
                var subItem = item.SubItems.Add(ModuleName);
                subItem.BackColor = Color.SteelBlue;
                subItem.ForeColor = Color.AliceBlue;

                specFolder = true;
            }

            // Only the first three cells are shaded, so the module cell keeps its SteelBlue color.
            if (alternate)
            {
                item.BackColor = Color.AliceBlue;
                item.SubItems[0].BackColor = Color.AliceBlue;
                item.SubItems[1].BackColor = Color.AliceBlue;
                item.SubItems[2].BackColor = Color.AliceBlue;
            }

            // Error rows keep the alert icon. Actions not listed below keep the blank image 0.
            if (item.ImageIndex != 5)
            {
                switch (act.ToLower())
                {
                    case "created":
                        item.ImageIndex = 1;
                        break;

                    case "added":
                        item.ImageIndex = 1;
                        break;

                    case "changed":
                        item.ImageIndex = 2;
                        break;

                    case "renamed":
                        item.ImageIndex = 2;
                        break;

                    case "removed":
                        item.ImageIndex = 3;
                        break;

                    case "deleted":
                        item.ImageIndex = 3;
                        break;

                    case "excluded":
                        item.ImageIndex = 3;
                        break;
                }
            }

            return item;

        }


        /// <summary>
        /// The flag is set here and not cleared, so later reloads keep showing hidden entries.
        /// </summary>
        private void btnShowHiddenChanges_Click(object sender, EventArgs e)
        {
            showHiddenTemporaryFiles = true;
            LoadChangedFiles();
        }

        /// <summary>
        /// Show the skipped files if the error column is double clicked
        /// </summary>
        private void lstChanges_DoubleClick(object sender, EventArgs e)
        {
            // Only rows showing the alert icon open the skipped-files window. That window covers
            // the whole snapshot, not the selected row, and is shown modeless with this form as
            // owner.
            if (lstChanges.SelectedItems.Count > 0 &&
                this.lstChanges.SelectedItems[0].ImageIndex == 5 &&
                 Snapshot != null)
            {
                var form = new frmSkippedFilesForBackup(Snapshot);
                form.Show(this);
            }
        }

        private void btnExcludeFile_Click(object sender, EventArgs e)
        {
            try
            {
                // Acts only on a single selected row that has a Tag. Any exception is logged
                // instead of shown.
                if (lstChanges.SelectedItems.Count == 1)
                {
                    if (lstChanges.SelectedItems[0].Tag != null)
                    {
                        FileExcludeManager.ExcludeFile(this, lstChanges.SelectedItems[0].Tag.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Unable to add exclude ERROR: " + ex.Message);
            }

        }

        private void ctxMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // The menu opens only for one selected row whose path has an extension. "C:\a.txt"
            // gives ".txt" and opens the menu, while "C:\docs\" gives "" and cancels it.
            if (lstChanges.SelectedItems.Count == 1 &&
                lstChanges.SelectedItems[0].Tag != null)
            {
                string path = lstChanges.SelectedItems[0].Tag.ToString();
                string extension = System.IO.Path.GetExtension(path);

                if (extension != "")
                {
                    //Only files can be excluded
                    return;
                }
            }

            e.Cancel = true;
        }
    }
}
