/*
 * Holds a status report that XmlSerializer maps to a FenriroStatus root: process-wide values, a
 * list of job strings and one XMLStatusModule entry per module. The constructor gives both lists
 * and the string fields non-null starting values; Flag keeps its default of 0.
 */
using System.Collections.Generic;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using System;

namespace Fenriro.Common
{
    [Serializable()]
    [XmlRoot("FenriroStatus")]
    public class XMLStatus
    {
        [XmlElement("Flag")] public Int32 Flag;
        [XmlElement("ProcessID")] public string ProcessID;
        [XmlElement("GlobalError")] public Int32 GlobalError;
        [XmlElement("GlobalStatus")] public Definitions.GlobalStatus GlobalStatus = Definitions.GlobalStatus.IDLE;
        [XmlElement("MirrorProgress")] public Int32 MirrorProgress;
        [XmlElement("MirrorFile")] public string MirrorFile;

        /// <summary>
        /// Each job string is written as its own repeated Joblist element under the root, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("Joblist")]
        public List<string> StatusJoblist;

        [XmlIgnore]
        private List<XMLStatusModule> pStatusList;
        /// <summary>
        /// Each module status is likewise flattened into repeated StatusModule elements.
        /// </summary>
        [XmlElement("StatusModule")]
        public List<XMLStatusModule> StatusList
        {
            get { return pStatusList; }
            set { pStatusList = value; }
        }

        public XMLStatus()
        {
            StatusList = new List<XMLStatusModule>();
            ProcessID = "";
            MirrorFile = "";
            MirrorProgress = 0;
            GlobalStatus = Definitions.GlobalStatus.IDLE;
            StatusJoblist = new List<string>();
            GlobalError = 0;
        }
    }
}
