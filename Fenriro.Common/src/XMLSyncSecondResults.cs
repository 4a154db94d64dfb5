/*
 * Records one synchronization run's time, duration, result and error count for XmlSerializer, and
 * XMLSyncCollection groups such records under a SyncCollection root. SyncTime keeps its value as a
 * fixed-layout string and parses it on each read, and CompareTo orders records by that time. A new
 * record starts with result ERROR and zero errors until it is filled in.
 */
using System.Collections.Generic;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Globalization;


namespace Fenriro.Common
{
    [Serializable()]
    [XmlRoot("SyncSecondResults")]
    public class XMLSyncSecondResults : IComparable<XMLSyncSecondResults>
    {
        [XmlElement("SyncTime")] public string syncTime = "";
        [XmlIgnore]
        public DateTime SyncTime
        {
            get
            {
                DateTime dt;
                try
                {
                    // The fixed "yyyy-MM-dd HH-mm-ss" layout is tried first; text only the looser
                    // TryParse accepts is rewritten into that layout when read. Unlike the
                    // snapshot results, both the normalized string and the setter use en-US
                    // formatting rather than the invariant culture.
                    if (syncTime != "" && DateTime.TryParseExact(syncTime, "yyyy-MM-dd HH-mm-ss", new CultureInfo("en-US"), DateTimeStyles.None, out dt)) { return dt; }
                    else if (syncTime != "" && DateTime.TryParse(syncTime, out dt))
                    {
                        syncTime = dt.ToString("yyyy-MM-dd HH-mm-ss", new CultureInfo("en-US"));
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
                    // Only whole seconds are kept, so milliseconds are lost on the way to the
                    // string.
                    syncTime = value.ToString("yyyy-MM-dd HH-mm-ss", new CultureInfo("en-US"));
                }
                catch { syncTime = ""; }
            }
        }

        [XmlIgnore]
        public TimeSpan SyncDuration;
        [XmlElement("SyncDuration")]
        public string XmlDuration
        {
            // TimeSpan text such as 00:01:30 for 90 seconds; Parse throws on malformed input,
            // failing deserialization.
            get { return SyncDuration.ToString(); }
            set { SyncDuration = TimeSpan.Parse(value); }
        }

        [XmlElement("SyncResult")] public Definitions.OperationResults SyncResult;

        /// <summary>
        /// Serialized through this property, while the private backing field is marked to be
        /// ignored.
        /// </summary>
        [XmlElement("ErrorCount")]
        public Int32 ErrorCount
        {
            get { return this.errorCount; }
            set { this.errorCount = value; }
        }
        [XmlIgnore]
        private Int32 errorCount = 0;

        public XMLSyncSecondResults()
        {
            SyncTime = DateTime.MinValue;
            SyncDuration = new TimeSpan(0);
            SyncResult = Definitions.OperationResults.ERROR;
            this.ErrorCount = 0;
        }

        /// <summary>
        /// Orders by SyncTime to whole seconds; unreadable times count as MinValue and sort first,
        /// and other must be non-null.
        /// </summary>
        public int CompareTo(XMLSyncSecondResults other)
        {
            if (this.SyncTime > other.SyncTime) return 1;
            if (this.SyncTime < other.SyncTime) return -1;
            return 0;
        }
    }

    [Serializable()]
    [XmlRoot("SyncCollection")]
    public class XMLSyncCollection
    {
        /// <summary>
        /// Access to List of resutls
        /// </summary>
        [XmlIgnore]
        private List<XMLSyncSecondResults> pResultsCollection;
        /// <summary>
        /// Each result becomes a repeated ResultsList element directly under the root.
        /// </summary>
        [XmlElement("ResultsList")]
        public List<XMLSyncSecondResults> ResultsList
        {
            get { return pResultsCollection; }
            set { pResultsCollection = value; }
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public XMLSyncCollection()
        {
            // The list exists from construction, so callers can add results straight away.
            ResultsList = new List<XMLSyncSecondResults>();
            
        }
    }

}
