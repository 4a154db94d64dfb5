using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Fenriro.Remoting
{
    /// <summary>
    /// The client channel the interface and the engine call each other's RemotingObjectProvider
    /// through. The channel name carries the caller's guid, because a name can be registered only
    /// once.
    /// </summary>
    public static class RemotingClient
    {
        private static TcpClientChannel channel;

        public static void RegisterRemoting(string Guid)
        {
            channel = new TcpClientChannel("RemotingClient_" + Guid, new BinaryClientFormatterSinkProvider());
            ChannelServices.RegisterChannel(channel, false);
        }

        public static void ResetChannel()
        {
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }

        /// <summary>
        /// Returns a proxy to the provider the other process hosts on that loopback port. No call
        /// is made here, so a missing host shows on the first call.
        /// </summary>
        public static RemotingObjectProvider GetRemotingObjectProvider(string Port)
        {
            return (RemotingObjectProvider)Activator.GetObject(typeof(RemotingObjectProvider),
                "tcp://127.0.0.1:" + Port + "/" + RemotingServer.OBJECT_URI);
        }
    }
}
