/*
 * Carries a snapshot together with its label, root path and mode from SliderControl to the
 * SnapshotSelected and SnapshotHighlighted subscribers.
 */
namespace Fenriro.Interface
{
    using Fenriro.Common;

    /// <summary>
    /// A plain holder with read-write properties; it does not derive from EventArgs.
    /// </summary>
    public class SnapshotSelectedEventArgs
    {
        private string snapshotLabel = "";
        private string snapshotRootPath = "";
        private XMLResults snapshot;
        private ActiveModeType mode;

        public XMLResults Snapshot
        {
            get
            {
                return this.snapshot;
            }
            set
            {
                this.snapshot = value;
            }
        }

        public ActiveModeType Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
            }
        }

        public string SnapshotLabel
        {
            get
            {
                return this.snapshotLabel;
            }
            set
            {
                this.snapshotLabel = value;
            }
        }

        public string SnapshotRootPath
        {
            get
            {
                return this.snapshotRootPath;
            }
            set
            {
                this.snapshotRootPath = value;
            }
        }

        /// <summary>
        /// Label and root path start as empty strings, but the constructor overwrites them with
        /// whatever is passed, null included.
        /// </summary>
        public SnapshotSelectedEventArgs(XMLResults Snapshot, string SnapshotLabel, string SnapshotRootPath, ActiveModeType Mode)
        {
            this.snapshot = Snapshot;
            this.mode = Mode;
            this.SnapshotLabel = SnapshotLabel;
            this.SnapshotRootPath = SnapshotRootPath;
        }
    }
}
