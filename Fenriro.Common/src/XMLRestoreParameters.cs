/*
 * Holds string and boolean settings behind plain properties, each backed by a private field, for
 * saving through XmlSerializer or through a GetObjectData and SerializationInfo constructor pair.
 * The snapshot time is kept only as text in the fixed yyyy-MM-dd HH-mm-ss pattern.
 * SnapshotTimeText exposes that raw text as the SnapshotTime XML element, while the XML-ignored
 * DateTime property parses and formats it. Reading SnapshotTime can rewrite the stored text, so a
 * later save writes the normalized form.
 */
using System;
using System.Security.Cryptography;
using System.Security;
using System.Globalization;
using Microsoft.Win32;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;

using System.Xml.Serialization;

namespace Fenriro.Common
{
    [XmlRootAttribute("RestoreParameters")]
    [Serializable()]
    public class XMLRestoreParameters
    {
        [XmlIgnore]
        private string sourcePath;

        [XmlIgnore]
        private string latestPath;

        [XmlIgnore]
        private string restorePath;

        [XmlIgnore]
        private string snapshotTime;

        /// <summary>
        /// Raw text passes through unchanged in both directions, so XML deserialization stores
        /// whatever the document holds and parsing waits until SnapshotTime is read.
        /// </summary>
        [XmlElement("SnapshotTime")]
        public string SnapshotTimeText
        {
            get { return snapshotTime; }
            set { snapshotTime = value; }
        }

        [XmlIgnore]
        private bool overWrite;

        [XmlIgnore]
        private bool cleanRestore;

        [XmlIgnore]
        private bool isFile;

        [XmlIgnore]
        private bool sendByEmail;
        [XmlIgnore]
        private string recipients;

        [XmlIgnore]
        private string subject;
        [XmlIgnore]
        private string message;

        [XmlElement("SourcePath")]
        public string SourcePath
        {
            get { return sourcePath; }
            set { sourcePath = value; }
        }

        [XmlElement("LatestPath")]
        public string LatestPath
        {
            get { return latestPath; }
            set { latestPath = value; }
        }

        [XmlElement("RestorePath")]
        public string RestorePath
        {
            get { return restorePath; }
            set { restorePath = value; }
        }

        /// <summary>
        /// Kept out of XML so the value is written once, through SnapshotTimeText; both properties
        /// share the snapshotTime field.
        /// </summary>
        [XmlIgnore]
        public DateTime SnapshotTime
        {
            get
            {
                try
                {
                    DateTime time;
                    // The exact pattern with en-US culture is tried first, so the stored format
                    // round-trips whatever the machine's culture. An empty string falls straight
                    // through to MinValue, and a null string fails both parses without throwing.
                    if (snapshotTime != "" && DateTime.TryParseExact(snapshotTime, "yyyy-MM-dd HH-mm-ss", new CultureInfo("en-US"), DateTimeStyles.None, out time))
                    {
                        return time;
                    }
                    else if (snapshotTime != "" && DateTime.TryParse(snapshotTime, out time))
                    {
                        // legacy date
                        snapshotTime = time.ToString("yyyy-MM-dd HH-mm-ss", new CultureInfo("en-US"));
                        // After the rewrite the field holds the exact pattern, so later reads take
                        // the first branch. Fractional seconds are dropped from the stored text
                        // but kept in the returned value.
                        return time;
                    }
                    else
                    {
                        // Empty, null or unparseable text yields DateTime.MinValue, as does any
                        // exception caught below. Callers cannot tell any of these apart from a
                        // stored MinValue.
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
                    // Produces the text the getter's first branch parses back. If formatting
                    // throws, the stored text becomes empty and later reads return MinValue.
                    snapshotTime = value.ToString("yyyy-MM-dd HH-mm-ss", new CultureInfo("en-US"));
                }
                catch
                {
                    snapshotTime = "";
                }
            }
        }

        [XmlElement("OverWrite")]
        public bool OverWrite
        {
            get { return overWrite; }
            set { overWrite = value; }
        }

        [XmlElement("CleanRestore")]
        public bool CleanRestore
        {
            get { return cleanRestore; }
            set { cleanRestore = value; }
        }

        [XmlElement("IsFile")]
        public bool IsFile
        {
            get { return isFile; }
            set { isFile = value; }
        }

        [XmlElement("SendByEmail")]
        public bool SendByEmail
        {
            get { return sendByEmail; }
            set { sendByEmail = value; }
        }

        [XmlElement("Recipients")]
        public string Recipients
        {
            get { return recipients; }
            set { recipients = value; }
        }

        [XmlElement("Subject")]
        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        [XmlElement("Message")]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public XMLRestoreParameters()
        {
            SourcePath = "";
            LatestPath = "";
            RestorePath = "";
            // Going through the setter stores MinValue as formatted text, so a new instance starts
            // with parseable text rather than null.
            SnapshotTime = DateTime.MinValue;
            OverWrite = false;
            CleanRestore = false;
            IsFile = false;
            SendByEmail = false;
            Recipients = "";
            Subject = "";
            Message = "";
        }

        public XMLRestoreParameters(SerializationInfo info, StreamingContext ctxt)
        {
            SourcePath = (String)info.GetValue("SourcePath", typeof(string));
            LatestPath = (String)info.GetValue("LatestPath", typeof(string));
            RestorePath = (String)info.GetValue("RestorePath", typeof(string));
            // The raw field is read under the lowercase key snapshotTime, bypassing the setter, so
            // text in another format stays unconverted until SnapshotTime is first read.
            snapshotTime = (string)info.GetValue("snapshotTime", typeof(string));
            OverWrite = (Boolean)info.GetValue("OverWrite", typeof(bool));
            CleanRestore = (Boolean)info.GetValue("CleanRestore", typeof(bool));
            IsFile = (Boolean)info.GetValue("IsFile", typeof(bool));
            SendByEmail = (Boolean)info.GetValue("SendByEmail", typeof(bool));
            Recipients = (String)info.GetValue("Recipients", typeof(string));
            Subject = (String)info.GetValue("Subject", typeof(string));
            Message = (String)info.GetValue("Message", typeof(string));
        }

        /// <summary>
        /// Keys must match the deserializing constructor exactly, including the lowercase
        /// snapshotTime key, which carries the raw text rather than a DateTime.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SourcePath", SourcePath);
            info.AddValue("LatestPath", LatestPath);
            info.AddValue("RestorePath", RestorePath);
            info.AddValue("snapshotTime", snapshotTime);
            info.AddValue("OverWrite", OverWrite);
            info.AddValue("CleanRestore", CleanRestore);
            info.AddValue("IsFile", IsFile);
            info.AddValue("SendByEmail", SendByEmail);
            info.AddValue("Recipients", Recipients);
            info.AddValue("Subject", Subject);
            info.AddValue("Message", Message);
        }

    }
}
