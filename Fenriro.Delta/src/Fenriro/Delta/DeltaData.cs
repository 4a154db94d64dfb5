/*
 * Holds the delta result for one file: its name and original size, a data file name, the block
 * size, protocol and sequence numbers, counts of matched and literal data, and a sorted map of
 * DataBlock entries keyed by a long. The type controls its own binary form. GetObjectData writes
 * every field under a short key, and the SerializationInfo constructor reads the same keys back;
 * DeltaDataFile saves and loads the object this way.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DeltaCore;

namespace Fenriro.Delta {
    [Serializable]
    public class DeltaData : ISerializable {

        private string fileName;

        private long origFileSize;

        private string dataFileName;

        private int blockSize;

        private int protocol;

        private int sequence;

        private long matchedData;

        private long literalData;

        /// <summary>
        /// The map is sorted by key, so enumeration visits blocks in ascending key order whatever
        /// the insertion order.
        /// </summary>
        private SortedDictionary<long, DataBlock> dataBlocks;

        public string FileName { get { return fileName; } set { fileName = value; } }

        public long OrigFileSize { get { return origFileSize; } set { origFileSize = value; } }

        public string DataFileName { get { return dataFileName; } set { dataFileName = value; } }

        public int BlockSize { get { return blockSize; } set { blockSize = value; } }

        public int Protocol { get { return protocol; } set { protocol = value; } }

        public int Sequence { get { return sequence; } set { sequence = value; } }

        public long MatchedData { get { return matchedData; } set { matchedData = value; } }

        public long LiteralData { get { return literalData; } set { literalData = value; } }

        public SortedDictionary<long, DataBlock> DataBlocks { get { return dataBlocks; } set { dataBlocks = value; } }

        public DeltaData() {
            this.FileName = "";
            this.OrigFileSize = 0;
            this.DataFileName = "";
            this.BlockSize = 0;
            // Protocol starts at 1 while every other number starts at 0; the binary Signature uses
            // the same default.
            this.Protocol = 1;
            this.Sequence = 0;
            this.MatchedData = 0;
            this.LiteralData = 0;
            this.DataBlocks = new SortedDictionary<long, DataBlock>();
        }

        /// <summary>
        /// Every key must be present in the stream, because GetValue throws SerializationException
        /// for a missing name and DeltaDataFile.GetDocument turns that into FAILURE. A field added
        /// here therefore makes files written without it unreadable unless it is read
        /// conditionally.
        /// </summary>
        public DeltaData(SerializationInfo info, StreamingContext ctxt) {
            this.FileName = (string)info.GetValue("FN", typeof(string));
            this.OrigFileSize = (long)info.GetValue("FS", typeof(long));
            this.DataFileName = (string)info.GetValue("DFN", typeof(string));
            this.BlockSize = (int)info.GetValue("BS", typeof(int));
            this.Protocol = (int)info.GetValue("PT", typeof(int));
            this.Sequence = (int)info.GetValue("SQ", typeof(int));
            this.MatchedData = (long)info.GetValue("MD", typeof(long));
            this.LiteralData = (long)info.GetValue("LD", typeof(long));
            this.DataBlocks = (SortedDictionary<long, DataBlock>)info.GetValue("DB", typeof(SortedDictionary<long, DataBlock>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("FN", FileName, typeof(string));
            info.AddValue("FS", OrigFileSize, typeof(long));
            info.AddValue("DFN", DataFileName, typeof(string));
            info.AddValue("BS", BlockSize, typeof(int));
            info.AddValue("PT", Protocol, typeof(int));
            info.AddValue("SQ", Sequence, typeof(int));
            info.AddValue("MD", MatchedData, typeof(long));
            info.AddValue("LD", LiteralData, typeof(long));
            // The map is written as one object, and each DataBlock inside it is then serialized
            // through its own GetObjectData.
            info.AddValue("DB", DataBlocks, typeof(SortedDictionary<long, DataBlock>));
        }
    }
}
