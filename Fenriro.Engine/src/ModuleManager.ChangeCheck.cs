using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.ServiceProcess;

using Fenriro.Common;
using static Fenriro.Common.Definitions;
using Fenriro.Remoting;
using Fenriro.Common.Properties;
using Fenriro.Delta;

namespace Fenriro.Engine
{
	///<summary>Class which handles backup events for a module</summary>
	///<remarks>Custom event handler which handles backup events for a module</remarks>
	public partial class ModuleManager
	{
		#region Public Methods
		///<summary>Check the module for changes</summary>
		///<remarks>Compares the included folders against the latest copy and builds the list of operations
		///needed for any changes made to the included and excluded folders.</remarks>
		public void CheckForChanges()
		{
			// Take a snaphot of our filecounts
			XMLFileCounts fileCountBefore = new XMLFileCounts(InternalModule.ModuleName, ModuleFileCounts.WordCount, ModuleFileCounts.ExcelCount, ModuleFileCounts.PowerPointCount, ModuleFileCounts.PictureCount, ModuleFileCounts.MusicCount, ModuleFileCounts.AllFilesCount);
			// The snapshot above is put back in the finally block whenever the try block ends
			// without success. That covers an abort, a first-time run and an exception. This empty
			// set is what the scan fills in.
			ModuleFileCounts = new XMLFileCounts();
			ModuleFileCounts.ModuleName = this.InternalModule.ModuleName;

			LOG(Verb.Low, "Checking for changes in " + this.InternalModule.ModuleName);
			
			// Turn off filesystem watching because we are comparing folders manually
			this.WormWatcherStop();

			LOG(Verb.Low, "Starting new log file");
			this.ModuleLogFile.FileClose();
			// One retry after a two second wait. If the log file still cannot be opened, the check
			// ends with status 3000 before any folder is compared.
			if (this.OpenLogFile(false, false) == (Definitions.ReturnResult.FAIL))
			{
				Thread.Sleep(2000);
				if (this.OpenLogFile(false, false) == (Definitions.ReturnResult.FAIL))
				{
					UpdateStatus((int)StatusTypes.Module, MethodBase.GetCurrentMethod().Name, null,
						Definitions.Status.Logged, 3000, null);
					this.ModuleFileCounts			= fileCountBefore;
					this.LastSnapshotWasSuccess		= false;
					this.WormWatcherStart();
					return;
				}
			}

			// Turn on filesystem watching again
			this.WormWatcherStart();

			// Update the treeview changes in this class
			this.DoNotRunCleanup = true;
			this.BuildTreeviewChanges(false);

			// Intialise our list of operations
			this.TreeViewOperations			= new List<TreeViewOperation>();
			// Both lists are recreated on every check, so operations and skipped files from an
			// earlier check never carry over.
			this.SkippedFiles				= new List<SkippedFile>();

			bool success					= false;

			// The returns inside this block still run the finally block. Every return except the
			// "nothing to do" one leaves success false, so those paths restore the old counts and
			// clear LastSnapshotWasSuccess.
			try
			{
				// Lower the thread priority to give CPU to the live monitoring
				Thread.CurrentThread.Priority	= ThreadPriority.Lowest;

				// Get the filecount for the Latest folder
				this.FileCount					= 0;

				// Check if this is a first time run and abort
				if(!this.FirstTime())
				{
					UpdateStatus((int)StatusTypes.Progress, MethodBase.GetCurrentMethod().Name, null,
						Definitions.Status.Logging, 504, null);

					// The count comes from the Latest folder under the first include's
					// destination, so IncludeList must not be empty. An empty list throws here and
					// the check fails in the catch block.
					this.FileCount				=
						WhCopyUtilities.Win32GetFileCount(XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR);

					LOG(Verb.High, "Filecount = " + this.FileCount.ToString());

					UpdateStatus((int)StatusTypes.Progress, MethodBase.GetCurrentMethod().Name, this.FileCount.ToString(),
						Definitions.Status.Logged, 505, null);

					// Progress[1] holds the total and Progress[0] the number done so far. Both are
					// cleared again once the scan finishes.
					this.Progress[1]			= this.FileCount;
					this.Progress[0]			= 0;

					// Get a clone of our internal includes list..
					List<XMLInclude> includesList	= new List<XMLInclude>();
					// Only Path and LatestDestPath are copied, so the scan does not depend on
					// other fields of the module's includes.
					foreach(XMLInclude include in this.InternalModule.IncludeList)
					{
						XMLInclude newInclude		= new XMLInclude();
						newInclude.LatestDestPath	= include.LatestDestPath;
						newInclude.Path				= include.Path;
						includesList.Add(newInclude);
					}

					// Analyse the file system - find changes
					List<string> hashFileSystem		= new List<string>();	// NTFS, don't use hashing
					List<string> hashDrives			= new List<string>();	// Use hashing
					foreach (XMLInclude include in includesList)
					{
						// Quit the loop if we need to
						if(this.AbortCheck)
							break;

						if(Directory.Exists(include.Path))
						{
							// Work out if we should check this folder
							LogicalDrive drive			= new LogicalDrive();
							// Drives are cached by their first character, so each drive letter is
							// looked up once per check. Paths under mount points all start with
							// "/", so they share the first one's lookup.
							if(!hashDrives.Contains(include.Path.Substring(0, 1)) && 
								!hashFileSystem.Contains(include.Path.Substring(0, 1)))
							{
								// A letter put in hashFileSystem is never compared below. That
								// happens when the lookup returns true, or when the file system
								// name is empty, null or contains "csc". Only letters in
								// hashDrives are scanned.
								if(Hardware.GetSingleLogicalDrive(ref drive, Hardware.GetDriveRoot(include.Path)) == true)
								{
									hashFileSystem.Add(include.Path.Substring(0, 1));
								}
								else
								{
									if(drive.FileSystem == null || drive.FileSystem == "" || drive.FileSystem.IndexOf("csc", StringComparison.OrdinalIgnoreCase) >  -1)	// Hack for mapped drives(CSC are evil)
										hashFileSystem.Add(include.Path.Substring(0, 1));
									else
										hashDrives.Add(include.Path.Substring(0, 1));
								}
							}

							// Only check the folder if it's on an NTFS drive, as there will be no change tracking on non NTFS
							if(!hashFileSystem.Contains(include.Path.Substring(0, 1)))
							{
								// Check if we have enough sufficient permissions to enter the folders
								try
								{
									// This is an access probe only. Access denied skips just this
									// include with status 2011. Any other exception reaches the
									// outer catch and fails the whole check.
									Directory.GetDirectories(include.Path);
								}
								catch (UnauthorizedAccessException)
								{
									UpdateStatus((int)StatusTypes.Module, MethodBase.GetCurrentMethod().Name, include.Path,
										Definitions.Status.Logged, 2011, null);
									continue;
								}
								// The drive part is dropped. For example, LatestDestPath
								// "X:\Bk\Latest\C" with Path "C:\Users\Docs" gives
								// "X:\Bk\Latest\C\Users\Docs".
								string latestPath			= include.LatestDestPath + (include.LatestDestPath.EndsWith("\\") ? "" : "\\") + include.Path.Substring(include.Path.IndexOfAny(new[] { '\\', '/' }) + 1);
								
								// Check source and Latest for this drive
								try
								{
									// Only access denied skips the include here. Other errors,
									// such as a missing Latest folder, are ignored and the
									// comparison still runs.
									Directory.GetDirectories(latestPath);
								}
								catch (UnauthorizedAccessException)
								{
									UpdateStatus((int)StatusTypes.Module, MethodBase.GetCurrentMethod().Name, latestPath,
										Definitions.Status.Logged, 2012, null);
									continue;
								}
								catch
								{
									// Generic things are attend to by WhCopyUtilities.UpdateLatest
								}
								
								// Check if we need to turn off mimic times, as on FAT file systems the time stamp to 2 sec resolution
								bool mimicTimestamps	= false;
								try
								{
									LogicalDrive destDrive	= new LogicalDrive();
									// This looks up the backup drive (latestPath), not the
									// source drive.
									Hardware.GetSingleLogicalDrive(ref destDrive, latestPath.Substring(0, 1) + ":");
									// mimicTimestamps is true only when the file system name
									// starts with "FAT". A failed lookup or a null name ends in
									// the catch and leaves it false.
									if(destDrive.FileSystem.StartsWith("FAT"))
										mimicTimestamps		= true;
								}
								catch
								{
									mimicTimestamps			= false;
								}

								this.CompareFolder(include.Path, latestPath, true, mimicTimestamps);
							}
						}
					}
					
					// Check if the user has hit the abort button
					if(this.AbortCheck)
					{
						// The flag is cleared here and again in the finally block, so the next
						// check does not stop at once.
						this.AbortCheck						= false;
						System.Threading.Thread.Sleep(500);		// so the UI can catch up, that it actually aborted the scan
						// While discarding, the abort is only recorded in ModuleErrorNo. Otherwise
						// it is reported and the run is postponed.
						if(!this.Discarding)
						{
							UpdateStatus((int)StatusTypes.Module, MethodBase.GetCurrentMethod().Name, null,
								Definitions.Status.Logged, 3006, null);
							Postpone(false, false, true, DateTime.Now);
						}
						else
						{
							this.ModuleErrorNo					= 3006;
						}
						// Set filecounts back to last
						return;
					}

					UpdateStatus((int)StatusTypes.Progress, MethodBase.GetCurrentMethod().Name, null,
						Definitions.Status.Logged, 506, null);

					this.Progress[0]				= 0;
					this.Progress[1]				= 0;
				}
				else
				{
					UpdateStatus((int)StatusTypes.Module, MethodBase.GetCurrentMethod().Name, null,
						Definitions.Status.Logged, 3010, null);
					return;
				}

				// The check was successful, we can backup now
				if(this.LatestDriveExists())
				{
					// The operations list is still built when the destination is missing. Only
					// TookCheckYet stays unset.
					this.TookCheckYet						= true;
					LOG(Verb.High, "Setting Took Check to true");
				}
				else
				{
					LOG(Verb.High, "Cannot Set Took Check to true because destination path seems missing");
				}


				// Check size 
				if(this.ChangeCount == 0 && !this.DoBackupNow && this.TreeViewChanges.Count == 0)
				{
					// This is the only early return that counts as success. The finally block then
					// stores FileCount as AllFilesCount.
					UpdateStatus((int)StatusTypes.Progress, MethodBase.GetCurrentMethod().Name, null,
						Definitions.Status.Logged, 515, null);
					success							= true;
					return;
				}
				
				LOG(Verb.Low, "Building list of operations");

				foreach(XMLIncludeExcludeWithAction treeViewChange in this.TreeViewChanges)
				{
					List<string> exceptions	= new List<string>();
					
					if(treeViewChange.Include != null)
					{
						LOG(Verb.High, "Checking " + treeViewChange.Action.ToString() + ", " +
							treeViewChange.Include.Path);
					}
					if(treeViewChange.Exclude != null)
					{
						LOG(Verb.High, "Checking " + treeViewChange.Action.ToString() + ", " +
							treeViewChange.Exclude.Path + ", " + treeViewChange.Exclude.FileFilter + ", " + 
							treeViewChange.Exclude.Recursive);
					}
					switch (treeViewChange.Action)
					{
						//some notes:
						//Included - on ADD, we should add any exludes to exception
						//Excluded - if not filefilter, it is DELETE, if filefilter, it's DELETE with exceptions
						//Unincluded - if we are unincluding, it only needs to be unincluded and deleted if none of
						//			the parents are included.
						//e.g. if you uninclude first name from secondname/firstname, nothing needs to be deleted from the latest.
						//Only deleted if it's the parent that is unincluded.
						case Definitions.TreeViewChanges.Include:
							LOG(Verb.High, "Included: adding any excludes to exceptions");
							
							// If no filefilter was set we want to add exceptions for any excluded folders
							foreach(XMLExclude exclude in this.InternalModule.ExcludeList)
							{
								// The match is a case-insensitive containment test of the include
								// path anywhere in the exclude path. Excludes with a file filter
								// never become exceptions.
								if(exclude.Path.IndexOf(treeViewChange.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0
									&& exclude.FileFilter == "")
								{
									LOG(Verb.High, "Adding exception: " + exclude.Path);
									AddNewException(ref exceptions, exclude.Path);
								}
							}

							// if we have unexcluded a subfolder, we need to add an exception, as the
							// entire check uses the original includes list to sync. This implies we only
							// carry out the sync on the highest relative level whilst adding exclusions.

							// if we have an include at the parent level, skip this bit of code.
							// otherwise the copy will be done twice (and we get an error, because there will
							// be nothing to do the second time!)

							bool foundParent = false;
							LOG(Verb.High, "Adding any previous includes to exceptions");
							foreach(XMLIncludeExcludeWithAction treeViewChange2 in this.TreeViewChanges)
							{
								// This is the reverse direction of the check below: an uninclude
								// that lies inside this include becomes an exception. foundParent
								// then skips the child-of-uninclude test.
								if (treeViewChange2.Action == Definitions.TreeViewChanges.Uninclude &&
									treeViewChange2.Include.Path.IndexOf(treeViewChange.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
								{
									LOG(Verb.High, "Adding exception: " + treeViewChange2.Include.Path);
									AddNewException(ref exceptions, treeViewChange2.Include.Path);
									foundParent = true;
								}
							}

							// Check that this include isn't a child of an uninclude
							// Because the includelist contains the unincluded folder, but not
							// the child folders if they are still included, we must check this folder isn't a child
							bool isChildOfUnincludeNotIncluded = false;
							
							if (!foundParent)
							 {
								LOG(Verb.High, "Skip copy if source is a child of uninclude (unless it's inside an unexclude)");
								foreach(XMLIncludeExcludeWithAction treeViewChange2 in this.TreeViewChanges)
								{
									// Here the include lies inside an unincluded folder. Without
									// an unexclude the copy is skipped, because the original
									// include list already covers it.
									if ((treeViewChange2.Action == Definitions.TreeViewChanges.Uninclude
										&& treeViewChange.Include.Path.IndexOf(treeViewChange2.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0))
									{
										LOG(Verb.High, "It is a child of an uninclude");
										isChildOfUnincludeNotIncluded = true;

										// however, if it is inside a subfolder unexcluded, we're in the harpic!
										// unexcludes should just be there, and the scan of that unexcluded folder shouldn't be skipped...
										foreach(XMLIncludeExcludeWithAction treeViewChange3 in this.TreeViewChanges)
										{
											if ((treeViewChange3.Action == Definitions.TreeViewChanges.Unexclude))
											{
												LOG(Verb.High, "Checking against unexclude: " + treeViewChange3.Exclude.Path + ", " + treeViewChange3.Exclude.FileFilter + ", " + treeViewChange3.Exclude.Recursive);
												// Only an unexclude without a file filter that
												// contains this include allows the copy again.
												if (treeViewChange.Include.Path.IndexOf(treeViewChange3.Exclude.Path, StringComparison.OrdinalIgnoreCase) >= 0 && treeViewChange3.Exclude.FileFilter == "")
												{
													LOG(Verb.High, "It is part of an unexclude. Go ahead with copy");
													isChildOfUnincludeNotIncluded = false;
												}
											}
										}
									}
								}
							}

							if (!isChildOfUnincludeNotIncluded)
							{
								LOG(Verb.High, "Adding Treeview ADD operation: " + treeViewChange.Include.Path + ", " + treeViewChange.Include.LatestDestPath);
								this.AddTreeViewOperation(ref this.TreeViewOperations, new TreeViewOperation(treeViewChange.Include.Path, treeViewChange.Include.LatestDestPath, exceptions,
									Definitions.TreeViewOperations.Add));
							}
							break;
						case Definitions.TreeViewChanges.Uninclude:
							LOG(Verb.High, "Checking unincluded");
							bool checkChildren					= false;

							foreach(XMLInclude includeCheck in this.InternalModule.IncludeList)
							{
								// The first include found inside the uninclude path decides. If it
								// is not excluded, a parent still covers the folder and nothing is
								// deleted.
								if (treeViewChange.Include.Path.IndexOf(includeCheck.Path, StringComparison.OrdinalIgnoreCase) >= 0)
								{
									LOG(Verb.High, "A new include folder is it's parent: " + includeCheck.Path);
									if (!WhCopyUtilities.ExcludeEntry(treeViewChange.Include.Path, this.InternalModule.ExcludeList))
									{
										LOG(Verb.High, "It is not excluded");
										checkChildren = true;
										break;
									}
									else
									{
										LOG(Verb.High, "It is excluded");
										break;
									}
								}
							}
							if (!checkChildren)
							{
								LOG(Verb.High, "No parent found... check if it holds a new include as a child");
							
								//Let's add an exception, so we don't delete anything new that has been included by the user.
								foreach(XMLInclude includeCheck in this.InternalModule.IncludeList)
								{
									LOG(Verb.High, "Checking against " + includeCheck.Path);
									if (includeCheck.Path.IndexOf(treeViewChange.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
									{
										// For example, with include "C:\Users\Docs" this gives
										// "<dest>\<Latest>\C\Users\Docs\". The drive letter
										// becomes a folder, and the trailing backslash is always
										// added.
										string checkPath	= XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR + "\\";
										checkPath			= checkPath + includeCheck.Path.Substring(0, 1) + "\\";
										checkPath			= checkPath + includeCheck.Path.Substring(includeCheck.Path.IndexOfAny(new[] { '\\', '/' }) + 1) + (includeCheck.Path.EndsWith("\\") ? "" : "\\");
										LOG(Verb.High, "Adding exception: " + checkPath);
										AddNewException(ref exceptions, checkPath);
									}
								}

								// The delete target is the whole drive folder under Latest, for
								// example "<dest>\<Latest>\C". The source path and the exceptions
								// limit what is removed.
								string destNewPath				= XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR + "\\";
								destNewPath						+= treeViewChange.Include.Path.Substring(0, 1);
								
								LOG(Verb.High, "Adding Delete operation: " + treeViewChange.Include.Path + ", " + destNewPath);
								this.AddTreeViewOperation(ref this.TreeViewOperations, new TreeViewOperation(treeViewChange.Include.Path, destNewPath, exceptions,
									Definitions.TreeViewOperations.Delete));
							}

							break;
						case Definitions.TreeViewChanges.Exclude:
							LOG(Verb.High, "Checking excluded");
							if(treeViewChange.Exclude.FileFilter == "")
							{
								LOG(Verb.High, "No filefilter");
								
								// We are excluding a path, so we remove that path from the latest
								string latestExcludePath1		= "";
								foreach(XMLInclude include in this.InternalModule.IncludeList)
								{
									LOG(Verb.High, "Checking against " + include.Path);
									// The first include containing the excluded path supplies the
									// destination. If none matches, only "NO DESTINATION" is
									// logged and no operation is added.
									if (treeViewChange.Exclude.Path.IndexOf(include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
									{
										latestExcludePath1 = include.LatestDestPath;
										break;
									}
								}

								LOG(Verb.High, "Adding Delete operation: " + treeViewChange.Exclude.Path + ", " + latestExcludePath1);
								if (latestExcludePath1 == "")
								{
									LOG(Verb.High, "NO DESTINATION");
								}
								else
								{
									this.AddTreeViewOperation(ref this.TreeViewOperations, new TreeViewOperation(treeViewChange.Exclude.Path, latestExcludePath1, new List<string>(),
										Definitions.TreeViewOperations.Delete));
								}
							}
							else
							{
								LOG(Verb.High, "We have a file filter pattern: " + treeViewChange.Exclude.FileFilter);
								
								// We are excluding a set of file in the path selected - treeViewChange.Exclude.Path
								
								// This list is used by WhFileFinder
								List<string> exlusions		= new List<string>();
								exlusions.Add(treeViewChange.Exclude.FileFilter);

								// An empty exclude path applies the filter to the whole Latest
								// folder of the first include, with an empty source.
								if (treeViewChange.Exclude.Path == "")
								{
									// This means it was an inclusion being excluded, so it will be all files in the include path(first one in the list)
									string itemPath			= XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
									LOG(Verb.High, "No path found, adding exclude operation to: " + itemPath);
									this.AddTreeViewOperation(ref this.TreeViewOperations, new TreeViewOperation("", itemPath, exlusions,
										Definitions.TreeViewOperations.Exclude));
								}
								else
								{
									// Now we need to find out which latestpath the path lies under, so we delete from that folder
									LOG(Verb.High, "Path is: " + treeViewChange.Exclude.Path);
									string latestExcludePath2		= "";
									foreach(XMLInclude include in this.InternalModule.IncludeList)
									{
										LOG(Verb.High, "Checking against: " + include.Path);
										// Both paths get a trailing backslash so that "C:\Data\"
										// does not match inside "C:\Data2\".
										string includePathToCheck	= include.Path + (include.Path.EndsWith("\\") ? "" : "\\");
										string excludePathToCheck	= treeViewChange.Exclude.Path + (treeViewChange.Exclude.Path.EndsWith("\\") ? "" : "\\");

										LOG(Verb.High, "Include to check: " + includePathToCheck);
										LOG(Verb.High, "Exclude to check: " + excludePathToCheck);
										
										if(excludePathToCheck.IndexOf(includePathToCheck, StringComparison.OrdinalIgnoreCase) >= 0)
										{
											latestExcludePath2 = include.LatestDestPath;
											break;
										}
									}
									LOG(Verb.High, "Adding exclude operation: " + treeViewChange.Exclude.Path + ", " + latestExcludePath2);
									if (latestExcludePath2 == "")
									{
										LOG(Verb.High, "NO DESTINATION");
									}
									else
									{
										this.AddTreeViewOperation(ref this.TreeViewOperations, new TreeViewOperation(treeViewChange.Exclude.Path, latestExcludePath2, exlusions,
											Definitions.TreeViewOperations.Exclude));
									}
								}
							}
							break;

						case Definitions.TreeViewChanges.Unexclude:
							// When unexcluding we must simply discover whether the folder is still included or not. If it isn't, we delete it in the normal way.
							// We must however bear in mind the unexclusion may have a filter.
							LOG(Verb.High, "Checking unexcluded");
							// Unexcludes with a file filter add no operation.
							if(treeViewChange.Exclude.FileFilter == "")
							{
								LOG(Verb.High, "Filefilter empty.. check that it is still part of an include");
								bool found		= false;
								XMLInclude file	= new XMLInclude();
								foreach(XMLInclude include in this.InternalModule.IncludeList)
								{
									LOG(Verb.High, "Checking against: " + include.Path);
									if (treeViewChange.Exclude.Path.IndexOf(include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
									{
										found = true;
										file = include;
										break;
									}
								}
								
								if (found)
								{
									// This means that the folder is still there... troublesome!!!!!!!!
									LOG(Verb.High, "Adding Treeview ADD operation: " + treeViewChange.Exclude.Path + ", " + file.LatestDestPath);
									// The folder is copied back into the Latest folder of the
									// first include that contains it.
									this.AddTreeViewOperation(ref this.TreeViewOperations, new TreeViewOperation(treeViewChange.Exclude.Path, file.LatestDestPath, new List<string>(),
										Definitions.TreeViewOperations.Add));
								}
							}
							break;
					}
				}
				success									= true;
			}
			catch(Exception exp)
			{
				// After an exception a backup must wait for a new successful check.
				TookCheckYet							= false;
				LOG(Verb.High, "EXCEPTION: " + exp.Message + ", " + exp.StackTrace);
				UpdateStatus((int)StatusTypes.Module, MethodBase.GetCurrentMethod().Name, null,
					Definitions.Status.Logged, 3011, exp);
			}
			finally
			{
				// This always runs, so the thread never stays at the lowest priority after a
				// failure or an early return.
				Thread.CurrentThread.Priority	= ThreadPriority.Normal;

				if(success == true)
				{
					UpdateStatus((int)StatusTypes.Progress, MethodBase.GetCurrentMethod().Name, null,
						Definitions.Status.Good, 5000, null);
					// Only AllFilesCount is set here. The other counts keep whatever the scan
					// filled into the new object.
					this.ModuleFileCounts.AllFilesCount	= this.FileCount;
				}
				else
				{
					UpdateStatus((int)StatusTypes.Module, MethodBase.GetCurrentMethod().Name, null,
						Definitions.Status.Good, 5001, null);
					// This restores the counts taken before the check and marks the snapshot as
					// failed.
					this.ModuleFileCounts				= fileCountBefore;
					this.LastSnapshotWasSuccess			= false;
				}
				this.AbortCheck							= false;				
			}
			return;
		}
		#endregion
	}
}
