/*
 * Builds the signature of a file, a sorted map from a uint checksum to the list of blocks that
 * produced it, along with the file name, block size, protocol and sequence. It saves and loads the
 * signature with BinaryFormatter. AddChecksum fills the map and groups blocks with equal checksums
 * into one list. SignatureFile follows the same pattern as DeltaDataFile: it writes by deleting
 * the old file, creating the directory if needed and opening with CreateNew. It reads through
 * DeltaSerializationBinder and returns a Result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using DeltaCore;

namespace Fenriro.Delta {
    [Serializable]
    public class Signature : ISerializable {

        private string fileName;

        private int blockSize;

        private int protocol;

        private int sequence;

        /// <summary>
        /// The map is keyed by the uint checksum, and each list keeps its blocks in the order they
        /// were added.
        /// </summary>
        private SortedDictionary<uint, List<BlockChecksum>> checksums;

        public string FileName { get { return fileName; } set { fileName = value; } }

        public int BlockSize { get { return blockSize; } set { blockSize = value; } }

        public int Protocol { get { return protocol; } set { protocol = value; } }

        public int Sequence { get { return sequence; } set { sequence = value; } }

        public SortedDictionary<uint, List<BlockChecksum>> Checksums { get { return checksums; } set { checksums = value; } }

        public Signature() {
            this.FileName = "";
            this.BlockSize = 0;
            // The default of 1 matches SignatureFile.Protocol.
            this.Protocol = 1;
            this.Sequence = 0;
            this.Checksums = new SortedDictionary<uint, List<BlockChecksum>>();
        }

        public Signature(SerializationInfo info, StreamingContext ctxt) {
            this.FileName = (string)info.GetValue("FN", typeof(string));
            this.BlockSize = (int)info.GetValue("BS", typeof(int));
            this.Protocol = (int)info.GetValue("PT", typeof(int));
            this.Sequence = (int)info.GetValue("SQ", typeof(int));
            // This reads the same keys that GetObjectData writes, with the map stored under CSG. A
            // missing key makes GetValue throw, and loading reports that as FAILURE.
            this.Checksums = (SortedDictionary<uint, List<BlockChecksum>>)info.GetValue("CSG", typeof(SortedDictionary<uint, List<BlockChecksum>>));
           }

        /// <summary>
        /// Example: adding checksum 42 for start 0 and then for start 4096 gives one key 42 whose
        /// list holds both blocks in that order, while a new checksum gets its own one-element
        /// list. The StrongChecksum array is stored as passed, so any later change the caller makes
        /// to it shows in the signature.
        /// </summary>
        public void AddChecksum(uint Checksum, long Start, int Length, byte[] StrongChecksum) {

                List<BlockChecksum> Block;
                BlockChecksum bData;

                if (Checksums.ContainsKey(Checksum)) {
                    // ContainsKey has just confirmed the key, so TryGetValue always finds the list
                    // here and the block is appended to it in place.
                    Checksums.TryGetValue(Checksum, out Block);
                    bData = new BlockChecksum(Start, Length, StrongChecksum);
                    Block.Add(bData);
                } else {
                    BlockChecksum bData2 = new BlockChecksum(Start, Length, StrongChecksum);
                    List<BlockChecksum> Block2 = new List<BlockChecksum>();
                    Block2.Add(bData2);
                    Checksums.Add(Checksum, Block2);
                }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("FN", FileName, typeof(string));
            info.AddValue("BS", BlockSize, typeof(int));
            info.AddValue("PT", Protocol, typeof(int));
            info.AddValue("SQ", Sequence, typeof(int));
            info.AddValue("CSG", Checksums,typeof(SortedDictionary<uint, List<BlockChecksum>>));

        }
    }

    public static class SignatureFile {
        public const int Protocol = 1;

        public static Result SetDocument(ref Signature SetSignature, string FileName) {
            FileStream FS = null;
            try {
                if (File.Exists(FileName)) {
                    File.Delete(FileName);
                }
                // Path.GetDirectoryName returns null for a root path or empty for a bare file
                // name; in either case no directory is created here.
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(FileName)) && !Directory.Exists(Path.GetDirectoryName(FileName))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                }
                // CreateNew fails if the file still exists. That error, like any other here, is
                // caught below and reported as FAILURE with the stream closed.
                FS = new FileStream(FileName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                IFormatter Formatter = new BinaryFormatter();
                Formatter.Serialize(FS, SetSignature);
                FS.Close();
                return Result.SUCCESS;
            } catch {
                if (FS != null) {
                    FS.Close();
                }
                return Result.FAILURE;
            }
        }

        public static Result GetDocument(out Signature GetSignature, string FileName) {
            // This is set before the try, so when the read fails the out value is a fresh empty
            // Signature rather than null.
            GetSignature = new Signature();
            FileStream FS = null;
            try {
                FS = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.None);
                IFormatter Formatter = new BinaryFormatter();
                Formatter.Binder = new DeltaSerializationBinder();
                // The cast throws if the root object is not a Signature, and that case also ends
                // in FAILURE.
                GetSignature = (Signature)Formatter.Deserialize(FS);
                FS.Close();
                return Result.SUCCESS;
            } catch {
                if (FS != null) {
                    FS.Close();
                }
                return Result.FAILURE;
            }
        }

    }

}
