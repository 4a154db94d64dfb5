/*
 * Maintains per-folder metadata files named altdata.dat inside a backup's History tree. Each file
 * records, for every child file or folder name, lists of start/end time pairs for when it was
 * backed up and when it existed. Update calls take full paths mapped to actions, group them by
 * parent folder, load that folder's metadata, open or close pairs, and save the result through a
 * temporary copy under the master path. On non-first backups, the pre-change file is copied to a
 * timestamped .bak, or a .newbak name is noted, in a per-module consistency file that
 * RecoverHistory later replays to undo an interrupted run. Patch methods add backup starts to
 * ancestor folders above include roots, and RemoveMetaDataEntry drops one entry. Every public
 * method except ToFailOrNotToFailLogic first stores the caller's log stream, lock and verbosity in
 * static fields that LOG reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using Fenriro.Common.Properties;
using System.Management;

namespace Fenriro.Common
{
    /// <summary>
    /// Static, so its state is shared by every caller in the process. Each public entry point
    /// overwrites the three logging fields below, so two concurrent calls with different logs both
    /// write to whichever stream was stored last.
    /// </summary>
    public static class HistoryFolderManager
    {
        /// <summary>
        /// Log stream handed in by the current public call; while it is null, LOG writes nothing.
        /// </summary>
        private static FileStream LogFile = null;
        /// <summary>
        /// Lock handed in with the stream; LOG takes it around each formatted write so lines from
        /// different threads do not interleave.
        /// </summary>
        private static object LogFileLock = null;
        /// <summary>
        /// Threshold LOG compares against its first argument; it is copied from the caller on each
        /// public call.
        /// </summary>
        private static int Verbosity = 0;

        /// <summary>
        /// Writes only when a stream is set and Verbosity is at most PassVerbosity. With Verbosity
        /// 0, calls at level 0 and level 1 both write. With Verbosity 1, only the level-1 calls in
        /// this file write, which are the error and skip messages.
        /// </summary>
        private static void LOG(int PassVerbosity, string LogText)
        {
            if (LogFile != null && Verbosity <= PassVerbosity)
            {
                lock (LogFileLock)
                {
                    // Prefix is the short date in the current culture, then zero-padded hour,
                    // minute and second. A message at 9:05:07 gets "09:05:07: " after the date.
                    // Each line ends with CRLF.
                    LogText = DateTime.Now.ToShortDateString() + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + ": " + LogText + "\r\n";
                    if (LogFile.CanWrite)
                    {
                        // GetBytes emits no byte order mark regardless of the constructor flag, so
                        // every line is appended as plain UTF-8 bytes.
                        byte[] Bytes = new UTF8Encoding(true).GetBytes(LogText);
                        LogFile.Write(Bytes, 0, Bytes.Length);
                        // Flushed per line so an entry reaches the file even if the process stops
                        // soon after.
                        LogFile.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Appends FilePath as one line to the module's consistency file, which RecoverHistory
        /// reads back line by line. Returns true when written. On failure it logs, adds to
        /// ErrorList and returns false. The calls in this file ignore the result, so a missed entry
        /// does not stop the metadata save that follows.
        /// </summary>
        private static bool WriteToConsistencyFile(string FilePath, XMLModule xModule, List<string> ErrorList)
        {
            TextWriter file = null;
            try
            {
                // Takes the upper destination path of the first include and cuts it at its last
                // backslash, so "X:\Backup\Mod" becomes "X:\Backup". This needs a non-empty
                // IncludeList and a backslash in the path; otherwise the exception lands in the
                // outer catch.
                string HistoryPath = XMLFileUtilities.GetUpperDestPath(xModule.IncludeList[0], xModule.SpecialFolder);
                HistoryPath = HistoryPath.Substring(0, HistoryPath.LastIndexOf('\\'));
                // RecoverHistory builds the same folder and file path from the same parts. The two
                // must stay identical, or written entries will never be replayed.
                string RecoveryDataFolder = HistoryPath + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\"
                                                        + FileNames.Default.RECOVERY_DATA;
                string RecoveryFilePath = RecoveryDataFolder + "\\"
                                            + xModule.ModuleName + "\\"
                                            + FileNames.Default.METADATA_CONSISTENCY;

                // A failure to create this folder goes to the outer catch, and the method returns
                // false.
                if (!Directory.Exists(RecoveryDataFolder))
                {
                    LOG(0, "Creating Recovery Folder: " + RecoveryDataFolder);
                    Directory.CreateDirectory(RecoveryDataFolder);
                }

                //AV 3481: If the directory never gets created then the message is thrown into the error log but operation safely fails - durring rolback
                try
                {
                    // A failure to create the per-module subfolder is only logged. The later file
                    // open then fails and the outer catch reports it.
                    if (!Directory.Exists(RecoveryDataFolder + "\\" + xModule.ModuleName))
                    {
                        LOG(0, "Creating Recovery Folder: " + RecoveryDataFolder + "\\" + xModule.ModuleName);
                        Directory.CreateDirectory(RecoveryDataFolder + "\\" + xModule.ModuleName);
                    }
                }
                catch (Exception Ex) 
                {
                    LOG(0, "Error creating consistency file folder: " + Ex.Message);
                }


                LOG(0, "Creating Recovery File: " + RecoveryFilePath);
                // An existing file is appended to, so all entries of one run, and of earlier
                // unreplayed runs, accumulate until RecoverHistory deletes the file.
                if (File.Exists(RecoveryFilePath))
                {
                    file = File.AppendText(RecoveryFilePath);
                }
                else
                {
                    file = File.CreateText(RecoveryFilePath);
                }
                // One full path per line; RecoverHistory splits each line at its last backslash.
                file.WriteLine(FilePath);
                file.Flush();

                return true;
            }
            catch (Exception Ex)
            {
                LOG(0, "Cannot log entry in consistency file: " + Ex.Message);
                ErrorList.Add("Cannot log entry in consistency file: " + Ex.Message);
                return false;
            }
            finally
            {
                // The writer is closed on both success and failure. A close error is added to
                // ErrorList but does not change the value already being returned.
                try
                {
                    if (file != null)
                    {
                        file.Close();
                        file.Dispose();
                    }
                }
                catch (Exception Ex)
                {
                    ErrorList.Add("Cannot close consistency file: " + Ex.Message);
                }
            }
        }

        /// <summary>
        /// Decides whether a metadata error at DestinationPath should fail the snapshot (true) or
        /// only warn (false). Favorites paths give false. Paths under an include's copy in the
        /// history tree give true within three levels of the include root and false deeper. Paths
        /// under no include give true, and any exception also gives true.
        /// </summary>
        public static bool ToFailOrNotToFailLogic(string DestinationPath, string PurePathToHistory, XMLModule Module)
        {
            try
            {
                //CASE: Favorites Folder
                try
                {
                    string FavoritesFolder = WhCopyUtilities.AddFinalSlashToPath(Environment.GetFolderPath(Environment.SpecialFolder.Favorites));
                    FavoritesFolder = FavoritesFolder.Replace(":", "");
                    if (DestinationPath.IndexOf(FavoritesFolder, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return false;
                    }
                }
                catch (Exception Ex) { LOG(0, "Cannot check fail logic for favorites folder: " + Ex.Message); }


                //CASE 1: History Root Folder DOES NOT Exist Yet
                //Question: Does history root folder exist yet?
                //If the history root folder does not exist (ie: top level of the Latest folder), then always fail if you cannot create backup
                //This happens at the very beginning before a snapshot occurs
                //No exceptions to this logic since if there is a problem at this stage, it is likely that the storage location has a problem
                foreach (XMLInclude CurrInclude in Module.IncludeList)
                {
                    // Only the include path loses its colon; the history root keeps its own. With
                    // history "H:\B\History" and include "C:\Data", this gives
                    // "H:\B\History\C\Data\".
                    string PurePathToSnapshot = WhCopyUtilities.AddFinalSlashToPath(PurePathToHistory) + WhCopyUtilities.AddFinalSlashToPath(CurrInclude.Path).Replace(":", "");
                    // Both sides are slash-terminated, so include "C:\Data" does not match a
                    // folder named "C:\Database". The first matching include decides the result.
                    if (WhCopyUtilities.AddFinalSlashToPath(DestinationPath).StartsWith(PurePathToSnapshot, StringComparison.OrdinalIgnoreCase))
                    {
                        // Removes the include prefix from an uppercased copy and counts what is
                        // left. "...\C\Data\A\B\" leaves "A\B\", which is 2 segments and gives
                        // true. "...\C\Data\A\B\C\D\" leaves 4 segments and gives false.
                        string DestinationFolderPath = WhCopyUtilities.AddFinalSlashToPath(DestinationPath).ToUpper().Replace(PurePathToSnapshot.ToUpper(), "");
                        if (DestinationFolderPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length <= 3)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                //WANT TO FAIL -------------------------------------------------------------------------------------------------------------


                return true;
            }
            catch (Exception Ex) { LOG(0, "Cannot check fail logic: " + Ex.Message); return true; }
        }

        //Had to be created to support unit testing 
        public static Definitions.ReturnResult UpdateMetaDataForFolder(string Destination, SortedDictionary<string, Definitions.MetaDataEntry> ActionList, XMLModule xModule, DateTime CurrentSnapshotTime, List<string> ErrorList, Fenriro.Common.XMLErrors UIWarnings,
                                                                        FileStream LogFile, object LogFileLock, int Verbosity, bool IsFirstBackup)
        {
            // This public overload sets the shared log fields and then runs the private batch
            // update. UpdateMetaData and PatchMetaDataForRootFolders both call it, so the fields
            // are refreshed for each folder.
            HistoryFolderManager.LogFile = LogFile;
            HistoryFolderManager.LogFileLock = LogFileLock;
            HistoryFolderManager.Verbosity = Verbosity;
            return UpdateMetaDataForFolder(Destination, ActionList, xModule, CurrentSnapshotTime, ErrorList, UIWarnings, IsFirstBackup);
        }

        //DESIGN : Do batch updates. Instead of instantiating, deserializing, modifying, serializing metadata for ever action entry, do it once per folder.
        private static Definitions.ReturnResult UpdateMetaDataForFolder(string Destination, SortedDictionary<string, Definitions.MetaDataEntry> ActionList, XMLModule xModule, DateTime CurrentSnapshotTime, List<string> ErrorList, Fenriro.Common.XMLErrors UIWarnings, bool IsFirstBackup)
        {          
            //critical log.
            LOG(0, "STARTED UpdateMetaDataForFolder");
            // Applies every action for the children of one folder to that folder's altdata.dat in
            // a single load and save. Returns FAILURE when an entry cannot be created, or when a
            // load or save error falls within ToFailOrNotToFailLogic's fail zone. Otherwise it
            // returns SUCCESS, even when a load error meant nothing was saved.
            LOG(0, "ParentFolderPath = " + Destination);

            // An empty batch returns before any path mapping or disk access.
            if (ActionList.Count == 0)
            {
                return Definitions.ReturnResult.SUCCESS;
            }

            bool abortMetadataUpdate = false;
            bool hasMetadataDictionaryChanged = false;

            // Removes one trailing backslash so that appending "\altdata.dat" gives a single
            // separator.
            if (Destination.EndsWith("\\"))
            {
                Destination = Destination.Substring(0, Destination.LastIndexOf("\\"));
            }

            //V240; while doing lazy backup, the metadata has moved from latest to history... all changes have reflected in history path, and not in latest.
            string latestFolderToken = XMLFileUtilities.GetUpperDestPath(xModule.IncludeList[0], xModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
            // Both tokens share the same upper destination path and differ only in the last folder
            // name.
            string historyFolderToken = XMLFileUtilities.GetUpperDestPath(xModule.IncludeList[0], xModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR;
            // Metadata lives under History, so a Latest path is mapped onto its History twin.
            // String.Replace is ordinal and case-sensitive: a Destination whose token differs in
            // letter case is left unchanged, and its metadata is read and written under Latest.
            Destination = Destination.Replace(latestFolderToken, historyFolderToken);

            XMLMetaData MetaDataInstance = null;
            string MetaDataFilePath = Destination + "\\" + "altdata.dat";

            // When the file is missing, the instance stays null and a new empty instance is built
            // below.
            if (WhCopyUtilities.FileExists(MetaDataFilePath))
            {
                try
                {
                    XMLMetaDataManager MetaDataManager = new XMLMetaDataManager();
                    MetaDataInstance = MetaDataManager.Deserialize(MetaDataFilePath);
                }
                catch (Exception ex)
                {
                    LOG(1, Destination + "\\" + "altdata.dat: Error 600: FOLDER SKIPPED [Cannot load Meta Data]: " + ex.Message + ", " + ex.StackTrace);
                    ErrorList.Add(System.Reflection.MethodBase.GetCurrentMethod() + "FOLDER SKIPPED [Cannot load Meta Data: " + Destination + "\\" + "altdata.dat]: " + ex.Message + ": " + ex.StackTrace);
                    // Setting the abort flag means the in-memory instance is never saved. Without
                    // it, a new empty instance built below would replace the unreadable file and
                    // lose its contents.
                    abortMetadataUpdate = true;
                    // Error 600 and FAILURE inside the fail zone. Outside it, warning 601 is
                    // raised and processing continues in memory only.
                    if (ToFailOrNotToFailLogic(Destination, historyFolderToken, xModule))
                    {
                        UIWarnings.AddSS(false, Destination, "", 600, "", ex.Message, true);
                        return Definitions.ReturnResult.FAILURE;
                    }
                    else
                    {
                        UIWarnings.AddSS(false, Destination, "", 601, "", ex.Message, false);
                    }
                }
            }

            //if metadata file does not exist, create a new one.
            if (MetaDataInstance == null)
            {
                // Used both when no file exists and, after a load error outside the fail zone, as
                // a throwaway instance.
                MetaDataInstance = new XMLMetaData();
            }

            // Each key is a full path, and a trailing backslash marks a folder. The same name can
            // therefore arrive once as a file and once as a folder.
            foreach (KeyValuePair<string, Definitions.MetaDataEntry> pair in ActionList)
            {
                bool isFolderEntity = false;
                string fileNameKey = pair.Key;

                // The same Latest-to-History mapping as for Destination, applied to each key.
                fileNameKey = fileNameKey.Replace(latestFolderToken, historyFolderToken);

                if (fileNameKey.EndsWith("\\"))
                {
                    isFolderEntity = true;
                }

                // Only the last path segment is kept, so "H:\B\History\C\Data\Docs\" becomes the
                // folder key "Docs". Both dictionaries are keyed by bare names within this one
                // folder.
                fileNameKey = WhCopyUtilities.RemoveFinalSlashFromPath(fileNameKey);
                fileNameKey = WhCopyUtilities.PathGetFileName(fileNameKey);

                LOG(0, "PROCESSING ACTION");
                LOG(0, "fileNameKey = " + fileNameKey);
                LOG(0, "Action = " + pair.Value);
                LOG(0, "IsFolder = " + isFolderEntity);

                //Add Key To Dictionary If Does Not Exist
                if (isFolderEntity)
                {
                    try
                    {
                        // The entry object is built before the presence check. A constructor
                        // exception therefore fails the batch even when the name already exists.
                        // Existing entries keep their recorded pairs.
                        XMLMetaDataFolder Folder = new XMLMetaDataFolder(fileNameKey);
                        if (!MetaDataInstance.FolderDictionary.ContainsKey(fileNameKey))
                        {
                            MetaDataInstance.FolderDictionary.Add(fileNameKey, Folder);
                            hasMetadataDictionaryChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike load and save errors, an entry creation error always returns
                        // FAILURE (code 602 for folders, 603 for files), whatever the path depth.
                        LOG(1, fileNameKey + " - Error 602: Unable to create meta data entry for file: " + ex.Message + ", " + ex.StackTrace);
                        ErrorList.Add(System.Reflection.MethodBase.GetCurrentMethod() + "[ERROR: Unable to create meta data entry for file: " + fileNameKey + "]: " + ex.Message + ": " + ex.StackTrace);
                        UIWarnings.AddSS(false, Destination, "", 602, "", ex.Message, true);
                        return Definitions.ReturnResult.FAILURE;
                    }
                }
                else
                {
                    try
                    {
                        XMLMetaDataFile File = new XMLMetaDataFile(fileNameKey);
                        if (!MetaDataInstance.FileDictionary.ContainsKey(fileNameKey))
                        {
                            MetaDataInstance.FileDictionary.Add(fileNameKey, File);
                            hasMetadataDictionaryChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG(1, fileNameKey + " - Error 603: Unable to create meta data entry for file.");
                        ErrorList.Add(System.Reflection.MethodBase.GetCurrentMethod() + "[ERROR: Unable to create meta data entry for file: " + fileNameKey + "]: " + ex.Message + ": " + ex.StackTrace);
                        UIWarnings.AddSS(false, Destination, "", 603, "", ex.Message, true);
                        return Definitions.ReturnResult.FAILURE;
                    }
                }
                

                // Each helper looks up FileDictionary first and FolderDictionary only if the name
                // is not there. When a name exists in both, only its file entry is changed. Action
                // values not listed here leave the entry as created, without pairs.
                switch (pair.Value)
                {
                    case Definitions.MetaDataEntry.ENDBACKUP:
                        // Closes every open backup pair of the name at the snapshot time; nothing
                        // is added when none is open.
                        if (MetaDataOperation_FileEndBackup(MetaDataInstance, fileNameKey, CurrentSnapshotTime, false))
                            hasMetadataDictionaryChanged = true;
                        break;
                    case Definitions.MetaDataEntry.ENDEXISTED:
                        // Closes open existed pairs and then any open backup pairs, both at the
                        // same snapshot time.
                        if (MetaDataOperation_FileEndExisted(MetaDataInstance, fileNameKey, CurrentSnapshotTime, false))
                            hasMetadataDictionaryChanged = true;

                        //if the item existed, then it was surely backed up earlier.
                        if (MetaDataOperation_FileEndBackup(MetaDataInstance, fileNameKey, CurrentSnapshotTime, false))
                            hasMetadataDictionaryChanged = true;

                        break;
                    case Definitions.MetaDataEntry.STARTBACKUP:

                        //Close existing start existed if it exists (for example, created during a patch)
                        if (MetaDataOperation_FileStartExisted(MetaDataInstance, fileNameKey, CurrentSnapshotTime))
                            hasMetadataDictionaryChanged = true;

                        // After the existed call above has opened an existed pair if none was
                        // open, this opens a backup pair unless one is already open. STARTBACKUP
                        // therefore leaves both kinds open.
                        if (MetaDataOperation_FileStartBackup(MetaDataInstance, fileNameKey, CurrentSnapshotTime))
                            hasMetadataDictionaryChanged = true;

                        break;
                    case Definitions.MetaDataEntry.STARTEXISTED:

                        //Close existing start existed if it exists (for example, created during a patch)
                        if (MetaDataOperation_FileStartExisted(MetaDataInstance, fileNameKey, CurrentSnapshotTime))
                            hasMetadataDictionaryChanged = true;

                        // STARTEXISTED opens only an existed pair and leaves backup pairs
                        // untouched.
                        break;
                }

            }

            //anything above this line that failed will direct to return failure explicitly. Cannot overwrite FAILURE with SUCCESS.

            if (!abortMetadataUpdate)
            {
                //Serialize	
                try
                {
                    //Saving Metadata
                    if (WhCopyUtilities.DirectoryExists(Destination) == false)
                    {
                        // The folder is created even when nothing changed and no file will be
                        // written.
                        WhCopyUtilities.CreateDirectories(Destination);
                    }

                    // With no change, the existing file is left as it is and nothing is recorded
                    // for rollback.
                    if (hasMetadataDictionaryChanged)
                    {
                        // No backup or consistency entry is made on a first backup, so
                        // RecoverHistory has nothing to undo for that run.
                        if (!IsFirstBackup)
                        {
                            string CurrMetaDataPath = Destination + "\\altdata.dat";
                            if (WhCopyUtilities.FileExists(CurrMetaDataPath))
                            {
                                // The name carries the snapshot time as "yyyy-MM-dd HH-mm-ss"; the
                                // hyphens in the time part keep colons, which Windows forbids, out
                                // of the file name.
                                string OldMetaDataPath = Destination + string.Format("\\altdata.dat-{0}.bak", CurrentSnapshotTime.ToString("yyyy-MM-dd HH-mm-ss"));
                                // Only the first save of this folder within a snapshot makes the
                                // copy. Later saves in the same snapshot keep that first copy, so
                                // rollback returns the folder to its state before the snapshot
                                // began.
                                if (!WhCopyUtilities.FileExists(OldMetaDataPath))
                                {
                                    WhCopyUtilities.FileSafeCopy(CurrMetaDataPath, OldMetaDataPath);
                                    WriteToConsistencyFile(OldMetaDataPath, xModule, ErrorList);
                                }
                            }
                            else
                            {
                                // No file is created under the .newbak name. It is only recorded,
                                // so that RecoverHistory deletes the altdata.dat this run is about
                                // to create.
                                string NewMetaDataPath = Destination + string.Format("\\altdata.dat-{0}.newbak", CurrentSnapshotTime.ToString("yyyy-MM-dd HH-mm-ss"));
                                WriteToConsistencyFile(NewMetaDataPath, xModule, ErrorList);
                            }
                        }


                        string DestinationFilePath = Destination + "\\altdata.dat";
                        // The temp name uses the current time as a UTC file-time number, so
                        // successive saves get different names in the shared temp folder.
                        string TempMetaDataFile = "altdata" + System.DateTime.Now.ToFileTimeUtc().ToString() + ".dat";

                        //creating temp md folder if it doesn't exist
                        if (!Directory.Exists(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD")) 
                        {
                            Directory.CreateDirectory(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD");
                        }


                        XMLMetaDataManager prodMetaDataManager = new XMLMetaDataManager();
                        // Serializing to the temp file first means a serialization error never
                        // touches the destination file. The copy below is the only write to it.
                        prodMetaDataManager.Serialize(MetaDataInstance, XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD\\" + TempMetaDataFile);

                        WhCopyUtilities.FileSafeCopy(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD\\" + TempMetaDataFile, DestinationFilePath);

                        //AV: 3695
                        try
                        {
                            // A temp file that cannot be deleted is only logged; the save still
                            // counts as done.
                            if (File.Exists(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD\\" + TempMetaDataFile))
                            {
                                File.Delete(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD\\" + TempMetaDataFile);
                            }
                        }
                        catch (Exception DelEx)
                        {
                            LOG(1, System.Reflection.MethodBase.GetCurrentMethod() + "[Cannot delete temp Meta Data: " + Destination + "\\" + "altdata.dat]: " + DelEx.Message + ": " + DelEx.StackTrace);
                        }
                    }

                    MetaDataInstance = null;
                }
                catch (Exception ex)
                {
                    // A save error goes through the same fail decision as a load error: 604 with
                    // FAILURE in the fail zone, or warning 605 and SUCCESS outside it.
                    LOG(1, Destination + " - Error 604: Unable to create meta data for folder.");
                    ErrorList.Add(System.Reflection.MethodBase.GetCurrentMethod() + "[ERROR: Unable to create meta data for folder: " + Destination + "]: " + ex.Message + ": " + ex.StackTrace);
                    if (ToFailOrNotToFailLogic(Destination, historyFolderToken, xModule))
                    {
                        UIWarnings.AddSS(false, Destination, "", 604, "", ex.Message, true);
                        return Definitions.ReturnResult.FAILURE;
                    }
                    else
                    {
                        UIWarnings.AddSS(false, Destination, "", 605, "", ex.Message, false);
                    }


                }
            }
            else
            {
                // Reached only after a load error outside the fail zone. Actions for this folder
                // are dropped, yet the method still returns SUCCESS.
                LOG(1, System.Reflection.MethodBase.GetCurrentMethod() + "FOLDER SKIPPED [Did not serialize Meta Data] " + Destination);
            }

            return Definitions.ReturnResult.SUCCESS;
        }

        public static Definitions.ReturnResult UpdateMetaData(SortedDictionary<string, Definitions.MetaDataEntry> ActionList, XMLModule xModule, DateTime CurrentSnapshotTime, List<string> ErrorList, Fenriro.Common.XMLErrors UIWarnings,
                                                                FileStream LogFile, object LogFileLock, int Verbosity,
                                                                bool IsFirstBackup)
        {
            // Sets the shared log fields for the grouping step, which can log before any folder
            // call.
            HistoryFolderManager.LogFile = LogFile;
            HistoryFolderManager.LogFileLock = LogFileLock;
            HistoryFolderManager.Verbosity = Verbosity;

            // Splits the flat action list into one batch per parent folder, so each altdata.dat is
            // loaded and saved once.
            Dictionary<string, SortedDictionary<string, Definitions.MetaDataEntry>> ChangesDictionary = PrepareChangesDictionary(ActionList, ErrorList, UIWarnings);

            //Parse through each actions list and call UpdateMetaDataForFolder
            foreach (KeyValuePair<string, SortedDictionary<string, Definitions.MetaDataEntry>> entry in ChangesDictionary)
            {
                // Folders are processed in the dictionary's enumeration order and stop at the
                // first FAILURE. Folders already saved stay saved; only the consistency file lets
                // RecoverHistory undo them.
                if (UpdateMetaDataForFolder(entry.Key, entry.Value, xModule, CurrentSnapshotTime, ErrorList, UIWarnings, LogFile, LogFileLock, Verbosity, IsFirstBackup) == Definitions.ReturnResult.FAILURE)
                {
                    return Definitions.ReturnResult.FAILURE;
                }
            }
            return Definitions.ReturnResult.SUCCESS;
        }


        /// <summary>
        /// Groups changes by parent path, compared without case. An entry whose parent cannot be
        /// derived, or whose key duplicates another in its group ignoring case, is reported as
        /// warning 606 and left out; it is not treated as failure.
        /// </summary>
        private static Dictionary<string, SortedDictionary<string, Definitions.MetaDataEntry>> PrepareChangesDictionary(SortedDictionary<string, Definitions.MetaDataEntry> ChangesList, List<string> ErrorList, Fenriro.Common.XMLErrors UIWarnings)
        {
            // made case insensitive because of TFS# 2977
            Dictionary<string, SortedDictionary<string, Definitions.MetaDataEntry>> ChangesDictionary = new Dictionary<string, SortedDictionary<string, Definitions.MetaDataEntry>>(StringComparer.OrdinalIgnoreCase);

            foreach (KeyValuePair<string, Definitions.MetaDataEntry> CurrEntry in ChangesList)
            {
                string Path = CurrEntry.Key;
                try
                {
                    // The trailing slash is removed only to find the parent. The original key,
                    // with its slash, is stored below so that the folder mark survives.
                    Path = WhCopyUtilities.RemoveFinalSlashFromPath(Path);
                    string ParentPath = WhCopyUtilities.PathGetDirectoryName(Path);
                    ParentPath = WhCopyUtilities.RemoveFinalSlashFromPath(ParentPath);

                    if (!ChangesDictionary.ContainsKey(ParentPath))
                    {
                        ChangesDictionary.Add(ParentPath, new SortedDictionary<string, Definitions.MetaDataEntry>(StringComparer.OrdinalIgnoreCase));
                    }

                    // Add throws for a key that matches an existing one ignoring case; the catch
                    // then skips that entry.
                    ChangesDictionary[ParentPath].Add(CurrEntry.Key, CurrEntry.Value);

                }
                catch (Exception ex)
                {
                    LOG(1, "Error 606: Unable to add path to changes dictionary: " + Path + " Error: " + ex.Message);
                    ErrorList.Add("Error 606: Unable to add path to changes dictionary: " + Path + " Error: " + ex.Message);
                    UIWarnings.AddSS(false, Path, "", 606, "", ex.Message, false);
                }
            }



            return ChangesDictionary;

        }

        public static Definitions.ReturnResult RecoverHistory(XMLModule xModule, out string Error
                                                        , FileStream LogFile, object LogFileLock, int Verbosity)
        {
            HistoryFolderManager.LogFile = LogFile;
            HistoryFolderManager.LogFileLock = LogFileLock;
            HistoryFolderManager.Verbosity = Verbosity;
            // Declared outside the try so the finally block can release the reader if reading
            // fails partway.
            StreamReader file = null;
            Error = "";
            try
            {
                LOG(0, "ENTER RECOVER HISTORY");

                // Same path composition as WriteToConsistencyFile, and it must remain so.
                string HistoryPath = XMLFileUtilities.GetUpperDestPath(xModule.IncludeList[0], xModule.SpecialFolder);
                HistoryPath = HistoryPath.Substring(0, HistoryPath.LastIndexOf('\\'));
                string RecoveryDataFolder = HistoryPath + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\"
                                                        + FileNames.Default.RECOVERY_DATA;

                string recoveryFilePath = RecoveryDataFolder + "\\"
                                            + xModule.ModuleName + "\\"
                                            + FileNames.Default.METADATA_CONSISTENCY;
                LOG(0, "recoveryFilePath = " + recoveryFilePath);
                // No consistency file means the previous run finished its metadata writes, or
                // recorded nothing to undo.
                if (File.Exists(recoveryFilePath))
                {
                    LOG(0, "STARTED ROLLBACK FOR HISTORY");
                    file = File.OpenText(recoveryFilePath);
                    string line = "";
                    // Reads until ReadLine returns null at end of file. Every recorded path is
                    // replayed in the order it was written.
                    while (line != null)
                    {
                        line = file.ReadLine();
                        if (line != null)
                        {
                            LOG(0, ">> ROLLING BACK - " + line);
                            // The line is split at its last backslash. A line without one makes
                            // the Substring below throw. The method then returns FAILURE and the
                            // consistency file is kept.
                            string fileName = line.Substring(line.LastIndexOf("\\") + 1);
                            string folderPath = line.Substring(0, line.LastIndexOf("\\"));
                            LOG(0, "fileName: " + line);
                            LOG(0, "folderPath: " + folderPath);


                            // ".newbak" does not end in ".bak" (its last four characters are
                            // "wbak"), so the two branches never overlap. Lines of any other form
                            // are ignored.
                            if (fileName.StartsWith("altdata.dat-", StringComparison.OrdinalIgnoreCase)
                                && fileName.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
                            {
                                LOG(0, "File is BAK File");
                                string origFilePath = WhCopyUtilities.AddFinalSlashToPath(folderPath) + "altdata.dat";
                                string backFilePath = line;

                                LOG(0, "origFilePath: " + origFilePath);
                                LOG(0, "backFilePath: " + backFilePath);

                                // Restore means deleting the current altdata.dat, copying the
                                // backup into its place, then deleting the backup. A missing
                                // backup is only logged, which also covers lines already replayed
                                // by an earlier interrupted recovery.
                                if (WhCopyUtilities.FileExists(backFilePath))
                                {
                                    if (WhCopyUtilities.FileExists(origFilePath))
                                    {
                                        WhCopyUtilities.FileDelete(origFilePath);
                                    }
                                    WhCopyUtilities.FileSafeCopy(backFilePath, origFilePath);
                                    WhCopyUtilities.FileDelete(backFilePath);
                                    LOG(0, "File rolled back successfully");
                                }
                                else
                                {
                                    LOG(0, "File NOT rolled back as BAK file could not be found");
                                }
                            }
                            else if (fileName.StartsWith("altdata.dat-", StringComparison.OrdinalIgnoreCase)
                                && fileName.EndsWith(".newbak", StringComparison.OrdinalIgnoreCase))
                            {
                                LOG(0, "File is NEWBAK File");
                                string origFilePath = WhCopyUtilities.AddFinalSlashToPath(folderPath) + "altdata.dat";
                                string backFilePath = line;

                                LOG(0, "origFilePath: " + origFilePath);
                                LOG(0, "backFilePath: " + backFilePath);

                                // The folder had no metadata before the failed run, so the file
                                // that run created is deleted outright.
                                if (WhCopyUtilities.FileExists(origFilePath))
                                {
                                    LOG(0, "File rolled back successfully");
                                    WhCopyUtilities.FileDelete(origFilePath);
                                }
                                else
                                {
                                    LOG(0, "File NOT rolled back as original file could not be found");
                                }
                            }

                        }
                    }

                    // The reader is released before the delete below, so its open handle cannot
                    // block the removal.
                    if (file != null)
                    {
                        file.Close();
                        file.Dispose();
                        file = null;
                    }

                    // Deleted only after every line has been replayed. After an exception the file
                    // remains, and the next call replays it again.
                    if (File.Exists(recoveryFilePath))
                    {
                        File.Delete(recoveryFilePath);
                        LOG(0, "Deleted Consistency File");
                    }

                    LOG(0, "ENDED ROLLBACK FOR HISTORY");
                }
                else
                {
                    LOG(0, "NO NEED FOR HISTORY ROLLBACK");
                }

                LOG(0, "EXIT RECOVER HISTORY");
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception Ex)
            {
                // The caller gets the message through the out parameter as well as the FAILURE
                // result.
                Error = "EXIT RECOVER HISTORY WITH ERRORS: exception: " + Ex.Message;
                LOG(1, "EXIT RECOVER HISTORY WITH ERRORS: exception: " + Ex.Message);
                return Definitions.ReturnResult.FAILURE;
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                    file.Dispose();
                    file = null;
                }
            }
        }


        //*************************METADATA OPERATIONS - BEGIN*********************************        
        //NOTE: Operations uses snapshot directory to be 100% safe to restore metadata during partial snapshots

        //Note: Key can either a file or a folder
        private static bool MetaDataOperation_FileStartBackup(XMLMetaData MetaDataInstance, string FileNameKey, DateTime SnapshotTime)
        {
            bool MetaDataDictionaryModified = false;

            if (MetaDataInstance.FileDictionary.ContainsKey(FileNameKey))
            {
                XMLMetaDataFile CurrFile = MetaDataInstance.FileDictionary[FileNameKey];

                bool AllowMetaDataUpdate = true;
                foreach (XMLMetaDataStartEndValuePair CurrPair in CurrFile.BackupStartEndValuePairs)
                {
                    if (CurrPair.Start != null)
                    {
                        if (CurrPair.End == null)
                        {
                            AllowMetaDataUpdate = false;
                        }
                    }
                }
                if (AllowMetaDataUpdate == true)
                {
                    LOG(0, " >>> START BACKUP FOR FILE: " + FileNameKey);
                    CurrFile.BackupStartEndValuePairs.Add(new XMLMetaDataStartEndValuePair(SnapshotTime, null));
                    MetaDataDictionaryModified = true;
                }


            }
            else if (MetaDataInstance.FolderDictionary.ContainsKey(FileNameKey))
            {
                XMLMetaDataFolder CurrFolder = MetaDataInstance.FolderDictionary[FileNameKey];

                bool AllowMetaDataUpdate = true;
                foreach (XMLMetaDataStartEndValuePair CurrPair in CurrFolder.BackupStartEndValuePairs)
                {
                    if (CurrPair.Start != null)
                    {
                        if (CurrPair.End == null)
                        {
                            AllowMetaDataUpdate = false;
                        }
                    }
                }
                if (AllowMetaDataUpdate == true)
                {
                    LOG(0, " >>> START BACKUP FOR FOLDER: " + FileNameKey);
                    CurrFolder.BackupStartEndValuePairs.Add(new XMLMetaDataStartEndValuePair(SnapshotTime, null));
                    MetaDataDictionaryModified = true;
                }

            }

            return MetaDataDictionaryModified;
        }

        //Note: Key can either a file or a folder - does not add pair if ends without starts (this __will_ happen for a partial snapshot)
        private static bool MetaDataOperation_FileEndBackup(XMLMetaData MetaDataInstance, string FileNameKey, DateTime SnapshotTime, bool Deleted)
        {
            bool MetaDataDictionaryModified = false;

            if (MetaDataInstance.FileDictionary.ContainsKey(FileNameKey))
            {
                XMLMetaDataFile CurrFile = MetaDataInstance.FileDictionary[FileNameKey];
                foreach (XMLMetaDataStartEndValuePair CurrPair in CurrFile.BackupStartEndValuePairs)
                {
                    if (CurrPair.End == null)
                    {
                        LOG(0, " >>> END BACKUP FOR FILE: " + FileNameKey);
                        CurrPair.End = SnapshotTime;
                        MetaDataDictionaryModified = true;
                    }
                }
            }
            else if (MetaDataInstance.FolderDictionary.ContainsKey(FileNameKey))
            {
                XMLMetaDataFolder CurrFolder = MetaDataInstance.FolderDictionary[FileNameKey];
                foreach (XMLMetaDataStartEndValuePair CurrPair in CurrFolder.BackupStartEndValuePairs)
                {
                    if (CurrPair.End == null)
                    {
                        LOG(0, " >>> END BACKUP FOR FOLDER: " + FileNameKey);
                        CurrPair.End = SnapshotTime;
                        MetaDataDictionaryModified = true;
                    }
                }
            }

            return MetaDataDictionaryModified;
        }

        //Note: Key can either a file or a folder
        private static bool MetaDataOperation_FileStartExisted(XMLMetaData MetaDataInstance, string FileNameKey, DateTime SnapshotTime)
        {
            bool MetaDataDictionaryModified = false;

            if (MetaDataInstance.FileDictionary.ContainsKey(FileNameKey))
            {
                XMLMetaDataFile CurrFile = MetaDataInstance.FileDictionary[FileNameKey];

                bool AllowMetaDataUpdate = true;
                foreach (XMLMetaDataStartEndValuePair CurrPair in CurrFile.ExistedStartEndValuePairs)
                {
                    if (CurrPair.Start != null)
                    {
                        if (CurrPair.End == null)
                        {
                            AllowMetaDataUpdate = false;
                        }
                    }
                }
                if (AllowMetaDataUpdate == true)
                {
                    LOG(0, " >>> START EXISTED FOR FILE: " + FileNameKey);
                    CurrFile.ExistedStartEndValuePairs.Add(new XMLMetaDataStartEndValuePair(SnapshotTime, null));
                    MetaDataDictionaryModified = true;

                }
            }
            else if (MetaDataInstance.FolderDictionary.ContainsKey(FileNameKey))
            {
                XMLMetaDataFolder CurrFolder = MetaDataInstance.FolderDictionary[FileNameKey];

                bool AllowMetaDataUpdate = true;
                foreach (XMLMetaDataStartEndValuePair CurrPair in CurrFolder.ExistedStartEndValuePairs)
                {
                    if (CurrPair.Start != null)
                    {
                        if (CurrPair.End == null)
                        {
                            AllowMetaDataUpdate = false;
                        }
                    }
                }
                if (AllowMetaDataUpdate == true)
                {
                    LOG(0, " >>> START EXISTED FOR FOLDER: " + FileNameKey);
                    CurrFolder.ExistedStartEndValuePairs.Add(new XMLMetaDataStartEndValuePair(SnapshotTime, null));
                    MetaDataDictionaryModified = true;
                }

            }

            return MetaDataDictionaryModified;
        }

        //Note: Key can either a file or a folder
        private static bool MetaDataOperation_FileEndExisted(XMLMetaData MetaDataInstance, string FileNameKey, DateTime SnapshotTime, bool Deleted)
        {
            bool MetaDataDictionaryModified = false;

            if (MetaDataInstance.FileDictionary.ContainsKey(FileNameKey))
            {
                XMLMetaDataFile CurrFile = MetaDataInstance.FileDictionary[FileNameKey];
                foreach (XMLMetaDataStartEndValuePair CurrPair in CurrFile.ExistedStartEndValuePairs)
                {
                    if (CurrPair.End == null)
                    {
                        LOG(0, " >>> END EXISTED FOR FILE: " + FileNameKey);
                        CurrPair.End = SnapshotTime;
                        MetaDataDictionaryModified = true;
                    }
                }
            }
            else if (MetaDataInstance.FolderDictionary.ContainsKey(FileNameKey))
            {
                XMLMetaDataFolder CurrFolder = MetaDataInstance.FolderDictionary[FileNameKey];
                foreach (XMLMetaDataStartEndValuePair CurrPair in CurrFolder.ExistedStartEndValuePairs)
                {
                    if (CurrPair.End == null)
                    {
                        LOG(0, " >>> END EXISTED FOR FOLDER: " + FileNameKey);
                        CurrPair.End = SnapshotTime;
                        MetaDataDictionaryModified = true;
                    }
                }
            }

            return MetaDataDictionaryModified;
        }

        //*************************METADATA OPERATIONS - END*********************************


        //**************************PATCH METADATA OPERATIONS - BEGIN**********************

        //V24; ondemand patching started.
        //Each metadata is a carrier of the info about next and previous names and timestamps
        //the value in the dictionary is the same as that encoded in the file name (that is what gets searched), the value in the meta data for a given metadata file
        //name is the "timestamp" of the newer metadata file. For each timestamp under any given entity, the corresponding data is available in the previous file in the
        //for a given filename
        public static bool IsPatchRequired(XMLModule xModule
                                        , FileStream LogFile, object LogFileLock, int Verbosity
                                        , bool IsFirstBackup)
        {
            // Sets the shared log fields, which RegisterPatchComplete below also overwrites with
            // the same values.
            HistoryFolderManager.LogFile = LogFile;
            HistoryFolderManager.LogFileLock = LogFileLock;
            HistoryFolderManager.Verbosity = Verbosity;
            try
            {
                // A first backup needs no patch, so the marker file is written straight away and
                // later runs see the patch as done.
                if (IsFirstBackup)
                {
                    RegisterPatchComplete(xModule, LogFile, LogFileLock, Verbosity);
                    return false;
                }

                // The marker lives in the patches folder under the data directory, next to the
                // module folder's parent.
                string PatchPath = XMLFileUtilities.GetUpperDestPath(xModule.IncludeList[0], xModule.SpecialFolder);
                PatchPath = PatchPath.Substring(0, PatchPath.LastIndexOf("\\"));
                PatchPath = PatchPath + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\"
                                + FileNames.Default.DATA_DIR + "\\"
                                + FileNames.Default.PATCHES_DIR;
                // The marker file name is the module name with a "_Patch001.dat" suffix.
                string PatchFilePath = PatchPath + "\\" + xModule.ModuleName + "_Patch001.dat";

                // An existing marker means no patch; a missing marker, or an exception while
                // checking, gives true.
                if (WhCopyUtilities.FileExists(PatchFilePath))
                {
                    return false;
                }
            }
            catch (Exception Ex)
            {
                LOG(0, "Cannot Check IsPatchRequired.  EXCEPTION: " + Ex.Message + " STACK TRACE: " + Ex.StackTrace);
            }

            return true;

        }

        public static Definitions.ReturnResult RegisterPatchComplete(XMLModule xModule
                                                            , FileStream LogFile, object LogFileLock, int Verbosity)
        {
            HistoryFolderManager.LogFile = LogFile;
            HistoryFolderManager.LogFileLock = LogFileLock;
            HistoryFolderManager.Verbosity = Verbosity;
            try
            {
                // Same marker path as in IsPatchRequired; the two must build it identically.
                string PatchPath = XMLFileUtilities.GetUpperDestPath(xModule.IncludeList[0], xModule.SpecialFolder);
                PatchPath = PatchPath.Substring(0, PatchPath.LastIndexOf("\\"));
                PatchPath = PatchPath + "\\" + ProductBrandManager.FENRIRO_SUBDIR + "\\"
                                + FileNames.Default.DATA_DIR + "\\"
                                + FileNames.Default.PATCHES_DIR;
                string PatchFilePath = PatchPath + "\\" + xModule.ModuleName + "_Patch001.dat";

                if (!WhCopyUtilities.DirectoryExists(PatchPath))
                {
                    WhCopyUtilities.CreateDirectories(PatchPath);
                }

                // The marker is an empty file and only its presence matters. An existing marker is
                // left untouched.
                if (!WhCopyUtilities.FileExists(PatchFilePath))
                {
                    TextWriter file = File.CreateText(PatchFilePath);
                    file.Dispose();
                    file.Close();
                    file = null;
                }
            }
            catch (Exception Ex)
            {
                // Any error is logged and returned as FAILURE; ErrorList is not used here.
                LOG(0, "Cannot RegisterPatchComplete.  EXCEPTION: " + Ex.Message + " STACK TRACE: " + Ex.StackTrace);
                return Definitions.ReturnResult.FAILURE;
            }

            return Definitions.ReturnResult.SUCCESS;
        }

        //Note: PostMirror Version - Uses Latest Folder Sizes As More Accurate
        //PatchPurePath: Makes Unique: Snapshot / Disk / Solo - So Multi Backup Location Patches do not Interfere With Each Other
        public static Definitions.ReturnResult PatchMetaDataForRootFolders(string Destination
                                                                , string PurePathToLatest, string PurePathToHistory
                                                                , XMLModule xModule, DateTime CurrentSnapshotTime, ref bool AbortSnapshot, List<string> ErrorList
                                                                , FileStream LogFile, object LogFileLock, int Verbosity
                                                                , bool IsFirstBackup)
        {
            HistoryFolderManager.LogFile = LogFile;
            HistoryFolderManager.LogFileLock = LogFileLock;
            HistoryFolderManager.Verbosity = Verbosity;
            LOG(0, "STARTED PatchMetaDataForRootFolders");
            LOG(0, "Destination = " + Destination);


            // An already aborted snapshot returns FAILURE at once, without touching any metadata.
            if (AbortSnapshot == true)
            {
                return Definitions.ReturnResult.FAILURE;
            }

            try
            {

                //PurePath should already be by definition final slashed
                PurePathToLatest = WhCopyUtilities.AddFinalSlashToPath(PurePathToLatest);
                PurePathToHistory = WhCopyUtilities.AddFinalSlashToPath(PurePathToHistory);


                //from destination, build the path recursively to either root or till we search the "include path".
                string destinationPathToBeSearched = WhCopyUtilities.AddFinalSlashToPath(PurePathToLatest) + Destination.Replace(":", "");

                //if the platter is root, this code would be evaluated as root case with no difference.
                destinationPathToBeSearched = WhCopyUtilities.RemoveFinalSlashFromPath(destinationPathToBeSearched);

                //Ignore the latest path
                destinationPathToBeSearched = destinationPathToBeSearched.Substring(0, destinationPathToBeSearched.LastIndexOf('\\'));
                // The last segment is dropped, so the walk starts at the parent,
                // "L:\B\Latest\C\Data\" in that example; the Destination folder itself is not
                // patched here.
                destinationPathToBeSearched = WhCopyUtilities.AddFinalSlashToPath(destinationPathToBeSearched);

                // The walk climbs one level per pass and stops on reaching the Latest root itself.
                // In the example it checks "Data" inside "C", then "C" inside the Latest root, and
                // then stops.
                while (
                        (destinationPathToBeSearched.Contains("\\"))
                        &&
                        (destinationPathToBeSearched.StartsWith(PurePathToLatest, StringComparison.OrdinalIgnoreCase))
                        && destinationPathToBeSearched.Length > PurePathToLatest.Length
                      )
                {
                    string LatestParentFolderPath = WhCopyUtilities.RemoveFinalSlashFromPath(destinationPathToBeSearched);
                    LatestParentFolderPath = LatestParentFolderPath.Substring(0, LatestParentFolderPath.LastIndexOf('\\'));
                    LatestParentFolderPath = WhCopyUtilities.AddFinalSlashToPath(LatestParentFolderPath);


                    //since no pre-include folders exist, VSS and NO snapshot should be an issue. 

                    //this part is to ensure that a patch is not needed if an earlier version exists.
                    bool metadataExists = false;

                    try
                    {
                        // The parent's metadata is read from History. Replace is case-sensitive,
                        // so a parent whose prefix differs in case from PurePathToLatest is looked
                        // up under Latest.
                        string SnapshotParentFolder = WhCopyUtilities.AddFinalSlashToPath(LatestParentFolderPath.Replace(PurePathToLatest, PurePathToHistory)) + "altdata.dat";
                        string FolderName = WhCopyUtilities.PathGetFileName(destinationPathToBeSearched);

                        if (WhCopyUtilities.FileExists(SnapshotParentFolder))
                        {
                            XMLMetaData CurrMetaData;
                            CurrMetaData = new XMLMetaDataManager().Deserialize(SnapshotParentFolder);
                            // No patch is needed when the parent's metadata already has this
                            // folder and FolderBackupAt returns true for the current snapshot
                            // time.
                            if ((CurrMetaData.FolderDictionary.ContainsKey(FolderName) && (CurrMetaData.FolderDictionary[FolderName].FolderBackupAt(CurrentSnapshotTime))))
                            {
                                metadataExists = true;
                            }
                        }
                    }
                    catch (Exception) { }


                    if (!metadataExists)
                    {
                        // Chooses the start time for the patched backup pair; this may be earlier
                        // than the current snapshot.
                        DateTime PatchSnapshotTimeStamp = GetPatchTimeStamp(destinationPathToBeSearched, LatestParentFolderPath
                                                                        , PurePathToLatest, PurePathToHistory
                                                                        , xModule, CurrentSnapshotTime, ref AbortSnapshot, ErrorList
                                                                        , LogFile, LogFileLock, Verbosity
                                                                        , IsFirstBackup);
                        SortedDictionary<string, Definitions.MetaDataEntry> ActionList = new SortedDictionary<string, Definitions.MetaDataEntry>(StringComparer.OrdinalIgnoreCase);
                        // The trailing slash makes UpdateMetaDataForFolder treat the key as a
                        // folder. That method also maps the Latest parent path to its History
                        // metadata.
                        ActionList.Add(WhCopyUtilities.AddFinalSlashToPath(destinationPathToBeSearched), Definitions.MetaDataEntry.STARTBACKUP);
                        // Warnings go to a fresh XMLErrors that is then discarded, and the return
                        // value is ignored. Only ErrorList and the log keep patch errors, and the
                        // walk goes on to the next level.
                        UpdateMetaDataForFolder(LatestParentFolderPath, ActionList, xModule,
                                                    PatchSnapshotTimeStamp, ErrorList, new XMLErrors(),
                                                    LogFile, LogFileLock, Verbosity,
                                                    IsFirstBackup);
                    }

                    // Move up one level; the parent is slash-terminated, like the starting path.
                    destinationPathToBeSearched = LatestParentFolderPath;
                }
            }
            catch (Exception)
            {
                // AbortSnapshot is left unchanged here; only the FAILURE result reports the error.
                ErrorList.Add("Exception while patching root folders");
                LOG(0, "Exception while patching root folders");
                return Definitions.ReturnResult.FAILURE;
            }
            return Definitions.ReturnResult.SUCCESS;
        }

        //Note: PostMirror Version - Folder On Latest Is Same For Current Model
        //PatchPurePath: Makes Unique: Snapshot / Disk / Solo - So Multi Backup Location Patches do not Interfere With Each Other
        private static DateTime GetPatchTimeStamp(string Destination, string DestinationParent
                                                         , string PurePathToLatest, string PurePathToHistory
                                                         , XMLModule xModule, DateTime CurrentSnapshotTime, ref bool AbortSnapshot, List<string> ErrorList
                                                         , FileStream LogFile, object LogFileLock, int Verbosity
                                                         , bool IsFirstBackup)
        {
            try
            {
                LOG(0, "STARTED ScanHistoryFolder");
                LOG(0, "Destination = " + Destination);


                // A first backup uses the current snapshot time for every patch.
                if (IsFirstBackup)
                {
                    return CurrentSnapshotTime;
                }

                try
                {
                    string SnapshotParentFolder = WhCopyUtilities.AddFinalSlashToPath(DestinationParent.Replace(PurePathToLatest, PurePathToHistory)) + "altdata.dat";
                    string FolderName = WhCopyUtilities.PathGetFileName(Destination);

                    // A folder that already has any backup pair in its parent's metadata keeps the
                    // current time. A read error also gives the current time.
                    if (WhCopyUtilities.FileExists(SnapshotParentFolder))
                    {
                        XMLMetaData CurrMetaData;
                        CurrMetaData = new XMLMetaDataManager().Deserialize(SnapshotParentFolder);
                        if (CurrMetaData.FolderDictionary.ContainsKey(FolderName) && CurrMetaData.FolderDictionary[FolderName].BackupStartEndValuePairs.Count > 0)
                        {
                            return CurrentSnapshotTime;
                        }
                    }
                }
                catch (Exception Ex) { LOG(0, "Cannot check whether a patch STARTBAK needs to be added to folder: " + Destination + "Exception: " + Ex.Message); return CurrentSnapshotTime; }


                // Starts from the current snapshot time truncated to whole seconds. The new
                // DateTime has Kind Unspecified, which affects comparisons only if other times
                // carry a different Kind.
                DateTime PatchSnapshotTimeStamp = new DateTime(CurrentSnapshotTime.Year, CurrentSnapshotTime.Month, CurrentSnapshotTime.Day, CurrentSnapshotTime.Hour, CurrentSnapshotTime.Minute, CurrentSnapshotTime.Second);

                // Lowers the timestamp to the earliest recorded backup start of any include that
                // lies strictly below Destination. An ancestor is then patched as backed up from
                // when its oldest included child was first backed up.
                foreach (XMLInclude CurrInclude in xModule.IncludeList)
                {
                    // For include "C:\Data" under Latest "L:\B\Latest\", PathToLatest1 is
                    // "L:\B\Latest\C\Data" and PathToLatest2 is its parent, "L:\B\Latest\C\".
                    string PathToLatest1 = WhCopyUtilities.AddFinalSlashToPath(PurePathToLatest) + CurrInclude.Path.Replace(":", "");
                    string PathToLatest2 = WhCopyUtilities.RemoveFinalSlashFromPath(PathToLatest1);
                    PathToLatest2 = PathToLatest2.Substring(0, PathToLatest2.LastIndexOf('\\'));
                    PathToLatest2 = WhCopyUtilities.AddFinalSlashToPath(PathToLatest2);
                    //PathToLatest path should be added to History path not to Destination path. TFS #6473 was breaking drive letter & only patch for 1st level.

                    if ((WhCopyUtilities.AddFinalSlashToCopyOfPath(PathToLatest1).StartsWith(WhCopyUtilities.AddFinalSlashToCopyOfPath(Destination), StringComparison.OrdinalIgnoreCase))
                        && (!WhCopyUtilities.AddFinalSlashToCopyOfPath(PathToLatest1).Equals(WhCopyUtilities.AddFinalSlashToCopyOfPath(Destination), StringComparison.OrdinalIgnoreCase))
                        )
                    {

                        try
                        {

                            // The include folder's own entry sits in its parent's History
                            // metadata, under the include's last segment.
                            string SnapshotParentFolder = WhCopyUtilities.AddFinalSlashToPath(PathToLatest2.Replace(PurePathToLatest, PurePathToHistory)) + "altdata.dat";
                            string FolderName = WhCopyUtilities.PathGetFileName(PathToLatest1);

                            if (WhCopyUtilities.FileExists(SnapshotParentFolder))
                            {
                                XMLMetaData CurrMetaData;
                                CurrMetaData = new XMLMetaDataManager().Deserialize(SnapshotParentFolder);
                                if (CurrMetaData.FolderDictionary.ContainsKey(FolderName) && CurrMetaData.FolderDictionary[FolderName].BackupStartEndValuePairs.Count > 0)
                                {
                                    foreach (XMLMetaDataStartEndValuePair CurrPair in CurrMetaData.FolderDictionary[FolderName].BackupStartEndValuePairs)
                                    {
                                        // A pair with no start is skipped. Each earlier start
                                        // replaces the running value, so the minimum over all
                                        // pairs and includes wins.
                                        if (CurrPair.Start != null && CurrPair.Start < PatchSnapshotTimeStamp)
                                        {
                                            PatchSnapshotTimeStamp = (DateTime)CurrPair.Start;
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception) { }

                    }
                }

                return PatchSnapshotTimeStamp;
            }
            catch (Exception Ex)
            {
                // Any unexpected error falls back to the current snapshot time, so a patch is
                // still written.
                LOG(0, "Cannot check whether a patch STARTBAK needs to be added to folder: " + Destination + "Exception: " + Ex.Message); return CurrentSnapshotTime;
            }
        }


        //**************************PATCH METADATA OPERATIONS - END**********************


        public static Definitions.ReturnResult RemoveMetaDataEntry(string LatestPathToBePurged, bool IsFile
                                                        , XMLModule xModule
                                                        , List<string> ErrorList, Fenriro.Common.XMLErrors UIWarnings
                                                        , FileStream LogFile, object LogFileLock, int Verbosity)
        {
            // Removes the metadata entry for one purged path from its parent folder's altdata.dat.
            // Unlike UpdateMetaDataForFolder, no .bak copy or consistency entry is written here,
            // so RecoverHistory cannot undo a removal.
            HistoryFolderManager.LogFile = LogFile;
            HistoryFolderManager.LogFileLock = LogFileLock;
            HistoryFolderManager.Verbosity = Verbosity;
            //critical log.
            LOG(0, "STARTED UpdateMetaDataForFolder");
            LOG(0, "PathToBePurged = " + LatestPathToBePurged);


            bool abortMetadataUpdate = false;
            bool hasMetadataDictionaryChanged = false;

            // The trailing slash is removed before mapping so that the parent and name below come
            // out the same for folder and file paths.
            LatestPathToBePurged = WhCopyUtilities.RemoveFinalSlashFromPath(LatestPathToBePurged);

            //V240; while doing lazy backup, the metadata has moved from latest to history... all changes have reflected in history path, and not in latest.
            string latestFolderToken = XMLFileUtilities.GetUpperDestPath(xModule.IncludeList[0], xModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
            string historyFolderToken = XMLFileUtilities.GetUpperDestPath(xModule.IncludeList[0], xModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR;
            // The same case-sensitive Latest-to-History mapping as in UpdateMetaDataForFolder.
            LatestPathToBePurged = LatestPathToBePurged.Replace(latestFolderToken, historyFolderToken);

            //Only serializing parent of path to purge
            string Destination = WhCopyUtilities.PathGetDirectoryName((WhCopyUtilities.RemoveFinalSlashFromPath(LatestPathToBePurged)));
            Destination = WhCopyUtilities.RemoveFinalSlashFromPath(Destination);


            XMLMetaData MetaDataInstance = null;
            string MetaDataFilePath = Destination + "\\" + "altdata.dat";

            if (WhCopyUtilities.FileExists(MetaDataFilePath))
            {
                try
                {
                    XMLMetaDataManager MetaDataManager = new XMLMetaDataManager();
                    MetaDataInstance = MetaDataManager.Deserialize(MetaDataFilePath);
                }
                catch (Exception ex)
                {
                    LOG(1, Destination + "\\" + "altdata.dat: Error 607: FOLDER SKIPPED [Cannot load Meta Data]: " + ex.Message + ", " + ex.StackTrace);
                    ErrorList.Add(System.Reflection.MethodBase.GetCurrentMethod() + "FOLDER SKIPPED [Cannot load Meta Data: " + Destination + "\\" + "altdata.dat]: " + ex.Message + ": " + ex.StackTrace);
                    // A load error always returns FAILURE (607); there is no fail-or-warn decision
                    // here.
                    abortMetadataUpdate = true;
                    UIWarnings.AddSS(false, Destination, "", 607, "", ex.Message, true); //should be failure, because metadata deserialization failure leads to a cataclysmic failure.
                    return Definitions.ReturnResult.FAILURE;
                }
            }
            // No metadata means nothing to remove. The fact is noted in ErrorList and the log, but
            // the result is SUCCESS.
            if (MetaDataInstance == null)
            {
                LOG(1, Destination + "\\" + "altdata.dat: Does Not Exist");
                ErrorList.Add(Destination + "\\" + "altdata.dat: Does Not Exist");
                return Definitions.ReturnResult.SUCCESS;
            }


            try
            {
                // The key is the bare last segment, matching how UpdateMetaDataForFolder names
                // entries.
                string fileNameKey = WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(LatestPathToBePurged));

                // IsFile picks the dictionary, so a name present in both loses only the entry of
                // the kind given. A name not present leaves the file unwritten.
                if (IsFile)
                {
                    if (MetaDataInstance.FileDictionary.ContainsKey(fileNameKey))
                    {
                        MetaDataInstance.FileDictionary.Remove(fileNameKey);
                        hasMetadataDictionaryChanged = true;
                    }
                }
                else
                {
                    if (MetaDataInstance.FolderDictionary.ContainsKey(fileNameKey))
                    {
                        MetaDataInstance.FolderDictionary.Remove(fileNameKey);
                        hasMetadataDictionaryChanged = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG(1, Destination + "\\" + "altdata.dat: Error 608: Cannot Purge Meta Data: " + ex.Message + ", " + ex.StackTrace);
                ErrorList.Add(System.Reflection.MethodBase.GetCurrentMethod() + "Cannot Purge Meta Data: " + Destination + "\\" + "altdata.dat]: " + ex.Message + ": " + ex.StackTrace);
                abortMetadataUpdate = true;
                UIWarnings.AddSS(false, Destination, "", 608, "", ex.Message, true); //should be failure, because metadata update failure leads to a debilitating failure.
                return Definitions.ReturnResult.FAILURE;
            }



            //anything above this line that failed will direct to return failure explicitly. Cannot overwrite FAILURE with SUCCESS.

            if (!abortMetadataUpdate)
            {
                //Serialize	
                try
                {
                    //Saving Metadata
                    if (WhCopyUtilities.DirectoryExists(Destination) == false)
                    {
                        // The folder is created if missing, even when nothing is written.
                        WhCopyUtilities.CreateDirectories(Destination);
                    }

                    if (hasMetadataDictionaryChanged)
                    {
                        string DestinationFilePath = Destination + "\\altdata.dat";

                        // Same temp-file save as in UpdateMetaDataForFolder: serialize under the
                        // master path's temp folder, then copy over the destination.
                        string TempMetaDataFile = "altdata" + System.DateTime.Now.ToFileTimeUtc().ToString() + ".dat";

                        //creating temp md folder if it doesn't exist
                        if (!Directory.Exists(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD")) 
                        {
                            Directory.CreateDirectory(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD");
                        }


                        XMLMetaDataManager MetaDataManager = new XMLMetaDataManager();
                        MetaDataManager.Serialize(MetaDataInstance, XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD\\" + TempMetaDataFile);

                        WhCopyUtilities.FileSafeCopy(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD\\" + TempMetaDataFile, DestinationFilePath);

                        //AV: 3695
                        try
                        {
                            // A temp file that cannot be deleted is only logged.
                            if (File.Exists(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD\\" + TempMetaDataFile)) 
                            {
                                File.Delete(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD\\" + TempMetaDataFile);
                            }
                        }
                        catch (Exception DelEx)
                        {
                            LOG(1, System.Reflection.MethodBase.GetCurrentMethod() + "[Cannot delete temp Meta Data: " + Destination + "\\" + "altdata.dat]: " + DelEx.Message + ": " + DelEx.StackTrace);
                        }



                    }

                    MetaDataInstance = null;
                }
                catch (Exception ex)
                {
                    // A save error always returns FAILURE (609), whatever the path depth.
                    LOG(1, Destination + " - Error 609: Unable to create meta data for folder.");
                    ErrorList.Add(System.Reflection.MethodBase.GetCurrentMethod() + "[ERROR: Unable to create meta data for folder: " + Destination + "]: " + ex.Message + ": " + ex.StackTrace);
                    UIWarnings.AddSS(false, Destination, "", 609, "", ex.Message, true); //should be failure, because metadata update failure leads to a debilitating failure.
                    return Definitions.ReturnResult.FAILURE;
                }
            }
            else
            {
                // Reached only if the abort flag is set without an early return; it only logs the
                // skip.
                LOG(1, System.Reflection.MethodBase.GetCurrentMethod() + "FOLDER SKIPPED [Did not serialize Meta Data] " + Destination);
            }

            return Definitions.ReturnResult.SUCCESS;
        }
    }
}
