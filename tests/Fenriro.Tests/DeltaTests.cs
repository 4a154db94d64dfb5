/*
 * Tests the delta library's persistence and its rolling checksum in isolation. Signatures and
 * delta descriptions are written to a temporary folder, read back and compared field by field. The
 * loaders are shown to fail on a missing file and on a file of the other kind. The rolling
 * checksum, slid one byte at a time, must equal a checksum computed afresh at every position.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DeltaCore;
using Fenriro.Delta;
using Xunit;

namespace Fenriro.Tests
{
    public class DeltaTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fenriro-delta-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void SignatureOfAFileIsSavedAndReadBack()
        {
            byte[] data = new byte[5000];
            new Random(5).NextBytes(data);
            // A hand-built signature with weak rolling checksum, offset, length and MD5 for each
            // 1024-byte block; the last block is 5000 − 4096 = 904 bytes.
            Signature sig = new Signature { FileName = "source.bin", BlockSize = 1024, Sequence = 3 };
            using (MD5 md5 = MD5.Create())
            {
                for (int start = 0; start < data.Length; start += 1024)
                {
                    int len = Math.Min(1024, data.Length - start);
                    byte[] block = new byte[len];
                    Array.Copy(data, start, block, 0, len);
                    sig.AddChecksum(RollingChecksum.GenerateChecksum(block, len), start, len, md5.ComputeHash(block));
                }
            }
            // A second entry under the first key, so that one weak checksum maps to two blocks, as
            // colliding blocks would.
            sig.AddChecksum(sig.Checksums.Keys.First(), 9999, 1, new byte[] { 1 });
            // The "sub" folder does not exist yet, so SetDocument must create it.
            string file = Path.Combine(dir, "sub", "source.sig");

            Assert.Equal(Result.SUCCESS, SignatureFile.SetDocument(ref sig, file));
            // Saved twice to the same path, to show that overwriting an existing file succeeds.
            Assert.Equal(Result.SUCCESS, SignatureFile.SetDocument(ref sig, file));
            Assert.Equal(Result.SUCCESS, SignatureFile.GetDocument(out Signature back, file));

            Assert.Equal("source.bin", back.FileName);
            Assert.Equal(1024, back.BlockSize);
            Assert.Equal(3, back.Sequence);
            Assert.Equal(sig.Checksums.Keys, back.Checksums.Keys);
            foreach (var pair in sig.Checksums)
            {
                var blocks = back.Checksums[pair.Key];
                // The order of blocks within each key's list must survive the round trip.
                Assert.Equal(pair.Value.Select(b => b.Start), blocks.Select(b => b.Start));
                Assert.Equal(pair.Value.Select(b => b.Length), blocks.Select(b => b.Length));
                Assert.Equal(pair.Value.SelectMany(b => b.StrongChecksum), blocks.SelectMany(b => b.StrongChecksum));
            }
            // The extra entry added above is still there, under the same key.
            Assert.Equal(2, back.Checksums[sig.Checksums.Keys.First()].Count);
        }

        [Fact]
        public void DeltaDataIsSavedAndReadBack()
        {
            // MatchedData plus LiteralData equals OrigFileSize: 65536 + 4464 = 70000.
            DeltaData delta = new DeltaData { FileName = "f.db", OrigFileSize = 70000, DataFileName = "f.dat", BlockSize = 2048, MatchedData = 65536, LiteralData = 4464 };
            // The first block has a base offset and FilePointer −1; the second has BaseStart −1
            // and a file pointer.
            delta.DataBlocks.Add(0, new DataBlock { BaseStart = 4096, Length = 65536, FilePointer = -1 });
            delta.DataBlocks.Add(65536, new DataBlock { BaseStart = -1, Length = 4464, FilePointer = 0 });
            string file = Path.Combine(dir, "f.delta");

            Assert.Equal(Result.SUCCESS, DeltaDataFile.SetDocument(ref delta, file));
            Assert.Equal(Result.SUCCESS, DeltaDataFile.GetDocument(out DeltaData back, file));

            Assert.Equal(70000, back.OrigFileSize);
            Assert.Equal("f.dat", back.DataFileName);
            Assert.Equal(65536, back.MatchedData);
            Assert.Equal(4464, back.LiteralData);
            // The keys come back in offset order.
            Assert.Equal(new long[] { 0, 65536 }, back.DataBlocks.Keys);
            Assert.Equal(4096, back.DataBlocks[0].BaseStart);
            Assert.Equal(0, back.DataBlocks[65536].FilePointer);
        }

        [Fact]
        public void LoadersFailOnAMissingOrForeignFile()
        {
            // Even on failure, the out value is an object whose block collection is empty, not
            // null.
            Assert.Equal(Result.FAILURE, DeltaDataFile.GetDocument(out DeltaData none, Path.Combine(dir, "missing")));
            Assert.Empty(none.DataBlocks);

            Signature sig = new Signature();
            string file = Path.Combine(dir, "sig");
            // The file holds a signature document, so reading it as delta data fails.
            SignatureFile.SetDocument(ref sig, file);
            Assert.Equal(Result.FAILURE, DeltaDataFile.GetDocument(out none, file));
        }

        [Fact]
        public void RollingChecksumMovedAlongEqualsAFreshChecksum()
        {
            // 300 varied bytes from a fixed formula, so no random source is needed.
            byte[] data = Enumerable.Range(0, 300).Select(i => (byte)((i * 31) ^ (i >> 2))).ToArray();
            const int window = 37;
            uint rolling = RollingChecksum.GenerateChecksum(data, window);
            for (int start = 1; start + window <= data.Length; start++)
            {
                // Each step drops the byte leaving the window and adds the byte entering it, given
                // the window length.
                rolling = RollingChecksum.UpdateChecksum(rolling, data[start - 1], data[start + window - 1], window);
                byte[] fresh = new byte[window];
                Array.Copy(data, start, fresh, 0, window);
                Assert.Equal(RollingChecksum.GenerateChecksum(fresh, window), rolling);
            }
            // After sliding, the checksum no longer equals that of the first window, showing that
            // it really moved.
            Assert.NotEqual(RollingChecksum.GenerateChecksum(data, window), rolling);
        }
    }
}
