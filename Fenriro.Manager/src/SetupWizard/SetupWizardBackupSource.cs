/*
 * Shows the setup wizard screen where the user either backs up the whole user profile or goes on
 * to choose folders, and turns the automatic choice into a backup plan. The constructor fills a
 * checked, grouped list of the profile's top-level folders. Folders that fail its visibility test
 * are kept aside as excludes. When the wizard moves on with the automatic choice, GetNextScreen
 * clears the plan and SaveInput builds one continuous module rooted at the profile. That module
 * gets excludes from those hidden folders, from RegisterDefaultExcludes and from unchecked items,
 * and checked special-folder modules are then added. The static default exclude list is shared by
 * RegisterDefaultExcludes, SerializeDefaultExcludes and ReloadDefaultExcludes, which write and
 * read it as "path|filter" lines in DefaultExcludes.txt under the master path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Fenriro.Manager.Properties;
using Fenriro.CommArch;
using Fenriro.Common;
using Fenriro.Manager.Common;
using Fenriro.UICommon;

namespace Fenriro.Manager.SetupWizard
{
	public class SetupWizardBackupSource : BaseSetupWizardScreen
	{
		/// <summary>
		/// Owns the two image lists created in InitializeComponent, so disposing it releases them.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.RadioButton rbEverything;
		private System.Windows.Forms.RadioButton rbManual;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.CheckBox chkManual;
		private System.Windows.Forms.ListView lstModules;
		private System.Windows.Forms.ImageList imgModuleIcons;
		private System.Windows.Forms.ListView lstDocumentsAndSettingsFolders;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel pnlAuto;
		private System.Windows.Forms.ImageList imgMyDocumentsIcons;
		private System.Windows.Forms.ColumnHeader colMain;
		private System.Windows.Forms.ColumnHeader colFolders;
		private System.Windows.Forms.Label lblShow;

		/// <summary>
		/// The container is null if InitializeComponent never ran, so it is checked before
		/// disposing; the base class is disposed in either case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout with rbEverything checked, so AutoSetup is true until the user changes
		/// it, and with pnlAuto hidden until lblShow is clicked. Image indexes 0 to 11 in
		/// imgMyDocumentsIcons are the values GetImageIndex returns and the 11 used for the special
		/// folder item.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupWizardBackupSource));
			this.rbEverything = new System.Windows.Forms.RadioButton();
			this.rbManual = new System.Windows.Forms.RadioButton();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.chkManual = new System.Windows.Forms.CheckBox();
			this.lstModules = new System.Windows.Forms.ListView();
			this.imgModuleIcons = new System.Windows.Forms.ImageList(this.components);
			this.lstDocumentsAndSettingsFolders = new System.Windows.Forms.ListView();
			this.colMain = new System.Windows.Forms.ColumnHeader();
			this.colFolders = new System.Windows.Forms.ColumnHeader();
			this.imgMyDocumentsIcons = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.pnlAuto = new System.Windows.Forms.Panel();
			this.lblShow = new System.Windows.Forms.Label();
			this.pnlAuto.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(3, 410);
			this.lblMessage.Size = new System.Drawing.Size(445, 13);
			this.lblMessage.Text = "You can either choose what you would like to backup or let the system choose automatically.";
			// 
			// rbEverything
			// 
			this.rbEverything.Checked = true;
			this.rbEverything.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rbEverything.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.rbEverything.ForeColor = System.Drawing.Color.Black;
			this.rbEverything.Location = new System.Drawing.Point(61, 46);
			this.rbEverything.Name = "rbEverything";
			this.rbEverything.Size = new System.Drawing.Size(610, 24);
			this.rbEverything.TabIndex = 21;
			this.rbEverything.TabStop = true;
			this.rbEverything.Text = "Back up my entire user folder, including all documents and settings";
			this.rbEverything.UseVisualStyleBackColor = true;
			// 
			// rbManual
			// 
			this.rbManual.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rbManual.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.rbManual.ForeColor = System.Drawing.Color.Black;
			this.rbManual.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.rbManual.Location = new System.Drawing.Point(61, 181);
			this.rbManual.Name = "rbManual";
			this.rbManual.Size = new System.Drawing.Size(527, 24);
			this.rbManual.TabIndex = 22;
			this.rbManual.Text = "Let me choose which folders to backup...";
			this.rbManual.UseVisualStyleBackColor = true;
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.BackColor = System.Drawing.Color.White;
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.textBox1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.textBox1.ForeColor = System.Drawing.Color.DimGray;
			this.textBox1.Location = new System.Drawing.Point(30, 4);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(620, 13);
			this.textBox1.TabIndex = 6;
			this.textBox1.TabStop = false;
			this.textBox1.Text = "The following folders have been chosen automatically by [%Product Name%].  You may exclude any folder by unchecking it:";
			// 
			// textBox2
			// 
			this.textBox2.BackColor = System.Drawing.Color.White;
			this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox2.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.textBox2.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.textBox2.ForeColor = System.Drawing.Color.DimGray;
			this.textBox2.Location = new System.Drawing.Point(77, 211);
			this.textBox2.Multiline = true;
			this.textBox2.Name = "textBox2";
			this.textBox2.ReadOnly = true;
			this.textBox2.Size = new System.Drawing.Size(578, 51);
			this.textBox2.TabIndex = 7;
			this.textBox2.TabStop = false;
			this.textBox2.Text = "Choose this option if you want more control over which folders are backed up.  The wizard will provide you with a list of folders that can be backed up.";
			// 
			// chkManual
			// 
			this.chkManual.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkManual.AutoSize = true;
			this.chkManual.Font = new System.Drawing.Font("Tahoma", 9F);
			this.chkManual.Location = new System.Drawing.Point(52, 289);
			this.chkManual.Name = "chkManual";
			this.chkManual.Size = new System.Drawing.Size(140, 18);
			this.chkManual.TabIndex = 18;
			this.chkManual.Text = "Choose other folders";
			this.chkManual.UseVisualStyleBackColor = true;
			// 
			// lstModules
			// 
			this.lstModules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lstModules.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lstModules.CheckBoxes = true;
			this.lstModules.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lstModules.Location = new System.Drawing.Point(12, 168);
			this.lstModules.Name = "lstModules";
			this.lstModules.Size = new System.Drawing.Size(44, 102);
			this.lstModules.SmallImageList = this.imgModuleIcons;
			this.lstModules.TabIndex = 19;
			this.lstModules.UseCompatibleStateImageBehavior = false;
			this.lstModules.View = System.Windows.Forms.View.SmallIcon;
			this.lstModules.Visible = false;
			// 
			// imgModuleIcons
			// 
			this.imgModuleIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgModuleIcons.ImageStream")));
			this.imgModuleIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.imgModuleIcons.Images.SetKeyName(0, "FolderFull24_2.png");
			this.imgModuleIcons.Images.SetKeyName(1, "Desktop24_2.png");
			this.imgModuleIcons.Images.SetKeyName(2, "Device24_2.png");
			this.imgModuleIcons.Images.SetKeyName(3, "Documents24_2.png");
			this.imgModuleIcons.Images.SetKeyName(4, "File24png.png");
			this.imgModuleIcons.Images.SetKeyName(5, "FolderEmpty24_2.png");
			this.imgModuleIcons.Images.SetKeyName(6, "Music24_2.png");
			this.imgModuleIcons.Images.SetKeyName(7, "MyComputer24_2.png");
			this.imgModuleIcons.Images.SetKeyName(8, "Pictures24_2.png");
			this.imgModuleIcons.Images.SetKeyName(9, "Outlook_20.png");
			// 
			// lstDocumentsAndSettingsFolders
			// 
			this.lstDocumentsAndSettingsFolders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lstDocumentsAndSettingsFolders.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lstDocumentsAndSettingsFolders.CheckBoxes = true;
			this.lstDocumentsAndSettingsFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colMain,
				this.colFolders});
			this.lstDocumentsAndSettingsFolders.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lstDocumentsAndSettingsFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstDocumentsAndSettingsFolders.Location = new System.Drawing.Point(28, 26);
			this.lstDocumentsAndSettingsFolders.Name = "lstDocumentsAndSettingsFolders";
			this.lstDocumentsAndSettingsFolders.Size = new System.Drawing.Size(658, 211);
			this.lstDocumentsAndSettingsFolders.SmallImageList = this.imgMyDocumentsIcons;
			this.lstDocumentsAndSettingsFolders.TabIndex = 23;
			this.lstDocumentsAndSettingsFolders.UseCompatibleStateImageBehavior = false;
			this.lstDocumentsAndSettingsFolders.View = System.Windows.Forms.View.Details;
			// 
			// colMain
			// 
			this.colMain.Text = "Main";
			this.colMain.Width = 200;
			// 
			// colFolders
			// 
			this.colFolders.Text = "Folders";
			this.colFolders.Width = 400;
			// 
			// imgMyDocumentsIcons
			// 
			this.imgMyDocumentsIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgMyDocumentsIcons.ImageStream")));
			this.imgMyDocumentsIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.imgMyDocumentsIcons.Images.SetKeyName(0, "Normal24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(1, "Contacts24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(2, "Desktop24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(3, "Documents24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(4, "Downloads24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(5, "Favorites24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(6, "Links24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(7, "Music24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(8, "Pictures24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(9, "SavedGames24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(10, "Videos24.png");
			this.imgMyDocumentsIcons.Images.SetKeyName(11, "Outlook_20.png");
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
			this.panel1.BackColor = System.Drawing.Color.AliceBlue;
			this.panel1.Location = new System.Drawing.Point(12, 7);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(10, 230);
			this.panel1.TabIndex = 24;
			// 
			// pnlAuto
			// 
			this.pnlAuto.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlAuto.BackColor = System.Drawing.Color.Transparent;
			this.pnlAuto.Controls.Add(this.panel1);
			this.pnlAuto.Controls.Add(this.lstModules);
			this.pnlAuto.Controls.Add(this.lstDocumentsAndSettingsFolders);
			this.pnlAuto.Controls.Add(this.textBox1);
			this.pnlAuto.Location = new System.Drawing.Point(49, 73);
			this.pnlAuto.Name = "pnlAuto";
			this.pnlAuto.Size = new System.Drawing.Size(689, 243);
			this.pnlAuto.TabIndex = 26;
			this.pnlAuto.Visible = false;
			// 
			// lblShow
			// 
			this.lblShow.AutoSize = true;
			this.lblShow.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
			this.lblShow.ForeColor = System.Drawing.Color.SteelBlue;
			this.lblShow.Location = new System.Drawing.Point(74, 73);
			this.lblShow.Name = "lblShow";
			this.lblShow.Size = new System.Drawing.Size(211, 13);
			this.lblShow.TabIndex = 27;
			this.lblShow.Text = "Show me which folders will be backed up...";
			this.lblShow.Click += new System.EventHandler(this.lblShow_Click);
			// 
			// SetupWizardBackupSource
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.Controls.Add(this.rbManual);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.pnlAuto);
			this.Controls.Add(this.rbEverything);
			this.Controls.Add(this.lblShow);
			this.Name = "SetupWizardBackupSource";
			this.Size = new System.Drawing.Size(784, 434);
			this.Controls.SetChildIndex(this.lblShow, 0);
			this.Controls.SetChildIndex(this.rbEverything, 0);
			this.Controls.SetChildIndex(this.pnlAuto, 0);
			this.Controls.SetChildIndex(this.textBox2, 0);
			this.Controls.SetChildIndex(this.lblMessage, 0);
			this.Controls.SetChildIndex(this.rbManual, 0);
			this.pnlAuto.ResumeLayout(false);
			this.pnlAuto.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Both radio buttons sit directly on this control, so WinForms keeps them mutually
		/// exclusive and AutoSetup and ManualSetup are opposites.
		/// </summary>
		public bool AutoSetup
		{
			get { return rbEverything.Checked; }
		}

		public bool ManualSetup
		{
			get { return rbManual.Checked; }
		}

		/// <summary>
		/// Filled by BuildModuleList with profile folders left out of the list, then copied into
		/// the module by SaveInput; it is only rebuilt when BuildModuleList runs, which happens in
		/// the constructor.
		/// </summary>
		List<XMLExclude> excludeList = new List<XMLExclude>();
		// Shared with the control panel's folder browser, which registers, reloads and saves the
		// same default excludes.
		static List<XMLExclude> defaultExcludeList = new List<XMLExclude>();

		/// <summary>
		/// The list is built once here, so folders added to the profile later don't appear until a
		/// new screen is created.
		/// </summary>
		public SetupWizardBackupSource(frmSetupWizard Wizard)
			: base(Wizard)
		{
			InitializeComponent();
			this.textBox1.Text = this.textBox1.Text.Replace("[%Product Name%]", ProductBrandManager.ShortProductName);
			BuildModuleList();
		}

		public override void DisplayControl()
		{
			base.DisplayControl();
			if (Settings.Default.SendErrorUsageReports)
			{
				try
				{
					string DownloadSourceString = "";
					if (Settings.Default.DownloadSourceCode != "")
					{
						DownloadSourceString = "[" + Settings.Default.DownloadSourceCode + "]";
					}
					LicenseKeyReportServiceProvider.SendLicenseKeyReportAsync(Settings.Default.UniqueID, Application.ProductVersion + "[S2][CH]" + DownloadSourceString, Licensing.LicenseKey, ProductBrandManager.BrandCode, Settings.Default.DownloadSourceCode);
				}
				catch { }
			}
		}

		private void BuildModuleList()
		{
			try
			{
				// Clearing first keeps a repeated call from duplicating groups, items or excludes.
				excludeList.Clear();
				lstDocumentsAndSettingsFolders.Groups.Clear();
				lstDocumentsAndSettingsFolders.Items.Clear();

				//Populate the Default folders
				var Group = new ListViewGroup();
				
				// Added first, so it is Groups[0], which SaveInput reads as the profile folders.
				Group = lstDocumentsAndSettingsFolders.Groups.Add(StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_USERPROFILEGROUP_KEY"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_USERPROFILEGROUP_HEADER"));
				DirectoryInfo d = new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE"));
				foreach (DirectoryInfo Folder in d.GetDirectories())
				{
					// A folder is listed if its attribute text has neither "Hidden" nor "System",
					// or if its path is a string prefix of one of the three app data paths; a
					// hidden AppData is listed because it prefixes ...\AppData\Roaming. Any other
					// folder goes to the else branch as an exclude.
					if (!Folder.Attributes.ToString().Contains("Hidden") && !Folder.Attributes.ToString().Contains("System") ||   //make sure backup all normal folders
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).StartsWith(Folder.FullName) ||       //all Common App Data folders
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).StartsWith(Folder.FullName) || //we need to include Roaming here so the subfolders are added
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).StartsWith(Folder.FullName)
                       )
					{
                        if ((Folder.Attributes & FileAttributes.ReparsePoint) == 0 ||
                             (Folder.Attributes & FileAttributes.Hidden) == 0 ||
                             (Folder.Attributes & FileAttributes.System) == 0)
                        {
							int IconIndex = GetImageIndex(Folder.FullName, Folder.Name);

                            //add the module
                            var Item = lstDocumentsAndSettingsFolders.Items.Add(Folder.Name, IconIndex);
							Item.UseItemStyleForSubItems = false;
							// Only the shown text is renamed; the Tag keeps the real path, which
							// is what SaveInput uses.
							if (Item.Text == "Pictures")
							{
								Item.Text = "My Pictures";
							}
							else if (Item.Text == "Music")
							{
								Item.Text = "My Music";
							}
							else if (Item.Text == "Documents")
							{
								Item.Text = "My Documents";
							}
							// Every listed folder starts checked. The test below unchecks the app
							// data folders, the parent of local app data (for ...\AppData\Local
							// that is ...\AppData) and ".ssh", except under one brand code.
							Item.Checked = true;

							//do not backup these by default
							if (Folder.FullName == Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) ||
								Folder.FullName == Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) ||
								Folder.FullName == Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) ||
								Folder.FullName == Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).Substring(0, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).LastIndexOf(Path.DirectorySeparatorChar)) ||
								Folder.Name == ".ssh")
							{
								if (ProductBrandManager.BrandCode != "LORMEREL")
								{
									Item.Checked = false;
								}
							}

							// The Tag holds the full path as a string; SaveInput turns unchecked
							// items of this group into excludes from it.
							Item.Group = Group;
							Item.Tag = Folder.FullName;

                            //build the description string
                            string description = "";
                            // Joins visible subfolder names with commas, moving the Pictures and
                            // Music special folders to the front. For subfolders A, My Music and
                            // B, where My Music matches, the string grows "A", then "My Music, A",
                            // then "My Music, A, B".
                            foreach (DirectoryInfo SubFolder in Folder.GetDirectories())
                            {
                                if (!SubFolder.Attributes.ToString().Contains("Hidden") && !Folder.Attributes.ToString().Contains("System"))//make sure not to add hidden subfolders
                                {
                                    if (SubFolder.FullName.Equals(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)) || SubFolder.FullName.Equals(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)))
                                    {
                                        if (description != "")
                                        {
                                            description = SubFolder.Name + ", " + description;
                                        }
                                        else
                                        {
                                            description += SubFolder.Name;
                                        }
                                    }
                                    else
                                    {
                                        if (description != "")
                                        {
                                            description += ", ";
                                        }
                                        description += SubFolder.Name;
                                    }
                                 }
                            }

							//add the block
							if (ProductBrandManager.BrandCode != "LORMEREL")
							{
								// The description column is shown only outside that brand code;
								// UseItemStyleForSubItems was set to false above so this gray
								// italic style takes effect.
								var SubItem = Item.SubItems.Add(description);
								SubItem.ForeColor = Color.Gray;
								SubItem.Font = new Font("Arial", 8f, FontStyle.Italic);
							}
						}
					}
					else
					{
						//This is an ExAll folder.  Add it to the default excludes, but do not
						//add it to the module.
						XMLExclude E = new XMLExclude();
						// Stored with a trailing separator so the exclude names the folder itself.
						E.Path = WhCopyUtilities.AddFinalSlashToPath(Folder.FullName);
						excludeList.Add(E);
					}
				}

				//Populate the Special Folders
				try
				{
					// The special group is created only for one brand code and then becomes
					// Groups[1], which SaveInput reads.
					if (ProductBrandManager.BrandCode == "LORMEREL")
					{
						Group = lstDocumentsAndSettingsFolders.Groups.Add("Special Folders", "Special Folders");

						//Outlook PST Folders
						{
							string OutlookFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Outlook\\";
							bool OutlookExists = false;
							// The existence check is guarded on its own, so a failure counts as
							// "not present" and no item is added.
							try
							{
								if (Directory.Exists(OutlookFolder))
								{
									OutlookExists = true;
								}
							}
							catch
							{
								OutlookExists = false;
							}
							if (OutlookExists)
							{
								//setup module
								string name = "Outlook PST Folder";
								// The whole module is built now and stored in the item's Tag;
								// SaveInput adds it to the plan as it is if the item stays
								// checked.
								XMLModule module = new XMLModule();
								module.ModuleName = name;
								module.UseFSWList = false;
								module.SpecialFolder = true;
								if (ProductBrandManager.BrandCode == "LORMEREL")
								{
									module.Details.TrimSnapshotsSize = 1024 * 100;
								}
								else
								{
									module.Details.TrimSnapshotsTime = 31;
								}
								module.Frequency = Definitions.Frequencies.Daily;
								module.FrequencyHoursOrMinutes = 24;
								// The module is set to daily with 24 hours, reverse delta 5 with
								// reset count 10, and shadow copy on, and it stops if the snapshot
								// fails.
								module.Details.ReverseDelta = 5;
								module.Details.ReverseDeltaResetCount = 10;
								module.ShadowCopy = true;
								module.Details.ContinueWithSnapshotFail = false;

								XMLInclude Include = new XMLInclude();
								Include.Path = OutlookFolder;
								module.IncludeList.Add(Include);

								//add to the display
								var Item = lstDocumentsAndSettingsFolders.Items.Add("Outlook PST Folder", 11);
								Item.Tag = module;
								Item.UseItemStyleForSubItems = false;
								Item.Checked = true;
								Item.Group = Group;
							}
						}
					}
				}
				catch (Exception ex)
				{
					// The inner catch keeps the profile group already built when the special
					// folder step fails.
					UILogProvider.WriteToLog("Cannot autoselect Outlook PST Folder. ERROR: " + ex.Message);
				}
          }
			catch (Exception ex)
			{
				// On failure the list keeps whatever was added before the exception.
				UILogProvider.WriteToLog("Cannot load modules in SetupWizardBackupSource. ERROR: " + ex.Message);
			}
		}

		/// <summary>
		/// Maps a folder's name to an image index in imgMyDocumentsIcons, with or without a "My "
		/// prefix; unknown names get 0, the plain folder image.
		/// </summary>
		private int GetImageIndex(string Path, string Name)
		{
			switch (Name)
			{
				case "Contacts":
					return 1;
				case "Desktop":
					return 2;
				case "Documents":
					return 3;
				case "My Documents":
					return 3;
				case "Downloads":
					return 4;
				case "Favorites":
					return 5;
				case "Links":
					return 6;
				case "Music":
					return 7;
				case "My Music":
					return 7;
				case "Pictures":
					return 8;
				case "My Pictures":
					return 8;
				case "Saved Games":
					return 9;
				case "Videos":
					return 10;
				case "My Videos":
					return 10;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Clears the shared list and collects system, program, temp, cache, master and
		/// other-account folders, each in its own try so one failing lookup doesn't skip the rest.
		/// Every one goes to the shared list; only those under IncludePath also go to the module.
		/// Under one brand code the roaming and local app data folders are left out.
		/// </summary>
		public static void RegisterDefaultExcludes(XMLModule Module, string IncludePath)
		{
			//clear the default excludes list
			defaultExcludeList.Clear();

			List<string> excludeDirs = new List<string>();

			try
			{
				if (ProductBrandManager.BrandCode != "LORMEREL")
				{
					// locations for both XP and Vista+
					excludeDirs.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)));
				}
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog("RegisterDefaultExcludes - Environment.SpecialFolder.ApplicationData: " + Ex.Message);
			}

			try
			{
				excludeDirs.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)));
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog(
								 "FileSystemBrowser - RegisterDefaultExcludes -- Common Application Data: " +
								 Ex.Message);
			}

			try
			{
				excludeDirs.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles)));
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog(
								 "FileSystemBrowser - RegisterDefaultExcludes -- Common Program Files: " +
								 Ex.Message);
			}

			try
			{
				excludeDirs.Add(PathTools.PreparePath(Environment.GetEnvironmentVariable("temp")));
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog(
								 "FileSystemBrowser - RegisterDefaultExcludes - temp: " +
								 Ex.Message);
			}

			try
			{
				if (ProductBrandManager.BrandCode != "LORMEREL")
				{
					// XP location
					excludeDirs.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)));
				}
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog("RegisterDefaultExcludes - Environment.SpecialFolder.LocalApplicationData: " +
										 Ex.Message);
			}

			try
			{
				excludeDirs.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)));
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog("RegisterDefaultExcludes - Environment.SpecialFolder.ProgramFiles: " +
										 Ex.Message);
			}
         
         try
         {
            string programFilesPath;
            // The variable may be unset, and the null check keeps a null path out of the list.
            programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            if (programFilesPath != null)
            {
               excludeDirs.Add(PathTools.PreparePath(programFilesPath));
            }
         }
         catch (Exception ex)
         {
            UILogProvider.WriteToLog("RegisterDefaultExcludes - RegisterDefaultExcludes -- Program Files (x86): " + ex.Message);
         }
			try
			{
				excludeDirs.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.System)));
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog("RegisterDefaultExcludes - Environment.SpecialFolder.System: " +
										 Ex.Message);
			}

			try
			{
				excludeDirs.Add(PathTools.PreparePath(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache)));
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog(
									"RegisterDefaultExcludes - Environment.SpecialFolder.InternetCache: " +
									Ex.Message);
			}

			try
			{
				excludeDirs.Add(PathTools.PreparePath(Environment.GetEnvironmentVariable("windir")));
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog("RegisterDefaultExcludes - windir: " + Ex.Message);
			}

			try
			{
				excludeDirs.Add(PathTools.PreparePath(XMLMasterFile.GetMasterPath()));
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog("RegisterDefaultExcludes - XMLMasterFile.GetMasterPath(): " + Ex.Message);
			}

			try
			{
				// Every sibling of the profile folder is excluded except the one whose name
				// matches the current profile, which leaves other accounts' folders out of the
				// backup.
				DirectoryInfo dir = new DirectoryInfo(PathTools.PreparePath(Environment.GetEnvironmentVariable("USERPROFILE"))).Parent;
				DirectoryInfo nameToCompare =
					new DirectoryInfo(PathTools.PreparePath(Environment.GetEnvironmentVariable("USERPROFILE")));

				foreach (DirectoryInfo d in dir.GetDirectories())
				{
					// don't exclude other parts of ourselves
					// only exclude other windows user accounts
					if (d.Name != nameToCompare.Name)
					{
						excludeDirs.Add(PathTools.PreparePath(d.FullName));
					}
				}
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog("RegisterDefaultExcludes - User Folder: " + Ex.Message);
			}

			// An empty filter makes each of these exclude the whole folder.
			foreach (string s in excludeDirs)
			{
				XMLExclude E = new XMLExclude();
				E.FileFilter = ""; // entire folder contents
				E.Path = s;
				defaultExcludeList.Add(E);
			}

			//Add default excludes as relative to the included paths
			try
			{
				foreach (string s in excludeDirs)
				{
					// This is a plain string prefix test: with IncludePath C:\Users\A\, the path
					// C:\Users\A\AppData\Roaming\ is added and C:\Windows\ is not.
					if (s.StartsWith(IncludePath))
					{
						XMLExclude E = new XMLExclude();
						E.Path = s;
						Module.ExcludeList.Add(E);
					}
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("RegisterDefaultExcludes - Adding excludes to Module: " + ex.Message);
			}

			{
				//This is the use profile itself
				XMLExclude E;
				try
				{
					// The non-recursive "ntuser.*" filter matches only files in the profile root,
					// not in its subfolders.
					E = new XMLExclude();
					E.Path = PathTools.PreparePath(Environment.GetEnvironmentVariable("userprofile"));
					E.FileFilter = "ntuser.*";
					E.Recursive = false;
					defaultExcludeList.Add(E);
					if (E.Path.StartsWith(IncludePath))
					{
						Module.ExcludeList.Add(E);
					}
				}
				catch (Exception Ex)
				{
					UILogProvider.WriteToLog("FileSystemBrowser - RegisterDefaultExcludes - NTUSER: " + Ex.Message);
				}

				{
					//add in default local server excludes
					try
					{
						// This relative name is resolved against the process's current directory.
						// Each line is "path|filter". A line without '|' throws at sa[1], and the
						// catch logs it, keeping the lines read before it.
						FileInfo localServerFile = new FileInfo("DefaultExcludes.txt");
						if (localServerFile.Exists)
						{
							StreamReader SR = localServerFile.OpenText();
							string strLine = "";
							while ((strLine = SR.ReadLine()) != null)
							{
								string[] sa = strLine.Split('|');
								string path = sa[0];
								string FileFilter = sa[1];
								XMLExclude exclude = new XMLExclude();
								exclude.FileFilter = FileFilter;
								exclude.Path = path;
								// An exclude with both a path and a filter applies to that folder
								// only, not its subfolders.
								if (exclude.FileFilter != "" && exclude.Path != "")
								{
									exclude.Recursive = false;
								}
								// An exclude with an empty path is added to the module whatever
								// the include path is; every line also goes to the shared list.
								if ((exclude.Path == "") || exclude.Path.StartsWith(IncludePath))
								{
									Module.ExcludeList.Add(exclude);
								}
								defaultExcludeList.Add(exclude);
							}
							SR.Close();
							SR.Dispose();
							SR = null;
						}
					}
					catch (Exception Ex)
					{
						UILogProvider.WriteToLog("SetupWizardbackupSource - RegisterDefaultExcludes - Unable to load default excludes from file - may be corrupt or missing.");
						UILogProvider.WriteToLog(Ex.Message);
					}

					{
						//add in default server excludes from master
						try
						{
							// This is the file SerializeDefaultExcludes writes, so entries saved
							// earlier are read back under the same rules and added again.
							FileInfo masterServerFile = new FileInfo(XMLMasterFile.GetMasterPath() + "\\DefaultExcludes.txt");
							if (masterServerFile.Exists)
							{
								StreamReader SR = masterServerFile.OpenText();
								string strLine = "";
								while ((strLine = SR.ReadLine()) != null)
								{
									string[] sa = strLine.Split('|');
									string path = sa[0];
									string FileFilter = sa[1];
									XMLExclude exclude = new XMLExclude();
									exclude.FileFilter = FileFilter;
									exclude.Path = path;
									if (exclude.FileFilter != "" && exclude.Path != "")
									{
										exclude.Recursive = false;
									}
									if ((exclude.Path == "") || exclude.Path.StartsWith(IncludePath))
									{
										Module.ExcludeList.Add(exclude);
									}
									defaultExcludeList.Add(exclude);
								}
								SR.Close();
								SR.Dispose();
								SR = null;
							}
						}
						catch (Exception Ex)
						{
							UILogProvider.WriteToLog("SetupWizardbackupSource - RegisterDefaultExcludes - Unable to load default excludes from file - may be corrupt or missing.");
							UILogProvider.WriteToLog(Ex.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// The order matters: the plan is cleared, the profile module is built with all its
		/// excludes, added, followed by checked special modules, and the shared list is then
		/// written to disk.
		/// </summary>
		public override void SaveInput()
		{
			base.SaveInput();

			//Build the new master file
			BackupModel.BackupPlan.Modules.Clear();
			BackupModel.BackupPlan.IncludeList.Clear();
			BackupModel.BackupPlan.ExcludeList.Clear();

			//Auto Selection
			DirectoryInfo d = new DirectoryInfo(Environment.GetEnvironmentVariable("USERPROFILE"));
			var module = new XMLModule();
			module.ModuleName = StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_DEFAULTMODULENAME");
			module.UseFSWList = false;

			XMLInclude Include = new XMLInclude();
			Include.Path = PathTools.PreparePath(d.FullName);
			module.IncludeList.Add(Include);

			BackupModel.BackupPlan.IncludeList.Add(PathTools.PreparePath(d.FullName));

			// The profile module runs continuously, with reverse delta 5 and reset count 30. Under
			// one brand code it also uses shadow copy, continues when the snapshot fails and trims
			// snapshots at 500 * 1024.
			module.Frequency = Definitions.Frequencies.Continuous;
			module.FrequencyHoursOrMinutes = 1;
			module.Details.ReverseDelta = 5;
			module.Details.ReverseDeltaResetCount = 30;
			if (ProductBrandManager.BrandCode == "LORMEREL")
			{
				module.ShadowCopy = true;
				module.Details.ContinueWithSnapshotFail = true;
				module.Details.TrimSnapshotsSize = 500 * 1024;
			}
			else
			{
				module.ShadowCopy = false;
				module.Details.ContinueWithSnapshotFail = false;
			}

			// Folders left out of the list come first, then RegisterDefaultExcludes adds its
			// entries under the profile path.
			module.ExcludeList.AddRange(excludeList);
			RegisterDefaultExcludes(module, Include.Path);

			//Selected Exclude Folders (From Default)
			foreach (ListViewItem LVI in lstDocumentsAndSettingsFolders.Groups[0].Items)
			{
				// Each unchecked profile folder is excluded both in the plan's path list and in
				// the module.
				if (!LVI.Checked)
				{
					XMLExclude E = new XMLExclude();
					E.Path = PathTools.PreparePath(LVI.Tag.ToString());
					E.FileFilter = "";
					BackupModel.BackupPlan.ExcludeList.Add(PathTools.PreparePath(E.Path));
					module.ExcludeList.Add(E);
				}
			}

			//Add the module - No need for checked procedure here
			BackupModel.BackupPlan.Modules.Add(module);

			//Special Folders
			try
			{
				// Groups[1] exists only when the special group was created, so the count check
				// avoids an index error.
				if (lstDocumentsAndSettingsFolders.Groups.Count > 1)
				{
					foreach (ListViewItem LVI in lstDocumentsAndSettingsFolders.Groups[1].Items)
					{
						if (LVI.Checked)
						{
							// Items of this group carry a prebuilt XMLModule in Tag, unlike
							// Groups[0], whose Tags are path strings.
							XMLModule sModule = (XMLModule)LVI.Tag;
							BackupModel.BackupPlan.Modules.Add(sModule);
							// need these stored for the logic below (Local Application Data excludes)
							BackupModel.BackupPlan.IncludeList.Add(PathTools.PreparePath(sModule.ModuleName));
						}
					}
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("Cannot Save Special Folders in SetupWizardBackupSource. ERROR: " + ex.Message);
			}

			//Set up the Excludes that we should copy over to the server
			SerializeDefaultExcludes();
		}
		
		/// <summary>
		/// Writes the shared list as "path|filter" lines, the format both readers split on; the
		/// Recursive flag is not written. The file is deleted first, and FileInfo.Delete doesn't
		/// throw when it is missing.
		/// </summary>
		public static void SerializeDefaultExcludes()
		{
			//Save the default excludes list to file in the Master path
			try
			{
				StreamWriter SW = null;

				FileInfo fileInfo = new FileInfo(XMLMasterFile.GetMasterPath() + "\\DefaultExcludes.txt");
				
				//Delete the old file - if any
				fileInfo.Delete();

				SW = fileInfo.CreateText();

				foreach (XMLExclude E in defaultExcludeList)
				{
					SW.WriteLine(E.Path + "|" + E.FileFilter);
				}

				SW.Close();
				SW.Dispose();
				SW = null;
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog("FileSystemBrowser - Unable to save default excludes to file - may be corrupt or missing.");
				UILogProvider.WriteToLog(Ex.Message);
			}
		}

		/// <summary>
		/// Reads the default excludes saved by SerializeDefaultExcludes back into the list, as
		/// they are, for a plan that already exists.
		/// </summary>
		public static void ReloadDefaultExcludes()
		{
			// Cleared before the read, so a missing or unreadable file leaves the list empty;
			// Recursive keeps the XMLExclude default.
			defaultExcludeList.Clear();

			try
			{
				FileInfo fileInfo = new FileInfo(XMLMasterFile.GetMasterPath() + "\\DefaultExcludes.txt");
				if (fileInfo.Exists)
				{
					StreamReader SR = fileInfo.OpenText();
					string strLine = "";
					while ((strLine = SR.ReadLine()) != null)
					{
						string[] sa = strLine.Split('|');
						XMLExclude exclude = new XMLExclude();
						exclude.Path = sa[0];
						exclude.FileFilter = sa[1];
						defaultExcludeList.Add(exclude);
					}
					SR.Close();
					SR.Dispose();
				}
			}
			catch (Exception Ex)
			{
				UILogProvider.WriteToLog("SetupWizardbackupSource - ReloadDefaultExcludes - Unable to load default excludes from file - may be corrupt or missing.");
				UILogProvider.WriteToLog(Ex.Message);
			}
		}

		/// <summary>
		/// The plan is cleared on every move forward. The manual choice goes to the options screen
		/// without saving anything here, while the automatic choice rebuilds the plan and flags a
		/// size recalculation.
		/// </summary>
		public override BaseSetupWizardScreen GetNextScreen()
		{
			//clear the backup plan
			BackupModel.BackupPlan.Modules.Clear();
			BackupModel.BackupPlan.ExcludeList.Clear();
			BackupModel.BackupPlan.IncludeList.Clear();

			if (ManualSetup)
			{
				//Show the Manual Setup Options Control
				return Wizard.SetupWizardBackupSourceOptionsControl;
			}
			else
			{
				//SAVE information
				SaveInput();

				//Force the script to recalculate size
				UISystemController.SizeCalculationRequired = true;

				return Wizard.SetupWizardBackupDestinationOptionsControl;
			}
		}

		/// <summary>
		/// Reveals the folder panel and moves rbManual and textBox2 to 10 and 40 pixels below it;
		/// they are anchored bottom-left so they move with the panel's bottom edge on resize.
		/// </summary>
		private void lblShow_Click(object sender, EventArgs e)
		{
			pnlAuto.Visible = true;
			lblShow.Visible = false;
			rbManual.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			textBox2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

			rbManual.Top = pnlAuto.Bottom + 10;
			textBox2.Top = pnlAuto.Bottom + 40;
		}
	}
}
