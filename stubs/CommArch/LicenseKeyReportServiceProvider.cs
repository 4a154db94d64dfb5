// Stand-in for Fenriro.CommArch.LicenseKeyReportServiceProvider, the client of the online licence
// key report service. Requests go through ServiceClient, which has no server here, so every
// report is refused; nothing on this machine changes.
using System.Net;
using System.Threading;

namespace Fenriro.CommArch
{
    public static class LicenseKeyReportServiceProvider
    {
        /// <summary>
        /// Sends the licence key report on a worker thread. A refused report is dropped.
        /// </summary>
        public static void SendLicenseKeyReportAsync(string UniqueID, string Version, string LicenseKey, string BrandCode, string DownloadSource)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    ServiceClient.Request("SendLicenseKeyReport", UniqueID, Version, LicenseKey, BrandCode, DownloadSource);
                }
                catch (WebException)
                {
                }
            });
        }
    }
}
