namespace Fenriro.Delta
{
    /// <summary>
    /// Options Class for advanced and fine tuned control over the Reverse Delta Engine.
    /// Used when you need to do less things than the explicit methods allow you to do.
    /// One of the more eloborate options is setting the raw blocksize at which the Engine will work with.
    /// </summary>
    public class ReverseDeltaOptions
    {
        private int blockSize;

        public int BlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }

        public ReverseDeltaOptions()
        {
            // Zero is stored as is; this class sets no default block size and does no range check.
            this.BlockSize = 0;
        }

        public ReverseDeltaOptions(int BlockSize)
        {
            this.BlockSize = BlockSize;
        }
    }
}
