/*
 * Records the outcome of one snapshot run for XmlSerializer under a FenriroResults root, with
 * result codes, size and change counters, flags and a label. The snapshot and postponement times
 * are kept as strings in a fixed "yyyy-MM-dd HH-mm-ss" layout and exposed through DateTime
 * properties that parse them on each read, and the duration is a TimeSpan with a string twin for
 * XML. A SerializationInfo constructor and GetObjectData carry all persisted fields under matching
 * names, leaving out the module name. CompareTo orders results by snapshot time.
 */
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Globalization;
using System.Runtime.Serialization;


namespace Fenriro.Common
{
    [Serializable()]
    [XmlRoot("FenriroResults")]
    public class XMLResults:IComparable<XMLResults>
    {
        /// <summary>
        /// This string is what XML stores; SnapshotTime reads and writes it.
        /// </summary>
        [XmlElement("SnapshotTime")] public string snapshotTime = "";
        [XmlIgnore]
        public DateTime SnapshotTime
        {
            get
            {
                DateTime dt;
                try
                {
                    // The fixed layout, with hyphens in the time part, is tried first under en-US.
                    // If that fails, a looser TryParse under the current culture accepts other
                    // forms and, on success, rewrites the backing string into the fixed layout, so
                    // merely reading the property can change what is later saved. Empty or
                    // unparseable text gives DateTime.MinValue.
                    if (snapshotTime != "" && DateTime.TryParseExact(snapshotTime, "yyyy-MM-dd HH-mm-ss", new CultureInfo("en-US"), DateTimeStyles.None, out dt)) { return dt; }
                    else if (snapshotTime != "" && DateTime.TryParse(snapshotTime, out dt))
                    {
                        snapshotTime = dt.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
                        return dt;
                    }
                    else return DateTime.MinValue;
                }
                catch { return DateTime.MinValue; }
            }
            set
            {
                try
                {
                    // The layout keeps whole seconds only, so milliseconds are dropped and two
                    // times within the same second read back equal and compare as 0 in CompareTo.
                    snapshotTime = value.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
                }
                catch { snapshotTime = ""; }

            }
        }
        /// <summary>
        /// Not written to XML directly; XmlDuration stands in for it.
        /// </summary>
        [XmlIgnore]
        public TimeSpan SnapshotDuration;
        [XmlElement("SnapshotDuration")]
        public string XmlDuration
        {
            // TimeSpan.ToString gives the constant form, e.g. 00:01:30 for 90 seconds, which
            // TimeSpan.Parse reads back. Parse throws on null or malformed text, so a bad
            // SnapshotDuration element makes deserialization fail instead of defaulting.
            get { return SnapshotDuration.ToString(); }
            set { SnapshotDuration = TimeSpan.Parse(value); }
        }
        [XmlElement("VSSResult")] public Definitions.VSSResult VSSResult;
        [XmlElement("SnapshotResult")] public Definitions.OperationResults SnapshotResult;
        [XmlElement("ErrNo")] public Int32 ErrNo;
        [XmlElement("ChangeInLatest")] public Int64 ChangeInLatest;
        [XmlElement("SizeOfLatest")] public Int64 SizeOfLatest;
        [XmlElement("ChangeInHistory")] public Int64 ChangeInHistory;
        [XmlElement("SizeOfHistory")] public Int64 SizeOfHistory;

        [XmlElement("GenericCounter")] public Int32 GenericCounter;

        [XmlElement("FileCount")] public Int64 FileCount;
        [XmlElement("TotalChanges")] public Int32 TotalChanges;

        [XmlElement("TotalTreeViewOperations")] public Int32 TotalTreeViewOperations;
        [XmlElement("TotalErrors")] public Int32 TotalErrors;

        [XmlElement("Deleted")] public bool Deleted;
        [XmlElement("Maintained")] public bool Maintained;
        
        [XmlElement("ManualSizeMaintained")]public bool ManualSizeMaintained;
        [XmlElement("HistorySizeMaintained")]public bool HistorySizeMaintained;
        [XmlElement("FirstBackup")]public bool FirstBackup;
        [XmlElement("TreeViewChanged")]public bool TreeViewChanged;
        /// <summary>
        /// Neither the XML path nor GetObjectData stores this, so a deserialized result has an
        /// empty module name until one is assigned.
        /// </summary>
        [XmlIgnore]
        public string moduleName = "";

        [XmlElement("ManualBackup")]public bool ManualBackup;
        /// <summary>
        /// Stored in the same text layout as snapshotTime, and PostponedFrom parses and normalizes
        /// it the same way; an empty string reads as MinValue.
        /// </summary>
        [XmlElement("PostponedFrom")] public string postponedFrom = "";
        [XmlIgnore]
        public DateTime PostponedFrom
        {
            get
            {
                DateTime dt;
                try
                {
                    if (postponedFrom != "" && DateTime.TryParseExact(postponedFrom, "yyyy-MM-dd HH-mm-ss", new CultureInfo("en-US"), DateTimeStyles.None, out dt)) { return dt; }
                    else if (postponedFrom != "" && DateTime.TryParse(postponedFrom, out dt))
                    {
                        postponedFrom = dt.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
                        return dt;
                    }
                    else return DateTime.MinValue;
                }
                catch { return DateTime.MinValue; }
            }
            set
            {
                try
                {
                    postponedFrom = value.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
                }
                catch { postponedFrom = ""; }

            }
        }
        [XmlIgnore]
        public string ModuleName  //This property changed to XmlIgnore, because when devices are renamed the results of previous snapshots were not found
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        [XmlElement("Label")] public string Label;

        public XMLResults()
        {
            // Both time setters run here, so the backing strings hold the formatted minimum date
            // rather than being empty, and the getters parse that back to MinValue. SnapshotResult
            // starts at NULL and VSSResult at NONE.
            SnapshotTime = DateTime.MinValue;
            SnapshotDuration = new TimeSpan(0);
            VSSResult = Definitions.VSSResult.NONE;
            SnapshotResult = Definitions.OperationResults.NULL;
            ErrNo = 0;
            FileCount = 0;
            ChangeInLatest = 0;
            SizeOfLatest = 0;
            SizeOfHistory = 0;
            GenericCounter = 0;
            FirstBackup = false;
            TreeViewChanged = false;
            Deleted = false;
            Maintained = false;
            HistorySizeMaintained = false;
            ManualSizeMaintained = false;
            ChangeInHistory = 0;
            TotalChanges = 0;
            TotalTreeViewOperations = 0;
            TotalErrors = 0;
            Label = "";
            ManualBackup = false;
            PostponedFrom = DateTime.MinValue;
        }

        public XMLResults(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // The time strings are taken raw without parsing, while XmlDuration goes through its
            // setter and so through TimeSpan.Parse. GetValue throws if any key written by
            // GetObjectData is missing.
            snapshotTime = (string)info.GetValue("snapshotTime", typeof(String));
            XmlDuration = (string)info.GetValue("XmlDuration", typeof(String));
            VSSResult = (Definitions.VSSResult)info.GetValue("VSSResult", typeof(Definitions.VSSResult));
            SnapshotResult = (Definitions.OperationResults)info.GetValue("SnapshotResult", typeof(Definitions.OperationResults));
            ErrNo = (Int32)info.GetValue("ErrNo", typeof(Int32));
            ChangeInLatest = (Int64)info.GetValue("ChangeInLatest", typeof(Int64));
            SizeOfLatest = (Int64)info.GetValue("SizeOfLatest", typeof(Int64));
            ChangeInHistory = (Int64)info.GetValue("ChangeInHistory", typeof(Int64));
            SizeOfHistory = (Int64)info.GetValue("SizeOfHistory", typeof(Int64));
            GenericCounter = (Int32)info.GetValue("GenericCounter", typeof(Int32));
            FileCount = (Int64)info.GetValue("FileCount", typeof(Int64));
            TotalChanges = (Int32)info.GetValue("TotalChanges", typeof(Int32));
            TotalTreeViewOperations = (Int32)info.GetValue("TotalTreeViewOperations", typeof(Int32));
            TotalErrors = (Int32)info.GetValue("TotalErrors", typeof(Int32));
            Deleted = (bool)info.GetValue("Deleted", typeof(bool));
            Maintained = (bool)info.GetValue("Maintained", typeof(bool));
            ManualSizeMaintained = (bool)info.GetValue("ManualSizeMaintained", typeof(bool));
            HistorySizeMaintained = (bool)info.GetValue("HistorySizeMaintained", typeof(bool));
            FirstBackup = (bool)info.GetValue("FirstBackup", typeof(bool));
            TreeViewChanged = (bool)info.GetValue("TreeViewChanged", typeof(bool));            
            ManualBackup = (bool)info.GetValue("ManualBackup", typeof(bool));
            this.postponedFrom = (string)info.GetValue("postponedFrom", typeof(String));
            this.Label = (string)info.GetValue("Label", typeof(String));
        }
        /// <summary>
        /// Serialization feature
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Writes 23 values under the names the constructor above reads, with both times kept
            // as their strings and the duration as TimeSpan text.
            info.AddValue("snapshotTime", snapshotTime, typeof(String));
            info.AddValue("XmlDuration", XmlDuration, typeof(String));
            info.AddValue("VSSResult", VSSResult, typeof(Definitions.VSSResult));
            info.AddValue("SnapshotResult", SnapshotResult, typeof(Definitions.OperationResults));
            info.AddValue("ErrNo", ErrNo, typeof(Int32));
            info.AddValue("ChangeInLatest", ChangeInLatest, typeof(Int64));
            info.AddValue("SizeOfLatest", SizeOfLatest, typeof(Int64));
            info.AddValue("ChangeInHistory", ChangeInHistory, typeof(Int64));
            info.AddValue("SizeOfHistory", SizeOfHistory, typeof(Int64));
            info.AddValue("GenericCounter", GenericCounter, typeof(Int32));
            info.AddValue("FileCount", FileCount, typeof(Int64));
            info.AddValue("TotalChanges", TotalChanges, typeof(Int32));
            info.AddValue("TotalTreeViewOperations", TotalTreeViewOperations, typeof(Int32));
            info.AddValue("TotalErrors", TotalErrors, typeof(Int32));
            info.AddValue("Deleted", Deleted, typeof(bool));
            info.AddValue("Maintained", Maintained, typeof(bool));
            info.AddValue("ManualSizeMaintained", ManualSizeMaintained, typeof(bool));
            info.AddValue("HistorySizeMaintained", HistorySizeMaintained, typeof(bool));
            info.AddValue("FirstBackup", FirstBackup, typeof(bool));
            info.AddValue("TreeViewChanged", TreeViewChanged, typeof(bool));
            info.AddValue("ManualBackup", ManualBackup, typeof(bool));
            info.AddValue("postponedFrom", postponedFrom, typeof(String));
            info.AddValue("Label", Label, typeof(String));
        }

        /// <summary>
        /// Tell if a snapshot result is before or after another
        /// </summary>
        public int CompareTo(XMLResults other)
        {
            // Each comparison parses both time strings and may normalize them. Empty or unreadable
            // times count as MinValue and sort first in ascending order; other must be non-null.
            if (this.SnapshotTime > other.SnapshotTime) return 1;
            if (this.SnapshotTime < other.SnapshotTime) return -1;
            return 0;
        }
    }
}
