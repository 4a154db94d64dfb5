/*
 * Holds one consistency record: a change type, the current and old file names, a list of exception
 * strings and the time of the earlier snapshot. The time is stored in XML through the public
 * string field previousSnapshotTime. The PreviousSnapshotTime property converts between that
 * string and a DateTime using the pattern "yyyy-MM-dd HH-mm-ss", so the text in the file does not
 * depend on the machine's culture.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    [Serializable]
    [XmlRoot("ConsistencyEntry")]
    public class XMLConsistencyEntry
    {
        /// <summary>
        /// OperationType
        /// </summary>
        [XmlElement("ChangeType")]
        public Definitions.ConsistencyTrace ChangeType;
        /// <summary>
        /// FileName
        /// </summary>
        [XmlElement("FileName")]
        public string FileName;
        /// <summary>
        /// OldFileName
        /// </summary>
        [XmlElement("OldFileName")]
        public string OldFileName;
        /// <summary>
        /// PreviousSnapshotTime as a string to enable serialization
        /// </summary>
        [XmlElement("PreviousSnapshotTime")]
        public string previousSnapshotTime;
        /// <summary>
        /// PreviousSnapshotTime
        /// </summary>
        [XmlIgnore]
        public DateTime PreviousSnapshotTime
        {
            // The getter first tries the fixed pattern. If that fails, it falls back to a general
            // parse in the current culture. Anything still unparsed, including an empty or null
            // string, reads as DateTime.MinValue.
            get
            {
                try
                {
                    DateTime d;
                    if (this.previousSnapshotTime != "" && DateTime.TryParseExact(this.previousSnapshotTime, "yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out d))
                    {
                        return d;
                    }
                    else if (this.previousSnapshotTime != "" && DateTime.TryParse(this.previousSnapshotTime, out d))
                    {
                        // A value accepted only by the general parse is rewritten in the fixed
                        // pattern, so reading the property can change what is serialized next.
                        this.previousSnapshotTime = d.ToString("yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"));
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
            // The pattern keeps whole seconds only. Milliseconds and the DateTime kind are lost
            // after a set followed by a get.
            set
            {
                try
                {
                    this.previousSnapshotTime = value.ToString("yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"));
                }
                catch
                {
                    this.previousSnapshotTime = "";
                }
            }
        }
        /// <summary>
        /// Exceptions
        /// </summary>
        [XmlElement("Exceptions")]
        public List<string> Exceptions;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. The empty list gives deserialized
        /// Exceptions elements somewhere to be appended.
        /// </summary>
        public XMLConsistencyEntry()
        {
            this.Exceptions = new List<string>();
        }

        public XMLConsistencyEntry(Definitions.ConsistencyTrace _ChangeType, string _FileName, string _OldFileName, List<string> _Exceptions, DateTime _PreviousSnapshotTime)
        {
            this.ChangeType = _ChangeType;
            this.FileName = _FileName;
            this.OldFileName = _OldFileName;
            this.Exceptions = new List<string>();
            // Exceptions ends up holding the caller's own list, so later changes made through
            // either reference are shared. A null argument leaves it null.
            this.Exceptions = _Exceptions;
            this.PreviousSnapshotTime = _PreviousSnapshotTime;
        }
    }
}
