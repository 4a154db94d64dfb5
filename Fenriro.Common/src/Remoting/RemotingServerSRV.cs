using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace Fenriro.Remoting
{
    /// <summary>
    /// Hosts this process's RemotingObjectProviderSRV on a loopback TCP port (service and engine).
    /// The channel name carries the caller's guid, because a name can be registered only once.
    /// </summary>
    public static class RemotingServerSRV
    {
        internal const string OBJECT_URI = "RemotingObjectProviderSRV";

        private static TcpServerChannel channel;
        private static RemotingObjectProviderSRV provider;

        /// <summary>
        /// The channel listens on loopback only. Timeout is not applied: the TCP server channel has
        /// no call timeout to set.
        /// </summary>
        public static void RegisterRemotingObjects(int Port, bool RejectRemoteRequests, int Timeout, string Guid)
        {
            // Actions carry their parameters by value, so the formatter takes every serializable type.
            BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider();
            sinkProvider.TypeFilterLevel = TypeFilterLevel.Full;

            IDictionary properties = new Hashtable();
            properties["name"] = "RemotingServerSRV_" + Guid;
            properties["port"] = Port;
            properties["bindTo"] = "127.0.0.1";
            properties["rejectRemoteRequests"] = RejectRemoteRequests;

            channel = new TcpServerChannel(properties, sinkProvider);
            ChannelServices.RegisterChannel(channel, false);

            provider = new RemotingObjectProviderSRV();
            RemotingServices.Marshal(provider, OBJECT_URI);
        }

        /// <summary>
        /// Stops listening and unregisters the channel, so that the port can be registered again.
        /// </summary>
        public static void ResetChannel()
        {
            if (provider != null)
            {
                RemotingServices.Disconnect(provider);
                provider = null;
            }
            if (channel != null)
            {
                channel.StopListening(null);
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }
    }
}
