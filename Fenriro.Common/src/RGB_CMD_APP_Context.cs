namespace Fenriro.Common
{
    /// <summary>
    /// The brand this build runs as: the name of a BrandResources class, read once by
    /// ProductBrandManager. Null selects the default brand.
    /// </summary>
    public static class RGB_CMD_APP_Context
    {
        public static string PBsetting;
    }
}
