using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Fenriro.Delta;

namespace Fenriro.Common
{
    /// <summary>
    /// The engine's routines: the first backup, the copies and deletions it makes in the Latest
    /// folder with the metadata they start and end, the revert helpers, and the helpers it uses
    /// while it scans.
    ///
    /// Backup layout below the module folder (GetUpperDestPath of the first include):
    /// Latest\&lt;drive&gt;\... holds the newest copy of each backed-up file. A file larger than
    /// Details.ReverseDelta MB also has its block signature "&lt;file&gt;.csdsig" beside it.
    /// History\&lt;drive&gt;\... holds the older versions under AddTimeStamp names:
    /// "&lt;file&gt;-yyyy-MM-dd HH-mm-ss.alt" is a whole copy, ".dlt" a reverse delta to the next
    /// newer version, ".csdsig" that version's signature. The time is the last snapshot at which
    /// the version was the latest one, so snapshot T holds the version with the first time at or
    /// after T, or the Latest copy when there is none. History\...\altdata.dat, one per folder,
    /// tells when each of its sub folders and files was backed up and existed; it is written by
    /// HistoryFolderManager.UpdateMetaData from Latest paths (a folder's with a final '\').
    /// The Latest path of a source path is the include's LatestDestPath plus the source path
    /// after its first '\', as the engine builds it: "C:\Data\a.txt" gives "...\Latest\C\Data\a.txt".
    /// </summary>
    public static partial class WhCopyUtilities
    {
        private const int MaxFilePath = 260;
        private const int MaxDirectoryPath = 248;
        private const string ExtendedPrefix = @"\\?\";
        private static readonly char[] IllegalNameCharacters = new char[] { '<', '>', '"', '|', '?', '*', ':' };

        #region Names and paths

        /// <summary>
        /// The name a version of Path gets: Path + "-yyyy-MM-dd HH-mm-ss." + Extension, for
        /// example "a.doc-2020-01-31 14-05-09.alt". The stamp is the 19 characters between the
        /// last '-' of the name part before the last '.' and that '.'; ReturnTimeStamp and
        /// RemoveTimeStamp read this form back.
        /// </summary>
        public static string AddTimeStamp(string Path, string Extension, DateTime Time)
        {
            return Path + "-" + Time.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture) + "." + Extension;
        }

        /// <summary>
        /// True when a name in the path holds a character Windows does not allow in names. A drive
        /// colon ("C:") is the only ':' a path may hold.
        /// </summary>
        public static bool ContainsIllegalCharacters(string Path)
        {
            string rest = (Path.Length > 1 && Path[1] == ':') ? Path.Substring(2) : Path;
            foreach (char c in rest)
            {
                if (c < ' ' || Array.IndexOf(IllegalNameCharacters, c) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The long form of a path the folder watcher reports. The file systems here have no 8.3
        /// short names, so the reported path is already the long one.
        /// </summary>
        public static string ExpandPath(string Path)
        {
            return Path;
        }

        /// <summary>
        /// The extended-length form of a path, "\\?\C:\a" or "\\?\UNC\server\share\a", which
        /// MoveFile and RemoveDirectory take as well as the plain form.
        /// </summary>
        public static string ConvertToUNC(string Path)
        {
            if (Path.StartsWith(ExtendedPrefix))
            {
                return Path;
            }
            if (IsPathUNC(Path))
            {
                return ExtendedPrefix + @"UNC\" + Path.Substring(2);
            }
            return ExtendedPrefix + Path;
        }

        public static bool IsPathUNC(string Path)
        {
            return Path.StartsWith(@"\\") && !Path.StartsWith(ExtendedPrefix);
        }

        /// <summary>
        /// True when a folder path is too long for the plain Windows calls (248 characters).
        /// </summary>
        public static bool IsPathTooLong(string Path)
        {
            return Path.Length >= MaxDirectoryPath;
        }

        public static bool IsFileNameTooLong(string Path)
        {
            return Path.Length >= MaxFilePath;
        }

        /// <summary>
        /// True when the signature name of the file, Path + ".csdsig", would be too long.
        /// </summary>
        public static bool IsFileNameTooLongForReverseDelta(string Path)
        {
            return Path.Length + ".csdsig".Length >= MaxFilePath;
        }

        public static bool IsWordFile(string Path)
        {
            return HasExtension(Path, ".doc", ".docx", ".docm", ".dot", ".dotx", ".rtf");
        }

        public static bool IsExcelFile(string Path)
        {
            return HasExtension(Path, ".xls", ".xlsx", ".xlsm", ".xlt", ".xltx", ".csv");
        }

        public static bool IsPowerPointFile(string Path)
        {
            return HasExtension(Path, ".ppt", ".pptx", ".pps", ".ppsx", ".pot", ".potx");
        }

        public static bool IsPictureFile(string Path)
        {
            return HasExtension(Path, ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff");
        }

        public static bool IsMusicFile(string Path)
        {
            return HasExtension(Path, ".mp3", ".wav", ".wma", ".m4a", ".aac", ".flac", ".ogg", ".mid");
        }

        private static bool HasExtension(string Path, params string[] Extensions)
        {
            string name = PathGetFileName(Path);
            int dot = name.LastIndexOf('.');
            return dot >= 0 && Array.FindIndex(Extensions, e => e.Equals(name.Substring(dot), StringComparison.OrdinalIgnoreCase)) >= 0;
        }

        /// <summary>
        /// Backslashes and upper case, so paths compare the way Windows compares them.
        /// </summary>
        private static string PathKey(string Path)
        {
            return RemoveFinalSlashFromPath(Path.Replace('/', '\\')).ToUpperInvariant();
        }

        /// <summary>
        /// True when Path is Folder or lies below it.
        /// </summary>
        private static bool IsUnder(string Path, string Folder)
        {
            string path = PathKey(Path);
            string folder = PathKey(Folder);
            return folder != "" && (path == folder || path.StartsWith(folder.EndsWith("\\") ? folder : folder + "\\"));
        }

        private static bool IsUnderAny(string Path, List<string> Folders)
        {
            return Folders.Exists(f => IsUnder(Path, f));
        }

        /// <summary>
        /// A file filter such as "*.tmp" or "ntuser.*": '*' and '?' wildcards, any case.
        /// </summary>
        private static bool FilterMatches(string Name, string Filter)
        {
            string pattern = "^" + Regex.Escape(Filter).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(Name, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The Latest copy of an include: its LatestDestPath plus the include path after its
        /// root, the first '\' or '/' ("C:\" or "/").
        /// </summary>
        private static string LatestPathOf(XMLInclude Include)
        {
            return AddFinalSlashToPath(Include.LatestDestPath) + Include.Path.Substring(Include.Path.IndexOfAny(new[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// Where a source file is read: in the shadow copy when VSSPath is set (its root plus the
        /// path after its drive root, "C:\" or the mount point), else the live file.
        /// </summary>
        private static string ShadowPath(string Path, string VSSPath)
        {
            return (VSSPath == null || VSSPath == "") ? Path : AddFinalSlashToPath(VSSPath) + Path.Substring(Hardware.GetDriveRoot(Path).Length);
        }

        /// <summary>
        /// A ".csdsig" file that lies beside the file it signs; it goes wherever that file goes.
        /// </summary>
        private static bool IsSignatureBeside(string Path)
        {
            return Path.EndsWith(".csdsig", StringComparison.OrdinalIgnoreCase) && File.Exists(Path.Substring(0, Path.Length - ".csdsig".Length));
        }

        private static DateTime Seconds(DateTime Time)
        {
            return new DateTime(Time.Year, Time.Month, Time.Day, Time.Hour, Time.Minute, Time.Second);
        }

        private static string FromUNC(string Path)
        {
            if (Path.StartsWith(ExtendedPrefix + @"UNC\"))
            {
                return @"\\" + Path.Substring((ExtendedPrefix + @"UNC\").Length);
            }
            return Path.StartsWith(ExtendedPrefix) ? Path.Substring(ExtendedPrefix.Length) : Path;
        }

        #endregion

        #region Excludes and schedules

        /// <summary>
        /// True when the module leaves Path out. A folder path ends with '\'. An exclude without a
        /// FileFilter leaves out its folder with everything below it. An exclude with a FileFilter
        /// leaves out the files whose names match it: in its folder, or below it too when
        /// Recursive, or in every folder when its Path is empty. A filter never leaves out a folder.
        /// </summary>
        public static bool ExcludeEntry(string Path, List<XMLExclude> Excludes)
        {
            bool isFolder = Path.EndsWith("\\") || Path.EndsWith("/");
            string folder = isFolder ? Path : PathGetDirectoryName(Path);
            string name = PathGetFileName(RemoveFinalSlashFromPath(Path));
            foreach (XMLExclude exclude in Excludes)
            {
                string excluded = exclude.Path == null ? "" : exclude.Path;
                if (string.IsNullOrEmpty(exclude.FileFilter))
                {
                    if (IsUnder(folder, excluded))
                    {
                        return true;
                    }
                }
                else if (!isFolder && FilterMatches(name, exclude.FileFilter)
                    && (excluded == "" || PathKey(folder) == PathKey(excluded) || (exclude.Recursive && IsUnder(folder, excluded))))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when Time falls in one of the module's blackout windows (Schedules of type
        /// BLACKOUT, from StartHour:StartMinute to EndHour:EndMinute, past midnight when the end
        /// is earlier, on the listed Days of the window's start or every day when none are
        /// listed). TimeLeft is then the time until that window ends.
        /// </summary>
        public static bool IsModuleBlacklisted(XMLModule Module, DateTime Time, ref TimeSpan TimeLeft)
        {
            foreach (Schedule schedule in Module.Schedules)
            {
                if (schedule.ScheduleType != Definitions.ScheduleType.BLACKOUT || schedule.StartHour < 0 || schedule.EndHour < 0)
                {
                    continue;
                }
                DateTime start = Time.Date.AddHours(schedule.StartHour).AddMinutes(Math.Max(schedule.StartMinute, 0));
                DateTime end = Time.Date.AddHours(schedule.EndHour).AddMinutes(Math.Max(schedule.EndMinute, 0));
                if (end <= start)
                {
                    if (Time >= start)
                    {
                        end = end.AddDays(1);
                    }
                    else
                    {
                        start = start.AddDays(-1);
                    }
                }
                if (start <= Time && Time < end && (schedule.Days.Count == 0 || schedule.Days.Contains(start.DayOfWeek)))
                {
                    TimeLeft = end - Time;
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Files and folders

        /// <summary>
        /// Size and last write time of a file, as the scan compares them with the backup.
        /// </summary>
        public class FileCompareData
        {
            /// <summary>
            /// Last write time as a Windows file time (UTC); FileTime2DateTime gives it back in
            /// local time.
            /// </summary>
            public long FileTime;
            public long FileSize;
        }

        public static DateTime FileTime2DateTime(long FileTime)
        {
            return DateTime.FromFileTime(FileTime);
        }

        /// <summary>
        /// The files of Directory whose names match Pattern, keyed by Directory (with a final
        /// separator) plus the name.
        /// </summary>
        public static Dictionary<string, FileCompareData> Win32GetFilePatternAndTimes(string Directory, string Pattern)
        {
            Dictionary<string, FileCompareData> files = new Dictionary<string, FileCompareData>();
            foreach (FileInfo file in new DirectoryInfo(Directory).GetFiles(Pattern))
            {
                files[AddFinalSlashToPath(Directory) + file.Name] = new FileCompareData { FileTime = file.LastWriteTimeUtc.ToFileTimeUtc(), FileSize = file.Length };
            }
            return files;
        }

        public static DateTime GetDirectoryCreationTimeWrapper(string Path)
        {
            return Directory.GetCreationTime(Path);
        }

        /// <summary>
        /// Number of files below the folder, at any depth.
        /// </summary>
        public static long Win32GetFileCount(string Path)
        {
            long count = 0;
            string message = "";
            bool abort = false;
            Win32GetFileCountWithMessage(Path, ref count, ref message, ref abort);
            return count;
        }

        public static int GetFileCount(string Path)
        {
            return (int)Win32GetFileCount(Path);
        }

        /// <summary>
        /// Adds the number of files below the folder, at any depth, to FileCount; Message names
        /// the folder being counted. Stops when Abort is set.
        /// </summary>
        public static void Win32GetFileCountWithMessage(string Path, ref long FileCount, ref string Message, ref bool Abort)
        {
            if (Abort || !Directory.Exists(Path))
            {
                return;
            }
            Message = Path;
            FileCount += Directory.GetFiles(Path).Length;
            foreach (string folder in Directory.GetDirectories(Path))
            {
                Win32GetFileCountWithMessage(folder, ref FileCount, ref Message, ref Abort);
            }
        }

        /// <summary>
        /// Moves a file within the backup over a file of the same name, read-only or not. Throws
        /// when the file cannot be moved (in use, or no permission), which the engine reports
        /// against the backup path.
        /// </summary>
        public static void FileSafeMoveCheckPerm(string Source, string Destination)
        {
            if (File.Exists(Destination))
            {
                FileDelete(Destination);
            }
            File.Move(Source, Destination);
        }

        /// <summary>
        /// Moves a file or a folder; either path may be in the ConvertToUNC form.
        /// </summary>
        public static void MoveFile(string Source, string Destination)
        {
            if (Directory.Exists(FromUNC(Source)))
            {
                Directory.Move(FromUNC(Source), FromUNC(Destination));
            }
            else
            {
                File.Move(FromUNC(Source), FromUNC(Destination));
            }
        }

        /// <summary>
        /// Removes an empty folder; throws when it is not empty. The path may be in the
        /// ConvertToUNC form.
        /// </summary>
        public static void RemoveDirectory(string Path)
        {
            Directory.Delete(FromUNC(Path), false);
        }

        /// <summary>
        /// Copies one changed file into Latest: from the shadow copy when VSSPath is set, over the
        /// old copy, keeping the source's write time (which the scan compares, with 2 seconds'
        /// slack for FAT, so the FAT flags need nothing more here). A failure is recorded in
        /// Errors as a skipped file.
        /// </summary>
        public static Definitions.ReturnResult ProcessListCopyFile(string Source, string Destination, ref XMLErrors Errors, string VSSPath, bool IsBackupDeviceFAT, bool IsSourceFAT)
        {
            try
            {
                CreateDirectories(PathGetDirectoryName(Destination));
                FileSafeCopy(ShadowPath(Source, VSSPath), Destination);
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception ex)
            {
                Errors.AddSS(true, Destination, Source, 543, "Cannot copy file", ex.Message, false);
                return Definitions.ReturnResult.FAILURE;
            }
        }

        /// <summary>
        /// Copies the snapshot data files kept beside the master file into the backup.
        /// </summary>
        public static void CopySnapshotDataDirectory(string Source, string Destination)
        {
            if (Directory.Exists(Source))
            {
                Win32RawCopyDirectory(Source, Destination);
            }
        }

        /// <summary>
        /// Empties the Latest folder before a first backup: the includes' copies are all below
        /// it. Throws when it cannot be deleted.
        /// </summary>
        public static void DirectoryCleanup(string LatestDirectory, List<XMLInclude> IncludeList)
        {
            if (Win32DeleteDirectory(LatestDirectory) == Definitions.ReturnResult.FAILURE)
            {
                throw new IOException("Cannot delete " + LatestDirectory);
            }
        }

        /// <summary>
        /// Copies a folder that is missing on the redundant drive, with all it holds. Processed
        /// grows by each file's size and Progress is the percentage of TotalSize done. A file that
        /// cannot be copied is listed in Errors and skipped; an abort ends the copy with FAILURE.
        /// </summary>
        public static Definitions.ReturnResult Win32RawCopyDirectorySync(string Source, string Destination, ref long Processed, ref int Progress, ref string WritingFile, ref bool Abort, long TotalSize, List<string> Errors)
        {
            try
            {
                Directory.CreateDirectory(Destination);
                foreach (string file in Directory.GetFiles(Source))
                {
                    if (Abort)
                    {
                        Errors.Add(DateTime.Now.ToString() + ":  Synchronization stopped by user");
                        return Definitions.ReturnResult.FAILURE;
                    }
                    WritingFile = file;
                    Processed += new FileInfo(file).Length;
                    try
                    {
                        FileSafeCopy(file, AddFinalSlashToPath(Destination) + PathGetFileName(file));
                    }
                    catch (Exception ex)
                    {
                        Errors.Add(DateTime.Now.ToString() + ":  Cannot sync file: " + file + ": " + ex.Message);
                    }
                    Progress = TotalSize > 0 ? (int)Math.Round((double)Processed / TotalSize * 100) : 100;
                }
                foreach (string folder in Directory.GetDirectories(Source))
                {
                    if (Win32RawCopyDirectorySync(folder, AddFinalSlashToPath(Destination) + PathGetFileName(folder), ref Processed, ref Progress, ref WritingFile, ref Abort, TotalSize, Errors) == Definitions.ReturnResult.FAILURE)
                    {
                        return Definitions.ReturnResult.FAILURE;
                    }
                }
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception ex)
            {
                Errors.Add(DateTime.Now.ToString() + ":  Cannot sync folder: " + Source + ": " + ex.Message);
                return Definitions.ReturnResult.FAILURE;
            }
        }

        #endregion

        #region Backup

        /// <summary>
        /// The first full backup: every include folder is copied into Latest (from its shadow copy
        /// when VSSPath has one), leaving out excludes and names Windows does not allow (those go
        /// to IllegalCharacterFiles), and the metadata of the copy is written, every folder from
        /// the drive folder in Latest down and every file started at SnapshotTime, excluded ones as
        /// existing only. Files larger than Details.ReverseDelta MB get their signature too.
        /// Progress grows by the bytes copied and FileCounts by the kinds of file. A file that
        /// cannot be read is skipped and listed in Errors and ErrorList. AbortedAndMoved is set
        /// when the copy stopped before the end (AbortSnapshot, or a folder that could not be
        /// made); no metadata is written then. Returns the bytes written to Latest.
        /// </summary>
        public static long FirstBackup(XMLModule Module, ref XMLErrors Errors, List<string> ErrorList, ref XMLFileCounts FileCounts, List<string> IllegalCharacterFiles, List<string> VSSPath, ref bool AbortSnapshot, ref string WritingFile, ref long Progress, ref WhLogFile LogFile, ref object LogLock, bool IsBackupDeviceFAT, int DetailedLogging, DateTime SnapshotTime, ref bool AbortedAndMoved)
        {
            LatestChange copy = new LatestChange(Module, Errors, ErrorList, LogFile, LogLock, DetailedLogging);
            copy.Excludes = Module.ExcludeList;
            copy.IllegalCharacterFiles = IllegalCharacterFiles;
            copy.ReverseDelta = Module.Details.ReverseDelta;
            copy.Rdo = new ReverseDeltaOptions(Module.Details.ReverseDeltaBlockSize);
            copy.FileCounts = FileCounts;
            for (int i = 0; i < Module.IncludeList.Count; i++)
            {
                XMLInclude include = Module.IncludeList[i];
                if (!Directory.Exists(include.Path))
                {
                    continue;
                }
                WriteLog(LogFile, LogLock, DetailedLogging, 1, "First backup of " + include.Path + " to " + LatestPathOf(include));
                copy.VSSPath = i < VSSPath.Count ? VSSPath[i] : "";
                copy.StartParents(LatestPathOf(include));
                copy.Copy(include.Path, LatestPathOf(include), true, ref AbortSnapshot, ref WritingFile, ref Progress);
                if (copy.StoppedPartway)
                {
                    WriteLog(LogFile, LogLock, DetailedLogging, 1, "First backup stopped at " + WritingFile);
                    AbortedAndMoved = true;
                    return copy.Size.ChangeInLatest;
                }
            }
            WritingFile = "";
            HistoryFolderManager.UpdateMetaData(copy.Actions, Module, SnapshotTime, ErrorList, Errors, LogStream(LogFile), LogLock, DetailedLogging, true);
            WriteLog(LogFile, LogLock, DetailedLogging, 1, "First backup wrote " + copy.Size.ChangeInLatest.ToString() + " bytes");
            return copy.Size.ChangeInLatest;
        }

        /// <summary>
        /// Copies a newly included folder (Source) into Latest (Destination) as FirstBackup does,
        /// leaving out Excludes and every path at or below one of Exceptions (source paths), and
        /// below the folder only when Recursive. The metadata starts at SnapshotTime, for the
        /// folders above it in Latest too. Size.ChangeInLatest grows by the bytes written. Files
        /// larger than ReverseDelta MB get their signature. AbortedAndMoved tells that the copy
        /// stopped before the end, and then no metadata is written. FAILURE when the metadata
        /// cannot be written.
        /// </summary>
        public static Definitions.ReturnResult Win32CopyDirectoryWithExceptions(string Source, string Destination, bool Recursive, DateTime SnapshotTime, XMLModule Module, XMLErrors Errors, List<string> ErrorList, List<XMLExclude> Excludes, List<string> Exceptions, List<string> IllegalCharacterFiles, string VSSPath, ref bool AbortSnapshot, ref string WritingFile, ref long Progress, ref SizeResult Size, int ReverseDelta, ref WhLogFile LogFile, ref object LogLock, ReverseDeltaOptions Rdo, bool IsBackupDeviceFAT, bool IsSourceFAT, int DetailedLogging, ref bool AbortedAndMoved)
        {
            LatestChange copy = new LatestChange(Module, Errors, ErrorList, LogFile, LogLock, DetailedLogging);
            copy.Excludes = Excludes;
            copy.Exceptions = Exceptions;
            copy.IllegalCharacterFiles = IllegalCharacterFiles;
            copy.VSSPath = VSSPath;
            copy.ReverseDelta = ReverseDelta;
            copy.Rdo = Rdo;
            copy.Size = Size;
            WriteLog(LogFile, LogLock, DetailedLogging, 1, "Copying " + Source + " to " + Destination);
            copy.StartParents(Destination);
            copy.Copy(Source, Destination, Recursive, ref AbortSnapshot, ref WritingFile, ref Progress);
            AbortedAndMoved = copy.StoppedPartway;
            if (AbortedAndMoved)
            {
                return Definitions.ReturnResult.SUCCESS;
            }
            return HistoryFolderManager.UpdateMetaData(copy.Actions, Module, SnapshotTime, ErrorList, Errors, LogStream(LogFile), LogLock, DetailedLogging, false);
        }

        /// <summary>
        /// Starts the metadata of a folder in Latest at SnapshotTime (after a rename put it
        /// there): the folder, and with Recursive every file and folder below it. A folder that
        /// cannot be read is listed in ErrorList and sets ExceptionsFound. FAILURE when the
        /// metadata cannot be written.
        /// </summary>
        public static Definitions.ReturnResult Win32StartMetaData(string Directory, XMLModule Module, XMLErrors Errors, List<string> ErrorList, DateTime SnapshotTime, ref WhLogFile LogFile, ref object LogLock, int DetailedLogging, ref bool ExceptionsFound, bool Recursive)
        {
            LatestChange start = new LatestChange(Module, Errors, ErrorList, LogFile, LogLock, DetailedLogging);
            start.Start(Directory, Recursive);
            ExceptionsFound = start.StoppedPartway;
            return HistoryFolderManager.UpdateMetaData(start.Actions, Module, SnapshotTime, ErrorList, Errors, LogStream(LogFile), LogLock, DetailedLogging, false);
        }

        #endregion

        #region Deletion

        /// <summary>
        /// Takes a folder out of Latest: every file at or below it, except those at or below one
        /// of Exceptions (Latest paths of folders that stay included), gets its version name
        /// (AddTimeStamp with PreviousSnapshotTime, "alt", its signature "csdsig") and is listed
        /// in FilesDeleted for the move to History, followed by each folder it emptied (with a
        /// final '\') when ListFolders. With CopyOnly the files are copied to their version names
        /// and stay (the folder is about to be renamed). The metadata of what went ends at
        /// SnapshotTime: its existence when SourceDeleted, else only its backup (it was excluded).
        /// Size moves the bytes from Latest to History. Simulate changes nothing and records in
        /// Consistency what a revert would undo: the folders that would go whole, and the other
        /// files by version name. StoppedPartway is set on an abort or on a file that could not be
        /// taken out (listed in ErrorList). FAILURE when the folder cannot be read or the metadata
        /// not written.
        /// </summary>
        public static Definitions.ReturnResult Win32DeleteDirectoryWithExceptions(string Directory, List<string> Exceptions, bool ListFolders, XMLModule Module, XMLErrors Errors, List<string> ErrorList, ref bool Abort, DateTime SnapshotTime, DateTime PreviousSnapshotTime, ref List<string> FilesDeleted, ref SizeResult Size, bool CopyOnly, ref XMLConsistencyTrace Consistency, bool Simulate, bool SourceDeleted, ref WhLogFile LogFile, ref object LogLock, int DetailedLogging, ref bool StoppedPartway)
        {
            LatestChange delete = new LatestChange(Module, Errors, ErrorList, LogFile, LogLock, DetailedLogging);
            delete.ForDeletion(Exceptions, PreviousSnapshotTime, FilesDeleted, Size, Consistency, Simulate, CopyOnly, SourceDeleted);
            delete.ListFolders = ListFolders;
            try
            {
                if (System.IO.Directory.Exists(Directory))
                {
                    WriteLog(LogFile, LogLock, DetailedLogging, 1, (Simulate ? "Simulating deletion of " : "Deleting ") + Directory);
                    delete.Delete(Directory, ref Abort);
                }
            }
            catch (Exception ex)
            {
                ErrorList.Add(Directory + ": " + ex.Message);
                WriteLog(LogFile, LogLock, DetailedLogging, 1, "Cannot delete " + Directory + ": " + ex.Message);
                return Definitions.ReturnResult.FAILURE;
            }
            StoppedPartway = delete.StoppedPartway;
            if (Simulate)
            {
                return Definitions.ReturnResult.SUCCESS;
            }
            return HistoryFolderManager.UpdateMetaData(delete.Actions, Module, SnapshotTime, ErrorList, Errors, LogStream(LogFile), LogLock, DetailedLogging, false);
        }

        /// <summary>
        /// Takes the files whose names match Pattern out of the Latest folder Directory (and the
        /// folders below it when Recursive), as Win32DeleteDirectoryWithExceptions does for a
        /// folder that was excluded: they are listed by version name in FilesDeleted and their
        /// backup ends at SnapshotTime. Simulate records them in Consistency instead.
        /// </summary>
        public static Definitions.ReturnResult Win32DeleteFilePattern(string Directory, bool Recursive, string Pattern, ref bool Abort, XMLModule Module, XMLErrors Errors, List<string> ErrorList, DateTime SnapshotTime, DateTime PreviousSnapshotTime, ref List<string> FilesDeleted, ref SizeResult Size, ref XMLConsistencyTrace Consistency, bool Simulate, ref WhLogFile LogFile, ref object LogLock, int DetailedLogging, ref bool StoppedPartway)
        {
            LatestChange delete = new LatestChange(Module, Errors, ErrorList, LogFile, LogLock, DetailedLogging);
            delete.ForDeletion(new List<string>(), PreviousSnapshotTime, FilesDeleted, Size, Consistency, Simulate, false, false);
            try
            {
                if (System.IO.Directory.Exists(Directory))
                {
                    WriteLog(LogFile, LogLock, DetailedLogging, 1, (Simulate ? "Simulating deletion of " : "Deleting ") + Pattern + " in " + Directory);
                    delete.DeleteMatching(Directory, Pattern, Recursive, ref Abort);
                }
            }
            catch (Exception ex)
            {
                ErrorList.Add(Directory + ": " + ex.Message);
                return Definitions.ReturnResult.FAILURE;
            }
            StoppedPartway = delete.StoppedPartway;
            if (Simulate)
            {
                return Definitions.ReturnResult.SUCCESS;
            }
            return HistoryFolderManager.UpdateMetaData(delete.Actions, Module, SnapshotTime, ErrorList, Errors, LogStream(LogFile), LogLock, DetailedLogging, false);
        }

        #endregion

        #region Revert

        /// <summary>
        /// Undoes the copy of a newly included folder (Path, in Latest): its files are moved to the
        /// same place under DataFolder instead of LatestRoot, and the folders this empties are
        /// removed, leaving alone everything at or below one of Exceptions (Latest paths). Path
        /// itself is left for the caller.
        /// </summary>
        public static void RevertAdditionWithExceptions(string Path, string LatestRoot, string DataFolder, List<string> Exceptions)
        {
            if (!Directory.Exists(Path) || IsUnderAny(Path, Exceptions))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(Path))
            {
                if (!IsUnderAny(file, Exceptions))
                {
                    string target = file.Replace(LatestRoot, DataFolder);
                    CreateDirectories(PathGetDirectoryName(target));
                    FileSafeMoveCheckPerm(file, target);
                }
            }
            foreach (string folder in Directory.GetDirectories(Path))
            {
                RevertAdditionWithExceptions(folder, LatestRoot, DataFolder, Exceptions);
                if (!IsUnderAny(folder, Exceptions) && Directory.GetFileSystemEntries(folder).Length == 0)
                {
                    Directory.Delete(folder);
                }
            }
        }

        /// <summary>
        /// Undoes the deletion of a Latest folder whose files already went to History: the
        /// versions named with Time (".alt", and ".csdsig" signatures) below HistoryFolder go back
        /// under their own names to the same place below LatestFolder, which is made again.
        /// </summary>
        public static void RecoverDeletedDirectory(string HistoryFolder, string LatestFolder, DateTime Time)
        {
            CreateDirectories(LatestFolder);
            if (!Directory.Exists(HistoryFolder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(HistoryFolder))
            {
                RecoverVersion(file, AddFinalSlashToPath(LatestFolder) + PathGetFileName(RemoveTimeStamp(file)), Time);
            }
            foreach (string folder in Directory.GetDirectories(HistoryFolder))
            {
                RecoverDeletedDirectory(folder, AddFinalSlashToPath(LatestFolder) + PathGetFileName(folder), Time);
            }
        }

        /// <summary>
        /// Undoes the deletion of a Latest folder whose files were renamed to their versions but
        /// not yet moved: the versions named with Time below LatestFolder get their own names back.
        /// </summary>
        public static void RecoverDeletedFromLatest(string LatestFolder, DateTime Time)
        {
            if (!Directory.Exists(LatestFolder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(LatestFolder))
            {
                RecoverVersion(file, AddFinalSlashToPath(LatestFolder) + PathGetFileName(RemoveTimeStamp(file)), Time);
            }
            foreach (string folder in Directory.GetDirectories(LatestFolder))
            {
                RecoverDeletedFromLatest(folder, Time);
            }
        }

        /// <summary>
        /// Moves a version named with Time to Original (a ".csdsig" one to Original + ".csdsig");
        /// other files stay.
        /// </summary>
        private static void RecoverVersion(string File, string Original, DateTime Time)
        {
            if (ReturnTimeStamp(File) == DateTime.MinValue || Seconds(ReturnTimeStamp(File)) != Seconds(Time))
            {
                return;
            }
            if (File.EndsWith(".alt", StringComparison.OrdinalIgnoreCase))
            {
                FileSafeMove(File, Original);
            }
            else if (File.EndsWith(".csdsig", StringComparison.OrdinalIgnoreCase))
            {
                FileSafeMove(File, Original + ".csdsig");
            }
        }

        #endregion

        #region Log

        private static FileStream LogStream(WhLogFile LogFile)
        {
            return LogFile == null ? null : LogFile.FStream;
        }

        /// <summary>
        /// Writes a line to the module's trace as the engine does. Level 1 lines are the main
        /// steps, always written; level 0 lines only when DetailedLogging is 0.
        /// </summary>
        private static void WriteLog(WhLogFile LogFile, object LogLock, int DetailedLogging, int Level, string Text)
        {
            if (LogFile != null && Level >= DetailedLogging)
            {
                lock (LogLock)
                {
                    LogFile.FileWrite(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm:ss") + ": " + Text + "\r\n", true);
                }
            }
        }

        #endregion

        /// <summary>
        /// One change to the Latest tree: a copy into it, a start of metadata, or a deletion out
        /// of it. It gathers the metadata actions for HistoryFolderManager (Latest paths, a
        /// folder's with a final '\') and tells whether it stopped before the end.
        /// </summary>
        private class LatestChange
        {
            public XMLModule Module;
            public XMLErrors Errors;
            public List<string> ErrorList;
            public WhLogFile LogFile;
            public object LogLock;
            public int DetailedLogging;
            public SortedDictionary<string, Definitions.MetaDataEntry> Actions = new SortedDictionary<string, Definitions.MetaDataEntry>(StringComparer.OrdinalIgnoreCase);
            public SizeResult Size = new SizeResult();
            public bool StoppedPartway;

            public List<XMLExclude> Excludes = new List<XMLExclude>();
            public List<string> Exceptions = new List<string>();
            public List<string> IllegalCharacterFiles = new List<string>();
            public string VSSPath = "";
            public int ReverseDelta = -1;
            public ReverseDeltaOptions Rdo;
            public XMLFileCounts FileCounts;

            public DateTime PreviousSnapshotTime;
            public List<string> FilesDeleted;
            public XMLConsistencyTrace Consistency;
            public bool Simulate;
            public bool CopyOnly;
            public bool ListFolders;
            public Definitions.MetaDataEntry EndEntry;

            public LatestChange(XMLModule Module, XMLErrors Errors, List<string> ErrorList, WhLogFile LogFile, object LogLock, int DetailedLogging)
            {
                this.Module = Module;
                this.Errors = Errors;
                this.ErrorList = ErrorList;
                this.LogFile = LogFile;
                this.LogLock = LogLock;
                this.DetailedLogging = DetailedLogging;
            }

            public void ForDeletion(List<string> Exceptions, DateTime PreviousSnapshotTime, List<string> FilesDeleted, SizeResult Size, XMLConsistencyTrace Consistency, bool Simulate, bool CopyOnly, bool SourceDeleted)
            {
                this.Exceptions = Exceptions;
                this.PreviousSnapshotTime = PreviousSnapshotTime;
                this.FilesDeleted = FilesDeleted;
                this.Size = Size;
                this.Consistency = Consistency;
                this.Simulate = Simulate;
                this.CopyOnly = CopyOnly;
                this.EndEntry = SourceDeleted ? Definitions.MetaDataEntry.ENDEXISTED : Definitions.MetaDataEntry.ENDBACKUP;
            }

            private void Report(string Path, int ErrorCode, string Text, Exception Ex)
            {
                ErrorList.Add(Path + ": " + Text + ": " + Ex.Message);
                Errors.AddSS(true, Path, "", ErrorCode, Text, Ex.Message, false);
                WriteLog(LogFile, LogLock, DetailedLogging, 1, Path + ": " + Text + ": " + Ex.Message);
            }

            /// <summary>
            /// Starts the backup of the folders above Destination, from the drive folder in Latest
            /// down.
            /// </summary>
            public void StartParents(string Destination)
            {
                string latest = PathKey(XMLFileUtilities.GetUpperDestPath(Module.IncludeList[0], Module.SpecialFolder) + "\\" + Properties.FileNames.Default.LATEST_DIR);
                for (string parent = PathGetDirectoryName(RemoveFinalSlashFromPath(Destination)); PathKey(parent).Length > latest.Length; parent = PathGetDirectoryName(parent))
                {
                    Actions[AddFinalSlashToPath(parent)] = Definitions.MetaDataEntry.STARTBACKUP;
                }
            }

            public void Copy(string Source, string Destination, bool Recursive, ref bool Abort, ref string WritingFile, ref long Progress)
            {
                if (Abort)
                {
                    StoppedPartway = true;
                    return;
                }
                if (ContainsIllegalCharacters(AddFinalSlashToPath(Source)))
                {
                    IllegalCharacterFiles.Add(Source);
                    return;
                }
                if (IsUnderAny(Source, Exceptions))
                {
                    return;
                }
                if (ExcludeEntry(AddFinalSlashToPath(Source), Excludes))
                {
                    Actions[AddFinalSlashToPath(Destination)] = Definitions.MetaDataEntry.Excluded;
                    return;
                }
                string[] files;
                string[] folders;
                try
                {
                    files = Directory.GetFiles(Source);
                    folders = Directory.GetDirectories(Source);
                }
                catch (Exception ex)
                {
                    Report(Source, 544, "Cannot read folder", ex);
                    return;
                }
                try
                {
                    Directory.CreateDirectory(Destination);
                }
                catch (Exception ex)
                {
                    Report(Destination, 546, "Cannot create folder", ex);
                    StoppedPartway = true;
                    return;
                }
                WriteLog(LogFile, LogLock, DetailedLogging, 0, "Copying folder " + Source);
                Actions[AddFinalSlashToPath(Destination)] = Definitions.MetaDataEntry.STARTBACKUP;
                foreach (string file in files)
                {
                    string target = AddFinalSlashToPath(Destination) + PathGetFileName(file);
                    if (Abort)
                    {
                        StoppedPartway = true;
                        return;
                    }
                    if (ContainsIllegalCharacters(file))
                    {
                        IllegalCharacterFiles.Add(file);
                    }
                    else if (ExcludeEntry(file, Excludes))
                    {
                        Actions[target] = Definitions.MetaDataEntry.Excluded;
                    }
                    else if (!IsUnderAny(file, Exceptions))
                    {
                        WritingFile = file;
                        try
                        {
                            CopyFile(file, target, ref Abort, ref Progress);
                            Actions[target] = Definitions.MetaDataEntry.STARTBACKUP;
                            Count(file);
                        }
                        catch (Exception ex)
                        {
                            if (Abort)
                            {
                                StoppedPartway = true;
                                return;
                            }
                            Report(file, 543, "Cannot copy file", ex);
                        }
                    }
                }
                if (Recursive)
                {
                    foreach (string folder in folders)
                    {
                        Copy(folder, AddFinalSlashToPath(Destination) + PathGetFileName(folder), true, ref Abort, ref WritingFile, ref Progress);
                        if (StoppedPartway)
                        {
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// A file over ReverseDelta MB is copied by a delta session, which saves its signature
            /// beside the copy and moves Progress itself.
            /// </summary>
            private void CopyFile(string File, string Target, ref bool Abort, ref long Progress)
            {
                string source = ShadowPath(File, VSSPath);
                long length = new FileInfo(source).Length;
                if (ReverseDelta != -1 && length > ReverseDelta * 1024L * 1024L && !IsFileNameTooLongForReverseDelta(Target))
                {
                    Session session = new Session(source, "", Target, VSSPath != "", File, LogStream(LogFile), ref LogLock, Rdo, DetailedLogging);
                    if (session.GenerateNewFileSignatureCopy(true, ref Abort, ref Progress) != Result.NO_ERROR)
                    {
                        throw new IOException(string.Join("; ", session.ErrorList.ToArray()));
                    }
                    Size.ChangeInLatest += session.GetDestinationFileSize() + session.GetSignatureFileSize();
                }
                else
                {
                    FileSafeCopy(source, Target);
                    Progress += length;
                    Size.ChangeInLatest += length;
                }
            }

            private void Count(string File)
            {
                if (FileCounts == null)
                {
                    return;
                }
                if (IsWordFile(File))
                {
                    FileCounts.WordCount += 1;
                }
                else if (IsExcelFile(File))
                {
                    FileCounts.ExcelCount += 1;
                }
                else if (IsPowerPointFile(File))
                {
                    FileCounts.PowerPointCount += 1;
                }
                else if (IsPictureFile(File))
                {
                    FileCounts.PictureCount += 1;
                }
                else if (IsMusicFile(File))
                {
                    FileCounts.MusicCount += 1;
                }
            }

            public void Start(string Folder, bool Recursive)
            {
                Actions[AddFinalSlashToPath(Folder)] = Definitions.MetaDataEntry.STARTBACKUP;
                try
                {
                    foreach (string file in Directory.GetFiles(Folder))
                    {
                        if (!IsSignatureBeside(file))
                        {
                            Actions[AddFinalSlashToPath(Folder) + PathGetFileName(file)] = Definitions.MetaDataEntry.STARTBACKUP;
                        }
                    }
                    if (Recursive)
                    {
                        foreach (string folder in Directory.GetDirectories(Folder))
                        {
                            Start(AddFinalSlashToPath(Folder) + PathGetFileName(folder), true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorList.Add(Folder + ": " + ex.Message);
                    StoppedPartway = true;
                }
            }

            /// <summary>
            /// True when the folder went whole (in a simulation: would go whole).
            /// </summary>
            public bool Delete(string Folder, ref bool Abort)
            {
                if (IsUnderAny(Folder, Exceptions))
                {
                    return false;
                }
                if (Simulate && !Exceptions.Exists(e => IsUnder(e, Folder)))
                {
                    Consistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.DeletionStarted, Folder, "", new List<string>(), PreviousSnapshotTime));
                    return true;
                }
                bool whole = true;
                foreach (string file in Directory.GetFiles(Folder))
                {
                    if (Abort)
                    {
                        StoppedPartway = true;
                        return false;
                    }
                    if (!IsSignatureBeside(file) && (IsUnderAny(file, Exceptions) || !Retire(AddFinalSlashToPath(Folder) + PathGetFileName(file))))
                    {
                        whole = false;
                    }
                }
                foreach (string folder in Directory.GetDirectories(Folder))
                {
                    if (!Delete(AddFinalSlashToPath(Folder) + PathGetFileName(folder), ref Abort))
                    {
                        whole = false;
                    }
                    if (Abort)
                    {
                        StoppedPartway = true;
                        return false;
                    }
                }
                if (whole && !Simulate)
                {
                    Actions[AddFinalSlashToPath(Folder)] = EndEntry;
                    if (ListFolders && !CopyOnly)
                    {
                        FilesDeleted.Add(AddFinalSlashToPath(Folder));
                    }
                }
                return whole;
            }

            public void DeleteMatching(string Folder, string Pattern, bool Recursive, ref bool Abort)
            {
                foreach (string file in Directory.GetFiles(Folder))
                {
                    if (Abort)
                    {
                        StoppedPartway = true;
                        return;
                    }
                    if (!IsSignatureBeside(file) && FilterMatches(PathGetFileName(file), Pattern))
                    {
                        Retire(AddFinalSlashToPath(Folder) + PathGetFileName(file));
                    }
                }
                if (Recursive)
                {
                    foreach (string folder in Directory.GetDirectories(Folder))
                    {
                        DeleteMatching(AddFinalSlashToPath(Folder) + PathGetFileName(folder), Pattern, true, ref Abort);
                    }
                }
            }

            /// <summary>
            /// Gives a Latest file (and its signature) its version name; false when it cannot.
            /// </summary>
            private bool Retire(string File)
            {
                string version = AddTimeStamp(File, "alt", PreviousSnapshotTime);
                if (Simulate)
                {
                    Consistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyFileDeletion, version, "", new List<string>(), PreviousSnapshotTime));
                    return true;
                }
                try
                {
                    RetireOne(File, version);
                    if (System.IO.File.Exists(File + ".csdsig"))
                    {
                        RetireOne(File + ".csdsig", AddTimeStamp(File, "csdsig", PreviousSnapshotTime));
                    }
                    Actions[File] = EndEntry;
                    WriteLog(LogFile, LogLock, DetailedLogging, 0, "Moved to history: " + File);
                    return true;
                }
                catch (Exception ex)
                {
                    Report(File, 545, "Cannot move file to history", ex);
                    StoppedPartway = true;
                    return false;
                }
            }

            private void RetireOne(string File, string Version)
            {
                long length = new FileInfo(File).Length;
                if (CopyOnly)
                {
                    FileSafeCopy(File, Version);
                }
                else
                {
                    FileSafeMoveCheckPerm(File, Version);
                    Size.ChangeInLatest -= length;
                }
                Size.DeltaInHistory += length;
                FilesDeleted.Add(Version);
            }
        }
    }
}
