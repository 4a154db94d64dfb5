/*
 * Declares the same signatures as the other shadow copy wrappers but binds them to a separately
 * named native DLL. Each import looks that DLL up only on its first call, so a missing file raises
 * DllNotFoundException at that call.
 */
using System.Runtime.InteropServices;

namespace Fenriro.Common
{
	public class WhShadowCopy_2003_64
	{
        [DllImport("TorviNix.ShadowCopy_2003_64.dll")]
        public static extern int MakeShadowCopy(string SourcePath1, string SourcePath2, string SourcePath3, string DebugFile, ref System.Guid DefaultProvider);

        /// <summary>
        /// The two IntPtr arguments take opaque native values, matching what
        /// GetPointerBackupComponents and GetSnapshotSetId return.
        /// </summary>
        [DllImport("TorviNix.ShadowCopy_2003_64.dll")]
        public static extern int FinalCleanup(bool bAbnormalAbort, bool bSnapshotCreated, System.IntPtr passBackupComponents, System.IntPtr passSnapshotSetId);

        [DllImport("TorviNix.ShadowCopy_2003_64.dll")]
        public static extern System.IntPtr GetPointerBackupComponents();

        [DllImport("TorviNix.ShadowCopy_2003_64.dll")]
        public static extern System.IntPtr GetSnapshotSetId();

        [DllImport("TorviNix.ShadowCopy_2003_64.dll")]
        public static extern System.IntPtr GetSource(int Position);
	}
}
