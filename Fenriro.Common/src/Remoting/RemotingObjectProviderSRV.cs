using System;

using Fenriro.Common;

namespace Fenriro.Remoting
{
    /// <summary>
    /// The object the service and the engine each host for the other to call. A call raises the
    /// static PushActionEvent in the hosting process and hands back the subscriber's boxed answer,
    /// or null when nobody has subscribed.
    /// </summary>
    public class RemotingObjectProviderSRV : MarshalByRefObject
    {
        public delegate object OnPushAction(Definitions.RemotingAction Action, object[] Parameters);

        public static event OnPushAction PushActionEvent;

        /// <summary>
        /// The hosted instance lives as long as its channel is registered, not for a lease.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public object PushAction(Definitions.RemotingAction Action, object[] Parameters)
        {
            OnPushAction handler = PushActionEvent;
            if (handler == null)
                return null;
            return handler(Action, Parameters);
        }
    }
}
