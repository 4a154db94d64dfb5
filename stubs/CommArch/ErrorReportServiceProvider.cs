// Stand-in for Fenriro.CommArch.ErrorReportServiceProvider, the client of the online error report
// service. Requests go through ServiceClient, which has no server here, so every report fails.
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Fenriro.CommArch
{
    public static class ErrorReportServiceProvider
    {
        private static List<LannotoService.ErrorObject> errorQueue = new List<LannotoService.ErrorObject>();

        /// <summary>
        /// Reports whose send failed, waiting to be sent again.
        /// </summary>
        public static List<LannotoService.ErrorObject> ErrorQueue
        {
            get { return errorQueue; }
        }

        /// <summary>
        /// Sends the report on a worker thread. A report that cannot be sent joins ErrorQueue when
        /// QueueOnFailure is true, and is dropped otherwise.
        /// </summary>
        public static void SendErrorObjectAsync(LannotoService.ErrorObject Error, bool QueueOnFailure, string BrandCode, string DownloadSource)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    ServiceClient.Request("SendErrorObject", Error, BrandCode, DownloadSource);
                }
                catch (WebException)
                {
                    if (QueueOnFailure)
                    {
                        lock (errorQueue)
                        {
                            errorQueue.Add(Error);
                        }
                    }
                }
            });
        }
    }
}
