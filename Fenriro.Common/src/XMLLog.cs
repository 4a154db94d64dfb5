/*
 * Defines a change log: XMLLog holds a snapshot time and a list of XMLLogEntry records, each with
 * a change type string, file name, rename value, size and time. AddLogEntry builds an entry from
 * its arguments and appends it. Times go through string fields converted with the fixed pattern
 * "yyyy-MM-dd HH-mm-ss". XMLLogEntry compares by time so that a sorted list of entries runs newest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;



namespace Fenriro.Common
{
    /// <summary>
    /// Each entry can be sorted through IComparable, and its ModuleName is kept in memory only.
    /// </summary>
    [Serializable]
    [XmlRoot("FenriroChangeLogEntry")]
    public class XMLLogEntry : IComparable
    {
        /// <summary>
        /// OperationType
        /// </summary>
        [XmlElement("ChangeType")]
        public string ChangeType;
        /// <summary>
        /// FileName
        /// </summary>
        [XmlElement("FileName")]
        public string FileName;
        /// <summary>
        /// Renamed
        /// </summary>
        [XmlElement("Renamed")]
        public string Renamed;
        /// <summary>
        /// FileSize
        /// </summary>
        [XmlElement("FileSize")]
        public long FileSize;
        /// <summary>
        /// DateTime as a string to enable serialization
        /// </summary>
        [XmlElement("DateTime")]
        public string dateTime;
        /// <summary>
        /// DateTime
        /// </summary>
        [XmlIgnore]
        public DateTime DateTime
        {
            // Tries the fixed pattern, then a current-culture parse that rewrites dateTime in the
            // fixed pattern. An empty, null or unparseable value reads as DateTime.MinValue.
            get
            {
                try
                {
                    DateTime d;
                    if (this.dateTime != "" && DateTime.TryParseExact(this.dateTime, "yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out d))
                    {
                        return d;
                    }
                    else if (this.dateTime != "" && DateTime.TryParse(this.dateTime, out d))
                    {
                        this.dateTime = d.ToString("yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"));
                        return d;
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            // Only whole seconds are kept. Two times within the same second therefore become equal
            // once they have been stored.
            set
            {
                try
                {
                    this.dateTime = value.ToString("yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"));
                }
                catch
                {
                    this.dateTime = "";
                }
            }
        }
        /// <summary>
        /// Marked XmlIgnore, so the module name is not written. After deserialization it is the
        /// empty default, whatever it held before.
        /// </summary>
        [XmlIgnore]
        public string moduleName = "";

        [XmlIgnore]
        public string ModuleName
        {
            get { return this.moduleName; }
            set { moduleName = value; }
        }

        /// <summary>
        /// Empty strings, a zero size and the MinValue time are the defaults that elements missing
        /// from the XML leave in place.
        /// </summary>
        public XMLLogEntry()
        {
            this.ChangeType = "";
            this.FileSize = 0;
            this.FileName = "";
            this.Renamed = "";
            this.DateTime = DateTime.MinValue;
        }

        #region IComparable Members

        /// <summary>
        /// The comparison is reversed, comparing the other entry's time with this one's, so sorting
        /// orders entries newest first. For example, if this entry is older, other.DateTime is
        /// later and the result is positive, which places this entry after the other. Both times
        /// are parsed from whole-second strings, so entries stamped within the same second compare
        /// as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            XMLLogEntry other; 
            int result;
            try
            {
                other = (XMLLogEntry)obj;
                result = other.DateTime.CompareTo(this.DateTime);
            }
            catch
            {
                // A null argument, which throws on the DateTime access, or an object that is not
                // an XMLLogEntry, which throws on the cast, compares as equal instead of raising
                // an error.
                result = 0;
            }

            return result;
        }
        #endregion
    }

    /// <summary>
    /// Root of the change log, holding the snapshot time and the entries.
    /// </summary>
    [Serializable]
    [XmlRoot("FenriroChangeLog")]
    public class XMLLog
    {

        /// <summary>
        /// SnapshotTime as a string to enable serialization
        /// </summary>
        [XmlElement("SnapshotTime")]
        public string snapshotTime;
        /// <summary>
        /// SnapshotTime
        /// </summary>
        [XmlIgnore]
        public DateTime SnapshotTime
        {
            // With the fixed pattern, an unset snapshotTime stays null and reads as
            // DateTime.MinValue. Because the constructor does not set it, a new log serializes
            // without a SnapshotTime element until the property is assigned.
            get
            {
                try
                {
                    DateTime d;
                    if (this.snapshotTime != "" && DateTime.TryParseExact(this.snapshotTime, "yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out d))
                    {
                        return d;
                    }
                    else if (this.snapshotTime != "" && DateTime.TryParse(this.snapshotTime, out d))
                    {
                        this.snapshotTime = d.ToString("yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"));
                        return d;
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            set
            {
                try
                {
                    this.snapshotTime = value.ToString("yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"));
                }
                catch
                {
                    this.snapshotTime = "";
                }
            }
        }
        /// <summary>
        /// Each entry is written as a repeated LogEntries element directly under the root, and the
        /// entry's own XmlRoot name is not used there.
        /// </summary>
        [XmlIgnore]
        private List<XMLLogEntry> pLogEntries;
        /// <summary>
        /// LogEntries
        /// </summary>
        [XmlElement("LogEntries")]
        public List<XMLLogEntry> LogEntries
        {
            get { return this.pLogEntries; }
            set { this.pLogEntries = value; }
        }

        /// <summary>
        /// The new entry's ModuleName stays empty, because this method has no parameter for it. Its
        /// time is reduced to whole seconds when stored.
        /// </summary>
        public void AddLogEntry(string _ChangeType, string _FileName, string _Renamed, long _FileSize, DateTime _DateTime)
        {
            XMLLogEntry LogEntry = new XMLLogEntry();
            LogEntry.ChangeType = _ChangeType;
            LogEntry.FileName = _FileName;
            LogEntry.Renamed = _Renamed;
            LogEntry.FileSize = _FileSize;
            LogEntry.DateTime = _DateTime;
            this.LogEntries.Add(LogEntry);
        }

        /// <summary>
        /// Only the entry list is created, which AddLogEntry needs in order to append. SnapshotTime
        /// is left unset.
        /// </summary>
        public XMLLog()
        {
            LogEntries = new List<XMLLogEntry>();
        }
    }
}
