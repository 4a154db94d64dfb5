/*
 * Declares P/Invoke entry points into a native shadow copy DLL with default marshalling: strings
 * go as ANSI, bool as a four-byte Win32 BOOL, and the Guid by reference, so native code may change
 * it.
 */
using System.Runtime.InteropServices;

namespace Fenriro.Common
{
	public class WhShadowCopy_2003
	{
        [DllImport("TorviNix.ShadowCopy_2003.dll")]
        public static extern int MakeShadowCopy(string SourcePath1, string SourcePath2, string SourcePath3, string DebugFile, ref System.Guid DefaultProvider);

        [DllImport("TorviNix.ShadowCopy_2003.dll")]
        public static extern int FinalCleanup(bool bAbnormalAbort, bool bSnapshotCreated, System.IntPtr passBackupComponents, System.IntPtr passSnapshotSetId);

        /// <summary>
        /// Returns an opaque native pointer whose type matches FinalCleanup's backup components
        /// parameter.
        /// </summary>
        [DllImport("TorviNix.ShadowCopy_2003.dll")]
        public static extern System.IntPtr GetPointerBackupComponents();

        [DllImport("TorviNix.ShadowCopy_2003.dll")]
        public static extern System.IntPtr GetSnapshotSetId();

        [DllImport("TorviNix.ShadowCopy_2003.dll")]
        public static extern System.IntPtr GetSource(int Position);
	}
} 
