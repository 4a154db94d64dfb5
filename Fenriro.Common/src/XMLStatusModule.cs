/*
 * Carries the state of one module inside a status report: its status and pending status, error
 * details, change count, progress counters, remaining time and its own option list. The
 * constructor sets starting values for most members, while CheckPending and PreviousSnapshotTime
 * keep their type defaults of false and DateTime.MinValue.
 */
using System.Collections.Generic;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using System;

namespace Fenriro.Common
{
    [Serializable()]
    [XmlRoot("StatusModule")]
    public class XMLStatusModule
    {
        [XmlElement("Status")] public Definitions.Status Status;
        [XmlElement("PendingStatus")] public Definitions.PendingStatus PendingStatus;
        [XmlElement("ErrNo")] public Int32 ErrNo;
        [XmlElement("ErrorTime")] public DateTime ErrorTime;
        [XmlElement("ErrorStringPrivate")] public String ErrorStringPrivate;
        [XmlElement("ErrorStringPublic")] public String ErrorStringPublic;
        [XmlElement("ModuleName")] public string ModuleName;
        [XmlElement("ChangeCount")] public Int32 ChangeCount;
        [XmlElement("PreviousSnapshotTime")] public DateTime PreviousSnapshotTime;

        [XmlElement("CheckPending")]
        public bool CheckPending;
        [XmlElement("RemainingMinutes")]
        public Int32 RemainingMinutes;

        /// <summary>
        /// The constructor creates exactly two entries; with XmlElement on an array, each entry is
        /// written as a separate Progress element.
        /// </summary>
        [XmlElement("Progress")]        // used for : [0] number of files processed,[1] number of files to process
        public long[] Progress;

        [XmlElement("WritingFile")]
        public string WritingFile;

        [XmlElement("LastSnapshotWasSuccess")]
        public bool LastSnapshotWasSuccess;

        [XmlElement("LastSnapshotInList")]
        public DateTime LastSnapshotInList;

        [XmlIgnore]
        private List<XMLOption> pOptionList;
        /// <summary>
        /// Options are written as repeated OptionList elements inside this module's element.
        /// </summary>
        [XmlElement("OptionList")]
        public List<XMLOption> OptionList
        {
            get { return pOptionList; }
            set { pOptionList = value; }
        }

        public XMLStatusModule()
        {
            Status = Definitions.Status.NULL;
            PendingStatus = Definitions.PendingStatus.NONE;
            ModuleName = "";
            ErrNo = 0;
            ErrorTime = DateTime.MinValue;
            ErrorStringPublic = "";
            ErrorStringPrivate = "";
            ChangeCount = 0;
            Progress = new long[2];
            Progress[0] = 0;
            Progress[1] = 0;
            // Starts at -1, a value distinct from any count of zero or more minutes.
            RemainingMinutes = -1;
            WritingFile = "";
            OptionList = new List<XMLOption>();
            LastSnapshotWasSuccess = false;
            LastSnapshotInList = DateTime.MinValue;
        }
    }
}
