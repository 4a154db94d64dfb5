namespace Fenriro.SystemController
{
    /// <summary>
    /// Message numbers of notices the controller returns to the interface.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// The backup drive's name changed and was written to the master. StatusMessages has no
        /// text for it: 9300 is one of its reserved numbers with empty text.
        /// </summary>
        public const int DriveUpdated = 9300;
    }
}
