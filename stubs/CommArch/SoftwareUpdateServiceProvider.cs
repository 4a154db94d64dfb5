// Stand-in for Fenriro.CommArch.SoftwareUpdateServiceProvider, the client of the online software
// update service. Requests go through ServiceClient, which has no server here, so every call fails.
using System.Net;

namespace Fenriro.CommArch
{
    public static class SoftwareUpdateServiceProvider
    {
        /// <summary>
        /// The lowest version allowed to keep running, or "" with the reason in Error when the
        /// request fails.
        /// </summary>
        public static string GetMinimumVersion(bool ManualCheck, ref string Error)
        {
            return Ask("GetMinimumVersion", ManualCheck, ref Error);
        }

        /// <summary>
        /// The newest version, or "" with the reason in Error when the request fails.
        /// </summary>
        public static string GetLatestVersion(bool ManualCheck, ref string Error)
        {
            return Ask("GetLatestVersion", ManualCheck, ref Error);
        }

        /// <summary>
        /// Where the newest version is downloaded from, or "" with the reason in Error when the
        /// request fails.
        /// </summary>
        public static string GetDownloadLink(bool ManualCheck, ref string Error)
        {
            return Ask("GetDownloadLink", ManualCheck, ref Error);
        }

        private static string Ask(string Method, bool ManualCheck, ref string Error)
        {
            try
            {
                return (string)ServiceClient.Request(Method, ManualCheck);
            }
            catch (WebException ex)
            {
                Error = ex.Message;
                return "";
            }
        }
    }
}
