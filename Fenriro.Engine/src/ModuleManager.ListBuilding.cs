/*
 * Turns a closed change log into a sorted change list keyed by path, and supports later copy
 * stages. Those stages walk source folders, move replaced files into a history tree and look for
 * signature files. InsertIntoList parses each "type>[old>]path>time" line and folds renames into
 * earlier entries. It then drops or repairs entries whose paths fail format or include checks, and
 * sorts LogEntries. CheckDirectoryCreations recurses through a source folder and copies files
 * absent from the given FileList. MoveFilesToHistory moves listed files from the latest tree to
 * the history tree and deletes listed empty folders, while GetAvailableSignature reports whether a
 * file and its ".csdsig" partner sit together.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Fenriro.Common;
using WhCopyUtilities = Fenriro.Common.WhCopyUtilities;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Security.Principal;
using Definitions = Fenriro.Common.Definitions;
using System.Reflection;

namespace Fenriro.Engine
{
    public partial class ModuleManager
    {
        /// <summary>
        /// Verbosity level cast once to int and passed as the first argument of the UpdateStatus
        /// calls in these methods.
        /// </summary>
        private const int Normal = (int)Definitions.Verbosity.Is_Normal;

        /// <summary>
        /// Move the log file into a SortedDictionary containing summaries of what changed
        /// </summary>
        /// <param name="ModuleErrors"></param>
        /// <param name="TotalSize"></param>
        /// <returns></returns>
        private Definitions.ReturnResult InsertIntoList(ref XMLErrors ModuleErrors, out long TotalSize)
        {

            // Builds SortedChangeList from ClosedFileName and reports the total through TotalSize.
            // It returns Success for an empty log, and ErrorsOccurred when an exception escapes
            // the per-entry handlers, such as a time DateTime.Parse cannot read. Per-entry
            // failures go into ModuleErrors as errors 538 to 541. Rename lines are handled here
            // directly, while every other change type goes through ChangedCreated.
            LOG(Verb.Low, "Insert into list...");

            // TotalSize is an out parameter, so it must be set before any early return;
            // ChangedCreated then receives it by reference.
            TotalSize = 0;

            System.IO.TextReader LogFile;
            // The reader is opened before the try, so a missing or locked log throws to the caller
            // instead of yielding ErrorsOccurred; once inside the try, the finally always closes
            // it.
            LogFile = new StreamReader(ClosedFileName);

            // Passed by reference to ChangedCreated, rekeyed alongside SortedChangeList when a
            // folder is renamed, and read once after the loop to add dated log entries.
            System.Collections.Generic.Dictionary<string, DateTime> CreationTimes = new System.Collections.Generic.Dictionary<string, DateTime>();

            // Read log into list 

            SortedChangeList = new SortedDictionary<string, ListEntry>();
            SortedChangeList.Clear();

            // A fresh XMLLog whose last entry is consulted when deciding whether a folder rename
            // needs rekeying; the finally clears its entries.
            TempEntries = new XMLLog();

            try
            {
                string LogString;
                string ChangeType;
                string OldFileName = null;

                try
                {
                    LogString = LogFile.ReadLine();
                    // Only the first line decides emptiness: a null or empty first line returns
                    // Success with an empty change list, and a read exception is treated the same
                    // way.
                    if (LogString == null || LogString == "")
                    {
                        LOG(Verb.Low, "No changes found (1)");
                        return Definitions.ReturnResult.Success;
                    }
                }
                catch
                {
                    LOG(Verb.Low, "No changes found (2)");
                    return Definitions.ReturnResult.Success;
                }

                // A do-while is used because the first line was already read above; later lines
                // are read in the loop condition, so "continue" moves straight to the next line.
                do
                {
                    LOG(Verb.Low, "Raw Entry: " + LogString);

                    // Lines without any '>' are skipped silently, as are lines whose change type
                    // is empty because they start with '>'.
                    if (LogString.IndexOf('>') >= 0)
                    {
                        ChangeType = LogString.Substring(0, LogString.IndexOf('>'));
                        if (ChangeType != null && ChangeType != "")
                        {
                            // Strips the type and its separator, e.g. "Renamed>C:\a>C:\b>time"
                            // becomes "C:\a>C:\b>time".
                            LogString = LogString.Remove(0, LogString.IndexOf('>') + 1);
                            // Rename lines carry an extra old-path field before the new path; for
                            // other types OldFileName is reset to "" so no value carries over from
                            // the previous line.
                            if (ChangeType == "Renamed")
                            {
                                if (LogString.IndexOf('>') == -1)
                                {
                                    // A rename with no further separator cannot hold a new path
                                    // and a time, so the line is dropped.
                                    continue;
                                }
                                OldFileName = LogString.Substring(0, LogString.IndexOf('>'));
                                LogString = LogString.Remove(0, LogString.IndexOf('>') + 1);
                            }
                            else
                            {
                                OldFileName = "";
                            }

                            // The remaining text must be "path>time"; without a separator the line
                            // adds nothing. After this block LogString holds the path and inftime
                            // the parsed time.
                            if (LogString.IndexOf('>') != -1)
                            {
                                string LocalFileDateInfo = LogString.Substring(0, LogString.IndexOf('>'));
                                LogString = LogString.Remove(0, LogString.IndexOf('>') + 1);
                                // DateTime.Parse throws FormatException on unreadable text; no
                                // per-line handler catches it, so it ends the whole read through
                                // the outer catch.
                                DateTime inftime = DateTime.Parse(LogString);
                                LogString = LocalFileDateInfo;
                                if (ChangeType == "Renamed")
                                {
                                    // A path without a trailing backslash is a file rename; one
                                    // ending in a backslash is a folder rename and takes the
                                    // rekeying branch below.
                                    if (!LogString.EndsWith("\\"))
                                    {
                                        if (OldFileName != null)
                                        {
                                            // Whatever the change list held for the old path, it
                                            // ends with a Deleted entry there.
                                            if (SortedChangeList.ContainsKey(OldFileName))
                                            {
                                                SortedChangeList.Remove(OldFileName);
                                            }
                                            SortedChangeList.Add(OldFileName, new ListEntry("Deleted", 0, ""));
                                        }

                                        try
                                        {
                                            // The new name is treated as a creation; true is
                                            // passed on the first attempt and false on the retry
                                            // below.
                                            ChangedCreated(LogString, "Created", inftime, ref TotalSize, true, ref CreationTimes);
                                        }
                                        catch (System.ArgumentException)
                                        {
                                            try
                                            {
                                                // An ArgumentException is retried once after
                                                // removing the existing entry for the path; if the
                                                // path has no entry the exception is dropped with no
                                                // error. A failed retry is logged as error 538,
                                                // other first-try failures as 539.
                                                if (SortedChangeList.ContainsKey(LogString))
                                                {
                                                    SortedChangeList.Remove(LogString);
                                                    ChangedCreated(LogString, "Created", inftime, ref TotalSize, false, ref CreationTimes);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                LOG(Verb.High, (LogString + " - Error 538: " + e.Message + ", " + e.StackTrace));
                                                ModuleErrors.AddSS(true, LogString, LogString, 538, "", e.Message, false);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            LOG(Verb.High, (LogString + " - Error 539: " + e.Message + ", " + e.StackTrace));
                                            ModuleErrors.AddSS(true, LogString, LogString, 539, "", e.Message, false);
                                        }

                                        // The rename itself is always logged, even when the
                                        // creation step above failed.
                                        LogEntries.AddLogEntry("Renamed", LogString, OldFileName, 0, inftime);
                                    }
                                    else
                                    {
                                        // Becomes true when the folder's own entry, keyed exactly
                                        // by OldFileName, was moved to the new name during
                                        // rekeying; no separate Renamed entry is then added.
                                        bool GotRenamedEntry = false;

                                        bool added = true;
                                        // If the most recent entry in LogEntries or in TempEntries
                                        // is a "Created" for the old folder name, rekeying is
                                        // skipped and only the Renamed entry is added.
                                        if (LogEntries.LogEntries.Count > 0 && LogEntries.LogEntries[LogEntries.LogEntries.Count - 1].ChangeType == "Created" && LogEntries.LogEntries[LogEntries.LogEntries.Count - 1].FileName == OldFileName)
                                        {
                                            added = false;
                                        }
                                        if (TempEntries.LogEntries.Count > 0 && TempEntries.LogEntries[TempEntries.LogEntries.Count - 1].ChangeType == "Created" && TempEntries.LogEntries[TempEntries.LogEntries.Count - 1].FileName == OldFileName)
                                        {
                                            added = false;
                                        }

                                        if (added)
                                        {
                                            // Keys are collected first and moved afterwards,
                                            // because changing SortedChangeList while enumerating
                                            // it throws InvalidOperationException. Each value
                                            // holds the new name at index 0 and the old name at
                                            // index 1.
                                            SortedList<string, List<string>> FileNamesToChange = new SortedList<string, List<string>>();
                                            ListEntry fileref;

                                            // scroll through list of changes and look for matches with this
                                            // renamed folder.  change these file entries to reflect the new folder name.
                                            foreach (KeyValuePair<string, ListEntry> file in SortedChangeList)
                                            {
                                                // Matching is by substring, so any key containing
                                                // the old folder path is moved; e.g. with old
                                                // "C:\a\" and new "C:\b\", key "C:\a\f.txt" becomes
                                                // "C:\b\f.txt".
                                                if (file.Key.Contains(OldFileName))
                                                {
                                                    // The Deleted entry stored under the old folder path
                                                    // without its final backslash is left in place, so a
                                                    // deletion record for the folder itself survives the
                                                    // rename.
                                                    if (file.Key != WhCopyUtilities.RemoveFinalSlashFromPath(OldFileName) || file.Value.Type != "Deleted")
                                                    {
                                                        List<string> names = new List<string>();
                                                        names.Add(LogString);
                                                        names.Add(OldFileName);
                                                        FileNamesToChange.Add(file.Key, names);
                                                    }
                                                }
                                            }

                                            DateTime creationtime;
                                            foreach (KeyValuePair<string, List<string>> kvp in FileNamesToChange)
                                            {
                                                if (SortedChangeList.TryGetValue(kvp.Key, out fileref))
                                                {
                                                    List<string> names = kvp.Value;

                                                    // String.Replace swaps every occurrence of the old
                                                    // path in the key, not only a leading one.
                                                    string replacedPath = kvp.Key.Replace(names[1], names[0]);

                                                    // For moved children the OldName is rewritten too,
                                                    // so a child that was itself renamed keeps pointing
                                                    // at a path under the new folder name; the folder's
                                                    // own entry keeps its OldName.
                                                    if (OldFileName != kvp.Key)
                                                    {
                                                        fileref.OldName = fileref.OldName.Replace(names[1], names[0]);
                                                    }
                                                    else
                                                    {
                                                        GotRenamedEntry = true;
                                                    }

                                                    // Removing both keys before Add means the moved
                                                    // entry overwrites anything already stored at the
                                                    // new path instead of throwing.
                                                    SortedChangeList.Remove(kvp.Key);
                                                    SortedChangeList.Remove(replacedPath);

                                                    SortedChangeList.Add(replacedPath, fileref);

                                                    // The creation time travels with its entry, so the
                                                    // fix-up after the loop finds it under the new path.
                                                    if (CreationTimes.TryGetValue(kvp.Key, out creationtime))
                                                    {
                                                        CreationTimes.Remove(kvp.Key);
                                                        CreationTimes.Remove(replacedPath);
                                                        CreationTimes.Add(replacedPath, creationtime);
                                                    }
                                                }
                                            }
                                        }

                                        if (!GotRenamedEntry)
                                        {
                                            try
                                            {
                                                if (OldFileName != null)
                                                {
                                                    // Add throws ArgumentException when the new folder
                                                    // path already has an entry; the catch below then
                                                    // replaces that entry.
                                                    SortedChangeList.Add(LogString, new ListEntry("Renamed", 0, OldFileName));
                                                    LogEntries.AddLogEntry("Renamed", LogString, OldFileName, 0, inftime);
                                                }
                                            }
                                            catch (System.ArgumentException)
                                            {
                                                ListEntry sliss;
                                                ListEntry slissrem;
                                                try
                                                {
                                                    if (SortedChangeList.TryGetValue(LogString, out sliss))
                                                    {
                                                        // When the existing entry's type is not "Rename", a
                                                        // Deleted entry under the new path without its final
                                                        // backslash is converted. The entries for that path
                                                        // and for the existing entry's OldName are removed,
                                                        // and a Deleted entry is stored under that OldName
                                                        // without its final backslash.
                                                        if (sliss.Type != "Rename")
                                                        {
                                                            if (SortedChangeList.TryGetValue(WhCopyUtilities.RemoveFinalSlashFromPath(LogString), out slissrem))
                                                            {
                                                                if (slissrem.Type == "Deleted")
                                                                {
                                                                    SortedChangeList.Remove(WhCopyUtilities.RemoveFinalSlashFromPath(LogString));
                                                                    SortedChangeList.Remove(sliss.OldName);
                                                                    SortedChangeList.Add(WhCopyUtilities.RemoveFinalSlashFromPath(sliss.OldName), new ListEntry("Deleted", 0, ""));
                                                                }
                                                            
                                                            }
                                                            // Remove-then-Add replaces the existing entry with a
                                                            // Renamed one pointing at OldFileName, and the
                                                            // rename is logged.
                                                            SortedChangeList.Remove(LogString);
                                                            SortedChangeList.Add(LogString, new ListEntry("Renamed", 0, OldFileName));
                                                            LogEntries.AddLogEntry("Renamed", LogString, OldFileName, 0, inftime);
                                                        }
                                                    }
                                                }
                                                catch (System.ArgumentException)
                                                {
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The folder's entry was already rekeyed above, so
                                            // only the log entry is needed.
                                            LogEntries.AddLogEntry("Renamed", LogString, OldFileName, 0, inftime);
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Non-rename lines pass their own type to ChangedCreated
                                        // and follow the same retry pattern as file renames, with
                                        // errors 540 and 541.
                                        ChangedCreated(LogString, ChangeType, inftime, ref TotalSize, true, ref CreationTimes);
                                    }
                                    catch (System.ArgumentException)
                                    {
                                        try
                                        {
                                            if (SortedChangeList.ContainsKey(LogString))
                                            {
                                                SortedChangeList.Remove(LogString);
                                                ChangedCreated(LogString, ChangeType, inftime, ref TotalSize, false, ref CreationTimes);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            LOG(Verb.High, (LogString + " - Error 540: " + e.Message + ", " + e.StackTrace));
                                            ModuleErrors.AddSS(true, LogString, LogString, 540, "", e.Message, false);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        LOG(Verb.High, (LogString + " - Error 541: " + e.Message + ", " + e.StackTrace));
                                        ModuleErrors.AddSS(true, LogString, LogString, 541, "", e.Message, false);
                                    }
                                }
                            }
                        }
                    }
                } while ((LogString = LogFile.ReadLine()) != null);

                // Fix up file creation times

                ListEntry FileRef;
                // Adds one log entry for each recorded creation time whose path is still in the
                // change list, carrying that entry's type and size; paths no longer in the list
                // are skipped.
                foreach (KeyValuePair<string, DateTime> CreationTime in CreationTimes)
                {
                    if (SortedChangeList.TryGetValue(CreationTime.Key, out FileRef))
                    {
                        LogEntries.AddLogEntry(FileRef.Type, CreationTime.Key, "", FileRef.Size, CreationTime.Value);
                    }
                }

                // Delete double slashes

                // Delete files that failed

                {
                    // Entries are only collected during the scan and changed afterwards, since
                    // SortedChangeList cannot change while it is enumerated. DeleteList entries
                    // are dropped outright, while DoubleSlashDeleteList entries are repaired and
                    // added back.
                    List<string> DeleteList = new List<string>();
                    List<string> DoubleSlashDeleteList = new List<string>();
                    foreach (KeyValuePair<string, ListEntry> FileReference in SortedChangeList)
                    {
                        // Keys and old names must contain a drive colon or start at a mount
                        // point's "/". Entries without one are dropped entirely.
                        if (!(FileReference.Key.Contains(":") || FileReference.Key.StartsWith("/")) || (FileReference.Value.OldName != "" && !(FileReference.Value.OldName.Contains(":") || FileReference.Value.OldName.StartsWith("/"))))
                        {
                            LOG(Verb.Low, "FOUND DOUBLE SLASH OR COLON MISSING: " + FileReference.Key + ", " + FileReference.Value.OldName);
                            DeleteList.Add(FileReference.Key);
                        }
                        else if (FileReference.Key.Contains("\\\\") || FileReference.Value.OldName.Contains("\\\\"))
                        {
                            LOG(Verb.Low, "FOUND DOUBLE SLASH OR COLON MISSING: " + FileReference.Key + ", " + FileReference.Value.OldName);
                            // Keys or old names with a doubled backslash are queued for repair
                            // rather than deletion, and the length and include checks below are
                            // not applied to them.
                            DoubleSlashDeleteList.Add(FileReference.Key);
                        }
                        else
                        {
                            // At least three characters must follow from the colon onward (from
                            // the "/" of a mount point path). For example, "C:\a" gives ":\a" (3)
                            // and is kept, while "C:\" gives ":\" (2) and is dropped.
                            if (FileReference.Key.Substring(Math.Max(FileReference.Key.IndexOf(':'), 0)).Length < 3 || (FileReference.Value.OldName != "" && FileReference.Value.OldName.Substring(Math.Max(FileReference.Value.OldName.IndexOf(':'), 0)).Length < 3))
                            {
                                LOG(Verb.Low, "STRING NOT LONG ENOUGH: " + FileReference.Key + ", " + FileReference.Value.OldName);
                                DeleteList.Add(FileReference.Key);
                            }
                            else
                            {

                                // Make sure the file has a parent include
                                Boolean HasParentInclude = false;
                                // An entry is kept only if its key contains the Path of at least
                                // one include as a substring; with an empty include list, every
                                // entry reaching this branch is dropped.
                                foreach (XMLInclude IncludeReference in InternalModule.IncludeList)
                                {
                                    if (FileReference.Key.Contains(IncludeReference.Path))
                                    {
                                        HasParentInclude = true;
                                        break;
                                    }
                                }
                                if (!HasParentInclude)
                                {
                                    LOG(Verb.Low, "NO PARENT INCLUDE FOUND: " + FileReference.Key + ", " + FileReference.Value.OldName);
                                    DeleteList.Add(FileReference.Key);
                                }
                            }
                        }

                        // Every entry is logged here, including those just queued for deletion or
                        // repair.
                        LOG(Verb.Low, "Processed Entry: " + FileReference.Key + ", " + FileReference.Value.OldName + ", " + FileReference.Value.Size + ", " + FileReference.Value.Type);
                    }
                    foreach (string DeleteRef in DeleteList)
                    {
                        SortedChangeList.Remove(DeleteRef);
                    }

                    foreach (string ddFileRef in DoubleSlashDeleteList)
                    {
                        if (SortedChangeList.TryGetValue(ddFileRef, out FileRef))
                        {
                            // Replace works on non-overlapping pairs, so "C:\a\\b" becomes
                            // "C:\a\b", while a run of three backslashes collapses to two.
                            string NewFileKey = ddFileRef.Replace("\\\\", "\\");
                            string NewOldFileName = FileRef.OldName.Replace("\\\\", "\\");
                            SortedChangeList.Remove(ddFileRef);
                            try
                            {
                                // The repaired entry is added back only if it passes the
                                // three-character length rule; otherwise it stays removed and is
                                // only logged.
                                if (((NewFileKey.Substring(NewFileKey.IndexOf(':')).Length < 3)) || (NewOldFileName != "" && (NewOldFileName.Substring(NewFileKey.IndexOf(':')).Length < 3)))
                                {
                                    LOG(Verb.High, "STRING NOT LONG ENOUGH!! : " + NewFileKey + ", " + NewOldFileName);
                                }
                                else
                                {
                                    // Any entry already stored under the repaired key is replaced,
                                    // so the repaired entry wins over it.
                                    if (SortedChangeList.ContainsKey(NewFileKey))
                                    {
                                        SortedChangeList.Remove(NewFileKey);
                                    }
                                    SortedChangeList.Add(NewFileKey, new ListEntry(FileRef.Type, FileRef.Size, NewOldFileName));
                                }
                            }
                            catch (Exception e)
                            {
                                LOG(Verb.Low, "Cannot update double slash entry: " + NewFileKey + ", " + FileRef.OldName + ", " + e.Message + ", " + e.StackTrace);
                            }
                        }
                    }

                    // Sort log

                    LogEntries.LogEntries.Sort();

                    // The change list is final here, and LogEntries has been sorted by its
                    // entries' own comparison.
                    return Definitions.ReturnResult.Success;
                }
            }
            catch (Exception e)
            {
                // Any exception that escapes the per-line handlers, including a read error or an
                // unparsable time, is reported as status 4003 and leaves SortedChangeList partly
                // built.
                UpdateStatus(Normal, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.Error, 4003, e);
                return Definitions.ReturnResult.ErrorsOccurred;
            }
            finally
            {
                // Runs on every exit, including the early Success returns, so the log is closed
                // and TempEntries carries no entries out of this call.
                LogFile.Close();

                if (TempEntries != null)
                {
                    TempEntries.LogEntries.Clear();
                }
            }
        }

        /// <summary>
        /// Writes a decrypted copy of the change log to Destination, one output line per input
        /// line, using GeneralEncryption.Decrypt with the configured key. StreamWriter creates or
        /// overwrites Destination before reading starts, so an empty log still leaves an empty
        /// file. Any exception, including a failed decryption, silently ends the copy with whatever
        /// lines were already written. Both streams are opened before the try, so a failure to open
        /// either one throws to the caller.
        /// </summary>
        private void CopyLogFile(string Destination)
        {
            System.IO.TextReader LogFile;
            System.IO.StreamWriter OutputFile;
            LogFile = new StreamReader(ClosedFileName);
            OutputFile = new StreamWriter(Destination);

            try
            {
                string LogString;

                LogString = LogFile.ReadLine();
                // As in InsertIntoList, only the first line decides emptiness.
                if (LogString == null || LogString == "")
                {
                    return;
                }

                do
                {
                    OutputFile.WriteLine(Fenriro.Common.GeneralEncryption.Decrypt(LogString, Fenriro.Common.Properties.FileNames.Default.ENCRYPTION_KEY));
                } while ((LogString = LogFile.ReadLine()) != null);

                return;
            }
            catch
            {
                return;
            }
            finally
            {
                LogFile.Close();
                OutputFile.Close();
            }
        }

        /// <summary>
        /// Walks SourcePath recursively, mirroring it under NewLatestDest. It copies each file that
        /// is absent from FileList, has no copy at the destination, is not excluded and was created
        /// before SnapshotTime. Copied files go into EntriesToAddLater, add their length to
        /// ChangeInLatest and are logged as Created. MetaDataChanges receives Excluded or
        /// CopiedDate marks keyed by destination path. With Simulate set nothing is copied or
        /// marked, and each file that would be copied adds a Changed consistency entry instead.
        /// </summary>
        private void CheckDirectoryCreations(bool FirstCall, ref SortedDictionary<string, ListEntry> FileList, ref SortedDictionary<string, Definitions.MetaDataEntry> MetaDataChanges, string SourcePath, ref SortedDictionary<string, ListEntry> EntriesToAddLater, ref SizeResult _SizeResult, string NewLatestDest, ref XMLErrors ModuleErrors, bool Simulate, string GlobalPath, bool IsSourceFAT, DateTime SnapshotTime)
        {
            try
            {
                // A missing source folder ends this branch quietly.
                if (!Directory.Exists(SourcePath))
                {
                    return;
                }

                // Both listings are taken before the illegal-character and exclude checks, so an
                // exception from them lands in the outer catch and is only logged.
                string[] sourcefiles = Directory.GetFiles(SourcePath);
                string[] sourcefolders = Directory.GetDirectories(SourcePath);

                // The final slash lets child names be appended directly, e.g. "D:\Latest\C\Data"
                // becomes "D:\Latest\C\Data\" and file "x.txt" maps to "D:\Latest\C\Data\x.txt".
                NewLatestDest = WhCopyUtilities.AddFinalSlashToPath(NewLatestDest);

                // A folder with illegal characters is reported as status 4500 and listed in
                // IllegalCharacterFiles, and its whole subtree is skipped.
                if (WhCopyUtilities.ContainsIllegalCharacters(WhCopyUtilities.AddFinalSlashToPath(SourcePath)))
                {
                    UpdateStatus(Normal, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.Error, 4500, new Exception(SourcePath));
                    IllegalCharacterFiles.Add(SourcePath);
                    return;
                }

                // An excluded folder is marked Excluded at its destination path and its subtree is
                // not visited. Remove-then-Add, here and below, overwrites any earlier mark for
                // the same key.
                if (WhCopyUtilities.ExcludeEntry(WhCopyUtilities.AddFinalSlashToPath(SourcePath), InternalModule.ExcludeList))
                {
                    if (!Simulate)
                    {
                        if (MetaDataChanges.ContainsKey(NewLatestDest))
                        {
                            MetaDataChanges.Remove(NewLatestDest);
                        }
                        MetaDataChanges.Add(NewLatestDest, Definitions.MetaDataEntry.Excluded);
                    }

                    return;
                }

                if (!Simulate)
                {
                    // The root of the walk (FirstCall true) gets no CopiedDate mark; each
                    // subfolder visited does.
                    if (!FirstCall)
                    {
                        if (MetaDataChanges.ContainsKey(NewLatestDest))
                        {
                            MetaDataChanges.Remove(NewLatestDest);
                        }
                        MetaDataChanges.Add(NewLatestDest, Definitions.MetaDataEntry.CopiedDate);
                    }
                }

                ListEntry CheckExists;
                foreach (string filename in sourcefiles)
                {
                    // Files already in FileList are skipped by this walk.
                    if (!FileList.TryGetValue(filename, out CheckExists))
                    {
                        try
                        {
                            FileInfo info = new FileInfo(filename);
                            if (info.Exists)
                            {
                                // Files already present at the destination are not copied again.
                                if (!WhCopyUtilities.FileExists(NewLatestDest + WhCopyUtilities.PathGetFileName(filename)))
                                {
                                    if (WhCopyUtilities.ContainsIllegalCharacters(WhCopyUtilities.AddFinalSlashToPath(filename)))
                                    {
                                        UpdateStatus(Normal, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.Error, 4500, new Exception(filename));
                                        IllegalCharacterFiles.Add(filename);
                                        continue;
                                    }

                                    if (WhCopyUtilities.ExcludeEntry(filename, InternalModule.ExcludeList))
                                    {
                                        if (!Simulate)
                                        {
                                            if (MetaDataChanges.ContainsKey(NewLatestDest + WhCopyUtilities.PathGetFileName(filename)))
                                            {
                                                MetaDataChanges.Remove(NewLatestDest + WhCopyUtilities.PathGetFileName(filename));
                                            }
                                            MetaDataChanges.Add(NewLatestDest + WhCopyUtilities.PathGetFileName(filename), Definitions.MetaDataEntry.Excluded);
                                        }
                                    }
                                    else if (info.CreationTime.CompareTo(SnapshotTime) < 0)
                                    {
                                        // Only files created before SnapshotTime are picked up;
                                        // files created at or after it are ignored.
                                        if (!Simulate)
                                        {
                                            // The entry is added before the copy, so it stays in
                                            // EntriesToAddLater even when the copy fails; a
                                            // duplicate path makes Add throw ArgumentException,
                                            // which the per-file catch reports as error 542.
                                            EntriesToAddLater.Add(filename, new ListEntry("Created", info.Length, ""));
                                            WritingFile = filename;

                                            // IsBackupDeviceFAT is read from a field, while
                                            // IsSourceFAT is the caller's argument.
                                            if (WhCopyUtilities.ProcessListCopyFile(WritingFile, NewLatestDest + WhCopyUtilities.PathGetFileName(WritingFile), ref ModuleErrors, GlobalPath, IsBackupDeviceFAT, IsSourceFAT) == Definitions.ReturnResult.Success)
                                            {
                                                // The size, log entry and CopiedDate mark are
                                                // recorded only when the copy reports Success; a
                                                // failure is only logged as error 78.
                                                _SizeResult.ChangeInLatest = (_SizeResult.ChangeInLatest + info.Length);
                                                LogEntries.AddLogEntry("Created", filename, "", info.Length, info.CreationTime);
                                                if (MetaDataChanges.ContainsKey(NewLatestDest + WhCopyUtilities.PathGetFileName(WritingFile)))
                                                {
                                                    MetaDataChanges.Remove(NewLatestDest + WhCopyUtilities.PathGetFileName(WritingFile));
                                                }
                                                MetaDataChanges.Add(NewLatestDest + WhCopyUtilities.PathGetFileName(WritingFile), Definitions.MetaDataEntry.CopiedDate);
                                            }
                                            else
                                            {
                                                LOG(Verb.High, WritingFile + " - Error 78: ProcessListCopyFile failed.");
                                            }
                                        }
                                        else
                                        {
                                            // The consistency entry names the destination folder,
                                            // not the file, and uses PreviousSnapshotTime rather
                                            // than SnapshotTime.
                                            xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.Changed, NewLatestDest, "", new List<string>(), PreviousSnapshotTime));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LOG(Verb.High, (filename + " - Error 542: " + e.Message + ", " + e.StackTrace));
                            // A per-file failure is recorded without a destination name, and the
                            // walk goes on with the next file.
                            ModuleErrors.AddSS(false, filename, "", 542, "", e.Message, false);
                        }
                    }
                }

                foreach (string folder in sourcefolders)
                {
                    // Each subfolder recurses with FirstCall false and a destination built from
                    // this folder's destination plus the subfolder name.
                    CheckDirectoryCreations(false, ref FileList, ref MetaDataChanges, folder, ref EntriesToAddLater, ref _SizeResult, NewLatestDest + WhCopyUtilities.PathGetFileName(folder), ref ModuleErrors, Simulate, GlobalPath, IsSourceFAT, SnapshotTime);
                }
            }
            catch (Exception e)
            {
                // A failure outside the per-file handler ends this folder's walk and is only
                // logged; the caller sees no error.
                LOG(Verb.High, "Exception in CheckDirectoryCreations: " + e.Message + ", " + e.StackTrace);
            }
        }

        /// <summary>
        /// Moves each listed file from the latest tree to the history tree by replacing
        /// PurePathToLatest with PurePathToHistory in its path. When DeleteDirs is set, it also
        /// deletes listed folders (paths ending in a backslash) that exist and are empty. A
        /// non-empty folder, a failed move check or an unexpected exception stops the whole run
        /// with ErrorsOccurred. An undeletable folder, a failed Favorites move and a missing file
        /// are recorded, and the run goes on.
        /// </summary>
        private Definitions.ReturnResult MoveFilesToHistory(
            List<string> HistoryFiles,
            string PurePathToLatest,
            string PurePathToHistory,
            bool DeleteDirs,
            XMLErrors ModuleErrors)
        {
            string FileRef = "";
            int LogCount = 0;
            LOG(Verb.High, "Moving " + HistoryFiles.Count.ToString() + " files to History.");

            try
            {
                string FavStr = WhCopyUtilities.AddFinalSlashToPath(Environment.GetFolderPath(Environment.SpecialFolder.Favorites));
                FavStr = FavStr.Replace(":", "");

                List<string> NotMovedFiles = new List<string>();

                foreach (string FileRef_loopVariable in HistoryFiles)
                {
                    FileRef = FileRef_loopVariable;

                    if (FileRef.EndsWith("\\"))
                    {
                        if (DeleteDirs)
                        {
                            if (WhCopyUtilities.DirectoryExists(FileRef))
                            {
                                LOG(Verb.Low, "Deleting Directory: " + FileRef);

                                // A folder that still holds files ends the whole run with error
                                // 774 and ErrorsOccurred.
                                if (WhCopyUtilities.GetFileCount(FileRef) > 0)
                                {
                                    LOG(Verb.High, FileRef + " - Error 774: Folder is not empty: " + FileRef);
                                    ModuleErrors.AddSS(false, FileRef, "", 774, "", "Folder is not empty", true);
                                    return Definitions.ReturnResult.ErrorsOccurred;
                                }

                                if (WhCopyUtilities.Win32DeleteDirectory(FileRef) == Definitions.ReturnResult.ErrorsOccurred)
                                {
                                    LOG(Verb.High, FileRef + " - Error 520: Cannot delete directory.");

                                    // Builds the path shown in the error by stripping the latest
                                    // root and restoring the drive colon; e.g. with
                                    // PurePathToLatest "E:\Latest", "E:\Latest\C\Temp\" gives
                                    // "C\Temp\" and then "C:\Temp\".
                                    string Str = FileRef.Replace(PurePathToLatest, "");
                                    if (Str.StartsWith("\\"))
                                    {
                                        Str = Str.Substring(1);
                                    }
                                    Str = Str.Substring(0, 1) + ":" + Str.Substring(1);
                                    ModuleErrors.AddSS(false, FileRef, Str, 520, "", "", false);

                                    // LogCount is shared by the folder and Favorites failures, so
                                    // status updates stop after the ninth failure while errors
                                    // still reach ModuleErrors.
                                    if (++LogCount < 10)
                                    {
                                        UpdateStatus(Normal, System.Reflection.MethodBase.GetCurrentMethod().Name, FileRef, Definitions.Status.Error, 4078, new Exception("Cannot delete directory: " + FileRef));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //This is not a folder
                        if (WhCopyUtilities.FileExists(FileRef))
                        {
                            LOG(Verb.Low, "Moving: " + FileRef);

                            // Files under Favorites are moved without a check at the destination,
                            // and a failure is recorded as error 591 without stopping the run.
                            if (FileRef.IndexOf(FavStr, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                try
                                {
                                    WhCopyUtilities.FileSafeMove(FileRef, FileRef.Replace(PurePathToLatest, PurePathToHistory));
                                    continue;
                                }
                                catch (Exception e)
                                {
                                    LOG(Verb.High, FileRef + " - Error 591: Failed to move Favorites file: " + e.Message + ", " + e.StackTrace);
                                    string Str = FileRef.Replace(PurePathToLatest, "");
                                    if (Str.StartsWith("\\"))
                                    {
                                        Str = Str.Substring(1);
                                    }
                                    Str = Str.Substring(0, 1) + ":" + Str.Substring(1);
                                    ModuleErrors.AddSS(false, FileRef, Str, 591, "", e.Message, false);

                                    if (++LogCount < 10)
                                    {
                                        UpdateStatus(Normal, System.Reflection.MethodBase.GetCurrentMethod().Name, FileRef, Definitions.Status.Error, 4501, e);
                                    }
                                    continue;
                                }
                            }

                            // For other files the move is checked by looking for the file at its
                            // history path; if it is absent the run stops with error 775. An
                            // exception from the move itself reaches the outer catch as error 522.
                            WhCopyUtilities.FileSafeMove(FileRef, FileRef.Replace(PurePathToLatest, PurePathToHistory));
                            if (WhCopyUtilities.FileExists(FileRef.Replace(PurePathToLatest, PurePathToHistory)))
                            { //Move success;
                                continue;
                            }
                            else
                            {
                                LOG(Verb.High, FileRef + " - Error 775: Move file verification failed.");
                                ModuleErrors.AddSS(false, FileRef, "", 775, "", "Move file verification failed", true);
                                return Definitions.ReturnResult.ErrorsOccurred;
                            }
                        }
                        else
                        {
                            // A listed file that no longer exists is only logged here and judged
                            // after the loop.
                            LOG(Verb.High, FileRef + " - Error 21: File with timestamp does not exist.");
                            NotMovedFiles.Add(FileRef);
                        }
                    }
                }

                // Status updates for missing files are limited to the first ten.
                int LogTransferCount = 10;
                foreach (string fs in NotMovedFiles)
                {
                    int count = 0;
                    // Counts how often the missing path appears in HistoryFiles; error 521 is
                    // added only when it is listed once, so a path listed twice or more is not
                    // reported.
                    foreach (string count_fr in HistoryFiles)
                    {
                        if (count_fr == fs)
                        {
                            count += 1;
                        }
                    }
                    if (count < 2)
                    {
                        ModuleErrors.AddSS(false, fs, "", 521, "", "", false);
                    }
                    if (LogTransferCount-- > 0)
                    {
                        UpdateStatus(Normal, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.Error, 4077, new Exception(fs + ": Count = " + count.ToString()));
                    }
                }

                LOG(Verb.High, "Moved files to History.");
                return Definitions.ReturnResult.Success;
            }
            catch (Exception e)
            {
                // FileRef holds the last path the loop reached, or "" if the failure came before
                // the loop.
                LOG(Verb.High, FileRef + " - Error 522: Cannot move files to history: " + e.Message + ", " + e.StackTrace + ", " + FileRef);
                ModuleErrors.AddSS(false, FileRef, "", 522, "", e.Message, true);
                return Definitions.ReturnResult.ErrorsOccurred;
            }
        }

        /// <summary>
        /// Looks in DestinationFolder for a file named exactly FileName and one named FileName plus
        /// ".csdsig". It returns true only when both exist, giving their full paths through the out
        /// parameters; an out value stays "" when its file is missing. The "*" pattern lists every
        /// file whose name starts with FileName, and the exact names are then picked by ordinal
        /// comparison. A missing folder makes Directory.GetFiles throw to the caller.
        /// </summary>
        private static bool GetAvailableSignature(string FileName, string DestinationFolder, out string SigFileName, out string OldFileName)
        {
            SigFileName = "";
            OldFileName = "";

            DestinationFolder = WhCopyUtilities.AddFinalSlashToPath(DestinationFolder);

            string[] FilesFound = System.IO.Directory.GetFiles(DestinationFolder, FileName + "*");
            bool OldFileFound = false;
            bool SigFileFound = false;

            foreach (string File in FilesFound)
            {
                if (WhCopyUtilities.PathGetFileName(File) == FileName)
                {
                    OldFileFound = true;
                    OldFileName = File;
                }
                else if (WhCopyUtilities.PathGetFileName(File) == FileName + ".csdsig")
                {
                    SigFileFound = true;
                    SigFileName = File;
                }
            }

            if (OldFileFound && SigFileFound)
                return true;
            else
                return false;
        }
    }
}
