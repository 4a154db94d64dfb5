using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Fenriro.Remoting
{
    /// <summary>
    /// The client channel the engine and the service call each other's RemotingObjectProviderSRV
    /// through. The channel name carries the caller's guid, because a name can be registered only
    /// once.
    /// </summary>
    public static class RemotingClientSRV
    {
        private static TcpClientChannel channel;

        public static void RegisterRemoting(string Guid)
        {
            channel = new TcpClientChannel("RemotingClientSRV_" + Guid, new BinaryClientFormatterSinkProvider());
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
        public static RemotingObjectProviderSRV GetRemotingObjectProvider(string Port)
        {
            return (RemotingObjectProviderSRV)Activator.GetObject(typeof(RemotingObjectProviderSRV),
                "tcp://127.0.0.1:" + Port + "/" + RemotingServerSRV.OBJECT_URI);
        }
    }
}
