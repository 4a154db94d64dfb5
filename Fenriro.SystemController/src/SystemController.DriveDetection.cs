using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.IO;
using System.Timers;
using System.ComponentModel;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Management;

using Fenriro.Remoting;
using Fenriro.Common;
using static Fenriro.Common.Definitions;

namespace Fenriro.SystemController
{
    public partial class SystemController : ISystemController
    {

        /*__________________________________________________________________________________________________________________________
         *                             REMOTING IMPLEMENTATION OF SYSTEM CONTROLLER INTERFACE                                       |
         * _________________________________________________________________________________________________________________________|
         */


        public long GetRestoreFileSize(XMLRestoreParameters xRestoreParams)
        {


            // Only files have a restore size. Every other entry reports 0.
            if (xRestoreParams.IsFile == false) return 0;
            
            
            //if the snapshot time is nothing (00:00:00 1/1/1) then we're talking about the latest. In that case just get the size of the source file
            if (xRestoreParams.SnapshotTime == DateTime.MinValue)
                return WhCopyUtilities.Win32GetFileSize(xRestoreParams.SourcePath);
            
            // Builds the full snapshot name as SourcePath + "-yyyy-MM-dd HH-mm-ss.alt", with each
            // part zero-padded. Month 3 becomes "03" and hour 7 becomes "07", so the name matches
            // the stamped file on disk exactly.
            string snapPath = xRestoreParams.SourcePath + "-" + xRestoreParams.SnapshotTime.Year.ToString("0000") + "-" + xRestoreParams.SnapshotTime.Month.ToString("00") + "-" + xRestoreParams.SnapshotTime.Day.ToString("00") + " " + xRestoreParams.SnapshotTime.Hour.ToString("00") + "-" + xRestoreParams.SnapshotTime.Minute.ToString("00") + "-" + xRestoreParams.SnapshotTime.Second.ToString("00") + ".alt";

             // An .alt stamped exactly at the requested second is a full copy, so its size is
             // returned without scanning the directory.
             if (WhCopyUtilities.FileExists(snapPath))
                 return WhCopyUtilities.Win32GetFileSize(snapPath);

            //First get all alt and dlt files
             string deltadirectory = WhCopyUtilities.PathGetDirectoryName(xRestoreParams.SourcePath);
             string deltafilenamepattern = WhCopyUtilities.PathGetFileName(xRestoreParams.SourcePath) + "-*";

             List<String> splitPaths = WhCopyUtilities.Win32GetFilePattern_WithFullPattern(deltadirectory, deltafilenamepattern);

             // No stamped versions exist, so the size of LatestPath is the answer, or 0 when that
             // file is missing.
             if (splitPaths.Count == 0)
             {
                 if(WhCopyUtilities.FileExists(xRestoreParams.LatestPath) == false) return 0;
                 return WhCopyUtilities.Win32GetFileSize(xRestoreParams.LatestPath);
             }

             //for each one see if it's corresponding file exists

             SortedList<DateTime, int> deltapositions = new SortedList<DateTime, int>();

             foreach (string s in splitPaths)
             {
                 string newPath = WhCopyUtilities.RemoveTimeStamp(WhCopyUtilities.PathGetFileName(s));
                 string newPathName = WhCopyUtilities.PathGetFileName(xRestoreParams.SourcePath);
                 // The wildcard pattern can also catch other files whose names start with the
                 // source name and a dash. Only entries whose RemoveTimeStamp result equals the
                 // source file name are kept.
                 if (newPath == newPathName)
                 {
                     // Value 0 marks a full .alt snapshot and 1 marks a .dlt delta. Files with any
                     // other extension are dropped.
                     if (s.EndsWith(".alt"))
                         deltapositions.Add(WhCopyUtilities.ReturnTimeStamp(s), 0);
                     else if (s.EndsWith(".dlt"))
                         deltapositions.Add(WhCopyUtilities.ReturnTimeStamp(s), 1);
                 }
             }


             DateTime latestmatch = DateTime.MinValue;
             bool isDeltaFile = false;
             
             // Rebuilds the requested time to whole seconds, dropping any sub-second ticks. A
             // snapshot taken at the same second as a file's stamp then compares equal to that key
             // rather than after it.
             DateTime rtimestamp = new DateTime(xRestoreParams.SnapshotTime.Year, xRestoreParams.SnapshotTime.Month, xRestoreParams.SnapshotTime.Day, xRestoreParams.SnapshotTime.Hour, xRestoreParams.SnapshotTime.Minute, xRestoreParams.SnapshotTime.Second);
             // SortedList enumerates keys in ascending order, so the first key at or after the
             // requested time is the earliest snapshot that still covers it. Later keys are never
             // looked at.
             foreach (KeyValuePair<DateTime, int> item in deltapositions)
             {
                 if (rtimestamp <= item.Key)
                 {
                     latestmatch = item.Key;
                     if (item.Value == 1)  //dlt files are the only case that's ever associated with a value of 1.
                         isDeltaFile = true;
                     break;
                 }
             }

             // MinValue doubles as "nothing found". Every stamp earlier than the requested time
             // leaves it unset and falls through to LatestPath.
             if (latestmatch != DateTime.MinValue)
             {
                 if (isDeltaFile == false)
                 {
                     string altpath = xRestoreParams.SourcePath + "-" + latestmatch.Year.ToString("0000") + "-" + latestmatch.Month.ToString("00") + "-" + latestmatch.Day.ToString("00") + " " +latestmatch.Hour.ToString("00") + "-" + latestmatch.Minute.ToString("00") + "-" + latestmatch.Second.ToString("00") + ".alt";
                     return WhCopyUtilities.Win32GetFileSize(altpath);
                 }
                 //dlt file. now we must find the alt version
                 else
                 {
                   
                     string dlt = xRestoreParams.SourcePath + "-" + latestmatch.Year.ToString("0000") + "-" + latestmatch.Month.ToString("00") + "-" + latestmatch.Day.ToString("00") + " " +latestmatch.Hour.ToString("00") + "-" + latestmatch.Minute.ToString("00") + "-" + latestmatch.Second.ToString("00") + ".dlt";

                     string origfilename = WhCopyUtilities.PathGetFileName(dlt);
                     // The directory comes from the rebuilt .dlt path, so the .alt path below
                     // lands in the same directory as the deltas.
                     string dir = WhCopyUtilities.AddFinalSlashToPath(WhCopyUtilities.PathGetDirectoryName(dlt));

                     origfilename = WhCopyUtilities.RemoveTimeStamp(origfilename);

                     bool match = false;
                     //search through contents of delta directory again, this time looking for .alt entries.
                     foreach (KeyValuePair<DateTime, int> item in deltapositions)
                     {
                         // Walks the same sorted list again. Entries up to and including the
                         // matched delta are skipped, and the first .alt after it gives the size.
                         // If no later .alt exists, the size of LatestPath is used instead.
                         if (item.Key == latestmatch)
                             match = true;
                         else if (match)
                         {
                             if (item.Value != 1)
                             {
                                 //because we're applying the alt files in order, we ALWAYS get the size of the alt file
                                 string altpath = dir + origfilename + "-" + item.Key.Year.ToString("0000") + "-" + item.Key.Month.ToString("00") + "-" + item.Key.Day.ToString("00") + " " + item.Key.Hour.ToString("00") + "-" + item.Key.Minute.ToString("00") + "-" + item.Key.Second.ToString("00") + ".alt";
                                 return WhCopyUtilities.Win32GetFileSize(altpath);
                             }
                         }
                     }
                     //didn't find any so get the size of the latest delta file
                     return WhCopyUtilities.Win32GetFileSize(xRestoreParams.LatestPath);
                 }
             }
             else
             {
                 if(WhCopyUtilities.FileExists(xRestoreParams.LatestPath) == false) return 0;
                 //return the size of the latest delta file
                return WhCopyUtilities.Win32GetFileSize(xRestoreParams.LatestPath);
            }

        }
        
        




        public ReturnResult RestoreModule(string ModuleName,List<XMLRestoreParameters> xRestoreParameterList, ref MessageEventArgs ReturnMessage)
        {

            LOG("RECEIVED REQUEST: " + MethodInfo.GetCurrentMethod().Name);

            ReturnMessage = null;
            int returnCode;
            // The operation name is passed so CheckModuleLogic can decide whether this request is
            // allowed for the module. Its returnCode becomes the message ID on refusal.
            if (CheckModuleLogic(MethodInfo.GetCurrentMethod().Name, ModuleName, out returnCode) == false)
            {
                ReturnMessage = new MessageEventArgs(returnCode, new ModuleErrorStruct(ModuleName, 0),"","", MessageSeverity.Error);
                return ReturnResult.Failure;
            }

            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {

                // Only the first module with this name is changed, because the method returns
                // inside the loop.
                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    //turn this module to restore mode
                    NewMaster.ModuleList[i].Action = ModuleActions.FenriroRestore;
                    // A fresh list replaces any earlier restore parameters instead of adding to
                    // them. Later changes to the caller's list object do not reach the module.
                    NewMaster.ModuleList[i].RestoreParameterList = new List<XMLRestoreParameters>();
                    foreach (XMLRestoreParameters p in xRestoreParameterList)
                        NewMaster.ModuleList[i].RestoreParameterList.Add(p);

                    // Changes are made on NewMaster and take effect only through Submit. A true
                    // return from Submit is treated as failure, and ReturnMessage comes from
                    // Submit.
                    if (Submit(Timeouts.xmlMaster, out ReturnMessage)) return ReturnResult.Failure;
                    else return ReturnResult.Success;

                }
            }

            // Reached only when no module in NewMaster has this name.
            ReturnMessage = new MessageEventArgs(CommandMessages.ModuleNameNotFound, new ModuleErrorStruct(ModuleName, 0),"","", MessageSeverity.Error);
            return ReturnResult.Failure;



        }
        public ReturnResult AbortRestore(string ModuleName, out MessageEventArgs ReturnMessage)
        {

            LOG("RECEIVED REQUEST: " + MethodInfo.GetCurrentMethod().Name);

            ReturnMessage = null;
            int returnCode;
            if (CheckModuleLogic(MethodInfo.GetCurrentMethod().Name, ModuleName, out returnCode) == false)
            {
                ReturnMessage = new MessageEventArgs(returnCode, new ModuleErrorStruct(ModuleName, 0),"","", MessageSeverity.Error);
                return ReturnResult.Failure;
            }

            for (int i = 0; i < NewMaster.ModuleList.Count; i++)
            {

                if (NewMaster.ModuleList[i].ModuleName == ModuleName)
                {
                    //turn this module to abort restore mode
                    NewMaster.ModuleList[i].Action = ModuleActions.FenriroAbortRestore;
                    // Same rule as RestoreModule: the abort is sent through Submit, and a true
                    // return means failure.
                    if (Submit(Timeouts.xmlMaster, out ReturnMessage)) return ReturnResult.Failure;
                    else return ReturnResult.Success;

                }
            }

            ReturnMessage = new MessageEventArgs(CommandMessages.ModuleNameNotFound, new ModuleErrorStruct(ModuleName, 0),"","", MessageSeverity.Error);
            return ReturnResult.Failure;



        }

        /*__________________________________________________________________________________________________________________________
         *                             INTERNAL IMPLEMENTATION TO THE LOGICAL DRIVE METHODS                                         |
         * _________________________________________________________________________________________________________________________|
         */


        
        private void OnDriveArrived(object sender, DriveDetectorEventArgs e)
        {
            // Only the latest arrival is kept. A second arrival before the timer fires overwrites
            // the first one's arguments.
            DriveArrivedArgs = e;
            DriveTimer.Enabled = true;   

        }

        private void OnDriveRemoved(object sender, DriveDetectorEventArgs e)
        {
            try
            {              
                LogicalDrive drv = new LogicalDrive();

                drv = null;
                for (int i = 0; i < LogicalDrives.Count; i++)
                {
                    // Drives are matched on the device ID without its colon, that is the drive
                    // letter ("E") or a mount point ("/media/usb"), compared case-sensitively.
                    if (LogicalDrives[i].DeviceID.TrimEnd(':') == e.Drive.TrimEnd(':'))
                    {
                        drv = LogicalDrives[i];
                        break;
                    }
                }



                if (drv != null)
                {
                    LogicalDrives.Remove(drv);



                    //determine which event to fire based on whether its the chosen drive or not, then fire it
                    if (drv.VolumeSerialNumber == xMaster.DeviceID)
                    {
                        if (chosenDriveDisconnected != null)
                        {
                            chosenDriveDisconnected(this, new DriveEventArgs(e.Drive));
                        }

                    }
                    else
                    {
                        if (driveDisconnected != null)
                        {
                            driveDisconnected(this, new DriveEventArgs(e.Drive));
                        }
                    }

                }
            }
            catch (Exception ex)
            {

                // Logging the failure can itself throw. That second exception is logged too, so
                // neither leaves the handler.
                try
                {
                    LOG("Exception in OnDriveRemoved: " + ex.Message + ": " + ex.StackTrace);
                    LOG("Event Arguments: " + e.Drive);
                    LogDrives();
                }
                catch (Exception newex)
                {
                    LOG("Exception in OnDriveRemoved Logging code: " + newex.Message + ": " + newex.StackTrace);
                }
              
            }
        }
        private void DriveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {



            try
            {

                // The timer is switched off first, so one arrival is processed once even if the
                // work below is slow or throws.
                DriveTimer.Enabled = false;



                LogicalDrive lg = new LogicalDrive();

                // A false return means the drive was read into lg. The arrival letter gets a colon
                // appended, so "E" is queried as "E:".
                if (Hardware.GetSingleLogicalDrive(ref lg, DriveArrivedArgs.Drive + ":") == false)
                {


                    // The list is changed under ModifyDrivesLock, the same lock the refresh
                    // methods hold while rebuilding it.
                    lock (ModifyDrivesLock)
                    {
                        LogicalDrives.Add(lg);
                    }

                    if (lg.VolumeSerialNumber != null)
                    {
                        if (lg.VolumeSerialNumber == xMaster.DeviceID)
                        {
                            // A matching volume serial alone is not enough. When the master holds
                            // a UNC path, the drive's UNC path must also match it, ignoring case.
                            if (xMaster.DeviceUNC == null || xMaster.DeviceUNC == "" || String.Compare(Hardware.Pathing.GetUNCPath(lg), xMaster.DeviceUNC, true) == 0)
                            {

                                if (chosenDriveConnected != null)
                                {
                                    LOG("Chosen drive connected: " + DriveArrivedArgs.Drive);
                                    chosenDriveConnected.Invoke(this, new DriveEventArgs(DriveArrivedArgs.Drive));



                                }
                                // The chosen drive raises only ChosenDriveConnected. Falling through would also raise
                                // the general arrival event DriveConnected.
                                return;
                            }
                        }
                    }

                    // Reached for any drive that is not the chosen one, including a chosen serial
                    // whose UNC path does not match, or a drive with no serial.
                    if (driveConnected != null)
                    {
                        driveConnected.Invoke(this, new DriveEventArgs(DriveArrivedArgs.Drive));

                    }





                }


            }

            catch (Exception ex)
            {

                try
                {
                    LOG("Exception in DriveTimer_Elapsed: " + ex.Message + ": " + ex.StackTrace);

                    LOG("Event Arguments: " + DriveArrivedArgs.Drive);

                    LogDrives();
                }
                catch (Exception newex)
                {
                    LOG("Exception in DriveTimer_Elapsed Logging code: " + newex.Message + ": " + newex.StackTrace);
                }
            }












        }
        public ReturnResult RefreshLogicalDrives(ref List<LogicalDrive> DriveList)
        {

            MessageEventArgs ReturnMessage;

            //get state before refresh
            bool Previous = IsChosenDriveConnected(out ReturnMessage);

            LogicalDrives.Clear();
            bool success;
            lock (ModifyDrivesLock)
            {
                success = Hardware.GetLogicalDrives(ref LogicalDrives);
            }


            // A true return from GetLogicalDrives is treated as failure. DriveList is then left as
            // it was and no event is raised.
            if (success == true)
                return ReturnResult.Failure;

            // The caller receives the same list object the controller keeps, not a copy.
            DriveList = LogicalDrives;

            //get state after refresh
            if (IsChosenDriveConnected(out ReturnMessage) != Previous)
            {
                //means the drive has either arrived or removed since the last check. Can happen if there is no windows event to notify of the addition or subtraction

                //get the new state
                if (Previous == false)
                {

                    DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                    LogicalDrive arrivingdrive = new LogicalDrive();
                    GetChosenDrive(ref arrivingdrive, out ReturnMessage);
                    driveargs.Drive = arrivingdrive.DeviceID.TrimEnd(':');
                    LOG("Drive Arrived 2 - DriveFireIfStale");
                    OnDriveArrived(this, driveargs);
                }
                else
                {
                    DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                    // DeviceName is built as DeviceID + " " + VolumeName + " (" + DriveType + ")",
                    // so "E: Backup (Local Disk)" yields "E:". A DeviceName shorter than two
                    // characters makes Substring throw.
                    driveargs.Drive = xMaster.DeviceName.Substring(0, 2);
                    LOG("Drive Removed 2 - DriveFireIfStale");
                    if (chosenDriveDisconnected != null)
                    {
                        chosenDriveDisconnected(this, new DriveEventArgs(driveargs.Drive));
                    }
                }
            
            }

            return ReturnResult.Success;
        }

        private void LogDrives()
        {

            try
            {

                foreach (LogicalDrive lg in LogicalDrives)
                {

                    LOG("-- DRIVE --");
                    LOG("Description: " + lg.Description);
                    LOG("Device ID: " + lg.DeviceID);
                    LOG("Drive Type: " + lg.DriveType);
                    LOG("Drive Type ID : " + lg.DriveTypeID);
                    LOG("FileSystem: " + lg.FileSystem);
                    LOG("Free Space: " + lg.FreeSpace);
                    LOG("Name: " + lg.Name);
                    LOG("Size: " + lg.Size);
                    LOG("Volume Name: " + lg.VolumeName);
                    LOG("Volume Serial Number: " + lg.VolumeSerialNumber);
                    LOG("----------------");


                }

            }
            catch (Exception ex)
            {
                // Logging drives never throws to its callers, which call it from their own
                // exception handlers.
                LOG("Exception in Log Drives: " + ex.Message + ": " + ex.StackTrace);
            }
        }



        public ReturnResult RefreshLogicalDrivesNoTimeout(ref List<LogicalDrive> DriveList)
        {

            //get state before refresh
            MessageEventArgs ReturnMessage;
            bool Previous = IsChosenDriveConnected(out ReturnMessage);

            LogicalDrives.Clear();
            bool success;
            lock (ModifyDrivesLock)
            {
                success = Hardware.GetLogicalDrivesNoTimeout(ref LogicalDrives);
            }

            
            if (LogicalDrives.Count == 0)
            {
                LOG("NO LOGICAL DRIVES RETURNED");
            }
            else
            {
                LogDrives();
            }

            // Same rule as RefreshLogicalDrives: true from the hardware call means failure. Here
            // the drives are logged before that check, so the log shows whatever the call
            // returned.
            if (success == true)
                return ReturnResult.Failure;

            DriveList = LogicalDrives;

            //get state after refresh
            if (IsChosenDriveConnected(out ReturnMessage) != Previous)
            {
                //means the drive has either arrived or removed since the last check. Can happen if there is no windows event to notify of the addition or subtraction

                //get the new state
                if (Previous == false)
                {
                    
                    DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                    LogicalDrive arrivingdrive = new LogicalDrive();
                    GetChosenDrive(ref arrivingdrive, out ReturnMessage);
                    driveargs.Drive = arrivingdrive.DeviceID;
                    LOG("Drive Arrived 2 - DriveFireIfStale");
                    OnDriveArrived(this, driveargs);
                }
                else
                {
                    DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                    driveargs.Drive = xMaster.DeviceName.Substring(0, 2);
                    LOG("Drive Removed 2 - DriveFireIfStale");
                    if (chosenDriveDisconnected != null)
                    {
                        chosenDriveDisconnected(this, new DriveEventArgs(driveargs.Drive));
                    }
                
                }

            }

            return ReturnResult.Success;
        }



        /// <summary>
        /// Determines if the chosen drive is a USB drive or not 
        /// </summary>
        public bool IsChosenDriveUSB()
        {

             // Reads the flag stored in the master. No hardware is queried.
             return xMaster.DeviceIsUSB;
        }



        public void ListLogicalDrives(ref List<LogicalDrive> DriveList)
        {

            // Hands out the controller's own list, not a copy.
            DriveList = LogicalDrives;

        }



        public ReturnResult GetChosenDrive(ref LogicalDrive LogicalDrive, out MessageEventArgs ReturnMessage)
        {

            ReturnMessage = null;

            //if this is a UNC backup, this should only be run if we know the drive is actually there. build the logicaldrive manually if so

            if (xMaster.UNCBackupPath != null && xMaster.UNCBackupPath != "")
            {
                // The UNC drive is fetched only while the cache is empty. Once filled it is reused
                // without checking the share again.
                if (CachedUNCDrive == null)
                {
                    if (Hardware.GetUNCDrive(xMaster.UNCBackupPath, xMaster.DestinationFolder, "", out CachedUNCDrive, true) == ReturnResult.Failure)
                    {
                        /*No UNC drive present. Return the null*/
                        return ReturnResult.Failure;
                    }
                }

                LogicalDrive = CachedUNCDrive;
                // LogicalDrive is set to the cached drive even when the result is Failure, so
                // callers get that object either way.
                if (CachedUNCDrive.DeviceID != null && CachedUNCDrive.DeviceID != "")
                    return ReturnResult.Success;


            }
            else
            {
                foreach (LogicalDrive lg in LogicalDrives)
                {

                    if (lg.VolumeSerialNumber != null)
                    {
                        if (lg.VolumeSerialNumber == xMaster.DeviceID)
                        {
                            //having matching volume serial numbers isnt enough. It might be a network drive with UNC mapped to a local drive, both of which have a volume serial number, because they're the same drive.
                            //verify by checking that the UNC path matches the master's sourcename.
                            if (xMaster.DeviceUNC == null || xMaster.DeviceUNC == "" || String.Compare(Hardware.Pathing.GetUNCPath(lg), xMaster.DeviceUNC, true) == 0)
                            {

                                LogicalDrive = lg;

                                //keep a resident copy of the logical hardware drive in the system controller for quicker reads. This shouldn't hurt anything, even if we aren't taking advantage of it right now.


                                ChosenDrive = lg;

                                //if the devicename is different, update the master
                                String NewDeviceName = lg.DeviceID + " " + lg.VolumeName + " (" + lg.DriveType + ")";

                                if (NewDeviceName != xMaster.DeviceName)
                                {
                                    NewMaster.DeviceName = NewDeviceName;


                                    // Every module action is cleared before the master is sent.
                                    // The send below then carries the new device name and no
                                    // module action.
                                    foreach (XMLModule m in NewMaster.ModuleList)
                                    {
                                        m.Action = ModuleActions.NOACTIONINDICATED;
                                    }


                                    SortedList<string, int> NameList = new SortedList<string, int>();

                                    string Output;

                                    int _ReturnValue = XMLMasterSendReceive(Timeouts.xmlMaster, out  NameList, out Output);
                                    // Return values 1 and 2 count as a successful master update.
                                    // Any other value leaves ReturnMessage null.
                                    if (_ReturnValue == 1 || _ReturnValue == 2)
                                    {
                                        //xMaster change succeded
                                        ReturnMessage = new MessageEventArgs(Messages.DriveUpdated, new ModuleErrorStruct("", 0),"","", MessageSeverity.Error);
                                    }
                                }



                                // Success is returned once the drive matches, whether or not the
                                // master update went through.
                                return ReturnResult.Success;
                            }
                        }
                    }



                }
            }

            //If we're here none of the logicaldrives matched

            return ReturnResult.Failure;

        }



        public void DriveFireEventIfStale()
        {

            MessageEventArgs ReturnMessage;

            LogicalDrive newDrive = new LogicalDrive();

            // Two cases follow. If the chosen drive looks disconnected, this checks whether it has
            // come back. If it looks connected, this checks whether it has actually gone.
            if (IsChosenDriveConnected(out ReturnMessage) == false)
            {

                //check to see if it reconnected. If so, fire the event again just so the controller knows. Otherwise don't do anything; things will already happening automatically.
                //here the event is being fired because something like showmenu might have just been called and it will be stale info to check for the thing that we actually want.
                if (xMaster.UNCBackupPath != null && xMaster.UNCBackupPath != "")
                {

                    if (Hardware.GetUNCDrive(xMaster.UNCBackupPath, xMaster.DestinationFolder, "", out CachedUNCDrive, true) == ReturnResult.Success)
                    {
                        if (chosenDriveConnected != null)
                        {
                            LOG("Chosen drive connected: " + xMaster.UNCBackupPath);
                            chosenDriveConnected(this, new DriveEventArgs(xMaster.UNCBackupPath));

                        }
                        return;
                    }
                }
                else if (Hardware.RetryLogicalDrive(ref newDrive, ref xMaster) == false)
                {
                    DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                    driveargs.Drive = newDrive.DeviceID;
                    LOG("Drive Arrived - DriveFireIfStale");
                    OnDriveArrived(this, driveargs);
                    return;
                }
            }
            else
            {      //means it might be stale info. This is the only case where we have to do this because the other event (drive left some other way but this was the chosen one) will always take care of the one like this
                if (xMaster.UNCBackupPath != null && xMaster.UNCBackupPath != "")
                {
                    // For a UNC target, an unreachable share is the only sign of disconnection.
                    // CachedUNCDrive is refreshed by this call either way.
                    if (Hardware.GetUNCDrive(xMaster.UNCBackupPath, xMaster.DestinationFolder, "", out CachedUNCDrive, true) == ReturnResult.Failure)
                    {
                        if (chosenDriveDisconnected != null)
                        {
                            LOG("Chosen drive disconnected: " + xMaster.UNCBackupPath);
                            chosenDriveDisconnected(this, new DriveEventArgs(xMaster.UNCBackupPath));

                        }
                        return;
                    }

                }
                else
                {
                    // A true return means the chosen drive could not be read. Listeners get ChosenDriveDisconnected
                    // first, then the drive is removed from the list.
                    if (Hardware.RetryLogicalDrive(ref newDrive, ref xMaster))
                    {
                        DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                        driveargs.Drive = xMaster.DeviceName.Substring(0, 2);
                        LOG("Drive Removed - DriveFireIfStale");
                        if (chosenDriveDisconnected != null)
                        {
                            chosenDriveDisconnected(this, new DriveEventArgs(driveargs.Drive));
                        }
                        DriveDetectorEventArgs driveremove = new DriveDetectorEventArgs();
                        driveremove.Drive = newDrive.DeviceID;
                        OnDriveRemoved(this, driveremove);
                        return;
                    }
                    else
                    {
                        // A drive was read but is not the chosen one, by a missing serial, a
                        // different serial, or a UNC path that does not match. It is treated as a
                        // removal.
                        if (newDrive.VolumeSerialNumber == null || newDrive.VolumeSerialNumber != xMaster.DeviceID || (xMaster.DeviceUNC != null && xMaster.DeviceUNC != "" && String.Compare(Hardware.Pathing.GetUNCPath(newDrive), xMaster.DeviceUNC, true) != 0))
                        {
                            DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                            driveargs.Drive = xMaster.DeviceName.Substring(0, 2);
                            LOG("Drive Removed - DriveFireIfStale");
                            if (chosenDriveDisconnected != null)
                            {
                                chosenDriveDisconnected(this, new DriveEventArgs(driveargs.Drive));
                            }
                            DriveDetectorEventArgs driveremove = new DriveDetectorEventArgs();
                            driveremove.Drive = newDrive.DeviceID;
                            OnDriveRemoved(this, driveremove);
                        }
                    }
                }

            }
        }




        /// <summary>
        /// Same checks as the parameterless overload, but the connection state comes from the
        /// caller instead of IsChosenDriveConnected.
        /// </summary>
        public void DriveFireEventIfStale(bool CurrentlyConnected)
        {

            LOG("Received Refresh Drive Request: currently " + (CurrentlyConnected ? "connected" : "disconnected"));

            LogicalDrive newDrive = new LogicalDrive();

            //The controller needs to be notified anytime the refresh request is made, even if the drives havent changed.
            //The CP only sends the refresh request when it's becoming active.
            if (CurrentlyConnected == false)
            {

                //check to see if it reconnected. If so, fire the event again just so the controller knows. Otherwise don't do anything; things will already happening automatically.
                //here the event is being fired because something like showmenu might have just been called and it will be stale info to check for the thing that we actually want.
                if (xMaster.UNCBackupPath != null && xMaster.UNCBackupPath != "")
                {
                    LOG("UNC Path: " + xMaster.UNCBackupPath);

                    if (Hardware.GetUNCDrive(xMaster.UNCBackupPath, xMaster.DestinationFolder, "", out CachedUNCDrive, true) == ReturnResult.Success)
                    {
                        LOG("Connected");
                        if (chosenDriveConnected != null)
                        {
                            LOG("Firing event: Chosen drive connected: " + xMaster.UNCBackupPath);
                            chosenDriveConnected(this, new DriveEventArgs(xMaster.UNCBackupPath));

                        }
                        return;
                    }
                    else
                        LOG("Not connected");
                }
                else
                {
                    LOG("Not UNC Path");
                    if (Hardware.RetryLogicalDrive(ref newDrive, ref xMaster) == false)
                    {
                        DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                        driveargs.Drive = newDrive.DeviceID;
                        LOG("Drive Arrived - DriveFireIfStale");
                        OnDriveArrived(this, driveargs);
                        return;
                    }
                }
            }
            else
            {      //means it might be stale info. This is the only case where we have to do this because the other event (drive left some other way but this was the chosen one) will always take care of the one like this
                if (xMaster.UNCBackupPath != null && xMaster.UNCBackupPath != "")
                {

                    LOG("UNC Path: " + xMaster.UNCBackupPath);
                    if (Hardware.GetUNCDrive(xMaster.UNCBackupPath, xMaster.DestinationFolder, "", out CachedUNCDrive, true) == ReturnResult.Failure)
                    {
                        LOG("Not connected");
                        if (chosenDriveDisconnected != null)
                        {
                            LOG("Firing event: Chosen drive disconnected: " + xMaster.UNCBackupPath);
                            chosenDriveDisconnected(this, new DriveEventArgs(xMaster.UNCBackupPath));

                        }
                        return;
                    }
                    else
                    {
                        LOG("Connected");
                    }

                }
                else
                {
                    LOG("Not UNC Path");
                    if (Hardware.RetryLogicalDrive(ref newDrive, ref xMaster))
                    {
                        DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                        driveargs.Drive = xMaster.DeviceName.Substring(0, 2);
                        LOG("Drive Removed - DriveFireIfStale");
                        if (chosenDriveDisconnected != null)
                        {
                            chosenDriveDisconnected(this, new DriveEventArgs(driveargs.Drive));
                        }
                        DriveDetectorEventArgs driveremove = new DriveDetectorEventArgs();
                        driveremove.Drive = newDrive.DeviceID;
                        OnDriveRemoved(this, driveremove);
                        return;
                    }
                    else
                    {
                        if (newDrive.VolumeSerialNumber == null || newDrive.VolumeSerialNumber != xMaster.DeviceID || (xMaster.DeviceUNC != null && xMaster.DeviceUNC != "" && String.Compare(Hardware.Pathing.GetUNCPath(newDrive), xMaster.DeviceUNC, true) != 0))
                        {

                            DriveDetectorEventArgs driveargs = new DriveDetectorEventArgs();
                            driveargs.Drive = xMaster.DeviceName.Substring(0, 2);
                            LOG("Drive Removed - DriveFireIfStale");
                            if (chosenDriveDisconnected != null)
                            {
                                chosenDriveDisconnected(this, new DriveEventArgs(driveargs.Drive));
                            }
                            DriveDetectorEventArgs driveremove = new DriveDetectorEventArgs();
                            driveremove.Drive = newDrive.DeviceID;
                            OnDriveRemoved(this, driveremove);
                        }
                    }
                }
            }
        }


        public ReturnResult UpdateConnectedDrive(out LogicalDrive UpdatedDrive)
        {
            LogicalDrive ConnectedDrive = new LogicalDrive();
            UpdatedDrive = new LogicalDrive();

            bool foundMatch = false;
           

            int i = 0;

            if (xMaster.UNCBackupPath != null && xMaster.UNCBackupPath != "")
            {
                if (Hardware.GetUNCDrive(xMaster.UNCBackupPath, xMaster.DestinationFolder, "", out CachedUNCDrive, true) == ReturnResult.Failure)
                {
                    /*No UNC drive present. Return the null*/
                    return ReturnResult.Failure;
                }

                UpdatedDrive = CachedUNCDrive;
                // The cached UNC drive counts as connected only when its DeviceID is not empty.
                if (CachedUNCDrive.DeviceID != "")
                    return ReturnResult.Success;

            }
            else
            {
                foreach (LogicalDrive lg in LogicalDrives)
                {
                    i++;
                    if (lg.VolumeSerialNumber != null)
                    {
                        if (lg.VolumeSerialNumber == xMaster.DeviceID)
                        {
                            //having matching volume serial numbers isnt enough. It might be a network drive with UNC mapped to a local drive, both of which have a volume serial number, because they're the same drive.
                            //verify by checking that the UNC path matches the master's sourcename.
                            if (xMaster.DeviceUNC == null || xMaster.DeviceUNC == "" || String.Compare(Hardware.Pathing.GetUNCPath(lg), xMaster.DeviceUNC, true) == 0)
                            {
                                // A true return means the fresh read failed. The stale list entry
                                // is then left in place.
                                if (Hardware.GetSingleLogicalDrive(ref ConnectedDrive, lg.DeviceID.TrimEnd(':') + ":"))
                                    return ReturnResult.Failure;

                                foundMatch = true;
                                break;
                            }
                        }
                    }
                }

                if (foundMatch == true)
                {
                    // i counts the entries visited including the match, so i - 1 is the matched
                    // index. That entry is replaced with the freshly read drive.
                    LogicalDrives[i - 1] = ConnectedDrive;
                    UpdatedDrive = ConnectedDrive;
                    return ReturnResult.Success;
                }
            }

            return ReturnResult.Failure;



        }


        private bool AllowBackupButton(string ModuleName)
        {

            // Any schedule for this module that forbids manual runs disables the button, even if
            // other schedules allow it.
            foreach (ScheduleSettings s in xMaster.ScheduleList)
            {
                if (s.ModuleName == ModuleName)
                {
                    if (s.AllowManual == false)
                        return false;
                }
            }

            // For a UNC target the button is allowed without checking that the share is reachable.
            if (xMaster.UNCBackupPath != null && xMaster.UNCBackupPath != "")
            {
                return true;
            }
            else
            {
                // For a local target, the chosen drive must be in the current list, matched by
                // serial and, when set, by UNC path.
                foreach (LogicalDrive logicaldrive in LogicalDrives)
                {

                    if (logicaldrive.VolumeSerialNumber != null)
                    {
                        if (logicaldrive.VolumeSerialNumber == xMaster.DeviceID)
                        {
                            //having matching volume serial numbers isnt enough. It might be a network drive with UNC mapped to a local drive, both of which have a volume serial number, because they're the same drive.
                            //verify by checking that the UNC path matches the master's sourcename.
                            if (xMaster.DeviceUNC == null || xMaster.DeviceUNC == "" || String.Compare(Hardware.Pathing.GetUNCPath(logicaldrive), xMaster.DeviceUNC, true) == 0)
                            {
                                return true;
                            }
                        }
                    }

                }
            }
            //no match
            return false;

        }


    }
}
