using System;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    /// <summary>
    /// The two loopback ports of a remoting link, as written to RemotingPort.xml and
    /// RemotingPortSrv.xml.
    /// </summary>
    [Serializable()]
    [XmlRoot("RemotingPort")]
    public class XMLRemotingPort
    {
        [XmlElement("Port1")]
        public int Port1;
        [XmlElement("Port2")]
        public int Port2;
        [XmlElement("Time_Stamp")]
        public DateTime Time_Stamp;
    }
}
