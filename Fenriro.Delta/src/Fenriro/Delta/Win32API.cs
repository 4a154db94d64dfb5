/*
 * Declares P/Invoke signatures for kernel32 file functions, together with the flag enums and the
 * find-data structure they take, plus two helpers built on them. FileExists calls
 * GetFileAttributes, and GetFileSize calls FindFirstFile and FindClose, so both work from a path
 * without opening the file. The enums are passed straight to CreateFile, so their numeric values
 * must match the Win32 constants.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;

using System.IO;

namespace Fenriro.Delta
{
    /// <summary>
    /// Flags used for changing file attributes, flags and accesses. Should generally not be used outside of "safe" file systems, or you'll get unexpected result in NTFS/ExFAT or other drives.
    /// Mostly used with Win32API.
    /// </summary>
    public class Win32API
    {
        /// <summary>
        /// Values can be OR-ed together, e.g. Hidden | Readonly gives 0x3, and are passed unchanged
        /// as dwFlagsAndAttributes of CreateFile.
        /// </summary>
        [Flags]
        public enum EFileAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }

        [Flags]
        public enum EFileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000
        }

        /// <summary>
        /// Not a flags enum: CreateFile takes exactly one of these values.
        /// </summary>
        public enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        [Flags]
        public enum EFileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }

        const int INVALID_HANDLE_VALUE = -1;
        const int FILE_ATTRIBUTE_READONLY = 0x0001;
        const int FILE_ATTRIBUTE_HIDDEN = 0x0002;
        const int FILE_ATTRIBUTE_SYSTEM = 0x0004;
        const int FILE_ATTRIBUTE_DIRECTORY = 0x0010;
        const int FILE_ATTRIBUTE_ARCHIVE = 0x0020;
        const int FILE_ATTRIBUTE_NORMAL = 0x0080;
        const int FILE_ATTRIBUTE_TEMPORARY = 0x0100;

        /// <summary>
        /// Sequential layout with Unicode strings matches the native structure filled by
        /// FindFirstFile and FindNextFile. The two names are fixed-length inline character arrays,
        /// so their SizeConst values must stay as they are for the structure size to match.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CopyFile(string Source, string Destination, bool FailIfExists);

        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int GetFileAttributes(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SafeFileHandle CreateFile(
          string lpFileName,
          EFileAccess dwDesiredAccess,
          EFileShare dwShareMode,
          IntPtr lpSecurityAttributes,
          ECreationDisposition dwCreationDisposition,
          EFileAttributes dwFlagsAndAttributes,
          IntPtr hTemplateFile);

        /// <summary>
        /// The [Out] attribute makes the marshaller copy the bytes written by the native call back
        /// into the managed buffer; lpNumberOfBytesRead gives how many were filled.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ReadFile(SafeFileHandle hFile, [Out] byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead,
        IntPtr lpOverlapped);

        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);
        
        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool FindNextFile(SafeFileHandle hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool FindClose(SafeFileHandle hFindFile);

        /// <summary>
        /// Returns whether the file exists
        /// </summary>
        /// <param name="File"></param>
        /// <returns></returns>
        public static bool FileExists(string File)
        {
            // GetFileAttributes returns all bits set on failure, which reads as -1 through the int
            // return type; any failure, not only a missing file, gives false.
            if (Win32API.GetFileAttributes(File) == -1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static long GetFileSize(string FileName)
        {
            long FileSize = 0;
            try
            {
                WIN32_FIND_DATA FileData;
                // FindFirstFile also accepts wildcards, in which case the size of the first match
                // is returned.
                SafeFileHandle FilePointer = Win32API.FindFirstFile(FileName, out FileData);

                // When nothing matches, the handle is invalid and FileSize stays 0, so a missing
                // file and an empty file both give 0.
                if(!FilePointer.IsInvalid)
                {
                    // The size comes in two 32-bit halves and is computed as high times 2^32 plus
                    // low, e.g. high 1 and low 5 give 4294967301.
                    FileSize = (long)FileData.nFileSizeHigh * (long)4294967296;
                    FileSize += (long)FileData.nFileSizeLow;

                    FindClose(FilePointer);
                    // A find handle is released with FindClose, so the SafeFileHandle is marked
                    // invalid after closing to stop it from releasing the same handle again.
                    FilePointer.SetHandleAsInvalid();
                }
            }
            catch
            {
                // Any exception makes the result -1, which stays distinct from the 0 returned when
                // no file is found.
                return -1;

            }

            return FileSize;
        }
    }
}
