/*
 * Builds a pop-up panel from the controller's module list, with one row per include of each
 * module, and places it at the bottom right of the primary screen's work area. Clicking a row
 * looks up that module's snapshots. If a successful one exists, it becomes the active snapshot and
 * the browser is navigated to the include. Otherwise the panel falls back to the plain browser
 * launch. Every choice raises at most one event and then closes the panel. The caller has to
 * subscribe to the events before the click happens; when no handler is attached, the click only
 * closes the panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Properties;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// The small panel a left click on the tray icon opens above the tray: the backed-up folders,
    /// each opening the browser on itself, and buttons for the browser and the control panel.
    /// Each choice closes the panel.
    /// </summary>
    public class frmQuickLaunch : Form
    {
        public event EventHandler LaunchBrowserEvent;
        public event EventHandler LaunchControlPanelEvent;
        public event OnNavigateBrowserEvent NavigateBrowserEvent;

        private IContainer components = null;
        private Label lblFolders;
        private ListView lstFolders;
        private ColumnHeader colFolder;
        private Panel pnlButtons;
        private Button btnBrowse;
        private Button btnManage;

        public frmQuickLaunch()
        {
            InitializeComponent();

            this.Icon = ProductBrandManager.ProductIcon;
            this.Text = ProductBrandManager.ProductName;
            btnBrowse.Text = ProductBrandManager.BrowserLabel;
            LoadFolders();

            // Just above the tray, in the bottom right corner of the screen.
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // Width and Height cover the whole window, border included, so its right and bottom
            // edges meet the work area's edges. StartPosition is Manual, so this Location is kept
            // when the form is shown.
            this.Location = new Point(area.Right - this.Width, area.Bottom - this.Height);
        }

        /// <summary>
        /// One row per folder of the plan; the tag keeps its module and include.
        /// </summary>
        private void LoadFolders()
        {
            lstFolders.Items.Clear();
            foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
            {
                foreach (XMLInclude include in module.IncludeList)
                {
                    // The final slash is removed first so that a path like "C:\Docs\" yields
                    // "Docs". If no name is left, the full path is shown instead.
                    string name = WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(include.Path));
                    ListViewItem item = lstFolders.Items.Add(name == "" ? include.Path : name);
                    item.ToolTipText = include.Path;
                    // Both objects are kept because navigating needs the module for the snapshot
                    // lookup and the include for the target folder.
                    item.Tag = new object[] { module, include };
                }
            }
        }

        /// <summary>
        /// The browser opens on the newest backup of the folder, made its active snapshot here; a
        /// folder not yet backed up opens the browser at its menu of folders.
        /// </summary>
        private void lstFolders_ItemActivate(object sender, EventArgs e)
        {
            if (lstFolders.SelectedItems.Count == 1)
            {
                object[] tag = (object[])lstFolders.SelectedItems[0].Tag;
                XMLModule module = (XMLModule)tag[0];
                XMLResultsCollection results;
                SystemController.SystemController.Instance.GetSnapshotList(out results, module.ModuleName, 1);
                // The last entry with a SUCCESS result is taken. Failed snapshots are skipped.
                XMLResults latest = results.ResultsList.FindLast(delegate(XMLResults r) { return r.SnapshotResult == Definitions.OperationResults.SUCCESS; });
                if (latest != null && NavigateBrowserEvent != null)
                {
                    // The active snapshot is set before the event is raised, so the handler
                    // already sees it.
                    Fenriro.Interface.UISystemController.ActiveSnapshot = latest;
                    NavigateBrowserEvent(this, true, module, (XMLInclude)tag[1], false, true, "");
                }
                else if (LaunchBrowserEvent != null)
                {
                    LaunchBrowserEvent(this, new EventArgs());
                }
            }
            // The panel closes even when the selection was not exactly one row and nothing was
            // raised.
            Close();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (LaunchBrowserEvent != null)
            {
                LaunchBrowserEvent(this, new EventArgs());
            }
            Close();
        }

        private void btnManage_Click(object sender, EventArgs e)
        {
            if (LaunchControlPanelEvent != null)
            {
                LaunchControlPanelEvent(this, new EventArgs());
            }
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblFolders = new Label();
            lstFolders = new ListView();
            colFolder = new ColumnHeader();
            pnlButtons = new Panel();
            btnBrowse = new Button();
            btnManage = new Button();
            pnlButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblFolders
            // 
            lblFolders.Dock = DockStyle.Top;
            lblFolders.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
            lblFolders.ForeColor = Color.DimGray;
            lblFolders.Name = "lblFolders";
            lblFolders.Padding = new Padding(6, 6, 0, 0);
            lblFolders.Size = new Size(300, 24);
            lblFolders.TabIndex = 0;
            lblFolders.Text = "Browse the backups of a folder:";
            // 
            // lstFolders
            // 
            lstFolders.Activation = ItemActivation.OneClick;
            lstFolders.BorderStyle = BorderStyle.None;
            lstFolders.Columns.Add(colFolder);
            lstFolders.Dock = DockStyle.Fill;
            lstFolders.ForeColor = Color.SteelBlue;
            lstFolders.FullRowSelect = true;
            lstFolders.HeaderStyle = ColumnHeaderStyle.None;
            lstFolders.HotTracking = true;
            lstFolders.MultiSelect = false;
            lstFolders.Name = "lstFolders";
            lstFolders.ShowItemToolTips = true;
            lstFolders.TabIndex = 1;
            lstFolders.View = View.Details;
            lstFolders.ItemActivate += new EventHandler(lstFolders_ItemActivate);
            // 
            // colFolder
            // 
            colFolder.Width = 280;
            // 
            // pnlButtons
            // 
            pnlButtons.BackgroundImage = Resources.Dimmed;
            pnlButtons.BackgroundImageLayout = ImageLayout.Stretch;
            pnlButtons.Controls.Add(btnBrowse);
            pnlButtons.Controls.Add(btnManage);
            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Size = new Size(300, 40);
            pnlButtons.TabIndex = 2;
            // 
            // btnBrowse
            // 
            btnBrowse.Image = Resources.restoremodule16;
            btnBrowse.ImageAlign = ContentAlignment.MiddleLeft;
            btnBrowse.Location = new Point(8, 8);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(136, 25);
            btnBrowse.TabIndex = 0;
            btnBrowse.Click += new EventHandler(btnBrowse_Click);
            // 
            // btnManage
            // 
            btnManage.Image = Resources.configuration16;
            btnManage.ImageAlign = ContentAlignment.MiddleLeft;
            btnManage.Location = new Point(156, 8);
            btnManage.Name = "btnManage";
            btnManage.Size = new Size(136, 25);
            btnManage.TabIndex = 1;
            btnManage.Text = "Manage...";
            btnManage.Click += new EventHandler(btnManage_Click);
            // 
            // frmQuickLaunch
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(300, 260);
            Controls.Add(lstFolders);
            Controls.Add(pnlButtons);
            Controls.Add(lblFolders);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmQuickLaunch";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
