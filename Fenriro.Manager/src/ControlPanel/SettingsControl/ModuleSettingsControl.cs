/*
 * Edits one module's settings in a collapsible WinForms panel: backup frequency, plug-and-protect,
 * reverse-delta tweaks, shadow copy, version purging and a daily window with backups disabled. The
 * constructor that takes a module fills the controls through LoadSettings, which clamps stored
 * values into each control's range and turns hours into days where that fits. User edits raise
 * PropertyChanged, and the checkbox handlers enable or disable the inputs that depend on them.
 * SaveSettings maps the controls back into a module, and IsDifferentToSaved saves into a scratch
 * module and compares it with the live one. The collapsed or expanded state lives in closed and is
 * applied by ToggleOpenedClosed, which sets Height and raises CollapseEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Fenriro.Common;
using static Fenriro.Common.Definitions;
using Fenriro.UICommon;

namespace Fenriro.Manager.ControlPanel.SettingsControl
{
	/// <summary>
	/// Collapsible panel that loads one XMLModule's settings into its controls and writes them back
	/// on save.
	/// </summary>
	public class ModuleSettingsControl : UserControl
	{
		#region Controls

		/// <summary>
		/// Owns toolTip1, which is created with it in InitializeComponent, and is disposed in
		/// Dispose.
		/// </summary>
		private IContainer components;

		/// <summary>
		/// Header strip docked at the top. Its height (44 as designed) is the whole control's
		/// height when collapsed.
		/// </summary>
		private Panel pnlTop;
		private PictureBox btnHide;
		/// <summary>
		/// Docked Fill and holds all four setting groups. Collapsing hides it by shrinking the
		/// control's Height, not by changing Visible.
		/// </summary>
		private Panel pnlDetails;
		private PictureBox btnShow;
		/// <summary>
		/// Filled from ModuleName or the Title setter. Clicking it runs btnShow_Click, so the
		/// header text toggles the panel too.
		/// </summary>
		protected Label lblTitle;
		private GroupBox grpFrequency;
		private NumericUpDown numFrequency;
		/// <summary>
		/// Read together with chkFrequency and the unit text to pick the Frequency value that
		/// SaveSettings writes.
		/// </summary>
		private CheckBox chkOnConnect;

		/// <summary>
		/// Raised on any edit. A single frequency unit change may raise it several times, because
		/// the unit handler is wired to SelectedIndexChanged, TextChanged and Click.
		/// </summary>
		public event EventHandler PropertyChanged;
		
		/// <summary>
		/// The setter only stores the reference. The controls keep their old values until
		/// LoadSettings is called again.
		/// </summary>
		public XMLModule XMLModule {
			get {
				return this.xmlModule;
			}
			set {
				this.xmlModule = value;
			}
		}

		private GroupBox grpRD;
		private Label label1;
		/// <summary>
		/// Designer range is 5 to 1000, and 30 is the value used when the periodic full copy is
		/// off.
		/// </summary>
		private NumericUpDown numRestartDelta;
		private CheckBox chkReverseDelta;
		private CheckBox chkRestartDelta;
		private GroupBox grpVSS;
		private CheckBox CheckContinueVSS;
		private CheckBox CheckVSS;
		protected Label lblTitlePart;
		private PictureBox pbIcon;
		private Panel pnlDiv;
		private Panel pnlDiv2;
		private ToolTip toolTip1;
		private Panel pnlDiv3;
		private Label label2;
		/// <summary>
		/// Has no designer Minimum, so the NumericUpDown default of 0 applies; the range is 0 to
		/// 10000 MB.
		/// </summary>
		private NumericUpDown numDeltaMinSize;
		/// <summary>
		/// DropDownList holding exactly "Minute(s)", "Hour(s)" and "Day(s)"; LoadSettings,
		/// SaveSettings and the unit handler all compare against these literal texts.
		/// </summary>
		private ComboBox cmbFrequency;
		private CheckBox chkFrequency;
		private PictureBox pictureBox3;
		private PictureBox pictureBox5;
		private PictureBox pictureBox4;
		private PictureBox pictureBox2;
		private PictureBox pictureBox1;
		private GroupBox groupBox1;
		private PictureBox pictureBox7;
		private CheckBox chkMaintenance;
		private ComboBox cmbMaintenanceTimespan;
		private Label lblMaintenanceWarning;
		private PictureBox pbMaintenanceWarning;
		private Label label3;
		/// <summary>
		/// Limit in GB, range 1 to 10000, default 20.
		/// </summary>
		private NumericUpDown numStorageLimit;
		private CheckBox chkMaintenanceTrim;
		/// <summary>
		/// Pickers use the HH:mm format with an up-down spinner; only the time part is read on
		/// save.
		/// </summary>
		private DateTimePicker dtBackupTimeTo;
		private Label label4;
		private DateTimePicker dtBackupTimeFrom;
		private CheckBox chkBackupTimes;

		public event EventHandler CollapseEvent;
		#endregion
		
		/// <summary>
		/// The live module. SaveSettings() writes straight into it, and IsDifferentToSaved compares
		/// the panel's values against it.
		/// </summary>
		private XMLModule xmlModule;
		
		public bool Closed {
			get { return this.closed; }
			// Every assignment re-applies the layout and raises CollapseEvent, even when the value
			// is unchanged.
			set {
				this.closed = value;
				this.ToggleOpenedClosed();
			}
		}

		public string Title {
			set { this.lblTitle.Text = value; }
		}

		/// <summary>
		/// Starts true, so the ToggleOpenedClosed call in each constructor lays the panel out
		/// collapsed.
		/// </summary>
		private bool closed = true;

		/// <summary>
		/// Leaves xmlModule null; XMLModule must be set before LoadSettings or SaveSettings() is
		/// called.
		/// </summary>
		public ModuleSettingsControl()
		{
			// Must come first, because every control field is null until InitializeComponent
			// creates it.
			InitializeComponent();
			
			// Runs after InitializeComponent because the placeholder text comes from the
			// designer-set captions.
			this.grpRD.Text = this.grpRD.Text.Replace("[%ReverseDeltaName%]", ProductBrandManager.ReverseDeltaName);
			this.chkReverseDelta.Text = this.chkReverseDelta.Text.Replace("[%ReverseDeltaName%]", ProductBrandManager.ReverseDeltaName);

			// Applies only the collapsed layout. Unlike the other constructor, this one does not
			// load any settings.
			this.ToggleOpenedClosed ();
		}

		/// <summary>
		/// XMLModule must not be null, since its ModuleName is read below and LoadSettings reads
		/// its Details and Schedules.
		/// </summary>
		public ModuleSettingsControl(XMLModule XMLModule)
		{
			InitializeComponent();

			this.grpRD.Text = this.grpRD.Text.Replace ("[%ReverseDeltaName%]", ProductBrandManager.ReverseDeltaName);
			this.chkReverseDelta.Text = this.chkReverseDelta.Text.Replace ("[%ReverseDeltaName%]", ProductBrandManager.ReverseDeltaName);
			this.xmlModule = XMLModule;
			this.lblTitle.Text = XMLModule.ModuleName;

			// Clicks on blank group areas move focus to the parent, away from whichever input held
			// it.
			this.grpFrequency.MouseDown += new MouseEventHandler (this.pnlDetails_MouseDown);
			this.grpRD.MouseDown += new MouseEventHandler (this.pnlDetails_MouseDown);
			this.grpVSS.MouseDown += new MouseEventHandler (this.pnlDetails_MouseDown);
			// Any module other than "Main Module" gets the star icon; the main module keeps the
			// designer icon.
			if (XMLModule.ModuleName != "Main Module")
			{
				this.pbIcon.Image = Fenriro.Manager.Properties.Resources.Star32;
			}
			
			// The panel starts collapsed because closed defaults to true.
			this.ToggleOpenedClosed();
			// No outside handler can be attached to PropertyChanged yet, so loading here raises no
			// change notices. The CheckedChanged handlers still run, and they set the enabled
			// state of the dependent inputs.
			this.LoadSettings();
		}

		/// <summary>
		/// Public so an owner can re-apply the layout. It reads closed and changes no other
		/// setting.
		/// </summary>
		public void ToggleOpenedClosed()
		{
			if (this.closed)
			{
				// Shrinking to the header height clips pnlDetails out of view, so its controls
				// keep their values while collapsed.
				this.Height = this.pnlTop.Height;
				this.btnShow.Visible = true;
				this.btnHide.Visible = false;
				this.pbIcon.Cursor = Cursors.Hand;
				this.lblTitlePart.Cursor = Cursors.Hand;
				this.lblTitle.Cursor = Cursors.Hand;
			}
			else
			{
				// Expanded height is 450 at 96 DPI (the designed size) and 490 at any other DPI.
				if (UICommonSystemController.DPI == 96)
				{
					this.Height = 450;
				}
				else
				{
					this.Height = 490;
				}
				this.btnShow.Visible = false;
				this.btnHide.Visible = true;
				this.pbIcon.Cursor = Cursors.Hand;
				this.lblTitlePart.Cursor = Cursors.Hand;
				this.lblTitle.Cursor = Cursors.Hand;
			}
			
			// Raised on both expand and collapse so the owner can re-lay out around the new
			// height.
			if (this.CollapseEvent != null)
				this.CollapseEvent(this, new EventArgs());
		}

		#region Event handling code (not auto gen)

		/// <summary>
		/// btnHide and btnShow both flip the state. Only one of them is visible at a time.
		/// </summary>
		private void btnHide_Click(object sender, EventArgs e)
		{
			this.Closed = !this.Closed;
		}

		/// <summary>
		/// Also wired to clicks on the title, the title prefix and the icon, so clicking anywhere
		/// on the header toggles the panel.
		/// </summary>
		private void btnShow_Click(object sender, EventArgs e)
		{
			this.Closed = !this.Closed;
		}

		/// <summary>
		/// Needs xmlModule, its Details and its Schedules to be non-null. When called after
		/// construction, every value that actually changes raises PropertyChanged through the
		/// handlers.
		/// </summary>
		public void LoadSettings()
		{
			//Frequency
			if (this.xmlModule.Frequency == Frequencies.Unscheduled ||
				this.xmlModule.Frequency == Frequencies.OnFenriroConnect)
			{
				// Minimum and Maximum are set before Value so the new Value is never outside the
				// range when assigned.
				this.numFrequency.Minimum = 1;
				// Both of these values show a default of 1 Hour(s) with the box unchecked, so
				// ticking the box later starts from 1 hour.
				this.numFrequency.Maximum = 23;
				this.chkFrequency.Checked = false;
				this.numFrequency.Value = 1;
				// The unit handler is also wired to TextChanged, so this assignment can re-run it.
				// It applies the same bounds that were just set.
				this.cmbFrequency.Text = "Hour(s)";
			}
			else if (this.xmlModule.Frequency == Frequencies.EveryMinute ||
					 this.xmlModule.Frequency == Frequencies.EveryMinuteAndRestart)
			{
				this.numFrequency.Minimum = 5;
				this.numFrequency.Maximum = 59;
				this.cmbFrequency.Text = "Minute(s)";
				this.chkFrequency.Checked = true;
				
				// Minute intervals are clamped to 5 to 59. A stored 2 shows as 5, and saving
				// writes 5 back.
				if (this.xmlModule.FrequencyHoursOrMinutes < 5)
				{
					this.numFrequency.Value = 5;
				}
				else if (this.xmlModule.FrequencyHoursOrMinutes > 59)
				{
					this.numFrequency.Value = 59;
				}
				else
				{
					this.numFrequency.Value = this.xmlModule.FrequencyHoursOrMinutes;
				}
			}
			else if (this.xmlModule.Frequency == Frequencies.EveryXHoursInBackupWindow ||
					 this.xmlModule.Frequency == Frequencies.EveryXHoursInBackupWindowAndRestart)
			{
				// Day-based schedules are stored as whole hours, so a positive multiple of 24
				// reads back as days (72 shows as 3 Day(s)). Hours are capped at 23, so an hour
				// value never collides with a day value.
				if (this.xmlModule.FrequencyHoursOrMinutes >= 24 && this.xmlModule.FrequencyHoursOrMinutes % 24 == 0)
				{
					this.numFrequency.Minimum = 1;
					this.numFrequency.Maximum = 30;
					this.cmbFrequency.Text = "Day(s)";
					this.chkFrequency.Checked = true;
					// Example: 744 hours gives 31 days, which is clamped to 30, and a later save
					// writes 720.
					int FreqInDays = this.xmlModule.FrequencyHoursOrMinutes / 24;
					if (FreqInDays < 1)
					{
						this.numFrequency.Value = 1;
					}
					else if (FreqInDays > 30)
					{
						this.numFrequency.Value = 30;
					}
					else
					{
						this.numFrequency.Value = FreqInDays;
					}
				}
				else
				{
					this.numFrequency.Minimum = 1;
					this.numFrequency.Maximum = 23;
					this.cmbFrequency.Text = "Hour(s)";
					this.chkFrequency.Checked = true;
					
					// Example: a stored 25 is not a multiple of 24, so it shows as 23 Hour(s), and
					// saving writes 23.
					if (this.xmlModule.FrequencyHoursOrMinutes < 1)
					{
						this.numFrequency.Value = 1;
					}
					else if (this.xmlModule.FrequencyHoursOrMinutes > 23)
					{
						this.numFrequency.Value = 23;
					}
					else
					{
						this.numFrequency.Value = this.xmlModule.FrequencyHoursOrMinutes;
					}
				}
			}
			else
			{
				// Any other Frequency is shown as unscheduled. chkOnConnect is also cleared for it
				// below, so saving without edits writes Unscheduled.
				this.numFrequency.Minimum = 1;
				this.numFrequency.Maximum = 23;
				this.chkFrequency.Checked = false;
				this.numFrequency.Value = 1;
				this.cmbFrequency.Text = "Hour(s)";
			}
			// Set apart from the interval branches: each of these three values carries the
			// on-connect flag, whatever interval it also holds.
			if (this.xmlModule.Frequency == Frequencies.OnFenriroConnect ||
				this.xmlModule.Frequency == Frequencies.EveryMinuteAndRestart ||
				this.xmlModule.Frequency == Frequencies.EveryXHoursInBackupWindowAndRestart)
			{
				this.chkOnConnect.Checked = true;
			}
			else
			{
				this.chkOnConnect.Checked = false;
			}

			//Reverse Delta
			if (this.xmlModule.Details.ReverseDelta > -1)
			{
				this.chkReverseDelta.Checked = true;
				this.numDeltaMinSize.Value = Convert.ToDecimal(this.xmlModule.Details.ReverseDelta);
				if (this.xmlModule.Details.ReverseDeltaResetCount > 0)
				{
					this.chkRestartDelta.Checked = true;
					// The stored count must lie within numRestartDelta's 5 to 1000 range, or
					// setting Value throws. A count of 0 or less means no periodic full copy.
					this.numRestartDelta.Value = Convert.ToDecimal(this.xmlModule.Details.ReverseDeltaResetCount);
				}
				else
				{
					this.chkRestartDelta.Checked = false;
					this.numRestartDelta.Value = 30;
				}
			}
			else
			{
				this.chkReverseDelta.Checked = false;
				// These are the designer defaults, so re-ticking the box offers 10 MB and 30
				// versions.
				this.numDeltaMinSize.Value = 10;
				this.chkRestartDelta.Checked = false;
				this.numRestartDelta.Value = 30;
			}

			//Shadow Copy
			this.CheckVSS.Checked = this.xmlModule.ShadowCopy;
			this.CheckContinueVSS.Checked = this.xmlModule.Details.ContinueWithSnapshotFail;

			//Trim Old Files Time
			if (this.xmlModule.Details.TrimSnapshotsTime == 7)
			{
				this.chkMaintenance.Checked = true;
				this.cmbMaintenanceTimespan.Text = "1 week";
			}
			else if (this.xmlModule.Details.TrimSnapshotsTime == 14)
			{
				this.chkMaintenance.Checked = true;
				this.cmbMaintenanceTimespan.Text = "2 weeks";
			}
			else if (this.xmlModule.Details.TrimSnapshotsTime == 21)
			{
				this.chkMaintenance.Checked = true;
				this.cmbMaintenanceTimespan.Text = "3 weeks";
			}
			else if (this.xmlModule.Details.TrimSnapshotsTime == 31)
			{
				this.chkMaintenance.Checked = true;
				this.cmbMaintenanceTimespan.Text = "1 month";
			}
			else if (this.xmlModule.Details.TrimSnapshotsTime == 61)
			{
				this.chkMaintenance.Checked = true;
				this.cmbMaintenanceTimespan.Text = "2 months";
			}
			else if (this.xmlModule.Details.TrimSnapshotsTime == 92)
			{
				this.chkMaintenance.Checked = true;
				this.cmbMaintenanceTimespan.Text = "3 months";
			}
			else if (this.xmlModule.Details.TrimSnapshotsTime == 183)
			{
				this.chkMaintenance.Checked = true;
				this.cmbMaintenanceTimespan.Text = "6 months";
			}
			else if (this.xmlModule.Details.TrimSnapshotsTime == 365)
			{
				this.chkMaintenance.Checked = true;
				this.cmbMaintenanceTimespan.Text = "1 year";
			}
			else if (this.xmlModule.Details.TrimSnapshotsTime == 730)
			{
				this.chkMaintenance.Checked = true;
				this.cmbMaintenanceTimespan.Text = "2 years";
			}
			else if (this.xmlModule.Details.TrimSnapshotsTime == 0)
			{
				// 0 leaves the timespan text untouched. Ticking the box later falls back to "1
				// year" only if that text is empty.
				this.chkMaintenance.Checked = false;
			}
			else
			{
				this.chkMaintenance.Checked = true;
				// A day count outside the nine presets is displayed as "N day(s)". On save, only
				// the nine preset texts map to a day count; any other text saves as 0, which means
				// purging by age is off.
				this.cmbMaintenanceTimespan.Text = this.xmlModule.Details.TrimSnapshotsTime.ToString() + " day(s)";
			}

			//Maintenance - Limit max size of backupdrive used
			if (this.xmlModule.Details.TrimSnapshotsSize == 0)
			{
				this.chkMaintenanceTrim.Checked = false;
			}
			else
			{
				this.chkMaintenanceTrim.Checked = true;
				// Size is kept as GB times 1024 (20480 shows as 20). A stored size that is not a
				// multiple of 1024 loads as a fraction, e.g. 1536 gives 1.5. On save,
				// Convert.ToInt32 rounds that half to even, so 1.5 becomes 2 and is stored as
				// 2048. The result must fall within the control's 1 to 10000 range, or the
				// assignment throws.
				this.numStorageLimit.Value = Convert.ToDecimal(this.xmlModule.Details.TrimSnapshotsSize) / 1024;
			}
			
			//Backup time filters
			if (this.xmlModule.Schedules.Count > 0 && this.xmlModule.Schedules[0].ScheduleType == ScheduleType.DisableBetweenTimes)
			{
				this.chkBackupTimes.Checked = true;
				// Only hour and minute matter; the fixed date just gives the pickers a valid
				// DateTime. From may be later than To (e.g. 23:00 to 06:00), and nothing here
				// rejects that.
				this.dtBackupTimeFrom.Value = new DateTime(2000, 1, 1, this.xmlModule.Schedules[0].StartHour, this.xmlModule.Schedules[0].StartMinute, 0);
				this.dtBackupTimeTo.Value = new DateTime(2000, 1, 1, this.xmlModule.Schedules[0].EndHour, this.xmlModule.Schedules[0].EndMinute, 0);
			}
			else
			{
				this.chkBackupTimes.Checked = false;
			}
		} 
		#endregion

		#region Save methods

		/// <summary>
		/// This method saves the data from the control to the XMLModule object passed in or to the XMLModule
		/// object the control is tied to if none is given.
		/// </summary>
		/// <param name="Module">Optional, the object to save the data to</param>
		public bool SaveSettings()
		{
			// Writes into the live module in place, with no copy made first.
			return SaveSettings(this.xmlModule);
		}

		/// <summary>
		/// Writes only the settings this panel edits into Module. Every path shown returns true.
		/// </summary>
		public bool SaveSettings(XMLModule Module)
		{
			#region Frequency settings
			// The branches cover each combination of the two checkboxes and the three unit texts.
			// If the box is ticked and the unit text matches none of them, no branch runs and both
			// frequency fields keep their previous values.
			if (this.chkFrequency.Checked == false &&
				this.chkOnConnect.Checked == false)
			{
				// With the interval unchecked, FrequencyHoursOrMinutes is not written and keeps
				// whatever Module already held.
				Module.Frequency = Frequencies.Unscheduled;
			}
			else if (this.chkFrequency.Checked == false &&
				this.chkOnConnect.Checked == true)
			{
				Module.Frequency = Frequencies.OnFenriroConnect;
			}
			else if (this.chkFrequency.Checked == true &&
				this.cmbFrequency.Text == "Minute(s)" &&
				this.chkOnConnect.Checked == false)
			{
				Module.Frequency = Frequencies.EveryMinute;
				// numFrequency shows no decimal places, so Convert.ToInt32 receives whole numbers
				// here.
				Module.FrequencyHoursOrMinutes = Convert.ToInt32(this.numFrequency.Value);
			}
			else if (this.chkFrequency.Checked == true &&
				this.cmbFrequency.Text == "Minute(s)" &&
				this.chkOnConnect.Checked == true)
			{
				Module.Frequency = Frequencies.EveryMinuteAndRestart;
				Module.FrequencyHoursOrMinutes = Convert.ToInt32(this.numFrequency.Value);
			}
			else if (this.chkFrequency.Checked == true &&
				this.cmbFrequency.Text == "Hour(s)" &&
				this.chkOnConnect.Checked == false)
			{
				Module.Frequency = Frequencies.EveryXHoursInBackupWindow;
				Module.FrequencyHoursOrMinutes = Convert.ToInt32(this.numFrequency.Value);
			}
			else if (this.chkFrequency.Checked == true &&
				this.cmbFrequency.Text == "Hour(s)" &&
				this.chkOnConnect.Checked == true)
			{
				Module.Frequency = Frequencies.EveryXHoursInBackupWindowAndRestart;
				Module.FrequencyHoursOrMinutes = Convert.ToInt32(this.numFrequency.Value);
			}
			else if (this.chkFrequency.Checked == true &&
				this.cmbFrequency.Text == "Day(s)" &&
				this.chkOnConnect.Checked == false)
			{
				Module.Frequency = Frequencies.EveryXHoursInBackupWindow;
				// Days are stored as hours under the same Frequency as the hour setting, e.g. 3
				// days saves as 72. LoadSettings relies on the multiple of 24 to tell them apart.
				Module.FrequencyHoursOrMinutes = Convert.ToInt32(this.numFrequency.Value) * 24;
			}
			else if (this.chkFrequency.Checked == true &&
				this.cmbFrequency.Text == "Day(s)" &&
				this.chkOnConnect.Checked == true)
			{
				Module.Frequency = Frequencies.EveryXHoursInBackupWindowAndRestart;
				Module.FrequencyHoursOrMinutes = Convert.ToInt32(this.numFrequency.Value) * 24;
			}
			#endregion

			#region Reverse Delta Settings
			// Mirrors LoadSettings: -1 turns reverse delta off. A ResetCount of -1 loads back as
			// unchecked because that test is > 0.
			if (this.chkReverseDelta.Checked)
			{
				Module.Details.ReverseDelta = Convert.ToInt32(this.numDeltaMinSize.Value);
				if (chkRestartDelta.Checked)
				{
					Module.Details.ReverseDeltaResetCount = Convert.ToInt32(this.numRestartDelta.Value);
				}
				else
				{
					Module.Details.ReverseDeltaResetCount = -1;
				}
			}
			else
			{
				Module.Details.ReverseDelta = -1;
				Module.Details.ReverseDeltaResetCount = -1;
			}
			#endregion

			#region Shadow Copy
			// Both boxes are saved as they are; the continue-on-failure flag is written even when
			// VSS is off.
			Module.ShadowCopy = this.CheckVSS.Checked;
			Module.Details.ContinueWithSnapshotFail = this.CheckContinueVSS.Checked;
			#endregion
            
			#region Trim Old Versions Time
			// 0 means purging by age is off. The month and year entries use fixed day counts: 31,
			// 61, 92, 183, 365 and 730.
			if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "1 week")
				Module.Details.TrimSnapshotsTime = 7;
			else if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "2 weeks")
				Module.Details.TrimSnapshotsTime = 14;
			else if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "3 weeks")
				Module.Details.TrimSnapshotsTime = 21;
			else if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "1 month")
				Module.Details.TrimSnapshotsTime = 31;
			else if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "2 months")
				Module.Details.TrimSnapshotsTime = 61;
			else if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "3 months")
				Module.Details.TrimSnapshotsTime = 92;
			else if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "6 months")
				Module.Details.TrimSnapshotsTime = 183;
			else if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "1 year")
				Module.Details.TrimSnapshotsTime = 365;
			else if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "2 years")
				Module.Details.TrimSnapshotsTime = 730;
			else
				Module.Details.TrimSnapshotsTime = 0;
			#endregion

			#region Trim Older Versions Size
			// Example: 20 GB is stored as 20480. The maximum of 10000 GB gives 10240000, which
			// fits in an int.
			if (this.chkMaintenanceTrim.Checked)
				Module.Details.TrimSnapshotsSize = Convert.ToInt32(this.numStorageLimit.Value) * 1024;
			else
				Module.Details.TrimSnapshotsSize = 0;
			#endregion

			#region Backup Times
			// With the box unchecked the picker values are ignored and nothing is written for the
			// window.
			if (this.chkBackupTimes.Checked)
			{
				// Every existing schedule is removed, and at most one is written back. Only
				// Schedules[0] is read on load, so any other schedule on the module does not
				// survive a save.
				Module.Schedules.Clear();
				// A new Schedule is built on each save, so nothing from an earlier schedule object
				// carries over.
				Schedule s = new Schedule();
				s.ScheduleType = ScheduleType.DisableBetweenTimes;
				s.ScheduleDetail = ScheduleDetail.DoesNotRepeat;
				s.StartHour = this.dtBackupTimeFrom.Value.Hour;
				s.StartMinute = this.dtBackupTimeFrom.Value.Minute;
				s.EndHour = this.dtBackupTimeTo.Value.Hour;
				s.EndMinute = this.dtBackupTimeTo.Value.Minute;
				Module.Schedules.Add(s);
			}
			else
			{
				Module.Schedules.Clear();
			}
			#endregion

			return true;
		}
		#endregion

		/// <summary>
		/// This method saves the data from the control to a new XMLModule (NOT related to live data)
		/// It then compares this new module with the data known to be live.
		/// If they are not the same... we know something has changed...
		/// </summary>
		/// <returns></returns>
		public bool IsDifferentToSaved()
		{
			// Writes the controls into a fresh module, so the live module is untouched by the
			// comparison. Only fields that SaveSettings writes carry the panel's values.
			XMLModule Module = new XMLModule();
			// SaveSettings writes into Module.Details and Module.Schedules, so this call depends
			// on a new XMLModule providing both.
			this.SaveSettings(Module);

			// Returns true when the comparison reports any difference. Each call builds a new
			// scratch module.
			return !XMLModule.IsEqualSettingsOnly(Module, this.xmlModule);
		}

		#region Helper methods for event handling

		/// <summary>
		/// Shared by both VSS checkboxes and chkOnConnect. It only raises the change notice and
		/// does not touch any other control.
		/// </summary>
		private void rb_CheckedChanged(object sender, EventArgs e)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		/// <summary>
		/// Shared by numFrequency, numDeltaMinSize and numRestartDelta. It also fires when the unit
		/// handler clamps numFrequency.Value.
		/// </summary>
		private void num_ValueChanged(object sender, EventArgs e)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		/// <summary>
		/// Wired to chkReverseDelta; it raises the notice first and then updates the dependent
		/// inputs.
		/// </summary>
		private void rbDelta_CheckedChanged(object sender, EventArgs e)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());

			// numRestartDelta is enabled only when both boxes are ticked; the check on
			// chkRestartDelta overrides the assignment above.
			this.numDeltaMinSize.Enabled = this.chkReverseDelta.Checked;
			// A disabled chkRestartDelta keeps its Checked value; SaveSettings ignores it while
			// reverse delta is off.
			this.chkRestartDelta.Enabled = this.chkReverseDelta.Checked;
			this.numRestartDelta.Enabled = this.chkReverseDelta.Checked;
			if (this.chkRestartDelta.Checked == false)
			{
				this.numRestartDelta.Enabled = false;
			}
			else if (this.chkReverseDelta.Checked &&
						this.chkRestartDelta.Checked)
			{
				this.numRestartDelta.Enabled = true;
			}
		}

		/// <summary>
		/// Wired to chkRestartDelta. That box can be ticked only while chkReverseDelta is on,
		/// because rbDelta_CheckedChanged disables it otherwise.
		/// </summary>
		private void rbRepeatDelta_CheckedChanged(object sender, EventArgs e)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());

			this.numRestartDelta.Enabled = this.chkRestartDelta.Checked;
		}

		/// <summary>
		/// Unchecking only disables the inputs and keeps their values; SaveSettings then skips the
		/// interval and writes Unscheduled or OnFenriroConnect.
		/// </summary>
		private void chkFrequency_CheckedChanged(object sender, EventArgs e)
		{
			if (this.chkFrequency.Checked)
			{
				this.numFrequency.Enabled = true;
				this.cmbFrequency.Enabled = true;
			}
			else
			{
				this.numFrequency.Enabled = false;
				this.cmbFrequency.Enabled = false;
			}

			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		/// <summary>
		/// Because this runs on select, text change and click, one change can re-clamp and notify
		/// several times. Any text other than the three units only raises the notice.
		/// </summary>
		private void cmbFrequency_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (this.cmbFrequency.Text)
			{
				case "Minute(s)":
					// Value is clamped before the range changes. Each clamp target (5, 23, 30, 59)
					// lies inside the range being left, so Value stays valid under both the old
					// and the new bounds.
					if (this.numFrequency.Value < 5)
					{
						this.numFrequency.Value = 5;
					}
					if (this.numFrequency.Value > 59)
					{
						this.numFrequency.Value = 59;
					}
					this.numFrequency.Minimum = 5;
					this.numFrequency.Maximum = 59;
					break;
				case "Hour(s)":
					if (this.numFrequency.Value < 1)
					{
						this.numFrequency.Value = 1;
					}
					if (this.numFrequency.Value > 23)
					{
						this.numFrequency.Value = 23;
					}
					this.numFrequency.Minimum = 1;
					this.numFrequency.Maximum = 23;
					break;
				// Example: going from 45 Minute(s) to Day(s) sets Value to 30 while the old 5 to
				// 59 range still holds, then narrows the range to 1 to 30.
				case "Day(s)":
					if (this.numFrequency.Value < 1)
					{
						this.numFrequency.Value = 1;
					}
					if (this.numFrequency.Value > 30)
					{
						this.numFrequency.Value = 30;
					}
					this.numFrequency.Minimum = 1;
					this.numFrequency.Maximum = 30;
					break;
			}

			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		/// <summary>
		/// Assumes the control has a parent; Parent.Focus() is called without a check.
		/// </summary>
		private void pnlDetails_MouseDown(object sender, MouseEventArgs e)
		{
			// Also wired to MouseDown on pnlDetails and, in the module constructor, on three of
			// the groups.
			this.Parent.Focus();
		}
		
		#endregion

		/// <summary>
		/// Refreshes the warning first, so the new timespan appears in the label text before owners
		/// are notified.
		/// </summary>
		private void cmbMaintenanceTimespan_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.SetMaintenanceWarningLabel();

			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		private void chkMaintenance_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking disables the dropdown but keeps its text; SaveSettings writes 0 whatever
			// the dropdown shows.
			this.cmbMaintenanceTimespan.Enabled = this.chkMaintenance.Checked;
			// Falls back to "1 year" so that ticking the box with no choice made does not save 0,
			// which would read back as unchecked.
			if (this.chkMaintenance.Checked && this.cmbMaintenanceTimespan.Text == "")
				this.cmbMaintenanceTimespan.Text = "1 year";
			this.SetMaintenanceWarningLabel();

			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}
		
		/// <summary>
		/// Reads the current timespan text and storage value at call time. It is called from each
		/// of the four maintenance inputs so the warning text stays current.
		/// </summary>
		private void SetMaintenanceWarningLabel()
		{
			if (this.chkMaintenance.Checked && !this.chkMaintenanceTrim.Checked)
			{
				this.pbMaintenanceWarning.Visible = true;
				this.lblMaintenanceWarning.Visible = true;
				// The dropdown text is inserted as it stands, so "2 weeks" reads as "restored up
				// to 2 weeks after they were deleted".
				this.lblMaintenanceWarning.Text = string.Format("Any files which you delete from your computer can only be restored up to {0} after they were deleted.", this.cmbMaintenanceTimespan.Text);
			}
			else if (!this.chkMaintenance.Checked && this.chkMaintenanceTrim.Checked)
			{
				this.pbMaintenanceWarning.Visible = true;
				this.lblMaintenanceWarning.Visible = true;
				// The decimal limit is formatted directly, so a value of 20 reads "limit of 20
				// GB".
				this.lblMaintenanceWarning.Text = string.Format("The oldest versions of your files will be deleted after the storage limit of {0} GB is reached.", this.numStorageLimit.Value);
			}
			else if (this.chkMaintenance.Checked && this.chkMaintenanceTrim.Checked)
			{
				this.pbMaintenanceWarning.Visible = true;
				this.lblMaintenanceWarning.Visible = true;
				// The two single-case sentences are joined with a line break; the label is
				// AutoSize, so it grows to fit.
				this.lblMaintenanceWarning.Text = string.Format("Any files which you delete from your computer can only be restored up to {0} after they were deleted." + Environment.NewLine + "The oldest versions of your files will be deleted after the storage limit of {1} GB is reached.", this.cmbMaintenanceTimespan.Text, this.numStorageLimit.Value);
			}
			else
			{
				// Hides both the icon and the text; the last message stays in Text but is not
				// shown.
				this.pbMaintenanceWarning.Visible = false;
				this.lblMaintenanceWarning.Visible = false;
			}
		}

		private void chkMaintenanceTrim_CheckedChanged(object sender, EventArgs e)
		{
			// The spinner keeps its value when disabled; SaveSettings writes 0 whenever this box
			// is unchecked.
			this.numStorageLimit.Enabled = this.chkMaintenanceTrim.Checked;
			this.SetMaintenanceWarningLabel();
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		/// <summary>
		/// Keeps the GB figure in the warning in step with the spinner.
		/// </summary>
		private void numStorageLimit_ValueChanged(object sender, EventArgs e)
		{
			this.SetMaintenanceWarningLabel();
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		/// <summary>
		/// Only raises the notice; the From and To times are not checked against each other.
		/// </summary>
		private void dtBackupTimeFrom_ValueChanged(object sender, EventArgs e)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		private void dtBackupTimeTo_ValueChanged(object sender, EventArgs e)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		/// <summary>
		/// The pickers keep their times when disabled, but SaveSettings writes no schedule while
		/// this box is unchecked.
		/// </summary>
		private void chkBackupTimes_CheckedChanged(object sender, EventArgs e)
		{
			this.dtBackupTimeFrom.Enabled = this.chkBackupTimes.Checked;
			this.dtBackupTimeTo.Enabled = this.chkBackupTimes.Checked;
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new EventArgs());
		}

		/// <summary>
		/// components is non-null once InitializeComponent has run, and disposing it releases
		/// toolTip1.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Builds and lays out every control and wires all the handlers above. It sets the starting
		/// state: the dependent inputs are disabled, numFrequency is 1 in a 1 to 23 range, the
		/// pickers show 20:00 to 23:00, and the control is 585 by 450 with a 44-high header.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModuleSettingsControl));
			this.pnlDetails = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.numStorageLimit = new System.Windows.Forms.NumericUpDown();
			this.chkMaintenanceTrim = new System.Windows.Forms.CheckBox();
			this.lblMaintenanceWarning = new System.Windows.Forms.Label();
			this.pbMaintenanceWarning = new System.Windows.Forms.PictureBox();
			this.cmbMaintenanceTimespan = new System.Windows.Forms.ComboBox();
			this.pictureBox7 = new System.Windows.Forms.PictureBox();
			this.chkMaintenance = new System.Windows.Forms.CheckBox();
			this.grpRD = new System.Windows.Forms.GroupBox();
			this.pictureBox5 = new System.Windows.Forms.PictureBox();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.label2 = new System.Windows.Forms.Label();
			this.numDeltaMinSize = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.numRestartDelta = new System.Windows.Forms.NumericUpDown();
			this.chkReverseDelta = new System.Windows.Forms.CheckBox();
			this.chkRestartDelta = new System.Windows.Forms.CheckBox();
			this.grpVSS = new System.Windows.Forms.GroupBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.CheckContinueVSS = new System.Windows.Forms.CheckBox();
			this.CheckVSS = new System.Windows.Forms.CheckBox();
			this.grpFrequency = new System.Windows.Forms.GroupBox();
			this.dtBackupTimeTo = new System.Windows.Forms.DateTimePicker();
			this.label4 = new System.Windows.Forms.Label();
			this.dtBackupTimeFrom = new System.Windows.Forms.DateTimePicker();
			this.chkBackupTimes = new System.Windows.Forms.CheckBox();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.cmbFrequency = new System.Windows.Forms.ComboBox();
			this.chkFrequency = new System.Windows.Forms.CheckBox();
			this.numFrequency = new System.Windows.Forms.NumericUpDown();
			this.chkOnConnect = new System.Windows.Forms.CheckBox();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.pnlDiv = new System.Windows.Forms.Panel();
			this.lblTitlePart = new System.Windows.Forms.Label();
			this.lblTitle = new System.Windows.Forms.Label();
			this.pbIcon = new System.Windows.Forms.PictureBox();
			this.btnShow = new System.Windows.Forms.PictureBox();
			this.btnHide = new System.Windows.Forms.PictureBox();
			this.pnlDiv2 = new System.Windows.Forms.Panel();
			this.pnlDiv3 = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.pnlDetails.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numStorageLimit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbMaintenanceWarning)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).BeginInit();
			this.grpRD.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numDeltaMinSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numRestartDelta)).BeginInit();
			this.grpVSS.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.grpFrequency.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numFrequency)).BeginInit();
			this.pnlTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.btnShow)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.btnHide)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlDetails
			// 
			this.pnlDetails.Controls.Add(this.groupBox1);
			this.pnlDetails.Controls.Add(this.grpRD);
			this.pnlDetails.Controls.Add(this.grpVSS);
			this.pnlDetails.Controls.Add(this.grpFrequency);
			this.pnlDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlDetails.Location = new System.Drawing.Point(0, 44);
			this.pnlDetails.Name = "pnlDetails";
			this.pnlDetails.Size = new System.Drawing.Size(585, 406);
			this.pnlDetails.TabIndex = 20;
			this.pnlDetails.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlDetails_MouseDown);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.numStorageLimit);
			this.groupBox1.Controls.Add(this.chkMaintenanceTrim);
			this.groupBox1.Controls.Add(this.lblMaintenanceWarning);
			this.groupBox1.Controls.Add(this.pbMaintenanceWarning);
			this.groupBox1.Controls.Add(this.cmbMaintenanceTimespan);
			this.groupBox1.Controls.Add(this.pictureBox7);
			this.groupBox1.Controls.Add(this.chkMaintenance);
			this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.groupBox1.ForeColor = System.Drawing.Color.Black;
			this.groupBox1.Location = new System.Drawing.Point(47, 274);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(523, 107);
			this.groupBox1.TabIndex = 45;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Maintenance of Versions";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(337, 45);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(25, 13);
			this.label3.TabIndex = 44;
			this.label3.Text = "GB.";
			// 
			// numStorageLimit
			// 
			this.numStorageLimit.Enabled = false;
			this.numStorageLimit.Location = new System.Drawing.Point(256, 42);
			this.numStorageLimit.Maximum = new decimal(new int[] {
			10000,
			0,
			0,
			0});
			this.numStorageLimit.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numStorageLimit.Name = "numStorageLimit";
			this.numStorageLimit.Size = new System.Drawing.Size(75, 20);
			this.numStorageLimit.TabIndex = 43;
			this.numStorageLimit.Value = new decimal(new int[] {
			20,
			0,
			0,
			0});
			this.numStorageLimit.ValueChanged += new System.EventHandler(this.numStorageLimit_ValueChanged);
			// 
			// chkMaintenanceTrim
			// 
			this.chkMaintenanceTrim.AutoSize = true;
			this.chkMaintenanceTrim.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkMaintenanceTrim.Location = new System.Drawing.Point(41, 43);
			this.chkMaintenanceTrim.Name = "chkMaintenanceTrim";
			this.chkMaintenanceTrim.Size = new System.Drawing.Size(216, 17);
			this.chkMaintenanceTrim.TabIndex = 42;
			this.chkMaintenanceTrim.Text = "Limit storage available for old versions to";
			this.chkMaintenanceTrim.UseVisualStyleBackColor = true;
			this.chkMaintenanceTrim.CheckedChanged += new System.EventHandler(this.chkMaintenanceTrim_CheckedChanged);
			// 
			// lblMaintenanceWarning
			// 
			this.lblMaintenanceWarning.AutoSize = true;
			this.lblMaintenanceWarning.ForeColor = System.Drawing.Color.Red;
			this.lblMaintenanceWarning.Location = new System.Drawing.Point(38, 66);
			this.lblMaintenanceWarning.Name = "lblMaintenanceWarning";
			this.lblMaintenanceWarning.Size = new System.Drawing.Size(0, 13);
			this.lblMaintenanceWarning.TabIndex = 41;
			this.lblMaintenanceWarning.Visible = false;
			// 
			// pbMaintenanceWarning
			// 
			this.pbMaintenanceWarning.Image = ((System.Drawing.Image)(resources.GetObject("pbMaintenanceWarning.Image")));
			this.pbMaintenanceWarning.Location = new System.Drawing.Point(10, 63);
			this.pbMaintenanceWarning.Name = "pbMaintenanceWarning";
			this.pbMaintenanceWarning.Size = new System.Drawing.Size(20, 20);
			this.pbMaintenanceWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbMaintenanceWarning.TabIndex = 40;
			this.pbMaintenanceWarning.TabStop = false;
			this.pbMaintenanceWarning.Visible = false;
			// 
			// cmbMaintenanceTimespan
			// 
			this.cmbMaintenanceTimespan.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMaintenanceTimespan.Enabled = false;
			this.cmbMaintenanceTimespan.FormattingEnabled = true;
			this.cmbMaintenanceTimespan.Items.AddRange(new object[] {
			"1 week",
			"2 weeks",
			"3 weeks",
			"1 month",
			"2 months",
			"3 months",
			"6 months",
			"1 year",
			"2 years"});
			this.cmbMaintenanceTimespan.Location = new System.Drawing.Point(256, 19);
			this.cmbMaintenanceTimespan.Name = "cmbMaintenanceTimespan";
			this.cmbMaintenanceTimespan.Size = new System.Drawing.Size(147, 21);
			this.cmbMaintenanceTimespan.TabIndex = 39;
			this.cmbMaintenanceTimespan.SelectedIndexChanged += new System.EventHandler(this.cmbMaintenanceTimespan_SelectedIndexChanged);
			// 
			// pictureBox7
			// 
			this.pictureBox7.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.pictureBox7.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox7.Image")));
			this.pictureBox7.Location = new System.Drawing.Point(10, 18);
			this.pictureBox7.Name = "pictureBox7";
			this.pictureBox7.Size = new System.Drawing.Size(20, 20);
			this.pictureBox7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox7.TabIndex = 38;
			this.pictureBox7.TabStop = false;
			this.toolTip1.SetToolTip(this.pictureBox7, resources.GetString("pictureBox7.ToolTip"));
			// 
			// chkMaintenance
			// 
			this.chkMaintenance.AutoSize = true;
			this.chkMaintenance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkMaintenance.Location = new System.Drawing.Point(41, 21);
			this.chkMaintenance.Name = "chkMaintenance";
			this.chkMaintenance.Size = new System.Drawing.Size(213, 17);
			this.chkMaintenance.TabIndex = 32;
			this.chkMaintenance.Text = "Automatically purge versions older than ";
			this.chkMaintenance.UseVisualStyleBackColor = true;
			this.chkMaintenance.CheckedChanged += new System.EventHandler(this.chkMaintenance_CheckedChanged);
			// 
			// grpRD
			// 
			this.grpRD.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.grpRD.Controls.Add(this.pictureBox5);
			this.grpRD.Controls.Add(this.pictureBox4);
			this.grpRD.Controls.Add(this.label2);
			this.grpRD.Controls.Add(this.numDeltaMinSize);
			this.grpRD.Controls.Add(this.label1);
			this.grpRD.Controls.Add(this.numRestartDelta);
			this.grpRD.Controls.Add(this.chkReverseDelta);
			this.grpRD.Controls.Add(this.chkRestartDelta);
			this.grpRD.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.grpRD.ForeColor = System.Drawing.Color.Black;
			this.grpRD.Location = new System.Drawing.Point(47, 114);
			this.grpRD.Name = "grpRD";
			this.grpRD.Size = new System.Drawing.Size(523, 73);
			this.grpRD.TabIndex = 44;
			this.grpRD.TabStop = false;
			this.grpRD.Text = "[%ReverseDeltaName%] Tweaks";
			// 
			// pictureBox5
			// 
			this.pictureBox5.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.pictureBox5.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox5.Image")));
			this.pictureBox5.Location = new System.Drawing.Point(10, 43);
			this.pictureBox5.Name = "pictureBox5";
			this.pictureBox5.Size = new System.Drawing.Size(20, 20);
			this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox5.TabIndex = 42;
			this.pictureBox5.TabStop = false;
			this.toolTip1.SetToolTip(this.pictureBox5, "Keeping less full versions will require less space on your backup drive but restoring may be slower.");
			// 
			// pictureBox4
			// 
			this.pictureBox4.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.pictureBox4.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox4.Image")));
			this.pictureBox4.Location = new System.Drawing.Point(10, 19);
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.Size = new System.Drawing.Size(20, 20);
			this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox4.TabIndex = 41;
			this.pictureBox4.TabStop = false;
			this.toolTip1.SetToolTip(this.pictureBox4, resources.GetString("pictureBox4.ToolTip"));
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new System.Drawing.Point(382, 23);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(26, 13);
			this.label2.TabIndex = 38;
			this.label2.Text = "MB.";
			// 
			// numDeltaMinSize
			// 
			this.numDeltaMinSize.Enabled = false;
			this.numDeltaMinSize.Location = new System.Drawing.Point(303, 21);
			this.numDeltaMinSize.Maximum = new decimal(new int[] {
			10000,
			0,
			0,
			0});
			this.numDeltaMinSize.Name = "numDeltaMinSize";
			this.numDeltaMinSize.Size = new System.Drawing.Size(75, 20);
			this.numDeltaMinSize.TabIndex = 37;
			this.numDeltaMinSize.Value = new decimal(new int[] {
			10,
			0,
			0,
			0});
			this.numDeltaMinSize.ValueChanged += new System.EventHandler(this.num_ValueChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(300, 47);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(49, 13);
			this.label1.TabIndex = 36;
			this.label1.Text = "versions.";
			// 
			// numRestartDelta
			// 
			this.numRestartDelta.Enabled = false;
			this.numRestartDelta.Location = new System.Drawing.Point(219, 45);
			this.numRestartDelta.Maximum = new decimal(new int[] {
			1000,
			0,
			0,
			0});
			this.numRestartDelta.Minimum = new decimal(new int[] {
			5,
			0,
			0,
			0});
			this.numRestartDelta.Name = "numRestartDelta";
			this.numRestartDelta.Size = new System.Drawing.Size(75, 20);
			this.numRestartDelta.TabIndex = 34;
			this.numRestartDelta.Value = new decimal(new int[] {
			30,
			0,
			0,
			0});
			this.numRestartDelta.ValueChanged += new System.EventHandler(this.num_ValueChanged);
			// 
			// chkReverseDelta
			// 
			this.chkReverseDelta.AutoSize = true;
			this.chkReverseDelta.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkReverseDelta.Location = new System.Drawing.Point(41, 22);
			this.chkReverseDelta.Name = "chkReverseDelta";
			this.chkReverseDelta.Size = new System.Drawing.Size(269, 17);
			this.chkReverseDelta.TabIndex = 33;
			this.chkReverseDelta.Text = "Invoke [%ReverseDeltaName%] on files larger than ";
			this.chkReverseDelta.UseVisualStyleBackColor = true;
			this.chkReverseDelta.CheckedChanged += new System.EventHandler(this.rbDelta_CheckedChanged);
			// 
			// chkRestartDelta
			// 
			this.chkRestartDelta.AutoSize = true;
			this.chkRestartDelta.Enabled = false;
			this.chkRestartDelta.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkRestartDelta.Location = new System.Drawing.Point(41, 46);
			this.chkRestartDelta.Name = "chkRestartDelta";
			this.chkRestartDelta.Size = new System.Drawing.Size(177, 17);
			this.chkRestartDelta.TabIndex = 32;
			this.chkRestartDelta.Text = "Keep a full copy of the file every";
			this.chkRestartDelta.UseVisualStyleBackColor = true;
			this.chkRestartDelta.CheckedChanged += new System.EventHandler(this.rbRepeatDelta_CheckedChanged);
			// 
			// grpVSS
			// 
			this.grpVSS.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.grpVSS.Controls.Add(this.pictureBox2);
			this.grpVSS.Controls.Add(this.pictureBox1);
			this.grpVSS.Controls.Add(this.CheckContinueVSS);
			this.grpVSS.Controls.Add(this.CheckVSS);
			this.grpVSS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.grpVSS.ForeColor = System.Drawing.Color.Black;
			this.grpVSS.Location = new System.Drawing.Point(47, 193);
			this.grpVSS.Name = "grpVSS";
			this.grpVSS.Size = new System.Drawing.Size(523, 75);
			this.grpVSS.TabIndex = 43;
			this.grpVSS.TabStop = false;
			this.grpVSS.Text = "Handling open and locked files";
			// 
			// pictureBox2
			// 
			this.pictureBox2.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(10, 40);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(20, 20);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox2.TabIndex = 39;
			this.pictureBox2.TabStop = false;
			this.toolTip1.SetToolTip(this.pictureBox2, "This option presents a risk that files that are in use would not be backed up.  A backup of these files will however be retried \r\nthe next time a backup is due.");
			// 
			// pictureBox1
			// 
			this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(10, 18);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(20, 20);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 38;
			this.pictureBox1.TabStop = false;
			this.toolTip1.SetToolTip(this.pictureBox1, resources.GetString("pictureBox1.ToolTip"));
			// 
			// CheckContinueVSS
			// 
			this.CheckContinueVSS.AutoSize = true;
			this.CheckContinueVSS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CheckContinueVSS.Location = new System.Drawing.Point(41, 44);
			this.CheckContinueVSS.Name = "CheckContinueVSS";
			this.CheckContinueVSS.Size = new System.Drawing.Size(158, 17);
			this.CheckContinueVSS.TabIndex = 33;
			this.CheckContinueVSS.Text = "Backup anyway if VSS fails.";
			this.CheckContinueVSS.UseVisualStyleBackColor = true;
			this.CheckContinueVSS.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// CheckVSS
			// 
			this.CheckVSS.AutoSize = true;
			this.CheckVSS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CheckVSS.Location = new System.Drawing.Point(41, 21);
			this.CheckVSS.Name = "CheckVSS";
			this.CheckVSS.Size = new System.Drawing.Size(293, 17);
			this.CheckVSS.TabIndex = 32;
			this.CheckVSS.Text = "Enable MS Volume Shadow Service (VSS) for this folder.";
			this.CheckVSS.UseVisualStyleBackColor = true;
			this.CheckVSS.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// grpFrequency
			// 
			this.grpFrequency.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.grpFrequency.Controls.Add(this.dtBackupTimeTo);
			this.grpFrequency.Controls.Add(this.label4);
			this.grpFrequency.Controls.Add(this.dtBackupTimeFrom);
			this.grpFrequency.Controls.Add(this.chkBackupTimes);
			this.grpFrequency.Controls.Add(this.pictureBox3);
			this.grpFrequency.Controls.Add(this.cmbFrequency);
			this.grpFrequency.Controls.Add(this.chkFrequency);
			this.grpFrequency.Controls.Add(this.numFrequency);
			this.grpFrequency.Controls.Add(this.chkOnConnect);
			this.grpFrequency.ForeColor = System.Drawing.Color.Black;
			this.grpFrequency.Location = new System.Drawing.Point(46, 9);
			this.grpFrequency.Name = "grpFrequency";
			this.grpFrequency.Size = new System.Drawing.Size(523, 99);
			this.grpFrequency.TabIndex = 0;
			this.grpFrequency.TabStop = false;
			this.grpFrequency.Text = "Versioning Frequency";
			// 
			// dtBackupTimeTo
			// 
			this.dtBackupTimeTo.CustomFormat = "HH:mm";
			this.dtBackupTimeTo.Enabled = false;
			this.dtBackupTimeTo.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtBackupTimeTo.Location = new System.Drawing.Point(291, 70);
			this.dtBackupTimeTo.Name = "dtBackupTimeTo";
			this.dtBackupTimeTo.ShowUpDown = true;
			this.dtBackupTimeTo.Size = new System.Drawing.Size(66, 20);
			this.dtBackupTimeTo.TabIndex = 41;
			this.dtBackupTimeTo.Value = new System.DateTime(2000, 1, 1, 23, 0, 0, 0);
			this.dtBackupTimeTo.ValueChanged += new System.EventHandler(this.dtBackupTimeTo_ValueChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(260, 73);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(25, 13);
			this.label4.TabIndex = 40;
			this.label4.Text = "and";
			// 
			// dtBackupTimeFrom
			// 
			this.dtBackupTimeFrom.CustomFormat = "HH:mm";
			this.dtBackupTimeFrom.Enabled = false;
			this.dtBackupTimeFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtBackupTimeFrom.Location = new System.Drawing.Point(189, 70);
			this.dtBackupTimeFrom.Name = "dtBackupTimeFrom";
			this.dtBackupTimeFrom.ShowUpDown = true;
			this.dtBackupTimeFrom.Size = new System.Drawing.Size(66, 20);
			this.dtBackupTimeFrom.TabIndex = 39;
			this.dtBackupTimeFrom.Value = new System.DateTime(2000, 1, 1, 20, 0, 0, 0);
			this.dtBackupTimeFrom.ValueChanged += new System.EventHandler(this.dtBackupTimeFrom_ValueChanged);
			// 
			// chkBackupTimes
			// 
			this.chkBackupTimes.AutoSize = true;
			this.chkBackupTimes.Location = new System.Drawing.Point(41, 72);
			this.chkBackupTimes.Name = "chkBackupTimes";
			this.chkBackupTimes.Size = new System.Drawing.Size(152, 17);
			this.chkBackupTimes.TabIndex = 38;
			this.chkBackupTimes.Text = "Disable backups between ";
			this.chkBackupTimes.UseVisualStyleBackColor = true;
			this.chkBackupTimes.CheckedChanged += new System.EventHandler(this.chkBackupTimes_CheckedChanged);
			// 
			// pictureBox3
			// 
			this.pictureBox3.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
			this.pictureBox3.Location = new System.Drawing.Point(11, 22);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(20, 20);
			this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox3.TabIndex = 37;
			this.pictureBox3.TabStop = false;
			this.toolTip1.SetToolTip(this.pictureBox3, resources.GetString("pictureBox3.ToolTip"));
			// 
			// cmbFrequency
			// 
			this.cmbFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFrequency.FormattingEnabled = true;
			this.cmbFrequency.Items.AddRange(new object[] {
			"Minute(s)",
			"Hour(s)",
			"Day(s)"});
			this.cmbFrequency.Location = new System.Drawing.Point(348, 23);
			this.cmbFrequency.Name = "cmbFrequency";
			this.cmbFrequency.Size = new System.Drawing.Size(101, 21);
			this.cmbFrequency.TabIndex = 20;
			this.cmbFrequency.SelectedIndexChanged += new System.EventHandler(this.cmbFrequency_SelectedIndexChanged);
			this.cmbFrequency.TextChanged += new System.EventHandler(this.cmbFrequency_SelectedIndexChanged);
			this.cmbFrequency.Click += new System.EventHandler(this.cmbFrequency_SelectedIndexChanged);
			// 
			// chkFrequency
			// 
			this.chkFrequency.AutoSize = true;
			this.chkFrequency.Location = new System.Drawing.Point(41, 25);
			this.chkFrequency.Name = "chkFrequency";
			this.chkFrequency.Size = new System.Drawing.Size(216, 17);
			this.chkFrequency.TabIndex = 19;
			this.chkFrequency.Text = "Backup a version of changed files every";
			this.chkFrequency.UseVisualStyleBackColor = true;
			this.chkFrequency.CheckedChanged += new System.EventHandler(this.chkFrequency_CheckedChanged);
			// 
			// numFrequency
			// 
			this.numFrequency.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.numFrequency.Location = new System.Drawing.Point(263, 24);
			this.numFrequency.Maximum = new decimal(new int[] {
			23,
			0,
			0,
			0});
			this.numFrequency.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numFrequency.Name = "numFrequency";
			this.numFrequency.Size = new System.Drawing.Size(79, 20);
			this.numFrequency.TabIndex = 13;
			this.numFrequency.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numFrequency.ValueChanged += new System.EventHandler(this.num_ValueChanged);
			// 
			// chkOnConnect
			// 
			this.chkOnConnect.AutoSize = true;
			this.chkOnConnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkOnConnect.Location = new System.Drawing.Point(41, 48);
			this.chkOnConnect.Name = "chkOnConnect";
			this.chkOnConnect.Size = new System.Drawing.Size(464, 17);
			this.chkOnConnect.TabIndex = 12;
			this.chkOnConnect.Text = "Enable Plug and Protect.  (Start a backup automatically upon connecting your Backup Drive)";
			this.chkOnConnect.UseVisualStyleBackColor = true;
			this.chkOnConnect.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// pnlTop
			// 
			this.pnlTop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pnlTop.Controls.Add(this.pnlDiv);
			this.pnlTop.Controls.Add(this.lblTitlePart);
			this.pnlTop.Controls.Add(this.lblTitle);
			this.pnlTop.Controls.Add(this.pbIcon);
			this.pnlTop.Controls.Add(this.btnShow);
			this.pnlTop.Controls.Add(this.btnHide);
			this.pnlTop.Controls.Add(this.pnlDiv2);
			this.pnlTop.Controls.Add(this.pnlDiv3);
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.Location = new System.Drawing.Point(0, 0);
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(585, 44);
			this.pnlTop.TabIndex = 19;
			// 
			// pnlDiv
			// 
			this.pnlDiv.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlDiv.BackColor = System.Drawing.Color.Gainsboro;
			this.pnlDiv.Location = new System.Drawing.Point(54, 33);
			this.pnlDiv.Name = "pnlDiv";
			this.pnlDiv.Size = new System.Drawing.Size(510, 2);
			this.pnlDiv.TabIndex = 6;
			// 
			// lblTitlePart
			// 
			this.lblTitlePart.AutoSize = true;
			this.lblTitlePart.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblTitlePart.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.lblTitlePart.ForeColor = System.Drawing.Color.Black;
			this.lblTitlePart.Location = new System.Drawing.Point(54, 15);
			this.lblTitlePart.Name = "lblTitlePart";
			this.lblTitlePart.Size = new System.Drawing.Size(80, 15);
			this.lblTitlePart.TabIndex = 3;
			this.lblTitlePart.Text = "Settings for";
			this.lblTitlePart.Click += new System.EventHandler(this.btnShow_Click);
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.lblTitle.ForeColor = System.Drawing.Color.SteelBlue;
			this.lblTitle.Location = new System.Drawing.Point(134, 15);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(43, 15);
			this.lblTitle.TabIndex = 2;
			this.lblTitle.Text = "[Title]";
			this.lblTitle.Click += new System.EventHandler(this.btnShow_Click);
			// 
			// pbIcon
			// 
			this.pbIcon.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbIcon.Dock = System.Windows.Forms.DockStyle.Left;
			this.pbIcon.Image = ((System.Drawing.Image)(resources.GetObject("pbIcon.Image")));
			this.pbIcon.Location = new System.Drawing.Point(20, 0);
			this.pbIcon.Name = "pbIcon";
			this.pbIcon.Size = new System.Drawing.Size(32, 44);
			this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbIcon.TabIndex = 4;
			this.pbIcon.TabStop = false;
			this.pbIcon.Click += new System.EventHandler(this.btnShow_Click);
			// 
			// btnShow
			// 
			this.btnShow.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnShow.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnShow.Image = ((System.Drawing.Image)(resources.GetObject("btnShow.Image")));
			this.btnShow.Location = new System.Drawing.Point(526, 0);
			this.btnShow.Name = "btnShow";
			this.btnShow.Size = new System.Drawing.Size(22, 44);
			this.btnShow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.btnShow.TabIndex = 1;
			this.btnShow.TabStop = false;
			this.toolTip1.SetToolTip(this.btnShow, "Show settings panel");
			this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
			// 
			// btnHide
			// 
			this.btnHide.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnHide.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnHide.Image = ((System.Drawing.Image)(resources.GetObject("btnHide.Image")));
			this.btnHide.Location = new System.Drawing.Point(548, 0);
			this.btnHide.Name = "btnHide";
			this.btnHide.Size = new System.Drawing.Size(22, 44);
			this.btnHide.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.btnHide.TabIndex = 0;
			this.btnHide.TabStop = false;
			this.toolTip1.SetToolTip(this.btnHide, "Hide settings panel");
			this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
			// 
			// pnlDiv2
			// 
			this.pnlDiv2.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlDiv2.Location = new System.Drawing.Point(570, 0);
			this.pnlDiv2.Name = "pnlDiv2";
			this.pnlDiv2.Size = new System.Drawing.Size(15, 44);
			this.pnlDiv2.TabIndex = 7;
			// 
			// pnlDiv3
			// 
			this.pnlDiv3.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlDiv3.Location = new System.Drawing.Point(0, 0);
			this.pnlDiv3.Name = "pnlDiv3";
			this.pnlDiv3.Size = new System.Drawing.Size(20, 44);
			this.pnlDiv3.TabIndex = 8;
			// 
			// ModuleSettingsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.pnlDetails);
			this.Controls.Add(this.pnlTop);
			this.Name = "ModuleSettingsControl";
			this.Size = new System.Drawing.Size(585, 450);
			this.pnlDetails.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numStorageLimit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbMaintenanceWarning)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).EndInit();
			this.grpRD.ResumeLayout(false);
			this.grpRD.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numDeltaMinSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numRestartDelta)).EndInit();
			this.grpVSS.ResumeLayout(false);
			this.grpVSS.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.grpFrequency.ResumeLayout(false);
			this.grpFrequency.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numFrequency)).EndInit();
			this.pnlTop.ResumeLayout(false);
			this.pnlTop.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.btnShow)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.btnHide)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
