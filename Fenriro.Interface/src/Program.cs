using System;
using Fenriro.Common;
using Fenriro.UICommon;

namespace Fenriro.Interface
{
    /// <summary>
    /// The browser's error helper. The browser is a library hosted by the manager and by
    /// frmLannotoBrowser, so it keeps its own.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Writes where the error happened, its message and any extra information to the UI log,
        /// and returns the error result for callers that pass it on.
        /// </summary>
        public static Definitions.ReturnResult LogAndErrorReturn(string Location, Exception Ex, string ExtraInfo)
        {
            UILogProvider.WriteToLog(Location + ": " + Ex.Message + (ExtraInfo != "" ? " (" + ExtraInfo + ")" : ""));
            return Definitions.ReturnResult.Error;
        }
    }
}
