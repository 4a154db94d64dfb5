using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    /// <summary>
    /// The snapshot results of each module. They live in the folder
    /// &lt;MasterPath&gt;\DATA_DIR\RESULTS_DIR\&lt;ModuleName&gt;, in files of up to
    /// Definitions.ResultsPerFile results each, oldest first. A file is named after the time of
    /// its first result, "yyyy-MM-dd HH-mm-ss.xml", so the file names sort in time order.
    /// Results read through a module name carry that name in ModuleName.
    /// Calls that return bool return true when they failed.
    /// </summary>
    public static class XMLResultsCollectionFile
    {
        /// <summary>
        /// The module's results from its newest files back to the file that brings the number of
        /// successful results read to Successes, or from all files when Successes is negative; an
        /// empty list when the module has none yet. Message is "" or tells what failed.
        /// </summary>
        public static Definitions.ReturnResult GetDocument(ref XMLResultsCollection xCollection, string ModuleName, int Successes, out string Message, out Exception ExOut)
        {
            Message = "";
            ExOut = null;
            try
            {
                List<string> files = ResultsFiles(ResultsFolder(ModuleName));
                int first = files.Count;
                int found = 0;
                while (first > 0 && (Successes < 0 || found < Successes))
                {
                    first--;
                    found += ReadFile(files[first]).ResultsList.FindAll(delegate(XMLResults r) { return r.SnapshotResult == Definitions.OperationResults.SUCCESS; }).Count;
                }
                files.RemoveRange(0, first);
                xCollection = ReadFiles(files, ModuleName);
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                ExOut = ex;
                return Definitions.ReturnResult.FAILURE;
            }
        }

        /// <summary>
        /// The module's results taken at or after From; only the files that can hold them are
        /// read.
        /// </summary>
        public static Definitions.ReturnResult GetDocumentTimeStamp(ref XMLResultsCollection xCollection, string ModuleName, DateTime From, ref Exception ExOut)
        {
            try
            {
                List<string> files = ResultsFiles(ResultsFolder(ModuleName));
                while (files.Count > 1 && WhCopyUtilities.ReturnTimeStampResultsFile(files[1]) <= From)
                {
                    files.RemoveAt(0);
                }
                xCollection = ReadFiles(files, ModuleName);
                xCollection.ResultsList.RemoveAll(delegate(XMLResults r) { return r.SnapshotTime < From; });
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception ex)
            {
                ExOut = ex;
                return Definitions.ReturnResult.FAILURE;
            }
        }

        /// <summary>
        /// All results in a module's results folder given by its full path, such as the copy kept
        /// on a backup drive; FAILURE when the folder is missing or cannot be read.
        /// </summary>
        public static Definitions.ReturnResult GetDocumentRestore(ref XMLResultsCollection xCollection, string ResultsPath)
        {
            try
            {
                if (!Directory.Exists(ResultsPath))
                {
                    return Definitions.ReturnResult.FAILURE;
                }
                xCollection = ReadFiles(ResultsFiles(ResultsPath), WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(ResultsPath)));
                return Definitions.ReturnResult.SUCCESS;
            }
            catch
            {
                return Definitions.ReturnResult.FAILURE;
            }
        }

        /// <summary>
        /// Adds the result to the module's newest file, or starts a new file when that one is
        /// full. A snapshot after the first reports only its changes: its sizes in use are those
        /// of the newest successful result plus its changes.
        /// </summary>
        public static bool AddResult(ref XMLResults xResults, string ModuleName, out Exception ExOut)
        {
            ExOut = null;
            try
            {
                XMLResultsCollection earlier = new XMLResultsCollection();
                string message;
                GetDocument(ref earlier, ModuleName, 1, out message, out ExOut);
                XMLResults previous = earlier.ResultsList.FindLast(delegate(XMLResults r) { return r.SnapshotResult == Definitions.OperationResults.SUCCESS; });
                if (!xResults.FirstBackup && previous != null)
                {
                    xResults.SizeOfLatest = previous.SizeOfLatest + xResults.ChangeInLatest;
                    xResults.SizeOfHistory = previous.SizeOfHistory + xResults.ChangeInHistory;
                }
                string folder = ResultsFolder(ModuleName);
                Directory.CreateDirectory(folder);
                List<string> files = ResultsFiles(folder);
                XMLResultsCollection last = files.Count > 0 ? ReadFile(files[files.Count - 1]) : null;
                if (last == null || last.ResultsList.Count >= Definitions.ResultsPerFile)
                {
                    files.Add(WhCopyUtilities.AddFinalSlashToPath(folder) + xResults.SnapshotTime.ToString("yyyy-MM-dd HH-mm-ss") + ".xml");
                    last = new XMLResultsCollection();
                }
                last.ResultsList.Add(xResults);
                last.ResultsList.Sort();
                WriteFile(files[files.Count - 1], last);
                return false;
            }
            catch (Exception ex)
            {
                ExOut = ex;
                return true;
            }
        }

        /// <summary>
        /// Marks every result taken at or before SnapshotTime as deleted.
        /// </summary>
        public static Definitions.ReturnResult DeleteFromTimeStamp(DateTime SnapshotTime, string ModuleName, out Exception ExOut)
        {
            return Change(ModuleName, out ExOut, delegate(XMLResults r)
            {
                if (r.SnapshotTime > SnapshotTime || r.Deleted)
                {
                    return false;
                }
                r.Deleted = true;
                return true;
            });
        }

        /// <summary>
        /// Marks the result taken at SnapshotTime as deleted.
        /// </summary>
        public static Definitions.ReturnResult DeleteSingleTimeStamp(DateTime SnapshotTime, string ModuleName, out Exception ExOut)
        {
            return Change(ModuleName, out ExOut, delegate(XMLResults r)
            {
                if (r.SnapshotTime != SnapshotTime || r.Deleted)
                {
                    return false;
                }
                r.Deleted = true;
                return true;
            });
        }

        /// <summary>
        /// Marks every result taken at or before SnapshotTime as maintained (its data is gone),
        /// except the last successful one, LastSuccess, which stays restorable.
        /// </summary>
        public static Definitions.ReturnResult MarkMaintainedFromTimeStamp(DateTime SnapshotTime, DateTime LastSuccess, string ModuleName, out Exception ExOut)
        {
            return Change(ModuleName, out ExOut, delegate(XMLResults r)
            {
                if (r.SnapshotTime > SnapshotTime || r.SnapshotTime == LastSuccess || r.Maintained)
                {
                    return false;
                }
                r.Maintained = true;
                return true;
            });
        }

        /// <summary>
        /// Clears the deleted mark of every result that is not maintained yet.
        /// </summary>
        public static Definitions.ReturnResult UnDeleteAll(string ModuleName, out Exception ExOut)
        {
            return Change(ModuleName, out ExOut, delegate(XMLResults r)
            {
                if (!r.Deleted || r.Maintained)
                {
                    return false;
                }
                r.Deleted = false;
                return true;
            });
        }

        /// <summary>
        /// Takes SizeDeleted off the history size of the newest results, back to and including
        /// the newest successful one, which holds the size in use.
        /// </summary>
        public static bool UpdateHistorySize(string ModuleName, long SizeDeleted, out Exception ExOut)
        {
            return ChangeNewest(ModuleName, out ExOut, delegate(XMLResults r)
            {
                r.SizeOfHistory -= SizeDeleted;
                r.HistorySizeMaintained = true;
                return r.SnapshotResult == Definitions.OperationResults.SUCCESS;
            });
        }

        /// <summary>
        /// Takes the purged sizes off the newest results, back to and including the newest
        /// successful one.
        /// </summary>
        public static bool UpdateLatestAndHistorySize(string ModuleName, long LatestSize, long HistorySize, out Exception ExOut)
        {
            return ChangeNewest(ModuleName, out ExOut, delegate(XMLResults r)
            {
                r.SizeOfLatest -= LatestSize;
                r.SizeOfHistory -= HistorySize;
                r.ManualSizeMaintained = true;
                return r.SnapshotResult == Definitions.OperationResults.SUCCESS;
            });
        }

        /// <summary>
        /// Turns the newest successful result into a failed one.
        /// </summary>
        public static bool ChangeLastSuccessToFailure(string ModuleName, ref Exception ExOut)
        {
            Exception ex;
            bool failed = ChangeNewest(ModuleName, out ex, delegate(XMLResults r)
            {
                if (r.SnapshotResult != Definitions.OperationResults.SUCCESS)
                {
                    return false;
                }
                r.SnapshotResult = Definitions.OperationResults.ERROR;
                return true;
            });
            if (failed)
            {
                ExOut = ex;
            }
            return failed;
        }

        /// <summary>
        /// Deletes the module's results folder.
        /// </summary>
        public static void DeleteAllResultsFiles(string ModuleName)
        {
            WhCopyUtilities.Win32DeleteDirectory(ResultsFolder(ModuleName));
        }

        #region Files

        private static string ResultsFolder(string ModuleName)
        {
            return XMLMasterFile.GetMasterPath() + @"\" + Properties.FileNames.Default.DATA_DIR + @"\" + Properties.FileNames.Default.RESULTS_DIR + @"\" + ModuleName;
        }

        /// <summary>
        /// The results files of a folder, oldest first; none when the folder does not exist.
        /// </summary>
        private static List<string> ResultsFiles(string Folder)
        {
            List<string> files = new List<string>();
            if (Directory.Exists(Folder))
            {
                foreach (string file in WhCopyUtilities.Win32GetFilePattern(Folder, "*.xml"))
                {
                    if (WhCopyUtilities.ReturnTimeStampResultsFile(file) != DateTime.MaxValue)
                    {
                        files.Add(file);
                    }
                }
            }
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        private static XMLResultsCollection ReadFile(string File)
        {
            using (TextReader reader = new StreamReader(File))
            {
                return (XMLResultsCollection)new XmlSerializer(typeof(XMLResultsCollection)).Deserialize(reader);
            }
        }

        private static void WriteFile(string File, XMLResultsCollection xCollection)
        {
            using (TextWriter writer = new StreamWriter(File))
            {
                new XmlSerializer(typeof(XMLResultsCollection)).Serialize(writer, xCollection);
            }
        }

        private static XMLResultsCollection ReadFiles(List<string> Files, string ModuleName)
        {
            XMLResultsCollection all = new XMLResultsCollection();
            foreach (string file in Files)
            {
                all.ResultsList.AddRange(ReadFile(file).ResultsList);
            }
            foreach (XMLResults r in all.ResultsList)
            {
                r.ModuleName = ModuleName;
            }
            return all;
        }

        private delegate bool ResultChange(XMLResults Result);

        /// <summary>
        /// Applies Apply to every result of the module, oldest first, and writes back the files
        /// in which it changed something.
        /// </summary>
        private static Definitions.ReturnResult Change(string ModuleName, out Exception ExOut, ResultChange Apply)
        {
            ExOut = null;
            try
            {
                foreach (string file in ResultsFiles(ResultsFolder(ModuleName)))
                {
                    XMLResultsCollection xCollection = ReadFile(file);
                    bool changed = false;
                    foreach (XMLResults r in xCollection.ResultsList)
                    {
                        changed |= Apply(r);
                    }
                    if (changed)
                    {
                        WriteFile(file, xCollection);
                    }
                }
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception ex)
            {
                ExOut = ex;
                return Definitions.ReturnResult.FAILURE;
            }
        }

        /// <summary>
        /// Applies Apply to the module's results from the newest backwards until it returns true,
        /// and writes back the files it went through. Returns true on failure.
        /// </summary>
        private static bool ChangeNewest(string ModuleName, out Exception ExOut, ResultChange Apply)
        {
            ExOut = null;
            try
            {
                List<string> files = ResultsFiles(ResultsFolder(ModuleName));
                for (int f = files.Count - 1; f >= 0; f--)
                {
                    XMLResultsCollection xCollection = ReadFile(files[f]);
                    bool stop = false;
                    for (int i = xCollection.ResultsList.Count - 1; i >= 0 && !stop; i--)
                    {
                        stop = Apply(xCollection.ResultsList[i]);
                    }
                    WriteFile(files[f], xCollection);
                    if (stop)
                    {
                        break;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                ExOut = ex;
                return true;
            }
        }

        #endregion
    }
}
