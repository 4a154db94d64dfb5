/*
 * Hosts one owner-drawn panel for browsing backed-up folders, with three screens: a top-level
 * folder menu, a folder browser, and a file preview beside a snapshot timeline (the slider) and a
 * task box of buttons. The UI mode held in the static UISystemController decides which parts Draw
 * paints and which parts get mouse hit tests. A 50 ms animator timer gathers the areas each part
 * reports as needing a redraw, and one Draw call repaints them. A one-shot start timer loads the
 * folder menu a second after construction. Restore and open actions build restore parameters for
 * the system controller, whose finish and drive events are passed to the UI thread with
 * BeginInvoke to rebuild the timeline or reset to the menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Resources;
using System.IO;
using System.Security.Permissions;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;

using Fenriro.Common;
using Fenriro.UICommon;
using Fenriro.SystemController;
using Fenriro.Interface.Controls;
using Fenriro.Interface2;

namespace Fenriro.Interface
{
	public class LannotoBrowserControl : UserControl
	{
		private IContainer components;
		/// <summary>
		/// Published as UISystemController.SliderItemContextMenu; its Tag holds the timeline item
		/// the menu was opened for, and both the delete and undo handlers read the snapshot from
		/// that Tag.
		/// </summary>
		private ContextMenuStrip ctxSliderItem;
		private ToolStripMenuItem deleteSnapshotMenuItem;
		private ToolStripMenuItem undoPendingDeleteToolStripMenuItem;
		/// <summary>
		/// The single drawing surface: every part paints onto its Graphics, and Draw ends with
		/// QuickRender to put the result on screen.
		/// </summary>
		private DBPanel pnlGraphics;
		private ToolTip mainToolTip;
		/// <summary>
		/// The designer enables it at a 50 ms interval; each tick asks the parts whether they need
		/// repainting.
		/// </summary>
		private System.Windows.Forms.Timer tmrAnimator;
		private ContextMenuStrip ctxMenuItems;
		private ToolStripMenuItem btnPurge;
		
		/// <summary>
		/// One-shot: fires once, one second after construction, and loads the folder menu.
		/// </summary>
		private System.Windows.Forms.Timer timerStart = new System.Windows.Forms.Timer();
		/// <summary>
		/// Set up disabled; when it ticks it only turns itself off again.
		/// </summary>
		private System.Windows.Forms.Timer timerPause = new System.Windows.Forms.Timer();

		/// <summary>
		/// Header text drawn centred near the top; mode switches and timeline picks change it, then
		/// redraw the band from y 35 to 135 that holds it.
		/// </summary>
		private String snapshotLabel = "Loading Snapshots...";
		/// <summary>
		/// Holds the drive letter from the latest drive connect or disconnect event.
		/// </summary>
		private String detectorDriveLabel = "";

		/// <summary>
		/// Set when the close button is clicked, so the menu's slide-out handler returns without
		/// entering the folder browser.
		/// </summary>
		private Boolean exitApp = false;

		//wallpaper
		private Bitmap desktopBitmap;
		/// <summary>
		/// Primary monitor height minus working-area height, e.g. 1080 − 1040 = 40.
		/// </summary>
		private int taskBarHeight;
		private Size screenSize;
		private Size desktopSize;
		/// <summary>
		/// How the wallpaper is scaled and drawn; read from the registry along with the wallpaper
		/// path.
		/// </summary>
		private WallpaperStyle style = WallpaperStyle.Stretched;
		/// <summary>
		/// While false, no wallpaper file is loaded and the background is a plain SteelBlue fill;
		/// the constructor clears it when the working area is narrower than the screen.
		/// </summary>
		private bool UseWallpaper;

		//background close button
		private ImageButton btnClose = null;

		//top level menu control
		private TopLevelFolderMenu topLevelMenuControl;

		//folder browser
		private FolderBrowser folderBrowserControl;

		//file preview
		private FilePreview filePreviewControl;

		//slider control
		private SliderControl sliderControl;

		//taskbox control
		private TaskBox taskBoxControl;
		private FolderBrowserControl folderBrowserUIControl;
		private System.Windows.Forms.Button button1;
		private Panel pnlHeatMaps;
		private CheckBox chkHeatMaps;
		private Label label1;

		//used to control drawing during control changes
		private bool allowDraw = true;

		//progress panel
		private frmProgressPanel frmProgress = new frmProgressPanel();

		/// <summary>
		/// Builds the designer controls first, because the static controller links, timers and
		/// drawing parts below all use them. The Load and Resize handlers are attached last, after
		/// every part they touch exists. No menu is drawn until timerStart fires.
		/// </summary>
		public LannotoBrowserControl()
		{
			// A browser made after an earlier one starts with no menu drawn, as the first one does:
			// the top level menu is only made by the start timer, and painting begins before that.
			UISystemController.ActiveUIMode = Mode.None;

			//Control initialization
			InitializeComponent();

			//Create static link from the controller to the main form
			UISystemController.MainForm = this;
			//Tooltip
			UISystemController.MainToolTip = mainToolTip;
			//context menu for slider item
			UISystemController.SliderItemContextMenu = ctxSliderItem;
			//folder browser UI
			UISystemController.FolderBrowserControl = this.folderBrowserUIControl;
			// The Back and Refresh buttons of the folder browser UI control lead to the same steps
			// as the task box's Back and Refresh handlers.
			UISystemController.FolderBrowserControl.BackButtonClick += new EventHandler( FolderBrowserControl_BackButtonClick );
			UISystemController.FolderBrowserControl.RefreshButtonClick += new EventHandler( FolderBrowserControl_RefreshButtonClick );
			//heat maps
			UISystemController.HeatMapsPanel = this.pnlHeatMaps;

			//surface control
			this.pnlGraphics.BackColor = Color.SteelBlue;

			//tooltips
			mainToolTip.UseFading = true;

			// Empties the controller's change cache at start; SnapshotFinished empties it again
			// before each timeline rebuild.
			UISystemController.ClearChangesCache();

			//-----------------------------------------------------------------------------------------------------------------
			//Take a snapshot of the desktop for background, and do not overwrite the original Graphics object
			//-----------------------------------------------------------------------------------------------------------------
			desktopSize = SystemInformation.WorkingArea.Size;
			// The working area leaves out the taskbar, so its width matches the monitor only when
			// the taskbar sits at the top or bottom; wallpaper is used only in that case.
			screenSize = SystemInformation.PrimaryMonitorSize;
			if (screenSize.Width != desktopSize.Width)
			{
				//stop desktop picture drawing
				UseWallpaper = false;
			}
			// With the taskbar at the bottom this is its height in pixels.
			this.taskBarHeight = screenSize.Height - desktopSize.Height;
			// Loads and scales the wallpaper once; when UseWallpaper is false this only resets the
			// style and clears the bitmap.
			SetDesktopPictureAsBackground(desktopSize);

			//-----------------------------------------------------------------------------------------------------------------
			//Starting timer
			//-----------------------------------------------------------------------------------------------------------------
			timerStart.Interval = 1000;
			// This handler stops the timer on its first tick, so startup work runs once.
			timerStart.Tick += new EventHandler( timerStart_Tick );
			timerStart.Enabled = true;

			//-----------------------------------------------------------------------------------------------------------------
			//Pause timer
			//-----------------------------------------------------------------------------------------------------------------
			timerPause.Interval = 1000;
			timerPause.Tick += new EventHandler( timerPause_Tick );
			timerPause.Enabled = false;

			//-----------------------------------------------------------------------------------------------------------------
			//Paint settings
			//-----------------------------------------------------------------------------------------------------------------
			pnlGraphics.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			pnlGraphics.Graphics.CompositingQuality = CompositingQuality.HighQuality;
			pnlGraphics.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			pnlGraphics.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

			//-----------------------------------------------------------------------------------------------------------------
			//Close button
			//-----------------------------------------------------------------------------------------------------------------
			btnClose = new ImageButton(
				Properties.Resources.Close24,
				null,
				null,
				"Close",
				pnlGraphics.Width - 30,
				6,
				24,
				24 );
			// Placed 30 px from the right edge with a 24 px size, which leaves a 6 px margin: at
			// the designer width of 795 it spans x 765 to 789 and y 6 to 30. Both resize paths set
			// its Left to Width − 30 again. It starts hidden.
			btnClose.Visible = false;

			//-----------------------------------------------------------------------------------------------------------------
			//Slider control
			//-----------------------------------------------------------------------------------------------------------------
			sliderControl = new SliderControl(pnlGraphics);
			// Raised when the user picks a timeline entry; the handler switches mode, label and
			// content to that entry.
			sliderControl.SnapshotSelected += new SnapshotSelectedEventHandler(sliderControl_SnapshotSelected);

			//-----------------------------------------------------------------------------------------------------------------
			//Top level menu control
			//-----------------------------------------------------------------------------------------------------------------
			topLevelMenuControl = new TopLevelFolderMenu();
			topLevelMenuControl.SetPosition(pnlGraphics, true);
			// Runs after the menu has slid away; it moves into the folder browser unless the close
			// button started the slide.
			topLevelMenuControl.SlideOutComplete += new EventHandler(moduleMenuControl_SlideOutComplete);

			//-----------------------------------------------------------------------------------------------------------------
			//Folder browser control
			//-----------------------------------------------------------------------------------------------------------------
			folderBrowserControl = new FolderBrowser();
			// timerStart_Tick adds a second handler to this same event, and both run, in the order
			// they were added.
			folderBrowserControl.BackToModuleManager += new EventHandler( folderBrowserControl_BackToModuleManager );
			folderBrowserControl.FileSelected += new FileSelectedEventHandler(folderBrowserControl_FileSelected);

			//-----------------------------------------------------------------------------------------------------------------
			//File preview control
			//-----------------------------------------------------------------------------------------------------------------
			filePreviewControl = new FilePreview();
			filePreviewControl.SetPosition(pnlGraphics, true);
			filePreviewControl.BackToModuleManager += new EventHandler( filePreviewControl_BackToModuleManager );
			filePreviewControl.BackToFolderBrowser += new EventHandler( filePreviewControl_BackToFolderBrowser );

			//-----------------------------------------------------------------------------------------------------------------
			//Taskbox control
			//-----------------------------------------------------------------------------------------------------------------
			taskBoxControl = new TaskBox(pnlGraphics);
			taskBoxControl.SetPosition();
			taskBoxControl.OpenButtonClicked += new EventHandler(taskBoxControl_OpenButtonClicked);
			taskBoxControl.RestoreButtonClicked += new EventHandler(taskBoxControl_RestoreButtonClicked);
			taskBoxControl.BackButtonClicked +=new EventHandler(taskBoxControl_BackButtonClicked);
			taskBoxControl.HomeButtonClicked += new EventHandler(taskBoxControl_HomeButtonClicked);
			taskBoxControl.RefreshButtonClicked += new EventHandler(taskBoxControl_RefreshButtonClicked);

			//----------------------------------
			//Setup UI controller objects
			//----------------------------------
			UISystemController.SliderControl = sliderControl;
			UISystemController.FolderBrowser = folderBrowserControl;
			UISystemController.MainTaskBox = taskBoxControl;

			// Only shows the progress panel when the parent form is a frmLannotoBrowser.
			this.Load += delegate
			{
				if (ParentForm is frmLannotoBrowser)
				{
					//Setup progress form tovisible after calling
					frmProgress.SetupLocation(this.pnlGraphics);
					frmProgress.Show(ParentForm);
				}
			};

			// The resize handler repositions every part and then redraws the whole panel.
			this.Resize += new EventHandler(LannotoBrowserControl_Resize);
		}

		/// <summary>
		/// Shared by four system controller events (snapshot finished, with or without errors, and
		/// restore finished, with or without errors); each call is handed on by module name.
		/// </summary>
		private void Instance_SnapshotFinished(object sender, String ModuleName)
		{
			SnapshotFinished_ThreadSafe( ModuleName );
		}

		private void SnapshotFinished_ThreadSafe(String ModuleName)
		{
			try
			{
				// BeginInvoke queues SnapshotFinished on the UI thread and returns at once; it
				// throws when the control has no window handle, and that is caught and logged
				// here.
				this.BeginInvoke(new OnSystemControllerEvent(this.SnapshotFinished), new Object[] { ModuleName });
			}
			catch (Exception ex)
			{
				Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
				UILogProvider.WriteToLog("LannotoBrowserControl - Cannot handle snapshot finished event.");
				UILogProvider.WriteToLog(ex.Message);
			}
		}

		private void SnapshotFinished(String ModuleName)
		{
			try
			{
				// The cache is cleared for every finished event, even one for a module not on
				// screen.
				UISystemController.ClearChangesCache();
				if (UISystemController.ActiveModule != null)
				{
					// Only the module on screen is rebuilt; passing false, false keeps the current
					// snapshot, mode and view and only refills the timeline.
					if (UISystemController.ActiveModule.ModuleName == ModuleName)
					{
						ToggleTopLevelFolder(UISystemController.ActiveModule, UISystemController.ActiveModuleInclude, false, false);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Browser Invoke Error: " + ex.Message);
				UILogProvider.WriteToLog("LannotoBrowserControl - Cannot handle snapshot finished event.");
				UILogProvider.WriteToLog(ex.Message);
			}
		}

		/// <summary>
		/// Guards run in order: a schedule permission that forbids restore, the Current view
		/// (nothing older to restore), and a busy module. Past them, one XMLRestoreParameters is
		/// built per item, the dialog supplies destination and options, files may be chosen for
		/// e-mail, and RestoreModule starts the work.
		/// </summary>
		void taskBoxControl_RestoreButtonClicked(object sender, EventArgs e)
		{
            List<ScheduleSettings> selist = SystemController.SystemController.Instance.GetSchedulePermissions();
            foreach (ScheduleSettings se in selist)
            {
                // Any schedule entry for the active module with AllowRestore false blocks the
                // restore; entries for other modules are ignored.
                if ((se.ModuleName == UISystemController.ActiveModule.ModuleName) && (!se.AllowRestore))
                {
                    MessageBox.Show(this, "Please resume this backup folder from the manager.", "Restore operations on this folder have been disabled", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

			if (UISystemController.ActiveMode == ActiveModeType.Current)
			{
				MessageBox.Show(this, "The 'On My PC' view shows you files and folders as they currently are on your computer.  Therefore to restore an older version, simply select the version from the timeline on the right, and choose the restore option once again.", "You are currently viewing the 'Right Now' version of this Folder / File.", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			if (SystemController.SystemController.Instance.IsAnyModuleBusy())
			{
				MessageBox.Show(this, ProductBrandManager.ProductName + " is currently busy performing another operation.  Please wait for this operation to finish before starting a File / Folder restoration.", ProductBrandManager.ProductName + " cannot start a File / Folder restoration now", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			else
			{
				string StoragePath = "";
				string sourcePath = "";
				if (UISystemController.ActiveModuleInclude != null) sourcePath = UISystemController.ActiveModuleInclude.Path;
				List<string> sourceNames = new List<string>();
				// The folder browser restores the paths selected for restore, or the whole open
				// folder when none are selected; the file preview restores the previewed file.
				if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
				{
					if (UISystemController.SelectedPathsForRestore.Count > 0)
					{
                        foreach (String path in UISystemController.SelectedPathsForRestore)
						{
							sourceNames.Add(path);
						}
					}
					else
					{
						// The final slash added here marks the item as a folder further down.
						sourceNames.Add(WhCopyUtilities.AddFinalSlashToPath(UISystemController.ActiveSourcePath));
					}
				}
				else
				{
					sourceNames.Add(UISystemController.ActiveSourceFilePath);
				}
				// The returned path is the base of every SourcePath below; StoragePath comes back
				// through the ref and can stay empty.
				sourcePath = SystemController.SystemController.Instance.ConvertPathForRestore(
					UISystemController.ActiveModuleInclude,
					UISystemController.ActiveModule.ModuleName,
					UISystemController.ActiveMode == ActiveModeType.History,
					ref StoragePath);
				List<XMLRestoreParameters> rParameters = new List<XMLRestoreParameters>();
				foreach (String sourceFileOrFolderToRestore in sourceNames)
				{
					XMLRestoreParameters restorePars = new XMLRestoreParameters();
					// Only History gets a snapshot time; Latest and Current leave the parameter's
					// default.
					if (UISystemController.ActiveMode == ActiveModeType.History)
					{
						restorePars.SnapshotTime = UISystemController.ActiveSnapshot.SnapshotTime;
					}
					// A trailing backslash marks a folder: "C:\Docs\Sub\" is a folder,
					// "C:\Docs\a.txt" a file.
					if (sourceFileOrFolderToRestore.EndsWith("\\")) restorePars.IsFile = false; else restorePars.IsFile = true;
					if (restorePars.IsFile) {String t = WhCopyUtilities.PathGetFileName(sourceFileOrFolderToRestore); }
					// The include path is stripped to get the item's relative part: include
					// "C:\Docs\" and item "C:\Docs\Sub\a.txt" give "Sub\a.txt". LatestPath is
					// StoragePath plus that part, or empty when StoragePath is empty, and
					// SourcePath below is sourcePath plus the same part. Replace removes every
					// occurrence of the include path, not only the leading one.
					restorePars.LatestPath = StoragePath + (StoragePath != "" ? sourceFileOrFolderToRestore.Replace(UISystemController.ActiveModuleInclude.Path, "") : "");
					// Starts as the item's own location; after the dialog is accepted it is
					// overwritten with the chosen destination.
					restorePars.RestorePath = sourceFileOrFolderToRestore;
					restorePars.SourcePath = sourcePath + sourceFileOrFolderToRestore.Replace(UISystemController.ActiveModuleInclude.Path, "");
					rParameters.Add(restorePars);
				}

				// Any result other than OK ends the handler with nothing restored.
				frmWhRestoreDialogBox dlgFR = new frmWhRestoreDialogBox(rParameters);
				if (dlgFR.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					// Set the paths the user has chosen for the restore
					foreach (XMLRestoreParameters rp in rParameters)
					{
						// With several items, each goes into the destination folder under its own
						// name: destination "D:\Out" gives "D:\Out\" plus the name PathGetFileName
						// returns for SourcePath without its final slash. A single item restores
						// straight to DestinationPath.
						if (rParameters.Count > 1)
						{
							rp.RestorePath = WhCopyUtilities.AddFinalSlashToPath(dlgFR.DestinationPath) + WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(rp.SourcePath));
						}
						else
						{
							rp.RestorePath = dlgFR.DestinationPath;
						}
						// The dialog's clean-restore and overwrite choices apply to all items
						// alike.
						rp.CleanRestore = dlgFR.CleanRestore;
						rp.OverWrite = dlgFR.Overwrite;
					}

					//make a list of the original files / paths
					Dictionary<String, XMLRestoreParameters> rDictionary = new Dictionary<String, XMLRestoreParameters>();

					//if email files is checked, the ask the user which files to attach.
					if (dlgFR.SendFilesByEmail == true)
					{
						foreach (XMLRestoreParameters rp in rParameters)
						{
							if ((rp.IsFile) &&
								(!rDictionary.ContainsKey(rp.RestorePath)))
							{
								rDictionary.Add(rp.RestorePath, rp);
							}
						}
						frmEmailRestoredFiles dlg = new frmEmailRestoredFiles(rDictionary);
						if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
						{
							// Only items whose RestorePath matches a file picked in the e-mail
							// dialog get e-mail fields, and all of them share one subject, body
							// and recipient list. When that dialog is not accepted no item is sent
							// by e-mail; it is disposed either way.
							foreach (XMLRestoreParameters rp in rParameters)
							{
								foreach (String file in dlg.FilesToAttach)
								{
									if (rp.RestorePath == file)
									{
										rp.SendByEmail = true;
										rp.Subject = dlg.MessageSubject;
										rp.Message = dlg.MessageBody;
										rp.Recipients = dlg.Recipients;
									}
								}
							}
						}
						dlg.Dispose();
					}

					MessageEventArgs mea = null;

					//START RESTORE!
					Definitions.ReturnResult restoreResult = SystemController.SystemController.Instance.RestoreModule(UISystemController.ActiveModule.ModuleName, rParameters, ref mea);
					// A refused restore shows the controller's message, as the folder list's
					// Restore does; an accepted one (no message) returns quietly.
					if (restoreResult == Definitions.ReturnResult.ERROR)
					{
						// Shows the controller's refusal message modally over this control.
						frmWhDialogBox dlg = new frmWhDialogBox(mea);
						dlg.ShowDialog(this);
						dlg.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// In the Current view the live folder or file is opened through the shell. In Latest or
		/// History file preview, the chosen version is restored, with overwrite, to a uniquely
		/// named file under the master path's Preview_Temp folder, and a progress dialog is shown
		/// with that path. A folder browser outside the Current view does nothing. The extension
		/// check comes first, so blocked types are refused in every view.
		/// </summary>
		void taskBoxControl_OpenButtonClicked(object sender, EventArgs e)
		{
			try
			{
				//check for file types that cannot be opened
				if (UISystemController.ActiveUIMode == Mode.FilePreview)
				{
					String extn = System.IO.Path.GetExtension(UISystemController.ActiveSourceFilePath);
					// Compared in lower case, so ".EXE" matches ".exe"; a listed type shows the
					// message and returns before anything is opened or restored.
					switch (extn.ToLower())
					{
						case ".shb":
						case ".pdb":
						case ".js":
						case ".mdb":
						case ".mde":
						case ".mst":
						case ".sct":
						case ".shs":
						case ".msp":
						case ".ins":
						case ".inf":
						case ".hlp":
						case ".pcd":
						case ".pif":
						case ".msi":
						case ".msc":
						case ".cmd":
						case ".scr":
						case ".hta":
						case ".bat":
						case ".vbe":
						case ".vbs":
						case ".reg":
						case ".wsf":
						case ".vb":
						case ".wmd":
						case ".wmv":
						case ".wmz":
						case ".url":
						case ".chm":
						case ".com":
						case ".cpl":
						case ".crt":
						case ".adp":
						case ".ade":
						case ".asf":
						case ".bas":
						case ".isp":
						case ".jse":
						case ".wsc":
						case ".wsh":
						case ".exe":
						case ".lnk":
								MessageBox.Show(this, "Full Previews of the chosen file type are not supported.  To view the file please restore it to a temporary folder and open it from Windows.", "Unsupported Full Preview", MessageBoxButtons.OK, MessageBoxIcon.Stop);
								return;
					}
				}

				if (UISystemController.ActiveMode == ActiveModeType.Current)
				{
					if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
					{
						// Process.Start with a bare path goes through the shell, so a folder opens
						// in Explorer and a file in its associated program.
						Process.Start(UISystemController.ActiveSourcePath);
					}
					else if (UISystemController.ActiveUIMode == Mode.FilePreview)
					{
						Process.Start(UISystemController.ActiveSourceFilePath);
					}
				}
				else
				{
					if (UISystemController.ActiveUIMode == Mode.FilePreview)
					{
						try
						{
                            // The same permission check as the Restore button; this message box
                            // has no owner window.
                            List<ScheduleSettings> selist = SystemController.SystemController.Instance.GetSchedulePermissions();
                            foreach (ScheduleSettings se in selist)
                            {
                                if ((se.ModuleName == UISystemController.ActiveModule.ModuleName) && (!se.AllowRestore))
                                {
                                    MessageBox.Show("Please resume this backup folder from the manager.", "Restore operations on this folder have been disabled", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    return;
                                }
                            }

							// Asks the user to confirm the restore-before-opening step; only OK
							// continues.
							frmWhRestoreBeforeOpeningDialogBoxA dlgFC = new frmWhRestoreBeforeOpeningDialogBoxA();
							if (dlgFC.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
							{
								// The busy check comes after the confirmation, so a busy module is
								// reported only once the user has agreed.
								if (SystemController.SystemController.Instance.IsAnyModuleBusy())
								{
									MessageBox.Show(this, ProductBrandManager.ProductName + " is currently busy performing another operation.  Please wait for this operation to finish before starting a File / Folder restoration.", ProductBrandManager.ProductName + " cannot start a File / Folder restoration now", MessageBoxButtons.OK, MessageBoxIcon.Stop);
									return;
								}
								string tempPath = "";
								// The file name after the last backslash: "C:\Docs\report.doc" has
								// its last backslash at index 7, so Substring(8, 18 − 7 − 1) gives
								// "report.doc".
								string usedPath = UISystemController.ActiveSourceFilePath.Substring(UISystemController.ActiveSourceFilePath.LastIndexOf("\\") + 1, UISystemController.ActiveSourceFilePath.Length - UISystemController.ActiveSourceFilePath.LastIndexOf("\\") - 1);
								tempPath = XMLMasterFile.GetMasterPath() + "\\Preview_Temp";
								if (!Directory.Exists(tempPath))
								{
									Directory.CreateDirectory(tempPath);
								}
								// The current UTC time as a Windows file time prefixes the name,
								// so previews of the same file taken at different moments get
								// different temp files.
								tempPath = tempPath + "\\" + DateTime.Now.ToFileTimeUtc().ToString() + usedPath;
								
								frmWhRestoreBeforeOpeningDialogBox dlgFR = new frmWhRestoreBeforeOpeningDialogBox(tempPath);
								// Shown without blocking, so the restore below is started while it
								// is open.
								dlgFR.Show(this);

								string StoragePath = "";
								string sourcePath = "";
								 
								if (UISystemController.ActiveModuleInclude != null) sourcePath = UISystemController.ActiveModuleInclude.Path;
								
								sourcePath = SystemController.SystemController.Instance.ConvertPathForRestore(
									UISystemController.ActiveModuleInclude,
									UISystemController.ActiveModule.ModuleName,
									UISystemController.ActiveMode == ActiveModeType.History,
									ref StoragePath);
								XMLRestoreParameters rPars = new XMLRestoreParameters();
								List<XMLRestoreParameters> rParameters = new List<XMLRestoreParameters>();

								if (UISystemController.ActiveMode == ActiveModeType.History)
								{
									rPars.SnapshotTime = UISystemController.ActiveSnapshot.SnapshotTime;
								}

								rPars.IsFile = true;
								rPars.LatestPath = StoragePath + (StoragePath != "" ? UISystemController.ActiveSourceFilePath.Replace(UISystemController.ActiveModuleInclude.Path, "") : "");
								rPars.RestorePath = UISystemController.ActiveSourceFilePath;
								rPars.SourcePath = sourcePath + UISystemController.ActiveSourceFilePath.Replace(UISystemController.ActiveModuleInclude.Path, "");
								// The temp path set here is the RestorePath the restore receives,
								// with overwrite on and clean restore off.
								rPars.RestorePath = tempPath;
								rPars.CleanRestore = false;
								rPars.OverWrite = true;
								rParameters.Add(rPars);
								MessageEventArgs mea = null;
								if (SystemController.SystemController.Instance.RestoreModule(UISystemController.ActiveModule.ModuleName, rParameters, ref mea) == Definitions.ReturnResult.ERROR)
								{
									frmWhDialogBox dlg = new frmWhDialogBox(mea);
									dlg.ShowDialog(this);
									dlg.Dispose();
								}
							}
							// The inner catch only logs; the outer one below also tells the user.
							dlgFC.Dispose();
						}
						catch (Exception ex)
						{
							UILogProvider.WriteToLog("LannotoBrowserControl - Cannot perform full preview for file.");
							UILogProvider.WriteToLog(ex.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure outside the restore block is logged and reported with a general
				// message.
				UILogProvider.WriteToLog("LannotoBrowserControl - Cannot perform full preview for file.");
				UILogProvider.WriteToLog(ex.Message);
				MessageBox.Show(this, ProductBrandManager.ProductName + " was unable to open the selected folder / file, please ensure that there are no other operations taking place and try again.", "Cannot open folder / file");
			}
		}

		/// <summary>
		/// In file preview the preview and the file's timeline are reloaded; in the folder browser
		/// the listing is reloaded.
		/// </summary>
		void taskBoxControl_RefreshButtonClicked(object sender, EventArgs e)
		{
			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				this.filePreviewControl.LoadFilePreview();

				UISystemController.SliderControl.ResetSnapshotsFile(true, UISystemController.ActiveSourceFilePath);
			}
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				this.folderBrowserControl.LoadDirectoryEx(false, false);
			}
		}

		/// <summary>
		/// The label band is redrawn first. A file preview fades out with its exit flags set as a
		/// pair, only ExitToHome true; the folder browser switches straight to the menu, redraws
		/// everything and slides the menu in.
		/// </summary>
		void taskBoxControl_HomeButtonClicked(object sender, EventArgs e)
		{
			this.snapshotLabel = "Choose the folder that you wish to restore from...";
			Draw(new Rectangle(0, 35, pnlGraphics.Width, 100));

			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				this.filePreviewControl.ExitToHome = true;
				this.filePreviewControl.ExitToFolderBrowser = false;
				this.filePreviewControl.FadeOut();
			}
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				UISystemController.ActiveUIMode = Mode.ModuleMenu;
				Draw(this.pnlGraphics.ClientRectangle);
				this.topLevelMenuControl.SlideIn();
			}
		}

		/// <summary>
		/// Up returns false when no parent folder is left, and only then does the view return to
		/// the folder menu.
		/// </summary>
		void FolderBrowserControl_BackButtonClick(object sender, EventArgs e)
		{

			if (!this.folderBrowserControl.Up())
			{
				this.snapshotLabel = "Choose the folder that you wish to restore from...";
				Draw(new Rectangle(0, 35, pnlGraphics.Width, 100));

				UISystemController.ActiveUIMode = Mode.ModuleMenu;
				Draw(this.pnlGraphics.ClientRectangle);
				this.topLevelMenuControl.SlideIn();
			}
		}

		/// <summary>
		/// The same steps as the task box Refresh handler.
		/// </summary>
		void FolderBrowserControl_RefreshButtonClick(object sender, EventArgs e)
		{
			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				this.filePreviewControl.LoadFilePreview();

				UISystemController.SliderControl.ResetSnapshotsFile(true, UISystemController.ActiveSourceFilePath);
			}
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				this.folderBrowserControl.LoadDirectoryEx(false, false);
			}
		}

		/// <summary>
		/// In file preview it fades out with only ExitToFolderBrowser set; in the folder browser it
		/// goes up one folder, or back to the menu at the top.
		/// </summary>
		void taskBoxControl_BackButtonClicked(object sender, EventArgs e)
		{

			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				this.filePreviewControl.ExitToHome = false;
				this.filePreviewControl.ExitToFolderBrowser = true;
				this.filePreviewControl.FadeOut();
			}
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				if (!this.folderBrowserControl.Up())
				{
					this.snapshotLabel = "Choose the folder that you wish to restore from...";
					Draw(new Rectangle(0, 35, pnlGraphics.Width, 100));

					UISystemController.ActiveUIMode = Mode.ModuleMenu;
					Draw(this.pnlGraphics.ClientRectangle);
					this.topLevelMenuControl.SlideIn();
				}
			}
		}

		/// <summary>
		/// The host must call this so wheel turns over its form reach this control's wheel handler.
		/// </summary>
		public void RegisterParentForm(Form ParentForm)
		{
			ParentForm.MouseWheel += new MouseEventHandler(pnlGraphics_MouseWheel);
		}

		/// <summary>
		/// All four finish events go to one handler. The singleton controller keeps this control
		/// referenced while subscribed, so each call needs a matching
		/// UnregisterSystemControllerEvents.
		/// </summary>
		public void RegisterSystemControllerEvents()
		{
			Fenriro.SystemController.SystemController.Instance.SnapshotFinished += new Fenriro.SystemController.ModuleEventHandler(Instance_SnapshotFinished);
			Fenriro.SystemController.SystemController.Instance.SnapshotFinishedWithErrors += new Fenriro.SystemController.ModuleEventHandler(Instance_SnapshotFinished);
			Fenriro.SystemController.SystemController.Instance.FinishedRestore += new Fenriro.SystemController.ModuleEventHandler(Instance_SnapshotFinished);
			Fenriro.SystemController.SystemController.Instance.FinishedRestoreWithErrors += new Fenriro.SystemController.ModuleEventHandler(Instance_SnapshotFinished);
			Fenriro.SystemController.SystemController.Instance.ChosenDriveConnected += new Fenriro.SystemController.DriveEventHandler(Instance_ChosenDriveConnected);
			Fenriro.SystemController.SystemController.Instance.ChosenDriveDisconnected += new Fenriro.SystemController.DriveEventHandler(Instance_ChosenDriveDisconnected);

		}

		/// <summary>
		/// Removal with new delegate instances works because delegates with the same target and
		/// method compare equal.
		/// </summary>
		public void UnregisterSystemControllerEvents()
		{
			Fenriro.SystemController.SystemController.Instance.SnapshotFinished -= new Fenriro.SystemController.ModuleEventHandler(Instance_SnapshotFinished);
			Fenriro.SystemController.SystemController.Instance.SnapshotFinishedWithErrors -= new Fenriro.SystemController.ModuleEventHandler(Instance_SnapshotFinished);
			Fenriro.SystemController.SystemController.Instance.FinishedRestore -= new Fenriro.SystemController.ModuleEventHandler(Instance_SnapshotFinished);
			Fenriro.SystemController.SystemController.Instance.FinishedRestoreWithErrors -= new Fenriro.SystemController.ModuleEventHandler(Instance_SnapshotFinished);
			Fenriro.SystemController.SystemController.Instance.ChosenDriveConnected -= new Fenriro.SystemController.DriveEventHandler(Instance_ChosenDriveConnected);
			Fenriro.SystemController.SystemController.Instance.ChosenDriveDisconnected -= new Fenriro.SystemController.DriveEventHandler(Instance_ChosenDriveDisconnected);
		}

		/// <summary>
		/// Switches to the folder browser only if the mode is still ModuleMenu when the slide ends.
		/// </summary>
		void moduleMenuControl_SlideOutComplete(object sender, EventArgs e)
		{
			//stop drawing if we are really going to exit the app
			if (exitApp) return;
			
			//slideout is complete, so ready to enter folder browser mode
			if (UISystemController.ActiveUIMode == Mode.ModuleMenu)
			{
				UISystemController.ActiveUIMode = Mode.FolderBrowser;
				Draw(this.pnlGraphics.ClientRectangle);
			}
		}

		#region folder browser control events

		/// <summary>
		/// The menu slides back in; the handler timerStart_Tick added also runs for this event,
		/// clearing the timeline and reloading the modules.
		/// </summary>
		void folderBrowserControl_BackToModuleManager(object sender, EventArgs e)
		{
			UISystemController.ActiveUIMode = Mode.ModuleMenu;
			this.topLevelMenuControl.SlideIn();
		}

		/// <summary>
		/// A file picked in the browser switches the screen to its preview and redraws all of it.
		/// </summary>
		void folderBrowserControl_FileSelected(object sender, FileSelectedEventArgs e)
		{
			UISystemController.ActiveUIMode = Mode.FilePreview;
			this.filePreviewControl.LoadFilePreview(e.FilePath);
			Draw(this.pnlGraphics.ClientRectangle);
		}
		#endregion

		#region file preview control events

		/// <summary>
		/// The listing is reloaded only when the snapshot changed while the preview was open;
		/// otherwise only the folder's timeline is rebuilt.
		/// </summary>
		void filePreviewControl_BackToFolderBrowser(object sender, EventArgs e)
		{
			UISystemController.ActiveUIMode = Mode.FolderBrowser;

			if (this.folderBrowserControl.LastSnapshot != UISystemController.ActiveSnapshot)
			{
				this.folderBrowserControl.LoadDirectoryEx(false, false);
			}
			else
			{
				this.sliderControl.ResetSnapshotsFolder(false, UISystemController.ActiveSourcePath);
			}

			Draw(this.pnlGraphics.ClientRectangle);
		}

		/// <summary>
		/// Resets the label, switches to the menu and slides it in before the full redraw.
		/// </summary>
		void filePreviewControl_BackToModuleManager(object sender, EventArgs e)
		{
			this.snapshotLabel = "Choose the folder that you wish to restore from...";
			UISystemController.ActiveUIMode = Mode.ModuleMenu;
			this.topLevelMenuControl.SlideIn();
			Draw(this.pnlGraphics.ClientRectangle);
		}

		#endregion

		#region device handlers
		/// <summary>
		/// Both drive events record the letter and then reset the view on the UI thread.
		/// </summary>
		void Instance_ChosenDriveDisconnected(object sender, DriveEventArgs e)
		{
			detectorDriveLabel = e.DriveLetter;
			DriveEventHandler_ThreadSafe();
		}

		void Instance_ChosenDriveConnected(object sender, DriveEventArgs e)
		{
			detectorDriveLabel = e.DriveLetter;
			DriveEventHandler_ThreadSafe();
		}

		void DriveEventHandler_ThreadSafe()
		{
			try
			{
				// Failure to queue the reset is only written to the console.
				this.BeginInvoke(new OnDriveConnectedDisconnected(this.DriveEventHandler));
			}
			catch (Exception ex)
			{
				Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
			}
		}

		/// <summary>
		/// Any drive change returns to the folder menu: the folder path is reset, the timeline
		/// emptied, the modules reloaded, the menu slid in and the panel redrawn.
		/// </summary>
		public void DriveEventHandler()
		{
            this.snapshotLabel = "Choose the folder that you wish to restore from...";
            this.folderBrowserControl.ResetFolderPath();
            this.sliderControl.ClearSnapshots();
            this.topLevelMenuControl.LoadModules();
            UISystemController.ActiveUIMode = Mode.ModuleMenu;
            this.topLevelMenuControl.SlideIn();
            Draw(this.pnlGraphics.ClientRectangle);
		}
		#endregion

		#region wallpaper stuff
		/// <summary>
		/// Only when UseWallpaper is set: reads the path and style from the registry and loads the
		/// file, and a file that fails to load leaves the bitmap null. Centred pictures are cropped
		/// to screen size, stretched ones are resampled to it, and tiled ones are kept as loaded; a
		/// failure while scaling keeps the loaded bitmap.
		/// </summary>
		private void SetDesktopPictureAsBackground(Size DesktopSize)
		{
			style = WallpaperStyle.Stretched;
			this.desktopBitmap = null;

			if (UseWallpaper)
			{
				String Path = this.GetDesktopPicturePath(out style);
				if (Path != "" && Path != null)
				{
					//made this safe because there was some corrupt wallpapers around that raised exceptions
					try
					{
						this.desktopBitmap = (Bitmap)Image.FromFile(Path);
					}
					catch
					{ }
				}
				if (this.desktopBitmap != null)
				{
					try
					{
						if (style == WallpaperStyle.Centered)
						{
							// Cropping happens only when the picture is larger than the screen in
							// both directions; otherwise it is kept whole.
							if (this.desktopBitmap.Width > this.screenSize.Width && this.desktopBitmap.Height > this.screenSize.Height)
							{
								// Offset that takes the middle: a 2000×1500 picture on a 1600×1200
								// screen is cut from (200, 150).
								Point center = new Point(this.desktopBitmap.Width / 2 - this.screenSize.Width / 2, this.desktopBitmap.Height / 2 - this.screenSize.Height / 2);
								this.desktopBitmap = DrawingCommon.CopyPartOfBitmap(this.desktopBitmap, new Rectangle(center.X, center.Y, this.screenSize.Width, this.screenSize.Height));
							}
						}
						else if (style == WallpaperStyle.Stretched)
						{
							// The Bitmap(Image, Size) constructor resamples the picture to the
							// screen size.
							this.desktopBitmap = new Bitmap(this.desktopBitmap, this.screenSize);
						}
					}
					catch
					{
					}
				}
			}
		}

		private void DrawDesktopPicture()
		{
			// Without wallpaper the panel is cleared to SteelBlue, the colour the constructor
			// gives it.
			if (!UseWallpaper || desktopBitmap == null)
			{
				this.pnlGraphics.Graphics.Clear(Color.SteelBlue);
				return;
			}
			try
			{
				// All three styles draw the bitmap into a screen-sized rectangle at the panel
				// origin; a drawing error clears the panel to black.
				if (style == WallpaperStyle.Centered)
				{
					this.pnlGraphics.Graphics.DrawImage(this.desktopBitmap, new Rectangle(new Point(0, 0), this.screenSize));
				}
				else if (style == WallpaperStyle.Tiled)
				{
					this.pnlGraphics.Graphics.DrawImage(this.desktopBitmap, new Rectangle(new Point(0, 0), this.screenSize));
				}
				else if (style == WallpaperStyle.Stretched)
				{
					this.pnlGraphics.Graphics.DrawImage(this.desktopBitmap, new Rectangle(new Point(0, 0), this.screenSize));
				}
			}
			catch
			{
				this.pnlGraphics.Graphics.Clear(Color.Black);
			}
		}

		/// <summary>
		/// Reads the wallpaper path and how the desktop background is displayed.
		/// </summary>
		private string GetDesktopPicturePath(out WallpaperStyle Style)
		{
			// Centred is the result when the key or the style value is missing.
			Style = WallpaperStyle.Centered;
			try
			{
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
				Microsoft.Win32.RegistryKey regkey = key.OpenSubKey(@"SOFTWARE\MICROSOFT\INTERNET EXPLORER\DESKTOP\GENERAL");
				// Without the key the path is empty and the caller loads nothing.
				if (regkey == null) return "";

				string res = (string)regkey.GetValue("WALLPAPERSTYLE");
				if (res != null)
				{
					// "0" is Centred, "1" Tiled and "2" Stretched; any other value falls back to
					// Centred.
					switch (res)
					{
						case "0": Style = WallpaperStyle.Centered;
							break;
						case "1": Style = WallpaperStyle.Tiled;
							break;
						case "2": Style = WallpaperStyle.Stretched;
							break;
						default: Style = WallpaperStyle.Centered;
							break;
					}
				}

				// GetValue returns null when the value is absent, and the caller checks for both
				// null and "". A value that is not a string makes the cast throw, and the catch
				// returns "".
				return (string)regkey.GetValue("WALLPAPER");
			}
			catch
			{
				//something's wrong.
				return "";
			}
		}
		#endregion

		#region Paint Events
		private void pnlBackground_Paint(object sender, PaintEventArgs e)
		{
			//When drawing we are setting the clip region of the graphics to the ClipRectangle
			//This provides fast rendering in environments like remoting that have a small
			//bandwidth.
			Draw(e.ClipRectangle);
		}

		/// <summary>
		/// Sets the Graphics clip to DrawingArea, so only that area changes, and then paints in
		/// layers: background, a translucent black veil, the header label, the close button, the
		/// parts of the current mode, and the slider last. Then it shows or hides the real child
		/// controls and renders to screen.
		/// </summary>
		void Draw(Rectangle DrawingArea)
		{
			// allowDraw is false while child controls change and after DisposeControls; Disposing
			// is true while the control is being disposed.
			if (!this.allowDraw) return;
			if (this.Disposing) return;

			//setup the drawing region
			this.pnlGraphics.Graphics.Clip = new Region(DrawingArea);

			//draw the background picture
			DrawDesktopPicture();

			//draw backdrop
			this.pnlGraphics.Graphics.FillRectangle(DrawingCommon.Brush_TransparentBlack, 0, 0, pnlGraphics.Width, pnlGraphics.Height);

			//draw a label
			DrawSnapshotLabel();

			if (btnClose != null)
			{
				//draw close button
				btnClose.Draw(this.pnlGraphics.Graphics);
			}

			if (UISystemController.ActiveUIMode == Mode.ModuleMenu)
			{
				//draw the top Level menu
				topLevelMenuControl.Draw(this.pnlGraphics.Graphics);
			}

			// In the folder browser the menu is drawn too, underneath the browser and task box.
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				//draw the top Level menu
				topLevelMenuControl.Draw(this.pnlGraphics.Graphics);

				//folder browser
				folderBrowserControl.Draw(this.pnlGraphics.Graphics);

				//taskbox items
				taskBoxControl.Draw(this.pnlGraphics.Graphics);
			}

			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				//file preview
				filePreviewControl.Draw(this.pnlGraphics.Graphics);

				//taskbox items
				taskBoxControl.Draw(this.pnlGraphics.Graphics);
			}

			// SetPosition runs before each slider draw, so the slider follows the current panel
			// size.
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser || UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				//slider always drawn after others
				sliderControl.SetPosition(true);
				sliderControl.Draw(this.pnlGraphics.Graphics);
			}

			// The folder browser UI control is a real child control, not painted; it is visible
			// only in the folder browser.
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				if (!folderBrowserUIControl.Visible) folderBrowserUIControl.Visible = true;
			}
			else
			{
				if (folderBrowserUIControl.Visible) folderBrowserUIControl.Visible = false;
			}

			// The heat-map panel is hidden outside file preview; this code never shows it.
			if (UISystemController.ActiveUIMode != Mode.FilePreview)
			{
				if (pnlHeatMaps.Visible) pnlHeatMaps.Visible = false;
			}

			//send to screen
			this.pnlGraphics.QuickRender();
		}

		/// <summary>
		/// Centres the header with integer halves: a 300 px wide text on the 795 px panel starts at
		/// 397 − 150 = 247, at y 50. In Latest or History, while the folder browser or file preview
		/// is shown, a smaller line is added above it at y 35, inside the band that label redraws
		/// refresh.
		/// </summary>
		void DrawSnapshotLabel()
		{
			// Snapshot label is centered at the top of the window
			SizeF snaphshotSz = this.pnlGraphics.Graphics.MeasureString(snapshotLabel, DrawingCommon.Font_Arial_22);
			int Width = (int)snaphshotSz.Width;
			this.pnlGraphics.Graphics.DrawString(snapshotLabel, DrawingCommon.Font_Arial_22, DrawingCommon.Brush_LemonChiffon, (float)(pnlGraphics.Width / 2 - Width / 2), 50);

			// In History or Latest mode then also display that the product has taken you back in time
			if (UISystemController.ActiveMode == ActiveModeType.Latest || UISystemController.ActiveMode == ActiveModeType.History)
			{
				if (UISystemController.ActiveUIMode == Mode.FilePreview || UISystemController.ActiveUIMode == Mode.FolderBrowser)
				{
					String s = ProductBrandManager.ProductName + " has taken you back in time to";
					Int32 w = (int)this.pnlGraphics.Graphics.MeasureString(s, DrawingCommon.Font_MicrosoftSansSerif_9_Bold).Width;
					this.pnlGraphics.Graphics.DrawString(s, DrawingCommon.Font_MicrosoftSansSerif_9_Bold, DrawingCommon.Brush_LemonChiffon, (float)(pnlGraphics.Width / 2 - w / 2), 35);
				}
			}
		}

		#endregion

		#region event handlers
		// Paint timer
		// If this is too quick then drawing overhead becomes too much, set interval between 30 and 50 ms
		// for good smooth animation
		void tmrAnimator_Tick(object sender, EventArgs e)
		{
			//drawing is required if the scroll bar is moving
			Boolean drawRequired = false;

			//default draw area
			Rectangle drawArea = new Rectangle(0, 0, 0, 0);

			//check components for draw requirement
			if (UISystemController.ActiveUIMode == Mode.FilePreview && filePreviewControl.DrawRequired == true)
			{
				drawRequired = true;
				// Each part that reports a redraw adds its area through ConcatRectangles, so one
				// Draw covers every changed part.
				drawArea = DrawingCommon.ConcatRectangles(drawArea, filePreviewControl.DrawAreaRequired);
			}
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser && folderBrowserControl.DrawRequired == true)
			{
				drawRequired = true;
				drawArea = DrawingCommon.ConcatRectangles(drawArea, folderBrowserControl.DrawAreaRequired);
			}
			// The close button is checked in every mode, unlike the mode-bound parts.
			if (btnClose.DrawRequired == true)
			{
				drawRequired = true;
				drawArea = DrawingCommon.ConcatRectangles(drawArea, btnClose.DrawAreaRequired);
			}
			if (UISystemController.ActiveUIMode == Mode.ModuleMenu && topLevelMenuControl.DrawRequired == true)
			{
				drawRequired = true;
				drawArea = DrawingCommon.ConcatRectangles(drawArea, topLevelMenuControl.DrawAreaRequired);
			}
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser || UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				if (taskBoxControl.DrawRequired == true)
				{
					drawRequired = true;
					drawArea = DrawingCommon.ConcatRectangles(drawArea, taskBoxControl.DrawAreaRequired);
				}
			}
			// Any scroll bar movement repaints the whole panel, not just the bar.
			if (UISystemController.ActiveUIMode == Mode.ModuleMenu && topLevelMenuControl.ScrollBar.DrawRequired == true)
			{
				drawRequired = true;
				drawArea = DrawingCommon.ConcatRectangles(drawArea, pnlGraphics.ClientRectangle);
			}
			if (UISystemController.ActiveUIMode == Mode.FilePreview || UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				if (sliderControl.DrawRequired == true)
				{
					drawRequired = true;
					drawArea = DrawingCommon.ConcatRectangles(drawArea, sliderControl.DrawAreaRequired);
				}
			}

			//redraw if something needs to be redrawn...
			if (drawRequired)
			{
				// Nothing is drawn on a tick where no part asked for it.
				Draw(drawArea);
			}

		}

		// Pause timer, stops itself on the first tick
		void timerPause_Tick(object sender, EventArgs e)
		{
			timerPause.Enabled = false;
			timerPause.Stop();
		}

		// Startup timer, loads the modules once the control is up
		void timerStart_Tick(object sender, EventArgs e)
		{
			// Stopped before any loading, so it runs once.
			timerStart.Enabled = false;
			timerStart.Stop();

			//program has loaded
			//load the modules
			topLevelMenuControl.SetPosition(pnlGraphics, true);
			// The folder selection handler is attached here, so the menu picks no folder before
			// this tick.
			topLevelMenuControl.TopLevelFolderSelected += new TopLevelFolderSelectedEventHandler(topLevelMenuControl_TopLevelFolderSelected);
			topLevelMenuControl.LoadModules();
			topLevelMenuControl.SlideIn();
			UISystemController.ActiveUIMode = Mode.ModuleMenu;

			//load the folderbrowser
			folderBrowserControl.SetPosition(pnlGraphics);
			// A second handler for this event, in addition to the one added in the constructor: it
			// clears the timeline and reloads the modules.
			folderBrowserControl.BackToModuleManager += new EventHandler(folderControl_BackToModuleManager);

			//draw
			this.snapshotLabel = "Choose the folder that you wish to restore from...";
			Draw(new Rectangle(0, 35, pnlGraphics.Width, 100));
			// The full redraw also covers the label band drawn just before.
			Draw(this.pnlGraphics.ClientRectangle);

			LoadStartupPath();
		}

		/// <summary>
		/// Runs after folderBrowserControl_BackToModuleManager for the same event.
		/// </summary>
		void folderControl_BackToModuleManager(object sender, EventArgs e)
		{
			this.snapshotLabel = "Choose the folder that you wish to restore from...";
			this.sliderControl.ClearSnapshots();
			Draw(this.pnlGraphics.ClientRectangle);

			this.topLevelMenuControl.LoadModules();
		}

		#endregion

		#region startup loader
		void LoadStartupPath()
		{
		}
		#endregion

		#region Module Selected! was HitTest for topLevelMenuControl
		void topLevelMenuControl_TopLevelFolderSelected(object sender, TopLevelFolderSelectedEventArgs e)
		{
			// A folder picked from the menu starts fresh: the snapshot is reset and the newest
			// backup is shown.
			ToggleTopLevelFolder(e.XMLModule, e.XMLInclude, true, false);
		}

		/// <summary>
		/// Makes the module and include active, then refills the timeline: "On My PC" first when
		/// the folder exists, then the module's successful snapshots. With ResetSnapshot it first
		/// shows the live folder in Current mode and, if a newest snapshot qualifies and the
		/// include belongs to the module, switches to that snapshot in Latest mode, so with both
		/// present the browser is loaded twice and ends on Latest. With both flags false only the
		/// timeline is rebuilt and the view is kept.
		/// </summary>
		public void ToggleTopLevelFolder(Fenriro.Common.XMLModule XMLModule, Fenriro.Common.XMLInclude XMLInclude, Boolean ResetSnapshot, Boolean LoadActiveSnapshot)
		{
			Boolean pathFound = true;
			String path = "";
			String latestSnapShotLabel = "";
			XMLResults latestSnapShot = null;

			//notify the controller of what is going on
			UISystemController.ActiveModule = XMLModule;
			UISystemController.ActiveModuleInclude = XMLInclude;

			//get a path
			if (XMLInclude != null)
			{
				path = XMLInclude.Path;
			}
			else
			{
				// Without an include the controller's startup path is browsed.
				path = UISystemController.StartupPath;
			}

			this.sliderControl.ClearSnapshots();
			this.sliderControl.Reset();
			if (ResetSnapshot)
			{
				// A new empty XMLResults discards the previous snapshot choice.
				UISystemController.ActiveSnapshot = new XMLResults();
			}

			if (Directory.Exists(path))
			{
				latestSnapShotLabel = "On My PC";
				// The live folder gets a timeline entry with no snapshot, in Current mode.
				sliderControl.AddSnapshot(latestSnapShotLabel, path, null, ActiveModeType.Current);

				if (ResetSnapshot)
				{
					UISystemController.ActiveMode = ActiveModeType.Current;
					UISystemController.ActiveSourcePath = path;
					this.snapshotLabel = latestSnapShotLabel;
					Draw(new Rectangle(0, 35, this.pnlGraphics.Width, 100));
					folderBrowserControl.SetPosition(this.pnlGraphics);
					folderBrowserControl.LoadDirectoryEx(true, true);
					this.topLevelMenuControl.SlideOut();
				}
			}
			else
			{
				// A missing folder still lets the snapshots load below; the user is warned only
				// when there are none either.
				pathFound = false;
			}

			if (LoadActiveSnapshot)
			{
				String snapShotLabel = "";

				// Label rule: a time today at 14:05 gives "Today - 14:05", one yesterday
				// "Yesterday - 14:05", and anything older the full "dd MMM yyyy - HH:mm" form.
				if (UISystemController.ActiveSnapshot.SnapshotTime.Date == DateTime.Today)
				{
					snapShotLabel = "Today - " + UISystemController.ActiveSnapshot.SnapshotTime.ToString("HH:mm");
				}
				else if (UISystemController.ActiveSnapshot.SnapshotTime.Date == DateTime.Today.AddDays(-1))
				{
					snapShotLabel = "Yesterday - " + UISystemController.ActiveSnapshot.SnapshotTime.ToString("HH:mm");
				}
				else
				{
					snapShotLabel = UISystemController.ActiveSnapshot.SnapshotTime.ToString("dd MMM yyyy - HH:mm");
				}
				UISystemController.ActiveMode = ActiveModeType.History;
				UISystemController.ActiveSourcePath = path;
				this.snapshotLabel = snapShotLabel;
				Draw(new Rectangle(0, 35, this.pnlGraphics.Width, 100));
				this.folderBrowserControl.SetPosition(this.pnlGraphics);
				this.folderBrowserControl.LoadDirectoryEx(true, true);
				this.topLevelMenuControl.SlideOut();
			}
			XMLResultsCollection snapShots = new XMLResultsCollection();
			SystemController.SystemController.Instance.GetSnapshotList(
				out snapShots,
				XMLModule.ModuleName,
				-1);

			UILogProvider.WriteToLog(string.Format("DEBUG - ToggleTopLevelFolder: GetSnapshotList.Count = {0}", snapShots.ResultsList.Count));
			Boolean first = true;
			// Reversed in place; after this the first qualifying entry becomes the Latest one.
			snapShots.ResultsList.Reverse();
			foreach (XMLResults snapShot in snapShots.ResultsList)
			{
				if (snapShot.SnapshotResult == Definitions.OperationResults.SUCCEEDED)
				{
					// An entry is left out only when it is both Deleted and Maintained; one that
					// is only deleted stays on the timeline.
					if (!(snapShot.Deleted && snapShot.Maintained))
					{
						DateTime time = snapShot.SnapshotTime;
						String snapshotLbl = "";
						snapshotLbl += time.ToString("dd MMM yyyy - HH:mm");

						// The first qualifying entry is tagged Latest and every later one History.
						if (first == true)
						{
							//keep the snapshot
							latestSnapShot = snapShot;
							latestSnapShotLabel = snapshotLbl;
							first = false;
							sliderControl.AddSnapshot(snapshotLbl, path, snapShot, ActiveModeType.Latest);
						}
						else
						{
							sliderControl.AddSnapshot(snapshotLbl, path, snapShot, ActiveModeType.History);
						}
					}
				}
			}
			Boolean includeInModule = true;
			// A folder that exists but is not in the module's include list keeps the view from
			// switching to Latest.
			if (pathFound && !XMLModule.IncludeList.Contains(XMLInclude))
			{
				includeInModule = false;
			}
			// Switching to Latest here comes after the Current view set above, so the final label
			// shows the newest backup's time.
			if (snapShots.ResultsList.Count > 0 && latestSnapShot != null && includeInModule != false)
			{
				if (ResetSnapshot)
				{
					UISystemController.ActiveMode = ActiveModeType.Latest;
					UISystemController.ActiveSnapshot = latestSnapShot;
					if (UISystemController.ActiveSnapshot.SnapshotTime.Date == DateTime.Today)
					{
						this.snapshotLabel = "Today - " + UISystemController.ActiveSnapshot.SnapshotTime.ToString("HH:mm");
					}
					else if (UISystemController.ActiveSnapshot.SnapshotTime.Date == DateTime.Today.AddDays(-1))
					{
						this.snapshotLabel = "Yesterday - " + UISystemController.ActiveSnapshot.SnapshotTime.ToString("HH:mm");
					}
					else
					{
						this.snapshotLabel = UISystemController.ActiveSnapshot.SnapshotTime.ToString("dd MMM yyyy - HH:mm");
					}

					Draw(new Rectangle(0, 35, this.pnlGraphics.Width, 100));
					this.folderBrowserControl.SetPosition(this.pnlGraphics);
					UISystemController.ActiveSourcePath = path;
					this.folderBrowserControl.LoadDirectoryEx(true, true);
					this.topLevelMenuControl.SlideOut();
				}
			}
			else if (pathFound == false && snapShots.ResultsList.Count == 0)
			{
				//path doesnt exist
				MessageBox.Show(this, "This folder cannot be browsed as the backup source folder has been removed from this computer, and there are no snapshots available on your backup device.", "Cannot browse this backup folder", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			// The timeline is rebuilt for the previewed file or for the open folder, matching the
			// screen in use.
			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				this.sliderControl.ResetSnapshotsFile(false, UISystemController.ActiveSourceFilePath);
			}
			else
			{
				this.sliderControl.ResetSnapshotsFolder(false, UISystemController.ActiveSourcePath);
			}

			Draw(this.pnlGraphics.ClientRectangle);
		}
		#endregion

		#region external file handler
		/// <summary>
		/// Public entry that opens a file straight into the preview, with the same steps as a file
		/// picked in the browser.
		/// </summary>
		public void LoadFilePreview(String FilePath)
		{
			UISystemController.ActiveUIMode = Mode.FilePreview;
			this.filePreviewControl.LoadFilePreview(FilePath);
			Draw(this.pnlGraphics.ClientRectangle);
		}
		#endregion

		#region Slider Control
		private void sliderControl_SnapshotSelected(object sender, SnapshotSelectedEventArgs e)
		{
			UISystemController.ActiveMode = e.Mode;
			//snapshot may be null when in Current mode:
			UISystemController.ActiveSnapshot = e.Snapshot;
			this.snapshotLabel = e.SnapshotLabel;
			Draw(new Rectangle(0, 35, this.pnlGraphics.Width, 100));

			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				this.filePreviewControl.LoadFilePreview();
			}
			else
			{
				this.folderBrowserControl.LoadDirectoryEx(false, false);
			}

			// Flags the task box so the next animator tick repaints it.
			this.taskBoxControl.DrawRequired = true;
		}
		#endregion

		#region mouse stuff
		/// <summary>
		/// Over the slider, wheel up (positive delta) moves to newer entries and wheel down to
		/// older ones, and nothing else gets the turn. Elsewhere in the folder browser the wheel
		/// does nothing. In the menu the scroll bar moves 20 px either way from its centre:
		/// bar_left 100 and width 40 give centre 120, so 100 for up and 140 for down.
		/// </summary>
		private void pnlGraphics_MouseWheel(object sender, MouseEventArgs e)
		{
			if ((UISystemController.ActiveUIMode == Mode.FolderBrowser) || (UISystemController.ActiveUIMode == Mode.FilePreview))
			{
				if (sliderControl != null)
				{
					if (sliderControl.BoundingRectangle.Contains(e.X, e.Y))
					{
						if (e.Delta > 0)
						{
							this.sliderControl.NavigateNewer();
						}
						else if (e.Delta < 0)
						{
							this.sliderControl.NavigateOlder();
						}
						return;
					}
				}
			}

			if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				return;
			}

			// last resort - check to see if user is scrolling over the module manager
			if ((UISystemController.ActiveUIMode == Mode.ModuleMenu) && (topLevelMenuControl != null))
			{
				if (e.Delta > 0)
				{
					this.topLevelMenuControl.ScrollBar.MoveScrollbar(new Point((int)(topLevelMenuControl.ScrollBar.bar_left + (topLevelMenuControl.ScrollBar.bar_width / 2)) - 20, 0));
				}
				else if (e.Delta < 0)
				{
					this.topLevelMenuControl.ScrollBar.MoveScrollbar(new Point((int)(topLevelMenuControl.ScrollBar.bar_left + (topLevelMenuControl.ScrollBar.bar_width / 2)) + 20, 0));
				}
			}
			return;
		}

		/// <summary>
		/// Hover pass: each hit test runs with its click flag false, and any hit sets the hand
		/// cursor; handCreated records that, so the arrow is restored only when nothing was hit.
		/// </summary>
		private void pnlBackground_MouseMove(object sender, MouseEventArgs e)
		{
			Boolean handCreated = false;

			//scrollbar code
			if (UISystemController.ActiveUIMode == Mode.ModuleMenu)
			{
				// Holding the left button over the scroll bar drags it to the pointer.
				if (e.Button == System.Windows.Forms.MouseButtons.Left && topLevelMenuControl.ScrollBar.HitTest(e.Location))
				{
					topLevelMenuControl.ScrollBar.MoveScrollbar(e.Location);
				}
				if (topLevelMenuControl.ScrollBar.HitTest(e.Location))
				{
					topLevelMenuControl.ScrollBar.Highlight = true;
				}
				else
				{
					topLevelMenuControl.ScrollBar.Highlight = false;
				}
			}

			//top Level menu
			if (UISystemController.ActiveUIMode == Mode.ModuleMenu)
			{
				TopLevelFolderItem currentFolder = null;
				if (this.topLevelMenuControl.HitTest(e.Location, out currentFolder, false))
				{
					handCreated = true;
					// All items are unhighlighted before the hit one is highlighted, so at most
					// one stays lit.
					this.topLevelMenuControl.UnhighlightAll();
					if (currentFolder != null)
					{
						currentFolder.Highlight = true;
					}
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
				}
				else
				{
					this.topLevelMenuControl.UnhighlightAll();
				}
			}

			//folder browser stuff
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				//folderbrowser item highlight
				Boolean sorting = false;
				FolderBrowserItem folderBrowserItem = null;
				if (folderBrowserControl.HitTest(e.Location, out folderBrowserItem, false, false, out sorting))
					handCreated = true;

				if (sorting)
				{
					handCreated = true;
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
				}
			}

			//file preview control
			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				if (this.filePreviewControl.HitTest(e.Location, false))
				{
					handCreated = true;
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
				}
			}

			//slider
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser || UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				SliderItem sliderItem = null;
				// The slider and task box each start a highlight on a hit and end it on a miss.
				if (sliderControl.HitTest(e.Location, out sliderItem, false, false, e.Location))
				{
					handCreated = true;
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
					this.sliderControl.BeginHighlight(sliderItem);
				}
				else
				{
					this.sliderControl.EndHighlight(sliderItem);
				}

				//taskbox items
				Fenriro.Interface.Controls.Button clickedButton = null;
				if (taskBoxControl.HitTest(e.Location, out clickedButton, false))
				{
					handCreated = true;
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
					this.taskBoxControl.BeginHighlight(clickedButton);
				}
				else
				{
					this.taskBoxControl.EndHighlight(clickedButton);
				}
			}

			//bg close button
			if (btnClose != null)
			{
				if (btnClose.HitTest(e.Location, false))
				{
					handCreated = true;
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
				}
			}

			//default
			if (!handCreated)
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
		}

		/// <summary>
		/// Reset on every press and read in MouseUp, where it gates the folder browser click.
		/// </summary>
		private Boolean downOnScrollBar = false;
		private void pnlBackground_MouseDown(object sender, MouseEventArgs e)
		{
			downOnScrollBar = false;

			//folder browser stuff
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
			{
				if (!downOnScrollBar)
				{
					Boolean sort = false;
					//folderbrowser item highlight
					FolderBrowserItem folderBrowserItem = null;
					// The press passes a double-click flag (Clicks > 1) to the folder browser hit
					// test.
					folderBrowserControl.HitTest(e.Location, out folderBrowserItem, false, (e.Clicks > 1), out sort);
				}
				
			}
		}

		/// <summary>
		/// Click pass: hit tests run with their click flag true. A click on a task box button
		/// returns at once, so no later part sees it.
		/// </summary>
		private void pnlBackground_MouseUp(object sender, MouseEventArgs e)
		{
			//check for close button click
			if (btnClose.HitTest(e.Location, true))
			{
				// exitApp is set before the slide-out, so its completion handler does not enter
				// the folder browser.
				this.exitApp = true;
				this.topLevelMenuControl.SlideOut();
			}

			//slider control
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser || UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				SliderItem sliderItem = null;
				// The slider hit test is told which button, left or right, was released.
				sliderControl.HitTest(e.Location, out sliderItem, (e.Button == System.Windows.Forms.MouseButtons.Left), (e.Button == System.Windows.Forms.MouseButtons.Right), e.Location);

				Fenriro.Interface.Controls.Button clickedButton = null;
				if (taskBoxControl.HitTest(e.Location, out clickedButton, true))
					return;
			}

			//top Level menu control
			if (UISystemController.ActiveUIMode == Mode.ModuleMenu && e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				TopLevelFolderItem currentFolder = null;
				// Only left clicks select a folder from the menu.
				if (this.topLevelMenuControl.HitTest(e.Location, out currentFolder, true))
				{
					if (currentFolder != null)
					{
						currentFolder.FireItemSelectedEvent();
					}
				}
			}

			//folder browser
			Boolean sorting = false;
			//folder browser
			if (UISystemController.ActiveUIMode == Mode.FolderBrowser && !downOnScrollBar)
			{
				FolderBrowserItem folderBrowserItem = null;
				folderBrowserControl.HitTest(e.Location, out folderBrowserItem, true, false, out sorting);
			}

			//file preview
			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				this.filePreviewControl.HitTest(e.Location, true);
			}
		}
		#endregion

		#region utility for controls
		/// <summary>
		/// Drawing is off while the panel's child controls are removed, since Draw returns at once
		/// while allowDraw is false.
		/// </summary>
		private void ClearControls()
		{
			this.allowDraw = false;

			this.SuspendLayout();
			this.pnlGraphics.Controls.Clear();
			this.ResumeLayout();

			this.allowDraw = true;
		}

		/// <summary>
		/// Removes every child control of the panel, designer ones included, before adding the one
		/// given, so afterwards the panel holds only that control.
		/// </summary>
		private void AddControl(Control Control)
		{
			this.allowDraw = false;

			this.SuspendLayout();
			this.pnlGraphics.Controls.Clear();
			this.pnlGraphics.Controls.Add(Control);
			this.ResumeLayout();

			this.allowDraw = true;
		}
		#endregion

		/// <summary>
		/// Repaints the whole panel.
		/// </summary>
		private void btnDraw_Click(object sender, EventArgs e)
		{
			Draw(this.pnlGraphics.ClientRectangle);
		}

		/// <summary>
		/// After confirmation, deletes through the controller by module and the snapshot time in
		/// the menu's Tag. On success every timeline snapshot at or before that time is marked
		/// deleted: with 10:00, 11:00 and 12:00 and 11:00 picked, 10:00 and 11:00 are marked.
		/// Entries without a snapshot, such as "On My PC", are skipped. Any other outcome shows a
		/// failure message.
		/// </summary>
		private void deleteSnapshotMenuItem_Click(object sender, EventArgs e)
		{
			frmWhDeleteDialogBox dlg = new frmWhDeleteDialogBox();
			if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				Boolean wasDeleted = false;
				if (UISystemController.SliderItemContextMenu.Tag != null)
				{
					if (UISystemController.SliderItemContextMenu.Tag is XMLResults)
					{
						XMLResults result = (XMLResults)UISystemController.SliderItemContextMenu.Tag;

						//start delete
						if (SystemController.SystemController.Instance.DeleteSnapshot(
							UISystemController.ActiveModule.ModuleName,
							result.SnapshotTime) == Definitions.ReturnResult.ACTION_SUCCEEDED)
						{
							//mark affected snapshots as deleted
							foreach (SliderItemStub stub in sliderControl.SliderItems)
							{
								if (stub.InstantiatedSliderItem.Snapshot != null)
								{
									if (stub.InstantiatedSliderItem.Snapshot.SnapshotTime <= result.SnapshotTime)
									{
										stub.InstantiatedSliderItem.Snapshot.Deleted = true;
										stub.InstantiatedSliderItem.DrawRequired = true;
										stub.InstantiatedSliderItem.EndHighlight();
									}
								}
							}
							wasDeleted = true;
							Draw(this.pnlGraphics.ClientRectangle);
						}
					}
				}

				if (!wasDeleted)
				{
					System.Windows.Forms.MessageBox.Show("Unable to delete the selected backups.");
				}
			}
		}

		/// <summary>
		/// The controller undoes deletions for the whole module. The timeline then marks the picked
		/// snapshot and every newer one as not deleted: with 11:00 picked, 11:00 and 12:00 are
		/// restored and older ones stay marked. Failure shows a message box with no owner window.
		/// </summary>
		private void undoPendingDeleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Boolean wasUnDeleted = false;
			if (UISystemController.SliderItemContextMenu.Tag != null)
			{
				if (UISystemController.SliderItemContextMenu.Tag is XMLResults)
				{
					XMLResults result = (XMLResults)UISystemController.SliderItemContextMenu.Tag;
					if (SystemController.SystemController.Instance.UnDeleteSnapshots(UISystemController.ActiveModule.ModuleName) == Definitions.ReturnResult.ACTION_SUCCEEDED)
					{
						foreach (SliderItemStub stub in sliderControl.SliderItems)
						{
							if (stub.InstantiatedSliderItem.Snapshot != null)
							{
								if (stub.InstantiatedSliderItem.Snapshot.SnapshotTime >= result.SnapshotTime)
								{
									stub.InstantiatedSliderItem.Snapshot.Deleted = false;
									stub.InstantiatedSliderItem.DrawRequired = true;
									stub.InstantiatedSliderItem.BeginHighlight();
								}
							}
						}
						wasUnDeleted = true;
						Draw(this.pnlGraphics.ClientRectangle);
					}
				}
			}
			if (!wasUnDeleted)
			{
				System.Windows.Forms.MessageBox.Show("Unable to undo the selected deleted backups.");
			}
		}

		#region positioning code!
		/// <summary>
		/// Positions every part for the new size. When the size actually changes, setting Size
		/// raises Resize, whose handler repeats these steps and also redraws.
		/// </summary>
		public void SetPositions(Size Size)
		{
			this.Size = Size;
			//-----------------------------------------------------------------------------------------------------------------
			//reposition the close button
			//-----------------------------------------------------------------------------------------------------------------
			if (btnClose != null)
			{
				// Keeps the close button 30 px in from the right edge.
				btnClose.Left = pnlGraphics.Width - 30;
			}

			//-----------------------------------------------------------------------------------------------------------------
			//slider control
			//-----------------------------------------------------------------------------------------------------------------
			if (sliderControl != null)
			{
				sliderControl.SetPosition(true);
			}

			//-----------------------------------------------------------------------------------------------------------------
			//top level menu control
			//-----------------------------------------------------------------------------------------------------------------
			if (topLevelMenuControl != null)
			{
				topLevelMenuControl.SetPosition(pnlGraphics, false);
			}

			//-----------------------------------------------------------------------------------------------------------------
			//folder browser control
			//-----------------------------------------------------------------------------------------------------------------
			if (folderBrowserControl != null)
			{
				folderBrowserControl.SetPosition(pnlGraphics);
			}

			//-----------------------------------------------------------------------------------------------------------------
			//file preview control
			//-----------------------------------------------------------------------------------------------------------------
			if (filePreviewControl != null)
			{
				filePreviewControl.SetPosition(pnlGraphics, false);
			}

			//-----------------------------------------------------------------------------------------------------------------
			//taskbox
			//-----------------------------------------------------------------------------------------------------------------
			if (taskBoxControl != null)
			{
				taskBoxControl.SetPosition();
			}

			//progress form
			if (frmProgress != null)
			{
				frmProgress.SetupLocation(this.pnlGraphics);
			}
		}

		/// <summary>
		/// The same steps as SetPositions, then a full redraw for the new size.
		/// </summary>
		void LannotoBrowserControl_Resize(object sender, EventArgs e)
		{
			//-----------------------------------------------------------------------------------------------------------------
			//reposition the close button
			//-----------------------------------------------------------------------------------------------------------------
			if (btnClose != null)
			{
				btnClose.Left = pnlGraphics.Width - 30;
			}

			//-----------------------------------------------------------------------------------------------------------------
			//slider control
			//-----------------------------------------------------------------------------------------------------------------
			if (sliderControl != null)
			{
				sliderControl.SetPosition(true);
			}

			//-----------------------------------------------------------------------------------------------------------------
			//top level menu control
			//-----------------------------------------------------------------------------------------------------------------
			if (topLevelMenuControl != null)
			{
				topLevelMenuControl.SetPosition(pnlGraphics, false);
			}

			//-----------------------------------------------------------------------------------------------------------------
			//folder browser control
			//-----------------------------------------------------------------------------------------------------------------
			if (folderBrowserControl != null)
			{
				folderBrowserControl.SetPosition(pnlGraphics);
			}

			//-----------------------------------------------------------------------------------------------------------------
			//file preview control
			//-----------------------------------------------------------------------------------------------------------------
			if (filePreviewControl != null)
			{
				filePreviewControl.SetPosition(pnlGraphics, false);
			}

			//-----------------------------------------------------------------------------------------------------------------
			//taskbox
			//-----------------------------------------------------------------------------------------------------------------
			if (taskBoxControl != null)
			{
				taskBoxControl.SetPosition();
			}

			//-----------------------------------------------------------------------------------------------------------------
			//progress form
			//-----------------------------------------------------------------------------------------------------------------
			if (frmProgress != null)
			{
				frmProgress.SetupLocation(this.pnlGraphics);
			}

			//REDRAW
			Draw(this.pnlGraphics.ClientRectangle);
		}
		#endregion

		/// <summary>
		/// Drawing and the animator are stopped first, so no tick or paint reaches a part being
		/// released. Then the static links are cleared, the parts, timers and bitmap are disposed
		/// and set to null, and the panel they draw on goes last.
		/// </summary>
		public void DisposeControls()
		{
			allowDraw = false;

			//freeze
			if (tmrAnimator != null) tmrAnimator.Enabled = false;

			//static
			UISystemController.MainForm = null;
			if (UISystemController.MainToolTip != null)
			{
				UISystemController.MainToolTip.Dispose();
				UISystemController.MainToolTip = null;
			}
			UISystemController.Dispose();

			//garbage
			if (btnClose != null)
			{
				btnClose.Dispose();
				btnClose = null;
			}
			if (desktopBitmap != null)
			{
				desktopBitmap.Dispose();
				desktopBitmap = null;
			}
			if (filePreviewControl != null)
			{
				filePreviewControl.Dispose();
				filePreviewControl = null;
			}
			if (folderBrowserControl != null)
			{
				folderBrowserControl.Dispose();
				folderBrowserControl = null;
			}
			if (topLevelMenuControl != null)
			{
				topLevelMenuControl.Dispose();
				topLevelMenuControl = null;
			}
			if (mainToolTip != null)
			{
				mainToolTip.Dispose();
				mainToolTip = null;
			}
			if (sliderControl != null)
			{
				sliderControl.Dispose();
				sliderControl = null;
			}
			if (taskBoxControl != null)
			{
				taskBoxControl.Dispose();
				taskBoxControl = null;
			}
			if (timerPause != null)
			{
				timerPause.Dispose();
				timerPause = null;
			}
			if (timerStart != null)
			{
				timerStart.Dispose();
				timerStart = null;
			}
			if (tmrAnimator != null)
			{
				tmrAnimator.Dispose();
				tmrAnimator = null;
			}
			
			if (pnlGraphics != null)
			{
				this.pnlGraphics.Dispose();
				this.pnlGraphics = null;
			}
		}

		/// <summary>
		/// Handler of a hidden test button. It fills the timeline with "On My PC" and one History
		/// entry per hour, stepping back from the start time while the time is still later than the
		/// end time. The entries have empty paths, so only the timeline is filled.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			//fills the timeline with test snapshots
			this.sliderControl.ClearSnapshots();
			this.sliderControl.Reset();
			this.sliderControl.AddSnapshot("On My PC", "", null, ActiveModeType.Current);
			for (DateTime snapTime = new DateTime(2009, 10, 8, 12, 0, 0), to = new DateTime(2008, 1, 1); snapTime > to; snapTime = snapTime.AddHours(-1))
			{
				XMLResults r = new XMLResults();
				r.SnapshotTime = snapTime;
				this.sliderControl.AddSnapshot(snapTime.ToString("dd MMM yyyy - HH:mm"), "", r, ActiveModeType.History);
			}
		}

		private void chkHeatMaps_CheckedChanged(object sender, EventArgs e)
		{
			// The heat-map choice is stored on the controller; only an open file preview rebuilds
			// its timeline at once.
			UISystemController.ShowHeatMaps = chkHeatMaps.Checked;
			if (UISystemController.ActiveUIMode == Mode.FilePreview)
			{
				this.sliderControl.ResetSnapshotsFile(false, UISystemController.ActiveSourceFilePath);
			}
		}

        //stop the menu
        private void ctxSliderItem_Opening(object sender, CancelEventArgs e)
        {
            // Only a snapshot of the timeline has the menu; "On My PC" and group headers have none.
            e.Cancel = !(ctxSliderItem.Tag is XMLResults);
        }


		#region texthandlers

		/// <summary>
		/// Delegate signatures used with BeginInvoke to pass the drive and finish events to the UI
		/// thread.
		/// </summary>
		public delegate void OnDriveConnectedDisconnected();
		public delegate void OnSystemControllerEvent(String ModuleName);
		#endregion

        /// <summary>
        /// Opens the panel's menu only in the folder menu screen, with the pointer over an item
        /// whose Transparant flag is set. The pointer is converted from screen to panel coordinates
        /// for the hit test, and the item found is kept for btnPurge_Click.
        /// </summary>
        private void ctxMenuItems_Opening(object sender, CancelEventArgs e)
        {
            purgeButton_selectedModuleMenuItem = null;
            if (UISystemController.ActiveUIMode == Mode.ModuleMenu &&
                topLevelMenuControl.HitTest(pnlGraphics.PointToClient(System.Windows.Forms.Cursor.Position), out purgeButton_selectedModuleMenuItem, true) &&
                purgeButton_selectedModuleMenuItem != null &&
                purgeButton_selectedModuleMenuItem.Transparant)
            {
                return;
            }
            e.Cancel = true;
        }

        private void btnPurge_Click(object sender, EventArgs e)
        {
            // Uses the item saved when the menu opened, not the pointer's position now.
            if (UISystemController.ActiveUIMode == Mode.ModuleMenu && purgeButton_selectedModuleMenuItem != null)
            {
				frmWhPurgeDialogBox purgeDialog = new frmWhPurgeDialogBox(purgeButton_selectedModuleMenuItem.Module, purgeButton_selectedModuleMenuItem.Include.Path, false);
                if (purgeDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    // After a confirmed purge the modules are reloaded and the whole panel, which
                    // sits at the origin, is redrawn.
                    topLevelMenuControl.LoadModules();
                    Draw(new Rectangle(pnlGraphics.Location, pnlGraphics.Size));
                }
            }
        }

        /// <summary>
        /// Set on each opening of the panel's context menu and read by the purge click.
        /// </summary>
        TopLevelFolderItem purgeButton_selectedModuleMenuItem = null;

		#region Component Designer generated code
		/// <summary>
		/// Disposes only the designer's component container; the drawing parts are released by
		/// DisposeControls.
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
		/// Builds the two context menus, the animator timer (enabled, 50 ms), and the drawing panel
		/// docked to fill the control with its paint and mouse handlers. It also adds the child
		/// controls, all hidden at start: the heat-map panel with its check box, the test button
		/// and the folder browser UI control.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LannotoBrowserControl));
			this.ctxSliderItem = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.deleteSnapshotMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.undoPendingDeleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mainToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tmrAnimator = new System.Windows.Forms.Timer(this.components);
			this.ctxMenuItems = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.btnPurge = new System.Windows.Forms.ToolStripMenuItem();
			this.pnlGraphics = new Fenriro.Interface2.DBPanel();
			this.pnlHeatMaps = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.chkHeatMaps = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.folderBrowserUIControl = new FolderBrowserControl();
			this.ctxSliderItem.SuspendLayout();
			this.ctxMenuItems.SuspendLayout();
			this.pnlGraphics.SuspendLayout();
			this.pnlHeatMaps.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctxSliderItem
			// 
			this.ctxSliderItem.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.deleteSnapshotMenuItem,
				this.undoPendingDeleteToolStripMenuItem});
			this.ctxSliderItem.Name = "ctxSliderItem";
			this.ctxSliderItem.Size = new System.Drawing.Size(415, 48);
			this.ctxSliderItem.Opening += new System.ComponentModel.CancelEventHandler(this.ctxSliderItem_Opening);
			// 
			// deleteSnapshotMenuItem
			// 
			this.deleteSnapshotMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteSnapshotMenuItem.Image")));
			this.deleteSnapshotMenuItem.Name = "deleteSnapshotMenuItem";
			this.deleteSnapshotMenuItem.Size = new System.Drawing.Size(414, 22);
			this.deleteSnapshotMenuItem.Text = "Delete previous backups (Including this one)";
			this.deleteSnapshotMenuItem.Click += new System.EventHandler(this.deleteSnapshotMenuItem_Click);
			// 
			// undoPendingDeleteToolStripMenuItem
			// 
			this.undoPendingDeleteToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("undoPendingDeleteToolStripMenuItem.Image")));
			this.undoPendingDeleteToolStripMenuItem.Name = "undoPendingDeleteToolStripMenuItem";
			this.undoPendingDeleteToolStripMenuItem.Size = new System.Drawing.Size(414, 22);
			this.undoPendingDeleteToolStripMenuItem.Text = "Undo this deletion and any newer snapshots marked for deletion";
			this.undoPendingDeleteToolStripMenuItem.Click += new System.EventHandler(this.undoPendingDeleteToolStripMenuItem_Click);
			// 
			// tmrAnimator
			// 
			this.tmrAnimator.Enabled = true;
			this.tmrAnimator.Interval = 50;
			this.tmrAnimator.Tick += new System.EventHandler(this.tmrAnimator_Tick);
			// 
			// ctxMenuItems
			// 
			this.ctxMenuItems.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.btnPurge});
			this.ctxMenuItems.Name = "ctxMenuItems";
			this.ctxMenuItems.Size = new System.Drawing.Size(356, 48);
			this.ctxMenuItems.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenuItems_Opening);
			// 
			// btnPurge
			// 
			this.btnPurge.Image = ((System.Drawing.Image)(resources.GetObject("btnPurge.Image")));
			this.btnPurge.Name = "btnPurge";
			this.btnPurge.Size = new System.Drawing.Size(355, 22);
			this.btnPurge.Text = "Remove all versions of this folder from your backup...";
			this.btnPurge.Click += new System.EventHandler(this.btnPurge_Click);
			// 
			// pnlGraphics
			// 
			this.pnlGraphics.BackColor = System.Drawing.Color.Black;
			this.pnlGraphics.ContextMenuStrip = this.ctxMenuItems;
			this.pnlGraphics.Controls.Add(this.pnlHeatMaps);
			this.pnlGraphics.Controls.Add(this.button1);
			this.pnlGraphics.Controls.Add(this.folderBrowserUIControl);
			this.pnlGraphics.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlGraphics.Location = new System.Drawing.Point(0, 0);
			this.pnlGraphics.Name = "pnlGraphics";
			this.pnlGraphics.Size = new System.Drawing.Size(795, 564);
			this.pnlGraphics.TabIndex = 4;
			this.pnlGraphics.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlBackground_Paint);
			this.pnlGraphics.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlBackground_MouseMove);
			this.pnlGraphics.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlBackground_MouseDown);
			this.pnlGraphics.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlBackground_MouseUp);
			// 
			// pnlHeatMaps
			// 
			this.pnlHeatMaps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlHeatMaps.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlHeatMaps.BackgroundImage")));
			this.pnlHeatMaps.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pnlHeatMaps.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlHeatMaps.Controls.Add(this.label1);
			this.pnlHeatMaps.Controls.Add(this.chkHeatMaps);
			this.pnlHeatMaps.Location = new System.Drawing.Point(623, 483);
			this.pnlHeatMaps.Name = "pnlHeatMaps";
			this.pnlHeatMaps.Size = new System.Drawing.Size(172, 81);
			this.pnlHeatMaps.TabIndex = 4;
			this.pnlHeatMaps.Visible = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.ForeColor = System.Drawing.Color.DimGray;
			this.label1.Location = new System.Drawing.Point(24, 28);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(129, 39);
			this.label1.TabIndex = 4;
			this.label1.Text = "Visualize the percentage \r\nof changes in each \r\nversion of the current file. ";
			// 
			// chkHeatMaps
			// 
			this.chkHeatMaps.AutoSize = true;
			this.chkHeatMaps.BackColor = System.Drawing.Color.Transparent;
			this.chkHeatMaps.ForeColor = System.Drawing.Color.SteelBlue;
			this.chkHeatMaps.Location = new System.Drawing.Point(7, 7);
			this.chkHeatMaps.Name = "chkHeatMaps";
			this.chkHeatMaps.Size = new System.Drawing.Size(108, 17);
			this.chkHeatMaps.TabIndex = 3;
			this.chkHeatMaps.Text = "Show Heat Maps";
			this.chkHeatMaps.UseVisualStyleBackColor = false;
			this.chkHeatMaps.CheckedChanged += new System.EventHandler(this.chkHeatMaps_CheckedChanged);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(23, 15);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(100, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "Test Timeline";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Visible = false;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// folderBrowserUIControl
			// 
			this.folderBrowserUIControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.folderBrowserUIControl.Location = new System.Drawing.Point(513, 33);
			this.folderBrowserUIControl.Name = "folderBrowserUIControl";
			this.folderBrowserUIControl.Size = new System.Drawing.Size(194, 80);
			this.folderBrowserUIControl.TabIndex = 1;
			this.folderBrowserUIControl.Visible = false;
			// 
			// LannotoBrowserControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pnlGraphics);
			this.Name = "LannotoBrowserControl";
			this.Size = new System.Drawing.Size(795, 564);
			this.ctxSliderItem.ResumeLayout(false);
			this.ctxMenuItems.ResumeLayout(false);
			this.pnlGraphics.ResumeLayout(false);
			this.pnlHeatMaps.ResumeLayout(false);
			this.pnlHeatMaps.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
