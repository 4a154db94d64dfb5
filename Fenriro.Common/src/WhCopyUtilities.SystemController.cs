using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Fenriro.Common
{
    /// <summary>
    /// The helpers the system controller calls, over System.IO. Listed paths are the folder as
    /// given, a separator and the entry's name, so they keep the caller's separators.
    /// </summary>
    public static partial class WhCopyUtilities
    {
        private const string TimeStampFormat = "yyyy-MM-dd HH-mm-ss";

        #region Time stamps

        /// <summary>
        /// The time in a versioned name, "&lt;name&gt;-yyyy-MM-dd HH-mm-ss.&lt;ext&gt;";
        /// DateTime.MinValue when the name holds none.
        /// </summary>
        public static DateTime ReturnTimeStamp(string Path)
        {
            DateTime stamp;
            int start = TimeStampStart(Path, out stamp);
            return start < 0 ? DateTime.MinValue : stamp;
        }

        /// <summary>
        /// The versioned name without its time stamp and extension; the name itself when it holds
        /// no stamp.
        /// </summary>
        public static string RemoveTimeStamp(string Path)
        {
            DateTime stamp;
            int start = TimeStampStart(Path, out stamp);
            return start < 0 ? Path : Path.Substring(0, start);
        }

        /// <summary>
        /// The time that names a snapshot data file, "yyyy-MM-dd HH-mm-ss.xml";
        /// DateTime.MaxValue for any other name, so such a file never counts as old.
        /// </summary>
        public static DateTime ReturnTimeStampResultsFile(string Path)
        {
            DateTime stamp;
            string name = System.IO.Path.GetFileNameWithoutExtension(PathGetFileName(Path));
            if (DateTime.TryParseExact(name, TimeStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out stamp))
            {
                return stamp;
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Index of the '-' that starts the stamp in the file name part of Path, or -1.
        /// </summary>
        private static int TimeStampStart(string Path, out DateTime Stamp)
        {
            Stamp = DateTime.MinValue;
            int nameStart = Path.LastIndexOfAny(Separators) + 1;
            int dot = Path.LastIndexOf('.');
            int start = dot - TimeStampFormat.Length - 1;
            if (dot < nameStart || start < nameStart || Path[start] != '-')
            {
                return -1;
            }
            if (!DateTime.TryParseExact(Path.Substring(start + 1, TimeStampFormat.Length), TimeStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out Stamp))
            {
                return -1;
            }
            return start;
        }

        #endregion

        #region Files and folders

        /// <summary>
        /// Moves the file over any file of the same name, creating the destination folder first.
        /// </summary>
        public static void FileSafeMove(string Source, string Destination)
        {
            Directory.CreateDirectory(PathGetDirectoryName(Destination));
            if (File.Exists(Destination))
            {
                FileDelete(Destination);
            }
            File.Move(Source, Destination);
        }

        public static DateTime GetFileLastModTimeWrapper(string Path)
        {
            return File.GetLastWriteTime(Path);
        }

        /// <summary>
        /// Size in bytes; 0 when the file does not exist.
        /// </summary>
        public static long Win32GetFileSize(string Path)
        {
            FileInfo file = new FileInfo(Path);
            return file.Exists ? file.Length : 0;
        }

        /// <summary>
        /// The subfolders of Directory.
        /// </summary>
        public static List<string> Win32GetDirectories(string Directory)
        {
            List<string> folders = new List<string>();
            foreach (string folder in System.IO.Directory.GetDirectories(Directory))
            {
                folders.Add(AddFinalSlashToPath(Directory) + PathGetFileName(folder));
            }
            return folders;
        }

        /// <summary>
        /// The files of Directory whose names match Pattern ('*' and '?' wildcards).
        /// </summary>
        public static List<string> Win32GetFilePattern(string Directory, string Pattern)
        {
            List<string> files = new List<string>();
            foreach (string file in System.IO.Directory.GetFiles(Directory, Pattern))
            {
                files.Add(AddFinalSlashToPath(Directory) + PathGetFileName(file));
            }
            return files;
        }

        /// <summary>
        /// Same search as Win32GetFilePattern, for a pattern made of a file name and a wildcard,
        /// such as "report.doc-*" for the versions of report.doc. The pattern matches the start of
        /// a name, so callers filter out other names that start the same way.
        /// </summary>
        public static List<string> Win32GetFilePattern_WithFullPattern(string Directory, string Pattern)
        {
            return Win32GetFilePattern(Directory, Pattern);
        }

        /// <summary>
        /// Adds every file below Directory, at any depth, with its size in bytes.
        /// </summary>
        public static void Win32GetAllFiles(string Directory, Dictionary<string, long> Files)
        {
            foreach (string file in Win32GetFilePattern(Directory, "*"))
            {
                Files[file] = Win32GetFileSize(file);
            }
            foreach (string folder in Win32GetDirectories(Directory))
            {
                Win32GetAllFiles(folder, Files);
            }
        }

        /// <summary>
        /// Bytes of all files below Directory, at any depth; FileCount gets their number. History
        /// is the callers' mark for a history tree, whose versions are counted like any file.
        /// </summary>
        public static long Win32GetDirectorySize(string Directory, bool History, out long FileCount)
        {
            FileCount = 0;
            return Win32GetDirectorySizeWithExceptions(Directory, new List<XMLExclude>(), new List<string>(), ref FileCount);
        }

        /// <summary>
        /// Bytes of the files below Directory, at any depth, leaving out what Excludes exclude
        /// and every path that starts with one of Exceptions. FileCount is increased by the number
        /// of files counted. A folder that cannot be read counts as empty.
        /// </summary>
        public static long Win32GetDirectorySizeWithExceptions(string Directory, List<XMLExclude> Excludes, List<string> Exceptions, ref long FileCount)
        {
            long size = 0;
            if (!System.IO.Directory.Exists(Directory) || IsException(Directory, Exceptions))
            {
                return 0;
            }
            try
            {
                foreach (string file in Win32GetFilePattern(Directory, "*"))
                {
                    if (!IsException(file, Exceptions) && !IsExcludedFile(file, Excludes))
                    {
                        size += Win32GetFileSize(file);
                        FileCount++;
                    }
                }
                foreach (string folder in Win32GetDirectories(Directory))
                {
                    size += Win32GetDirectorySizeWithExceptions(folder, Excludes, Exceptions, ref FileCount);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
            return size;
        }

        /// <summary>
        /// True when an exclude names the file's folder (or a folder above it, for a Recursive
        /// exclude) and its FileFilter is empty or matches the file's name.
        /// </summary>
        private static bool IsExcludedFile(string File, List<XMLExclude> Excludes)
        {
            string folder = SamePathForm(PathGetDirectoryName(File));
            string name = PathGetFileName(File);
            foreach (XMLExclude exclude in Excludes)
            {
                string path = SamePathForm(RemoveFinalSlashFromPath(exclude.Path));
                bool inFolder = folder == path || (exclude.Recursive && folder.StartsWith(path + "\\"));
                if (inFolder && (string.IsNullOrEmpty(exclude.FileFilter) || MatchesWildcard(name, exclude.FileFilter)))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsException(string Path, List<string> Exceptions)
        {
            string path = SamePathForm(Path);
            foreach (string exception in Exceptions)
            {
                if (path.StartsWith(SamePathForm(exception)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Backslashes and upper case, so paths compare the way Windows compares them.
        /// </summary>
        private static string SamePathForm(string Path)
        {
            return Path.Replace('/', '\\').ToUpperInvariant();
        }

        private static bool MatchesWildcard(string Name, string Pattern)
        {
            string regex = "^" + System.Text.RegularExpressions.Regex.Escape(Pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(Name, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Reads the line that ends at the stream's position, going backwards: one separator
        /// right before the position closes that line and is not part of it, a trailing '\r' is
        /// dropped too. The stream is left at the start of the line, so calls in a row give the
        /// lines from the last to the first; null once the position is at the start of the file.
        /// </summary>
        public static string ReadLastLine(FileStream Stream, Encoding Encoding, string Separator)
        {
            long end = Stream.Position;
            if (end <= 0)
            {
                return null;
            }
            byte[] separator = Encoding.GetBytes(Separator);
            byte[] data = new byte[0];
            long start = end;
            int closing = -1;
            int found = -1;
            do
            {
                int count = (int)Math.Min(4096, start);
                byte[] more = new byte[count + data.Length];
                Stream.Seek(start - count, SeekOrigin.Begin);
                int read = 0;
                while (read < count)
                {
                    int n = Stream.Read(more, read, count - read);
                    if (n <= 0)
                    {
                        throw new EndOfStreamException();
                    }
                    read += n;
                }
                Array.Copy(data, 0, more, count, data.Length);
                data = more;
                start -= count;
                if (closing < 0 && (data.Length >= separator.Length || start == 0))
                {
                    closing = EndsWithAt(data, data.Length, separator) ? separator.Length : 0;
                }
                if (closing >= 0)
                {
                    found = LastIndexOf(data, data.Length - closing, separator);
                }
            }
            while (found < 0 && start > 0);
            int lineStart = found < 0 ? 0 : found + separator.Length;
            int lineEnd = data.Length - Math.Max(closing, 0);
            Stream.Seek(start + lineStart, SeekOrigin.Begin);
            return Encoding.GetString(data, lineStart, Math.Max(lineEnd - lineStart, 0)).TrimEnd('\r');
        }

        /// <summary>
        /// True when the Count first bytes of Data end with Part.
        /// </summary>
        private static bool EndsWithAt(byte[] Data, int Count, byte[] Part)
        {
            if (Count < Part.Length)
            {
                return false;
            }
            for (int i = 0; i < Part.Length; i++)
            {
                if (Data[Count - Part.Length + i] != Part[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Start of the last Part that lies wholly in the Count first bytes of Data, or -1.
        /// </summary>
        private static int LastIndexOf(byte[] Data, int Count, byte[] Part)
        {
            for (int end = Count; end >= Part.Length; end--)
            {
                if (EndsWithAt(Data, end, Part))
                {
                    return end - Part.Length;
                }
            }
            return -1;
        }

        #endregion
    }
}
