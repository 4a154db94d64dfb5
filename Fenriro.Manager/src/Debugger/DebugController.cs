/*
 * Drives backups and restores from instruction files dropped into a DEBUGINSTRUCTIONS folder under
 * the master path, and reports their outcome in a response file beside them. Start builds the
 * three paths, switches every module to manual-only, non-persistent permissions, starts a
 * ten-second WinForms timer and subscribes to SystemController events. Each tick renames
 * DEBUGSCRIPT.dat to a _PROCESSED copy, reads its STARTBAK and STARTRESTORE lines and starts the
 * matching snapshot or restore. Finish events, and starts that fail at once, append lines through
 * SubmitResponse, so every path depends on Start having filled the static fields first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.UICommon;

namespace Fenriro.Manager.Debugger
{
    public static class DebugController
    {
        /// <summary>
        /// Empty until Start runs; the tick handler and SubmitResponse build their file operations
        /// from these three paths.
        /// </summary>
        private static string debugFolderPath = "";
        private static string debugFilePath = "";
        private static string debugResponseFilePath = "";
        /// <summary>
        /// Created only when Start finds the debug folder, so ticks never happen outside debug
        /// mode.
        /// </summary>
        private static System.Windows.Forms.Timer pollTimer;

        /// <summary>
        /// Returns true only when the folder exists and all setup steps finished; a missing folder
        /// or any exception gives false, and the exception message is logged.
        /// </summary>
        public static bool Start()
        {
            try
            {
                MessageEventArgs mea = null;

                //see if we're in debug mode
                debugFolderPath = XMLMasterFile.GetMasterPath() + @"\DEBUGINSTRUCTIONS";
                debugFilePath = XMLMasterFile.GetMasterPath() + @"\DEBUGINSTRUCTIONS\DEBUGSCRIPT.dat";
                debugResponseFilePath = XMLMasterFile.GetMasterPath() + @"\DEBUGINSTRUCTIONS\DEBUGSCRIPT_RESPONSE.dat";

                // Only DEBUGINSTRUCTIONS is checked here, whereas IsDebugMode also requires
                // TESTHARNESS.
                if (Directory.Exists(debugFolderPath))
                {
                    foreach (XMLModule mod in SystemController.SystemController.Instance.GetModuleList())
                    {
                        // Automatic runs are turned off while manual runs and restores stay
                        // allowed for each module; the returned message in mea is not checked, so
                        // a failed update does not stop Start.
                        ScheduleSettings ss = new ScheduleSettings();
                        ss.AllowAuto=false;
                        ss.AllowManual=true;
                        ss.AllowRestore=true;
                        ss.Persistent=false;
                        ss.ModuleName=mod.ModuleName;
                        SystemController.SystemController.Instance.UpdatePermissions(ss, out mea);
                    }

                    //start polling for instructions
                    pollTimer = new System.Windows.Forms.Timer();
                    // 10000 ms, so instructions are picked up at most about ten seconds after the
                    // file appears.
                    pollTimer.Interval = 10000;
                    pollTimer.Tick += new EventHandler(pollTimer_Tick);
                    pollTimer.Enabled = true;
                    RegisterSystemControllerEventHandlers();

                    return true;
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot start Debug Controller: " + ex.Message);
                //ignore: we're probably not in a unattended environment
                return false;
            }

            return false;
        }

        /// <summary>
        /// Reads the disk on every call and needs both folders; it does not depend on Start having
        /// run.
        /// </summary>
        public static bool IsDebugMode()
        {
            if (Directory.Exists(XMLMasterFile.GetMasterPath() + @"\DEBUGINSTRUCTIONS")
                &&
                Directory.Exists(XMLMasterFile.GetMasterPath() + @"\TESTHARNESS"))
            {
                return true;
            }

            return false;
        }

        #region SYSTEMCONTROLLER EVENTS
        /// <summary>
        /// Backup and restore progress events reach UpdateProgress but write nothing; only the
        /// finished events produce response lines, and the revert handler is empty.
        /// </summary>
        private static void RegisterSystemControllerEventHandlers()
        {

            SystemController.SystemController.Instance.SnapshotProgressChanged += new ProgressEventHandler(Instance_SnapshotProgressChanged);
            SystemController.SystemController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_SnapshotFinished);
            SystemController.SystemController.Instance.SnapshotFinishedWithErrors += new ModuleEventHandler(Instance_SnapshotFinishedWithErrors);
            SystemController.SystemController.Instance.FinishedRevert += new ModuleEventHandler(Instance_FinishedRevert);
            SystemController.SystemController.Instance.FinishedRestore += new ModuleEventHandler(Instance_FinishedRestore);
            SystemController.SystemController.Instance.FinishedRestoreWithErrors += new ModuleEventHandler(Instance_FinishedRestoreWithErrors);
            SystemController.SystemController.Instance.RestoreProgressChanged += new ProgressEventHandler(Instance_RestoreProgressChanged);
        }

        private static void Instance_SnapshotProgressChanged(object sender, ProgressEventArgs e)
        {
            try
            {
                int pb = 0;

                // Progress is shifted down by one and clamped at zero before scaling: Progress 1
                // of Total 4 gives 0%, Progress 3 of 4 gives 2/4, which is 50%.
                long progress = e.Progress - 1;
                if (progress < 0)
                {
                    progress = 0;
                }

                int p = (int)Math.Round(((double)progress / (double)e.Total) * 100, 0);

                // Any result outside 0 to 100 is reported as 0 instead of being clamped to the
                // nearest bound.
                if ((p >= 0) && (p <= 100))
                {
                    pb = p;
                }
                else
                {
                    pb = 0;
                }

                UpdateProgress(e.ModuleName, "BACKUP", pb, 0);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: " + ex.Message);
            }
        }

        private static void Instance_SnapshotFinished(object sender, string ModuleName)
        {
            // Error code 0 marks a clean finish; the WithErrors variant passes 1 with the same
            // operation name.
            UpdateProgress(ModuleName, "FINISHEDBAK", 100, 0);
        }

        private static void Instance_SnapshotFinishedWithErrors(object sender, string ModuleName)
        {
            UpdateProgress(ModuleName, "FINISHEDBAK", 100, 1);
        }

        private static void Instance_RestoreProgressChanged(object sender, ProgressEventArgs e)
        {
            try
            {
                int pb = 0;

                // Same scaling as the snapshot handler: progress minus one, floored at zero, as a
                // rounded percentage of Total.
                long progress = e.Progress - 1;
                if (progress < 0)
                {
                    progress = 0;
                }

                int p = (int)Math.Round(((double)progress / (double)e.Total) * 100, 0);

                if ((p >= 0) && (p <= 100))
                {
                    pb = p;
                }
                else
                {
                    pb = 0;
                }

                UpdateProgress(e.ModuleName, "RESTORE", pb, 0);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: " + ex.Message);
            }
        }

        private static void Instance_FinishedRestore(object sender, string ModuleName)
        {
            UpdateProgress(ModuleName, "FINISHEDRESTORE", 100, 0);
        }

        private static void Instance_FinishedRestoreWithErrors(object sender, string ModuleName)
        {
            UpdateProgress(ModuleName, "FINISHEDRESTORE", 100, 1);
        }

        private static void Instance_FinishedRevert(object sender, string ModuleName)
        {
        }

        private delegate void UpdateProgressDelegate(string ModuleName, string Operation, int ProgressBarValue, int ErrorCode);
        /// <summary>
        /// Only the FINISHEDBAK and FINISHEDRESTORE operations write a response; BACKUP, RESTORE
        /// and any unknown operation string leave no trace.
        /// </summary>
        private static void UpdateProgress(string ModuleName, string Operation, int ProgressBarValue, int ErrorCode)
        {
            try
            {
                switch (Operation)
                {
                    case "BACKUP":
                        break;
                    case "FINISHEDBAK":
                        SubmitResponse(ModuleName, Operation, ErrorCode);
                        break;
                    case "FINISHEDRESTORE":
                        SubmitResponse(ModuleName, Operation, ErrorCode);
                        break;
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: " + ex.Message);
            }
        }
        #endregion

        #region Debug Instructions
        /// <summary>
        /// The timer stays off while the file is processed so a slow tick cannot overlap the next
        /// one; finally turns it back on even when processing throws.
        /// </summary>
        private static void pollTimer_Tick(object sender, EventArgs e)
        {
            //wait for 10 seconds to see if there are any instructions for this backup
            pollTimer.Enabled = false;

            try
            {
                #region DEBUG INSTRUCTIONS
                if (Directory.Exists(debugFolderPath))
                {
                    //check to see if there are any new instructions in the folder
                    if (File.Exists(debugFilePath))
                    {
                        // The instruction file is renamed before it is read, so the next tick
                        // finds DEBUGSCRIPT.dat only if the client writes a new one, and the
                        // renamed copy is the one read and then deleted.
                        WhCopyUtilities.FileSafeMove(debugFilePath, debugFilePath + "_PROCESSED");
                        ProcessInstructions(debugFilePath + "_PROCESSED");
                    }
                }
                #endregion
               

            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot handle Debug Timer Tick: " + ex.Message);
            }
            finally
            {
                pollTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Lines are read to the end of the file; lines with an unknown prefix or too few fields
        /// are skipped without a response, and an exception stops the rest of the file.
        /// </summary>
        private static void ProcessInstructions(string fileName)
        {
            StreamReader SR = null;
            try
            {
                SR = File.OpenText(fileName);
                string s = "";
                while (s != null)
                {

                    s = SR.ReadLine();

                    if (s != null)
                    {
                        if (s.StartsWith("STARTBAK"))
                        {
                            // Expected form is STARTBAK|module|options; fields beyond the third
                            // are ignored.
                            string[] parts=s.Split('|');
                            if (parts.Length >= 3)
                            {
                                string ModuleName = parts[1];
                                string OtherOptions = parts[2];
                                ProcessStartBakInstuction(ModuleName, OtherOptions);
                            }
                        }
                        else if (s.StartsWith("STARTRESTORE"))
                        {
                            // Expected form is STARTRESTORE|module|time label|path to
                            // restore|target folder, with the label written as yyyy-MM-dd
                            // HH-mm-ss.
                            string[] parts = s.Split('|');
                            if (parts.Length >= 5)
                            {
                                string ModuleName = parts[1];
                                string SnapshotTimeLabel = parts[2];
                                string RestorePath = parts[3];
                                string RestoreTo = parts[4];
                                ProcessStartRestoreInstuction(ModuleName, SnapshotTimeLabel, RestorePath, RestoreTo);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot process instruction file: " + e.Message);

            }
            finally
            {
                // The file is deleted only after the reader closes; if opening failed, SR is null,
                // Close throws into the empty catch and the file stays on disk.
                try
                {
                    SR.Close();
                    SR.Dispose();
                    SR = null;

                    File.Delete(fileName);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A failed start writes an error line straight away; a started snapshot gets its line
        /// later from the finish event handlers.
        /// </summary>
        private static void ProcessStartBakInstuction(string ModuleName, string OtherOptions)
        {
            try
            {
                MessageEventArgs mea = null;

                // A backup that cannot start gets its error line now; one that starts, its line
                // from the finish events.
                if (
                SystemController.SystemController.Instance.StartSnapshot(ModuleName, true, out mea) != Definitions.ReturnResult.Success)
                {
                    SubmitResponse(ModuleName, "FINISHEDBAK", 1);
                }
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot process instruction file: " + e.Message);
            }
        }

        private static void ProcessStartRestoreInstuction(string ModuleName, string SnapshotTimeLabel, string RestorePath, string RestoreTo)
        {
            try
            {
                MessageEventArgs mea = null;

                //see if it's a snapshot date
                bool isSnapshotDate = false;
                // A label not matching yyyy-MM-dd HH-mm-ss throws FormatException, which the catch
                // below turns into a FINISHEDRESTORE error line.
                DateTime SnapshotTime = DateTime.ParseExact(SnapshotTimeLabel, "yyyy-MM-dd HH-mm-ss", null);
                DateTime lastSnapshotTime = SystemController.SystemController.Instance.GetLastSnapshotTime(ModuleName);
                // A label equal to the module's last snapshot time leaves the flag false; any
                // other time sets it, and only then is SnapshotTime passed to the restore.
                if (SnapshotTime != lastSnapshotTime)
                {
                    isSnapshotDate = true;
                }
               
                //restore the data
                XMLModule theModule = null;
                // The loop does not stop at a match, so if several modules share the name the last
                // one is used.
                foreach (XMLModule mod in SystemController.SystemController.Instance.GetModuleList())
                {
                    if (mod.ModuleName == ModuleName)
                    {
                        theModule = mod;
                    }
                }

                if (theModule == null)
                {
                    SubmitResponse(ModuleName, "FINISHEDRESTORE", 1);
                    return;
                }

                //match the correct include
                XMLInclude theInclude = null;
                // The last include whose path is a prefix of the restore path wins, not the
                // longest; both sides go through AddFinalSlashToPath first, and the comparison is
                // case-sensitive.
                foreach (XMLInclude include in theModule.IncludeList)
                {
                    if (WhCopyUtilities.AddFinalSlashToPath(RestorePath).StartsWith(WhCopyUtilities.AddFinalSlashToPath(include.Path)))
                    {
                        theInclude = include;
                    }
                }

                if (theInclude == null)
                {
                    SubmitResponse(ModuleName, "FINISHEDRESTORE", 1);
                    return;
                }

                //transform & execute
                string LatestPath = "";
                string SourcePath = "";
                // ConvertPathForRestore returns the source root for the include and may also set
                // LatestPath through the ref argument.
                SourcePath = SystemController.SystemController.Instance.ConvertPathForRestore(theInclude, ModuleName, isSnapshotDate ,ref LatestPath);

                XMLRestoreParameters xrp = new XMLRestoreParameters();
                List<XMLRestoreParameters> parameterList = new List<XMLRestoreParameters>();

                //snapshot time
                if (isSnapshotDate)
                {
                    xrp.SnapshotTime = SnapshotTime;
                }

                //restore paths
                if (RestorePath.EndsWith(@"\"))
                {
                    //restore dir
                    xrp.IsFile = false;
                    // Replace removes every occurrence of the include path, leaving the relative
                    // part: include C:\Data with path C:\Data\sub\ leaves \sub\, which is appended
                    // to SourcePath, and to LatestPath only when LatestPath is not empty.
                    xrp.LatestPath = LatestPath + (LatestPath != "" ? RestorePath.Replace(theInclude.Path, "") : "");
                    xrp.SourcePath = SourcePath + RestorePath.Replace(theInclude.Path, "");
                }
                else
                {
                    //restore file
                    xrp.IsFile = true;
                    string fileName = Path.GetFileName(RestorePath);
                    xrp.LatestPath = LatestPath + (LatestPath != "" ? RestorePath.Replace(theInclude.Path, "") : "");
                    xrp.SourcePath = SourcePath + RestorePath.Replace(theInclude.Path, ""); 
                }

                // Every restore from an instruction file is clean and overwriting, and the target
                // folder comes straight from the instruction line.
                xrp.RestorePath = RestoreTo;
                xrp.CleanRestore = true;
                xrp.OverWrite = true;
                parameterList.Add(xrp);

                // A restore that cannot start gets an error line here; one that starts is answered
                // by the FinishedRestore handlers.
                if (SystemController.SystemController.Instance.RestoreModule(ModuleName, parameterList, ref mea) != Definitions.ReturnResult.Success)
                {
                    SubmitResponse(ModuleName, "FINISHEDRESTORE", 1);
                }
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot process instruction file: " + e.Message);
                // Any exception, including a bad time label, also sends an error line so the
                // client still gets an answer for this instruction.
                SubmitResponse(ModuleName, "FINISHEDRESTORE", 1);
            }
        }

        //notify the client of backup progress
        private static void SubmitResponse(string ModuleName, string Operation, int ErrorCode)
        {
            // Appends one line per call as operation|module|current time in yyyy-MM-dd
            // HH-mm-ss|error code, for example FINISHEDBAK|module|time|1 after a failed backup.
            TextWriter tw = null;
            try
            {
                if (File.Exists(debugResponseFilePath))
                {
                    tw = File.AppendText(debugResponseFilePath);
                }
                else
                {
                    tw = File.CreateText(debugResponseFilePath);
                }
                tw.WriteLine(string.Format("{0}|{1}|{2}|{3}",
                    Operation, ModuleName, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"), ErrorCode));


            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("DEBUGCONTROLLER: Cannot process instruction file: " + e.Message);

            }
            finally
            {
                try
                {

                    // If opening the writer failed, tw is null and Close throws into the empty
                    // catch, so the error shows only in the log.
                    tw.Close();
                    tw.Dispose();
                    tw = null;
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
