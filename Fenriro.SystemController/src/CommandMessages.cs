namespace Fenriro.SystemController
{
    /// <summary>
    /// Message numbers of answers to commands from the interface.
    /// </summary>
    public static class CommandMessages
    {
        /// <summary>
        /// "Cannot find any special folder by this name." (StatusMessages 9019)
        /// </summary>
        public const int ModuleNameNotFound = 9019;
    }
}
