using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Fenriro.Common
{
    /// <summary>
    /// Path, file and folder helpers shared by the manager, the engine and the service. Paths may
    /// use '\' or '/' as separator.
    /// </summary>
    public static partial class WhCopyUtilities
    {
        private static readonly char[] Separators = new char[] { '\\', '/' };

        #region Paths

        public static string AddFinalSlashToPath(string Path)
        {
            if (Path.EndsWith("\\") || Path.EndsWith("/"))
            {
                return Path;
            }
            return Path + "\\";
        }

        public static string AddFinalSlashToCopyOfPath(string Path)
        {
            return AddFinalSlashToPath(string.Copy(Path));
        }

        public static string RemoveFinalSlashFromPath(string Path)
        {
            if (Path.Length > 1 && (Path.EndsWith("\\") || Path.EndsWith("/")))
            {
                return Path.Substring(0, Path.Length - 1);
            }
            return Path;
        }

        public static string PathGetFileName(string Path)
        {
            return Path.Substring(Path.LastIndexOfAny(Separators) + 1);
        }

        public static string PathGetDirectoryName(string Path)
        {
            int last = Path.LastIndexOfAny(Separators);
            return last < 0 ? "" : Path.Substring(0, last);
        }

        /// <summary>
        /// The time in a config archive's name, "&lt;name&gt;-yyyy-MM-dd HH-mm-ss.bak"; the file's
        /// last write time when the name holds none.
        /// </summary>
        public static DateTime ReturnTimeStampArchive(string FileName)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(PathGetFileName(FileName));
            DateTime stamp;
            if (name.Length >= 19 && DateTime.TryParseExact(name.Substring(name.Length - 19), "yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out stamp))
            {
                return stamp;
            }
            return File.GetLastWriteTime(FileName);
        }

        #endregion

        #region Files and folders

        public static bool FileExists(string Path)
        {
            return File.Exists(Path);
        }

        public static bool DirectoryExists(string Path)
        {
            return Directory.Exists(Path);
        }

        public static void CreateDirectories(string Path)
        {
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Creates the folder when it is missing; false when it still does not exist.
        /// </summary>
        public static bool CheckDirectory(string Path)
        {
            try
            {
                Directory.CreateDirectory(Path);
            }
            catch
            {
            }
            return Directory.Exists(Path);
        }

        public static void FileSafeCopy(string Source, string Destination)
        {
            FileSafeCopy(Source, Destination, "");
        }

        /// <summary>
        /// Copies over the destination, read-only or not. SourceRoot is put in front of Source
        /// (a shadow-copy root, or "" for the live file).
        /// </summary>
        public static void FileSafeCopy(string Source, string Destination, string SourceRoot)
        {
            ClearReadOnly(Destination);
            File.Copy(SourceRoot + Source, Destination, true);
        }

        public static void FileDelete(string Path)
        {
            ClearReadOnly(Path);
            File.Delete(Path);
        }

        /// <summary>
        /// Deletes the file if it can; a file that cannot be deleted is left as it is.
        /// </summary>
        public static void FileSafeDelete(string Path)
        {
            try
            {
                FileDelete(Path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the folder with all it holds, read-only or not; FAILURE when it could not be
        /// deleted completely (what could be deleted is gone).
        /// </summary>
        public static Definitions.ReturnResult Win32DeleteDirectory(string Path)
        {
            DirectoryInfo dir = new DirectoryInfo(Path);
            if (!dir.Exists)
            {
                return Definitions.ReturnResult.SUCCESS;
            }
            try
            {
                foreach (FileSystemInfo entry in dir.GetFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    entry.Attributes = FileAttributes.Normal;
                }
                dir.Attributes = FileAttributes.Normal;
                dir.Delete(true);
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception)
            {
                return Definitions.ReturnResult.FAILURE;
            }
        }

        public static void Win32RawCopyDirectory(string Source, string Destination)
        {
            Directory.CreateDirectory(Destination);
            foreach (string file in Directory.GetFiles(Source))
            {
                FileSafeCopy(file, System.IO.Path.Combine(Destination, PathGetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(Source))
            {
                Win32RawCopyDirectory(dir, System.IO.Path.Combine(Destination, PathGetFileName(dir)));
            }
        }

        /// <summary>
        /// True when a file can be created and deleted in Path (created first when CreatePath).
        /// IsFAT tells whether the folder's file system is a FAT one.
        /// </summary>
        public static bool CanWriteToPath(string Path, string TempFile, bool CreatePath, out bool IsFAT, out Exception ExOut, bool KeepPath)
        {
            IsFAT = false;
            ExOut = null;
            bool created = false;
            try
            {
                if (!Directory.Exists(Path))
                {
                    if (!CreatePath)
                    {
                        throw new DirectoryNotFoundException(Path);
                    }
                    Directory.CreateDirectory(Path);
                    created = true;
                }
                string probe = AddFinalSlashToPath(Path) + PathGetFileName(TempFile);
                File.WriteAllText(probe, "");
                File.Delete(probe);
                DriveInfo drive = DriveOf(Path);
                IsFAT = drive != null && drive.DriveFormat.IndexOf("fat", StringComparison.OrdinalIgnoreCase) >= 0;
                return true;
            }
            catch (Exception ex)
            {
                ExOut = ex;
                if (created && !KeepPath)
                {
                    try
                    {
                        Directory.Delete(Path);
                    }
                    catch
                    {
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Free and total bytes of the disk that holds the path, in the order of the Windows call:
        /// free to the caller, total, total free. The path is an unmanaged string.
        /// </summary>
        public static bool GetDiskFreeSpaceEx(IntPtr DirectoryName, out long FreeBytesAvailable, out long TotalNumberOfBytes, out long TotalNumberOfFreeBytes)
        {
            DriveInfo drive = DriveOf(Marshal.PtrToStringAuto(DirectoryName));
            FreeBytesAvailable = drive == null ? 0 : drive.AvailableFreeSpace;
            TotalNumberOfBytes = drive == null ? 0 : drive.TotalSize;
            TotalNumberOfFreeBytes = drive == null ? 0 : drive.TotalFreeSpace;
            return drive != null;
        }

        /// <summary>
        /// The mounted drive whose root is the longest start of the path.
        /// </summary>
        private static DriveInfo DriveOf(string Path)
        {
            string full = System.IO.Path.GetFullPath(Path.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            DriveInfo best = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = drive.RootDirectory.FullName;
                if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (best == null || root.Length > best.RootDirectory.FullName.Length))
                {
                    best = drive;
                }
            }
            return best;
        }

        private static void ClearReadOnly(string Path)
        {
            FileInfo target = new FileInfo(Path);
            if (target.Exists && (target.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                target.Attributes = FileAttributes.Normal;
            }
        }

        #endregion
    }
}
