/*
 * Collects the errors of one snapshot run for XML output, along with the run's time, a result
 * value and an ErrNo number. AddSS is the shortcut that builds each XMLError with the current
 * local time and appends it to SnapshotErrors. The snapshot time uses the same fixed-pattern
 * string conversion as the other record classes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    [Serializable]
    [XmlRoot("FenriroErrors")]
    public class XMLErrors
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
            // Reads the fixed pattern first, then a current-culture parse that rewrites
            // snapshotTime in the fixed pattern. Otherwise it returns DateTime.MinValue.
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
        /// SnapshotResult
        /// </summary>
        [XmlElement("SnapshotResult")]
        public Definitions.OperationResults SnapshotResult;

        /// <summary>
        /// ErrNo
        /// </summary>
        [XmlElement("ErrNo")]
        public int ErrNo;

        [XmlIgnore]
        private List<XMLError> pSnapshotErrors;
        /// <summary>
        /// With [XmlElement] on a list, each error is written as its own SnapshotErrors element
        /// directly under the root, without a wrapping element.
        /// </summary>
        [XmlElement("SnapshotErrors")]
        public List<XMLError> SnapshotErrors
        {
            get { return this.pSnapshotErrors; }
            set { this.pSnapshotErrors = value; }
        }

        /// <summary>
        /// The starting state is MinValue time, the NULL result, ErrNo zero and an empty error
        /// list. AddSS can append only because the list exists.
        /// </summary>
        public XMLErrors()
        {
            this.SnapshotTime = DateTime.MinValue;
            this.SnapshotResult = Definitions.OperationResults.NULL;

            this.ErrNo = 0;

            this.SnapshotErrors = new List<XMLError>();
        }

        /// <summary>
        /// Reorders its arguments for the XMLError constructor. Text becomes Description, and Fatal
        /// moves to the second position. The timestamp is DateTime.Now, and once formatted it keeps
        /// only whole seconds. ErrNo and SnapshotResult are left unchanged, so callers must keep
        /// them current themselves.
        /// </summary>
        public void AddSS(bool IsSkippedFile, string Path, string SourcePath, int ErrorCode, string Text, string ExceptionDetail, bool Fatal)
        {
            this.SnapshotErrors.Add(new XMLError(IsSkippedFile, Fatal, ErrorCode, Path, SourcePath, Text, ExceptionDetail, DateTime.Now));
        }
    }

}
