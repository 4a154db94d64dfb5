/*
 * Copies a file over its destination by one of two routes. It also defines Result, the success or
 * failure value returned by every SetDocument and GetDocument method.
 */
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Fenriro.Delta {
    public static class FileUtilities {

        public static void FileSafeCopy(string Source, string Destination, bool GlobalRoot) {
            if (GlobalRoot) {
                // A false return is turned into a Win32Exception that carries the last Win32 error
                // code.
                if (!Win32API.CopyFile(Source, Destination, false)) {
                    int Error = Marshal.GetLastWin32Error();
                    throw new Win32Exception(Error);
                }
            } else {
                // File.Copy with overwrite fails on a read-only target, so that attribute is
                // cleared first. Setting Normal clears every other attribute on the file as well.
                FileInfo TargetInfo = new FileInfo(Destination);
                if (TargetInfo.Exists) {
                    if ((TargetInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                        TargetInfo.Attributes = FileAttributes.Normal;
                    }
                }
                File.Copy(Source, Destination, true);
            }
        }
    }

    public enum Result {
        SUCCESS,
        FAILURE,
        // The names the engine uses for the same two outcomes.
        NO_ERROR = SUCCESS,
        ChecksummingError = FAILURE
    }
}
