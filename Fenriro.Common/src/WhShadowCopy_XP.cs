/*
 * Declares the same five native shadow copy functions against another DLL name; with no
 * CallingConvention given, calls use the platform default, which is StdCall on 32-bit Windows.
 */
using System.Runtime.InteropServices;

namespace Fenriro.Common
{
	public class WhShadowCopy_XP
	{
        [DllImport("TorviNix.ShadowCopy_XP.dll")]
        public static extern int MakeShadowCopy(string SourcePath1, string SourcePath2, string SourcePath3, string DebugFile, ref System.Guid DefaultProvider);

        [DllImport("TorviNix.ShadowCopy_XP.dll")]
        public static extern int FinalCleanup(bool bAbnormalAbort, bool bSnapshotCreated, System.IntPtr passBackupComponents, System.IntPtr passSnapshotSetId);

        [DllImport("TorviNix.ShadowCopy_XP.dll")]
        public static extern System.IntPtr GetPointerBackupComponents();

        [DllImport("TorviNix.ShadowCopy_XP.dll")]
        public static extern System.IntPtr GetSnapshotSetId();

        /// <summary>
        /// Position is passed as a 32-bit int, and the result comes back as a raw pointer that
        /// callers must marshal themselves.
        /// </summary>
        [DllImport("TorviNix.ShadowCopy_XP.dll")]
        public static extern System.IntPtr GetSource(int Position);
	}
}
