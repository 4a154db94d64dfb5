/*
 * Finds backup sets on drives and builds backup destination paths for the SystemController.
 * GetAllXMLMasterFiles takes a snapshot of the logical drives and hands each one to
 * GetXMLMasterFilesFromDrive. That method reads every master file under the drive's ROOT_DEST
 * folder and tags it with the latest successful snapshot time found in its module results.
 * GetGlobalDestinationPath builds the per-process backup root from ChosenDrive or a UNC path, and
 * ConvertPathForRestore, BackupXMLMaster, GetDeadSpecialFolders and the trash queries all build on
 * it from the shared xMaster settings. SetHiddenFolders is a maintenance pass: it appends hidden
 * and system root entries to DefaultExcludes.txt, expires the debug trace file and aligns several
 * master settings before saving. The purge accessors only report state held in the PurgeErrors,
 * PurgeSize and PurgeDataThread fields.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using Fenriro.Common;
using Fenriro.Common.Properties;

namespace Fenriro.SystemController
{
    /// <summary>
    /// SystemController object.
    /// </summary>
    public partial class SystemController : ISystemController
    {
        /// <summary>
        /// Appends one RestoreXMLMasterEntry to xMasterList for each backup folder under this
        /// drive's ROOT_DEST folder that holds a readable master file. Entries already in the list
        /// are kept, so GetAllXMLMasterFiles can call this once per drive into one list. Folders
        /// without a master file, or whose master fails to load, add nothing.
        /// </summary>
        public void GetXMLMasterFilesFromDrive(ref List<RestoreXMLMasterEntry> xMasterList, LogicalDrive LogicalDrive, string PathToDestination)
        {
            string strDeviceID = "";
            // A null LogicalDrive leaves strDeviceID empty, which suits a UNC PathToDestination. A
            // drive with an empty or null DeviceID returns at once with nothing added.
            if (LogicalDrive != null)
            {
                strDeviceID = LogicalDrive.DeviceID;
                if (strDeviceID == null || strDeviceID == "")
                {
                    return;
                }
            }
            string strPath = "";
            // Builds the ROOT_DEST folder to scan. With no destination folder it sits at the drive
            // root, so "E" and "E:" both give "E:\" followed by ROOT_DEST. A UNC path is used
            // without the drive, a relative folder is joined under the drive, and a folder
            // starting with a single '\' is appended to the device ID with its final slash
            // removed.
            if (PathToDestination == "")
            {
                strPath = strDeviceID + (strDeviceID.EndsWith(":") ? @"\" : @":\") + ProductBrandManager.ROOT_DEST;
            }
            else if (PathToDestination.StartsWith(@"\\"))
            {
                strPath = WhCopyUtilities.AddFinalSlashToPath(PathToDestination) + ProductBrandManager.ROOT_DEST;
            }
            else if (!PathToDestination.StartsWith(@"\"))
            {
                strPath = WhCopyUtilities.AddFinalSlashToPath(strDeviceID) + WhCopyUtilities.AddFinalSlashToPath(PathToDestination) + ProductBrandManager.ROOT_DEST;
            }
            else
            {
                strPath = WhCopyUtilities.RemoveFinalSlashFromPath(strDeviceID) + WhCopyUtilities.AddFinalSlashToPath(PathToDestination) + ProductBrandManager.ROOT_DEST;
            }
            if (Directory.Exists(strPath))
            {
                // Each subfolder is one backup set, named by GetGlobalDestinationPath as up to six
                // characters of the process name, then '_' and the process ID.
                string[] strDestinationPaths = Directory.GetDirectories(strPath);
                bool bMasterFileExists;
                string strMasterFileName;
                foreach (string strTargetPath in strDestinationPaths)
                {
                    bMasterFileExists = false;
                    // The master file is looked for first under FENRIRO_SUBDIR and then, as a
                    // fallback, directly under DATA_DIR. Results are looked up the same way below.
                    strMasterFileName = strTargetPath + @"\" + ProductBrandManager.FENRIRO_SUBDIR + @"\" + XMLMasterFile.GetMasterFileName();
                    if (!File.Exists(strMasterFileName))
                    {
                        strMasterFileName = strTargetPath + @"\" + FileNames.Default.DATA_DIR + @"\" + XMLMasterFile.GetMasterFileName();
                        if (File.Exists(strMasterFileName))
                        {
                            bMasterFileExists = true;
                        }
                    }
                    else
                    {
                        bMasterFileExists = true;
                    }
                    if (bMasterFileExists)
                    {
                        // One results object is reused for every module of this master; each
                        // successful GetDocumentRestore refills it before its list is scanned.
                        XMLResultsCollection xResults = new XMLResultsCollection();
                        XMLMaster xMasterInner;
                        if (XMLMasterFile.GetRestoreDocument(out xMasterInner, strMasterFileName) == Definitions.ReturnResult.Success)
                        {
                            // Holds, per module, the time of its latest successful snapshot as a
                            // key; being sorted, the last key is the newest over all modules.
                            SortedList<DateTime, int> dtLatestSuccess = new SortedList<DateTime, int>();
                            foreach (XMLModule xModule in xMasterInner.ModuleList)
                            {
                                // Results for a module are read from
                                // FENRIRO_SUBDIR\DATA_DIR\RESULTS_DIR\<module> when that folder
                                // exists, otherwise from DATA_DIR\RESULTS_DIR\<module>. A failed
                                // read skips the module, so it adds no time.
                                if (Directory.Exists(strTargetPath + @"\" + ProductBrandManager.FENRIRO_SUBDIR + @"\" + FileNames.Default.DATA_DIR + @"\" + FileNames.Default.RESULTS_DIR + @"\" + xModule.ModuleName))
                                {
                                    if (XMLResultsCollectionFile.GetDocumentRestore(ref xResults, strTargetPath + @"\" + ProductBrandManager.FENRIRO_SUBDIR + @"\" + FileNames.Default.DATA_DIR + @"\" + FileNames.Default.RESULTS_DIR + @"\" + xModule.ModuleName) == Definitions.ReturnResult.Failure)
                                    {
                                        continue;
                                    }
                                }
                                else if (XMLResultsCollectionFile.GetDocumentRestore(ref xResults, strTargetPath + @"\" + FileNames.Default.DATA_DIR + @"\" + FileNames.Default.RESULTS_DIR + @"\" + xModule.ModuleName) == Definitions.ReturnResult.Failure)
                                {
                                    continue;
                                }
                                bool bSuccess = false;
                                int n;
                                // Walks the results from the end backward and stops at the first
                                // Success, so n points at the last successful entry in list order.
                                // If there is none, the loop ends with n at -1 and bSuccess false,
                                // and n is not used.
                                for (n = xResults.ResultsList.Count - 1; n > -1; --n)
                                {
                                    if (xResults.ResultsList[n].SnapshotResult == Definitions.OperationResults.Success)
                                    {
                                        bSuccess = true;
                                        break;
                                    }
                                }
                                if (bSuccess)
                                {
                                    // Two modules with the same snapshot time share one key; the
                                    // check and the empty catch keep a duplicate from stopping the
                                    // scan.
                                    if (!dtLatestSuccess.ContainsKey(xResults.ResultsList[n].SnapshotTime))
                                    {
                                        try
                                        { 
                                            dtLatestSuccess.Add(xResults.ResultsList[n].SnapshotTime, 0); 
                                        }
                                        catch { }
                                    }
                                }
                            }
                            // Example: module times 10:00 and 12:00 give 12:00 as the entry's
                            // time. A master whose modules have no successful snapshot is still
                            // listed, with DateTime.MinValue as its time.
                            if (dtLatestSuccess.Count > 0)
                            {
                                xMasterList.Add(new RestoreXMLMasterEntry(xMasterInner, LogicalDrive, dtLatestSuccess.Keys[dtLatestSuccess.Count - 1]));
                            }
                            else
                            {
                                xMasterList.Add(new RestoreXMLMasterEntry(xMasterInner, LogicalDrive, DateTime.MinValue));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maintenance pass in four steps. It collects hidden and system entries at each drive
        /// root, adds those not yet listed to DefaultExcludes.txt, expires the debug trace file,
        /// then aligns settings in the master document. Any exception not caught by an inner
        /// handler is logged by the outer catch and ends the pass.
        /// </summary>
        public void SetHiddenFolders()
        {
            try
            {
                List<string> Exclusions = new List<string>();
                List<LogicalDrive> lDrives = new List<LogicalDrive>();
                RefreshLogicalDrives(ref lDrives);
                foreach (LogicalDrive lDrive in lDrives)
                {
                    string strDeviceID = lDrive.DeviceID;
                    if (strDeviceID == null || strDeviceID == "")
                    {
                        continue;
                    }
                    // Only the top level of each drive root is examined; "C" and "C:" both give
                    // "C:\". Entries that are neither a folder nor a file when checked are
                    // skipped.
                    string strPath = strDeviceID + (strDeviceID.EndsWith(":") ? @"\" : @":\");
                    if (Directory.Exists(strPath))
                    {
                        string[] strObjects = Directory.GetFileSystemEntries(strPath);
                        foreach (string strInnerObject in strObjects)
                        {
                            if (Directory.Exists(strInnerObject))
                            {
                                DirectoryInfo dInfo = new DirectoryInfo(strInnerObject);
                                if (((dInfo.Attributes & System.IO.FileAttributes.Hidden) != 0) || ((dInfo.Attributes & System.IO.FileAttributes.System) != 0))
                                {
                                    Exclusions.Add(strInnerObject);
                                }
                            }
                            else if (File.Exists(strInnerObject))
                            {
                                FileInfo fInfo = new FileInfo(strInnerObject);
                                if (((fInfo.Attributes & System.IO.FileAttributes.Hidden) != 0) || ((fInfo.Attributes & System.IO.FileAttributes.System) != 0))
                                {
                                    Exclusions.Add(strInnerObject);
                                }
                            }
                        }
                    }
                }
                List<XMLExclude> xAutoIncExcl = new List<XMLExclude>();
                // DefaultExcludes.txt holds one exclusion per line as Path|FileFilter, the same
                // layout written back below.
                FileInfo fileAutoIncExcl = new FileInfo(XMLMasterFile.GetMasterPath() + @"\DefaultExcludes.txt");
                if (fileAutoIncExcl.Exists)
                {
                    StreamReader readAutoIncExcl = null;
                    try
                    {
                        readAutoIncExcl = fileAutoIncExcl.OpenText();
                        string aLine = "";
                        // A line without '|' makes split[1] throw. The empty catch then stops
                        // reading, keeping the entries read before that line, and finally closes
                        // the reader.
                        while ((aLine = readAutoIncExcl.ReadLine()) != null)
                        {
                            string[] split = aLine.Split(new char[] { '|' });
                            string strPath = split[0];
                            string strFileFilter = split[1];
                            XMLExclude exclInc = new XMLExclude();
                            exclInc.Path = strPath;
                            exclInc.FileFilter = strFileFilter;
                            xAutoIncExcl.Add(exclInc);
                        }
                    }
                    catch { }
                    finally 
                    {
                        if (readAutoIncExcl != null)
                        {
                            readAutoIncExcl.Close();
                        }
                    }
                }
                bool bFound;
                List<XMLExclude> newExcl = new List<XMLExclude>();
                // Skips every hidden entry already in the file, so repeated runs do not append the
                // same line twice.
                foreach (string strPath in Exclusions)
                {
                    bFound = false;
                    foreach (XMLExclude xExcl in xAutoIncExcl)
                    {
                        // Folder entries are matched on their path with a final slash added, and
                        // the filter is ignored for them.
                        if (File.Exists(strPath))
                        {
                            // A file matches an existing line when the filter is its name and the
                            // path is its drive root. "C:\pagefile.sys" gives filter
                            // "pagefile.sys" and path "C:\", which is the text up to and including
                            // the first '\'.
                            if (xExcl.FileFilter == Path.GetFileName(strPath) && xExcl.Path == strPath.Substring(0, (strPath.IndexOf('\\') + 1)))
                            {
                                bFound = true;
                                break;
                            }
                        }
                        else if (xExcl.Path == WhCopyUtilities.AddFinalSlashToPath(strPath))
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        // New lines use the same forms as the match above, so the next run finds
                        // them. A file becomes its drive root with its name as filter; a folder
                        // becomes its path with a final slash and an empty filter.
                        if (File.Exists(strPath))
                        {
                            XMLExclude xFileExcl = new XMLExclude();
                            xFileExcl.Path = strPath.Substring(0, (strPath.IndexOf('\\') + 1));
                            xFileExcl.FileFilter = Path.GetFileName(strPath);
                            newExcl.Add(xFileExcl);
                        }
                        else
                        {
                            XMLExclude xFolderExcl = new XMLExclude();
                            xFolderExcl.Path = WhCopyUtilities.AddFinalSlashToPath(strPath);
                            xFolderExcl.FileFilter = "";
                            newExcl.Add(xFolderExcl);
                        }
                    }
                }
                // The file is only touched when there is something new. New entries are appended
                // after existing lines, or a new file is created; a write error is ignored, and
                // lines written before it stay.
                if (newExcl.Count > 0)
                {
                    StreamWriter writeAutoIncExcl = null;
                    try
                    {
                        if (fileAutoIncExcl.Exists)
                        {
                            writeAutoIncExcl = fileAutoIncExcl.AppendText();
                        }
                        else
                        {
                            writeAutoIncExcl = fileAutoIncExcl.CreateText();
                        }
                        foreach (XMLExclude exclInc in newExcl)
                        {
                            writeAutoIncExcl.WriteLine(exclInc.Path + "|" + exclInc.FileFilter);
                        }
                    }
                    catch { }
                    finally
                    {
                        if (writeAutoIncExcl != null)
                        {
                            writeAutoIncExcl.Close();
                        }
                    }
                }

                FileInfo fileDlg;
                // DebugTraces.txt is deleted once its creation time is more than seven days old.
                // This runs before the master is read, so an expired trace file also switches
                // LogTraces off below unless DebugTraces2.txt exists.
                if (File.Exists(XMLMasterFile.GetMasterPath() + @"\DebugTraces.txt"))
                {
                    fileDlg = new FileInfo(XMLMasterFile.GetMasterPath() + @"\DebugTraces.txt");
                    if (DateTime.Now.Subtract(fileDlg.CreationTime).CompareTo(TimeSpan.FromDays(7)) > 0)
                    {
                        fileDlg.Delete();
                    }
                }

                XMLMaster xMasterInner = new XMLMaster();
                DateTime dtMasterTime;
                Exception eReasonGetXMLMaster;
                if (!XMLMasterFile.GetDocument(ref xMasterInner, false, out dtMasterTime, out eReasonGetXMLMaster))
                {
                    // setMaster records whether any setting below changed, so the document is
                    // written back only when something differs.
                    bool setMaster = false;
                    // LogTraces follows the trace files: at least 1 when either DebugTraces.txt or
                    // DebugTraces2.txt exists, 0 otherwise. A value already on the right side is
                    // left as it is, so 2 stays 2 while a file exists.
                    if (File.Exists(XMLMasterFile.GetMasterPath() + @"\DebugTraces.txt") || File.Exists(XMLMasterFile.GetMasterPath() + @"\DebugTraces2.txt"))
                    {
                        if (xMasterInner.LogTraces < 1)
                        {
                            xMasterInner.LogTraces = 1;
                            setMaster = true;
                        }
                    }
                    else
                    {
                        if (xMasterInner.LogTraces > 0)
                        {
                            xMasterInner.LogTraces = 0;
                            setMaster = true;
                        }
                    }
                    
                    // Any master with a UNC backup path is marked as a NAS device.
                    if (xMasterInner.UNCBackupPath != null && xMasterInner.UNCBackupPath != "" && !xMasterInner.DeviceIsNAS)
                    {
                        xMasterInner.DeviceIsNAS = true;
                        setMaster = true;
                    }

                    // A master that has DeviceUNC but no UNCBackupPath is moved to the UNC form.
                    // The UNC path becomes both the device name and the backup path, the device is
                    // marked NAS, and its DeviceID is cleared.
                    if ((xMasterInner.DeviceUNC != null && xMasterInner.DeviceUNC != "") && (xMasterInner.UNCBackupPath == null || xMasterInner.UNCBackupPath == ""))
                    {
                        xMasterInner.DeviceName = xMasterInner.DeviceUNC;
                        xMasterInner.UNCBackupPath = xMasterInner.DeviceUNC;
                        xMasterInner.DeviceIsNAS = true;
                        xMasterInner.DeviceID = "";
                        setMaster = true;
                    }

                    Exception eReasonSetXMLMaster;
                    if (setMaster && XMLMasterFile.SetDocument(ref xMasterInner, out eReasonSetXMLMaster))
                    {
                        LOG("EXCEPTION WHEN SETTING XML MASTER (SetHiddenFolders): " + eReasonSetXMLMaster.Message + ", " + eReasonSetXMLMaster.StackTrace);
                    }
                }
                else
                {
                    LOG("EXCEPTION WHEN GETTING XML MASTER: " + eReasonGetXMLMaster.Message + ", " + eReasonGetXMLMaster.StackTrace);
                }
            }
            catch (Exception eReason)
            {
                LOG("EXCEPTION WHEN SETTING HIDDEN FOLDERS: " + eReason.Message + ", " + eReason.StackTrace);
            }
        }
        /// <summary>
        /// Returns text from the end of the main error log (empty ModuleName) or of a module's
        /// error log. It does so only when StatusMessages.SendLogTail accepts ErrorNo; otherwise it
        /// returns an empty string.
        /// </summary>
        public string GetLogTail(string ModuleName, int ErrorNo)
        {
            if (!StatusMessages.SendLogTail(ErrorNo))
            {
                return "";
            }

            FileStream AnchorFile = null;
            try
            {
                string aLine;
                string LogTail = "";
                if (ModuleName == "")
                {
                    // The log is copied to a ".tmp" file and read from there. File.Copy here does
                    // not overwrite, so a leftover .tmp makes it throw and the fixed message is
                    // returned; finally deletes the copy either way.
                    File.Copy(XMLMasterFile.GetMasterPath() + @"\" + ProductBrandManager.ERROR_LOG, XMLMasterFile.GetMasterPath() + @"\" + ProductBrandManager.ERROR_LOG + ".tmp");
                    AnchorFile = new FileStream(XMLMasterFile.GetMasterPath() + @"\" + ProductBrandManager.ERROR_LOG + ".tmp", FileMode.Open, FileAccess.Read);
                }
                else
                {
                    File.Copy(XMLMasterFile.GetMasterPath() + @"\" + ModuleName + FileNames.Default.MODULE_ERRORLOG, XMLMasterFile.GetMasterPath() + @"\" + ModuleName + FileNames.Default.MODULE_ERRORLOG + ".tmp");
                    AnchorFile = new FileStream(XMLMasterFile.GetMasterPath() + @"\" + ModuleName + FileNames.Default.MODULE_ERRORLOG + ".tmp", FileMode.Open, FileAccess.Read);
                }
                // Reading starts at the end of the copy. Each ReadLastLine result, read as UTF-8
                // with "\n" as line break, is added on its own line in the order it is returned.
                AnchorFile.Seek(0, SeekOrigin.End);
                while ((aLine = WhCopyUtilities.ReadLastLine(AnchorFile, System.Text.Encoding.UTF8, "\n")) != null)
                {
                    LogTail = LogTail + aLine + Environment.NewLine;
                    // Stops once the text passes 3900 characters; the line that crossed the limit
                    // is kept, so the result can run slightly past it.
                    if (LogTail.Length > 3900)
                    {
                        break;
                    }
                }
                return LogTail;
            }
            catch
            {
                // Any failure, including a missing log file, returns this fixed text instead of
                // throwing.
                return "Could not get data from Oops Log File!";
            }
            finally
            {
                if (AnchorFile != null)
                {
                    AnchorFile.Close();
                }
                // Runs after the stream is closed so the copy can be deleted; a failed delete is
                // ignored.
                try
                {
                    if (ModuleName == "")
                    {
                        File.Delete(XMLMasterFile.GetMasterPath() + @"\" + ProductBrandManager.ERROR_LOG + ".tmp");
                    }
                    else
                    {
                        File.Delete(XMLMasterFile.GetMasterPath() + @"\" + ModuleName + FileNames.Default.MODULE_ERRORLOG + ".tmp");
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Returns the number of master entries found on all drives, or 0 when no drives are found.
        /// xMasterList is always a new list, empty in that case.
        /// </summary>
        public int GetAllXMLMasterFiles(out List<RestoreXMLMasterEntry> xMasterList, string PathToDestination)
        {
            xMasterList = new List<RestoreXMLMasterEntry>();
            List<LogicalDrive> lDrives = new List<LogicalDrive>();
            RefreshLogicalDrivesNoTimeout(ref lDrives);
            if (lDrives.Count == 0)
            { 
                return 0;
            }
            LogicalDrive[] logicalDrives = new LogicalDrive[lDrives.Count];
            // The drive list is copied into an array under ModifyDrivesLock, and the per-drive
            // scans then run on that array outside the lock.
            lock (ModifyDrivesLock)
            {
                lDrives.CopyTo(logicalDrives);
            }
            foreach (LogicalDrive lDrive in logicalDrives)
            {
                // PathToDestination is the same for every drive; each call appends that drive's
                // backup sets to the shared list.
                GetXMLMasterFilesFromDrive(ref xMasterList, lDrive, PathToDestination);
            }
            return xMasterList.Count;
        }
        /// <summary>
        /// Maps an included source path into the backup tree. The drive letter becomes a folder:
        /// "C:\Data\a.txt" in module "Mail" becomes
        /// &lt;global&gt;\Mail\&lt;LATEST_DIR&gt;\C\Data\a.txt. With History set, the result is
        /// under HISTORY_DIR and PathToLatest holds the matching LATEST_DIR path. A mount point path
        /// such as "/data/x" becomes &lt;global&gt;\Mail\&lt;LATEST_DIR&gt;\/\data/x.
        /// </summary>
        public string ConvertPathForRestore(XMLInclude xInclude, string ModuleName, bool History, ref string PathToLatest)
        {
            PathToLatest = "";
            // Built from the current xMaster settings. With no ChosenDrive the global path is
            // empty, so the result starts at "\<module>\".
            string strPath = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + @"\" + ModuleName + @"\";
            if (History)
            {
                PathToLatest = strPath + FileNames.Default.LATEST_DIR + @"\";
                strPath = strPath + FileNames.Default.HISTORY_DIR + @"\";
                // The path after its root, the first '\' or '/' ("C:\" or "/"), as the
                // engine lays it out in Latest.
                PathToLatest = PathToLatest + xInclude.Path.Substring(0, 1) + @"\";
                PathToLatest = PathToLatest + xInclude.Path.Substring(xInclude.Path.IndexOfAny(new[] { '\\', '/' }) + 1);
            }
            else
            {
                strPath = strPath + FileNames.Default.LATEST_DIR + @"\";
            }
            // Only the first character of the include path is kept as the root folder, so
            // "C:\Data" gives "C\Data". A path with no '\' or '/' makes IndexOfAny return -1, and
            // the whole path is appended again after that root folder.
            strPath = strPath + xInclude.Path.Substring(0, 1) + @"\";
            strPath += xInclude.Path.Substring(xInclude.Path.IndexOfAny(new[] { '\\', '/' }) + 1);
            return strPath;
        }
        /// <summary>
        /// Copies the current master file over the copy in FENRIRO_SUBDIR of the backup
        /// destination, which is the first place GetXMLMasterFilesFromDrive looks for a master
        /// file. Any failure, such as a missing folder, is ignored.
        /// </summary>
        public void BackupXMLMaster()
        {
            try
            {
                //Copy the new XMLMaster file to the backup location
                string strPath = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + @"\" + ProductBrandManager.FENRIRO_SUBDIR + @"\" + XMLMasterFile.GetMasterFileName();
                File.Copy(XMLMasterFile.GetMasterFile(), strPath, true);
            }
            catch { }
        }
        /// <summary>
        /// Builds the per-process backup root: the drive or UNC root, the optional destination
        /// folder, ROOT_DEST, then the process name after its first '\' cut to six characters, '_'
        /// and the process ID. Example: ProcessName "PC01\Administrator" with ProcessID "7" gives
        /// the folder "Admini_7". With no ChosenDrive the result is empty, even when a UNC path is
        /// given.
        /// </summary>
        public string GetGlobalDestinationPath(string UNCPath, string ProcessID, string ProcessName, string DestinationFolder)
        {
            if (ChosenDrive == null)
            {
                return "";
            }
            string strProcess;
            if (ProcessName.IndexOf('\\') > -1)
            {
                strProcess = ProcessName.Substring(ProcessName.IndexOf('\\') + 1);
            }
            else
            {
                strProcess = ProcessName;
            }
            if (strProcess.Length > 6)
            {
                strProcess = strProcess.Substring(0, 6);
            }
            if (UNCPath == "")
            {
                // DeviceID is a drive ("E:") or a mount point ("/"), which takes no second
                // separator: "/\" would read as the start of a UNC path.
                return WhCopyUtilities.AddFinalSlashToPath(ChosenDrive.DeviceID) + (DestinationFolder != "" ? DestinationFolder + @"\" : "") + ProductBrandManager.ROOT_DEST + @"\" + strProcess + "_" + ProcessID;
            }
            else
            {
                return WhCopyUtilities.AddFinalSlashToPath(UNCPath) + (DestinationFolder != "" ? DestinationFolder + @"\" : "") + ProductBrandManager.ROOT_DEST + @"\" + strProcess + "_" + ProcessID;
            }
        }
        /// <summary>
        /// Same path scheme as GetGlobalDestinationPath, but it takes DeviceID as an argument
        /// instead of ChosenDrive, so it never returns the empty result for a null ChosenDrive.
        /// </summary>
        public string BuildNewDestinationPath(string DeviceID, string UNCPath, string ProcessID, string ProcessName, string DestinationFolder)
        {
            string strProcess;
            if (ProcessName.IndexOf('\\') > -1)
            {
                strProcess = ProcessName.Substring(ProcessName.IndexOf('\\') + 1);
            }
            else
            {
                strProcess = ProcessName;
            }
            if (strProcess.Length > 6)
            {
                strProcess = strProcess.Substring(0, 6);
            }
            if (UNCPath == "")
            {
                return WhCopyUtilities.AddFinalSlashToPath(DeviceID) + (DestinationFolder != "" ? DestinationFolder + @"\" : "") + ProductBrandManager.ROOT_DEST + @"\" + strProcess + "_" + ProcessID;
            }
            else
            {
                return WhCopyUtilities.AddFinalSlashToPath(UNCPath) + (DestinationFolder != "" ? DestinationFolder + @"\" : "") + ProductBrandManager.ROOT_DEST + @"\" + strProcess + "_" + ProcessID;
            }
        }
        /// <summary>
        /// Lists folders in the backup root whose name is neither FENRIRO_SUBDIR, DATA_DIR nor the
        /// name of any module in xMaster. Any exception, such as a missing root, returns the
        /// folders found up to that point.
        /// </summary>
        public List<string> GetDeadSpecialFolders()
        {
            List<string> DeadFolders = new List<string>();
            try
            {
                string[] subDirs = Directory.GetDirectories(GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder));
                foreach (string strDir in subDirs)
                {
                    string strJunk = WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(strDir));
                    if (strJunk == ProductBrandManager.FENRIRO_SUBDIR || strJunk == FileNames.Default.DATA_DIR)
                    {
                        continue;
                    }
                    bool deadJunk = true;
                    foreach (XMLModule xModule in xMaster.ModuleList)
                    {
                        if (strJunk == xModule.ModuleName)
                        {
                            deadJunk = false;
                            break;
                        }
                    }
                    if (deadJunk)
                    {
                        DeadFolders.Add(strDir);
                    }
                }
            }
            catch { }
            return DeadFolders;
        }
        /// <summary>
        /// Returns the size WhCopyUtilities reports for &lt;backup
        /// root&gt;\&lt;module&gt;\TRASH_DIR, with its file count. Both are 0 when that folder is
        /// missing.
        /// </summary>
        public long GetSizeOfTrashForModule(string ModuleName, out long FileCount)
        {
            FileCount = 0;
            string strPathToTrash = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + @"\" + ModuleName + @"\" + FileNames.Default.TRASH_DIR;
            if (!Directory.Exists(strPathToTrash))
            { 
                return 0; 
            }
            
            return WhCopyUtilities.Win32GetDirectorySize(strPathToTrash, false, out FileCount);
        }
        /// <summary>
        /// Sums size and file count over every module of xMaster; a module without a trash folder
        /// adds 0 to both.
        /// </summary>
        public long GetTotalSizeOfTrash(out long FileCount)
        {
            FileCount = 0;
            long TotalSize = 0;
            long SubFileCount;
            foreach (XMLModule xModule in xMaster.ModuleList)
            {
                TotalSize += GetSizeOfTrashForModule(xModule.ModuleName, out SubFileCount);
                FileCount += SubFileCount;
            }
            return TotalSize;
        }
        /// <summary>
        /// Fills a new dictionary from the module's trash folder through Win32GetAllFiles; a
        /// missing folder gives an empty dictionary.
        /// </summary>
        public Dictionary<string, long> GetTrashedItemsForModule(string ModuleName)
        {
            Dictionary<string, long> AllFiles = new Dictionary<string, long>();
            string strPathToTrash = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + @"\" + ModuleName + @"\" + FileNames.Default.TRASH_DIR;
            if (!Directory.Exists(strPathToTrash))
            { 
                return AllFiles;
            }
            WhCopyUtilities.Win32GetAllFiles(strPathToTrash, AllFiles);
            return AllFiles;
        }
        /// <summary>
        /// Same as GetTrashedItemsForModule, but fills the caller's dictionary, so
        /// GetAllTrashedItems can gather every module into one.
        /// </summary>
        private void GetTrashedItemsForModuleByRef(string ModuleName, Dictionary<string, long> AllFiles)
        {
            string strPathToTrash = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + @"\" + ModuleName + @"\" + FileNames.Default.TRASH_DIR;
            if (!Directory.Exists(strPathToTrash))
            {
                return;
            }
            WhCopyUtilities.Win32GetAllFiles(strPathToTrash, AllFiles);
        }
        public Dictionary<string, long> GetAllTrashedItems()
        {
            Dictionary<string, long> AllFiles = new Dictionary<string, long>();
            foreach (XMLModule xModule in xMaster.ModuleList)
            {
                GetTrashedItemsForModuleByRef(xModule.ModuleName, AllFiles);
            }
            return AllFiles;
        }
        /// <summary>
        /// Returns the PurgeErrors list itself rather than a copy, or a new empty list while
        /// PurgeErrors is null.
        /// </summary>
        public List<string> GetPurgeErrors()
        {
            if (PurgeErrors != null)
            {
                return PurgeErrors;
            }
            else
            {
                return new List<string>();
            }
        }
        public long GetPurgeSize()
        {
            return PurgeSize;
        }
        /// <summary>
        /// True only while PurgeDataThread exists and reports IsBusy; false when it has not been
        /// created.
        /// </summary>
        public bool IsPurgeThreadActive()
        {
            if (PurgeDataThread != null && PurgeDataThread.IsBusy)
            {
                return true;
            }
            return false;
        }
    }
}
