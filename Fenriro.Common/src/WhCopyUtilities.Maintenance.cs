using System;
using System.Collections.Generic;
using System.IO;

namespace Fenriro.Common
{
    public static partial class WhCopyUtilities
    {
        /// <summary>
        /// Input within this many milliseconds stops a maintenance run that must stop when the
        /// user is back.
        /// </summary>
        private const uint MaintenanceIdleTime = 30000;

        #region Maintenance

        /// <summary>
        /// Deletes the versions that only deleted snapshots need. A version serves the snapshots
        /// up to its stamp (see the layout in WhCopyUtilities.Engine.cs) and reverse deltas are
        /// made against newer versions only, so once the snapshots up to DeleteBefore are deleted,
        /// every ".alt", ".dlt" and ".csdsig" version in HistoryFolder, at any depth, stamped at or
        /// before DeleteBefore can go. They are moved to the same place below TrashRoot (in place
        /// of HistoryRoot), History folders left empty are removed, and the trash is emptied at
        /// the end, after an abort too. The Latest copies (LatestFolder is the Latest folder of
        /// HistoryFolder) and the metadata stay. SizeDeleted grows by the bytes deleted, and
        /// Errors gets what could not be moved or deleted. Abort stops the run; with StopIfNotIdle
        /// it is set when the keyboard or mouse was used in the last 30 seconds.
        /// </summary>
        public static void MaintenanceDeleteTreeSnapshot(string HistoryFolder, string LatestFolder, string HistoryRoot, string TrashRoot, DateTime DeleteBefore, bool StopIfNotIdle, ref bool Abort, ref List<string> Errors, ref long SizeDeleted)
        {
            if (!Directory.Exists(HistoryFolder))
            {
                return;
            }
            if (StopIfNotIdle && IdleTime.GetIdleTime() < MaintenanceIdleTime)
            {
                Abort = true;
            }
            try
            {
                MaintainFolder(HistoryFolder, LatestFolder, HistoryRoot, TrashRoot, DeleteBefore, StopIfNotIdle, ref Abort, Errors, ref SizeDeleted);
            }
            finally
            {
                if (Win32DeleteDirectory(TrashRoot) == Definitions.ReturnResult.FAILURE)
                {
                    Errors.Add("Cannot empty " + TrashRoot);
                }
            }
        }

        private static void MaintainFolder(string HistoryFolder, string LatestFolder, string HistoryRoot, string TrashRoot, DateTime DeleteBefore, bool StopIfNotIdle, ref bool Abort, List<string> Errors, ref long SizeDeleted)
        {
            if (Abort)
            {
                return;
            }
            foreach (string found in Directory.GetFiles(HistoryFolder))
            {
                string file = AddFinalSlashToPath(HistoryFolder) + PathGetFileName(found);
                DateTime stamp = ReturnTimeStamp(file);
                if (stamp != DateTime.MinValue && stamp <= DeleteBefore
                    && (file.EndsWith(".alt", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".dlt", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".csdsig", StringComparison.OrdinalIgnoreCase)))
                {
                    try
                    {
                        long length = new FileInfo(file).Length;
                        FileSafeMove(file, TrashRoot + file.Substring(HistoryRoot.Length));
                        SizeDeleted += length;
                    }
                    catch (Exception ex)
                    {
                        Errors.Add("Cannot delete " + file + ": " + ex.Message);
                    }
                }
            }
            foreach (string found in Directory.GetDirectories(HistoryFolder))
            {
                string folder = AddFinalSlashToPath(HistoryFolder) + PathGetFileName(found);
                if (StopIfNotIdle && IdleTime.GetIdleTime() < MaintenanceIdleTime)
                {
                    Abort = true;
                }
                MaintainFolder(folder, AddFinalSlashToPath(LatestFolder) + PathGetFileName(found), HistoryRoot, TrashRoot, DeleteBefore, StopIfNotIdle, ref Abort, Errors, ref SizeDeleted);
                if (Abort)
                {
                    return;
                }
                if (Directory.GetFileSystemEntries(folder).Length == 0)
                {
                    Directory.Delete(folder);
                }
            }
        }

        #endregion
    }
}
