/*
 * Describes one error for XML output: whether the file was skipped, whether the error was fatal, a
 * numeric code, two paths, a description, exception text and the time it happened. Each value sits
 * behind a property naming its XML element. The time goes through the string field timeOfError,
 * which the TimeOfError property converts using the fixed pattern "yyyy-MM-dd HH-mm-ss".
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    /// <summary>
    /// Error record written as a FenriroError element; string fields start empty in the
    /// parameterless constructor, so a deserialized record with missing elements still has no null
    /// strings.
    /// </summary>
    [Serializable]
    [XmlRoot("FenriroError")]
    public class XMLError
    {
        [XmlIgnore]
        private bool isSkippedFile;
        [XmlElement("IsSkippedFile")]
        public bool IsSkippedFile
        {
            get { return this.isSkippedFile; }
            set { this.isSkippedFile = value; }
        }

        [XmlIgnore]
        private bool isFatal;
        [XmlElement("IsFatal")]
        public bool IsFatal
        {
            get { return this.isFatal; }
            set { this.isFatal=value; }
        }

        [XmlIgnore]
        private int errorCode;
        [XmlElement("ErrorCode")]
        public int ErrorCode
        {
            get { return this.errorCode; }
            set { this.errorCode = value; }
        }

        [XmlIgnore]
        private string path;
        [XmlElement("Path")]
        public string Path
        {
            get { return this.path; }
            set { this.path = value; }
        }

        [XmlIgnore]
        private string description;
        [XmlElement("Description")]
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        [XmlIgnore]
        private string exceptionDetail;
        /// <summary>
        /// The XML element for ExceptionDetail is named Exception, not ExceptionDetail. Files read
        /// or written elsewhere must use that name.
        /// </summary>
        [XmlElement("Exception")]
        public string ExceptionDetail
        {
            get { return this.exceptionDetail; }
            set { this.exceptionDetail = value; }
        }

        [XmlElement("TimeOfError")]
        public string timeOfError;
        [XmlIgnore]
        public DateTime TimeOfError
        {
            // Tries the fixed pattern first. On failure it falls back to a current-culture parse,
            // which also rewrites timeOfError in the fixed pattern. An empty, null or unparseable
            // string gives DateTime.MinValue.
            get
            {
                try
                {
                    DateTime d;
                    if (this.timeOfError != "" && DateTime.TryParseExact(this.timeOfError, "yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out d))
                    {
                        return d;
                    }
                    else if (this.timeOfError != "" && DateTime.TryParse(this.timeOfError, out d))
                    {
                        this.timeOfError = d.ToString("yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"));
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
            // Only whole seconds are kept, so sub-second precision and the DateTime kind are
            // dropped. If formatting throws, the empty string that results reads back as
            // DateTime.MinValue.
            set
            {
                try
                {
                    this.timeOfError = value.ToString("yyyy-MM-dd HH-mm-ss", new System.Globalization.CultureInfo("en-US"));
                }
                catch
                {
                    this.timeOfError = "";
                }
            }
        }

        [XmlIgnore]
        private string sourcePath;
        [XmlElement("SourcePath")]
        public string SourcePath
        {
            get { return this.sourcePath; }
            set { this.sourcePath = value; }
        }

        /// <summary>
        /// TimeOfError is set to MinValue through the property, so timeOfError holds that value's
        /// formatted text and not an empty string.
        /// </summary>
        public XMLError()
        {
            this.IsSkippedFile = false;
            this.IsFatal = false;
            this.ErrorCode = 0;
            this.Description = "";
            this.ExceptionDetail = "";
            this.Path = "";
            this.TimeOfError = DateTime.MinValue;
            this.SourcePath = "";
        }

        /// <summary>
        /// Arguments are stored as given, with no empty-string defaults, so null strings stay null.
        /// The order is Path before SourcePath, then Description before ExceptionDetail. Callers
        /// such as AddSS in XMLErrors depend on that order.
        /// </summary>
        public XMLError(bool IsSkippedFile, bool IsFatal, int ErrorCode, string Path, string SourcePath, string Description, string ExceptionDetail, DateTime TimeOfError)
        {
            this.IsSkippedFile = IsSkippedFile;
            this.IsFatal = IsFatal;
            this.ErrorCode = ErrorCode;
            this.Path = Path;
            this.SourcePath = SourcePath;
            this.Description = Description;
            this.ExceptionDetail = ExceptionDetail;
            this.TimeOfError = TimeOfError;
        }
    }
}
