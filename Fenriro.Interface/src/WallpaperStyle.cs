namespace Fenriro.Interface
{
    /// <summary>
    /// defines how a wallpaper image is laid out
    /// </summary>
    public enum WallpaperStyle
    {
        /// <summary>
        /// Order of values sets their underlying integers, so reordering changes any stored or cast
        /// value.
        /// </summary>
        Centered,
        Tiled,
        Stretched
    }
}
