// Stand-in for Fenriro.CommArch.MessagingServiceProvider, the client of the online message service.
// Requests go through ServiceClient, which has no server here, so no message ever arrives.
using System.Net;
using System.Threading;

namespace Fenriro.CommArch
{
    public delegate void OnMessagesReceived(LannotoService.MessageObject[] Messages);

    public static class MessagingServiceProvider
    {
        public static event OnMessagesReceived MessagesReceived;

        /// <summary>
        /// Asks for the messages for this version on a worker thread. The messages, if any, come
        /// through MessagesReceived; a failed request raises nothing.
        /// </summary>
        public static void GetMessages(string Version, bool Licensed, string DownloadSource)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    LannotoService.MessageObject[] messages = (LannotoService.MessageObject[])ServiceClient.Request("GetMessages", Version, Licensed, DownloadSource);
                    OnMessagesReceived received = MessagesReceived;
                    if (received != null && messages != null && messages.Length > 0) received(messages);
                }
                catch (WebException)
                {
                }
            });
        }

        /// <summary>
        /// Tells the service that a message was shown. Throws WebException when the request fails.
        /// </summary>
        public static void SendReceipt(int MessageID)
        {
            ServiceClient.Request("SendReceipt", MessageID);
        }
    }
}
