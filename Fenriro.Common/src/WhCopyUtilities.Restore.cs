using System;
using System.Collections.Generic;
using System.IO;
using Fenriro.Delta;

namespace Fenriro.Common
{
    public static partial class WhCopyUtilities
    {
        #region Restore

        /// <summary>
        /// Restores each requested file or folder to its RestorePath (the path the item itself
        /// gets). With no SnapshotTime the Latest copy at SourcePath is restored (signatures left
        /// out). With a SnapshotTime, SourcePath is the item in History and LatestPath the same
        /// item in Latest: a folder gives the files and folders its altdata.dat says were backed
        /// up at that time, each file the version the snapshot holds (see the layout in
        /// WhCopyUtilities.Engine.cs), rebuilt from its reverse deltas when it is a ".dlt". Every
        /// item is looked up before anything is written. CleanRestore deletes a target folder
        /// first; without OverWrite existing files are kept. Progress counts the bytes done of
        /// ProgressTotal, WritingFile names the file being written, and Message tells what failed.
        /// </summary>
        public static Definitions.RestoreResult RestoreBatchCommand(List<XMLRestoreParameters> RestoreParameters, ref bool AbortRestore, ref long Progress, ref long ProgressTotal, ref string WritingFile, ref string Message)
        {
            // Source "" makes the Target folder.
            List<(string Source, string LatestFolder, string Target, bool OverWrite)> plan = new List<(string, string, string, bool)>();
            List<string> tempFiles = new List<string>();
            try
            {
                foreach (XMLRestoreParameters parameters in RestoreParameters)
                {
                    Definitions.RestoreResult planned = PlanRestore(parameters, plan, ref Message);
                    if (planned != Definitions.RestoreResult.SUCCESS)
                    {
                        return planned;
                    }
                }
                Progress = 0;
                ProgressTotal = 0;
                foreach (var item in plan)
                {
                    ProgressTotal += item.Source == "" ? 0 : new FileInfo(item.Source).Length;
                }
                foreach (XMLRestoreParameters parameters in RestoreParameters)
                {
                    if (parameters.CleanRestore && !parameters.IsFile && Win32DeleteDirectory(parameters.RestorePath) == Definitions.ReturnResult.FAILURE)
                    {
                        Message = "Cannot delete " + parameters.RestorePath;
                        return Definitions.RestoreResult.CANNOTDELETEDIR;
                    }
                }
                foreach (var item in plan)
                {
                    if (AbortRestore)
                    {
                        Message = "Restore aborted";
                        return Definitions.RestoreResult.ABORTED;
                    }
                    Definitions.RestoreResult restored = RestoreItem(item.Source, item.LatestFolder, item.Target, item.OverWrite, tempFiles, ref WritingFile, ref Message);
                    if (restored != Definitions.RestoreResult.SUCCESS)
                    {
                        return restored;
                    }
                    Progress += item.Source == "" ? 0 : new FileInfo(item.Source).Length;
                }
                WritingFile = "";
                return Definitions.RestoreResult.SUCCESS;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return Definitions.RestoreResult.EXCEPTION;
            }
            finally
            {
                tempFiles.ForEach(FileSafeDelete);
            }
        }

        /// <summary>
        /// Rebuilds in NewFileName the version a ".dlt" (DeltaFile, in History) stands for. The
        /// delta was made against the next newer version of the file: the next ".alt" beside it,
        /// or the copy in LatestFolder when there is none; newer deltas on the way are rebuilt
        /// first, into NewFileName + ".&lt;n&gt;.tmp" files listed in TempFiles for the caller to
        /// delete. Without OverWrite an existing NewFileName is not replaced. Reason and ErrorList
        /// (when given) get what failed; Size the bytes written; FileLocked tells that a file was
        /// held by another program.
        /// </summary>
        public static Definitions.RestoreResult RestoreDeltaFile(string DeltaFile, string LatestFolder, string NewFileName, bool OverWrite, List<string> ErrorList, ref List<string> TempFiles, out string Reason, out long Size, out bool FileLocked)
        {
            Reason = "";
            Size = 0;
            FileLocked = false;
            try
            {
                if (File.Exists(NewFileName) && !OverWrite)
                {
                    Reason = NewFileName + " exists";
                    return Definitions.RestoreResult.CANNOTRESTOREFILE;
                }
                string original = RemoveTimeStamp(DeltaFile);
                DateTime stamp = ReturnTimeStamp(DeltaFile);
                List<string> deltas = new List<string> { DeltaFile };
                string basis = AddFinalSlashToPath(LatestFolder) + PathGetFileName(original);
                foreach (KeyValuePair<DateTime, string> version in Versions(original))
                {
                    if (version.Key > stamp)
                    {
                        if (!version.Value.EndsWith(".dlt", StringComparison.OrdinalIgnoreCase))
                        {
                            basis = version.Value;
                            break;
                        }
                        deltas.Add(version.Value);
                    }
                }
                if (!File.Exists(basis))
                {
                    Reason = "Cannot find " + basis;
                    return Definitions.RestoreResult.CANNOTFINDSOURCE;
                }
                CreateDirectories(PathGetDirectoryName(NewFileName));
                for (int i = deltas.Count - 1; i >= 0; i--)
                {
                    string output = i == 0 ? NewFileName : NewFileName + "." + i.ToString() + ".tmp";
                    if (i > 0)
                    {
                        TempFiles.Add(output);
                    }
                    List<string> errors;
                    if (Session.RestoreDeltaFile(basis, deltas[i], output, out errors, out FileLocked) != Result.NO_ERROR)
                    {
                        Reason = "Cannot rebuild " + deltas[i] + ": " + string.Join("; ", errors.ToArray());
                        ErrorList?.AddRange(errors);
                        return Definitions.RestoreResult.REVERSEDELTAERROR;
                    }
                    Size += new FileInfo(output).Length;
                    basis = output;
                }
                return Definitions.RestoreResult.SUCCESS;
            }
            catch (Exception ex)
            {
                Reason = ex.Message;
                ErrorList?.Add(ex.Message);
                return Definitions.RestoreResult.EXCEPTION;
            }
        }

        private static Definitions.RestoreResult PlanRestore(XMLRestoreParameters Parameters, List<(string, string, string, bool)> Plan, ref string Message)
        {
            string source = RemoveFinalSlashFromPath(Parameters.SourcePath);
            if (Parameters.SnapshotTime == DateTime.MinValue)
            {
                if (Parameters.IsFile ? !File.Exists(source) : !Directory.Exists(source))
                {
                    Message = "Cannot find " + source;
                    return Definitions.RestoreResult.CANNOTFINDSOURCE;
                }
                if (Parameters.IsFile)
                {
                    Plan.Add((source, "", Parameters.RestorePath, Parameters.OverWrite));
                }
                else
                {
                    PlanLatestFolder(source, Parameters.RestorePath, Parameters.OverWrite, Plan);
                }
                return Definitions.RestoreResult.SUCCESS;
            }
            DateTime time = Seconds(Parameters.SnapshotTime);
            string latest = RemoveFinalSlashFromPath(Parameters.LatestPath);
            if (Parameters.IsFile)
            {
                string version = VersionAt(source, latest, time);
                if (version == null)
                {
                    Message = "Cannot find " + source + " at " + time.ToString();
                    return Definitions.RestoreResult.CANNOTFINDSOURCE;
                }
                Plan.Add((version, PathGetDirectoryName(latest), Parameters.RestorePath, Parameters.OverWrite));
                return Definitions.RestoreResult.SUCCESS;
            }
            return PlanHistoryFolder(source, latest, Parameters.RestorePath, time, Parameters.OverWrite, true, Plan, ref Message);
        }

        private static void PlanLatestFolder(string Source, string Target, bool OverWrite, List<(string, string, string, bool)> Plan)
        {
            Plan.Add(("", "", Target, OverWrite));
            foreach (string file in Directory.GetFiles(Source))
            {
                if (!IsSignatureBeside(file))
                {
                    Plan.Add((file, "", AddFinalSlashToPath(Target) + PathGetFileName(file), OverWrite));
                }
            }
            foreach (string folder in Directory.GetDirectories(Source))
            {
                PlanLatestFolder(folder, AddFinalSlashToPath(Target) + PathGetFileName(folder), OverWrite, Plan);
            }
        }

        /// <summary>
        /// A folder below the one asked for that held nothing has no altdata.dat of its own; it
        /// is restored empty.
        /// </summary>
        private static Definitions.RestoreResult PlanHistoryFolder(string History, string Latest, string Target, DateTime Time, bool OverWrite, bool Top, List<(string, string, string, bool)> Plan, ref string Message)
        {
            string metaDataFile = AddFinalSlashToPath(History) + "altdata.dat";
            Plan.Add(("", "", Target, OverWrite));
            if (!File.Exists(metaDataFile))
            {
                if (!Top)
                {
                    return Definitions.RestoreResult.SUCCESS;
                }
                Message = "Cannot find " + metaDataFile;
                return Definitions.RestoreResult.METADATAMISSING;
            }
            XMLMetaData metaData;
            try
            {
                metaData = new XMLMetaDataManager().Deserialize(metaDataFile);
            }
            catch (Exception ex)
            {
                Message = metaDataFile + ": " + ex.Message;
                return Definitions.RestoreResult.METADATACORRUPT;
            }
            foreach (XMLMetaDataFile file in metaData.FileDictionary.Values)
            {
                if (file.FileBackupAt(Time))
                {
                    string version = VersionAt(AddFinalSlashToPath(History) + file.Name, AddFinalSlashToPath(Latest) + file.Name, Time);
                    if (version == null)
                    {
                        Message = "Cannot find " + AddFinalSlashToPath(History) + file.Name + " at " + Time.ToString();
                        return Definitions.RestoreResult.CANNOTFINDSOURCE;
                    }
                    Plan.Add((version, Latest, AddFinalSlashToPath(Target) + file.Name, OverWrite));
                }
            }
            foreach (XMLMetaDataFolder folder in metaData.FolderDictionary.Values)
            {
                if (folder.FolderBackupAt(Time))
                {
                    Definitions.RestoreResult planned = PlanHistoryFolder(AddFinalSlashToPath(History) + folder.Name, AddFinalSlashToPath(Latest) + folder.Name, AddFinalSlashToPath(Target) + folder.Name, Time, OverWrite, false, Plan, ref Message);
                    if (planned != Definitions.RestoreResult.SUCCESS)
                    {
                        return planned;
                    }
                }
            }
            return Definitions.RestoreResult.SUCCESS;
        }

        private static Definitions.RestoreResult RestoreItem(string Source, string LatestFolder, string Target, bool OverWrite, List<string> TempFiles, ref string WritingFile, ref string Message)
        {
            try
            {
                CreateDirectories(Source == "" ? Target : PathGetDirectoryName(Target));
            }
            catch (Exception ex)
            {
                Message = Target + ": " + ex.Message;
                return Definitions.RestoreResult.CANNOTCREATEDIR;
            }
            if (Source == "" || (File.Exists(Target) && !OverWrite))
            {
                return Definitions.RestoreResult.SUCCESS;
            }
            WritingFile = Target;
            if (Source.EndsWith(".dlt", StringComparison.OrdinalIgnoreCase))
            {
                long size;
                bool locked;
                string reason;
                Definitions.RestoreResult rebuilt = RestoreDeltaFile(Source, LatestFolder, Target, true, null, ref TempFiles, out reason, out size, out locked);
                Message = reason;
                return rebuilt;
            }
            try
            {
                FileSafeCopy(Source, Target);
                return Definitions.RestoreResult.SUCCESS;
            }
            catch (Exception ex)
            {
                Message = Target + ": " + ex.Message;
                return Definitions.RestoreResult.CANNOTRESTOREFILE;
            }
        }

        /// <summary>
        /// The file a snapshot at Time holds: the first version of HistoryFile stamped at or after
        /// Time, else LatestFile; null when neither exists.
        /// </summary>
        private static string VersionAt(string HistoryFile, string LatestFile, DateTime Time)
        {
            foreach (KeyValuePair<DateTime, string> version in Versions(HistoryFile))
            {
                if (version.Key >= Time)
                {
                    return version.Value;
                }
            }
            return File.Exists(LatestFile) ? LatestFile : null;
        }

        /// <summary>
        /// The ".alt" and ".dlt" versions of a file beside it, by time.
        /// </summary>
        private static SortedList<DateTime, string> Versions(string FilePath)
        {
            SortedList<DateTime, string> versions = new SortedList<DateTime, string>();
            string folder = PathGetDirectoryName(FilePath);
            string name = PathGetFileName(FilePath);
            if (Directory.Exists(folder))
            {
                foreach (string found in Directory.GetFiles(folder, name + "-*"))
                {
                    string file = AddFinalSlashToPath(folder) + PathGetFileName(found);
                    if (PathGetFileName(RemoveTimeStamp(file)).Equals(name, StringComparison.OrdinalIgnoreCase)
                        && (file.EndsWith(".alt", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".dlt", StringComparison.OrdinalIgnoreCase)))
                    {
                        versions[ReturnTimeStamp(file)] = file;
                    }
                }
            }
            return versions;
        }

        #endregion
    }
}
