/*
 * A WinForms user control where the user picks the folders to back up. Its working state lives in
 * the FileSystemBrowser's include list, folder-exclude list, file-exclude list and special-folder
 * dictionaries. SetupFileSystemBrowser fills those collections from SystemController's module
 * list. Each edit in the browser marks the panel dirty and recounts exclusions through
 * UpdateSummary. Save turns the collections back into one "Main Module" for ordinary folders plus
 * one module per special folder, then modifies, removes, adds and starts modules through
 * SystemController; Save, Cancel and the review button each raise one of the panel's public events
 * for the container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace Fenriro.Manager.ControlPanel
{
	public class AddRemoveFolderPanel : UserControl
	{
		/// <summary>
		/// Backing delegates for the public events below; each is raised only from this panel's own
		/// handlers, after a null check, so raising with no subscribers is a no-op.
		/// </summary>
		event EventHandler _saveEvent;
		event EventHandler _cancelEvent;
		event EventHandler _reviewButtonClicked;

		/// <summary>
		/// Raised at the end of Save only when it gets past its validation checks; the early
		/// returns for a bad destination or a missing normal folder raise nothing.
		/// </summary>
		public event EventHandler SaveEvent
		{
			add { _saveEvent += value; }
			remove { _saveEvent -= value; }
		}

		/// <summary>
		/// Raised after btnCancel_Click has reloaded the browser from the stored modules.
		/// </summary>
		public event EventHandler CancelEvent
		{
			add { _cancelEvent += value; }
			remove { _cancelEvent -= value; }
		}

		/// <summary>
		/// Raised when the review button is clicked; the panel itself does nothing else on that
		/// click.
		/// </summary>
		public event EventHandler ReviewButtonClicked
		{
			add { _reviewButtonClicked += value; }
			remove { _reviewButtonClicked -= value; }
		}

		/// <summary>
		/// Set to true only by a browser change that was not triggered by a refresh, and cleared by
		/// SetupFileSystemBrowser, a Save that passes validation, and Cancel.
		/// </summary>
		bool unsavedChanges;
		public bool UnsavedChanges
		{
			get
			{
				return unsavedChanges;
			}
		}

		/// <summary>
		/// Rebuilt from scratch by every UpdateSummary call and handed to frmExclusionReview;
		/// entries are kept distinct by Path, FileFilter and Recursive through
		/// ExclusionAlreadyCached.
		/// </summary>
		List<Fenriro.Common.XMLExclude> exclusions = new List<Fenriro.Common.XMLExclude>();

		public AddRemoveFolderPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            fileSystemBrowser1.ShowFiles = false;
            // Every include or exclude change in the tree comes back through this handler, which
            // keeps the dirty flag, the Save/Cancel bar and the exclusion count in step.
            fileSystemBrowser1.NewIncludeExcludePath += new Fenriro.Manager.Common.Controls.OnNewIncludeExcludeEvent(fileSystemBrowser1_NewIncludeExcludePath);
		}

		public void RefreshTreeView()
		{
			fileSystemBrowser1.LoadNodes();
		}

		public void ExpandTreeViewPath(string Path)
		{
			fileSystemBrowser1.ExpandPath(Path);
		}

		/// <summary>
		/// Rebuilds all four browser collections from the module list, discarding any unsaved
		/// edits, then redraws the tree and returns the panel to its review state; btnCancel_Click
		/// relies on this to undo changes.
		/// </summary>
		public void SetupFileSystemBrowser()
		{
            fileSystemBrowser1.IncludeList.Clear();
            fileSystemBrowser1.ExcludeList.Clear();
            fileSystemBrowser1.ExcludedFilesList.Clear();

            // The designer leaves both special-folder dictionaries null, and this is where the
            // panel creates them before UpdateSummary and Save read them.
            if(fileSystemBrowser1.SpecialFolders == null)
			{
                fileSystemBrowser1.SpecialFolders = new Dictionary<string, Fenriro.Common.XMLModule>();
			}
            fileSystemBrowser1.SpecialFolders.Clear();
			

            if(fileSystemBrowser1.SpecialFolderList == null)
			{
                fileSystemBrowser1.SpecialFolderList = new Dictionary<string, string>();
			}
            fileSystemBrowser1.SpecialFolderList.Clear();


			// An empty module list means no plan is saved yet, so the defaults are registered
			// fresh instead of being reloaded; both calls run before the module loop below adds
			// its excludes to the lists.
			if(Fenriro.SystemController.SystemController.Instance.GetModuleList().Count == 0)
			{
				// In this instance we are actually setting up a backup plan for the first time.  This means we need to setup the defaults first.
                fileSystemBrowser1.RegisterDefaultExcludes();
			}
			else
			{
                fileSystemBrowser1.ReloadDefaultExcludes();
			}

			foreach (Fenriro.Common.XMLModule module in Fenriro.SystemController.SystemController.Instance.GetModuleList())
			{
				// For the main module, an exclude with an empty FileFilter is a whole-folder
				// exclude and goes in as a bare path, while one with a filter is a file-pattern
				// exclude and keeps its XMLExclude object.
				if(module.ModuleName == "Main Module")
				{
					foreach (Fenriro.Common.XMLInclude include in module.IncludeList)
					{
						if (!fileSystemBrowser1.IncludeList.Contains(include.Path))
						{
							fileSystemBrowser1.IncludeList.Add(include.Path);
						}
					}

					foreach (Fenriro.Common.XMLExclude exclude in module.ExcludeList)
					{
						if (exclude.FileFilter == "")
						{
                            fileSystemBrowser1.ExcludeList.Add(exclude.Path);
						}
						else
						{
                            fileSystemBrowser1.ExcludedFilesList.Add(exclude);
						}
					}
				}
				else
				{
                    // Only the first include of a special-folder module is used; a module with no
                    // includes, or whose name was already seen, is skipped along with its
                    // excludes. Its path is taken out of ExcludeList because Save writes every
                    // special-folder path into the main module as an exclude, and leaving it there
                    // would show the folder as excluded. Example: "D:\Data\Docs" comes back from
                    // the main module as an exclude, is removed here and is then added as an
                    // include.
                    if (!fileSystemBrowser1.SpecialFolderList.ContainsKey(module.ModuleName) && module.IncludeList.Count > 0)
					{
                        fileSystemBrowser1.SpecialFolderList.Add(module.ModuleName, module.IncludeList[0].Path);
						
                        if (fileSystemBrowser1.ExcludeList.Contains(module.IncludeList[0].Path))
						{
                            fileSystemBrowser1.ExcludeList.Remove(module.IncludeList[0].Path);
						}

                        if (!fileSystemBrowser1.IncludeList.Contains(module.IncludeList[0].Path))
						{
                            fileSystemBrowser1.IncludeList.Add(module.IncludeList[0].Path);
						}

						foreach (Fenriro.Common.XMLExclude exclude in module.ExcludeList)
						{
							if (exclude.FileFilter == "")
							{
                                fileSystemBrowser1.ExcludeList.Add(exclude.Path);
							}
							else
							{
                                fileSystemBrowser1.ExcludedFilesList.Add(exclude);
							}
						}
					}
				}
			}

            // Runs only after every collection is filled, so the tree is drawn from the finished
            // lists.
            fileSystemBrowser1.LoadNodes();

			unsavedChanges = false;

			// tlsMain (Save/Cancel) and pnlReview are shown alternately; a freshly loaded plan has
			// nothing to save.
			tlsMain.Visible = false;
			pnlReview.Visible = true;
		}

		/// <summary>
		/// Changes raised by a refresh only update the count; only a real user change brings up
		/// Save/Cancel and marks the panel dirty.
		/// </summary>
		private void fileSystemBrowser1_NewIncludeExcludePath(object sender, bool TriggeredByRefresh)
		{
			if (!TriggeredByRefresh)
			{
				tlsMain.Visible = true;
				pnlReview.Visible = false;
				unsavedChanges = true;
			}

			UpdateSummary();
		}

		/// <summary>
		/// Counts exclusions that lie under some include. With no includes, the outer loop never
		/// runs, the count is 0 and the summary strip is hidden.
		/// </summary>
		private void UpdateSummary()
		{
            if (fileSystemBrowser1.IncludeList.Count == 0)
			{
				pnlSummary.Visible = false;
			}
			else
			{
				pnlSummary.Visible = true;
			}

			exclusions.Clear();

            fileSystemBrowser1.PrepareSpecialFolderPaths();

			// Firstly lets compile a list of everything thats explicitly excluded
            foreach (string path in fileSystemBrowser1.IncludeList)
			{
                // Folder excludes are matched by a raw string prefix. For include "D:\Data\", the
                // exclude "D:\Data\Tmp" counts and "E:\Temp" does not. Paths that are themselves
                // special folders are left out because those are separate modules, not exclusions.
                foreach (string exclude in fileSystemBrowser1.ExcludeList)
				{
					if (exclude.StartsWith(path))
					{
                        if (!fileSystemBrowser1.SpecialFolderList.ContainsValue(exclude))
						{
							Fenriro.Common.XMLExclude newExclude = new Fenriro.Common.XMLExclude();
							newExclude.Path = exclude;
							newExclude.FileFilter = "";

							if (!ExclusionAlreadyCached(newExclude))
							{
								exclusions.Add(newExclude);
							}
						}
					}
				}

                foreach (Fenriro.Common.XMLExclude exclude in fileSystemBrowser1.ExcludedFilesList)
				{
					// Both paths pass through PathTools.PreparePath before the prefix test, unlike
					// the raw comparison of folder excludes above.
					if (Fenriro.Manager.Common.PathTools.PreparePath(exclude.Path).StartsWith(Fenriro.Manager.Common.PathTools.PreparePath(path)))
					{
						if (!ExclusionAlreadyCached(exclude))
						{
							exclusions.Add(exclude);
						}
					}
					else if (exclude.Path == "")
					{
						// A file-pattern exclude with an empty Path is counted whenever at least
						// one include exists; the cache check stops it being counted once per
						// include.
						if (!ExclusionAlreadyCached(exclude))
						{
							exclusions.Add(exclude);
						}
					}
				}
			}			

			// Update the label...
			lblExclusions.Text = String.Format("You currently have {0} {1}...", exclusions.Count, exclusions.Count == 1 ? "exclusion" : "exclusions");
			// Red text and a hand cursor show that there is something to review by clicking the
			// label; the click handler itself runs at any count.
			if (exclusions.Count > 0)
			{
				lblExclusions.ForeColor = System.Drawing.Color.Red;
				lblExclusions.Cursor = System.Windows.Forms.Cursors.Hand;
			}
			else
			{
				lblExclusions.ForeColor = System.Drawing.Color.DimGray;
				lblExclusions.Cursor = System.Windows.Forms.Cursors.Arrow;
			}
		}

		/// <summary>
		/// A linear scan that treats two excludes as the same when Path, FileFilter and Recursive
		/// all match, so distinct objects with equal values count once.
		/// </summary>
		private bool ExclusionAlreadyCached(Fenriro.Common.XMLExclude Exclude)
		{
			foreach (Fenriro.Common.XMLExclude cachedExclude in exclusions)
			{
				if (cachedExclude.FileFilter == Exclude.FileFilter && cachedExclude.Path == Exclude.Path && cachedExclude.Recursive == Exclude.Recursive)
				{
					return true;
				}
			}

			return false;
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			// The busy warning is only informational: Save still runs, and the size figures are
			// reset first even if Save later returns at a validation check.
			if (Fenriro.SystemController.SystemController.Instance.IsAnyModuleBusy())
			{
			    MessageBox.Show(this, Fenriro.Common.ProductBrandManager.ProductName + " is currently busy performing a backup.  Your new settings will be applied once the backup is complete.", "The new settings will be applied when the current backup is completed.", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}

			UISystemController.SizeCalculationRequired = true;
			UISystemController.BackupSize = 0;
			UISystemController.BackupSizeLabel = "";

			Save();
		}

		/// <summary>
		/// Returns true when either path is a prefix of the other, meaning an include would contain
		/// the destination or lie inside it. Example: include "E:\" and destination "E:\Dest\Root\"
		/// match because the destination starts with the include.
		/// </summary>
		private bool DriveFolderContainsInclude(string BackupDestination)
		{
			// In the form of the include list, whose separator is this system's ("/tmp/Dest\\" is "/tmp/Dest/").
			BackupDestination = Fenriro.Common.WhCopyUtilities.AddFinalSlashToPath(BackupDestination).Replace('\\', Path.DirectorySeparatorChar);

            foreach (string include in fileSystemBrowser1.IncludeList)
			{
				if (include.StartsWith(BackupDestination) || BackupDestination.StartsWith(include))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks the plan, rebuilds every module's include and exclude lists from the browser
		/// state, then sends each module to SystemController as a modify, remove or add-and-start.
		/// Modules are matched by name throughout.
		/// </summary>
		private void Save()
		{
			Fenriro.SystemController.MessageEventArgs messageEventArgs = null;

			Fenriro.Common.LogicalDrive chosenDrive = new Fenriro.Common.LogicalDrive();
			// The destination check runs only when the chosen-drive lookup does not fail. The path
			// is the drive's DeviceID, then the configured destination folder plus a backslash
			// when one is set, then ROOT_DEST.
			if (Fenriro.SystemController.SystemController.Instance.GetChosenDrive(ref chosenDrive, out messageEventArgs) != Fenriro.Common.Definitions.ReturnResult.FAILURE)
			{
                string destinationFolderPath = Fenriro.Common.WhCopyUtilities.AddFinalSlashToPath(chosenDrive.DeviceID) + (Fenriro.SystemController.SystemController.Instance.GetDestinationFolder().Length > 0 ? Fenriro.SystemController.SystemController.Instance.GetDestinationFolder() + "\\" : "") + Fenriro.Common.ProductBrandManager.ROOT_DEST;
                if (DriveFolderContainsInclude(destinationFolderPath))
				{
				    MessageBox.Show(this, "You cannot backup a folder which contains the folder where " + Fenriro.Common.ProductBrandManager.ProductName + " is backing up your files to.", "The selected folder cannot be backed up.", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}

            if (fileSystemBrowser1.IncludeList.Count == 0)
			{
				MessageBox.Show(this, "You must include at least one folder in your Backup Plan.", "Please choose a folder", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

            fileSystemBrowser1.PrepareSpecialFolderPaths();

			// Review what we have found from the FileSystem Browser, and see what already exists as a module.  Work out what to keep, what to remove and what to add.
			Dictionary<string, Fenriro.Common.XMLModule> existingModules = new Dictionary<string, Fenriro.Common.XMLModule>();
			List<Fenriro.Common.XMLModule> modulesToSave = new List<Fenriro.Common.XMLModule>();
			// Every existing module starts with emptied lists and is queued for saving, so a
			// module that gets no include in the loop below ends up removed. Two modules with the
			// same name would make Dictionary.Add throw ArgumentException.
			foreach (Fenriro.Common.XMLModule module in Fenriro.SystemController.SystemController.Instance.GetModuleList())
			{
				module.IncludeList.Clear();
				module.ExcludeList.Clear();

				modulesToSave.Add(module);

				existingModules.Add(module.ModuleName, module);
			}

			List<Fenriro.Common.LogicalDrive> allDrives = new List<Fenriro.Common.LogicalDrive>();
			Fenriro.SystemController.SystemController.Instance.ListLogicalDrives(ref allDrives);

			// LogicalDrives is a link to collection in SystemController, and some backups are run on LogicalDrives.BackupThread. Instead of making a separate array, not just for the sake fo this use
			// add them to a new LogicalDrive collection.
			List<Fenriro.Common.LogicalDrive> deepClonedLogicalDrives = new List<Fenriro.Common.LogicalDrive>();
			try
			{
				foreach (Fenriro.Common.LogicalDrive deepCloneLogicalDrive in allDrives)
				{
					deepClonedLogicalDrives.Add(deepCloneLogicalDrive);
				}
			}
			catch (Exception exp)
			{
				Fenriro.UICommon.UILogProvider.WriteToLog("Error enumerating logical drives. ERROR: " + exp.Message); // no point in a message box, they just can't delete multiple drives at once anyway.			
			}

			// We don't need the ability to remove, as this is under the protection of raising an exception, which we don't mind
			foreach (string path in fileSystemBrowser1.IncludeList)
			{
				DirectoryInfo dir = new DirectoryInfo(path);
				Fenriro.Common.XMLModule module = null;

                if (fileSystemBrowser1.SpecialFolderList.ContainsValue(path))
				{
					// Special Folder
					string moduleName = "";
                    // The name is found by a reverse lookup on the path; if several names map to
                    // the same path, the last one enumerated wins.
                    foreach (KeyValuePair<string, string> pair in fileSystemBrowser1.SpecialFolderList)
					{
						if (pair.Value == path)
						{
							moduleName = pair.Key;
						}
					}

					// Existing Module needs to be updated
					if (existingModules.ContainsKey(moduleName))
					{
						module = existingModules[moduleName];
						if (!modulesToSave.Contains(module))
						{
							modulesToSave.Add(module);
						}
					}
					else // New Module needs to be built
					{
                        if (fileSystemBrowser1.SpecialFolders.ContainsKey(moduleName))
						{
                            module = fileSystemBrowser1.SpecialFolders[moduleName];
						}
						else
						{
							module = new Fenriro.Common.XMLModule();
							module.ModuleName = moduleName;
							module.UseFSWList = false;
							module.SpecialFolder = true;
							module.Details.ReverseDelta = 5;
							module.Details.ReverseDeltaResetCount = 30;

							// Only the "LORMEREL" brand code turns on shadow copy, continuing
							// after a snapshot failure and the snapshot trim size; every other
							// brand turns the first two off and leaves the trim size unset.
							if (Fenriro.Common.ProductBrandManager.BrandCode == "LORMEREL")
							{
								module.ShadowCopy = true;
								module.Details.ContinueWithSnapshotFail = true;
								module.Details.TrimSnapshotsSize = 512000;
							}
							else
							{
								module.ShadowCopy = false;
								module.Details.ContinueWithSnapshotFail = false;
							}
							module.Frequency = Fenriro.Common.Definitions.Frequencies.FREQUENCY_GROUP_DEFAULT;
							module.FrequencyHoursOrMinutes = 1;
						}

						existingModules.Add(moduleName, module);
						modulesToSave.Add(module);

                    }

                }
                else if (existingModules.ContainsKey("Main Module"))
				{
					module = existingModules["Main Module"];
					if (!modulesToSave.Contains(module))
					{
						modulesToSave.Add(module);
					}
                }
				else
				{
					module = new Fenriro.Common.XMLModule();
					module.ModuleName = "Main Module";
					module.UseFSWList = false;
					module.Frequency = Fenriro.Common.Definitions.Frequencies.FREQUENCY_GROUP_DEFAULT;
					module.FrequencyHoursOrMinutes = 1;
					module.Details.ReverseDelta = 5;
					module.Details.ReverseDeltaResetCount = 30;

					if (Fenriro.Common.ProductBrandManager.BrandCode == "LORMEREL")
					{
						module.ShadowCopy = true;
						module.Details.ContinueWithSnapshotFail = true;
						module.Details.TrimSnapshotsSize = 512000;
					}
					else
					{
						module.ShadowCopy = false;
						module.Details.ContinueWithSnapshotFail = false;
					}

					existingModules.Add("Main Module", module);
					modulesToSave.Add(module);

                }

				// Add the Includes
				bool includeExists = false;
				// Includes are compared by DirectoryInfo.FullName, so a path already present in
				// that form is only logged, not added twice.
				foreach (Fenriro.Common.XMLInclude include in module.IncludeList)
				{
					if(include.Path == dir.FullName)
					{
						includeExists = true;
						break;
					}
				}

				if (!includeExists)
				{
					Fenriro.Common.XMLInclude xmlInclude = new Fenriro.Common.XMLInclude();
				    xmlInclude.Path = dir.FullName;
					module.IncludeList.Add(xmlInclude);
				}
				else
				{
					Fenriro.UICommon.UILogProvider.WriteToLog("Include not added to XMLMaster because it already exists: " + dir.FullName);
				}

				// Add additional special folder paths to the main module, these will be our special exclude lines!
				if(module.ModuleName == "Main Module")
				{
                    foreach (string specialFolderPath in fileSystemBrowser1.SpecialFolderList.Values)
					{
						if (specialFolderPath.StartsWith(path))
						{
							Fenriro.Common.XMLExclude xmlExclude = new Fenriro.Common.XMLExclude();
							xmlExclude.Path = specialFolderPath;
							xmlExclude.FileFilter = "";
							
							bool add = true;
							foreach (Fenriro.Common.XMLExclude subExclude in module.ExcludeList)
							{
								if (subExclude.Path == xmlExclude.Path && subExclude.FileFilter == xmlExclude.FileFilter && subExclude.Recursive == xmlExclude.Recursive)
								{
									add = false;
								}
							}

							if (add)
							{
								module.ExcludeList.Add(xmlExclude);
							}
						}
					}
				}	

				// Add the Excludes
                foreach (string exclude in fileSystemBrowser1.ExcludeList)
				{
					// A folder exclude is attached to the module of each include it lies under,
					// except an exclude equal to the include itself. Example: include "D:\Data\"
					// takes "D:\Data\Tmp" but not "D:\Data\".
					if (exclude.StartsWith(path) && exclude != path)
					{
						Fenriro.Common.XMLExclude xmlExclude = new Fenriro.Common.XMLExclude();
						xmlExclude.Path = exclude;
						xmlExclude.FileFilter = "";

						bool add = true;
						foreach (Fenriro.Common.XMLExclude subExclude in module.ExcludeList)
						{
							if (subExclude.Path == xmlExclude.Path && subExclude.FileFilter == xmlExclude.FileFilter && subExclude.Recursive == xmlExclude.Recursive)
							{
								add = false;
							}
						}

						if (add)
						{
							module.ExcludeList.Add(xmlExclude);
						}
					}
				}

                // Uses the same rules as UpdateSummary. A file-pattern exclude with an empty Path
                // is added to every module that receives an include, once per module thanks to the
                // duplicate check.
                foreach (Fenriro.Common.XMLExclude exclude in fileSystemBrowser1.ExcludedFilesList)
				{
					if (Fenriro.Manager.Common.PathTools.PreparePath(exclude.Path).StartsWith(Fenriro.Manager.Common.PathTools.PreparePath(path)))
					{
						bool add = true;
						foreach (Fenriro.Common.XMLExclude subExclude in module.ExcludeList)
						{
							if (subExclude.Path == exclude.Path && subExclude.FileFilter == exclude.FileFilter && subExclude.Recursive == exclude.Recursive)
							{
								add = false;
							}
						}

						if (add)
						{
							module.ExcludeList.Add(exclude);
						}
					}
					else if (exclude.Path == "")
					{
						bool add = true;
						foreach (Fenriro.Common.XMLExclude subExclude in module.ExcludeList)
						{
							if (subExclude.Path == exclude.Path && subExclude.FileFilter == exclude.FileFilter && subExclude.Recursive == exclude.Recursive)
							{
								add = false;
							}
						}

						if (add)
						{
							module.ExcludeList.Add(exclude);
						}
					}
				}
			}

			// Special folders alone are not a valid plan; at least one ordinary folder must have
			// reached the main module.
			if (!existingModules.ContainsKey("Main Module") || existingModules["Main Module"].IncludeList.Count == 0)
			{
				MessageBox.Show(this, "You must include at least one normal folder in your Backup Plan besides your special folders.", "Please choose a normal folder", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The names of modules already stored decide which path each queued module takes: a
			// known name is modified or removed, an unknown one is added and started.
			List<Fenriro.Common.XMLModule> oldModules = Fenriro.SystemController.SystemController.Instance.GetModuleList();

			List<string> modulesToSaveNames = new List<string>();
			foreach (Fenriro.Common.XMLModule module in oldModules)
			{
				modulesToSaveNames.Add(module.ModuleName);
			}

			foreach (Fenriro.Common.XMLModule module in modulesToSave)
			{
				if (modulesToSaveNames.Contains(module.ModuleName))
				{
					Fenriro.Common.XMLModule toModify = module;

					// A known module left with no includes, for example a special folder the user
					// unticked, has its log cleaned and is then removed. A failed log clean only
					// writes to the console; a failed remove shows a dialog.
					if (toModify.IncludeList.Count > 0)
					{
						if (Fenriro.SystemController.SystemController.Instance.ModifyModuleDetails(ref toModify, true, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.FAILURE)
						{
							// Event not raised so no need for OnMessage()
							Fenriro.UICommon.frmWhDialogBox dlgError1 = new Fenriro.UICommon.frmWhDialogBox(messageEventArgs);
						    dlgError1.ShowDialog(this);
							dlgError1.Dispose();
						}
					}
					else
					{
						Fenriro.Common.XMLModule toDelete = toModify;

						if (Fenriro.SystemController.SystemController.Instance.CleanLogFile(toDelete.ModuleName, false, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.FAILURE)
						{
							// Event not raised so no need for OnMessage()
							Console.WriteLine("Cannot clean module log file: " + toDelete.ModuleName);
						}

						if (Fenriro.SystemController.SystemController.Instance.RemoveModule(toDelete.ModuleName, true, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.FAILURE)
						{
							// Event not raised so no need for OnMessage()
							Fenriro.UICommon.frmWhDialogBox dlgError1 = new Fenriro.UICommon.frmWhDialogBox(messageEventArgs);
						    dlgError1.ShowDialog(this);
							dlgError1.Dispose();
						}
					}
				}
				else
				{
					// New module
					// this has been changed so that it does not automatically start backing up, because we want to then trigger the backup once
					// include/exclude is set.
					UISystemController.AutoStartNewModuleBackup = false;

					Fenriro.Common.XMLModule newModule = module;
					if (Fenriro.SystemController.SystemController.Instance.AddModule(ref newModule, true, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.FAILURE)
					{
						// Event not raised so no need for OnMessage()
						Fenriro.UICommon.frmWhDialogBox dlgError2 = new Fenriro.UICommon.frmWhDialogBox(messageEventArgs);
					    dlgError2.ShowDialog(this);
						dlgError2.Dispose();
					}

					List<string> moduleNames = new List<string>();
					moduleNames.Add(newModule.ModuleName);

					if (Fenriro.SystemController.SystemController.Instance.StartModule(moduleNames, out messageEventArgs) == Fenriro.Common.Definitions.ReturnResult.FAILURE)
					{
						// Event not raised so no need for OnMessage()
						Fenriro.UICommon.frmWhDialogBox dlgError3 = new Fenriro.UICommon.frmWhDialogBox(messageEventArgs);
					    dlgError3.ShowDialog(this);
						dlgError3.Dispose();
					}
				}
			}

		    // Runs after every module call, whether or not any of them failed.
		    fileSystemBrowser1.SerializeDefaultExcludes();

			// Failed module calls only show dialogs, so the panel still returns to its review
			// state and raises SaveEvent.
			tlsMain.Visible = false;
			pnlReview.Visible = true;
            unsavedChanges = false;

			// Inform the container panel
			if (_saveEvent != null)
			{
                _saveEvent(this, new EventArgs());
			}
		}

		/// <summary>
		/// Discards edits by reloading the stored plan; SetupFileSystemBrowser already resets the
		/// visibility and dirty flag that the next lines set again.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			SetupFileSystemBrowser();

			tlsMain.Visible = false;
			pnlReview.Visible = true;
			unsavedChanges = false;

			if (_cancelEvent != null)
			{
				_cancelEvent(this, new EventArgs());
			}
		}

		/// <summary>
		/// The dialog works on the cached exclusions, and its result is applied back to the
		/// browser's lists. Added entries always go into ExcludedFilesList. A removed folder
		/// exclude drops the first matching path from ExcludeList, while a removed file exclude
		/// drops every entry with equal Path, FileFilter and Recursive.
		/// </summary>
		private void lblExclusions_Click(object sender, EventArgs e)
		{
            try
            {
                frmExclusionReview reviewExclusions = new frmExclusionReview(exclusions);
                if (reviewExclusions.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (Fenriro.Common.XMLExclude exclusion in reviewExclusions.ExclusionsToAdd)
                    {
                        fileSystemBrowser1.ExcludedFilesList.Add(exclusion);
                    }

                    foreach (Fenriro.Common.XMLExclude exclusion in reviewExclusions.ExclusionsToRemove)
                    {
                        if (exclusion.FileFilter == "")
                        {
                            fileSystemBrowser1.ExcludeList.Remove(exclusion.Path);
                        }
                        else
                        {
                            // Matches are collected first because removing from ExcludedFilesList
                            // while enumerating it with foreach would throw
                            // InvalidOperationException.
                            List<Fenriro.Common.XMLExclude> toRemove = new List<Fenriro.Common.XMLExclude>();
                            foreach (Fenriro.Common.XMLExclude wholeExclusion in fileSystemBrowser1.ExcludedFilesList)
                            {
                                if (wholeExclusion.Path == exclusion.Path && wholeExclusion.FileFilter == exclusion.FileFilter && wholeExclusion.Recursive == exclusion.Recursive)
                                {
                                    toRemove.Add(wholeExclusion);
                                }
                            }

                            foreach (Fenriro.Common.XMLExclude remove in toRemove)
                            {
                                fileSystemBrowser1.ExcludedFilesList.Remove(remove);
                            }
                        }
                    }

                    // The tree is re-parsed and redrawn only when the dialog changed something.
                    if (reviewExclusions.ExclusionsToAdd.Count > 0 || reviewExclusions.ExclusionsToRemove.Count > 0)
                    {
                        fileSystemBrowser1.ParsePathList(false);
                        fileSystemBrowser1.RedrawTreeView();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported and logged; changes applied before the exception stay in
                // the browser's lists.
                MessageBox.Show(this, "Please try again.", "Unable to update your exclusions", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Fenriro.UICommon.UILogProvider.WriteToLog("Unable to update exclusions: " + ex.Message);
            }
		}

		/// <summary>
		/// Only forwards the click through ReviewButtonClicked.
		/// </summary>
		private void lannotoSmallButton1_ButtonClicked(object sender, System.EventArgs e)
		{
			if (_reviewButtonClicked != null)
			{
				_reviewButtonClicked(this, new EventArgs());
			}
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Designer pattern: managed components are released only on an explicit Dispose, not
			// during finalization.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddRemoveFolderPanel));
            this.fileSystemBrowser1 = new Fenriro.Manager.Common.Controls.FileSystemBrowser();
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlSummary = new System.Windows.Forms.Panel();
            this.lblExclusions = new System.Windows.Forms.Label();
            this.tlsMain = new System.Windows.Forms.Panel();
            this.btnCancel = new Fenriro.Manager.Common.Controls.LannotoLargeButton2();
            this.pnlSep2 = new System.Windows.Forms.Panel();
            this.btnSave = new Fenriro.Manager.Common.Controls.LannotoLargeButton2();
            this.pnlDiv = new System.Windows.Forms.Panel();
            this.pnlReview = new System.Windows.Forms.Panel();
            this.lannotoSmallButton1 = new Fenriro.Manager.Common.Controls.LannotoSmallButton();
            this.pnlTitle.SuspendLayout();
            this.pnlSummary.SuspendLayout();
            this.tlsMain.SuspendLayout();
            this.pnlReview.SuspendLayout();
            this.SuspendLayout();
            // 
            // fileSystemBrowser1
            // 
            this.fileSystemBrowser1.BackColor = System.Drawing.Color.White;
            this.fileSystemBrowser1.BackupLocation = "";
            this.fileSystemBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fileSystemBrowser1.Location = new System.Drawing.Point(0, 101);
            this.fileSystemBrowser1.Name = "fileSystemBrowser1";
            this.fileSystemBrowser1.ShowFiles = false;
            this.fileSystemBrowser1.Size = new System.Drawing.Size(378, 278);
            this.fileSystemBrowser1.SpecialFolderList = null;
            this.fileSystemBrowser1.SpecialFolders = null;
            this.fileSystemBrowser1.TabIndex = 8;
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTitle.Location = new System.Drawing.Point(0, 0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(378, 23);
            this.pnlTitle.TabIndex = 19;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(23, 4);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(198, 15);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Add / Remove Backup Folders";
            // 
            // pnlSummary
            // 
            this.pnlSummary.BackColor = System.Drawing.Color.White;
            this.pnlSummary.BackgroundImage = global::Fenriro.Manager.Properties.Resources.Normal;
            this.pnlSummary.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlSummary.Controls.Add(this.lblExclusions);
            this.pnlSummary.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlSummary.Location = new System.Drawing.Point(0, 379);
            this.pnlSummary.Name = "pnlSummary";
            this.pnlSummary.Size = new System.Drawing.Size(378, 25);
            this.pnlSummary.TabIndex = 21;
            this.pnlSummary.Visible = false;
            // 
            // lblExclusions
            // 
            this.lblExclusions.AutoSize = true;
            this.lblExclusions.BackColor = System.Drawing.Color.Transparent;
            this.lblExclusions.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblExclusions.ForeColor = System.Drawing.Color.DimGray;
            this.lblExclusions.Location = new System.Drawing.Point(28, 5);
            this.lblExclusions.Name = "lblExclusions";
            this.lblExclusions.Size = new System.Drawing.Size(170, 13);
            this.lblExclusions.TabIndex = 2;
            this.lblExclusions.Text = "You currently have [0] exclusions...";
            this.lblExclusions.Click += new System.EventHandler(this.lblExclusions_Click);
            // 
            // tlsMain
            // 
            this.tlsMain.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("tlsMain.BackgroundImage")));
            this.tlsMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.tlsMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tlsMain.Controls.Add(this.btnCancel);
            this.tlsMain.Controls.Add(this.pnlSep2);
            this.tlsMain.Controls.Add(this.btnSave);
            this.tlsMain.Controls.Add(this.pnlDiv);
            this.tlsMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlsMain.Location = new System.Drawing.Point(0, 51);
            this.tlsMain.Name = "tlsMain";
            this.tlsMain.Size = new System.Drawing.Size(378, 50);
            this.tlsMain.TabIndex = 30;
            this.tlsMain.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.Caption = "Cancel";
            this.btnCancel.CaptionColor = System.Drawing.Color.SteelBlue;
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnCancel.DownColor = System.Drawing.Color.Orange;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnCancel.HighlightedColor = System.Drawing.Color.Gold;
            this.btnCancel.Icon = ((System.Drawing.Image)(resources.GetObject("btnCancel.Icon")));
            this.btnCancel.Location = new System.Drawing.Point(116, 0);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(110, 48);
            this.btnCancel.TabIndex = 23;
            this.btnCancel.ButtonClicked += new System.EventHandler(this.btnCancel_Click);
            // 
            // pnlSep2
            // 
            this.pnlSep2.BackColor = System.Drawing.Color.Transparent;
            this.pnlSep2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlSep2.BackgroundImage")));
            this.pnlSep2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlSep2.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlSep2.Location = new System.Drawing.Point(105, 0);
            this.pnlSep2.Name = "pnlSep2";
            this.pnlSep2.Size = new System.Drawing.Size(11, 48);
            this.pnlSep2.TabIndex = 30;
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.Transparent;
            this.btnSave.Caption = "Save";
            this.btnSave.CaptionColor = System.Drawing.Color.SteelBlue;
            this.btnSave.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSave.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnSave.DownColor = System.Drawing.Color.Orange;
            this.btnSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnSave.HighlightedColor = System.Drawing.Color.Gold;
            this.btnSave.Icon = ((System.Drawing.Image)(resources.GetObject("btnSave.Icon")));
            this.btnSave.Location = new System.Drawing.Point(10, 0);
            this.btnSave.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(95, 48);
            this.btnSave.TabIndex = 27;
            this.btnSave.ButtonClicked += new System.EventHandler(this.btnSave_Click);
            // 
            // pnlDiv
            // 
            this.pnlDiv.BackColor = System.Drawing.Color.Transparent;
            this.pnlDiv.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlDiv.Location = new System.Drawing.Point(0, 0);
            this.pnlDiv.Name = "pnlDiv";
            this.pnlDiv.Size = new System.Drawing.Size(10, 48);
            this.pnlDiv.TabIndex = 29;
            // 
            // pnlReview
            // 
            this.pnlReview.BackgroundImage = global::Fenriro.Manager.Properties.Resources.Normal;
            this.pnlReview.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlReview.Controls.Add(this.lannotoSmallButton1);
            this.pnlReview.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlReview.Location = new System.Drawing.Point(0, 23);
            this.pnlReview.Name = "pnlReview";
            this.pnlReview.Size = new System.Drawing.Size(378, 28);
            this.pnlReview.TabIndex = 31;
            // 
            // lannotoSmallButton1
            // 
            this.lannotoSmallButton1.BackColor = System.Drawing.Color.Transparent;
            this.lannotoSmallButton1.Caption = "Review Backup Folders";
            this.lannotoSmallButton1.CaptionColor = System.Drawing.Color.SteelBlue;
            this.lannotoSmallButton1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lannotoSmallButton1.DownColor = System.Drawing.Color.Orange;
            this.lannotoSmallButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lannotoSmallButton1.HasSeparator = false;
            this.lannotoSmallButton1.HighlightedColor = System.Drawing.Color.SaddleBrown;
            this.lannotoSmallButton1.Icon = ((System.Drawing.Image)(resources.GetObject("lannotoSmallButton1.Icon")));
            this.lannotoSmallButton1.Location = new System.Drawing.Point(17, 3);
            this.lannotoSmallButton1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.lannotoSmallButton1.Name = "lannotoSmallButton1";
            this.lannotoSmallButton1.Size = new System.Drawing.Size(220, 23);
            this.lannotoSmallButton1.TabIndex = 21;
            this.lannotoSmallButton1.ButtonClicked += new System.EventHandler(this.lannotoSmallButton1_ButtonClicked);
            // 
            // AddRemoveFolderPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.fileSystemBrowser1);
            this.Controls.Add(this.tlsMain);
            this.Controls.Add(this.pnlSummary);
            this.Controls.Add(this.pnlReview);
            this.Controls.Add(this.pnlTitle);
            this.Name = "AddRemoveFolderPanel";
            this.Size = new System.Drawing.Size(378, 404);
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.pnlSummary.ResumeLayout(false);
            this.pnlSummary.PerformLayout();
            this.tlsMain.ResumeLayout(false);
            this.pnlReview.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Holds all of the panel's editable state; both Save and UpdateSummary read it directly.
		/// </summary>
		private Fenriro.Manager.Common.Controls.FileSystemBrowser fileSystemBrowser1;
		private System.Windows.Forms.Panel pnlTitle;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Panel pnlSummary;
        /// <summary>
        /// The Save/Cancel bar, shown only while there are unsaved edits, in alternation with
        /// pnlReview.
        /// </summary>
        private System.Windows.Forms.Panel tlsMain;
        private Fenriro.Manager.Common.Controls.LannotoLargeButton2 btnCancel;
        private Fenriro.Manager.Common.Controls.LannotoLargeButton2 btnSave;
		private System.Windows.Forms.Panel pnlDiv;
		/// <summary>
		/// Doubles as the summary text and as the clickable entry point to the exclusion review
		/// dialog.
		/// </summary>
		private System.Windows.Forms.Label lblExclusions;
        private System.Windows.Forms.Panel pnlReview;
        private Fenriro.Manager.Common.Controls.LannotoSmallButton lannotoSmallButton1;
        private System.Windows.Forms.Panel pnlSep2;
	}
}
