using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Principal;
using System.Threading;
using Fenriro.Common;
using static Fenriro.Common.Definitions;
using Fenriro.Common.Properties;

namespace Fenriro.SystemController
{
	public partial class SystemController : ISystemController
	{               
        #region Internal Functions and Event Helpers
        /// <summary>
        /// Checks whether the RESTORE button should be enabled or disabled
        /// </summary>
        /// <returns></returns>
        private bool AllowRestoreButton(string ModuleName)
        {
            //********************************************************************************
            //  ALLOW RESTORE CHECK
            //********************************************************************************
            //Check whether ALLOW_RESTORE is set in SCHEDULE.XML - show RESTORE button if true
            foreach (ScheduleSettings tSchedule in xMaster.ScheduleList)
            {
                // Any schedule entry for this module with AllowRestore false denies restore
                // outright. Otherwise restore still needs the configured drive to be connected,
                // checked below.
                if (tSchedule.ModuleName == ModuleName)
                {
                    if (tSchedule.AllowRestore == false)
                        return false;
                }
            }
            //********************************************************************************
            //  MIRROR OR DEVICE ID CHECK
            //********************************************************************************
            //If we have a USB drive configured (DeviceID is not null and set)
            //Check whether the connected drive matches the configured DeviceID
            //and that the correct path is used (DeviceUNC hasn't been tampered with)
            //You can't restore from a USB drive that hasn't been re-attached!
            foreach (LogicalDrive tDrive in LogicalDrives)
            {
                if (tDrive.VolumeSerialNumber != null)
                {
                    if (tDrive.VolumeSerialNumber == xMaster.DeviceID)
                    {
                        // A null or empty DeviceUNC accepts the drive on serial number alone;
                        // otherwise its UNC path must match, ignoring case.
                        if (
                            (xMaster.DeviceUNC == null) 
                            || 
                            (xMaster.DeviceUNC == "") 
                            || 
                            (String.Compare(Fenriro.Common.Hardware.Pathing.GetUNCPath(tDrive), xMaster.DeviceUNC, true) == 0)
                            )
                            return true;
                    }
                }
            }

            // Reached when no connected drive matches DeviceID, even if the schedule allows
            // restore.
            return false;
        }

        #endregion

        #region Remoting - Implement ISystemController Interface

        public bool IsChosenDriveConnected(out MessageEventArgs ReturnMessage)
        {
            ReturnMessage = null;
            // Only success of the lookup matters. The drive filled in is discarded, and
            // ReturnMessage comes from GetChosenDrive.
            LogicalDrive l_Drive = new LogicalDrive();
            if (GetChosenDrive(ref l_Drive, out ReturnMessage) == ReturnResult.Fail)
                return false;
            return true;
        }

        public void FireChosenDriveConnectedEvent(string DriveLetter)
        {
            // Any exception raised in this block, including during the invocation, is swallowed,
            // so the caller never sees it.
            try
            {
                if (chosenDriveConnected != null)
                {
                    LOG("Fire chosen drive connected: " + DriveLetter);
                    // Notify any subscribers that ChosenDriveConnected event has fired
                    chosenDriveConnected(this, new DriveEventArgs(DriveLetter));
                }
            }
            catch
            {
            }
        }

        public string ChosenDriveName()
        {
            return xMaster.DeviceName;
        }
        public int ChosenDriveSpace()
        {
            return xMaster.DeviceSpace;
        }


        #endregion

        #region Migration Methods

        public void MigrateDeleteSource(string Folder)
        {
            LOG("Received delete folder: " + Folder);
            // Delete uses its own codes: -3 queued, -6 while deleting, then -4 if the folder still
            // exists or -5 if it is gone. The abort and revert flags are not read, so a started
            // delete cannot be cancelled.
            MigrateProgress = -3;
            MigrateRevert = false;
            MigrateAbort = false;
            MigrateErrors = new List<string>();
            MigrateFileName = ""; 
            MigrateDrivesThread = new Thread(new ParameterizedThreadStart(MigrateDeleteThreadMethod));
            MigrateDrivesThread.Priority = ThreadPriority.BelowNormal;
            MigrateDrivesThread.IsBackground = false;
            LOG("Starting Thread");
            MigrateDrivesThread.Start(Folder);
        }

        private void MigrateDeleteThreadMethod(object _Folder)
        {
            string Folder = _Folder as string;
            MigrateProgress = -6;
            // The outcome is judged by whether the folder exists afterwards, not by the delete
            // call's result, so a partly removed folder reports -4.
            WhCopyUtilities.Win32DeleteDirectory(Folder);          
            //Check for failure of deletion
            if (Directory.Exists(Folder))
                MigrateProgress = -4;
            else
                MigrateProgress = -5;
           
        }

        public void MigrateDrive(string SourceFolder, string DestinationFolder)
        {
            LOG("Received migrate drive to " + DestinationFolder);
            //Set default progress to initializing
            MigrateProgress = -3;
            //Reset migration state
            MigrateReset();

            MigrateErrors = new List<string>();
           
            MigrateDrivesThread = new Thread(new ParameterizedThreadStart(MigrateDriveThreadMethod));
            MigrateDrivesThread.Priority = ThreadPriority.BelowNormal;
            // A foreground thread, so the process does not exit while the copy is running.
            MigrateDrivesThread.IsBackground = false;
            LOG("Starting Thread");
            // Index 0 is the source and index 1 the destination; MigrateDriveThreadMethod reads
            // them in that order.
            List<string> Parameters = new List<string>();
            Parameters.Add(SourceFolder);
            Parameters.Add(DestinationFolder);
            MigrateDrivesThread.Start(Parameters);
            //Check to see whether thread ran (may run insanely quickly)
            Thread.Sleep(500);
            // The worker sleeps 2000 ms before any work, so a thread already gone at 500 ms never
            // got going; that is reported as -4 after clearing state.
            if (!MigrateDrivesThread.IsAlive)
            {
                MigrateReset();
                MigrateProgress = -4;
            }
        }

        private void MigrateDriveThreadMethod(object _Parameters)
        {
            try
            {
                //Allow remote call to return before immediately doing work
                MigrateProgress = -1;
                // Progress stays -1 during this pause; MigrateDrive checks at 500 ms that the
                // thread is still alive.
                Thread.Sleep(2000);
                LOG("Started Migrate Drive Thread");
                List<string> Parameters = _Parameters as List<string>;
                string SourceFolder = Parameters[0];
                string DestinationFolder = Parameters[1];
                LOG("Source Path = " + SourceFolder);
                LOG("Destination Folder = " + DestinationFolder);
                // Exact, case-sensitive string comparison. Equal paths end the worker with -5 and
                // nothing copied.
                if (SourceFolder == DestinationFolder)
                {
                    LOG("Destination == Source.  Cancelling");
                    MigrateProgress = -5;
                    return;
                }

                //********************************************************************************
                //  BEGIN CALCULATE FILE COUNT
                //********************************************************************************
                LOG("Starting Filecount");
                // MigrateFileCount is built from SizeOfLatest, SizeOfHistory and folder sizes. It
                // must stay in the same units as what MigrateCurrentFile accumulates from
                // Win32GetFileSize, since progress is their ratio.
                MigrateFileCount = 0;
                List<string> MigratedModules = new List<string>();
                //Loop through modules
                foreach (XMLModule mod in xMaster.ModuleList)
                {
                    //Get module history
                    XMLResultsCollection rList; 
                    GetSnapshotList(out rList, mod.ModuleName, 1);
                    bool bFileCountFound = false;
                    if (rList.ResultsList.Count > 0)
                    {
                        // Walks the results from the end and takes the first Success found. A
                        // module with no results or no Success entry is measured from disk below
                        // instead.
                        for (int i = rList.ResultsList.Count - 1; i > -1; i--)
                        {
                            if (rList.ResultsList[i].SnapshotResult == Fenriro.Common.Definitions.OperationResults.Success) //Found last successful snapshot
                            {                               
                                bFileCountFound = true;
                                MigrateFileCount += rList.ResultsList[i].SizeOfLatest;
                                MigrateFileCount += rList.ResultsList[i].SizeOfHistory;
                                break;
                            } //End if snapshot found
                        } //End each results element in descending order
                    } //End ResultsList.Count

                    //if we didn't find an successful file counts for this module, we add the module's size to the migration count later
                    if (!bFileCountFound)
                    {
                        MigratedModules.Add(mod.ModuleName);
                    }               
                    //End loop of modules


                }
                // Only the top-level folders of SourceFolder are visited. A folder named after a
                // module that already has snapshot sizes is skipped so it is not counted twice.
                // Every other folder, whether a module without sizes or a non-module folder, is
                // measured from disk. Example: module A with 10 GB latest and 2 GB history, module
                // B with no Success, and folders A, B and MapData give a total of 12 GB + size of
                // B + size of MapData.
                string[] folderTocheck = Directory.GetDirectories(SourceFolder);
                foreach (string folderPath in folderTocheck)
                {
                    bool bModuleFound = false;
                    foreach (XMLModule mod in xMaster.ModuleList)
                    {
                        string ModuleFolderNameToCheck = folderPath.Substring(folderPath.LastIndexOf('\\') + 1);
                        if (mod.ModuleName == ModuleFolderNameToCheck)
                        {
                            if (MigratedModules.Contains(mod.ModuleName))
                            {
                                //If map exclude or nocount is configured, we don't get the size so we'll add it here
                                break;
                            }
                            else
                            {
                                bModuleFound = true;
                                break;
                            }
                        }
                        //Else we add the module folder size to the total e.g. MapData or MyCustomFolder
                    }
                    long folderSize = 0;
                    if (!bModuleFound)
                    {

                        MigrateFileCount += WhCopyUtilities.Win32GetDirectorySizeWithExceptions(folderPath, new List<XMLExclude>(), new List<string>(), ref folderSize);
                    }
                }

                LOG("Finished Filecount");
                LOG("FileCount = " + MigrateFileCount.ToString());

                //********************************************************************************
                //  END CALCULATE FILE COUNT
                //********************************************************************************


                ///Begin recursive migrate copy ////////

                //Set progress to running
                MigrateProgress = 0;
                //Set first check time to reset time left each time
                MigrateStart = DateTime.Now;
                LOG("Starting recursive copy");
                try
                {
                    MigrateCopyDirectory(SourceFolder, DestinationFolder);
                }
                catch (Exception e)
                {
                    LOG("Error encountered during file copy: " + e.Message + ", " + e.StackTrace);
                    MigrateErrors.Add("Error encountered during file copy: " + e.Message);
                }
                // The flags are not read during the file count. A cancel sent then makes
                // MigrateCopyDirectory return at once, and it is handled here.
                if (MigrateRevert || MigrateAbort)
                {
                    if (MigrateRevert)
                    {
                        LOG("Received revert");
                        MigrateProgress = -2;
                        if (Directory.Exists(DestinationFolder))
                        {
                            // Revert deletes the whole DestinationFolder, including anything that
                            // was in it before the migration started.
                            WhCopyUtilities.Win32DeleteDirectory(DestinationFolder);
                        }
                        //Set progress to error so thread is reset.
                        MigrateProgress = -4;
                    }
                    else if (MigrateAbort)
                    {
                        LOG("Received abort");
                        // Abort drops the collected errors, so an aborted run reports -4 with an
                        // empty error list; revert keeps its errors.
                        MigrateErrors.Clear();
                        MigrateProgress = -4;
                    }


                }//End if migrateRevert/Abort
                else
                {
                    // Any recorded error, even one failed delete of a stale file, makes the whole
                    // run end as -4.
                    if (MigrateErrors.Count > 0)
                    {
                        foreach (string p in MigrateErrors)
                        {
                            LOG("Migrate Error: " + p);
                        }
                        LOG("Migrate finished with errors");
                        MigrateProgress = -4;
                    }
                    else
                    {
                        LOG("Migrate finished successfully");
                        MigrateProgress = -5;
                    }

                }
                ///End recursive migrate copy ////////
            }
            catch (Exception e)
            {
                // Also reached by ThreadAbortException from MigrateReset, which the runtime raises
                // again after each catch.
                LOG("Error encountered during migration: " + e.Message + ", " + e.StackTrace);
                MigrateErrors.Add("Error encountered during migration: " + e.Message);
                MigrateProgress = -4;
            }
        }

        /// <summary>
        /// Recursively copies a folder's contents to specified destination.
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Destination"></param>
        private void MigrateCopyDirectory(string Source, string Destination)
        {
            // Mirrors Source onto Destination rather than just copying. New or changed files are
            // copied, and files and subfolders at Destination with no same-named match in Source
            // are deleted, so content already at Destination can be lost. A failure inside one
            // folder ends the work on that folder only: it is added to MigrateErrors, never
            // thrown, and the caller carries on with the next sibling. The abort and revert flags
            // are checked before each file and after each subfolder, so a file copy already
            // started runs to its end before a flag is seen.
            if (MigrateRevert || MigrateAbort)
                return;
            try
            {
                Source = WhCopyUtilities.AddFinalSlashToPath(Source);
                Destination = WhCopyUtilities.AddFinalSlashToPath(Destination);
                //Create Destination directory if it doesn't exist
                if (!WhCopyUtilities.CheckDirectory(Destination))
                {
                    MigrateErrors.Add("Cannot create directory: " + Destination);
                    return;
                }
                //Get list of each directory in source and destination
                bool bDestExists = false;
                List<string> SourceDirs = WhCopyUtilities.Win32GetDirectories(Source);
                List<string> SourceFiles = WhCopyUtilities.Win32GetFilePattern(Source, "*");
                List<string> DestDirs = null;
                List<string> DestFiles = null;
                // DestDirs and DestFiles stay null unless Destination exists; every later use sits
                // behind bDestExists.
                if (WhCopyUtilities.DirectoryExists(Destination))
                {
                    bDestExists = true;
                    DestDirs = WhCopyUtilities.Win32GetDirectories(Destination);
                    DestFiles = WhCopyUtilities.Win32GetFilePattern(Destination, "*");
                }

                //Copy or update each file using Win32 CopyFile via wrapper function
                if (bDestExists)
                {
                    foreach (string sSource in SourceFiles)
                    {
                        if (MigrateRevert || MigrateAbort)
                            return;
                        string sDestination = Destination + WhCopyUtilities.PathGetFileName(sSource);
                        //Check if file exists
                        if (!WhCopyUtilities.FileExists(sDestination))
                        {
                            MigrateFileName = sSource;
                            WhCopyUtilities.FileSafeCopy(sSource, sDestination, "");
                            MigrateCurrentFile += WhCopyUtilities.Win32GetFileSize(sSource);
                        }
                        else //File exists, check if we need to update by subtracting date modified, taking DST and tolerance into consideration
                        {
                            MigrateFileName = sSource;
                            bool date_is_different = false;
                            long sourceFileSize = 0;
                            long destinationFileSize = 0;
                            /* Get the date difference */
                            DateTime source_file_date = WhCopyUtilities.GetFileLastModTimeWrapper(sSource);
                            DateTime destination_file_date = WhCopyUtilities.GetFileLastModTimeWrapper(sDestination);
                            /* Take off milliseconds */
                            source_file_date = new DateTime(source_file_date.Year, source_file_date.Month, source_file_date.Day, source_file_date.Hour, source_file_date.Minute, source_file_date.Second);
                            destination_file_date = new DateTime(destination_file_date.Year, destination_file_date.Month, destination_file_date.Day, destination_file_date.Hour, destination_file_date.Minute, destination_file_date.Second);
                            // Both times are cut to whole seconds first. A gap of 2 s or less
                            // counts as up to date without looking at size.
                            double total_seconds = System.Math.Abs(source_file_date.Subtract(destination_file_date).TotalSeconds);

                            /* If it's more than a few seconds */
                            if (total_seconds > 2.0)
                            {
                                /* So, if the difference is more than 25 hours, it's possibly 25 hours difference as one could be DST and the other not
                                 * eg 2am Oct 30th with DST on and 2am Oct 29th with DST off. We just ignore the dates and replace the file.
                                 * else if it's within 25 hours, compare it's to the hour - to see if the time offset comes from DST
                                 */
                                if (total_seconds > ((3600 * 25) + 100)) { date_is_different = true; }
                                else
                                {
                                    // Gaps above 90100 s (25 h plus 100 s) always copy. Below
                                    // that, a gap within 2 s of a whole number of half hours is
                                    // treated as an offset, and only a size difference forces a
                                    // copy; any other gap copies. Example: 3601 s is 2.0006 half
                                    // hours, which rounds to 2 and leaves 1 s, so sizes decide.
                                    // 3605 s leaves 5 s, so the file is copied. Any multiple
                                    // qualifies, so an exact 5 h gap with equal sizes is also left
                                    // alone.
                                    bool time_zone_is_same = false;
                                    /* Convert seconds to half hours */
                                    double total_minutes = ((double)total_seconds / 1800);
                                    /* round to the nearest whole half hour */
                                    int rounded_total_minutes = (int)System.Math.Round(total_minutes, 0);
                                    /* subtract whole half hours from total to get remainder in seconds */
                                    double remainder_seconds = (total_seconds - (rounded_total_minutes * 1800));
                                    /* If within two seconds of a whole half hour */
                                    if (System.Math.Abs(remainder_seconds) <= 2.0)
                                    {
                                        time_zone_is_same = true;
                                    }
                                    if (time_zone_is_same)
                                    {
                                        sourceFileSize = WhCopyUtilities.Win32GetFileSize(sSource);
                                        destinationFileSize = WhCopyUtilities.Win32GetFileSize(sDestination);
                                        if (sourceFileSize != destinationFileSize)
                                        {
                                            date_is_different = true;
                                        }
                                    }
                                    else
                                    {
                                        date_is_different = true;
                                    }
                                }
                            }
                            // sourceFileSize is still 0 unless the half-hour branch read it, hence
                            // the fallback reads below. A truly empty file is just read again and
                            // adds 0.
                            if (date_is_different)
                            {
                                WhCopyUtilities.FileSafeCopy(sSource, sDestination, "");
                                //If file size retrieval is not 0, add it.  If error, add current file size
                                if (sourceFileSize == 0)
                                {
                                    MigrateCurrentFile += WhCopyUtilities.Win32GetFileSize(sSource);
                                }
                                else
                                {
                                    MigrateCurrentFile += sourceFileSize;
                                }
                            }
                            else //File up to date, just add to migratecurrentfile
                            {
                                if (sourceFileSize == 0)
                                {
                                    MigrateCurrentFile += WhCopyUtilities.Win32GetFileSize(sSource);
                                }
                                else
                                {
                                    MigrateCurrentFile += sourceFileSize;
                                }
                            }
                            //Done with checking file, remove destfile from a list of destfiles so we can see which dest files don't exist
                            bool bDestFileFound = false;
                            // DestFiles is trimmed to the entries left after matching. The match
                            // is an exact string compare, so it relies on Win32GetFilePattern
                            // returning entries in the same form as Destination plus file name.
                            // The deletion pass re-checks Source anyway, so a missed match only
                            // costs an extra lookup.
                            int iDestFileCount = 0;
                            foreach (string xDestFile in DestFiles)
                            {
                                if (sDestination == xDestFile)
                                {
                                    bDestFileFound = true;
                                    break;
                                }
                                iDestFileCount++;
                            }
                            if (bDestFileFound)
                                DestFiles.RemoveAt(iDestFileCount);

                        }//End file exists
                    }//End each file
                }//End destination exists

                else // Destination doesn't exist, no need for update date checks
                {
                    foreach (string sSource in SourceFiles)
                    {
                        if (MigrateRevert || MigrateAbort)
                            return;
                        string sDestination = Destination + WhCopyUtilities.PathGetFileName(sSource);
                        MigrateFileName = sSource;
                        WhCopyUtilities.FileSafeCopy(sSource, sDestination, "");
                        MigrateCurrentFile += WhCopyUtilities.Win32GetFileSize(sSource);
                    }

                }//End Destination doesn't exist
                //Recursive step Source Directories.  Destination directories will be created at start of next step
                foreach (string sSourceDir in SourceDirs)
                {
                    //Skip "." and ".." directories
                    if (sSourceDir != "." && sSourceDir != "..")
                    {

                        // Subfolders are handled before the stale-entry pass below. DestDirs was
                        // listed before this loop, so folders the recursion creates are never
                        // candidates for deletion.
                        MigrateCopyDirectory(sSourceDir, Destination + WhCopyUtilities.PathGetFileName(sSourceDir));
                        if (MigrateRevert || MigrateAbort)
                            return;
                    }
                }

                //if destination existed, go through additional list and delete objects that are not synchronized with source (still exist on dest)
                if (bDestExists)
                {
                    foreach (string sDestDir in DestDirs)
                    {
                        if (MigrateRevert || MigrateAbort)
                            return;
                        //Check if remains in Destination (it doesn't exist in source) and if so, delete the destination directory and contents
                        if (!WhCopyUtilities.DirectoryExists(Source + WhCopyUtilities.PathGetFileName(sDestDir)))
                        {
                            if (WhCopyUtilities.Win32DeleteDirectory(sDestDir) == Fenriro.Common.Definitions.ReturnResult.Fail)
                            {
                                MigrateErrors.Add(DateTime.Now.ToString() + ":  Cannot delete directory: " + sDestDir);
                            }
                        }
                    }
                    foreach (string sDestFile in DestFiles)
                    {
                        if (MigrateRevert || MigrateAbort)
                            return;
                        // A destination file is kept only when a file with the same name exists in
                        // Source.
                        if (!WhCopyUtilities.FileExists(Source + WhCopyUtilities.PathGetFileName(sDestFile)))
                        {
                            try
                            {
                                WhCopyUtilities.FileDelete(sDestFile);
                            }
                            catch (Exception e)
                            {
                                MigrateErrors.Add(DateTime.Now.ToString() + ":  Cannot delete file: " + sDestFile + ": " + e.Message);
                            }
                        }

                    }
                }

            }//End try
            catch (Exception e)
            {
                MigrateErrors.Add("Error encountered when processing directory " + Source + ". " + e.Message);
            }
        }
        public int MigrateGetProgress(out TimeSpan TimeLeft)
        {
            TimeLeft = TimeSpan.MinValue;

            // Codes used in this file: -3 initializing or idle, -1 worker started, 0 copying, -2
            // reverting, -6 deleting, -4 ended with errors, abort or revert, and -5 ended without
            // errors (also when source equals destination). With no thread only -4 and -5 are
            // kept; anything else reads as -3, so a finished result can still be read after the
            // worker is gone.
            if (MigrateDrivesThread == null)
            {
                if (MigrateProgress != -4 && MigrateProgress != -5)
                    MigrateProgress = -3;
                return MigrateProgress;
            }

            //Reset state if thread is not alive
            if (MigrateDrivesThread.IsAlive == false)
            {
                // MigrateReset leaves MigrateProgress and MigrateErrors alone. The worker's last
                // code is returned here, and the null branch keeps it on later calls.
                MigrateReset();
                return MigrateProgress;
            }
                

            //Running - calculate progress
            if (MigrateProgress == 0)
            {               
                // Progress is MigrateCurrentFile over MigrateFileCount as a whole percent, e.g.
                // 7.5 GB of 30 GB gives 25. Time left is a straight-line estimate: 25 after 10 min
                // gives 10 min × 75 / 25 = 30 min left. A new estimate is made only when more than
                // 10 s have passed since the last one and the percent has moved, staying within
                // 1..100.
                try
                {
                    //Calculate
                    int iProgress = (int)Math.Round((((double)MigrateCurrentFile / (double)MigrateFileCount) * 100));

                    //Calculate time remaining.  
                    if (MigrateStart != DateTime.MinValue)
                    {
                        //Only update if time since last check has passed 10 seconds
                        //Also only update if progress has changed
                        if ((DateTime.Now.Subtract(MigrateLastCheck) > TimeSpan.FromSeconds(10)) && (iProgress > 0) && (iProgress <= 100) &&( iProgress != MigrateLastProgress))
                        {                          
                            //How long since start
                            TimeSpan OnGoing = DateTime.Now.Subtract(MigrateStart);

                            //Find out how long in total I'd have to wait for the remainder to complete
                            long lRemaining = (long)(OnGoing.Ticks * ((100d - iProgress) / iProgress));

                            //Calculate time it's going to take us
                            TimeLeft = TimeSpan.FromTicks(lRemaining);

                            //Set last check
                            MigrateLastCheck = DateTime.Now;
                            MigrateLastProgress = iProgress;
                            MigrateLastTimeLeft = DateTime.Now;
                            MigrateTimeLeft = TimeLeft;
                        }
                        else //Else take percentage of last timeleft
                        {
                            // Between estimates the last one counts down by wall-clock time: 30
                            // min estimated, then 2 min later 28 min is returned. Once elapsed
                            // time reaches the estimate, TimeLeft stays TimeSpan.MinValue. Before
                            // any estimate MigrateTimeLeft is TimeSpan.MinValue, which no elapsed
                            // time is below, so MinValue is returned then too.
                            if (DateTime.Now.Subtract(MigrateLastTimeLeft) < MigrateTimeLeft)
                            {
                                MigrateTimeLeft = MigrateTimeLeft - (DateTime.Now.Subtract(MigrateLastTimeLeft));
                                MigrateLastTimeLeft = DateTime.Now;
                                TimeLeft = MigrateTimeLeft;
                            }
                        }

                    }

                    //Return
                    return iProgress;


                }
                catch
                {
                    // Any failure in the calculation falls back to the last percent that produced
                    // an estimate, or -1 if none has yet.
                    return MigrateLastProgress;
                }

            }


            return MigrateProgress;
        }

        /// <summary>
        /// Cancels the migration operation.
        /// </summary>
        public void MigrateCancel(bool DeleteDest)
        {
            try
            {
                // DeleteDest true requests a revert, which removes the destination; false requests
                // an abort, which leaves the destination as copied so far. The worker sees the
                // flag at its next check, between files or after a subfolder.
                LOG("Received Migrate Cancel Request: DeleteDest = " + DeleteDest.ToString());
                //Set flags
                if (!DeleteDest)
                    MigrateAbort = true;
                else
                    MigrateRevert = true;
            }
            catch (Exception e)
            {
                LOG("Maintenance Cancel Exception: " + e.Message + ", " + e.StackTrace);
            }
        }

        public void MigrateReset()
        {
            try
            {
                if (MigrateDrivesThread != null)
                {
                    // Abort raises ThreadAbortException in the worker. In the migrate worker its
                    // catch blocks still run, adding to MigrateErrors and setting MigrateProgress
                    // to -4, before the thread ends.
                    MigrateDrivesThread.Abort();
                }
            }
            catch
            {
                //Do Nothing
            }
            MigrateDrivesThread = null;
            MigrateRevert = false;
            MigrateAbort = false;
            MigrateCurrentFile = 0;
            MigrateFileName = "";
            MigrateStart = DateTime.MinValue;
            MigrateLastCheck = DateTime.MinValue;
            MigrateLastTimeLeft = DateTime.MinValue;
            MigrateTimeLeft = TimeSpan.MinValue;
            // -1 differs from any real percent, so the first computed value always counts as
            // changed. MigrateLastCheck at MinValue lets the first estimate be made without the 10
            // s wait.
            MigrateLastProgress = -1;
        }

        public List<string> MigrateGetErrors()
        {
            return MigrateErrors;
        }

        public string MigrateGetCurrentFile()
        {
            return MigrateFileName;
        }
        #endregion

        #region Sync to Mirror & Redundancy

        /// <summary>
        /// Writes the mirror settings to NewMaster and submits them. Target priority: a non-empty
        /// UNCBackupPath, then a network drive's resolved UNC path, then the drive's
        /// VolumeSerialNumber. With neither path nor drive, all target fields are cleared. Every
        /// module Action in xMaster is set to None first. Returns Fail when CheckModuleLogic
        /// rejects the call or Submit returns true.
        /// </summary>
        public ReturnResult ModifyRedundancyDetails(string CustomRootPath, LogicalDrive LogicalDrive, string UNCBackupPath, int FrequencyHour, int FrequencyMinute, int FrequencyRetry, out MessageEventArgs ReturnMessage)
        {
            //******************************************************************
            // LOG METHOD CALL
            //******************************************************************
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name);


            ReturnMessage = null;

            //Tells the backup engine to update it's XML copy of the master
            //Returns NULL if the sent object is not compatible with the engine
            int module_error_occured = -1;
            if (CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, null, out module_error_occured) == false)
            {
                ReturnMessage = new MessageEventArgs(module_error_occured, new ModuleErrorStruct("", 0)
                , "", "", MessageSeverity.Error);
                return ReturnResult.Fail;
            }

            //Replace rule fields with incoming, ignore UNC and Perform Immediately
            NewMaster.rDestinationFolder = CustomRootPath;
            NewMaster.rFrequencyHour = FrequencyHour;
            NewMaster.rFrequencyMinute = FrequencyMinute;
            NewMaster.rFrequencyRetry = FrequencyRetry;

            //If UNC is specified, override with that, else fill
            if (UNCBackupPath != null && UNCBackupPath != "")
            {
                NewMaster.rUNCPath = UNCBackupPath;
                NewMaster.rDeviceName = UNCBackupPath;
                NewMaster.rDeviceUNC = "";
                NewMaster.rDeviceID = "";
            }
            else if (LogicalDrive != null)
            {
                if (LogicalDrive.DriveTypeID == DriveTypes.Network)
                {
                    //Check if it has a UNC path.  We don't save physical device IDs for network drives as they can be random
                    NewMaster.rDeviceUNC = Fenriro.Common.Hardware.Pathing.GetUNCPath(LogicalDrive);
                    if (NewMaster.rDeviceUNC != null && NewMaster.rDeviceUNC != "")
                    {
                        NewMaster.rUNCPath = NewMaster.rDeviceUNC;
                        NewMaster.rDeviceName = NewMaster.rDeviceUNC;
                        // rDeviceUNC only held the lookup result; every branch leaves it empty.
                        NewMaster.rDeviceUNC = "";
                        NewMaster.rDeviceID = "";
                    }
                    else
                    {
                        NewMaster.rDeviceUNC = "";
                        NewMaster.rUNCPath = "";
                        NewMaster.rDeviceID = LogicalDrive.VolumeSerialNumber;
                        // Display name is "<DeviceID> <VolumeName> (<DriveType>)".
                        NewMaster.rDeviceName = LogicalDrive.DeviceID + " " + LogicalDrive.VolumeName + " (" + LogicalDrive.DriveType + ")";
                    }
                }
                else
                {
                    //Some other device - save only device ID
                    NewMaster.rDeviceUNC = "";
                    NewMaster.rUNCPath = "";
                    NewMaster.rDeviceID = LogicalDrive.VolumeSerialNumber;
                    NewMaster.rDeviceName = LogicalDrive.DeviceID + " " + LogicalDrive.VolumeName + " (" + LogicalDrive.DriveType + ")";
                }
            }
            else
            {
                NewMaster.rDeviceID = "";
                NewMaster.rDeviceName = "";
                NewMaster.rDeviceUNC = "";
                NewMaster.rUNCPath = "";

            }
            //Set Module Actions to None so that the file can be updated by this module
            lock (ModuleListLock)
            {
                for (int i = 0; i < xMaster.ModuleList.Count; i++)
                {
                    xMaster.ModuleList[i].Action = Fenriro.Common.Definitions.ModuleActions.None;
                }
            }

            //Send file to backup service
            if (Submit(Fenriro.Common.Definitions.Timeouts.FastProcessing, out ReturnMessage))
                return ReturnResult.Fail;
            else
                return (ReturnResult.Success);
        }

        /// <summary>
        /// Changes only the three frequency fields; target settings in NewMaster are left as they
        /// are. Fail rules match ModifyRedundancyDetails.
        /// </summary>
        public ReturnResult ModifyRedundancyFrequency(int FrequencyHour, int FrequencyMinute, int FrequencyRetry, out MessageEventArgs ReturnMessage)
        {
            //******************************************************************
            // LOG METHOD CALL
            //******************************************************************
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            ReturnMessage = null;

            //Tells the backup engine to update it's XML copy of the master
            //Returns NULL if the sent object is not compatible with the engine
            int module_error_occured = -1;
            if (CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, null, out module_error_occured) == false)
            {
                ReturnMessage = new MessageEventArgs(module_error_occured, new ModuleErrorStruct("", 0)
                , "", "", MessageSeverity.Error);
                return ReturnResult.Fail;
            }

            //Replace rule fields with incoming
            NewMaster.rFrequencyHour = FrequencyHour;
            NewMaster.rFrequencyMinute = FrequencyMinute;
            NewMaster.rFrequencyRetry = FrequencyRetry;

            //Set Module Actions to None so that the file can be updated by this module
            lock (ModuleListLock)
            {
                for (int i = 0; i < xMaster.ModuleList.Count; i++)
                {
                    xMaster.ModuleList[i].Action = Fenriro.Common.Definitions.ModuleActions.None;
                }
            }

            //Send file to backup service
            if (Submit(Fenriro.Common.Definitions.Timeouts.FastProcessing, out ReturnMessage))
                return ReturnResult.Fail;
            else
                return (ReturnResult.Success);
        }
        public ReturnResult SyncToMirrorDrive(out MessageEventArgs ReturnMessage)
        {
            //******************************************************************
            // LOG METHOD CALL
            //******************************************************************
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            ReturnMessage = null;

            //Tells the backup engine to update it's XML copy of the master
            //Returns NULL if the sent object is not compatible with the engine
            int module_error_occured = -1;
            if (CheckModuleLogic(System.Reflection.MethodBase.GetCurrentMethod().Name, null, out module_error_occured) == false)
            {
                ReturnMessage = new MessageEventArgs(module_error_occured, new ModuleErrorStruct("", 0)
                , "", "", MessageSeverity.Error);
                return ReturnResult.Fail;
            }
            // Success means the action was sent, not that the sync has finished.
            SendActionToEngine(RemotingAction.SyncRedundancy);
            return ReturnResult.Success;
        }
        public ReturnResult AbortSyncToMirrorDrive(out MessageEventArgs ReturnMessage)
        {
            //******************************************************************
            // LOG METHOD CALL
            //******************************************************************
            LOG("RECEIVED REQUEST: " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            ReturnMessage = null;
            // Unlike the start request there is no CheckModuleLogic gate, so this always returns
            // Success.
            SendActionToEngine(RemotingAction.StopSyncRedundancy);
            return ReturnResult.Success;
        }

        /// <summary>
        /// Reads &lt;master path&gt;\&lt;MIRROR_DATA&gt;\&lt;MIRROR_ERRORS&gt;, one error per line.
        /// It never throws: a missing file or any failure gives an empty list or the lines read so
        /// far.
        /// </summary>
        public List<string> SyncGetErrors()
        {
            List<string> tErrors = new List<string>();
            try
            {
                //Retrieve path
                string Path = WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath())
                    + FileNames.Default.MIRROR_DATA +
                "\\";

                Path += FileNames.Default.MIRROR_ERRORS;

                if (File.Exists(Path))
                {
                    TextReader reader = new StreamReader(Path);
                    try
                    {
                        // An empty first line means no errors, even if later lines have text.
                        // After a non-empty first line, blank lines are kept as entries.
                        string firstLine = reader.ReadLine();
                        if (firstLine == null || firstLine == "")
                            return tErrors;
                        do
                        {
                            tErrors.Add(firstLine);
                            firstLine = reader.ReadLine();
                        } while (firstLine != null);
                        return tErrors;
                    }
                    catch (Exception e)
                    {
                        LOG("Exception when reading Errors File for Sync to Mirror: " + e.Message + ", " + e.StackTrace);
                        return tErrors; //Return default
                    }
                    finally
                    {
                        reader.Close();
                    }
                }

                return tErrors;
            }
            catch (Exception e)
            {
                LOG("Exception when reading Errors File for Sync to Mirror: " + e.Message + ", " + e.StackTrace);
                return tErrors; //Return default
            }
        }

        public DateTime SyncGetLastSuccess(out string Destination)
        {
            Destination = "";
            string firstLine = "";
            try
            {
                //Retrieve path
                string Path = WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath())
                    + FileNames.Default.MIRROR_DATA +
                "\\";

                Path += FileNames.Default.MIRROR_LAST;

                if (File.Exists(Path))
                {
                    System.IO.StreamReader objReader = null;
                    try
                    {
                        objReader = System.IO.File.OpenText(Path);
                        string sLine = "";
                        while (sLine != null)
                        {
                            sLine = objReader.ReadLine();
                            if (sLine != null)
                            {
                                // Only the first line is used, even when it is empty, which yields
                                // MinValue.
                                firstLine = sLine;
                                break;
                            }

                        }


                    }
                    finally
                    {
                        // objReader is null when OpenText failed. This inner catch absorbs the
                        // resulting NullReferenceException, and the open error then reaches the
                        // outer catch.
                        try
                        {
                            objReader.Close();
                            objReader.Dispose();
                            objReader = null;
                        }
                        catch
                        {
                            //do nothing
                        }
                    }


                    if (firstLine != "")
                    {
                        // Expected layout: yyyy-MM-dd HH-mm-ss, then '>', then the destination. A
                        // line without '>' fails on lineElements[1], so MinValue is returned and
                        // Destination stays empty. Any '>' inside the destination cuts it short.
                        string[] lineElements = firstLine.Split(new char[] { '>' });
                        try
                        {
                            DateTime returnTime =
                            DateTime.ParseExact(lineElements[0], "yyyy-MM-dd HH-mm-ss",
                                                System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
                            Destination = lineElements[1];
                            return returnTime;
                        }
                        catch(Exception ex)
                        {
                            LOG("Exception when reading Success File for Sync to Mirror: " + ex.Message + ", " + ex.StackTrace);
                            return DateTime.MinValue; //Return default
                        }
                    }
                
                    return DateTime.MinValue; //Return Default
                }

                return DateTime.MinValue; //Return Default
            }
            catch (Exception e)
            {
                LOG("Exception when reading Success File for Sync to Mirror: " + e.Message + ", " + e.StackTrace);
                return DateTime.MinValue; //Return default
            }
        }

        
        #endregion

        #region Install Details

        /// <summary>
        /// Builds an ID from the current user's SID: the digit sum of the elements from index 3 up
        /// to the last but one, then the last element, then a random number 0..999, joined with no
        /// separators. Example with made-up SID S-1-5-21-11-22-33-1001: "21112233" sums to 15,
        /// giving "15" + "1001" + e.g. "42" = "15100142".
        /// </summary>
        private string GetUniqueUserID()
        {
            //
            // Returns the name and the Security Identifier of the current User.
            //
            System.Security.Principal.WindowsIdentity l_user_id = WindowsIdentity.GetCurrent();
            // Mono has no SIDs (User throws); there the Unix user's SID form S-1-22-1-<uid> is
            // used, with the uid that Mono gives as the token.
            string l_user_sid = Environment.OSVersion.Platform == PlatformID.Unix ? "S-1-22-1-" + l_user_id.Token.ToString() : l_user_id.User.ToString();
            try
            {
                //
                // Splits the name based on - and puts each element in a string array.
                //
                string[] l_user_sid_elements = l_user_sid.Split(new char[] { '-' });
                //
                // Select the last element, which is a semi-unique computerID. There are semi-unique as the first 3 elements
                // will be a generic number determined by the operating system.
                //
                string l_session_id = l_user_sid_elements[l_user_sid_elements.Length - 1];
                //
                // Creates a new variable to hold the next two elements.
                //
                string l_user_id_number = "";
                //
                // Stores the value of the original variable from element position 3 to the second last element
                // in the new variable.
                //
                for (int i = 3; i < l_user_sid_elements.Length - 1; i++)
                {
                    l_user_id_number += l_user_sid_elements[i];
                }
                //
                // Gets the value of the current users unique name.
                //
                int l_user_id_number_l = 0;
                
                for (int i = 0; i < l_user_id_number.Length; i++)
                {
                    // byte.Parse on one character; a non-digit throws and drops to the catch.
                    l_user_id_number_l += byte.Parse(l_user_id_number.Substring(i,1));
                }
                //Generate a random number
                Random rRandom = new Random();
                // Because of this part, repeated calls for the same user usually give different
                // values.
                int iRandomNumber = rRandom.Next(1000);
                //Prefix user's unique number with user unique number
                string session_id_with_user_id = l_user_id_number_l.ToString() + l_session_id + iRandomNumber.ToString();
                return session_id_with_user_id;
            }
            catch
            {
                // Fallback is the full SID string, with no random part.
                return l_user_sid;
            }


        }

        public string GetProcessName()
        {
            return xMaster.ProcessName;
        }
        public string GetProcessID()
        {
            return xMaster.ProcessID;
        }
        public string GetUNCPath()
        {
            if (xMaster.UNCBackupPath != null)
                return xMaster.UNCBackupPath;
            else
                return "";
        }
        public string GetDestinationFolder()
        {
            return xMaster.DestinationFolder;
        }

        public string GetMirrorDetails(out string CustomRoot, out int FrequencyHour, out int FrequencyMinute, out int FrequencyRetry)
        {
            CustomRoot = xMaster.rDestinationFolder;
            FrequencyHour = xMaster.rFrequencyHour;
            FrequencyMinute = xMaster.rFrequencyMinute;
            FrequencyRetry = xMaster.rFrequencyRetry;

            return xMaster.rDeviceName;

        }

        public ReturnResult GetRedundantDrive(out LogicalDrive rDrive)
        {
            //Check mirror drive first 
            if (!XMLFileUtilities.GetRedundantDrive(ref xMaster, out rDrive))
                return ReturnResult.Fail;
            else
                return ReturnResult.Success;            
        }



        public string GetRedundantDriveDescription()
        {
            return xMaster.rDeviceName;
        }



        public string GetRedundantUNCPath()
        {
            if (xMaster.rUNCPath != null)
                return xMaster.rUNCPath;
            else
                return "";
        }

        public void GenerateNewUserData(out string ProcessID, out string ProcessName)
        {
            // A fresh ProcessID on each call, since GetUniqueUserID adds a random number.
            ProcessID = GetUniqueUserID();
            ProcessName = WindowsIdentity.GetCurrent().Name;
        }


        #endregion
    }
}
