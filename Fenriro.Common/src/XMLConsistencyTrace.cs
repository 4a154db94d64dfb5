/*
 * Groups the consistency entries recorded for one snapshot under a single root element, together
 * with that snapshot's time. The time goes through the string field snapshotTime, using the same
 * fixed "yyyy-MM-dd HH-mm-ss" conversion as the entry's previous-snapshot time. Entries live in
 * one list that callers reach through ConsEntries.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    [Serializable]
    [XmlRoot("ConsistencyTrace")]
    public class XMLConsistencyTrace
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
            // Parses the fixed pattern first, then falls back to a current-culture parse, which
            // also rewrites snapshotTime in the fixed pattern. An empty, null or unreadable value
            // reads as DateTime.MinValue.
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
        /// ConsEntries
        /// </summary>
        [XmlIgnore]
        private List<XMLConsistencyEntry> pConsEntries;
        /// <summary>
        /// Consistency Entries
        /// </summary>
        [XmlElement("XMLConsistencyEntry")]
        public List<XMLConsistencyEntry> ConsEntries
        {
            // The getter hands out the list itself, so entries added through it are serialized.
            // Because of [XmlElement], each entry is written as a repeated XMLConsistencyEntry
            // element directly under the root, and the entry class's own XmlRoot name is not used
            // there.
            get { return this.pConsEntries; }
            set { this.pConsEntries = value; }
        }

        /// <summary>
        /// Setting MinValue stores its formatted text rather than an empty string, so a fresh trace
        /// still serializes a SnapshotTime element.
        /// </summary>
        public XMLConsistencyTrace()
        {
            this.SnapshotTime = DateTime.MinValue;
            this.ConsEntries = new List<XMLConsistencyEntry>();
        }
    }
}
