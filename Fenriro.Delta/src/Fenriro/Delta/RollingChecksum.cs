using System.Linq;


namespace Fenriro.Delta
{
    /// <summary>
    /// A fast checksum that includes some data of the data checksummed, this is a form of weak hash, that allows a sliding window hash
    /// that means we can move the window in an Awesomly effective fashion!
    /// However, because of the quality of the sum, this can't be used unless you follow it up with a strong hash or you're ok with
    /// weak hashes. 
    /// </summary>
    public class RollingChecksum
    {
        /// <summary>
        /// Generates the checksum of the first length bytes of buf.
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static uint GenerateChecksum(byte[] buf, int length)
        {
            uint s1 = 0;
            uint s2 = 0;
            int offset = 0;
            uint CHAR_OFFSET_ = 0;
            CHAR_OFFSET_ = 32;

            // Handles four bytes per step while more than four remain, so the tail loop always
            // sees one to four bytes; a length of 0 gives checksum 0.
            for (; offset < length - 4; offset += 4)
            {
                /* Loop Unrolling for optimized pure performance, nothing clever added at all */
                s2 += (uint)((4 * (s1 + buf[offset + 0])) + (3 * buf[offset + 1]) + (2 * buf[offset + 2]) + (1 * buf[offset + 3]) + ((10) * CHAR_OFFSET_));
                s1 += (uint)(buf[offset + 0] + buf[offset + 1] + buf[offset + 2] + buf[offset + 3] + ((4) * CHAR_OFFSET_));
            }

            for (int end = offset; end < length; end++)
            {
                s1 += (uint)(buf[end] + CHAR_OFFSET_);
                s2 += s1;
            }

            /*
             * If this checksum is done in another language, and it doesn't produce the right result,
             * notice that that signedness can be a problem here!
             *       Make sure they are both unsigned (uint)!
             */
            return (uint)((s1 & 0xffff) + (s2 << 16));
        }

        /// <summary>
        /// Takes in a previous checksum of this rolling window, and moves the window.
        /// It will then generate a new Checksum matching the same value a totally new generation of the new checksum would.
        /// </summary>
        /// <param name="OldChecksum">The checksum of the old block.</param>
        /// <param name="OldByte">The byte at the 'beginning' of the block.</param>
        /// <param name="NewByte">The byte to the 'right' of the old block. This will be the new last bit in the block.</param>
        /// <param name="Length">Length of the block.</param>
        /// <returns></returns>
        public static uint UpdateChecksum(uint OldChecksum, byte OldByte, byte NewByte, int Length)
        {
            uint CHAR_OFFSET_ = 32;

            /* Get from the pair */
            uint s1, s2;

            /* Read the Checksum */
            s1 = OldChecksum & 0xffff;
            // Only the low 16 bits of s2 survive the fold, so the update works modulo 65536 on
            // both sums.
            s2 = OldChecksum >> 16;

            /* Update checksums */
            s1 -= (uint)(OldByte + CHAR_OFFSET_);
            // The outgoing byte was summed into s2 Length times, so Length must equal the length
            // used in GenerateChecksum.
            s2 -= (uint)(Length * (OldByte + CHAR_OFFSET_));
            s1 += (uint)(NewByte + CHAR_OFFSET_);
            // Adding the new s1 appends the incoming byte once, matching a fresh checksum of the
            // shifted window.
            s2 += s1;
            

            /* Construct a lower half, and FOLD it into the upper half! */
            return (uint)((s1 & 0xffff) + (s2 << 16));
        }

        /// <summary>
        /// Compares two arrays and returns whether they match or not.
        /// </summary>
        /// <param name="Array1"></param>
        /// <param name="Array2"></param>
        /// <returns></returns>
        public static bool CompareArrays(byte[] Array1, byte[] Array2)
        {
            // Null arrays throw NullReferenceException; equal length is checked first so the loop
            // never reads past Array2.
            if (Array1.Length != Array2.Length)
            {
                return false;
            }

            for (int i = 0; i < Array1.Length; i++)
            {
                if (Array1[i] != Array2[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
