using System;
using System.Collections.Generic;

using Fenriro.Common;

namespace Fenriro.Remoting
{
    /// <summary>
    /// The object the interface and the engine each host for the other to call. Every call raises
    /// the matching static event in the hosting process and hands back what the subscriber returns.
    /// </summary>
    public class RemotingObjectProvider : MarshalByRefObject
    {
        public delegate void OnPushXMLStatus(XMLStatus Status);
        public delegate SortedList<string, int> OnPushXMLMaster(XMLMaster Master);
        public delegate void OnGetXMLStatus();
        public delegate Definitions.ReturnResult OnPushAction(Definitions.RemotingAction Action, object[] Parameters);

        public static event OnPushXMLStatus PushXMLStatusEvent;
        public static event OnPushXMLMaster PushXMLMasterEvent;
        public static event OnGetXMLStatus GetXMLStatusEvent;
        public static event OnPushAction PushActionEvent;

        /// <summary>
        /// The hosted instance lives as long as its channel is registered, not for a lease.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void PushXMLStatus(XMLStatus Status)
        {
            OnPushXMLStatus handler = PushXMLStatusEvent;
            if (handler != null)
                handler(Status);
        }

        public SortedList<string, int> PushXMLMaster(XMLMaster Master)
        {
            OnPushXMLMaster handler = PushXMLMasterEvent;
            if (handler == null)
                return null;
            return handler(Master);
        }

        public void GetXMLStatus()
        {
            OnGetXMLStatus handler = GetXMLStatusEvent;
            if (handler != null)
                handler();
        }

        public Definitions.ReturnResult PushAction(Definitions.RemotingAction Action, object[] Parameters)
        {
            OnPushAction handler = PushActionEvent;
            if (handler == null)
                return Definitions.ReturnResult.FAILURE;
            return handler(Action, Parameters);
        }
    }
}
