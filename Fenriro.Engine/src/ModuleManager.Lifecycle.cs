/*
 * Keeps a backup module's runtime state in step with its stored history, its change log and its
 * watchers. After a successful init, InitialiseSnapshotCount rebuilds the snapshot times from the
 * results file and CheckConsistency may start a background revert of an interrupted snapshot.
 * Activate is the single entry point for start, stop, pause, abort and manual commands. Activating
 * opens the change log through OpenLogFile, which replays saved change files into the watcher
 * handlers via LoadOldChanges before the watchers start. WriteResults records each snapshot and
 * resets postponement through Postpone, PostponeNormally, AdjustPreviousAutoTime and
 * PostponeCancel. Discard stops everything, waits a bounded time for running work and can delete
 * the module's files.
 */
using System;
using System.Collections.Generic;                    // use list<>
using System.Threading;
using System.IO;
using System.Reflection;
using Fenriro.Common;


namespace Fenriro.Engine
{
  
    /// <summary>
    /// Carries one status report: verbosity, module and method names, extra text, whether to write
    /// the status, a message number and an exception; the constructor copies each argument into the
    /// matching public field.
    /// </summary>
    public class OnStatusChangedEventArgs
    {
        public int  Verbosity;
        public string ModuleName;
        public string MethodName;
        public string ExtraInfo;
        public bool  DoWriteStatus;
        public int   MessageNo;
        public Exception Ex;
        public OnStatusChangedEventArgs(int _Verbosity, string _ModuleName,string _MethodName,string _ExtraInfo,
            bool _DoWriteStatus, int _MessageNo, Exception _Ex)
        {
            Verbosity = _Verbosity;
            ModuleName = _ModuleName;
            MethodName = _MethodName;
            ExtraInfo = _ExtraInfo;
            DoWriteStatus = _DoWriteStatus;
            MessageNo = _MessageNo;
            Ex = _Ex;
        }
    }

    
    public partial class ModuleManager
    {

    #region ConstructorsDestructors
    #endregion
    #region  Initialisation
    // called when init succeeds
    private  void InitialiseSnapshotCount()
    {
      // These reset values are what remain if the results file can't be read, because the error
      // branch below returns without touching them again.
      PreviousSnapshotTime = DateTime.MinValue;
      PreviousAutoSnapshotTime = DateTime.MinValue;
      FoundOneSnapshotSuccess = false;
      FoundOneSnapshotEntry= false;
      LastSnapshotInList = DateTime.MinValue;
       XMLResultsCollection rescol = new XMLResultsCollection();
       string ErrMesg;
       Exception ex;
       // On RES_ERR the method logs the exception and returns early, so the list checks below and
       // the final log line are skipped.
       if (XMLResultsCollectionFile.GetDocument(ref rescol, InternalModule.ModuleName,1, out ErrMesg, out ex) == Definitions.ReturnResult.RES_ERR)
        {
          LOG(Verb.High,"Cannot get results file!! " + ex.Message + ", " + ex.StackTrace);
          return;          
        }
       // iterate over results
       if (rescol.ResultsList.Count > 0)
       {
         FoundOneSnapshotEntry = true;
         // The list is walked in order and each success overwrites the times, so the last success
         // in list order wins. For example, with [auto success at 10:00, failure at 11:00, manual
         // success at 12:00], PreviousSnapshotTime ends at 12:00 and PreviousAutoSnapshotTime ends
         // at 10:00, because manual entries are skipped for the auto time.
         foreach (XMLResults INTER in rescol.ResultsList)
          {
            if (INTER.SnapshotResult == Definitions.OperationResults.SUCCESS)
            {
              FoundOneSnapshotSuccess = true;
              PreviousSnapshotTime = INTER.SnapshotTime;
              if (!INTER.ManualBackup)
              {
                  // For an automatic run that had been postponed, the time it was postponed from
                  // is used instead of the time it ran, so the automatic schedule counts from the
                  // planned slot.
                  if (INTER.PostponedFrom != DateTime.MinValue)
                  {
                      PreviousAutoSnapshotTime = INTER.PostponedFrom;
                  }
                  else
                  {
                      PreviousAutoSnapshotTime = INTER.SnapshotTime;
                  }
                  // Only the whole seconds are subtracted, so 10:15:42.300 becomes 10:15:00.300;
                  // the sub-second part is kept.
                  PreviousAutoSnapshotTime = PreviousAutoSnapshotTime.Subtract(TimeSpan.FromSeconds((double)PreviousAutoSnapshotTime.Second));
              }
            }
          }
       }
       // These two values come from the final list entry whatever its result. On an empty list
       // LastSnapshotWasSuccess keeps its previous value, while LastSnapshotInList stays at the
       // MinValue set above.
       if (rescol.ResultsList.Count > 0)
       {
            LastSnapshotWasSuccess = rescol.ResultsList[rescol.ResultsList.Count - 1].SnapshotResult == Definitions.OperationResults.SUCCESS;
            LastSnapshotInList = rescol.ResultsList[rescol.ResultsList.Count - 1].SnapshotTime;
        }
        LOG(Verb.Low, "Initialised SnapshotCount.");
      return;
    }
    #endregion
    #region MiscFunctions

    // fill in the postponed class

    public void PostponeCancel()
    {
        // Assigning a fresh object resets TryAgain, RetryCount and both times at once. Any code
        // still holding the old instance keeps seeing the old values.
        PostponedData = new PostponedClass();
        LOG(Verb.High, "Cancelled Postpone");
    }

    // called when postponing
    private void AdjustPreviousAutoTime(DateTime SnapshotTime)
    {
        // Picks the base for the next automatic run: SnapshotTime if the current time is already
        // past OriginalTime plus one frequency period, otherwise OriginalTime. For example, with a
        // minute frequency of 30, an OriginalTime of 10:00 and a current time of 10:45, the check
        // time is 10:30, so SnapshotTime is used.
        DateTime InitialPreviousAutoSnapshotTime, CheckTime;
        if ((InternalModule.Frequency == Definitions.Frequencies.EVERY_HOURS_NO_OFFSET) || (InternalModule.Frequency == Definitions.Frequencies.EVERY_MINUTES_NO_OFFSET))
        {
            // For both the hourly and the minute no-offset frequencies, FrequencyHoursOrMinutes is
            // added as minutes.
            CheckTime = PostponedData.OriginalTime.AddMinutes((double)InternalModule.FrequencyHoursOrMinutes);
            DateTime ts = DateTime.Now;
            // CompareTo > 0 means strictly later, so a current time exactly equal to CheckTime
            // keeps OriginalTime.
            if (ts.CompareTo(CheckTime) > 0)
            {
                PreviousAutoSnapshotTime = SnapshotTime;
                LOG(Verb.High, "Postponement trace 1");
            }
            else
            {
                PreviousAutoSnapshotTime = PostponedData.OriginalTime;
                LOG(Verb.High, "Postponement trace 2");
            }
        }
        else if ((InternalModule.Frequency == Definitions.Frequencies.EVERY_DAYS_NO_OFFSET) || (InternalModule.Frequency == Definitions.Frequencies.EVERY_WEEKS))
        {
            // For the day and week frequencies, the same setting is added as hours.
            CheckTime = PostponedData.OriginalTime.AddHours((double)InternalModule.FrequencyHoursOrMinutes);
            if (DateTime.Now.CompareTo(CheckTime) > 0)
            {
                PreviousAutoSnapshotTime = SnapshotTime;
                LOG(Verb.High, "Postponement trace 3");
            }
            else
            {
                PreviousAutoSnapshotTime = PostponedData.OriginalTime;
                LOG(Verb.High, "Postponement trace 4");
            }
        }
        else
        {
            // For every other frequency, the original postponed time is kept without a time check.
            PreviousAutoSnapshotTime = PostponedData.OriginalTime;
            LOG(Verb.High, "Postponement trace 5");
        }
        // Clears the seconds the same way as InitialiseSnapshotCount, so stored auto times from
        // both paths line up on the minute.
        PreviousAutoSnapshotTime = PreviousAutoSnapshotTime.Subtract(TimeSpan.FromSeconds((double)PreviousAutoSnapshotTime.Second));
    
    }
    
    // called when snapshot succeeds
    private void PostponeNormally(DateTime SnapshotTime)
    {
        // The post-increment compares the count before it is raised. Calls that see 0, 1 and 2
        // postpone, and the fourth call, which sees 3, gives up and resets the state through
        // PostponeCancel.
        if (PostponedData.RetryCount++ > 2)
        {
            LOG(Verb.High, "Too many retries... not postponing");
            AdjustPreviousAutoTime(SnapshotTime);
            PostponeCancel();
            return;


        }
        // Checks the moment five minutes after SnapshotTime. If the module is blacklisted then,
        // the schedule is adjusted and the postponement dropped. The remaining blackout time
        // filled in by the call is not used here.
        TimeSpan BlackOutTimeRemaining = TimeSpan.Zero;
        if (WhCopyUtilities.IsModuleBlacklisted(InternalModule, SnapshotTime.AddMinutes(5.0F), ref BlackOutTimeRemaining))
        {
            AdjustPreviousAutoTime(SnapshotTime);
            PostponeCancel();
            return;
        }
        // Only the first postponement sets OriginalTime; later ones move LastAttempt alone. This
        // keeps OriginalTime at the first attempt, which AdjustPreviousAutoTime measures the
        // frequency window from.
        if (PostponedData.TryAgain == false)
        {
            LOG(Verb.High, "Postponed class 1");
            PostponedData.OriginalTime = SnapshotTime;
            PostponedData.LastAttempt = SnapshotTime;
            PostponedData.TryAgain = true;

        }
        else
        {
            LOG(Verb.High, "Postponed class 2");
            PostponedData.LastAttempt = SnapshotTime;
        }
    }
    
    // called when snapshot fails, or is aborted
    //  = a manual backup - ignore
    //   = first automatic snapshot call - fix up and exit
    //     + retry - check, exit (not allow more than 4 tries)
    // cancel postponed status when first automatic snapshot called=> erases first automatic...
    public void Postpone(Boolean FirstTime, Boolean WasManualBackup,Boolean SnapshotWasAborted,DateTime SnapshotTime)
    {
        // Both times are set to this attempt before the adjustment, so whichever branch
        // AdjustPreviousAutoTime takes, PreviousAutoSnapshotTime becomes SnapshotTime with its
        // seconds cleared. The postponement is then cancelled.
        if (SnapshotWasAborted)
        {
            LOG(Verb.High, "Postponed class A");
            PostponedData.LastAttempt = SnapshotTime;
            PostponedData.OriginalTime = SnapshotTime;
            AdjustPreviousAutoTime(SnapshotTime);
            PostponeCancel();
            return;
        }
        // FirstTime is tested before WasManualBackup, so a first call postpones even when it came
        // from a manual backup.
        if (FirstTime)
        {
            LOG(Verb.High, "Postponed class B");
            PostponeNormally(SnapshotTime);
            
            return;
        }
        // A manual backup that is neither aborted nor first leaves the postponement state
        // untouched.
        if (WasManualBackup)
        {
            LOG(Verb.High, "Postponed class C");
            return;
        }
        LOG(Verb.High, "Postponed class D");
        PostponeNormally(SnapshotTime);
    }

    // run on init success
    public void CheckConsistency()
    {
        // The revert only happens when the first include entry has a non-empty LatestDestPath. It
        // runs on its own thread so the caller does not wait through the sleeps and the revert.
        if (InternalModule.IncludeList.Count>0 && InternalModule.IncludeList[0].LatestDestPath != "")
        {
            Thread cThread = new Thread(RevertSnapshotAtStartup);
            cThread.Start();
        }
    }

    // starts in new thread
    private void RevertSnapshotAtStartup()
    {
        // A false return from RevertSnapshot is handled as success and removes the consistency
        // marker. A true return reports ERR and leaves the marker in place.
        if (ConsistencyFileExists())
        {
            UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.REVERTING, (int)Definitions.Msgs.REVERTINGSNAPSHOT, null);
            Thread.Sleep(3000);
            if (RevertSnapshot(true) == false)
            {
                LOG(Verb.Low, "Deleting Consistency");
                DeleteConsistency();
                LOG(Verb.Low, "Deleted Consistency");
            }
            else
            {
                UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ERR, (int)Definitions.Msgs.ERR_REVERTSNAPSHOTAFTERRUN, null);

            }
        }
        string ErrMesg;
        // The history check runs whether or not the snapshot revert above ran or failed. The
        // history marker is deleted only when RecoverHistory does not return RES_ERR.
        if (HistoryConsistencyExists())
        {
            UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.REVERTING, (int)Definitions.Msgs.REVERTINGSNAPSHOT, null);
            // The log stream is passed only when a manager log file exists, together with
            // LogTraceLock. The last argument is 0 when LogLevel is above 0, otherwise 1.
            if (HistoryFolderManager.RecoverHistory(InternalModule, out ErrMesg, ModuleManagerLogFile == null ?null: ModuleManagerLogFile.FStream, LogTraceLock, LogLevel > 0 ? 0 : 1) == Definitions.ReturnResult.RES_ERR)
            {
                UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ERR, (int)Definitions.Msgs.ERR_REVERTSNAPSHOTAFTERRUN, new Exception(ErrMesg));
            }
            else
            {
                DeleteHistoryConsistency();
            }
        }
            // IDLE with REVERTEDSNAPSHOT is sent on every path, so an ERR status from either block
            // is followed about 200 ms later by IDLE.
            Thread.Sleep(200);
            UpdateStatus(2, MethodBase.GetCurrentMethod().Name, null, Definitions.Status.IDLE, (int)Definitions.Msgs.REVERTEDSNAPSHOT, null);
    }

    // loads old changes
    private class SkippedFile
    {
        /// <summary>
        /// Pairs a watcher event with a modification time; both properties read and write the two
        /// fields directly.
        /// </summary>
        private DateTime lastModTime;
        private FileSystemEventArgs fSEvent;
        public DateTime LastModTime
        {
            get { return lastModTime; }
            set { lastModTime = value; }
        }
        public FileSystemEventArgs FSEvent
        {
            get { return fSEvent; }
            set { fSEvent = value; }
        }
        public SkippedFile(DateTime LastModTime, FileSystemEventArgs FSEvent)
        {
            this.LastModTime =LastModTime;
            this.FSEvent = FSEvent;
        }
        
    }
  
    /// <summary>
    /// Replays recorded changes from each file into the watcher handlers. Each line is
    /// "Type&gt;path&gt;time", or "Renamed&gt;oldName&gt;newPath&gt;time" for a rename, where time
    /// is text for DateTime.Parse. The finally block closes and deletes every file it reaches,
    /// whether the replay completes, stops early or throws, so each file is consumed once.
    /// </summary>
    private void LoadOldChanges(List<string> FileNames)
    {
        TextReader tr = null;
        string line;
        string Type;
        int Ctr=0;
        string Orig;
        string OrigTest;
        DateTime TimeOfChange;
        RenamedEventArgs Re;
        FileSystemEventArgs Fe;
        WatcherChangeTypes Chg;
        foreach (string FileName in FileNames)
        {
            try
            {
                if (FileName == "")
                    continue;
                if (!File.Exists(FileName))
                    continue;
                tr = new StreamReader(FileName);
                OrigTest = "";
                try
                {
                    line = tr.ReadLine();
                    // continue here still runs the finally block, so a file with an empty first
                    // line is deleted unread.
                    if (line == null || line == "") continue;
                }
                catch
                {
                    continue;
                }
                Ctr = 0;
           
                for (; line != null; line = tr.ReadLine())
                {
                    // Lines with no '>' separator are ignored and not counted.
                    if (line.IndexOf('>') >= 0 && line.IndexOf('>') != -1)
                    {
                        Type = line.Substring(0, line.IndexOf('>'));
                        if (Type == null || Type == "")
                            continue;
                        line = line.Remove(0, line.IndexOf('>') + 1);
                        if (Type == "Renamed")
                        {
                            // A Renamed line without a second separator is skipped. Otherwise the
                            // old name is taken out and the rest parsed like the other types.
                            if (line.IndexOf('>') == -1)
                                continue;
                            OrigTest = line.Substring(0, line.IndexOf('>'));
                            line = line.Remove(0, line.IndexOf('>') + 1);
                        }
                        else
                        {
                            OrigTest = "";
                        }
                        // A line without a separator before its time is skipped and does not count
                        // towards the cap.
                        if (line.IndexOf('>') != -1)
                        {
                            Orig = line.Substring(0, line.IndexOf('>'));
                            line = line.Remove(0, line.IndexOf('>') + 1);
                            // A time text that can't be parsed throws. The outer catch logs it and
                            // abandons the rest of this file, which is still deleted.
                            TimeOfChange = DateTime.Parse(line);
                            line = Orig;
                            if (Type == "Renamed")
                            {
                                // A trailing backslash marks a folder entry, and the event's name
                                // gets a backslash appended so the handler receives that marker.
                                if (line.EndsWith("\\"))
                                {
                                    Re = new RenamedEventArgs(WatcherChangeTypes.Renamed, WhCopyUtilities.PathGetDirectoryName(line), WhCopyUtilities.PathGetFileName(line) + "\\", OrigTest);
                                }
                                else
                                {
                                    Re = new RenamedEventArgs(WatcherChangeTypes.Renamed, WhCopyUtilities.PathGetDirectoryName(line), WhCopyUtilities.PathGetFileName(line), OrigTest);
                                }
                                // The recorded time is passed on rather than the current time, so
                                // replayed changes keep their original timestamps.
                                WormWatcher_Renamed_NoEvent(Re, TimeOfChange);
                            }
                            else
                            {
                                if (Type == "Changed")
                                {
                                    Chg = WatcherChangeTypes.Changed;
                                }
                                else if (Type == "Created")
                                {
                                    Chg = WatcherChangeTypes.Created;
                                }
                                else
                                {
                                    // Any type other than Changed or Created, including unknown
                                    // text, is replayed as Deleted.
                                    Chg = WatcherChangeTypes.Deleted;
                                }
                                if (line.EndsWith("\\"))
                                {
                                    Fe = new FileSystemEventArgs(Chg, WhCopyUtilities.PathGetDirectoryName(line), WhCopyUtilities.PathGetFileName(line) + "\\");
                                }
                                else
                                {
                                    Fe = new FileSystemEventArgs(Chg, WhCopyUtilities.PathGetDirectoryName(line), WhCopyUtilities.PathGetFileName(line));
                                }
                                WormWatcher_GeneralChange(TimeOfChange, Fe);
                            }
                            // Ctr is reset for each file. The 1000th replayed event, seen when Ctr
                            // is 999, ends the file.
                            if (Ctr++ >= 999)
                                break;
                        }
                    }
                }
                // Reaching the cap also stops the outer loop. Files later in the list are neither
                // replayed nor deleted.
                if (Ctr >= 999)
                    break;
                continue;
            }
            catch (Exception ex)
            {
                LOG(Verb.High, "EXCEPTION: " + ex.Message + ": " + ex.StackTrace);
                continue;
            }
            finally
            {
                if (tr != null)
                    tr.Close();
                if (File.Exists(FileName))
                    File.Delete(FileName);
            }
        }
    }


    // closed termination - reload results from XML
    // folder removed - delete folder stored, database, log file
    // never deleted like errors folder, database
  
    // opens and closes log file when changes requested
    public Definitions.ReturnResult OpenLogFile(Boolean ReloadOldChanges, Boolean ReloadClosedChanges)
    {
        try
        {

            
            // open new log file, close old
            ModuleLogFile = new WhLogFile();
            // The change log lives at the master path plus ModuleName plus ".dat"; Discard
            // rebuilds the same path.
            ModuleLogFile.FileName = XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + ".dat";
            if (File.Exists(ModuleLogFile.FileName))
            {
                // The existing log is copied to ".old" first, replacing any earlier copy, so its
                // entries can be replayed after the log is reopened.
                if (ReloadOldChanges)
                    File.Copy(ModuleLogFile.FileName, ModuleLogFile.FileName + ".old", true);
            }
            // A true return from FileOpen is handled as failure: the field is cleared and RES_ERR
            // returned before any replay.
            if (ModuleLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read) == true)
            {
                ModuleLogFile = null;
                LOG(Verb.High, "Cannot open new log file");
                return Definitions.ReturnResult.RES_ERR;
            }

            // load missed changes
            List<string> FileNames = new List<string>();
            // The old log is replayed before the closed-changes file, in list order.
            if (ReloadOldChanges)
            {
                LOG(Verb.Low, "Reloading old changes: " + ModuleLogFile.FileName + ".old");
                FileNames.Add(ModuleLogFile.FileName + ".old");
            }
            if (ReloadClosedChanges)
            {
                LOG(Verb.Low, "Reloading closed changes: " + XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + "_closed" + ".dat");
                FileNames.Add(XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + "_closed" + ".dat");
            }
            // LoadOldChanges deletes each file it reads, so both the ".old" copy and the
            // "_closed.dat" file are used up by this call.
            LoadOldChanges(FileNames);
            return Definitions.ReturnResult.RES_OK;
        }

        catch (Exception ex)
        {
            // Exceptions from building paths, copying or opening are logged and turned into
            // RES_ERR; a ModuleLogFile already assigned stays set.
            LOG(Verb.High, "Exception: " + ex.Message + ", " + ex.StackTrace);
            return Definitions.ReturnResult.RES_ERR;
        }

    }
    #endregion
    #region ActionControl
    // this is called to activate (dtart watchers) the module after checkin ok
    // or to deactivate (stop watchers) the module
    // or to start or end a snapshot
    // also updates status text
    public Boolean Activate(Definitions.ModuleActions Action)
    {
        // Returns false when the module is in RUN_INIT, when an abort wait times out, when the log
        // or watchers fail to start, or on an exception; otherwise it returns true.
        int i;
        // TopLevelRenames is cleared before the RUN_INIT check, so it is cleared even when the
        // action is then refused.
        if (Action == Definitions.ModuleActions.ACTIVATE_MODULE || Action == Definitions.ModuleActions.DEACTIVATE_AFTER_CHECKIN || Action == Definitions.ModuleActions.DEACTIVATE_AFTER_DELETE)
        {
                if (TopLevelRenames != null)
                    TopLevelRenames.Clear();
        }
        if (ModuleStatus == Definitions.Status.RUN_INIT)
        {
            return false;
        }
        // Every action except SNAPSHOT_SUCCEEDED clears these three flags. DO_BACKUP_NOW_MANUAL
        // and DO_RESTORE_NOW_MANUAL set their own flag again below, and POSTPONE_BACKUP_NOW
        // reaches Postpone with TryAgain already cleared.
        if (Action != Definitions.ModuleActions.SNAPSHOT_SUCCEEDED)
            DoBackupNow = false;
        if (Action != Definitions.ModuleActions.SNAPSHOT_SUCCEEDED)
            DoRestoreNow = false;
        if (Action != Definitions.ModuleActions.SNAPSHOT_SUCCEEDED)
            PostponedData.TryAgain = false;
        try
        {
            if (Action == Definitions.ModuleActions.DEACTIVATE_MODULE || Action == Definitions.ModuleActions.DEACTIVATE_AFTER_CHECKIN || 
                Action == Definitions.ModuleActions.DEACTIVATE_AFTER_DELETE || Action == Definitions.ModuleActions.ERROR_DEACTIVATE)
            {
                    // Sets AbortCheck and polls every 10 ms for it to be cleared elsewhere. i
                    // counts down from 500, giving 501 sleeps, about 5 s. If the flag is still
                    // set, deactivation returns false with the watchers still running.
                    if (ModuleStatus == Definitions.Status.AACALCDISKSPACE)
                    {
                        i = 500;
                        AbortCheck = true;
                        while (AbortCheck)
                        {
                            Thread.Sleep(10);
                            if (i-- == 0)
                                break;
                        }
                        if (AbortCheck)
                        {
                            return false;
                        }
                    }
            }
            // abort a running snapshot
            if (Action == Definitions.ModuleActions.ABORT && ModuleStatus >= Definitions.Status.AASNAPSHOT && ModuleStatus <= Definitions.Status.AAPAUSETIMEDBACKUP)
            {
                    // The status range test depends on the enum values between AASNAPSHOT and
                    // AAPAUSETIMEDBACKUP. The wait uses the same 500-step, about 5 s pattern on
                    // AbortSnapshot.
                    i = 500;
                    AbortSnapshot = true;
                    while (AbortSnapshot)
                    {
                        Thread.Sleep(10);
                        if (i-- == 0)
                            break;
                    }
                    if (AbortSnapshot)
                    {
                        return false;
                    }

            }
            if (Action == Definitions.ModuleActions.PAUSE)
            {

                // Pausing restarts the watchers in place; ModuleStatus is left as it was.
                WormWatcherStop();
                WormWatcherStart();
            }
            // activate module
            else if (Action == Definitions.ModuleActions.ACTIVATE_MODULE)
            {


                // The log is opened only if none is open, and then both the old log and the
                // closed-changes file are replayed before the watchers start.
                if (ModuleLogFile == null)
                {

                    ModuleLogFile = new WhLogFile();
                    if (OpenLogFile(true, true) == Definitions.ReturnResult.RES_ERR)
                    {
                        ModuleLogFile = null;
                        LOG(Verb.Low, "Cannot open log file");
                        return false;
                    }

                }
                // On failure, WormWatcherStop releases any watchers that did start, and the status
                // drops to UNINITIALISED.
                if (WormWatcherStart() == false)
                {
                    LOG(Verb.Low, "Cannot start filesystem watchers");
                    WormWatcherStop();
                    ModuleStatus = Definitions.Status.UNINITIALISED;
                    return false;
                }
                ModuleStatus = Definitions.Status.IDLE;


            }
                // backup now command sent manually (for auto snapshottaking
            else if (Action == Definitions.ModuleActions.DO_BACKUP_NOW_MANUAL)
            {
                DoBackupNow = true;
            }
            else if (Action == Definitions.ModuleActions.POSTPONE_BACKUP_NOW)
            {
                // Calling with SnapshotWasAborted true takes Postpone's abort path:
                // PreviousAutoSnapshotTime becomes the current time with its seconds cleared, and
                // the postponement is reset.
                Postpone(false, false, true, DateTime.Now);
            }
            else if (Action == Definitions.ModuleActions.DEACTIVATE_MODULE)
            {
                WormWatcherStop();
                ModuleStatus = Definitions.Status.UNINITIALISED;


            }
            else if (Action == Definitions.ModuleActions.DEACTIVATE_AFTER_CHECKIN)
            {
                // Stops the watchers, then closes and deletes the change log. Any failure to
                // delete is swallowed, and the field is cleared in every case.
                WormWatcherStop();
                if (ModuleLogFile != null)
                    ModuleLogFile.FileClose();
                try
                {
                    File.Delete(ModuleLogFile.FileName);

                }
                catch { };
                ModuleLogFile = null;
                ModuleStatus = Definitions.Status.UNINITIALISED;
            }

            else if (Action == Definitions.ModuleActions.DEACTIVATE_AFTER_DELETE)
            {
                // After the log is deleted, a fresh log is opened with no replay and the watchers
                // are restarted, leaving the module IDLE on success.
                WormWatcherStop();
                if (ModuleLogFile != null)
                    ModuleLogFile.FileClose();
                try
                {
                    File.Delete(ModuleLogFile.FileName);

                }
                catch { };
                ModuleLogFile = new WhLogFile();
                
                if (OpenLogFile(false, false) == Definitions.ReturnResult.RES_ERR)
                {
                    ModuleLogFile = null;
                    return false;
                }
                if (WormWatcherStart() == false)
                {
                    WormWatcherStop();
                    ModuleStatus = Definitions.Status.UNINITIALISED;
                    return false;
                }
                ModuleStatus = Definitions.Status.IDLE;
            }
                // restore now command sent manually (for auto restore taking)
            else if (Action == Definitions.ModuleActions.DO_RESTORE_NOW_MANUAL)
            {
                DoRestoreNow = true;
            }
            else if (Action == Definitions.ModuleActions.VERIFY_CONSISTENCY)
            {
                // This may start the background revert thread and returns before that thread
                // finishes.
                CheckConsistency();
            }
            else if (Action == Definitions.ModuleActions.ABORT_RESTORE)
            {
                // Only acts while a restore is running. It waits on AbortRestore with the same
                // 500-step, about 5 s limit.
                if (ModuleStatus == Definitions.Status.AARESTORENOW)
                {
                    i = 500;
                    AbortRestore = true;
                    while (AbortRestore)
                    {
                        Thread.Sleep(10);
                        if (i-- == 0)
                            break;
                    }
                    if (AbortRestore)
                    {
                        return false;
                    }

                }
            }

        }
        catch (Exception ex)
        {
            // Any exception in the action is reported as an ERR status, and false is returned.
            UpdateStatus(1, MethodBase.GetCurrentMethod().Name, "", Definitions.Status.ERR, (int)Definitions.Msgs.ERR_MDGRACTIVATE_EXCEPTION, ex);
            return false;
        }
        return true;
    }
    #endregion
    #region DiscardModule
    // this program is about to end...
    //  close watchers and streams and delete files
    public void Discard(Boolean DeleteFiles)
    {
        int i;
        // Set before anything is stopped. Unlike in Activate, the waits below do not end the
        // method when they time out.
        Discarding = true;
        // The watchers are stopped and disposed, and the change log is closed, before waiting on
        // running work.
        WormWatcherStop();
        if (WormWatcherList != null)
        {
            foreach (FileSystemWatcher fs in WormWatcherList)
            {
                fs.Dispose();
            }
        }
        if (RenameWatchers != null)
        {
            foreach (FileSystemWatcher fs in RenameWatchers)
            {
                fs.Dispose();
            }
        }
        if (ModuleLogFile != null)
            ModuleLogFile.FileClose();

        // The waits allow about 5 s for the disk-space check, about 10 s for a snapshot (1000
        // steps) and about 60 s for the status to leave RUN_INIT (6000 steps), each polled every
        // 10 ms.
        if (ModuleStatus == Definitions.Status.AACALCDISKSPACE)
        {
            i = 500;
            AbortCheck = true;
            while (AbortCheck)
            {
                Thread.Sleep(10);
                if (i-- == 0)
                    break;
            }
        }
        // abort a running snapshot
        if ( ModuleStatus >= Definitions.Status.AASNAPSHOT && ModuleStatus <= Definitions.Status.AAPAUSETIMEDBACKUP)
        {
            i = 1000;
            AbortSnapshot = true;
            while (AbortSnapshot)
            {
                Thread.Sleep(10);
                if (i-- == 0)
                    break;
            }
        }
        // Nothing here changes ModuleStatus, so this loop ends only when other code moves it out
        // of RUN_INIT or the 6000 steps run out.
        if (ModuleStatus == Definitions.Status.RUN_INIT)
        {
            i = 6000;
            while (ModuleStatus == Definitions.Status.RUN_INIT)
            {
                Thread.Sleep(10);
                if (i-- == 0)
                    break;
            }
        }
        if (ModuleManagerLogFile != null)
            ModuleManagerLogFile.FileClose();

        // For the change log and the error log, the name of the open file is preferred and the
        // rebuilt default path is the fallback. The results XML and the module's error and changes
        // folders are removed; folders are deleted recursively.
        if (DeleteFiles)
        {

            if (ModuleLogFile != null && File.Exists(ModuleLogFile.FileName))
            {
                File.Delete(ModuleLogFile.FileName);
            }
            else if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + ".dat"))
            {
                File.Delete(XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + ".dat");
            }
            if (ModuleManagerLogFile != null && File.Exists(ModuleManagerLogFile.FileName))
            {
                File.Delete(ModuleManagerLogFile.FileName);
            }
            else if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + Fenriro.Common.Properties.FileNames.Default.MODULE_ERRORLOG))
            {
                File.Delete(XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + Fenriro.Common.Properties.FileNames.Default.MODULE_ERRORLOG);
            }
            if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.RESULTS_DIR + "\\" + InternalModule.ModuleName + ".xml"))
            {
                File.Delete(XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.RESULTS_DIR + "\\" + InternalModule.ModuleName + ".xml");
            }
            if (Directory.Exists(XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.ERROR_DIR + "\\" + InternalModule.ModuleName))
            {
                Directory.Delete(XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.ERROR_DIR + "\\" + InternalModule.ModuleName, true);
            }
            if (Directory.Exists(XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.CHANGES_DIR + "\\" + InternalModule.ModuleName))
            {
                Directory.Delete(XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.CHANGES_DIR + "\\" + InternalModule.ModuleName, true);
            }

        }


    }
    #endregion

    #region snapshot code
    // updates global results and errors with one folder snapshot list
    private void WriteResults(ref XMLResults xResults, ref XMLErrors xErrors, Boolean FirstTime)
    {

        // A true return from AddResult is treated as failure and thrown as an exception. The
        // braced block after it is a plain scope that runs whenever nothing was thrown.
        Exception ex;
        // write results out
          if (XMLResultsCollectionFile.AddResult(ref xResults, InternalModule.ModuleName, out ex))
            throw new Exception("Error setting old Oops!Backup results file: " + InternalModule.ModuleName + ": " + ex.Message + ", " + ex.StackTrace);
          {
              // Both branches call Postpone on its abort path, which sets PreviousAutoSnapshotTime
              // to the snapshot time with seconds cleared and resets the postponement. A manual
              // success with no pending retry skips this and leaves the auto time alone.
              if (xResults.SnapshotResult == Definitions.OperationResults.SUCCESS)
              {

                  PreviousSnapshotTime = xResults.SnapshotTime;
                  if (xResults.ManualBackup == false && PostponedData.TryAgain == false)
                  {
                      Postpone(false, false, true, xResults.SnapshotTime);
                  }
                  else if (PostponedData.TryAgain == true)
                  {
                      Postpone(false, false, true, xResults.SnapshotTime);
                  }
              }
              // Updated for every result, failed ones included, in line with LastSnapshotInList at
              // init.
              LastSnapshotInList = xResults.SnapshotTime;
          }
       // The errors document is written only when the snapshot has at least one error.
       if (xErrors.SnapshotErrors.Count > 0 )
       {
         LOG(Verb.Low,"Writing "+xErrors.SnapshotErrors.Count.ToString() + " errors to "+ InternalModule.ModuleName+ " for snapshot time "+xErrors.SnapshotTime.ToString());
         XMLErrorsFile.SetDocument(ref xErrors, InternalModule.ModuleName);
       }
     }


    #endregion
    #region eventhandlers
    #endregion

    /// <summary>
    /// Holds the postponement state. The constructor's defaults, with TryAgain false, MinValue
    /// times and a zero count, mean no postponement; PostponeCancel restores them by replacing the
    /// instance.
    /// </summary>
    public class PostponedClass
    {
        public bool TryAgain;
        public DateTime LastAttempt;
        public DateTime OriginalTime;
        /// <summary>
        /// Raised once per PostponeNormally call and checked before raising, which allows three
        /// postponements.
        /// </summary>
        public int RetryCount;
        public PostponedClass()
        {
            TryAgain = false;
            LastAttempt = DateTime.MinValue;
            OriginalTime = DateTime.MinValue;
            RetryCount = 0;
        }
    }

    /// <summary>
    /// Verbosity levels passed to LOG, numbered 0 to 2; this file uses only High and Low.
    /// </summary>
    private enum Verb : int
    {
        Higher = 2,
        High = 1,
        Low = 0,
    }
  }
}
