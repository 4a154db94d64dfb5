/*
 * Drives the engine's first backup, snapshot restore, exclude matching, folder deletion with
 * exceptions, blackout schedules and snapshot maintenance against real files in a temp tree. Each
 * test builds its folders with Write and Bytes. It then calls a WhCopyUtilities routine, directly
 * or through the FirstBackup and Restore wrappers, and checks the files on disk and the counts
 * returned. The module, errors, log and abort fields go by reference into every engine call, so a
 * test sets abort or adds excludes and schedules to module before calling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenriro.Common;
using Fenriro.Delta;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// The engine's backup, restore, exclude and maintenance routines on a folder tree in the
    /// backup layout: paths are written the engine's way, with '\'.
    /// </summary>
    [Collection("Master path")]
    public class WhCopyUtilitiesTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance, and xUnit builds a fresh instance for every test, so no two
        /// tests share a folder and Dispose can delete the whole tree.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "fenriro-wcu-" + Guid.NewGuid().ToString("N"));
        private readonly string latest;
        private readonly string history;
        /// <summary>
        /// Snapshot stamps one day apart: first backups and most versions are stamped t1, and t2 is
        /// the later change.
        /// </summary>
        private readonly DateTime t1 = new DateTime(2024, 5, 1, 10, 0, 0);
        private readonly DateTime t2 = new DateTime(2024, 5, 2, 10, 0, 0);
        /// <summary>
        /// The one module every routine works on; the constructor gives it a single include,
        /// root\src, whose latest copy goes below latest.
        /// </summary>
        private readonly XMLModule module = new XMLModule { ModuleName = "Docs" };
        private XMLErrors errors = new XMLErrors();
        private WhLogFile log = null;
        private object logLock = new object();
        private bool abort = false;

        public WhCopyUtilitiesTests(MasterPathFixture fixture)
        {
            // Latest and History mirror each other under dest\PC_1\Docs, so a relative path found
            // under one can be looked up under the other.
            latest = root + @"\dest\PC_1\Docs\Latest\C";
            history = root + @"\dest\PC_1\Docs\History\C";
            module.IncludeList.Add(new XMLInclude { Path = root + @"\src", LatestDestPath = latest });
        }

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private static void Write(string path, byte[] data)
        {
            // The folder is split off with the engine's own path helper, because the paths use '\'
            // and must split the way the engine splits them.
            Directory.CreateDirectory(WhCopyUtilities.PathGetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        private static byte[] Bytes(int length, int seed)
        {
            byte[] data = new byte[length];
            // A fixed seed gives the same bytes on every run, so restores compare byte for byte,
            // and different seeds keep files distinct.
            new Random(seed).NextBytes(data);
            return data;
        }

        private long FirstBackup(ref bool stopped)
        {
            XMLFileCounts counts = new XMLFileCounts();
            string writing = "";
            long progress = 0;
            // Counters, current-file name and progress are thrown away, while errors land in the
            // shared field for the test to inspect. The snapshot time is always t1, so restores of
            // a first backup ask for t1.
            return WhCopyUtilities.FirstBackup(module, ref errors, new List<string>(), ref counts, new List<string>(), new List<string> { "" }, ref abort, ref writing, ref progress, ref log, ref logLock, false, 0, t1, ref stopped);
        }

        private Definitions.RestoreResult Restore(XMLRestoreParameters parameters, out string message)
        {
            long done = 0, total = 0;
            string writing = "";
            message = "";
            // Wraps one parameter set into a batch of one and hides the done and total counters,
            // returning the batch result and its message.
            return WhCopyUtilities.RestoreBatchCommand(new List<XMLRestoreParameters> { parameters }, ref abort, ref done, ref total, ref writing, ref message);
        }

        [Fact]
        public void FirstBackupWithExcludesIsRestoredFromItsSnapshotByteForByte()
        {
            string src = root + @"\src";
            Write(src + @"\a.txt", Bytes(300, 1));
            Write(src + @"\sub\b.bin", Bytes(5000, 2));
            Write(src + @"\sub\c.tmp", Bytes(10, 3));
            Write(src + @"\tmp\skip.txt", Bytes(10, 4));
            module.ExcludeList.Add(new XMLExclude { Path = src + @"\tmp", FileFilter = "" });
            module.ExcludeList.Add(new XMLExclude { Path = "", FileFilter = "*.tmp" });
            bool stopped = false;

            // Only kept files count: a.txt 300 plus b.bin 5000 gives 5300. c.tmp falls to the
            // *.tmp filter and tmp\skip.txt to the whole-folder exclude, 10 bytes each.
            Assert.Equal(5300, FirstBackup(ref stopped));
            // Latest keeps the include below its root: "/tmp/x\src" at latest\tmp/x\src.
            string kept = latest + "\\" + root.Substring(1), keptHistory = history + "\\" + root.Substring(1);

            Assert.False(stopped);
            Assert.Empty(errors.SnapshotErrors);
            Assert.True(File.Exists(kept + @"\src\sub\b.bin"));
            Assert.False(Directory.Exists(kept + @"\src\tmp"));
            string output = root + @"\out";
            // The trailing '\' on both paths marks a folder restore, rebuilt from History and
            // Latest as they stood at t1.
            XMLRestoreParameters restore = new XMLRestoreParameters { SourcePath = keptHistory + @"\src\", LatestPath = kept + @"\src\", RestorePath = output, SnapshotTime = t1, OverWrite = true };
            Assert.Equal(Definitions.RestoreResult.SUCCESS, Restore(restore, out string message));
            Assert.Equal(File.ReadAllBytes(src + @"\a.txt"), File.ReadAllBytes(output + @"\a.txt"));
            Assert.Equal(File.ReadAllBytes(src + @"\sub\b.bin"), File.ReadAllBytes(output + @"\sub\b.bin"));
            Assert.False(File.Exists(output + @"\sub\c.tmp"));
            Assert.False(Directory.Exists(output + @"\tmp"));
        }

        [Fact]
        public void AbortedFirstBackupStopsAndWritesNoMetadata()
        {
            Write(root + @"\src\a.txt", Bytes(10, 1));
            // Set before the call, so the engine meets the abort at once and must report it
            // through stopped.
            abort = true;
            bool stopped = false;

            FirstBackup(ref stopped);

            Assert.True(stopped);
            Assert.False(File.Exists(latest + @"\src\a.txt"));
            Assert.False(Directory.Exists(history));
        }

        // As the engine does for a large file: the latest copy and its signature, then at each
        // change the old copy and signature moved to their History names and a reverse delta made.
        private void ChangeLatest(string source, byte[] data, DateTime stamp)
        {
            // Both History names carry the time of the change, so the version made at t1 is the
            // one a restore of t1 reads.
            string alt = WhCopyUtilities.AddTimeStamp(history + @"\f.db", "alt", stamp);
            string sig = WhCopyUtilities.AddTimeStamp(history + @"\f.db", "csdsig", stamp);
            // Moving the latest copy away first leaves latest\f.db free for the new copy the
            // session writes from source.
            File.Move(latest + @"\f.db", alt);
            File.Move(latest + @"\f.db.csdsig", sig);
            File.WriteAllBytes(source, data);
            Session session = new Session(source, alt, latest + @"\f.db", false, source, null, ref logLock, new ReverseDeltaOptions(), 0);
            // The session compares the new data against the old signature, so the signature is
            // read from its moved location and its FileName is set to that path.
            Assert.Equal(Result.SUCCESS, SignatureFile.GetDocument(out session.SessionSignatureOld, sig));
            session.SessionSignatureOld.FileName = sig;
            long progress = 0;
            Assert.Equal(Result.NO_ERROR, session.GenerateReverseDelta(ref abort, ref progress));
        }

        [Fact]
        public void SnapshotTwoChangesBackIsRebuiltThroughBothReverseDeltas()
        {
            byte[] v1 = Bytes(60000, 5);
            byte[] v2 = v1.ToArray();
            // v2 differs from v1 in one bit at byte 100, and v3 is v2 with 50 bytes appended, so
            // each change is small.
            v2[100] ^= 1;
            byte[] v3 = v2.Concat(Bytes(50, 6)).ToArray();
            string source = root + @"\f.db";
            Write(source, v1);
            Directory.CreateDirectory(history);
            Directory.CreateDirectory(latest);
            long progress = 0;
            // Makes the first latest copy and its .csdsig signature, which the first ChangeLatest
            // then moves into History.
            new Session(source, "", latest + @"\f.db", false, source, null, ref logLock, new ReverseDeltaOptions(), 0).GenerateNewFileSignatureCopy(true, ref abort, ref progress);
            // After both changes latest holds v3, and History holds the versions stamped t1 (v1)
            // and t2 (v2) with their reverse deltas.
            ChangeLatest(source, v2, t1);
            ChangeLatest(source, v3, t2);
            Assert.True(File.Exists(WhCopyUtilities.AddTimeStamp(history + @"\f.db", "dlt", t1)));

            XMLRestoreParameters restore = new XMLRestoreParameters { SourcePath = history + @"\f.db", LatestPath = latest + @"\f.db", RestorePath = root + @"\out\f.db", SnapshotTime = t1, IsFile = true, OverWrite = true };
            Assert.Equal(Definitions.RestoreResult.SUCCESS, Restore(restore, out string message));

            // Asking for t1 must walk back from v3 through the t2 and t1 deltas to v1, the data
            // before the first change.
            Assert.Equal(v1, File.ReadAllBytes(root + @"\out\f.db"));
            // Only the restored file is in out; nothing made along the way is left there.
            Assert.Single(Directory.GetFiles(root + @"\out"));
        }

        [Fact]
        public void ExcludesLeaveOutFoldersWholeAndFilesByFilterAndDepth()
        {
            List<XMLExclude> excludes = new List<XMLExclude>
            {
                new XMLExclude { Path = @"C:\Data\Cache", FileFilter = "" },
                new XMLExclude { Path = @"C:\Data", FileFilter = "*.bak", Recursive = false },
                new XMLExclude { Path = @"C:\Data\Docs", FileFilter = "~*", Recursive = true },
                new XMLExclude { Path = "", FileFilter = "thumbs.db" },
            };

            // An empty filter excludes the folder itself and everything below it, matched without
            // regard to case.
            Assert.True(WhCopyUtilities.ExcludeEntry(@"C:\Data\Cache\", excludes));
            Assert.True(WhCopyUtilities.ExcludeEntry(@"c:\data\cache\deep\x.txt", excludes));
            // CacheOld only shares a prefix with Cache; the match must end at a path separator.
            Assert.False(WhCopyUtilities.ExcludeEntry(@"C:\Data\CacheOld\x.txt", excludes));
            Assert.True(WhCopyUtilities.ExcludeEntry(@"C:\Data\a.BAK", excludes));
            // A non-recursive filter applies only to files directly in C:\Data, so a .bak in Sub
            // is kept.
            Assert.False(WhCopyUtilities.ExcludeEntry(@"C:\Data\Sub\a.bak", excludes));
            Assert.True(WhCopyUtilities.ExcludeEntry(@"C:\Data\Docs\Sub\~lock.doc", excludes));
            // A recursive filter reaches files in any subfolder, but an entry ending in '\' is a
            // folder and the file filter does not match it.
            Assert.False(WhCopyUtilities.ExcludeEntry(@"C:\Data\Docs\Sub\~folder\", excludes));
            // An empty path applies the filter to that file name on any drive.
            Assert.True(WhCopyUtilities.ExcludeEntry(@"D:\Pictures\Thumbs.db", excludes));
        }

        [Fact]
        public void ExcludedFolderLeavesLatestByVersionNamesButKeepsItsException()
        {
            string folder = latest + @"\src";
            Write(folder + @"\x.txt", Bytes(100, 1));
            Write(folder + @"\x.txt.csdsig", Bytes(20, 2));
            Write(folder + @"\old\o.txt", Bytes(30, 3));
            Write(folder + @"\keep\k.txt", Bytes(40, 4));
            List<string> moved = new List<string>();
            SizeResult size = new SizeResult();
            XMLConsistencyTrace trace = new XMLConsistencyTrace();
            bool stopped = false;

            // Deletes latest\src except the keep folder, moving files aside to version names
            // stamped t1 and listing each moved entry in moved.
            Assert.Equal(Definitions.ReturnResult.SUCCESS, WhCopyUtilities.Win32DeleteDirectoryWithExceptions(folder, new List<string> { folder + @"\keep\" }, true, module, errors, new List<string>(), ref abort, t2, t1,
                ref moved, ref size, false, ref trace, false, false, ref log, ref logLock, 0, ref stopped));

            Assert.False(stopped);
            Assert.True(File.Exists(folder + @"\keep\k.txt"));
            Assert.False(File.Exists(folder + @"\x.txt"));
            // The signature also goes under its own version name, so file and signature leave the
            // latest name together.
            Assert.True(File.Exists(WhCopyUtilities.AddTimeStamp(folder + @"\x.txt", "csdsig", t1)));
            string oldVersion = WhCopyUtilities.AddTimeStamp(folder + @"\old\o.txt", "alt", t1);
            Assert.True(File.Exists(oldVersion));
            // A folder is listed only after the files moved out of it, and the top folder is not
            // listed because the exception keeps it.
            Assert.True(moved.IndexOf(oldVersion) < moved.IndexOf(folder + @"\old\"));
            Assert.DoesNotContain(folder + @"\", moved);
            // x.txt 100, its signature 20 and o.txt 30 give 150 leaving Latest and entering
            // History; k.txt's 40 stays.
            Assert.Equal(-150, size.ChangeInLatest);
            Assert.Equal(150, size.DeltaInHistory);
        }

        [Fact]
        public void BlackoutWindowPastMidnightHoldsUntilItsEnd()
        {
            module.Schedules.Add(new Schedule { StartHour = 22, StartMinute = 0, EndHour = 6, EndMinute = 30 });
            TimeSpan left = TimeSpan.Zero;

            Assert.True(WhCopyUtilities.IsModuleBlacklisted(module, new DateTime(2024, 5, 1, 23, 0, 0), ref left));
            // From 23:00 to the window's end at 06:30 the next day is 7.5 hours.
            Assert.Equal(TimeSpan.FromHours(7.5), left);
            Assert.True(WhCopyUtilities.IsModuleBlacklisted(module, new DateTime(2024, 5, 2, 6, 0, 0), ref left));
            Assert.Equal(TimeSpan.FromMinutes(30), left);
            // The end minute itself already lies outside the window.
            Assert.False(WhCopyUtilities.IsModuleBlacklisted(module, new DateTime(2024, 5, 2, 6, 30, 0), ref left));
        }

        [Fact]
        public void MaintenanceDeletesTheVersionsUpToTheDeletedSnapshotOnly()
        {
            Write(WhCopyUtilities.AddTimeStamp(history + @"\f.txt", "alt", t1), Bytes(10, 1));
            Write(WhCopyUtilities.AddTimeStamp(history + @"\f.txt", "alt", t2), Bytes(20, 2));
            Write(WhCopyUtilities.AddTimeStamp(history + @"\sub\g.txt", "dlt", t1), Bytes(30, 3));
            // Starts like a version name but carries no stamp, so maintenance must leave it.
            Write(history + @"\altdata.dat", Bytes(5, 4));
            string trash = root + @"\dest\PC_1\Docs\Trash";
            List<string> failures = new List<string>();
            long deleted = 0;

            WhCopyUtilities.MaintenanceDeleteTreeSnapshot(history, latest, history, trash, t1, false, ref abort, ref failures, ref deleted);

            Assert.Empty(failures);
            // Only the t1 versions go: f.txt 10 plus sub\g.txt 30 gives 40, while the 20-byte t2
            // version stays.
            Assert.Equal(40, deleted);
            Assert.Equal(new[] { "altdata.dat", WhCopyUtilities.PathGetFileName(WhCopyUtilities.AddTimeStamp("f.txt", "alt", t2)) },
                Directory.GetFiles(history).Select(WhCopyUtilities.PathGetFileName).OrderBy(n => n));
            // The emptied subfolder is removed, and the Trash path is not created in this run.
            Assert.False(Directory.Exists(history + @"\sub"));
            Assert.False(Directory.Exists(trash));
        }
    }
}
