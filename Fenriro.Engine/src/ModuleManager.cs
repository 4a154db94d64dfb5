/*
 * Holds the per-module state of ModuleManager and rebuilds TreeViewChanges, the list of include
 * and exclude changes shown in the tree view. On a first run every current include and exclude is
 * recorded as added. Otherwise the module's entry in the cached master file is the old state, and
 * the include and exclude lists are compared in both directions. TopLevelRenames maps old
 * top-level paths to new ones, so a renamed include is reported as neither removed nor added. Each
 * of those renames is also replayed through WormWatcher_Renamed_NoEvent. Two small helpers append
 * to a list only when no matching entry is already there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Fenriro;
using Fenriro.Common;

namespace Fenriro.Engine
{
    public partial class ModuleManager
    {
        #region Fields
        private OnStatusChanged StatusChangedHandler;
        private List<FileSystemWatcher> WormWatcherList;
        private List<FileSystemWatcher> RenameWatchers;
        private WhLogFile ModuleLogFile;
        private WhLogFile TempLogFile;
        internal DateTime Urgency_LastSnapshotFinished;
        internal XMLModule InternalModule;
        private SortedDictionary<string, ListEntry> SortedChangeList;
        /// <summary>
        /// Replaced with a new list on every BuildTreeviewChanges call, so it only ever holds the
        /// result of the latest comparison.
        /// </summary>
        internal List<XMLIncludeExcludeWithAction> TreeViewChanges;
        internal List<TreeViewOperation> TreeViewOperations;
        internal XMLConsistencyTrace xConsistency;
        private XMLLog LogEntries;
        private XMLLog TempEntries;
        internal bool FoundOneSnapshotSuccess;
        internal bool FoundOneSnapshotEntry;
        internal DateTime PreviousSnapshotTime;
        internal DateTime PreviousAutoSnapshotTime;
        internal bool LastSnapshotWasSuccess;
        internal DateTime LastSnapshotInList;
        internal PostponedClass PostponedData;
        internal Definitions.Status ModuleStatus;
        internal int ModuleErrorNo;
        internal DateTime LastModuleError;
        internal string LastExtraInfo;
        internal string LastExceptionDetails;
        internal int ChangeCount;
        internal long FileCount;
        internal long[] Progress;
        internal string WritingFile;
        internal string OldPath;
        internal bool DoBackupNow;
        internal bool DoRestoreNow;
        public bool MarkForDeletion;
        private bool WriteToTemp;
        internal bool TookCheckYet;
        internal List<string> FoundFolderMissing;
        internal bool CheckUponBackupOnly;
        internal bool IsBackupDeviceFAT;
        internal bool IsSourceNetworkDrive;
        internal string UNCBackupPath;
        internal Definitions.VSSResult VSSResult;
        internal List<string> VSSPath;
        internal string ClosedFileName;
        private bool AbortSnapshot;
        private bool AbortCheck;
        public bool AbortRestore;
        public int PendingRename;
        private bool DoNotRunCleanup;
        /// <summary>
        /// Key is the old path and Value is the new path: BuildTreeviewChanges maps old to new by
        /// key and new back to old by value, and builds rename events with the value as the new
        /// name.
        /// </summary>
        private SortedList<string, string> TopLevelRenames;
        public XMLFileCounts ModuleFileCounts;
        private object FileWriteLock;
        private object LogTraceLock;
        private int LogLevel;
        private bool Discarding;
        private WhLogFile ModuleManagerLogFile;
        private List<SkippedFile> SkippedFiles;
        private List<string> IllegalCharacterFiles;
        #endregion

        #region Build changes for TreeView
        /// <summary>
        /// FirstTime skips the master-file comparison and reports the whole current configuration
        /// as new.
        /// </summary>
        private void BuildTreeviewChanges(bool FirstTime)
        {
            LOG(Verb.Low, "Building treeview changes. FirstTime = " + FirstTime.ToString());
            // The list is created before the early returns, so a missing master file or module
            // leaves it empty rather than holding stale entries.
            TreeViewChanges = new List<XMLIncludeExcludeWithAction>();
            if (FirstTime)
            {
                foreach (XMLInclude xml in this.InternalModule.IncludeList)
                {
                    LOG(Verb.Low, "Present included: " + xml.Path + ", " + xml.LatestDestPath);
                    TreeViewChanges.Add(new XMLIncludeExcludeWithAction(xml, Definitions.TreeViewChanges.Added, DateTime.Now));
                }
                foreach (XMLExclude xml in this.InternalModule.ExcludeList)
                {
                    LOG(Verb.Low, "Present excluded: " + xml.Path + ", " + xml.FileFilter + ", " + xml.Recursive.ToString());
                    TreeViewChanges.Add(new XMLIncludeExcludeWithAction(xml, Definitions.TreeViewChanges.ExcludeAdded, DateTime.Now));
                }
            }
            else
            {
                XMLModule xml = new XMLModule();

                // The cached master file is located from the first include, so this branch needs
                // IncludeList to have at least one entry, or indexing [0] throws.
                if (!XMLMasterFile.CachedMasterFileExists(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder)))
                {
                    LOG(Verb.High, "Cached master file does not exist");
                    return;
                }
                XMLMaster xmaster = new XMLMaster();

                XMLMasterFile.GetCachedMasterFile(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder), ref xmaster);
                LOG(Verb.Low, "Loaded cached master file");
                bool Found = false;
                // The first module with the same name is taken as the previous state and the
                // search stops there.
                foreach (XMLModule xmod in xmaster.ModuleList)
                {
                    if (xmod.ModuleName == this.InternalModule.ModuleName)
                    {
                        Found = true;
                        LOG(Verb.Low, "Found: " + xmod.ModuleName);
                        XMLModule.CopyModules(xmod, ref xml);
                        break;
                    }
                }
                // A module absent from the master file has no old state to compare against, so no
                // changes are recorded.
                if (!Found)
                {
                    return;
                }
                LOG(Verb.Low, "Comparing includes...");
                // Both sides drop the trailing slash so that "C:\Data\" and "C:\Data" count as the
                // same include.
                List<string> NewIncludes = new List<string>();
                List<string> OldIncludes = new List<string>();
                foreach (XMLInclude xinc in xml.IncludeList)
                {
                    LOG(Verb.Low, "Adding old include: " + xinc.Path + ", " + xinc.LatestDestPath);
                    OldIncludes.Add(WhCopyUtilities.RemoveFinalSlashFromPath(xinc.Path));
                }
                foreach (XMLInclude xinc in this.InternalModule.IncludeList)
                {
                    LOG(Verb.Low, "Adding new include: " + xinc.Path + ", " + xinc.LatestDestPath);
                    NewIncludes.Add(WhCopyUtilities.RemoveFinalSlashFromPath(xinc.Path));
                }
                // Old includes that are missing from the new list are checked against renames
                // first. For example, old "C:\A" with rename "C:\A" to "C:\B" and "C:\B" now
                // included is not reported as Unincluded.
                foreach (XMLInclude xinc in xml.IncludeList)
                {
                    if (!NewIncludes.Contains(WhCopyUtilities.RemoveFinalSlashFromPath(xinc.Path)))
                    {
                        LOG(Verb.High, "An old include path is no longer in the include list: " + xinc.Path);
                        string NewPath = WhCopyUtilities.RemoveFinalSlashFromPath(xinc.Path);

                        // There is no break, so if two keys match after slash removal, the later
                        // one in sorted order wins.
                        foreach (KeyValuePair<string, string> kvp in TopLevelRenames)
                        {
                            if (WhCopyUtilities.RemoveFinalSlashFromPath(kvp.Key) == NewPath)
                            {
                                LOG(Verb.High, "Found. Renamed to: " + kvp.Value);
                                NewPath = WhCopyUtilities.RemoveFinalSlashFromPath(kvp.Value);
                            }
                        }

                        if (!NewIncludes.Contains(WhCopyUtilities.RemoveFinalSlashFromPath(NewPath)))
                        {
                            LOG(Verb.High, "Adding unincluded: " + xinc.Path);
                            TreeViewChanges.Add(new XMLIncludeExcludeWithAction(xinc, Definitions.TreeViewChanges.Unincluded, DateTime.Now));
                        }
                    }
                }
                // This is the reverse check: a new include absent from the old list is traced back
                // through the rename values to its old key before it is reported as Added.
                foreach (XMLInclude xinc in this.InternalModule.IncludeList)
                {
                    if (!OldIncludes.Contains(WhCopyUtilities.RemoveFinalSlashFromPath(xinc.Path)))
                    {
                        LOG(Verb.High, "A new include path was not in old exclude: " + xinc.Path);
                        // This local hides the OldPath field, and the field is left unchanged.
                        string OldPath = WhCopyUtilities.RemoveFinalSlashFromPath(xinc.Path);
                        // Because the scan runs from the highest index down, the matching entry
                        // with the lowest sorted key is assigned last and wins if several values
                        // match.
                        for (int Si = TopLevelRenames.Count - 1; Si > -1; Si--)
                        {
                            if (WhCopyUtilities.RemoveFinalSlashFromPath(TopLevelRenames.Values[Si]) == WhCopyUtilities.RemoveFinalSlashFromPath(OldPath))
                            {
                                LOG(Verb.High, "Found. Renamed to: " + TopLevelRenames.Keys[Si]);
                                OldPath = WhCopyUtilities.RemoveFinalSlashFromPath(TopLevelRenames.Keys[Si]);
                            }
                        }
                        if (!OldIncludes.Contains(WhCopyUtilities.RemoveFinalSlashFromPath(OldPath)))
                        {
                            LOG(Verb.High, "Added included: " + xinc.Path);
                            TreeViewChanges.Add(new XMLIncludeExcludeWithAction(xinc, Definitions.TreeViewChanges.Added, DateTime.Now));
                        }
                    }
                }

                // Each top-level rename is fed into the rename handling as a synthetic event
                // stamped with the current time, the same path a watcher rename would take.
                if (TopLevelRenames != null && TopLevelRenames.Count > 0)
                {
                    LOG(Verb.High, "Checking Top Level Renames (Count = " + TopLevelRenames.Count + ")");
                    foreach (KeyValuePair<string, string> kvp in TopLevelRenames)
                    {
                        // For key "C:\Data\Old" and value "C:\Data\New", this gives directory
                        // "C:\Data", Name "New\" and OldName "Old\". The trailing slash is added
                        // to both names.
                        string Path = WhCopyUtilities.PathGetDirectoryName(kvp.Value);
                        string TN1 = WhCopyUtilities.PathGetFileName(kvp.Value);
                        string TN2 = WhCopyUtilities.PathGetFileName(kvp.Key);

                        RenamedEventArgs ea = new RenamedEventArgs(WatcherChangeTypes.Renamed, Path, WhCopyUtilities.AddFinalSlashToPath(TN1), WhCopyUtilities.AddFinalSlashToPath(TN2));
                        LOG(Verb.Higher, "Adding rename event to FSW loop: " + Path + ", " + TN1 + ", " + TN2);
                        this.WormWatcher_Renamed_NoEvent(ea, DateTime.Now);
                    }
                }

                LOG(Verb.Low, "Comparing old excludes...");
                // Excludes are matched on exact Path, FileFilter and Recursive, with no slash
                // trimming or rename mapping. A path that differs only by a final slash is
                // therefore reported as both unexcluded and excluded.
                foreach (XMLExclude xexl in xml.ExcludeList)
                {
                    bool JustExists = false;
                    foreach (XMLExclude xexn in this.InternalModule.ExcludeList)
                    {
                        if (xexn.FileFilter == xexl.FileFilter && xexn.Path == xexl.Path && xexn.Recursive == xexl.Recursive)
                        {
                            LOG(Verb.Low, "Found: " + xexl.Path + ", " + xexl.FileFilter + ", " + xexl.Recursive.ToString());
                            JustExists = true;
                        }
                    }
                    if (!JustExists)
                    {
                        LOG(Verb.Higher, "Adding unexcluded: " + xexl.Path + ", " + xexl.FileFilter + ", " + xexl.Recursive.ToString());
                        TreeViewChanges.Add(new XMLIncludeExcludeWithAction(xexl, Definitions.TreeViewChanges.Unexcluded, DateTime.Now));
                    }
                }
                LOG(Verb.Low, "Comparing new excludes...");
                // This mirrors the loop above. Current excludes with no identical old entry are
                // recorded as ExcludeAdded.
                foreach (XMLExclude xexn in this.InternalModule.ExcludeList)
                {
                    bool JustExists = false;
                    foreach (XMLExclude xexl in xml.ExcludeList)
                    {
                        if (xexn.FileFilter == xexl.FileFilter && xexn.Path == xexl.Path && xexn.Recursive == xexl.Recursive)
                        {
                            LOG(Verb.Low, "Found: " + xexn.Path + ", " + xexn.FileFilter + ", " + xexn.Recursive.ToString());
                            JustExists = true;
                        }
                    }
                    if (!JustExists)
                    {
                        LOG(Verb.Higher, "Adding excluded: " + xexn.Path + ", " + xexn.FileFilter + ", " + xexn.Recursive.ToString());
                        TreeViewChanges.Add(new XMLIncludeExcludeWithAction(xexn, Definitions.TreeViewChanges.ExcludeAdded, DateTime.Now));
                    }
                }
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// An operation is dropped if any queued entry for the same path has an operation other
        /// than Delete. When only Delete entries exist for that path, the new operation is still
        /// appended, so an add can follow a delete.
        /// </summary>
        private void AddTreeViewOperation(ref List<TreeViewOperation> TreeViewOperations, TreeViewOperation TVO)
        {
            // This is a linear scan, so the cost grows with the number of queued operations.
            foreach (TreeViewOperation tvo in TreeViewOperations)
            {
                if (tvo.Path == TVO.Path && tvo.Operation != Definitions.TreeViewOperations.Delete)
                {
                    return;
                }
            }
            TreeViewOperations.Add(TVO);
        }
        /// <summary>
        /// Adds the path only if no identical string is present. The comparison is exact, so
        /// differences in case or a trailing slash produce separate entries.
        /// </summary>
        private void AddNewException(ref List<string> Exceptions, string Path)
        {
            foreach (string s in Exceptions)
            {
                if (s == Path)
                {
                    return;
                }
            }
            Exceptions.Add(Path);
        }
        #endregion
    }
}
