/*
 * Runs a reverse-delta session end to end on real files in a temporary folder. ChangedFileSession
 * makes a copy of a source file with its signature and renames both aside under timestamped names,
 * as the engine does. It then rewrites the source and returns a session aimed at the old copy,
 * with the old signature loaded. The first test makes a multi-megabyte edit, generates the reverse
 * delta and rebuilds the old content from the new copy plus the delta. The second aborts before
 * any work and checks that nothing is written or moved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenriro.Delta;
using Xunit;

namespace Fenriro.Tests
{
    public class DeltaSessionTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fenriro-session-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Handed by reference to every Session the test creates.
        /// </summary>
        private object logLock = new object();

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        // As the engine does: the latest copy and its signature made earlier, then moved aside
        // under timestamped names before the changed file is processed.
        private Session ChangedFileSession(byte[] oldData, byte[] newData, out string latest, out string alt, out string oldSig)
        {
            Directory.CreateDirectory(dir);
            string source = Path.Combine(dir, "source.db");
            latest = Path.Combine(dir, "f.db");
            // The timestamp in these names matches the first write time set on the source below,
            // and the delta's name is later expected to carry it too.
            alt = latest + "-2020-01-01 10-00-00.alt";
            oldSig = latest + "-2020-01-01 10-00-00.csdsig";
            File.WriteAllBytes(source, oldData);
            File.SetLastWriteTimeUtc(source, new DateTime(2020, 1, 1, 10, 0, 0, DateTimeKind.Utc));
            bool abort = false;
            long progress = 0;
            // This first session has no old copy; GenerateNewFileSignatureCopy writes the copy at
            // latest and its signature at latest.csdsig, and both are moved aside below.
            Assert.Equal(Result.NO_ERROR, new Session(source, "", latest, false, source, null, ref logLock, new ReverseDeltaOptions(), 0).GenerateNewFileSignatureCopy(true, ref abort, ref progress));
            Assert.Equal(File.GetLastWriteTimeUtc(source), File.GetLastWriteTimeUtc(latest));
            File.Move(latest, alt);
            File.Move(latest + ".csdsig", oldSig);

            File.WriteAllBytes(source, newData);
            File.SetLastWriteTimeUtc(source, new DateTime(2020, 6, 1, 10, 0, 0, DateTimeKind.Utc));
            // The second session names the moved copy as its old version, so the reverse delta is
            // built against it.
            Session session = new Session(source, alt, latest, false, source, null, ref logLock, new ReverseDeltaOptions(), 0);
            Assert.Equal(Result.SUCCESS, SignatureFile.GetDocument(out session.SessionSignatureOld, oldSig));
            // The signature is read from its moved location, and FileName is set to that location
            // so the session deals with the file where it now lies.
            session.SessionSignatureOld.FileName = oldSig;
            return session;
        }

        private static byte[] Edited(byte[] data)
        {
            // 3000 bytes counting 0 to 255 over and over through the byte cast.
            byte[] inserted = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            List<byte> edited = data.ToList();
            // The removal comes first at the higher offset, so the insertion at 1,200,000 does not
            // shift it; the XOR flips 100 bytes before both edits, and the length goes from
            // 2,500,000 to 2,496,000.
            edited.RemoveRange(2050000, 7000);
            edited.InsertRange(1200000, inserted);
            for (int i = 40000; i < 40100; i++) edited[i] ^= 0x5A;
            return edited.ToArray();
        }

        [Fact]
        public void ReverseDeltaOfAChangedFileRestoresTheOldVersion()
        {
            // Over 1 MB, so the search window crosses read chunks.
            byte[] oldData = new byte[2500000];
            // Seeded, so the data and the edits are the same on every run.
            new Random(7).NextBytes(oldData);
            byte[] newData = Edited(oldData);
            Session session = ChangedFileSession(oldData, newData, out string latest, out string alt, out string oldSig);
            bool abort = false;
            long progress = 0;

            Assert.Equal(Result.NO_ERROR, session.GenerateReverseDelta(ref abort, ref progress));

            // Progress ends at the new file's length in bytes.
            Assert.Equal(newData.Length, progress);
            Assert.Equal(newData, File.ReadAllBytes(latest));
            // The latest copy now holds the new content and carries the new source's write time.
            Assert.Equal(new DateTime(2020, 6, 1, 10, 0, 0, DateTimeKind.Utc), File.GetLastWriteTimeUtc(latest));
            // The delta is named with the old copy's timestamp, beside latest.
            Assert.Equal(latest + "-2020-01-01 10-00-00.dlt", session.GetDeltaFileName());
            // The old copy and its signature are used up by the session.
            Assert.False(File.Exists(alt));
            Assert.False(File.Exists(oldSig));
            // The edits touch about ten thousand bytes, so the delta must stay below a fifth of
            // the old size, 500,000 bytes here.
            Assert.True(session.GetDeltaDataFileSize() < oldData.Length / 5);
            // A new signature is written for the updated latest copy.
            Assert.Equal(Result.SUCCESS, SignatureFile.GetDocument(out Signature newSig, latest + ".csdsig"));
            Assert.Equal(1, newSig.Sequence);

            string restored = Path.Combine(dir, "restored.db");
            // RestoreDeltaFile applies the delta to the new latest copy and writes the rebuilt old
            // bytes to a separate file.
            Assert.Equal(Result.NO_ERROR, Session.RestoreDeltaFile(latest, session.GetDeltaFileName(), restored, out List<string> errors, out bool locked));
            Assert.Empty(errors);
            Assert.Equal(oldData, File.ReadAllBytes(restored));
        }

        [Fact]
        public void AbortedReverseDeltaLeavesTheOldCopyAndWritesNothing()
        {
            byte[] oldData = new byte[50000];
            new Random(3).NextBytes(oldData);
            // Reversed data matches the old data in almost no place, though the abort stops work
            // before that matters.
            Session session = ChangedFileSession(oldData, oldData.Reverse().ToArray(), out string latest, out string alt, out string oldSig);
            // With abort already true, the session stops at once and reports ChecksummingError.
            bool abort = true;
            long progress = 0;

            Assert.Equal(Result.ChecksummingError, session.GenerateReverseDelta(ref abort, ref progress));

            // On abort, the old copy and its signature stay where they were moved, and no latest
            // copy, signature or delta is created.
            Assert.Equal(oldData, File.ReadAllBytes(alt));
            Assert.True(File.Exists(oldSig));
            Assert.False(File.Exists(latest));
            Assert.False(File.Exists(latest + ".csdsig"));
            Assert.False(File.Exists(session.GetDeltaFileName()));
        }
    }
}
