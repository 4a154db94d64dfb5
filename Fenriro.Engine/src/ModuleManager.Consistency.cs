//***************************************************************************************
// Filename: 	ModuleManager.cs
// Description: This file contains some of the fields and functions that comprise the
//              ModuleManager class.
//
//***************************************************************************************
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using Fenriro.Common.Properties;
using Fenriro.Common;
using static Fenriro.Common.Definitions;
using Fenriro.Remoting;
using Fenriro.Delta;
using WhCopyUtils = Fenriro.Common.WhCopyUtilities;

namespace Fenriro.Engine
{
	public partial class ModuleManager
	{
        #region FUNCTIONS

		#region WRITECONSISTENCY
		/// <summary>
		/// Saves the in-memory xConsistency trace to the module's consistency file and returns
		/// false only when XMLConsistencyFile.SetDocument does not report SUCCEEDED. Failures are
		/// logged with the writer's message, not thrown. Passing the field by ref lets SetDocument
		/// replace it, so DeleteConsistency can reset the field and then call this method to
		/// overwrite a file it could not delete.
		/// </summary>
		bool WriteConsistency()
		{
			// Example path: if GetUpperDestPath returns "D:\Backup\Docs", the trimmed base is
			// "D:\Backup". The final path is then "D:\Backup\" + FENRIRO_SUBDIR + "\" +
			// RECOVERY_DATA + "\" + ModuleName + "\" + FILE_CONSISTENCY.
			string feFullPathHash = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
			// The recovery paths sit beside the module's upper destination folder, not inside it.
			// The last path component is cut off before FENRIRO_SUBDIR is appended. IncludeList
			// must hold at least one entry.
			feFullPathHash = feFullPathHash.Substring(0, feFullPathHash.LastIndexOf('\\'));
			feFullPathHash = feFullPathHash + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + this.InternalModule.ModuleName + "\\" + FileNames.Default.FILE_CONSISTENCY;
			// SetDocument fills this with the error text, and that text is logged only when the
			// write fails.
			string message = "";
            if (XMLConsistencyFile.SetDocument(ref xConsistency, feFullPathHash, out message) != Definitions.ReturnResult.SUCCEEDED)
            {
            	LOG(Verb.Low, "Failed to write consistency to " + feFullPathHash + " " + message);
            	return false;
            }
            return true;
        }
		#endregion

		#region HISTORY CONSISTENCYEXISTS
		/// <summary>
		/// Reports whether the module's metadata (history) consistency file exists. It uses the
		/// same recovery folder as the file consistency, but with METADATA_CONSISTENCY as the file
		/// name. DeleteHistoryConsistency renames this file to a "_TEMP" name before it processes
		/// it, and this check looks only at the original name.
		/// </summary>
		bool HistoryConsistencyExists()
		{
			string feFullPathHash = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
			// Cutting at the last backslash assumes the upper destination path has at least one;
			// with none, LastIndexOf gives -1 and Substring throws. No catch here handles that.
			feFullPathHash = feFullPathHash.Substring(0, feFullPathHash.LastIndexOf('\\'));
			feFullPathHash = feFullPathHash + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA;
			feFullPathHash = feFullPathHash + "\\" + this.InternalModule.ModuleName + "\\" + FileNames.Default.METADATA_CONSISTENCY;
			if (File.Exists(feFullPathHash)) 
            	return true;
			return false;
		}
		#endregion

		#region CONSISTENCYEXISTS
		/// <summary>
		/// Checks whether the file consistency trace exists on disk, without parsing it.
		/// CanReadConsistency also parses the file.
		/// </summary>
		bool ConsistencyFileExists()
		{
			string feFullPathHash = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
			feFullPathHash = feFullPathHash.Substring(0, feFullPathHash.LastIndexOf('\\'));
			feFullPathHash = feFullPathHash + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + this.InternalModule.ModuleName + "\\" + FileNames.Default.FILE_CONSISTENCY;
			
            if (File.Exists(feFullPathHash)) 
            	return true;
			return false;
		}
		#endregion

		#region CANREADCONSISTENCY
		/// <summary>
		/// Returns true only when the consistency file exists and parses. xTrace is set to an empty
		/// trace first, so callers get a non-null object even on false, unless GetDocument sets it
		/// to something else.
		/// </summary>
		bool CanReadConsistency(out XMLConsistencyTrace xTrace)
        {
        	xTrace = new XMLConsistencyTrace();
			string feFullPathHash = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
			feFullPathHash = feFullPathHash.Substring(0, feFullPathHash.LastIndexOf('\\'));
			feFullPathHash = feFullPathHash + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + this.InternalModule.ModuleName + "\\" + FileNames.Default.FILE_CONSISTENCY;
            // The File.Exists check comes first, so GetDocument is never called for a missing
            // file.
            if (File.Exists(feFullPathHash) && XMLConsistencyFile.GetDocument(out xTrace, feFullPathHash) == Definitions.ReturnResult.SUCCEEDED)
            	return true;
			return false;
        }
		#endregion

		#region COPYRESULTSFILETODEST
		/// <summary>
		/// Mirrors the module's results folder from the master data area into the recovery area
		/// beside the destination. Any exception is logged at high verbosity and swallowed.
		/// </summary>
		void CopyResultsFileToDest()
		{
			string feResultsPath = "";
			try
			{
				
				// Source path: master path, then DATA_DIR, RESULTS_DIR and the module name.
				feResultsPath = XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.RESULTS_DIR + "\\"  + this.InternalModule.ModuleName;
				string feFullPathHash = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
				feFullPathHash = feFullPathHash.Substring(0, feFullPathHash.LastIndexOf("\\"));
				// The destination follows the same DATA_DIR\RESULTS_DIR\ModuleName layout, but
				// under FENRIRO_SUBDIR beside the upper destination folder.
				feFullPathHash = feFullPathHash + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.RESULTS_DIR + "\\" + this.InternalModule.ModuleName;
				// The old copy is deleted first so files no longer in the source do not survive.
				// If the source folder is missing, the destination is just removed and nothing is
				// copied.
				if (Directory.Exists(feFullPathHash))
					WhCopyUtils.Win32DeleteDirectory(feFullPathHash);
				if(Directory.Exists(feResultsPath))
					WhCopyUtils.Win32RawCopyDirectory(feResultsPath, feFullPathHash);
			}
			catch (Exception e)
			{
				LOG(Verb.High, "EXCEPION: " + e.Message + ", " + e.StackTrace);
			}
		}
		#endregion

		#region DELETERECOVEREDFILES
		/// <summary>
		/// Removes the module's RECOVERED_FILES folder. RevertSnapshot moves displaced files and
		/// folders into that folder (its dataFolder). A missing folder is skipped, and errors are
		/// logged rather than thrown.
		/// </summary>
		void DeleteRecoveredFiles()
		{
			try
			{
				string feFullPathHash = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
				feFullPathHash = feFullPathHash.Substring(0, feFullPathHash.LastIndexOf('\\'));
				feFullPathHash = feFullPathHash + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.RECOVERED_FILES + "\\" + this.InternalModule.ModuleName;
				if (Directory.Exists(feFullPathHash))
				{
					WhCopyUtils.Win32DeleteDirectory(feFullPathHash);
				}
			}
			catch (Exception e)
			{
				LOG(Verb.High, "Cannot Delete Recovered Directory: " + e.Message + ", " + e.StackTrace);
			}
		}
		#endregion

		#region DELETECONSISTENCY
        /// <summary>
        /// Removes the file consistency trace. Unlike the other helpers, it has no try/catch, so
        /// exceptions from path building or File.Delete reach the caller.
        /// </summary>
        void DeleteConsistency()
        {
			string feFullPathHash = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
			feFullPathHash = feFullPathHash.Substring(0, feFullPathHash.LastIndexOf('\\'));
			feFullPathHash = feFullPathHash + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + this.InternalModule.ModuleName + "\\" + FileNames.Default.FILE_CONSISTENCY;
			if(File.Exists(feFullPathHash))
				File.Delete(feFullPathHash);			
			// Waits 100 ms and checks again. If the file is still present after the delete call,
			// an empty trace is written over it, so the file holds no entries.
			Thread.Sleep(100);
			if (File.Exists(feFullPathHash))
			{
				this.xConsistency = new XMLConsistencyTrace();
				WriteConsistency();
			}        	
        }
		#endregion

		#region DELETEHISTORYCONSISTENCY
        /// <summary>
        /// Processes the metadata consistency file. Each line is read as a full file path, and only
        /// files named "altdata.dat-*.bak" (case-insensitive) are deleted. All other lines are
        /// logged and skipped. The list file is renamed to "&lt;name&gt;_TEMP" before reading. The
        /// finally block closes the reader and removes both the original name and the _TEMP file,
        /// so the list is gone whether the pass succeeds or not.
        /// </summary>
        void DeleteHistoryConsistency()
        {
        	StreamReader feReader = null;
        	string feConsistency = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
			feConsistency = feConsistency.Substring(0, feConsistency.LastIndexOf('\\'));
			feConsistency = feConsistency + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.RECOVERY_DATA + "\\" + this.InternalModule.ModuleName + "\\" + FileNames.Default.METADATA_CONSISTENCY;
        	// Keeps the original path, because feConsistency is reassigned to the _TEMP name below
        	// and the finally block needs to delete both.
        	string feTempConsistency = feConsistency;
			try
			{
				if(File.Exists(feConsistency))
				{
					WhCopyUtils.FileSafeMove(feConsistency, feConsistency + "_TEMP");
				}
				// The _TEMP name is used even when there was no original. A _TEMP file left behind
				// by an earlier run is still processed here.
				feConsistency = feConsistency + "_TEMP";
				if(File.Exists(feConsistency))
				{
					LOG(Verb.Low, "STARTED DeleteHistoryConsistency");
					feReader = File.OpenText(feConsistency);													
					string line = "";
				
					while(line != null)
					{
						// Each line has its own try/catch, so one bad path or failed delete is
						// logged and the loop moves on to the next line.
						try
						{
							line = feReader.ReadLine();
							if(line != null)
							{
								LOG(Verb.Low, ">> DELETING BACK FILE - " + line);
								// Example: line "E:\H\x\altdata.dat-7.bak" splits into folderPath
								// "E:\H\x" and fileName "altdata.dat-7.bak". That name matches
								// both the prefix and the ".bak" suffix, so the file is deleted.
								string fileName = line.Substring(line.LastIndexOf("\\") + 1);
								string folderPath = line.Substring(0, line.LastIndexOf("\\"));
								LOG(Verb.Low, "fileName: " + line);
								LOG(Verb.Low, "folderPath: " + folderPath);
								if (fileName.StartsWith("altdata.dat-", StringComparison.OrdinalIgnoreCase) && fileName.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
								{
									LOG(Verb.Low, "File is BAK File");
									string feBackFilePath = line;
									LOG(Verb.Low, "backFilePath: " + feBackFilePath);
									if(WhCopyUtils.FileExists(feBackFilePath))
									{
										WhCopyUtils.FileDelete(feBackFilePath);
										LOG(Verb.Low, "File deleted successfully");
									}
									else
									{
										LOG(Verb.Low, "File NOT deleted as BAK file could not be found");
									}
								}
							}
						}
						catch(Exception exDeleteFileException)
						{
							LOG(Verb.High, "DeleteHistoryConsistency: File NOT deleted due to exception: " + exDeleteFileException.StackTrace + " " + exDeleteFileException.Message);							
						}
					}
					LOG(Verb.Low, "ENDED CONSISTENCY DELETE FOR HISTORY");
				}
				else
				{
					LOG(Verb.Low, "NO NEED FOR HISTORY CONSISTENCY DELETE");
				}									
			}
			catch (Exception ex)
			{
				LOG(Verb.High, "DeleteHistoryConsistency: Files NOT deleted due to exception: " + ex.StackTrace + " " + ex.Message);
			}
			finally
			{
				try
				{
					// Closes the reader before the deletes below, because the open stream would
					// otherwise hold the _TEMP file.
					if (feReader != null)
	    			{
	    				feReader.Close();
	    				feReader.Dispose();
	    				feReader = null;
	    			}
				}
				catch(Exception exCloseReaderException)
				{
					LOG(Verb.High, "DeleteHistoryConsistency: Cannot close reader: " + exCloseReaderException.StackTrace + " " + exCloseReaderException.Message);
				}
				
				try
				{
					if(File.Exists(feTempConsistency))
						File.Delete(feTempConsistency);
				}
				catch (Exception exDeleteConsistencyException)
				{
					LOG(Verb.High, "DeleteHistoryConsistency: Consistency File NOT deleted due to exception: " + exDeleteConsistencyException.StackTrace + " " + exDeleteConsistencyException.Message);
				}
				
				try
				{
					if(File.Exists(feConsistency))
						File.Delete(feConsistency);
				}
				catch (Exception exDeleteTempConsistencyException)
				{
					LOG(Verb.High, "DeleteHistoryConsistency: Temp Consistency File NOT deleted due to exception: " + exDeleteTempConsistencyException.StackTrace + " " + exDeleteTempConsistencyException.Message);
				}
			}
        }
		#endregion

		#region REVERTSNAPSHOT
		/// <summary>
		/// Undoes the operations recorded in the consistency trace, so the destination matches the
		/// previous snapshot. Displaced files and folders go into the module's RECOVERED_FILES
		/// folder (dataFolder). Returns false if the trace cannot be read or if any entry failed.
		/// Entries are still processed after a failure, but only the first failure is reported
		/// through UpdateStatus.
		/// </summary>
		public bool RevertSnapshot(bool Startup)
		{
			bool foundError = false;
			this.LOG(Verb.High, "Entered Revert Snapshot");
			XMLConsistencyTrace xTrace;
			//Get the consistency file
			if(!CanReadConsistency(out xTrace))
			{
				//Cannot revert snapshot if there is no consistency file
				this.LOG(Verb.High, "Cannot read consistency");
				return false;
			}
			// At startup, a trace with a real SnapshotTime means a snapshot was interrupted. It is
			// recorded as a FAIL result with ErrNo 4050 and zero change counts. LastSnapshotInList
			// moves only if AddResult succeeds.
			if (Startup == true && xTrace.SnapshotTime != DateTime.MinValue)
			{
				XMLResults xResults = new XMLResults();
				xResults.ChangeInHistory = 0;
				xResults.ChangeInLatest = 0;
				xResults.ErrNo = 4050;
				xResults.FirstBackup = false;
				xResults.ModuleName = this.InternalModule.ModuleName;
				xResults.SnapshotTime = xTrace.SnapshotTime;
				xResults.SnapshotResult = Definitions.OperationResults.FAIL;

				Exception exc;
				if (!XMLResultsCollectionFile.AddResult(ref xResults, this.InternalModule.ModuleName, out exc))
				{
					LOG(Verb.High, "Cannot add failed snapshot in revert: " + exc.Message + ", " + exc.StackTrace);
				}
				else
				{
					this.LastSnapshotInList = xResults.SnapshotTime;
				}
			}
			
			//Get the paths
			string feFullPathLatest = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
			// Latest and History sit inside the upper destination folder. dataFolder below sits
			// beside it, one level up. The Replace calls in the cases swap these roots to map a
			// path from one area to another.
			string feFullPathHistory = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR;
			LOG(Verb.High, "Pure Path to Latest: " + feFullPathLatest);
			LOG(Verb.High, "Pure Path to History: " + feFullPathHistory);
			
			/********** BEGIN FILTER DELETE/Delta RENAME ***********/
			
			//Remove those entries that must not be processed from the consistency list
			List<int> gList = new List<int>();
			// Collects the indexes of FOMKDIR entries that some FOMOVE entry produced: the move's
			// name without its timestamp equals the mkdir name. Those entries are skipped so the
			// move case alone restores the item. An index can be added more than once, but
			// Contains below is unaffected.
			for(int i = 0; i < xTrace.ConsEntries.Count; i++)
			{
				if(xTrace.ConsEntries[i].ChangeType == Definitions.ConsistencyTrace.FOMKDIR)
				{
					for(int j = 0; j < xTrace.ConsEntries.Count; j++)
					{
						//If there is a moved entry that renames to this one it should be skipped
						if(xTrace.ConsEntries[j].ChangeType == Definitions.ConsistencyTrace.FOMOVE && WhCopyUtilities.RemoveTimeStamp(xTrace.ConsEntries[j].FileName) == xTrace.ConsEntries[i].FileName)
						{
							gList.Add(i);
						}
					}
				}
			}
			/********** END FILTER DELETE/Delta RENAME ***********/
			for (int i = xTrace.ConsEntries.Count - 1; i > -1; i--)
			{
				if (!gList.Contains(i))
				{
					XMLConsistencyEntry currentEntry;
					try
					{
						if (xTrace.ConsEntries[i] == null)
						{
							continue;
						}
						// Works on a copy of the entry. The switch still reads ChangeType from the
						// original entry, and the catch logs from it too.
						currentEntry = new XMLConsistencyEntry(xTrace.ConsEntries[i].ChangeType, xTrace.ConsEntries[i].FileName, xTrace.ConsEntries[i].OldFileName, xTrace.ConsEntries[i].Exceptions, xTrace.ConsEntries[i].PreviousSnapshotTime);
						string exceptionString = "";
						if (currentEntry.Exceptions.Count > 0)
						{
							foreach (string exitem in currentEntry.Exceptions)
							{
								exceptionString = exceptionString + exitem + ", ";
							}
						}
						this.LOG(Verb.Low, "Doing: " + currentEntry.ChangeType + ", " + currentEntry.FileName + ", " + currentEntry.OldFileName + ", " + currentEntry.PreviousSnapshotTime + ", " + currentEntry.PreviousSnapshotTime.ToString() + ", " + exceptionString);
						string dataFolder = XMLFileUtilities.GetUpperDestPath(this.InternalModule.IncludeList[0], this.InternalModule.SpecialFolder);
						dataFolder = dataFolder.Substring(0, dataFolder.LastIndexOf('\\'));
						dataFolder = dataFolder + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.RECOVERED_FILES + "\\" + this.InternalModule.ModuleName;
						switch (xTrace.ConsEntries[i].ChangeType)
						{
							// FOADD: RevertAdditionWithExceptions handles the added content. With
							// no exceptions, the whole directory is then deleted. With exceptions,
							// each exception path and then the directory are removed one by one
							// through UNC paths, and failures there are ignored.
							case Definitions.ConsistencyTrace.FOADD:
								WhCopyUtils.RevertAdditionWithExceptions(currentEntry.FileName, feFullPathLatest, dataFolder, currentEntry.Exceptions);
								if (currentEntry.Exceptions.Count == 0)
								{
									if (WhCopyUtils.DirectoryExists(currentEntry.FileName))
										WhCopyUtils.Win32DeleteDirectory(currentEntry.FileName);
								}
								else
								{
									if (WhCopyUtils.DirectoryExists(currentEntry.FileName))
									{
										foreach (string exitem in currentEntry.Exceptions)
										{
											try
											{
												WhCopyUtils.RemoveDirectory(WhCopyUtils.ConvertToUNC(exitem));
											}
											catch
											{

											}
										}
										try
										{
											WhCopyUtils.RemoveDirectory(WhCopyUtils.ConvertToUNC(currentEntry.FileName));
										}
										catch
										{

										}
									}
								}
								break;
							case Definitions.ConsistencyTrace.FODELETE:
								// FODELETE: FileName carries a timestamp. revertedFileName is the
								// live name without it. Anything already at the live name is moved
								// into dataFolder first, then the timestamped copy from Latest, or
								// otherwise from History, is moved back. The matching ".csdsig" is
								// moved with it.
								string revertedFileName = WhCopyUtils.RemoveTimeStamp(currentEntry.FileName);
								if (WhCopyUtils.FileExists(currentEntry.FileName)) //File in Latest
								{
									if (WhCopyUtils.FileExists(revertedFileName))
									{
										WhCopyUtils.FileSafeMove(revertedFileName, revertedFileName.Replace(feFullPathLatest, dataFolder));
									}
									WhCopyUtils.FileSafeMove(currentEntry.FileName, revertedFileName);
									// The sig name replaces the text after the last dot in
									// FileName with "csdsig". It is found beside the stored copy
									// and moved to revertedFileName + ".csdsig".
									if(WhCopyUtils.FileExists(currentEntry.FileName.Substring(0, currentEntry.FileName.LastIndexOf('.')) + ".csdsig"))
									{
										WhCopyUtils.FileSafeMove(currentEntry.FileName.Substring(0, currentEntry.FileName.LastIndexOf('.')) + ".csdsig", revertedFileName + ".csdsig");
									}
								}
								else if (WhCopyUtils.FileExists(currentEntry.FileName.Replace(feFullPathLatest, feFullPathHistory))) //File in History
								{
									if (WhCopyUtils.FileExists(revertedFileName))
									{
										WhCopyUtils.FileSafeMove(revertedFileName, revertedFileName.Replace(feFullPathLatest, dataFolder));
									}
									WhCopyUtils.FileSafeMove(currentEntry.FileName.Replace(feFullPathLatest, feFullPathHistory), revertedFileName);
									string feBackFilePath = currentEntry.FileName.Replace(feFullPathLatest, feFullPathHistory);
									feBackFilePath = feBackFilePath.Substring(0, feBackFilePath.LastIndexOf('.')) + ".csdsig";
									if (WhCopyUtils.FileExists(feBackFilePath))
									{
										WhCopyUtils.FileSafeMove(feBackFilePath, revertedFileName + ".csdsig");
									}
								}
								break;
							case Definitions.ConsistencyTrace.FODELTARENAME:
								// FODELTARENAME: five trailing "-" segments are cut from FileName
								// to get the live name. Example: "C:\L\doc.txt-1-2-3-4-5.dat"
								// gives "C:\L\doc.txt". The same example gives
								// "doc.txt-1-2-3-4-5.csdsig" and "doc.txt-1-2-3-4-5.dlt" as the
								// sig and delta names. A name with fewer than five "-" makes
								// Substring throw, and the entry fails.
								string feNewNameLatest = currentEntry.FileName.Substring(0, currentEntry.FileName.LastIndexOf('-'));
								feNewNameLatest = feNewNameLatest.Substring(0, feNewNameLatest.LastIndexOf('-'));
								feNewNameLatest = feNewNameLatest.Substring(0, feNewNameLatest.LastIndexOf('-'));
								feNewNameLatest = feNewNameLatest.Substring(0, feNewNameLatest.LastIndexOf('-'));
								feNewNameLatest = feNewNameLatest.Substring(0, feNewNameLatest.LastIndexOf('-'));
								string feBackCopySigString = feNewNameLatest + ".csdsig";
								string feFileNameToDelete = currentEntry.FileName;
								string feBackCopySigToDelete = currentEntry.FileName.Substring(0, currentEntry.FileName.LastIndexOf('.')) + ".csdsig";
								string feDeltaNameToDeleteLatest = currentEntry.FileName.Substring(0, currentEntry.FileName.LastIndexOf('.')) + ".dlt";
								string feFileNameToDeleteHist = feFileNameToDelete.Replace(feFullPathLatest, feFullPathHistory);
								string feBackCopySigToDeleteHist = feBackCopySigToDelete.Replace(feFullPathLatest, feFullPathHistory);
								string feDeltaNameToDeleteHist = feDeltaNameToDeleteLatest.Replace(feFullPathLatest, feFullPathHistory);
								// If a live file exists and any stored copy or delta for it
								// exists, the live file goes to dataFolder and its sig is removed,
								// leaving the live name free for the restore.
								if (WhCopyUtils.FileExists(feNewNameLatest)) //Rename happened in Latest File
								{
									if (WhCopyUtils.FileExists(feFileNameToDelete) || WhCopyUtils.FileExists(feFileNameToDeleteHist) || WhCopyUtils.FileExists(feDeltaNameToDeleteLatest) || WhCopyUtils.FileExists(feDeltaNameToDeleteHist))
									{
										//Before deleting check if you need to rename to a delta
										WhCopyUtils.FileSafeMove(feNewNameLatest, feNewNameLatest.Replace(feFullPathLatest, dataFolder));
										if (WhCopyUtils.FileExists(feBackCopySigString))
										{
											WhCopyUtils.FileDelete(feBackCopySigString);
										}
									}
								}
								//Now delete
								if (WhCopyUtils.FileExists(feFileNameToDelete))
								{
									WhCopyUtils.FileSafeMove(feFileNameToDelete, feNewNameLatest);
									if (WhCopyUtils.FileExists(feBackCopySigToDelete))
									{
										WhCopyUtils.FileSafeMove(feBackCopySigToDelete, feBackCopySigString);
									}
								}
								else if (WhCopyUtils.FileExists(feFileNameToDeleteHist))
								{
									WhCopyUtils.FileSafeMove(feFileNameToDeleteHist, feNewNameLatest);
									if (WhCopyUtils.FileExists(feBackCopySigToDeleteHist))
									{
										WhCopyUtils.FileSafeMove(feBackCopySigToDeleteHist, feBackCopySigString);
									}
								}
								else if (WhCopyUtils.FileExists(feDeltaNameToDeleteLatest))
								{
									string feRestoreDataFile = feNewNameLatest.Replace(feFullPathLatest, dataFolder);
									bool flag = false;
									List<string> errorList;
									if (Fenriro.Delta.Session.RestoreDeltaFile(feRestoreDataFile, feDeltaNameToDeleteLatest, feNewNameLatest, out errorList, out flag) != Fenriro.Delta.Result.NO_ERROR)
									{
										string errString = "";
										foreach (string excEntry in errorList)
										{
											errString = errString + excEntry + "\r\n";
										}
										throw new Exception("Cannot restore delta file " + feDeltaNameToDeleteLatest + ": " + errString);
									}
								}
								else if (WhCopyUtils.FileExists(feDeltaNameToDeleteHist))
								{
									string feRestoreDataFile = feNewNameLatest.Replace(feFullPathLatest, dataFolder);
									bool flag = false;
									List<string> errorList;
									if (Fenriro.Delta.Session.RestoreDeltaFile(feRestoreDataFile, feDeltaNameToDeleteHist, feNewNameLatest, out errorList, out flag) != Fenriro.Delta.Result.NO_ERROR)
									{
										string errString = "";
										foreach (string excEntry in errorList)
										{
											errString = errString + excEntry + "\r\n";
										}
										throw new Exception("Cannot restore delta file " + feDeltaNameToDeleteHist + ": " + errString);
									}
								}
								// After restoring, every stored copy, sig and delta is removed
								// from both Latest and History. The full copy that was restored
								// was already moved, so those names are usually gone by now.
								if (WhCopyUtils.FileExists(feFileNameToDelete))
								{
									WhCopyUtils.FileDelete(feFileNameToDelete);
								}
								if (WhCopyUtils.FileExists(feBackCopySigToDelete))
								{
									WhCopyUtils.FileDelete(feBackCopySigToDelete);
								}
								if (WhCopyUtils.FileExists(feDeltaNameToDeleteLatest))
								{
									WhCopyUtils.FileDelete(feDeltaNameToDeleteLatest);
								}
								if (WhCopyUtils.FileExists(feFileNameToDeleteHist))
								{
									WhCopyUtils.FileDelete(feFileNameToDeleteHist);
								}
								if (WhCopyUtils.FileExists(feBackCopySigToDeleteHist))
								{
									WhCopyUtils.FileDelete(feBackCopySigToDeleteHist);
								}
								if (WhCopyUtils.FileExists(feDeltaNameToDeleteHist))
								{
									WhCopyUtils.FileDelete(feDeltaNameToDeleteHist);
								}															
								break;
							// FOMKDIR: a created file is moved into dataFolder. A created
							// directory is moved to the same relative place under dataFolder. The
							// parent is created if missing; otherwise a previous copy at the
							// target is deleted first so the move does not collide.
							case Definitions.ConsistencyTrace.FOMKDIR:
								if (WhCopyUtils.FileExists(currentEntry.FileName)) // File has been stored in latest
								{
									WhCopyUtils.FileSafeMove(currentEntry.FileName, currentEntry.FileName.Replace(feFullPathLatest, dataFolder));
								}
								else if (WhCopyUtils.DirectoryExists(currentEntry.FileName))
								{
									string feFinalFinalPath = WhCopyUtils.RemoveFinalSlashFromPath(currentEntry.FileName.Replace(feFullPathLatest, dataFolder));
									if (!WhCopyUtils.DirectoryExists(WhCopyUtils.PathGetDirectoryName(feFinalFinalPath)))
									{
										WhCopyUtils.CreateDirectories(WhCopyUtils.PathGetDirectoryName(feFinalFinalPath));
									}
									else
									{
										if (WhCopyUtils.DirectoryExists(feFinalFinalPath))
										{
											WhCopyUtils.Win32DeleteDirectory(feFinalFinalPath);
										}
									}
									WhCopyUtils.MoveFile(WhCopyUtils.ConvertToUNC(currentEntry.FileName), WhCopyUtils.ConvertToUNC(feFinalFinalPath));
								}
								break;
							// FOMODIFY: the modified file is moved out to dataFolder. The sig
							// checked here is FileName with ".csdsig" appended, not with its
							// extension replaced as in the other cases.
							case Definitions.ConsistencyTrace.FOMODIFY:
								if (WhCopyUtils.FileExists(currentEntry.FileName)) //Add happened in Latest File
								{
									WhCopyUtils.FileSafeMove(currentEntry.FileName, currentEntry.FileName.Replace(feFullPathLatest, dataFolder));
								}
								if (WhCopyUtils.FileExists(currentEntry.FileName + ".csdsig")) //Remove sig file as backup
								{
									WhCopyUtils.FileDelete(currentEntry.FileName + ".csdsig");
								}
								break;
							// FOMOVE: same as FODELETE, but a file occupying the live name goes to
							// dataFolder under the timestamped name's mapped path, and no sig file
							// is moved.
							case Definitions.ConsistencyTrace.FOMOVE:
								string revertName = WhCopyUtils.RemoveTimeStamp(currentEntry.FileName);
								if (WhCopyUtils.FileExists(currentEntry.FileName)) //Move happened in Latest File
								{
									if (WhCopyUtils.FileExists(revertName)) //File was deleted
									{
										WhCopyUtils.FileSafeMove(revertName, currentEntry.FileName.Replace(feFullPathLatest, dataFolder));
									}
									WhCopyUtils.FileSafeMove(currentEntry.FileName, revertName);
								}
								else if (WhCopyUtils.FileExists(currentEntry.FileName.Replace(feFullPathLatest, feFullPathHistory))) //Move happened in History
								{
									if (WhCopyUtils.FileExists(revertName)) //File was deleted
									{
										WhCopyUtils.FileSafeMove(revertName, currentEntry.FileName.Replace(feFullPathLatest, dataFolder));
									}
									WhCopyUtils.FileSafeMove(currentEntry.FileName.Replace(feFullPathLatest, feFullPathHistory), revertName);
								}
								break;
							// FORMDIR: the directory is rebuilt from its History counterpart and
							// the files in it are recovered, both as of the entry's
							// PreviousSnapshotTime.
							case Definitions.ConsistencyTrace.FORMDIR:
								string finalPath = currentEntry.FileName.Replace(feFullPathLatest, feFullPathHistory);
								//File was deleted and we need to recover
								WhCopyUtils.RecoverDeletedDirectory(finalPath, currentEntry.FileName, currentEntry.PreviousSnapshotTime);
								//Recover all the files recursively
								WhCopyUtils.RecoverDeletedFromLatest(currentEntry.FileName, currentEntry.PreviousSnapshotTime);
								break;
							// FORENAME: the directory under its new name is copied into dataFolder
							// and deleted. Then the old name is recovered from History as of
							// PreviousSnapshotTime, the same way as in FORMDIR.
							case Definitions.ConsistencyTrace.FORENAME:
								//Rename happened
								if (WhCopyUtils.DirectoryExists(currentEntry.FileName))
								{
									string feMoveToOld = currentEntry.FileName.Replace(feFullPathLatest, dataFolder);
									//First move current to old folder;
									if (WhCopyUtils.DirectoryExists(feMoveToOld))
									{
										WhCopyUtils.Win32DeleteDirectory(feMoveToOld);
									}
									WhCopyUtils.Win32RawCopyDirectory(currentEntry.FileName, feMoveToOld);
									WhCopyUtils.Win32DeleteDirectory(currentEntry.FileName);
								}
								string finalPathOld = currentEntry.OldFileName.Replace(feFullPathLatest, feFullPathHistory);
								//Recover the old directory
								WhCopyUtils.RecoverDeletedDirectory(finalPathOld, currentEntry.OldFileName, currentEntry.PreviousSnapshotTime);
								// Now recover all the fails from the full path history
								WhCopyUtils.RecoverDeletedFromLatest(currentEntry.OldFileName, currentEntry.PreviousSnapshotTime);
								break;
						}
					}
					catch (Exception ex)
					{
						// Only the first failing entry is reported, with status 4208 and extra
						// diagnostics. Later failures are swallowed, but they still keep
						// foundError set, so the method returns false.
						if (foundError == false)
						{
							this.UpdateStatus(MessageSeverities.ERROR, MethodBase.GetCurrentMethod().Name, xTrace.ConsEntries[i].FileName + ", " + xTrace.ConsEntries[i].ChangeType.ToString(), Definitions.Status.NONE, 4208, ex);
							try
							{
								string fileNameToDelete = WhCopyUtils.RemoveTimeStamp(xTrace.ConsEntries[i].FileName);
								LOG(Verb.High, "CHANGE TYPE: " + xTrace.ConsEntries[i].ChangeType);
								LOG(Verb.High, "FILE NAME: " + xTrace.ConsEntries[i].FileName);
								LOG(Verb.High, "OLD FILENAME: " + xTrace.ConsEntries[i].OldFileName);
								LOG(Verb.High, WhCopyUtils.FileExists(xTrace.ConsEntries[i].FileName).ToString());
								LOG(Verb.High, WhCopyUtils.FileExists(fileNameToDelete).ToString());
							}
							catch (Exception e)
							{
								LOG(Verb.High, "EXCEPTION: " + e.Message + ", " + e.StackTrace);
							}
							foundError = true;
						}
					}
				}
			}
			if (foundError)
			{
				LOG(Verb.High, "Finished Revert with errors");
				return false;
			}
			LOG(Verb.High, "Finished Revert without errors");
			return true;
		}
		#endregion

		#region WORMWATCHERINIT
		/// <summary>
		/// Prepares each watcher in WormWatcherList: events off, subdirectories on, an empty Path,
		/// and all handlers attached. Watching starts only after code sets a Path and sets
		/// EnableRaisingEvents to true.
		/// </summary>
		void WormWatcherInit()
		{
			foreach (FileSystemWatcher wormWatcher in this.WormWatcherList)
			{
				wormWatcher.EnableRaisingEvents = false;
				wormWatcher.IncludeSubdirectories = true;
				wormWatcher.Path = "";
				wormWatcher.Renamed += new RenamedEventHandler(WormWatcher_Renamed);
				wormWatcher.Deleted += new FileSystemEventHandler(WormWatcher_GeneralChange);
				wormWatcher.Created += new FileSystemEventHandler(WormWatcher_GeneralChange);
				wormWatcher.Changed += new FileSystemEventHandler(WormWatcher_GeneralChange);
				wormWatcher.Error += new ErrorEventHandler(WormWatcher_Error);
			}
		}
		#endregion

		#region WORMWATCHER_ERROR
		/// <summary>
		/// Raises a WARNING status through StatusChangedEvent: code 7009 for an internal buffer
		/// overflow, 7008 for any other watcher error. TookCheckYet is then cleared so that a check
		/// runs again.
		/// </summary>
		void WormWatcher_Error(object sender, ErrorEventArgs e)
		{
			if (e.GetException().GetType() == typeof(InternalBufferOverflowException))
			{
				// The exact type is compared, so subclasses of InternalBufferOverflowException
				// fall through to the 7008 branch.
				OnStatusChangedEventArgs eventArgs = new OnStatusChangedEventArgs(MessageSeverities.WARNING, this.InternalModule.ModuleName, MethodBase.GetCurrentMethod().Name, null, true, 7009, null);
				StatusChangedEvent(this, eventArgs);
			}
			else
			{
				OnStatusChangedEventArgs eventArgs = new OnStatusChangedEventArgs(MessageSeverities.WARNING, this.InternalModule.ModuleName, MethodBase.GetCurrentMethod().Name, null, true, 7008, null);
				StatusChangedEvent(this, eventArgs);
			}
			// If there's an error e.g. system overload needs to do a quick check(which is scheduled)
			this.TookCheckYet = false;
		}
		#endregion

		#region WORMWATCHERSTOP
		/// <summary>
		/// Stops event raising on both watcher lists; null or empty lists are skipped. The watchers
		/// and their handlers stay attached, so setting EnableRaisingEvents again resumes them.
		/// TookCheckYet is cleared, as it is after a watcher error.
		/// </summary>
		void WormWatcherStop()
		{
			if(this.WormWatcherList != null && this.WormWatcherList.Count > 0)
			{
				foreach(FileSystemWatcher worm in this.WormWatcherList)
				{
					worm.EnableRaisingEvents = false;
				}
			}
			if (this.RenameWatchers != null && this.RenameWatchers.Count > 0)
			{
				foreach (FileSystemWatcher worm in this.RenameWatchers)
				{
					worm.EnableRaisingEvents = false;
				}
			}
			this.TookCheckYet = false;
		}
		#endregion
		#endregion
	}
}
