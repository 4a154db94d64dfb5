using System;

namespace Fenriro.UICommon
{
    /// <summary>
    /// Settings the manager hands to the shared windows: the screen's DPI, read once at start,
    /// and whether error and usage reports may be sent.
    /// </summary>
    public static class UICommonSystemController
    {
        private static int dpi = 96;
        private static bool sendErrorUsageReports = false;

        public static int DPI
        {
            get { return dpi; }
            set { dpi = value; }
        }

        public static bool SendErrorUsageReports
        {
            get { return sendErrorUsageReports; }
            set { sendErrorUsageReports = value; }
        }
    }
}
