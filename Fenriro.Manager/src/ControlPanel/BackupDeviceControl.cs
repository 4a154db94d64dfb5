/*
 * Shows the connected state of the chosen backup drive and whether a second drive is set up,
 * reading both from the SystemController singleton. The constructor subscribes to the singleton's
 * chosen-drive events, and each event is marshalled to the UI thread, where it sets Connected and
 * so updates the status label. LoadDevice fills the whole display and must run on the UI thread.
 * The setup and drive manager links open modal dialogs, and when a dialog reports a change the
 * control raises RefreshRequired for its host. The refresh link runs a BackgroundWorker, which
 * reads the connected field that the UI thread writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.UICommon;

namespace Fenriro.Manager.ControlPanel
{
    public class BackupDeviceControl : UserControl
    {
        #region Public Members

        /// <summary>
        /// Matches ToggleConnected so that BeginInvoke can call it with the bool boxed in an object
        /// array.
        /// </summary>
        public delegate void ToggleConnectedDelegate(bool Connected);

        /// <summary>
        /// Raised synchronously on the UI thread with this control as sender, and only after a
        /// dialog reports a change; cancelled or unchanged dialogs raise nothing.
        /// </summary>
        public event EventHandler RefreshRequired;

        /// <summary>
        /// Setting this stores the name and changes no control. LoadDevice writes deviceName
        /// directly rather than through this property.
        /// </summary>
        public string DeviceName
        {
            get { return deviceName; }

            set
            {
                deviceName = value;
            }
        }

        public bool Connected
        {
            get
            {
                return connected;
            }
            // This setter updates controls, so it must run on the UI thread. Only the text and
            // colour show the state; the image is the same either way.
            set
            {
                connected = value;

                if (connected)
                {
                    pbDeviceImage.Image = global::Fenriro.Manager.Properties.Resources.Drive_Primary_32;
                    lblDeviceStatus.Text = "connected";
                    lblDeviceStatus.ForeColor = System.Drawing.Color.Green;
                }
                else
                {
                    pbDeviceImage.Image = global::Fenriro.Manager.Properties.Resources.Drive_Primary_32;
                    lblDeviceStatus.Text = "disconnected";
                    lblDeviceStatus.ForeColor = System.Drawing.Color.Red;
                }
            }
        }
        #endregion

        #region Private Members

        private string deviceName = "";
        /// <summary>
        /// Starts false, so until LoadDevice or a drive event sets it, the refresh worker passes
        /// false to DriveFireEventIfStale.
        /// </summary>
        private bool connected = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pbDeviceImage;
        private System.Windows.Forms.Label lblDeviceStatus;
        private System.Windows.Forms.Label btnRefresh;
        private System.ComponentModel.BackgroundWorker bgwRefreshDrives;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblDevice2Label;
        private System.Windows.Forms.Label lblDeviceLabel;
        private System.Windows.Forms.PictureBox pbDevice2Image;
        private System.Windows.Forms.Panel pnlDiv;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblOpenDriveManager;
        private System.Windows.Forms.Panel pnlDrive1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblConfigureDevice2;
        private System.Windows.Forms.Label lblConfigureDevice;

        #endregion

        #region Constructors

        public BackupDeviceControl()
        {
            // Controls must exist before the drive events are subscribed, because a connect event
            // can arrive at any time after registration and its update touches the labels.
            InitializeComponent();

            // Calling RegisterSystemControllerEventHandlers again would add duplicate handlers, so
            // each event would queue two identical updates.
            RegisterSystemControllerEventHandlers();
        }
        #endregion

        /// <summary>
        /// The singleton holds a reference to this control until
        /// UnregisterSystemControllerEventHandlers is called, so events keep arriving after the
        /// control is closed unless that is done.
        /// </summary>
        public void RegisterSystemControllerEventHandlers()
        {
            // Register to receive the chosen drive events
            Fenriro.SystemController.SystemController.Instance.ChosenDriveConnected += new DriveEventHandler(Instance_ChosenDriveConnected);
            Fenriro.SystemController.SystemController.Instance.ChosenDriveDisconnected += new DriveEventHandler(Instance_ChosenDriveDisconnected);
        }

        public void UnregisterSystemControllerEventHandlers()
        {
            // Stop receiving the chosen drive events
            Fenriro.SystemController.SystemController.Instance.ChosenDriveConnected -= new DriveEventHandler(Instance_ChosenDriveConnected);
            // Removal with a new delegate instance works because delegates compare equal by target
            // and method. If no matching handler was added, nothing is removed.
            Fenriro.SystemController.SystemController.Instance.ChosenDriveDisconnected -= new DriveEventHandler(Instance_ChosenDriveDisconnected);
        }

        void Instance_ChosenDriveDisconnected(object sender, DriveEventArgs e)
        {
            ToggleConnected_ThreadSafe(false);
        }

        void Instance_ChosenDriveConnected(object sender, DriveEventArgs e)
        {
            ToggleConnected_ThreadSafe(true);
        }

        /// <summary>
        /// A null Device shows the setup link and an alert icon. Otherwise the name and connected
        /// state are read from SystemController, not from Device.
        /// </summary>
        public void LoadDevice(LogicalDrive Device)
        {
            MessageEventArgs m;

            if (Device == null)
            {
                lblConfigureDevice.Visible = true;
                lblDeviceLabel.Visible = false;
                lblDeviceStatus.Visible = false;

                // In this branch deviceName and connected keep whatever values they had before.
                pbDeviceImage.Image = global::Fenriro.Manager.Properties.Resources.DriveAlert32;
            }
            else
            {
                lblConfigureDevice.Visible = false;
                lblDeviceLabel.Visible = true;
                lblDeviceStatus.Visible = true;

                // Formatting through "{0}" turns a null name into an empty string, so deviceName
                // is never null after this line.
                deviceName = string.Format("{0}", Fenriro.SystemController.SystemController.Instance.ChosenDriveName());

                // The message returned by IsChosenDriveConnected is not used here.
                m = null;
                // Assigning the property rather than the field also updates the status text and
                // colour, e.g. false gives "disconnected" in red.
                Connected = Fenriro.SystemController.SystemController.Instance.IsChosenDriveConnected(out m);
            }

            // Read in both branches, so the second-drive section updates even when no primary
            // drive is set up.
            string s = Fenriro.SystemController.SystemController.Instance.GetRedundantDriveDescription();

            // A null or empty description means no second drive is set up, so the setup link is
            // shown in place of the label.
            if (s == null || s == "")
            {
                lblConfigureDevice2.Visible = true;
                lblDevice2Label.Visible = false;

                pbDevice2Image.Image = global::Fenriro.Manager.Properties.Resources.Drive2nd_32;
            }
            else
            {
                lblConfigureDevice2.Visible = false;
                lblDevice2Label.Visible = true;

                pbDevice2Image.Image = global::Fenriro.Manager.Properties.Resources.Drive2nd_32;
            }
        }

        #region Handle thread safety

        /// <summary>
        /// Drive events from SystemController may be raised off the UI thread, so the change is
        /// posted to the UI thread with BeginInvoke instead of setting Connected directly.
        /// BeginInvoke does not wait for the update to run.
        /// </summary>
        private void ToggleConnected_ThreadSafe(bool Connected)
        {
            try
            {
                ToggleConnectedDelegate tcd = new ToggleConnectedDelegate(ToggleConnected);

                // BeginInvoke throws InvalidOperationException when the control has no window
                // handle, for example after it has been closed; the catch writes the message to
                // the console and drops the update.
                BeginInvoke(tcd, new object[] { Connected });
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        private void ToggleConnected(bool Connected)
        {
            // The parameter hides the property, so "this." is needed; without it the line would
            // assign the parameter and the display would not change.
            this.Connected = Connected;
        }

        #endregion Threadsafe

        /// <summary>
        /// Wired to lblConfigureDevice. The dialog is disposed on every path after ShowDialog
        /// returns, whatever the result.
        /// </summary>
        private void lblChooseDevice_Click(object sender, EventArgs e)
        {
            frmDriveSelector df = new frmDriveSelector();

            // Tell the world we are about to change TorviNix settings
            if (df.ShowDialog(this) == DialogResult.OK)
            {
                if (RefreshRequired != null)
                {
                    RefreshRequired(this, new EventArgs());
                }
            }

            df.Dispose();
        }

        /// <summary>
        /// Has the same body as lblChooseDevice_Click, so a change to one would need the same
        /// change in the other for them to behave alike.
        /// </summary>
        private void lblChangeDevice_Click(object sender, EventArgs e)
        {
            frmDriveSelector df = new frmDriveSelector();

            // Tell the world we are about to change TorviNix settings
            if (df.ShowDialog(this) == DialogResult.OK)
            {
                if (RefreshRequired != null)
                {
                    RefreshRequired(this, new EventArgs());
                }
            }

            df.Dispose();
        }

        private void pnlStatus_SizeChanged(object sender, EventArgs e)
        {
            DeviceName = deviceName;
        }

        private void lblDeviceName_Click(object sender, EventArgs e)
        {

        }

        private void pbDeviceImage_Click(object sender, EventArgs e)
        {

        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // RunWorkerAsync throws while a run is in progress, so clicks during a refresh are
            // ignored.
            if (bgwRefreshDrives.IsBusy == false)
            {
                // This text acts as the busy indicator, and RunWorkerCompleted restores it.
                btnRefresh.Text = "Refreshing...";
                bgwRefreshDrives.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread and must not touch controls. connected is read here without
        /// marshalling.
        /// </summary>
        private void bgwRefreshDrives_DoWork(object sender, DoWorkEventArgs e)
        {
            List<LogicalDrive> drives = new List<LogicalDrive>();
            Fenriro.Common.Definitions.ReturnResult result;

            // A non-null, non-empty UNC path takes the first branch, which passes the last known
            // connected state to DriveFireEventIfStale; otherwise the logical drives are
            // rescanned.
            if (Fenriro.SystemController.SystemController.Instance.GetUNCPath() != null && Fenriro.SystemController.SystemController.Instance.GetUNCPath() != "")
            {
                Fenriro.SystemController.SystemController.Instance.DriveFireEventIfStale(connected);
            }
            else
            {
                // The refreshed list is discarded. Only a failure is acted on, by flagging the
                // list as incomplete for other UI code and logging it.
                result = Fenriro.SystemController.SystemController.Instance.RefreshLogicalDrivesNoTimeout(ref drives);

                if (result == Fenriro.Common.Definitions.ReturnResult.failed)
                {
                    UISystemController.IncompleteDriveList = true;
                    UILogProvider.WriteToLog(string.Format("BackupDeviceControl - Refresh - Drive list is incomplete and cannot be refreshed."));
                }
            }
        }

        /// <summary>
        /// Raised on the UI thread that started the worker, even if DoWork threw, so the label is
        /// always reset.
        /// </summary>
        private void bgwRefreshDrives_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This must match the designer text so the link looks the same before and after a
            // refresh.
            btnRefresh.Text = "Refresh status";
        }

        /// <summary>
        /// Also handles clicks on lblConfigureDevice2. The host is told to reload only when the
        /// drive manager reports a change.
        /// </summary>
        private void lblOpenDriveManager_Click(object sender, EventArgs e)
        {
            frmDriveManager fdm = new frmDriveManager();

            // ShowDialog blocks until the manager closes. Its DialogResult is ignored; only the
            // form's RefreshRequired flag decides whether the host is told.
            fdm.ShowDialog(this);

            // Refresh the display if a drive was changed
            if (fdm.RefreshRequired == true)
            {
                if (RefreshRequired != null)
                {
                    RefreshRequired(this, new EventArgs());
                }
            }

            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            fdm.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so this test fails and only the
            // base class disposes the child controls. Drive events are not unsubscribed here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places every child control in pnlDrive1, which is docked to fill the control, and wires
        /// the handlers. Both lblOpenDriveManager and lblConfigureDevice2 go to
        /// lblOpenDriveManager_Click, lblConfigureDevice goes to lblChooseDevice_Click, and
        /// btnRefresh starts the worker. Layout is suspended while the controls are added, and the
        /// picture boxes are initialised in BeginInit/EndInit pairs.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.btnRefresh = new System.Windows.Forms.Label();
            this.lblDeviceStatus = new System.Windows.Forms.Label();
            this.bgwRefreshDrives = new System.ComponentModel.BackgroundWorker();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblOpenDriveManager = new System.Windows.Forms.Label();
            this.pnlDiv = new System.Windows.Forms.Panel();
            this.lblDevice2Label = new System.Windows.Forms.Label();
            this.lblDeviceLabel = new System.Windows.Forms.Label();
            this.pnlDrive1 = new System.Windows.Forms.Panel();
            this.lblConfigureDevice2 = new System.Windows.Forms.Label();
            this.lblConfigureDevice = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pbDeviceImage = new System.Windows.Forms.PictureBox();
            this.pbDevice2Image = new System.Windows.Forms.PictureBox();
            this.pnlDrive1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDeviceImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDevice2Image)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(121, 62);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(9, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "|";
            // 
            // btnRefresh
            // 
            this.btnRefresh.AutoSize = true;
            this.btnRefresh.BackColor = System.Drawing.Color.Transparent;
            this.btnRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnRefresh.ForeColor = System.Drawing.Color.SteelBlue;
            this.btnRefresh.Location = new System.Drawing.Point(48, 60);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(74, 13);
            this.btnRefresh.TabIndex = 15;
            this.btnRefresh.Text = "Refresh status";
            this.btnRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // lblDeviceStatus
            // 
            this.lblDeviceStatus.AutoSize = true;
            this.lblDeviceStatus.BackColor = System.Drawing.Color.Transparent;
            this.lblDeviceStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblDeviceStatus.ForeColor = System.Drawing.Color.Green;
            this.lblDeviceStatus.Location = new System.Drawing.Point(166, 16);
            this.lblDeviceStatus.Name = "lblDeviceStatus";
            this.lblDeviceStatus.Size = new System.Drawing.Size(102, 15);
            this.lblDeviceStatus.TabIndex = 0;
            this.lblDeviceStatus.Text = "[Device Status]";
            // 
            // bgwRefreshDrives
            // 
            this.bgwRefreshDrives.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwRefreshDrives_DoWork);
            this.bgwRefreshDrives.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwRefreshDrives_RunWorkerCompleted);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.LightGray;
            this.panel1.Location = new System.Drawing.Point(50, 55);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(224, 1);
            this.panel1.TabIndex = 10;
            // 
            // lblOpenDriveManager
            // 
            this.lblOpenDriveManager.AutoSize = true;
            this.lblOpenDriveManager.BackColor = System.Drawing.Color.Transparent;
            this.lblOpenDriveManager.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblOpenDriveManager.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblOpenDriveManager.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblOpenDriveManager.Location = new System.Drawing.Point(145, 60);
            this.lblOpenDriveManager.Name = "lblOpenDriveManager";
            this.lblOpenDriveManager.Size = new System.Drawing.Size(115, 13);
            this.lblOpenDriveManager.TabIndex = 9;
            this.lblOpenDriveManager.Text = "Open Drive Manager...";
            this.lblOpenDriveManager.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblOpenDriveManager.Click += new System.EventHandler(this.lblOpenDriveManager_Click);
            // 
            // pnlDiv
            // 
            this.pnlDiv.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlDiv.BackColor = System.Drawing.Color.LightGray;
            this.pnlDiv.Location = new System.Drawing.Point(50, 34);
            this.pnlDiv.Name = "pnlDiv";
            this.pnlDiv.Size = new System.Drawing.Size(224, 1);
            this.pnlDiv.TabIndex = 8;
            // 
            // lblDevice2Label
            // 
            this.lblDevice2Label.AutoSize = true;
            this.lblDevice2Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblDevice2Label.ForeColor = System.Drawing.Color.DimGray;
            this.lblDevice2Label.Location = new System.Drawing.Point(48, 37);
            this.lblDevice2Label.Name = "lblDevice2Label";
            this.lblDevice2Label.Size = new System.Drawing.Size(200, 15);
            this.lblDevice2Label.TabIndex = 7;
            this.lblDevice2Label.Text = "A 2nd Backup Drive has been setup";
            // 
            // lblDeviceLabel
            // 
            this.lblDeviceLabel.AutoSize = true;
            this.lblDeviceLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblDeviceLabel.ForeColor = System.Drawing.Color.DimGray;
            this.lblDeviceLabel.Location = new System.Drawing.Point(48, 16);
            this.lblDeviceLabel.Name = "lblDeviceLabel";
            this.lblDeviceLabel.Size = new System.Drawing.Size(119, 15);
            this.lblDeviceLabel.TabIndex = 5;
            this.lblDeviceLabel.Text = "Your Backup Drive is";
            // 
            // pnlDrive1
            // 
            this.pnlDrive1.Controls.Add(this.lblConfigureDevice2);
            this.pnlDrive1.Controls.Add(this.lblConfigureDevice);
            this.pnlDrive1.Controls.Add(this.pictureBox1);
            this.pnlDrive1.Controls.Add(this.lblDeviceStatus);
            this.pnlDrive1.Controls.Add(this.pbDeviceImage);
            this.pnlDrive1.Controls.Add(this.pbDevice2Image);
            this.pnlDrive1.Controls.Add(this.panel1);
            this.pnlDrive1.Controls.Add(this.lblDeviceLabel);
            this.pnlDrive1.Controls.Add(this.label2);
            this.pnlDrive1.Controls.Add(this.lblDevice2Label);
            this.pnlDrive1.Controls.Add(this.lblOpenDriveManager);
            this.pnlDrive1.Controls.Add(this.btnRefresh);
            this.pnlDrive1.Controls.Add(this.pnlDiv);
            this.pnlDrive1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDrive1.Location = new System.Drawing.Point(0, 0);
            this.pnlDrive1.Name = "pnlDrive1";
            this.pnlDrive1.Size = new System.Drawing.Size(292, 90);
            this.pnlDrive1.TabIndex = 5;
            // 
            // lblConfigureDevice2
            // 
            this.lblConfigureDevice2.AutoSize = true;
            this.lblConfigureDevice2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblConfigureDevice2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblConfigureDevice2.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblConfigureDevice2.Location = new System.Drawing.Point(48, 39);
            this.lblConfigureDevice2.Name = "lblConfigureDevice2";
            this.lblConfigureDevice2.Size = new System.Drawing.Size(198, 13);
            this.lblConfigureDevice2.TabIndex = 19;
            this.lblConfigureDevice2.Text = "Click here to setup a 2nd Backup Drive...";
            this.lblConfigureDevice2.Click += new System.EventHandler(this.lblOpenDriveManager_Click);
            // 
            // lblConfigureDevice
            // 
            this.lblConfigureDevice.AutoSize = true;
            this.lblConfigureDevice.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblConfigureDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblConfigureDevice.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblConfigureDevice.Location = new System.Drawing.Point(48, 16);
            this.lblConfigureDevice.Name = "lblConfigureDevice";
            this.lblConfigureDevice.Size = new System.Drawing.Size(177, 13);
            this.lblConfigureDevice.TabIndex = 18;
            this.lblConfigureDevice.Text = "Click here to setup a Backup Drive...";
            this.lblConfigureDevice.Click += new System.EventHandler(this.lblChooseDevice_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.pictureBox1.Image = global::Fenriro.Manager.Properties.Resources.configuration24;
            this.pictureBox1.Location = new System.Drawing.Point(130, 60);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 17;
            this.pictureBox1.TabStop = false;
            // 
            // pbDeviceImage
            // 
            this.pbDeviceImage.BackColor = System.Drawing.Color.Transparent;
            this.pbDeviceImage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pbDeviceImage.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.pbDeviceImage.Image = global::Fenriro.Manager.Properties.Resources.Drive_Primary_32;
            this.pbDeviceImage.Location = new System.Drawing.Point(14, 10);
            this.pbDeviceImage.Name = "pbDeviceImage";
            this.pbDeviceImage.Size = new System.Drawing.Size(32, 32);
            this.pbDeviceImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbDeviceImage.TabIndex = 1;
            this.pbDeviceImage.TabStop = false;
            // 
            // pbDevice2Image
            // 
            this.pbDevice2Image.BackColor = System.Drawing.Color.Transparent;
            this.pbDevice2Image.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pbDevice2Image.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.pbDevice2Image.Image = global::Fenriro.Manager.Properties.Resources.Drive2nd_32;
            this.pbDevice2Image.Location = new System.Drawing.Point(14, 44);
            this.pbDevice2Image.Name = "pbDevice2Image";
            this.pbDevice2Image.Size = new System.Drawing.Size(32, 32);
            this.pbDevice2Image.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbDevice2Image.TabIndex = 3;
            this.pbDevice2Image.TabStop = false;
            // 
            // BackupDeviceControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Controls.Add(this.pnlDrive1);
            this.Name = "BackupDeviceControl";
            this.Size = new System.Drawing.Size(292, 90);
            this.pnlDrive1.ResumeLayout(false);
            this.pnlDrive1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDeviceImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDevice2Image)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
