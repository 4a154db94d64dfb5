namespace Fenriro.Interface.Controls
{
    /// <summary>
    /// defines text alignment options
    /// </summary>
    public enum TextAlignment
    {
        /// <summary>
        /// Order of values sets their underlying integers, so reordering changes any stored or cast
        /// value.
        /// </summary>
        Left,
        Right,
        Center
    }
}
