/*
 * Records a block of delta data as three longs, BaseStart, Length and FilePointer, and round-trips
 * them through binary serialization under the keys BS, LN and FP. The reading constructor and
 * GetObjectData must use the same keys and types, because SerializationInfo.GetValue throws when a
 * key is missing.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DeltaCore {
    [Serializable]
    public class DataBlock : ISerializable {

        private long baseStart;

        private long length;

        private long filePointer;

        public long BaseStart { get { return baseStart; } set { baseStart = value; } }

        public long Length { get { return length; } set { length = value; } }

        public long FilePointer { get { return filePointer; } set { filePointer = value; } }

        public DataBlock() {
            this.BaseStart = 0;
            this.Length = 0;
            this.FilePointer = 0;
        }

        /// <summary>
        /// The Start parameter is stored in BaseStart, and the arguments come in the order start,
        /// length, file pointer.
        /// </summary>
        public DataBlock(long Start, long Length, long FilePointer) {
            this.BaseStart = Start;
            this.Length = Length;
            this.FilePointer = FilePointer;
        }


        public DataBlock(SerializationInfo info, StreamingContext ctxt) {
            this.BaseStart = (long)info.GetValue("BS", typeof(long));
            this.Length = (long)info.GetValue("LN", typeof(long));
            this.FilePointer = (long)info.GetValue("FP", typeof(long));
        }


        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("BS", BaseStart, typeof(long));
            info.AddValue("LN", Length, typeof(long));
            info.AddValue("FP", FilePointer, typeof(long));
        }

    }

}
