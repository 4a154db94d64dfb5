using System;
using System.IO;

namespace Fenriro.Common
{
    /// <summary>
    /// Stand-in for the Windows network logon to a share (WNetUseConnection in mpr.dll), which this
    /// machine does not have: a share here is a folder mounted by the system, so Connect only
    /// checks that the path can be reached and sets LastError (53, bad network path) when not.
    /// </summary>
    public class UNCAccessWithCredentials
    {
        public string UNCPath;
        public int LastError;

        public bool Connect()
        {
            LastError = Directory.Exists(UNCPath) ? 0 : 53;
            return LastError == 0;
        }
    }
}
