/*
 * Shows the folders in the backup plan as a grouped list and runs per-folder actions from a
 * context menu. LoadModules asks the system controller for its modules, schedule permissions and
 * removed special folders. It rebuilds the rows and the two lookup dictionaries keyed by path in
 * the same pass. ctxMain_Opening picks the visible and enabled menu items from the selected row's
 * icon index and from the evaluation, busy and drive state. Each click handler resolves the row's
 * Tag through folderProperties before it calls the controller. The remove, pause, resume and
 * permanent delete handlers call LoadModules afterwards so the rows match the controller again,
 * and a schedule-change event from UISystemController also triggers a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.UICommon;
using Fenriro.Manager.Common.Controls;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// Panel listing the folders in the backup plan in three list groups: ordinary folders from
    /// "Main Module", special folders (one module each) and removed special folders. Row state is
    /// carried by ImageIndex. 6 marks a removed special folder and 7 a paused module. The context
    /// menu and the delete action test these values, so the icon order in imgIcons must not change.
    /// </summary>
    public class BackupFoldersReviewPanel : UserControl
    {
        /// <summary>
        /// Created before every other component in InitializeComponent, because the
        /// ContextMenuStrip, ImageList and Timer constructors take it as their container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Panel pnlTitle;
        private Label lblTitle;
        /// <summary>
        /// The Add / Remove button. Its ButtonClicked handler raises EditModeClicked with an empty
        /// path. LoadModules disables it when the evaluation has no days left.
        /// </summary>
        private LannotoSmallButton lannotoSmallButton1;
        private Panel panel1;
        /// <summary>
        /// The main list, in Details view with one column, single selection and full-row select.
        /// Each row's Tag holds a folder path and its ImageIndex holds the row state that the menu
        /// code tests.
        /// </summary>
        private ListView lstFolders;
        private Panel panel2;
        private ColumnHeader colName;
        /// <summary>
        /// Docked left at 16 pixels wide with scrolling off, it takes the strip on the left of
        /// panel2, and lstFolders fills the rest.
        /// </summary>
        private ListView listView1;
        private ColumnHeader columnHeader1;
        /// <summary>
        /// Attached to lstFolders as its ContextMenuStrip. Whenever the opening is not cancelled,
        /// ctxMain_Opening sets every item's visibility, so the designer values only count before
        /// the first opening.
        /// </summary>
        private ContextMenuStrip ctxMain;
        /// <summary>
        /// Enabled only while no module is busy and the chosen drive is connected. A paused row
        /// also loses it when the evaluation has no days left.
        /// </summary>
        private ToolStripMenuItem backupSpecialFolderNowToolStripMenuItem;
        private ToolStripMenuItem browseFolderInWindowsToolStripMenuItem;
        /// <summary>
        /// Small icons for lstFolders. By their key names, the order set in InitializeComponent is
        /// 0 desktop, 1 documents, 2 music, 3 plain folder, 4 pictures, 5 star, 6 ghost and 7
        /// pause.
        /// </summary>
        private ImageList imgIcons;
        private Timer tmrUpdateStatus;
        private ToolStripMenuItem removeFolderToolStripMenuItem;
        /// <summary>
        /// Disabled under the same conditions as the backup item, because ctxMain_Opening always
        /// changes the two together.
        /// </summary>
        private ToolStripMenuItem restoreFolderToolStripMenuItem;
        /// <summary>
        /// The separators are hidden together with the items for removed-folder rows, so the lone
        /// delete item is not framed by bare separators.
        /// </summary>
        private ToolStripSeparator div2;
        /// <summary>
        /// Disabled in the designer. Its Text is replaced with the row's Tag each time the menu
        /// opens on a top-level row that is not a removed folder.
        /// </summary>
        private ToolStripMenuItem pathToolStripMenuItem;
        private ToolStripSeparator div1;
        /// <summary>
        /// The Edit Folder item. Its click raises EditModeClicked with the row's Tag, and
        /// ctxMain_Opening disables it when the evaluation has no days left.
        /// </summary>
        private ToolStripMenuItem exitFolderUsingAddRemoveFolderPanelToolStripMenuItem;
        private ToolStripSeparator div3;
        /// <summary>
        /// ctxMain_Opening shows only one of the pause and resume items, choosing by whether the
        /// row's icon index is 7.
        /// </summary>
        private ToolStripMenuItem pauseBackupsForThisFolderToolStripMenuItem;
        private ToolStripMenuItem resumeBackupsForThisFolderToolStripMenuItem;
        /// <summary>
        /// Visible only for rows with icon 6. On those rows it is the only visible item.
        /// </summary>
        private ToolStripMenuItem permanantlyDeleteBackupForThisFolderToolStripMenuItem;
        /// <summary>
        /// Raised with an empty string from the Add / Remove button, and with the selected row's
        /// path from the edit menu item.
        /// </summary>
        public event OnEditModeClicked EditModeClicked;
        private Font font_Path = new Font("Arial", 7f);
        /// <summary>
        /// Keyed by XMLInclude.Path, which is also the Tag of the matching top-level row. Menu
        /// actions look a row up here. Rows with no entry (child rows under the user profile and
        /// removed special folders) get the "unable to" message instead.
        /// </summary>
        private Dictionary<string, BackupFoldersReviewPanelFolderProperties> folderProperties = new Dictionary<string, BackupFoldersReviewPanelFolderProperties>();
        /// <summary>
        /// Keyed by DirectoryInfo.FullName of each special folder include. When two modules share a
        /// path, the first module listed keeps the entry.
        /// </summary>
        private Dictionary<string, XMLModule> specialFolders = new Dictionary<string, XMLModule>();
        /// <summary>
        /// Exposes the map that LoadModules fills from the includes of every module other than
        /// "Main Module", as it stood after the last rebuild.
        /// </summary>
        public Dictionary<string, XMLModule> SpecialFolders
        {
            get
            {
                return this.specialFolders;
            }
            // The assigned dictionary is used as is, so the next LoadModules call clears the
            // caller's dictionary too.
            set
            {
                this.specialFolders = value;
            }
        }
        /// <summary>
        /// Builds the controls and subscribes to the static schedule-change event. The list stays
        /// empty until LoadModules runs, either called by the owner or through that event.
        /// </summary>
        public BackupFoldersReviewPanel()
        {
            InitializeComponent();
            // The list is rebuilt whenever the backup schedule changes elsewhere in the
            // application.
            UISystemController.BackupScheduleChangedEvent += new EventHandler(UISystemController_BackupScheduleChangedEvent);
        }
        /// <summary>
        /// The sender and arguments are ignored. Any schedule change triggers a full rebuild.
        /// </summary>
        private void UISystemController_BackupScheduleChangedEvent(object sender, EventArgs e)
        {
            // Any exception during the rebuild is swallowed. Because LoadModules clears the list
            // first, a failure part way leaves the list only partly filled.
            try
            {
                this.LoadModules();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rebuilds every row from the controller's module list. Clearing comes first so that rows,
        /// specialFolders and folderProperties are always rebuilt together. Called after every
        /// action that changes the plan, so each change shows at once.
        /// </summary>
        public void LoadModules()
        {
            this.lstFolders.Items.Clear();
            this.specialFolders.Clear();
            this.folderProperties.Clear();
            // An expired evaluation disables the Add / Remove button. The same test in
            // ctxMain_Opening disables the matching menu items.
            if (UISystemController.VersionType == ProductBrandManager.VersionTypes.Evaluation && UISystemController.EvaluationDaysLeft == 0)
            {
                this.lannotoSmallButton1.Enabled = false;
            }
            else
            {
                this.lannotoSmallButton1.Enabled = true;
            }
            // Fetched once per rebuild and scanned for each include, so every row's pause state
            // comes from the same snapshot of permissions.
            List<ScheduleSettings> schedulePermissions = Fenriro.SystemController.SystemController.Instance.GetSchedulePermissions();
            // Modules are walked in the controller's order. That order sets the row order inside
            // each group and decides which module wins a duplicate path in specialFolders and
            // folderProperties.
            foreach (XMLModule xmlModule in Fenriro.SystemController.SystemController.Instance.GetModuleList())
            {
                Dictionary<string, XMLInclude> dictionary = new Dictionary<string, XMLInclude>();
                // Toggled after each include, so every second row of a module gets the AliceBlue
                // background. It restarts for each module.
                bool flag = false;
                foreach (XMLInclude xmlInclude in xmlModule.IncludeList)
                {
                    if (!dictionary.ContainsKey(xmlInclude.Path))
                    {
                        dictionary.Add(xmlInclude.Path, xmlInclude);
                    }
                    // DirectoryInfo is used here to parse the path. Name gives the last folder
                    // name shown as row text, and FullName gives the absolute form used in the
                    // icon and profile comparisons.
                    DirectoryInfo directoryInfo = new DirectoryInfo(xmlInclude.Path);
                    // Icon 3 is the plain folder and serves as the default. The branches below may
                    // replace it.
                    ListViewItem listViewItem = this.lstFolders.Items.Add(directoryInfo.Name, 3);
                    listViewItem.ForeColor = Color.Black;
                    // Tag is the include's Path exactly as stored, not FullName, because
                    // folderProperties is keyed by the same raw string. Normalising only one of
                    // them would make every menu lookup miss.
                    listViewItem.Tag = xmlInclude.Path;
                    listViewItem.UseItemStyleForSubItems = false;
                    if (flag)
                    {
                        listViewItem.BackColor = Color.AliceBlue;
                    }
                    // Only includes of "Main Module" go into the Folders group. Every other module
                    // is treated as a special folder: its row shows the module name and the star
                    // icon (5).
                    if (xmlModule.ModuleName == "Main Module")
                    {
                        // Groups are looked up by their Name key. A key that matches no group
                        // returns null, and the row then shows outside any group.
                        listViewItem.Group = this.lstFolders.Groups["BackupFolders"];
                        listViewItem.ForeColor = Color.Black;
                        // GetFolderPath returns paths without a final slash, so the slash is
                        // removed before comparing. The comparison is an exact, case-sensitive
                        // string match. A path that differs only in case keeps the plain icon.
                        if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.Desktop))
                        {
                            // Example: a Main Module include of the desktop folder written with a
                            // final slash loses the slash, equals the Desktop special folder path
                            // and gets icon 0.
                            listViewItem.ImageIndex = 0;
                        }
                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.Personal))
                        {
                            listViewItem.ImageIndex = 1;
                        }
                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
                        {
                            listViewItem.ImageIndex = 4;
                        }
                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
                        {
                            listViewItem.ImageIndex = 2;
                        }
                        else
                        {
                            listViewItem.ImageIndex = 3;
                        }
                    }
                    else
                    {
                        listViewItem.Group = this.lstFolders.Groups["SpecialFolders"];
                        // Special folder rows show the module name instead of the folder name, so
                        // two includes of one module show the same text.
                        listViewItem.Text = xmlModule.ModuleName;
                        // The guard avoids the ArgumentException that Dictionary.Add throws for a
                        // key already present.
                        if (!this.specialFolders.ContainsKey(directoryInfo.FullName))
                        {
                            this.specialFolders.Add(directoryInfo.FullName, xmlModule);
                        }
                        listViewItem.ForeColor = Color.SteelBlue;
                        listViewItem.ImageIndex = 5;
                    }
                    // The first include seen for a path wins. A duplicate path in a later module
                    // still gets a row, but menu actions on it use the first module.
                    if (!this.folderProperties.ContainsKey(xmlInclude.Path))
                    {
                        // Holds the module, the include and the unpaused icon for one path, so the
                        // menu handlers can reach the module from a row's Tag alone.
                        BackupFoldersReviewPanelFolderProperties backupFoldersReviewPanelFolderProperties = new BackupFoldersReviewPanelFolderProperties();
                        backupFoldersReviewPanelFolderProperties.XmlModule = xmlModule;
                        backupFoldersReviewPanelFolderProperties.XmlInclude = xmlInclude;
                        // The icon is recorded before the pause check below can replace it with 7,
                        // so this holds the unpaused icon.
                        backupFoldersReviewPanelFolderProperties.ImageIndex = listViewItem.ImageIndex;
                        this.folderProperties.Add(xmlInclude.Path, backupFoldersReviewPanelFolderProperties);
                    }
                    // Only top-level include rows toggle the flag. Child rows added below do not.
                    // Example: include A with three child rows, then include B: A and its children
                    // stay white and B gets AliceBlue.
                    flag = !flag;
                    // Only the first ScheduleSettings entry with this module name counts. A module
                    // with no entry is shown as not paused.
                    foreach (ScheduleSettings current in schedulePermissions)
                    {
                        if (current.ModuleName == xmlModule.ModuleName)
                        {
                            // A module counts as paused if any one of automatic, manual or restore
                            // permission is off. Pause only turns off AllowAuto, and that alone is
                            // enough to show the row as paused.
                            if (!current.AllowAuto || !current.AllowManual || !current.AllowRestore)
                            {
                                // The pause icon replaces the icon on the row only.
                                // ctxMain_Opening later tests this 7 to choose between Pause and
                                // Resume.
                                listViewItem.ImageIndex = 7;
                                // For a special folder the text is the module name, so a module
                                // named X is shown as "X (Paused)". A Main Module row shows its
                                // folder name with the suffix.
                                listViewItem.Text += " (Paused)";
                                break;
                            }
                            break;
                        }
                    }
                    // When the include is the user profile folder itself, its direct subfolders
                    // are also listed as indented grey child rows. Any exception here, such as
                    // access denied or a missing USERPROFILE variable, is swallowed so the
                    // remaining includes still load.
                    try
                    {
                        if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo.FullName) == new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE")).FullName)
                        {
                            // Only direct subfolders are read, because GetDirectories with no
                            // arguments does not recurse. An exception here drops all child rows
                            // for this include, but its own row, added above, stays.
                            DirectoryInfo[] directories = directoryInfo.GetDirectories();
                            DirectoryInfo[] array = directories;
                            for (int i = 0; i < array.Length; i++)
                            {
                                DirectoryInfo directoryInfo2 = array[i];
                                if ((System.IO.FileAttributes.ReparsePoint & directoryInfo2.Attributes) == 0 || (System.IO.FileAttributes.Hidden & directoryInfo2.Attributes) == 0 || (System.IO.FileAttributes.System & directoryInfo2.Attributes) == 0)
                                {
                                    bool flag2 = false;
                                    // Subfolders that match the module's exclude list are not
                                    // shown.
                                    if (WhCopyUtilities.ExcludeEntry(WhCopyUtilities.AddFinalSlashToPath(directoryInfo2.FullName), xmlModule.ExcludeList))
                                    {
                                        flag2 = true;
                                    }
                                    if (!flag2)
                                    {
                                        // Added right after the parent row and its earlier
                                        // children, so in item order the children follow their
                                        // parent.
                                        ListViewItem listViewItem2 = this.lstFolders.Items.Add(directoryInfo2.Name, 3);
                                        // Child rows inherit the parent's group and set
                                        // IndentCount to 1. ctxMain_Opening uses IndentCount to
                                        // refuse the menu for them, and their Tag is not a key in
                                        // folderProperties.
                                        listViewItem2.Group = listViewItem.Group;
                                        listViewItem2.ForeColor = Color.DimGray;
                                        listViewItem2.Tag = directoryInfo2.FullName;
                                        listViewItem2.UseItemStyleForSubItems = false;
                                        listViewItem2.IndentCount = 1;
                                        // The same icon mapping as for Main Module rows, applied
                                        // to child rows in whichever group the parent is in.
                                        if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo2.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.Desktop))
                                        {
                                            listViewItem2.ImageIndex = 0;
                                        }
                                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo2.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.Personal))
                                        {
                                            listViewItem2.ImageIndex = 1;
                                        }
                                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo2.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
                                        {
                                            listViewItem2.ImageIndex = 4;
                                        }
                                        else if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo2.FullName) == Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
                                        {
                                            listViewItem2.ImageIndex = 2;
                                        }
                                        else
                                        {
                                            listViewItem2.ImageIndex = 3;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Removed special folders get the ghost icon (6) and their raw path as Tag. They have
            // no folderProperties entry, so the only menu action offered for them is permanent
            // deletion.
            List<string> deadSpecialFolders = Fenriro.SystemController.SystemController.Instance.GetDeadSpecialFolders();
            foreach (string current2 in deadSpecialFolders)
            {
                // The final slash is removed first, so the path passed to PathGetFileName ends
                // with its last folder name.
                string fileName = WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(current2));
                ListViewItem listViewItem3 = this.lstFolders.Items.Add(fileName, 6);
                listViewItem3.ForeColor = Color.DimGray;
                // Tag keeps the path exactly as the controller returned it. The permanent delete
                // handler passes this string unchanged to the purge dialog and shows it in its
                // confirmation text.
                listViewItem3.Tag = current2;
                listViewItem3.UseItemStyleForSubItems = false;
                listViewItem3.Group = this.lstFolders.Groups["RemovedSpecialFolders"];
            }
        }
        /// <summary>
        /// Does nothing when EditModeClicked has no subscribers.
        /// </summary>
        private void lannotoSmallButton1_ButtonClicked(object sender, EventArgs e)
        {
            if (this.EditModeClicked != null)
            {
                // An empty string means no particular folder was chosen for editing.
                this.EditModeClicked(this, "");
            }
        }
        /// <summary>
        /// The same menu serves every kind of row, so every Visible and Enabled flag is set again
        /// on each opening. No state is left over from the previous row. The menu is cancelled
        /// unless exactly one top-level row is selected.
        /// </summary>
        private void ctxMain_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.lstFolders.SelectedItems.Count == 1 && this.lstFolders.SelectedItems[0].IndentCount == 0)
            {
                // Removed special folder: only the permanent delete item is shown.
                if (this.lstFolders.SelectedItems[0].ImageIndex == 6)
                {
                    this.pathToolStripMenuItem.Visible = false;
                    this.div1.Visible = false;
                    this.div2.Visible = false;
                    this.div3.Visible = false;
                    this.backupSpecialFolderNowToolStripMenuItem.Visible = false;
                    this.browseFolderInWindowsToolStripMenuItem.Visible = false;
                    this.removeFolderToolStripMenuItem.Visible = false;
                    this.restoreFolderToolStripMenuItem.Visible = false;
                    this.pauseBackupsForThisFolderToolStripMenuItem.Visible = false;
                    this.resumeBackupsForThisFolderToolStripMenuItem.Visible = false;
                    this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Visible = false;
                    this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Visible = true;
                    // Returns before any Enabled flag is set. Those flags do not matter here,
                    // because every other item is hidden.
                    return;
                }
                // Any other top-level row: all items are made visible first, then Pause or Resume
                // is hidden below.
                this.pathToolStripMenuItem.Visible = true;
                this.div1.Visible = true;
                this.div2.Visible = true;
                this.div3.Visible = true;
                this.backupSpecialFolderNowToolStripMenuItem.Visible = true;
                this.browseFolderInWindowsToolStripMenuItem.Visible = true;
                this.removeFolderToolStripMenuItem.Visible = true;
                this.restoreFolderToolStripMenuItem.Visible = true;
                this.pauseBackupsForThisFolderToolStripMenuItem.Visible = true;
                this.resumeBackupsForThisFolderToolStripMenuItem.Visible = true;
                this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Visible = true;
                // Backup and restore are enabled first and then turned off by the checks below.
                // Keep this order, or the disabling would be overwritten.
                this.backupSpecialFolderNowToolStripMenuItem.Enabled = true;
                this.restoreFolderToolStripMenuItem.Enabled = true;
                this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Visible = false;
                if (this.lstFolders.SelectedItems[0].Tag != null)
                {
                    // pathToolStripMenuItem is disabled in the designer, so it acts as a label
                    // showing the selected folder's path.
                    this.pathToolStripMenuItem.Text = this.lstFolders.SelectedItems[0].Tag.ToString();
                }
                else
                {
                    this.pathToolStripMenuItem.Text = "";
                }
                // Filled by IsChosenDriveConnected but not shown here. The menu only disables
                // items. Because of ||, the drive is not checked at all while a module is busy.
                MessageEventArgs messageEventArgs = null;
                // Backup and restore are unavailable while any module is busy or the chosen drive
                // is not connected.
                if (Fenriro.SystemController.SystemController.Instance.IsAnyModuleBusy() || !Fenriro.SystemController.SystemController.Instance.IsChosenDriveConnected(out messageEventArgs))
                {
                    this.backupSpecialFolderNowToolStripMenuItem.Enabled = false;
                    this.restoreFolderToolStripMenuItem.Enabled = false;
                }
                // Paused rows (icon 7) offer Resume instead of Pause.
                if (this.lstFolders.SelectedItems[0].ImageIndex == 7)
                {
                    this.pauseBackupsForThisFolderToolStripMenuItem.Visible = false;
                    this.resumeBackupsForThisFolderToolStripMenuItem.Visible = true;
                    // Worked case: in an expired evaluation, a paused row loses backup and restore
                    // here, while an unpaused row keeps them unless a module is busy or the drive
                    // is missing.
                    if (UISystemController.VersionType == ProductBrandManager.VersionTypes.Evaluation && UISystemController.EvaluationDaysLeft == 0)
                    {
                        this.backupSpecialFolderNowToolStripMenuItem.Enabled = false;
                        this.restoreFolderToolStripMenuItem.Enabled = false;
                    }
                }
                else
                {
                    this.pauseBackupsForThisFolderToolStripMenuItem.Visible = true;
                    this.resumeBackupsForThisFolderToolStripMenuItem.Visible = false;
                }
                // An expired evaluation disables Resume and Edit whether or not the row is paused.
                if (UISystemController.VersionType == ProductBrandManager.VersionTypes.Evaluation && UISystemController.EvaluationDaysLeft == 0)
                {
                    this.resumeBackupsForThisFolderToolStripMenuItem.Enabled = false;
                    this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Enabled = false;
                    return;
                }
                this.resumeBackupsForThisFolderToolStripMenuItem.Enabled = true;
                this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Enabled = true;
                return;
            }
            else
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Starts a snapshot of the whole module that owns the selected row. The path only selects
        /// the module through folderProperties, so on a Main Module row every Main Module include
        /// is backed up.
        /// </summary>
        private void backupSpecialFolderNowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lstFolders.SelectedItems.Count == 1)
            {
                // Tag is set on every row LoadModules creates, so ToString is called without a
                // null check.
                string tag = this.lstFolders.SelectedItems[0].Tag.ToString();
                if (this.folderProperties.ContainsKey(tag))
                {
                    XMLModule xmlModule = this.folderProperties[tag].XmlModule;
                    string moduleName = xmlModule.ModuleName;
                    if (moduleName != "" && xmlModule.ModuleName == moduleName)
                    {
                        int num = 0;
                        // When CheckModuleLogic refuses, nothing happens and no message is shown.
                        if (Fenriro.SystemController.SystemController.Instance.CheckModuleLogic("StartSnapshot", moduleName, out num))
                        {
                            MessageEventArgs messageEventArgs = null;
                            // Any result other than REQUEST_COMPLETE_AS_YOU_WOULD_EXPECT shows the
                            // controller's message.
                            if (Fenriro.SystemController.SystemController.Instance.StartSnapshot(moduleName, true, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.REQUEST_COMPLETE_AS_YOU_WOULD_EXPECT)
                            {
                                return;
                            }
                            // Shown for any refused or failed start that the controller reports
                            // with a result other than the expected one.
                            frmWhDialogBox frmWhDialogBox = new frmWhDialogBox(messageEventArgs);
                            frmWhDialogBox.ShowDialog(this);
                            // A form shown with ShowDialog is not disposed when it closes, so it
                            // is disposed here.
                            frmWhDialogBox.Dispose();
                            return;
                        }
                    }
                }
                else
                {
                    // Reached when the row's Tag has no folderProperties entry, so no module can
                    // be found for it.
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to start a backup for the selected folder.", "Unable to start a backup");
                }
            }
        }
        /// <summary>
        /// Process.Start with a folder path hands it to the shell, which opens it in a file window.
        /// A missing or inaccessible folder throws, and the message box below is shown instead.
        /// </summary>
        private void browseFolderInWindowsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lstFolders.SelectedItems.Count == 1)
            {
                try
                {
                    System.Diagnostics.Process.Start(this.lstFolders.SelectedItems[0].Tag.ToString());
                    return;
                }
                catch
                {
                    MessageBox.Show(this, "Please ensure that you have access to the selected folder and that it still exists.", "Cannot browse selected folder");
                    return;
                }
            }
        }
        private void tmrUpdateStatus_Tick(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Restores the latest backup of the selected include only, not the whole module, by
        /// sending a list that holds a single set of restore parameters.
        /// </summary>
        private void restoreFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lstFolders.SelectedItems.Count == 1)
            {
                string tag = this.lstFolders.SelectedItems[0].Tag.ToString();
                if (this.folderProperties.ContainsKey(tag))
                {
                    XMLModule xmlModule = this.folderProperties[tag].XmlModule;
                    XMLInclude xmlInclude = this.folderProperties[tag].XmlInclude;
                    string moduleName = xmlModule.ModuleName;
                    if (moduleName != "")
                    {
                        string text = "";
                        string text2 = "";
                        string empty = string.Empty;
                        // The controller returns the backup source path and fills text with the
                        // latest backup path through the ref argument.
                        text2 = Fenriro.SystemController.SystemController.Instance.ConvertPathForRestore(xmlInclude, moduleName, false, ref text);
                        // IsFile false marks the request as a folder restore rather than a single
                        // file.
                        XMLRestoreParameters xmlRestoreParameters = new XMLRestoreParameters();
                        List<XMLRestoreParameters> list = new List<XMLRestoreParameters>();
                        xmlRestoreParameters.IsFile = false;
                        xmlRestoreParameters.LatestPath = text;
                        xmlRestoreParameters.RestorePath = xmlInclude.Path;
                        xmlRestoreParameters.SourcePath = text2;
                        // The dialog starts with the folder's own path as the destination. The
                        // user may change the destination and choose clean-restore and overwrite
                        // before the request is built.
                        frmWhRestoreDialogBox frmWhRestoreDialogBox = new frmWhRestoreDialogBox(xmlRestoreParameters.SourcePath, xmlRestoreParameters.RestorePath, empty);
                        // Any result other than OK, such as a cancelled dialog, returns without
                        // sending a request.
                        if (frmWhRestoreDialogBox.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                        {
                            xmlRestoreParameters.RestorePath = frmWhRestoreDialogBox.DestinationPath;
                            xmlRestoreParameters.CleanRestore = frmWhRestoreDialogBox.CleanRestore;
                            xmlRestoreParameters.OverWrite = frmWhRestoreDialogBox.Overwrite;
                            list.Add(xmlRestoreParameters);
                            MessageEventArgs messageEventArgs = null;
                            // Only an ERROR result shows a message. Any other result is treated as
                            // accepted.
                            if (Fenriro.SystemController.SystemController.Instance.RestoreModule(moduleName, list, ref messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.ERROR)
                            {
                                frmWhDialogBox frmWhDialogBox = new frmWhDialogBox(messageEventArgs);
                                frmWhDialogBox.ShowDialog(this);
                                frmWhDialogBox.Dispose();
                                return;
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to restore the selected folder.", "Unable to restore folder");
                }
            }
        }
        /// <summary>
        /// The module decides the outcome: a special folder module is removed whole, a Main Module
        /// include is dropped from its list, and any other module gets the "unable" message.
        /// </summary>
        private void removeFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lstFolders.SelectedItems.Count == 1)
            {
                string tag = this.lstFolders.SelectedItems[0].Tag.ToString();
                if (this.folderProperties.ContainsKey(tag))
                {
                    XMLModule xmlModule = this.folderProperties[tag].XmlModule;
                    XMLInclude xmlInclude = this.folderProperties[tag].XmlInclude;
                    string moduleName = xmlModule.ModuleName;
                    if (moduleName != "")
                    {
                        // A special folder is removed by removing its whole module after the user
                        // confirms in frmRemoveSpecialFolder.
                        if (xmlModule.SpecialFolder)
                        {
                            frmRemoveSpecialFolder frmRemoveSpecialFolder = new frmRemoveSpecialFolder(tag, moduleName);
                            if (frmRemoveSpecialFolder.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                            {
                                MessageEventArgs messageEventArgs = null;
                                // A failure to clean the log is only written to the console and
                                // does not stop the removal.
                                if (Fenriro.SystemController.SystemController.Instance.CleanLogFile(xmlModule.ModuleName, false, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.ERROR)
                                {
                                    System.Console.WriteLine("Cannot clean module log file: " + xmlModule.ModuleName);
                                }
                                if (Fenriro.SystemController.SystemController.Instance.RemoveModule(xmlModule.ModuleName, true, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.ERROR)
                                {
                                    frmWhDialogBox frmWhDialogBox = new frmWhDialogBox(messageEventArgs);
                                    frmWhDialogBox.ShowDialog(this);
                                    frmWhDialogBox.Dispose();
                                    return;
                                }
                                // The list is rebuilt only after a successful removal. On an error
                                // the dialog is shown and the rows stay as they were.
                                this.LoadModules();
                                return;
                            }
                        }
                        else if (moduleName == "Main Module")
                        {
                            // "Main Module" must keep at least one include. The folder is removed
                            // from the include list and the changed module is then saved.
                            if (xmlModule.IncludeList.Count > 1)
                            {
                                // MessageBoxDefaultButton.Button2 makes Cancel the default, so
                                // pressing Enter does not remove the folder. Example: with two
                                // includes the count is 2 and this prompt is shown; with one, the
                                // refusal below is shown instead.
                                if (MessageBox.Show(this, "Removing this folder from your Backup Plan, will cause it to be excluded from future Backups.  Previously backed up versions of this folder will not be deleted.", "Are you sure you would like to remove this folder?", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.OK)
                                {
                                    // This edits the module object held in folderProperties.
                                    // LoadModules afterwards rebuilds from the controller, not
                                    // from this object.
                                    xmlModule.IncludeList.Remove(xmlInclude);
                                    MessageEventArgs messageEventArgs = null;
                                    // ModifyModuleDetails receives the module by ref with the
                                    // include already removed, and saves that shortened include
                                    // list.
                                    if (Fenriro.SystemController.SystemController.Instance.ModifyModuleDetails(ref xmlModule, true, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.ERROR)
                                    {
                                        frmWhDialogBox frmWhDialogBox = new frmWhDialogBox(messageEventArgs);
                                        frmWhDialogBox.ShowDialog(this);
                                        frmWhDialogBox.Dispose();
                                        return;
                                    }
                                    this.LoadModules();
                                    return;
                                }
                            }
                            else
                            {
                                MessageBox.Show(this, "You must have at least one normal folder besides your special folders.  Currently this folder is your only normal folder, and therefore cannot be deleted.", "Cannot remove your last normal folder from your Backup Plan.");
                                return;
                            }
                        }
                        else
                        {
                            // Reached for a module that is neither marked as a special folder nor
                            // named "Main Module".
                            MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to remove the selected folder from your Backup Plan.", "Unable to remove folder");
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to remove the selected folder from your Backup Plan.", "Unable to remove folder");
                }
            }
        }
        /// <summary>
        /// The menu opens only on top-level rows and hides this item on removed-folder rows, so the
        /// path passed is an include's Path as stored.
        /// </summary>
        private void exitFolderUsingAddRemoveFolderPanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lstFolders.SelectedItems.Count == 1)
            {
                // The top-level row's path is passed so the edit panel can open on that folder.
                string tag = this.lstFolders.SelectedItems[0].Tag.ToString();
                if (this.EditModeClicked != null)
                {
                    this.EditModeClicked(this, tag);
                }
            }
        }
        /// <summary>
        /// Pause applies to the module, so every row of that module shows as paused after the
        /// rebuild.
        /// </summary>
        private void pauseBackupsForThisFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lstFolders.SelectedItems.Count == 1)
            {
                string tag = this.lstFolders.SelectedItems[0].Tag.ToString();
                if (this.folderProperties.ContainsKey(tag))
                {
                    XMLModule xmlModule = this.folderProperties[tag].XmlModule;
                    string moduleName = xmlModule.ModuleName;
                    if (moduleName != "")
                    {
                        MessageEventArgs messageEventArgs = null;
                        // Defaults for a module with no stored permissions: everything allowed.
                        ScheduleSettings scheduleSettings = new ScheduleSettings();
                        scheduleSettings.AllowAuto = true;
                        scheduleSettings.AllowManual = true;
                        scheduleSettings.AllowRestore = true;
                        scheduleSettings.ModuleName = moduleName;
                        scheduleSettings.Persistent = false;
                        List<ScheduleSettings> schedulePermissions = Fenriro.SystemController.SystemController.Instance.GetSchedulePermissions();
                        // The first stored entry for the module replaces the defaults, the same
                        // first-match rule that LoadModules uses.
                        foreach (ScheduleSettings current in schedulePermissions)
                        {
                            if (current.ModuleName == moduleName)
                            {
                                scheduleSettings = current;
                                break;
                            }
                        }
                        // Pause turns off automatic backups only. Manual and restore permissions
                        // are carried over from the current settings, so manual backup and restore
                        // stay available.
                        ScheduleSettings scheduleSettings2 = new ScheduleSettings();
                        // Example: stored settings of auto on, manual off and restore on become
                        // auto off, manual off and restore on.
                        scheduleSettings2.AllowAuto = false;
                        scheduleSettings2.AllowManual = scheduleSettings.AllowManual;
                        scheduleSettings2.AllowRestore = scheduleSettings.AllowRestore;
                        scheduleSettings2.ModuleName = moduleName;
                        scheduleSettings2.Persistent = true;
                        if (Fenriro.SystemController.SystemController.Instance.UpdatePermissions(scheduleSettings2, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.ERROR)
                        {
                            frmWhDialogBox frmWhDialogBox = new frmWhDialogBox(messageEventArgs);
                            frmWhDialogBox.ShowDialog(this);
                            frmWhDialogBox.Dispose();
                            return;
                        }
                        // The rebuild shows the pause icon on the module's rows, since AllowAuto
                        // is now off.
                        this.LoadModules();
                        return;
                    }
                }
                else
                {
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to pause the selected folder.", "Unable to pause folder");
                }
            }
        }
        /// <summary>
        /// Resume clears any pause for the whole module. LoadModules shows a module as unpaused
        /// only when all three permissions are on, and that is exactly what this writes.
        /// </summary>
        private void resumeBackupsForThisFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lstFolders.SelectedItems.Count == 1)
            {
                string tag = this.lstFolders.SelectedItems[0].Tag.ToString();
                if (this.folderProperties.ContainsKey(tag))
                {
                    XMLModule xmlModule = this.folderProperties[tag].XmlModule;
                    string moduleName = xmlModule.ModuleName;
                    if (moduleName != "")
                    {
                        MessageEventArgs messageEventArgs = null;
                        ScheduleSettings scheduleSettings = new ScheduleSettings();
                        scheduleSettings.AllowAuto = true;
                        scheduleSettings.AllowManual = true;
                        scheduleSettings.AllowRestore = true;
                        scheduleSettings.ModuleName = moduleName;
                        scheduleSettings.Persistent = false;
                        List<ScheduleSettings> schedulePermissions = Fenriro.SystemController.SystemController.Instance.GetSchedulePermissions();
                        foreach (ScheduleSettings current in schedulePermissions)
                        {
                            if (current.ModuleName == moduleName)
                            {
                                scheduleSettings = current;
                                break;
                            }
                        }
                        // Resume turns all three permissions on, whatever they were before.
                        ScheduleSettings scheduleSettings2 = new ScheduleSettings();
                        scheduleSettings2.AllowAuto = true;
                        scheduleSettings2.AllowManual = true;
                        scheduleSettings2.AllowRestore = true;
                        scheduleSettings2.ModuleName = moduleName;
                        scheduleSettings2.Persistent = true;
                        if (Fenriro.SystemController.SystemController.Instance.UpdatePermissions(scheduleSettings2, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.ERROR)
                        {
                            frmWhDialogBox frmWhDialogBox = new frmWhDialogBox(messageEventArgs);
                            frmWhDialogBox.ShowDialog(this);
                            frmWhDialogBox.Dispose();
                            return;
                        }
                        // After the rebuild the module's rows get their unpaused icons back, so
                        // the menu offers Pause again.
                        this.LoadModules();
                        return;
                    }
                }
                else
                {
                    MessageBox.Show(this, ProductBrandManager.ProductName + " is unable to resume the selected folder.", "Unable to resume folder");
                }
            }
        }
        private void permanantlyDeleteBackupForThisFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Acts only on removed special folder rows (icon 6), even if reached some other way
            // than the menu.
            if (this.lstFolders.SelectedItems.Count == 1 && this.lstFolders.SelectedItems[0].ImageIndex == 6)
            {
                string path = this.lstFolders.SelectedItems[0].Tag.ToString();
                // The confirmation shows the full path from Tag, so the user sees which backup
                // folder will be deleted.
                DialogResult dialogResult = MessageBox.Show(this, "Deleting the backup for this folder on your Backup Drive is permanent and cannot be reversed.  You will be deleting the folder: " + path, "Are you sure you would like to delete the backup for this folder?", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // frmWhPurgeDeletedSpecialFolderDialogBox does the deletion. The list is
                    // reloaded whatever that dialog returns.
                    frmWhPurgeDeletedSpecialFolderDialogBox frmWhPurgeDeletedSpecialFolderDialogBox = new frmWhPurgeDeletedSpecialFolderDialogBox(path);
                    // The purge dialog is modal, so LoadModules runs only after it closes.
                    frmWhPurgeDeletedSpecialFolderDialogBox.ShowDialog(this);
                    frmWhPurgeDeletedSpecialFolderDialogBox.Dispose();
                    this.LoadModules();
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            // components owns ctxMain, imgIcons and tmrUpdateStatus, so disposing it releases
            // them.
            if (disposing && this.components != null)
            {
                // Releases the menu, image list and timer through their container before the base
                // class disposes the child controls.
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The group Name values "BackupFolders", "SpecialFolders" and "RemovedSpecialFolders" are
        /// the keys LoadModules looks up, so renaming them breaks grouping. The imgIcons key order
        /// fixes icon indices 0 to 7, which the code tests by number.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupFoldersReviewPanel));
            ListViewGroup listViewGroup1 = new ListViewGroup("Folders", HorizontalAlignment.Left);
            ListViewGroup listViewGroup2 = new ListViewGroup("Special Folders", HorizontalAlignment.Left);
            ListViewGroup listViewGroup3 = new ListViewGroup("Removed Special Folders", HorizontalAlignment.Left);
            this.pnlTitle = new Panel();
            this.lblTitle = new Label();
            this.panel1 = new Panel();
            this.lannotoSmallButton1 = new LannotoSmallButton();
            this.lstFolders = new ListView();
            this.colName = new ColumnHeader();
            this.ctxMain = new ContextMenuStrip(this.components);
            this.pathToolStripMenuItem = new ToolStripMenuItem();
            this.div1 = new ToolStripSeparator();
            this.backupSpecialFolderNowToolStripMenuItem = new ToolStripMenuItem();
            this.restoreFolderToolStripMenuItem = new ToolStripMenuItem();
            this.div2 = new ToolStripSeparator();
            this.browseFolderInWindowsToolStripMenuItem = new ToolStripMenuItem();
            this.removeFolderToolStripMenuItem = new ToolStripMenuItem();
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem = new ToolStripMenuItem();
            this.div3 = new ToolStripSeparator();
            this.pauseBackupsForThisFolderToolStripMenuItem = new ToolStripMenuItem();
            this.resumeBackupsForThisFolderToolStripMenuItem = new ToolStripMenuItem();
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem = new ToolStripMenuItem();
            this.imgIcons = new ImageList(this.components);
            this.panel2 = new Panel();
            this.listView1 = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.tmrUpdateStatus = new Timer(this.components);
            this.pnlTitle.SuspendLayout();
            this.panel1.SuspendLayout();
            this.ctxMain.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            this.pnlTitle.BackColor = Color.WhiteSmoke;
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.Dock = DockStyle.Top;
            this.pnlTitle.Location = new Point(0, 0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new Size(330, 23);
            this.pnlTitle.TabIndex = 20;
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            this.lblTitle.Location = new Point(23, 4);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(106, 15);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Backup Folders";
            this.panel1.BackgroundImage = Fenriro.Manager.Properties.Resources.Normal;
            this.panel1.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel1.Controls.Add(this.lannotoSmallButton1);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 23);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(330, 28);
            this.panel1.TabIndex = 22;
            this.lannotoSmallButton1.BackColor = Color.Transparent;
            this.lannotoSmallButton1.Caption = "Add / Remove Backup Folders";
            this.lannotoSmallButton1.CaptionColor = Color.SteelBlue;
            this.lannotoSmallButton1.Cursor = Cursors.Hand;
            this.lannotoSmallButton1.DownColor = Color.Orange;
            this.lannotoSmallButton1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Pixel, (byte)0);
            this.lannotoSmallButton1.HasSeparator = false;
            this.lannotoSmallButton1.HighlightedColor = Color.SaddleBrown;
            this.lannotoSmallButton1.Icon = (Image)resources.GetObject("lannotoSmallButton1.Icon");
            this.lannotoSmallButton1.Location = new Point(17, 3);
            this.lannotoSmallButton1.Margin = new Padding(2, 3, 2, 3);
            this.lannotoSmallButton1.Name = "lannotoSmallButton1";
            this.lannotoSmallButton1.Size = new Size(220, 23);
            this.lannotoSmallButton1.TabIndex = 21;
            this.lannotoSmallButton1.ButtonClicked += new EventHandler(this.lannotoSmallButton1_ButtonClicked);
            this.lstFolders.BorderStyle = BorderStyle.None;
            this.lstFolders.Columns.AddRange(new ColumnHeader[] { this.colName });
            this.lstFolders.ContextMenuStrip = this.ctxMain;
            this.lstFolders.Dock = DockStyle.Fill;
            this.lstFolders.FullRowSelect = true;
            listViewGroup1.Header = "Folders";
            listViewGroup1.Name = "BackupFolders";
            listViewGroup2.Header = "Special Folders";
            listViewGroup2.Name = "SpecialFolders";
            listViewGroup3.Header = "Removed Special Folders";
            listViewGroup3.Name = "RemovedSpecialFolders";
            this.lstFolders.Groups.AddRange(new ListViewGroup[] { listViewGroup1, listViewGroup2, listViewGroup3 });
            this.lstFolders.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lstFolders.HideSelection = false;
            this.lstFolders.Location = new Point(16, 0);
            this.lstFolders.MultiSelect = false;
            this.lstFolders.Name = "lstFolders";
            this.lstFolders.Size = new Size(314, 318);
            this.lstFolders.SmallImageList = this.imgIcons;
            this.lstFolders.TabIndex = 23;
            this.lstFolders.UseCompatibleStateImageBehavior = false;
            this.lstFolders.View = View.Details;
            this.colName.Text = "Folder Name";
            this.colName.Width = 253;
            this.ctxMain.Items.AddRange(new ToolStripItem[] {
                this.pathToolStripMenuItem,
                this.div1,
                this.backupSpecialFolderNowToolStripMenuItem,
                this.restoreFolderToolStripMenuItem,
                this.div2,
                this.browseFolderInWindowsToolStripMenuItem,
                this.removeFolderToolStripMenuItem,
                this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem,
                this.div3,
                this.pauseBackupsForThisFolderToolStripMenuItem,
                this.resumeBackupsForThisFolderToolStripMenuItem,
                this.permanantlyDeleteBackupForThisFolderToolStripMenuItem });
            this.ctxMain.Name = "ctxMain";
            this.ctxMain.Size = new Size(337, 220);
            this.ctxMain.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMain_Opening);
            this.pathToolStripMenuItem.Enabled = false;
            this.pathToolStripMenuItem.Font = new Font("Segoe UI", 9f, FontStyle.Italic);
            this.pathToolStripMenuItem.Name = "pathToolStripMenuItem";
            this.pathToolStripMenuItem.Size = new Size(336, 22);
            this.pathToolStripMenuItem.Text = "Path";
            this.div1.Name = "div1";
            this.div1.Size = new Size(333, 6);
            this.backupSpecialFolderNowToolStripMenuItem.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            this.backupSpecialFolderNowToolStripMenuItem.Image = (Image)resources.GetObject("backupSpecialFolderNowToolStripMenuItem.Image");
            this.backupSpecialFolderNowToolStripMenuItem.Name = "backupSpecialFolderNowToolStripMenuItem";
            this.backupSpecialFolderNowToolStripMenuItem.Size = new Size(336, 22);
            this.backupSpecialFolderNowToolStripMenuItem.Text = "Backup Folder Now";
            this.backupSpecialFolderNowToolStripMenuItem.Click += new EventHandler(this.backupSpecialFolderNowToolStripMenuItem_Click);
            this.restoreFolderToolStripMenuItem.Image = (Image)resources.GetObject("restoreFolderToolStripMenuItem.Image");
            this.restoreFolderToolStripMenuItem.Name = "restoreFolderToolStripMenuItem";
            this.restoreFolderToolStripMenuItem.Size = new Size(336, 22);
            this.restoreFolderToolStripMenuItem.Text = "Restore Latest Backup of Folder";
            this.restoreFolderToolStripMenuItem.Click += new EventHandler(this.restoreFolderToolStripMenuItem_Click);
            this.div2.Name = "div2";
            this.div2.Size = new Size(333, 6);
            this.browseFolderInWindowsToolStripMenuItem.Image = (Image)resources.GetObject("browseFolderInWindowsToolStripMenuItem.Image");
            this.browseFolderInWindowsToolStripMenuItem.Name = "browseFolderInWindowsToolStripMenuItem";
            this.browseFolderInWindowsToolStripMenuItem.Size = new Size(336, 22);
            this.browseFolderInWindowsToolStripMenuItem.Text = "Browse Folder in Windows...";
            this.browseFolderInWindowsToolStripMenuItem.Click += new EventHandler(this.browseFolderInWindowsToolStripMenuItem_Click);
            this.removeFolderToolStripMenuItem.Image = (Image)resources.GetObject("removeFolderToolStripMenuItem.Image");
            this.removeFolderToolStripMenuItem.Name = "removeFolderToolStripMenuItem";
            this.removeFolderToolStripMenuItem.Size = new Size(336, 22);
            this.removeFolderToolStripMenuItem.Text = "Remove Folder from Backup Plan";
            this.removeFolderToolStripMenuItem.Click += new EventHandler(this.removeFolderToolStripMenuItem_Click);
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Image = (Image)resources.GetObject("exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Image");
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Name = "exitFolderUsingAddRemoveFolderPanelToolStripMenuItem";
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Size = new Size(336, 22);
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Text = "Edit Folder using the Add / Remove folder panel...";
            this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem.Click += new EventHandler(this.exitFolderUsingAddRemoveFolderPanelToolStripMenuItem_Click);
            this.div3.Name = "div3";
            this.div3.Size = new Size(333, 6);
            this.pauseBackupsForThisFolderToolStripMenuItem.Image = (Image)resources.GetObject("pauseBackupsForThisFolderToolStripMenuItem.Image");
            this.pauseBackupsForThisFolderToolStripMenuItem.Name = "pauseBackupsForThisFolderToolStripMenuItem";
            this.pauseBackupsForThisFolderToolStripMenuItem.Size = new Size(336, 22);
            this.pauseBackupsForThisFolderToolStripMenuItem.Text = "Pause backups for this Folder";
            this.pauseBackupsForThisFolderToolStripMenuItem.Click += new EventHandler(this.pauseBackupsForThisFolderToolStripMenuItem_Click);
            this.resumeBackupsForThisFolderToolStripMenuItem.Name = "resumeBackupsForThisFolderToolStripMenuItem";
            this.resumeBackupsForThisFolderToolStripMenuItem.Size = new Size(336, 22);
            this.resumeBackupsForThisFolderToolStripMenuItem.Text = "Resume backups for this Folder";
            this.resumeBackupsForThisFolderToolStripMenuItem.Click += new EventHandler(this.resumeBackupsForThisFolderToolStripMenuItem_Click);
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Image = (Image)resources.GetObject("permanantlyDeleteBackupForThisFolderToolStripMenuItem.Image");
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Name = "permanantlyDeleteBackupForThisFolderToolStripMenuItem";
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Size = new Size(336, 22);
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Text = "Permanantly delete the backup for this Folder";
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Visible = false;
            this.permanantlyDeleteBackupForThisFolderToolStripMenuItem.Click += new EventHandler(this.permanantlyDeleteBackupForThisFolderToolStripMenuItem_Click);
            this.imgIcons.ImageStream = (ImageListStreamer)resources.GetObject("imgIcons.ImageStream");
            this.imgIcons.TransparentColor = Color.Transparent;
            this.imgIcons.Images.SetKeyName(0, "folder_desktop24.png");
            this.imgIcons.Images.SetKeyName(1, "folder_mydocuments24.png");
            this.imgIcons.Images.SetKeyName(2, "folder_music24.png");
            this.imgIcons.Images.SetKeyName(3, "folder24.png");
            this.imgIcons.Images.SetKeyName(4, "folder_mypictures24.png");
            this.imgIcons.Images.SetKeyName(5, "Star24.png");
            this.imgIcons.Images.SetKeyName(6, "folder_ghost24.png");
            this.imgIcons.Images.SetKeyName(7, "PAUSE24_SMALL.png");
            this.panel2.Controls.Add(this.lstFolders);
            this.panel2.Controls.Add(this.listView1);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 51);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(330, 318);
            this.panel2.TabIndex = 24;
            this.listView1.BorderStyle = BorderStyle.None;
            this.listView1.Columns.AddRange(new ColumnHeader[] { this.columnHeader1 });
            this.listView1.Dock = DockStyle.Left;
            this.listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Scrollable = false;
            this.listView1.Size = new Size(16, 318);
            this.listView1.TabIndex = 24;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.Details;
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 154;
            this.tmrUpdateStatus.Interval = 5000;
            this.tmrUpdateStatus.Tick += new EventHandler(this.tmrUpdateStatus_Tick);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pnlTitle);
            this.Name = "BackupFoldersReviewPanel";
            this.Size = new Size(330, 369);
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ctxMain.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
