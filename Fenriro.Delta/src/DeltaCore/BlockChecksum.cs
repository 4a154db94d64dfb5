/*
 * Describes one block of a file by its start offset, its length and a strong checksum. When
 * serialized, GetObjectData writes these three values under the keys ST, LN and SC, and the
 * constructor taking SerializationInfo reads them back under the same keys, so the two must change
 * together.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DeltaCore {
    [Serializable]
    public class BlockChecksum : ISerializable {

        private long start;

        private int length;

        private byte[] strongChecksum;

        public long Start { get { return start; } set { start = value; } }

        public int Length { get { return length; } set { length = value; } }

        public byte[] StrongChecksum { get { return strongChecksum; } set { strongChecksum = value; } }

        public BlockChecksum() {
            this.Start = 0;
            this.Length = 0;
            // An empty array is used instead of null, so a default instance always has a checksum
            // array to read.
            this.StrongChecksum = new byte[0];
        }

        public BlockChecksum(long Start, int Length, byte[] StrongChecksum) {
            this.Start = Start;
            this.Length = Length;
            this.StrongChecksum = StrongChecksum;
        }


        public BlockChecksum(SerializationInfo info, StreamingContext ctxt) {
            this.Start = (long)info.GetValue("ST", typeof(long));
            this.Length = (int)info.GetValue("LN", typeof(int));
            this.StrongChecksum = (byte[])info.GetValue("SC", typeof(byte[]));
        }


        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("ST", Start, typeof(long));
            info.AddValue("LN", Length, typeof(int));
            info.AddValue("SC", StrongChecksum, typeof(byte[]));
        }

    }

}
