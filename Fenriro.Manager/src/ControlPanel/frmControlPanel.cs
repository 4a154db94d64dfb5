/*
 * Hosts a top bar, a left menu of MenuItem controls that each own a page, and a page area.
 * ShowPage makes one item active, puts its page in pnlPage and tells that page to reload from the
 * system controller. ToggleBrowser hides the menu and page area and shows a browser control, which
 * is created on first use. The mode is also stored in UISystemController.ControlPanelMode. The
 * form and its child controls subscribe to the singleton system controller, so DisposeControls
 * must run before the form is disposed to detach their handlers and release the browser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Interface;
using Fenriro.Manager.ControlPanel.Dashboard;
using MenuItem = Fenriro.Manager.ControlPanel.MenuControls.MenuItem;
using Fenriro.Manager.ControlPanel.SettingsControl;
using Fenriro.Manager.Properties;
using Fenriro.SystemController;
using Fenriro.UICommon;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// The window of the tray's Manage and Browse. In Manager mode a menu on the left shows one
    /// page at a time: the dashboard, the pending changes, the backup folders, adding and
    /// removing folders, the settings of each folder and the backup drive. In Browser mode the
    /// snapshot browser fills the window. The bar at the top switches between the two.
    /// </summary>
    public class frmControlPanel : Form
    {
        #region Members

        /// <summary>
        /// Raised by the Browse button, so the tray host opens the browser as it does from its
        /// own menu.
        /// </summary>
        public event EventHandler ShowBrowserEvent;

        /// <summary>
        /// mode starts as Manager, and only ToggleBrowser changes it.
        /// </summary>
        private Mode mode = Mode.Manager;

        public Mode Mode
        {
            get { return mode; }
        }

        private IContainer components = null;
        private Panel pnlTop;
        private Label lblTitle;
        private Button btnMode;
        private Panel pnlMenu;
        private Panel pnlPage;
        private MenuItem mnuDashboard;
        private MenuItem mnuChanges;
        private MenuItem mnuFolders;
        private MenuItem mnuAddRemove;
        private MenuItem mnuSettings;
        private MenuItem mnuDevice;
        private DashboardControl dashboardControl;
        private ChangesControl.ChangesControl changesControl;
        private BackupFoldersReviewPanel backupFoldersReviewPanel;
        private AddRemoveFolderPanel addRemoveFolderPanel;
        private Panel pnlModuleSettings;
        private Panel pnlSettingsButtons;
        private Button btnSaveSettings;
        private BackupDeviceControl backupDeviceControl;

        /// <summary>
        /// Made the first time the browser is shown; its constructor takes over the browser's
        /// static state, so there is only one at a time.
        /// </summary>
        private LannotoBrowserControl lannotoBrowserControl1 = null;

        private List<MenuItem> menuItems = new List<MenuItem>();
        private List<ModuleSettingsControl> moduleSettingsControls = new List<ModuleSettingsControl>();

        #endregion

        #region Constructors

        public frmControlPanel() : this(false)
        {
        }

        public frmControlPanel(bool BrowserMode)
        {
            InitializeComponent();

            this.Icon = ProductBrandManager.ProductIcon;
            // ShowPage and ToggleBrowser walk this list to find or set the one active item.
            menuItems.AddRange(new MenuItem[] { mnuDashboard, mnuChanges, mnuFolders, mnuAddRemove, mnuSettings, mnuDevice });
            foreach (MenuItem menuItem in menuItems)
            {
                // All menu items share one handler, which uses the sender to find the page to
                // show.
                menuItem.ButtonClicked += new EventHandler(menuItem_ButtonClicked);
            }

            backupFoldersReviewPanel.EditModeClicked += backupFoldersReviewPanel_EditModeClicked;
            addRemoveFolderPanel.SaveEvent += new EventHandler(addRemoveFolderPanel_SaveEvent);
            addRemoveFolderPanel.CancelEvent += new EventHandler(addRemoveFolderPanel_Closed);
            addRemoveFolderPanel.ReviewButtonClicked += new EventHandler(addRemoveFolderPanel_Closed);
            backupDeviceControl.RefreshRequired += new EventHandler(backupDeviceControl_RefreshRequired);
            // This subscription to the singleton is removed again in DisposeControls.
            Fenriro.SystemController.SystemController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_SnapshotFinished);

            // A page is made active first, so that leaving the browser later always finds an
            // active item to show again.
            ShowPage(mnuDashboard);
            ShowMode();
            if (BrowserMode)
            {
                // The form is fully set up in Manager mode before switching, so the browser is
                // created the same way as by a later toggle.
                ToggleBrowser();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Switches between the menu of pages and the browser. The page shown before is loaded
        /// again on the way back, as backups may have run meanwhile.
        /// </summary>
        public void ToggleBrowser()
        {
            if (mode == Mode.Manager)
            {
                mode = Mode.Browser;
                // The browser is created once and reused, and later toggles only change its
                // Visible state. It is added to the form itself rather than to pnlPage, so it
                // shares the window with pnlTop.
                if (lannotoBrowserControl1 == null)
                {
                    lannotoBrowserControl1 = new LannotoBrowserControl();
                    lannotoBrowserControl1.Dock = DockStyle.Fill;
                    this.Controls.Add(lannotoBrowserControl1);
                    lannotoBrowserControl1.RegisterParentForm(this);
                    lannotoBrowserControl1.RegisterSystemControllerEvents();
                }
                lannotoBrowserControl1.Visible = true;
                // Index 0 is docked last, so the browser fills what the top bar leaves.
                lannotoBrowserControl1.BringToFront();
                pnlMenu.Visible = false;
                pnlPage.Visible = false;
                lannotoBrowserControl1.SetPositions(lannotoBrowserControl1.Size);
            }
            else
            {
                mode = Mode.Manager;
                lannotoBrowserControl1.Visible = false;
                pnlMenu.Visible = true;
                pnlPage.Visible = true;
                // Only the item still marked Active is shown, and ShowPage reloads its page.
                foreach (MenuItem menuItem in menuItems)
                {
                    if (menuItem.Active)
                    {
                        ShowPage(menuItem);
                    }
                }
            }

            UISystemController.ControlPanelMode = mode;
            ShowMode();
        }

        /// <summary>
        /// Opens SearchInclude of SearchModule in the browser, then previews FilePath when given.
        /// </summary>
        public void NavigateBrowser(XMLModule SearchModule, XMLInclude SearchInclude, bool ResetSnapshot, bool LoadActiveSnapshot, string FilePath)
        {
            // Switching into the browser first guarantees lannotoBrowserControl1 exists before it
            // is used below.
            if (mode == Mode.Manager)
            {
                ToggleBrowser();
            }

            // The folder is opened only when both the module and the include are given. A FilePath
            // alone is still previewed.
            if (SearchModule != null && SearchInclude != null)
            {
                lannotoBrowserControl1.ToggleTopLevelFolder(SearchModule, SearchInclude, ResetSnapshot, LoadActiveSnapshot);
            }

            if (FilePath != null && FilePath != "")
            {
                lannotoBrowserControl1.LoadFilePreview(FilePath);
            }
        }

        /// <summary>
        /// Called by the tray host before Dispose: lets go of the system controller's events and
        /// of the browser's static state.
        /// </summary>
        public void DisposeControls()
        {
            foreach (MenuItem menuItem in menuItems)
            {
                menuItem.UnregisterSystemControllerEventHandlers();
            }
            backupDeviceControl.UnregisterSystemControllerEventHandlers();
            Fenriro.SystemController.SystemController.Instance.SnapshotFinished -= new ModuleEventHandler(Instance_SnapshotFinished);

            // The browser is cleaned up only if it was ever created.
            if (lannotoBrowserControl1 != null)
            {
                lannotoBrowserControl1.UnregisterSystemControllerEvents();
                lannotoBrowserControl1.DisposeControls();
            }
        }

        #endregion

        #region Pages

        private void menuItem_ButtonClicked(object sender, EventArgs e)
        {
            ShowPage((MenuItem)sender);
        }

        /// <summary>
        /// A finished backup is added to the dashboard while it is shown. The system controller
        /// raises its events off the UI thread.
        /// </summary>
        private void Instance_SnapshotFinished(object sender, string ModuleName)
        {
            if (IsHandleCreated)
            {
                BeginInvoke(new MethodInvoker(delegate
                {
                    // The check runs on the UI thread when the delegate executes, so a page switch
                    // made in between is respected.
                    if (mnuDashboard.Active)
                    {
                        dashboardControl.Reload();
                    }
                }));
            }
        }

        /// <summary>
        /// Puts the page of Item in the page area and loads it from the system controller.
        /// </summary>
        private void ShowPage(MenuItem Item)
        {
            foreach (MenuItem menuItem in menuItems)
            {
                // Only items whose state differs are written, and afterwards exactly Item is
                // Active.
                if (menuItem.Active != (menuItem == Item))
                {
                    menuItem.Active = (menuItem == Item);
                }
            }

            // Clear takes the previous page out of pnlPage without disposing it. The menu items
            // keep their pages and reuse them.
            pnlPage.Controls.Clear();
            Item.MainControl.Dock = DockStyle.Fill;
            pnlPage.Controls.Add(Item.MainControl);
            lblTitle.Text = Item.Caption;

            if (Item == mnuDashboard)
            {
                dashboardControl.LoadDashboard(true, true, true, true, true, false);
            }
            else if (Item == mnuChanges)
            {
                changesControl.Reload();
            }
            else if (Item == mnuFolders)
            {
                backupFoldersReviewPanel.LoadModules();
            }
            else if (Item == mnuAddRemove)
            {
                // Ticks not yet saved stay when the user comes back to the page.
                if (!addRemoveFolderPanel.UnsavedChanges)
                {
                    addRemoveFolderPanel.SetupFileSystemBrowser();
                }
            }
            else if (Item == mnuSettings)
            {
                LoadModuleSettings();
            }
            else if (Item == mnuDevice)
            {
                LoadDevice();
            }
        }

        /// <summary>
        /// One settings panel per folder of the plan, the first one opened.
        /// </summary>
        private void LoadModuleSettings()
        {
            // The panels are removed and disposed before rebuilding, so each visit reflects the
            // current module list.
            pnlModuleSettings.Controls.Clear();
            foreach (ModuleSettingsControl control in moduleSettingsControls)
            {
                control.Dispose();
            }
            moduleSettingsControls.Clear();

            foreach (XMLModule module in Fenriro.SystemController.SystemController.Instance.GetModuleList())
            {
                ModuleSettingsControl control = new ModuleSettingsControl(module);
                control.Dock = DockStyle.Top;
                moduleSettingsControls.Add(control);
            }

            // Docked controls added last sit on top, so the list is added from its end.
            for (int i = moduleSettingsControls.Count - 1; i >= 0; i--)
            {
                // For folders A, B and C the loop adds C, B and then A, so A shows at the top.
                pnlModuleSettings.Controls.Add(moduleSettingsControls[i]);
            }
            if (moduleSettingsControls.Count > 0)
            {
                // Only the first panel is opened, and the others keep whatever Closed state they
                // were created with.
                moduleSettingsControls[0].Closed = false;
            }
        }

        /// <summary>
        /// Sends each folder whose settings were changed to the engine.
        /// </summary>
        private void btnSaveSettings_Click(object sender, EventArgs e)
        {
            foreach (ModuleSettingsControl control in moduleSettingsControls)
            {
                // Only panels whose settings differ from the saved ones are sent. The module goes
                // by ref, so ModifyModuleDetails may replace it.
                if (control.IsDifferentToSaved())
                {
                    XMLModule module = control.XMLModule;
                    control.SaveSettings(module);
                    MessageEventArgs message;
                    // A dialog appears only when the call fails and also returns a message. A
                    // failure without a message shows nothing.
                    if (Fenriro.SystemController.SystemController.Instance.ModifyModuleDetails(ref module, true, out message) != Definitions.ReturnResult.SUCCESS && message != null)
                    {
                        frmWhDialogBox dialog = new frmWhDialogBox(message);
                        dialog.ShowDialog(this);
                        dialog.Dispose();
                    }
                }
            }

            // The panels are rebuilt from the controller's module list, so they show what is now
            // stored, including for folders whose save failed.
            LoadModuleSettings();
        }

        /// <summary>
        /// A chosen drive is shown even while it is not connected; only no drive at all shows the
        /// link to choose one.
        /// </summary>
        private void LoadDevice()
        {
            LogicalDrive drive = new LogicalDrive();
            MessageEventArgs message;
            // The result of GetChosenDrive is not checked. Whether a drive is passed on depends
            // only on whether a drive name is set.
            Fenriro.SystemController.SystemController.Instance.GetChosenDrive(ref drive, out message);
            string driveName = Fenriro.SystemController.SystemController.Instance.ChosenDriveName();

            backupDeviceControl.LoadDevice((driveName == null || driveName == "") ? null : drive);
            // The device name is added to the page title only when the device control reports one.
            if (backupDeviceControl.DeviceName != "")
            {
                lblTitle.Text = mnuDevice.Caption + ": " + backupDeviceControl.DeviceName;
            }
        }

        private void backupDeviceControl_RefreshRequired(object sender, EventArgs e)
        {
            LoadDevice();
        }

        private void backupFoldersReviewPanel_EditModeClicked(object sender, string Path)
        {
            ShowPage(mnuAddRemove);
            // An empty path opens the page without expanding any folder in the tree.
            if (Path != "")
            {
                addRemoveFolderPanel.ExpandTreeViewPath(Path);
            }
        }

        private void addRemoveFolderPanel_SaveEvent(object sender, EventArgs e)
        {
            // The folder list may have changed, so the trend chart's folder list is reloaded
            // before returning to the folders page.
            dashboardControl.ReloadTrendKPIModuleList();
            ShowPage(mnuFolders);
        }

        private void addRemoveFolderPanel_Closed(object sender, EventArgs e)
        {
            ShowPage(mnuFolders);
        }

        #endregion

        #region Mode

        private void btnMode_Click(object sender, EventArgs e)
        {
            // In Manager mode the Browse button goes through ShowBrowserEvent when a host listens,
            // so the host opens the browser its own way. Without a listener, and always for
            // Manage, the form toggles itself.
            if (mode == Mode.Manager && ShowBrowserEvent != null)
            {
                ShowBrowserEvent(this, new EventArgs());
            }
            else
            {
                ToggleBrowser();
            }
        }

        private void ShowMode()
        {
            if (mode == Mode.Manager)
            {
                this.Text = ProductBrandManager.ProductName + " Manager";
                btnMode.Text = ProductBrandManager.BrowserLabel;
            }
            else
            {
                this.Text = ProductBrandManager.BrowserLabel;
                // In Browser mode the title shows the browser label in place of the page caption.
                // ShowPage puts the caption back when the form returns to Manager mode.
                lblTitle.Text = ProductBrandManager.BrowserLabel;
                btnMode.Text = "Manage";
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private static MenuItem NewMenuItem(string Name, string Caption, Image Icon, MainControlBase Page)
        {
            // Every menu item gets the same colours and is docked to the top. Page is the control
            // ShowPage moves into the page area when the item is clicked.
            MenuItem menuItem = new MenuItem();
            menuItem.Caption = Caption;
            menuItem.CaptionColor = Color.DimGray;
            menuItem.HighlightedColor = Color.SteelBlue;
            menuItem.ActiveColor = Color.Black;
            menuItem.Icon = Icon;
            menuItem.Dock = DockStyle.Top;
            menuItem.Name = Name;
            menuItem.MainControl = Page;
            return menuItem;
        }

        /// <summary>
        /// The pages that are plain controls get a MainControlBase around them, as the menu holds
        /// MainControlBase pages.
        /// </summary>
        private static MainControlBase NewPage(Control Content)
        {
            // The content fills the wrapping page, so it resizes with the page area.
            MainControlBase page = new MainControlBase();
            Content.Dock = DockStyle.Fill;
            page.Controls.Add(Content);
            return page;
        }

        private void InitializeComponent()
        {
            this.pnlTop = new Panel();
            this.lblTitle = new Label();
            this.btnMode = new Button();
            this.pnlMenu = new Panel();
            this.pnlPage = new Panel();
            this.dashboardControl = new DashboardControl();
            this.changesControl = new ChangesControl.ChangesControl();
            this.backupFoldersReviewPanel = new BackupFoldersReviewPanel();
            this.addRemoveFolderPanel = new AddRemoveFolderPanel();
            this.pnlModuleSettings = new Panel();
            this.pnlSettingsButtons = new Panel();
            this.btnSaveSettings = new Button();
            this.backupDeviceControl = new BackupDeviceControl();
            this.pnlTop.SuspendLayout();
            this.pnlMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = Color.SteelBlue;
            this.pnlTop.Controls.Add(this.lblTitle);
            this.pnlTop.Controls.Add(this.btnMode);
            this.pnlTop.Dock = DockStyle.Top;
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new Size(984, 40);
            this.pnlTop.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            this.lblTitle.ForeColor = Color.White;
            this.lblTitle.Location = new Point(12, 10);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.TabIndex = 0;
            // 
            // btnMode
            // 
            this.btnMode.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnMode.BackColor = Color.WhiteSmoke;
            this.btnMode.Location = new Point(842, 8);
            this.btnMode.Name = "btnMode";
            this.btnMode.Size = new Size(130, 25);
            this.btnMode.TabIndex = 1;
            this.btnMode.UseVisualStyleBackColor = false;
            this.btnMode.Click += new EventHandler(this.btnMode_Click);
            // 
            // pnlModuleSettings
            // 
            this.pnlModuleSettings.AutoScroll = true;
            this.pnlModuleSettings.Dock = DockStyle.Fill;
            this.pnlModuleSettings.Name = "pnlModuleSettings";
            // 
            // pnlSettingsButtons
            // 
            this.pnlSettingsButtons.Controls.Add(this.btnSaveSettings);
            this.pnlSettingsButtons.Dock = DockStyle.Bottom;
            this.pnlSettingsButtons.Name = "pnlSettingsButtons";
            this.pnlSettingsButtons.Size = new Size(760, 40);
            // 
            // btnSaveSettings
            // 
            this.btnSaveSettings.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSaveSettings.Image = Resources.SaveSmall;
            this.btnSaveSettings.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnSaveSettings.Location = new Point(650, 8);
            this.btnSaveSettings.Name = "btnSaveSettings";
            this.btnSaveSettings.Size = new Size(100, 25);
            this.btnSaveSettings.TabIndex = 0;
            this.btnSaveSettings.Text = "Save";
            this.btnSaveSettings.Click += new EventHandler(this.btnSaveSettings_Click);
            // 
            // menu items, one per page
            // 
            MainControlBase settingsPage = new MainControlBase();
            settingsPage.Controls.Add(this.pnlModuleSettings);
            settingsPage.Controls.Add(this.pnlSettingsButtons);
            this.backupDeviceControl.Dock = DockStyle.Top;
            MainControlBase devicePage = new MainControlBase();
            devicePage.Controls.Add(this.backupDeviceControl);
            this.mnuDashboard = NewMenuItem("mnuDashboard", "Dashboard", Resources.Star32, this.dashboardControl);
            this.mnuChanges = NewMenuItem("mnuChanges", "Pending Changes", Resources.move24, this.changesControl);
            this.mnuFolders = NewMenuItem("mnuFolders", "Backup Folders", Resources.restoremodule16, NewPage(this.backupFoldersReviewPanel));
            this.mnuAddRemove = NewMenuItem("mnuAddRemove", "Add / Remove Folders", Resources.configuration16, NewPage(this.addRemoveFolderPanel));
            this.mnuSettings = NewMenuItem("mnuSettings", "Backup Settings", Resources.configuration24, settingsPage);
            this.mnuDevice = NewMenuItem("mnuDevice", "Backup Drive", Resources.Drive_Primary_32, devicePage);
            // 
            // pnlMenu
            // 
            this.pnlMenu.BackColor = Color.White;
            this.pnlMenu.Controls.Add(this.mnuDevice);
            this.pnlMenu.Controls.Add(this.mnuSettings);
            this.pnlMenu.Controls.Add(this.mnuAddRemove);
            this.pnlMenu.Controls.Add(this.mnuFolders);
            this.pnlMenu.Controls.Add(this.mnuChanges);
            this.pnlMenu.Controls.Add(this.mnuDashboard);
            this.pnlMenu.Dock = DockStyle.Left;
            this.pnlMenu.Name = "pnlMenu";
            this.pnlMenu.Padding = new Padding(0, 10, 0, 0);
            this.pnlMenu.Size = new Size(224, 621);
            this.pnlMenu.TabIndex = 1;
            // 
            // pnlPage
            // 
            this.pnlPage.BackColor = Color.WhiteSmoke;
            this.pnlPage.Dock = DockStyle.Fill;
            this.pnlPage.Name = "pnlPage";
            this.pnlPage.TabIndex = 2;
            // 
            // frmControlPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(984, 661);
            this.Controls.Add(this.pnlPage);
            this.Controls.Add(this.pnlMenu);
            this.Controls.Add(this.pnlTop);
            this.MinimumSize = new Size(800, 600);
            this.Name = "frmControlPanel";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.pnlMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
