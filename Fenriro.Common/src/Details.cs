/*
 * Holds a flat set of integer, boolean and string settings that can be saved in two ways.
 * XmlSerializer writes each public field as the element named in its XmlElement attribute.
 * Alternatively, GetObjectData writes one SerializationInfo entry per field, and the matching
 * constructor reads them back by the same keys. The parameterless constructor sets every default,
 * so a field whose element is missing from an XML document keeps that default after
 * deserialization. Adding a field means changing four places with one key string: the field, both
 * constructors and GetObjectData.
 */
using System;
using System.Security.Cryptography;
using System.Security;
using Microsoft.Win32;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;

using System.Xml.Serialization;

namespace Fenriro.Common
{
    [XmlRootAttribute("Details")]
    [Serializable()]
    public class Details
    {
        [XmlElement("Snapshots")]
        public int Snapshots;

        [XmlElement("ReverseDeltaResetCount")]
        public int ReverseDeltaResetCount;

        [XmlElement("ReverseDelta")]
        public int ReverseDelta;

        [XmlElement("ReverseDeltaBlockSize")]
        public int ReverseDeltaBlockSize;

        [XmlElement("TakeScreenShot")]
        public bool TakeScreenShot;

        [XmlElement("IncludeSubDirs")]
        public bool IncludeSubDirs;

        [XmlElement("FuzzyCount")]
        public int FuzzyCount;

        [XmlElement("TrackSize")]
        public bool TrackSize;

        [XmlElement("PositiveFilter")]
        public string PositiveFilter;

        [XmlElement("EfficientDeletion")]
        public bool EfficientDeletion;

        [XmlElement("UseEncryption")]
        public bool UseEncryption;

        [XmlElement("UseCompression")]
        public bool UseCompression;

        [XmlElement("ContinueWithSnapshotFail")]
        public bool ContinueWithSnapshotFail;

        [XmlElement("TrimSnapshotsTime")]
        public int TrimSnapshotsTime;

        [XmlElement("TrimSnapshotsCount")]
        public int TrimSnapshotsCount;

        [XmlElement("TrimSnapshotsSize")]
        public int TrimSnapshotsSize;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor and runs it before applying the
        /// elements found in the document. Every default is zero, false or empty except two:
        /// ReverseDelta starts at -1 and IncludeSubDirs starts true.
        /// </summary>
        public Details()
        {
            Snapshots = 0;
            ReverseDeltaResetCount = 0;
            ReverseDelta = -1;
            TakeScreenShot = false;
            IncludeSubDirs = true;
            FuzzyCount = 0;
            TrackSize = false;
            PositiveFilter = "";
            EfficientDeletion = false;
            UseCompression = false;
            UseEncryption = false;
            ContinueWithSnapshotFail = false;
            ReverseDeltaBlockSize = 0;
            TrimSnapshotsTime = 0;
            TrimSnapshotsCount = 0;
            TrimSnapshotsSize = 0;
        }

        /// <summary>
        /// Reads each field by the key GetObjectData writes. SerializationInfo.GetValue throws
        /// SerializationException when a key is absent, so data lacking any one of the sixteen keys
        /// fails to load rather than falling back to the parameterless defaults.
        /// </summary>
        public Details(SerializationInfo info, StreamingContext ctxt)
        {
            Snapshots = (int)info.GetValue("Snapshots", typeof(int));
            ReverseDeltaResetCount = (int)info.GetValue("ReverseDeltaResetCount", typeof(int));
            ReverseDelta = (int)info.GetValue("ReverseDelta", typeof(int));
            TakeScreenShot = (bool)info.GetValue("TakeScreenShot", typeof(bool));
            IncludeSubDirs = (bool)info.GetValue("IncludeSubDirs", typeof(bool));
            FuzzyCount = (int)info.GetValue("FuzzyCount", typeof(int));
            TrackSize = (bool)info.GetValue("TrackSize", typeof(bool));
            // PositiveFilter comes back null if null was stored, although the parameterless
            // constructor sets it to an empty string.
            PositiveFilter = (string)info.GetValue("PositiveFilter", typeof(string));
            EfficientDeletion = (bool)info.GetValue("EfficientDeletion", typeof(bool));
            UseEncryption = (bool)info.GetValue("UseEncryption", typeof(bool));
            UseCompression = (bool)info.GetValue("UseCompression", typeof(bool));
            ContinueWithSnapshotFail = (bool)info.GetValue("ContinueWithSnapshotFail", typeof(bool));            
            ReverseDeltaBlockSize = (int)info.GetValue("ReverseDeltaBlockSize", typeof(int));
            TrimSnapshotsTime = (int)info.GetValue("TrimSnapshotsTime", typeof(int));
            TrimSnapshotsCount = (int)info.GetValue("TrimSnapshotsCount", typeof(int));
            TrimSnapshotsSize = (int)info.GetValue("TrimSnapshotsSize", typeof(int));
        }

        /// <summary>
        /// Writes the same sixteen keys the deserializing constructor reads. Order does not matter
        /// to SerializationInfo, but each key string must match exactly on both sides.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Snapshots", Snapshots);
            info.AddValue("ReverseDeltaResetCount", ReverseDeltaResetCount);
            info.AddValue("ReverseDelta", ReverseDelta);
            info.AddValue("TakeScreenShot", TakeScreenShot);
            info.AddValue("IncludeSubDirs", IncludeSubDirs);
            info.AddValue("FuzzyCount", FuzzyCount);
            info.AddValue("TrackSize", TrackSize);
            info.AddValue("PositiveFilter", PositiveFilter);
            info.AddValue("EfficientDeletion", EfficientDeletion);
            info.AddValue("UseEncryption", UseEncryption);
            info.AddValue("UseCompression", UseCompression);
            info.AddValue("ContinueWithSnapshotFail", ContinueWithSnapshotFail);
            info.AddValue("ReverseDeltaBlockSize", ReverseDeltaBlockSize);
            info.AddValue("TrimSnapshotsTime", TrimSnapshotsTime);
            info.AddValue("TrimSnapshotsCount", TrimSnapshotsCount);
            info.AddValue("TrimSnapshotsSize", TrimSnapshotsSize);
        }

    }

}
