using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace Fenriro.Remoting
{
    /// <summary>
    /// Hosts this process's RemotingObjectProvider on a loopback TCP port (interface and engine).
    /// The channel name carries the caller's guid, because a name can be registered only once.
    /// </summary>
    public static class RemotingServer
    {
        internal const string OBJECT_URI = "RemotingObjectProvider";

        private static TcpServerChannel channel;
        private static RemotingObjectProvider provider;

        /// <summary>
        /// The channel listens on loopback only. Timeout is not applied: the TCP server channel has
        /// no call timeout to set.
        /// </summary>
        public static void RegisterRemotingObjects(int Port, bool RejectRemoteRequests, int Timeout, string Guid)
        {
            // XMLMaster and XMLStatus arrive by value, so the formatter takes every serializable type.
            BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider();
            sinkProvider.TypeFilterLevel = TypeFilterLevel.Full;

            IDictionary properties = new Hashtable();
            properties["name"] = "RemotingServer_" + Guid;
            properties["port"] = Port;
            properties["bindTo"] = "127.0.0.1";
            properties["rejectRemoteRequests"] = RejectRemoteRequests;

            channel = new TcpServerChannel(properties, sinkProvider);
            ChannelServices.RegisterChannel(channel, false);

            provider = new RemotingObjectProvider();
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
