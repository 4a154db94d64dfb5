/*
 * Keeps the catalogue of one snapshot folder in a form XmlSerializer can read and write, with
 * name-keyed dictionaries for lookups and plain lists for the XML. After deserialising,
 * UpdateLists has to run before any dictionary lookup, and CommitLists has to run before
 * serialising, or the two views disagree. Each folder and file entry holds two lists of time
 * ranges, one for backups and one for existence, and every "at this time" query goes through the
 * shared InAnyPair test. Range bounds travel as fixed-format invariant text, so a bound that
 * cannot be parsed comes back as null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    /// <summary>
    /// The catalogue of one snapshot folder: for each sub folder and file, when it was backed up
    /// and when it existed. Callers work on the dictionaries; the lists are what is written (MD,
    /// FOL, FIL). CommitLists copies the dictionaries into the lists, UpdateLists the reverse.
    /// </summary>
    [XmlRoot("MD")]
    public class XMLMetaData
    {
        /// <summary>
        /// Keyed by entry Name. The serializer skips both dictionaries, so only the lists below
        /// reach the XML, and dictionary edits are lost on save unless CommitLists runs first.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, XMLMetaDataFolder> FolderDictionary = new Dictionary<string, XMLMetaDataFolder>();
        [XmlIgnore]
        public Dictionary<string, XMLMetaDataFile> FileDictionary = new Dictionary<string, XMLMetaDataFile>();

        /// <summary>
        /// A List marked with XmlElement is written unwrapped: each folder is its own FOL element
        /// directly under MD, and each file a FIL element, with no container element around them.
        /// </summary>
        [XmlElement("FOL")]
        public List<XMLMetaDataFolder> InternalReadOnlyFolderList = new List<XMLMetaDataFolder>();
        [XmlElement("FIL")]
        public List<XMLMetaDataFile> InternalReadOnlyFileList = new List<XMLMetaDataFile>();

        public void CommitLists()
        {
            // New lists are built rather than the old ones cleared, so a list reference taken
            // earlier keeps its old contents. Entries come out in dictionary enumeration order,
            // not sorted by name.
            InternalReadOnlyFolderList = new List<XMLMetaDataFolder>(FolderDictionary.Values);
            InternalReadOnlyFileList = new List<XMLMetaDataFile>(FileDictionary.Values);
        }

        public void UpdateLists()
        {
            FolderDictionary.Clear();
            foreach (XMLMetaDataFolder folder in InternalReadOnlyFolderList)
            {
                // The indexer is used instead of Add, so a later entry with the same Name replaces
                // an earlier one rather than throwing. A null Name throws ArgumentNullException.
                FolderDictionary[folder.Name] = folder;
            }
            FileDictionary.Clear();
            foreach (XMLMetaDataFile file in InternalReadOnlyFileList)
            {
                FileDictionary[file.Name] = file;
            }
        }

        public bool FolderBackupAt(string FolderName, DateTime Time)
        {
            // A folder missing from the dictionary counts as not backed up. Only the dictionary is
            // consulted, so after loading from XML this is false until UpdateLists has run.
            return FolderDictionary.ContainsKey(FolderName) && FolderDictionary[FolderName].FolderBackupAt(Time);
        }

        /// <summary>
        /// True when Time falls in one of the pairs: at or after its start, and before its end
        /// when it has one.
        /// </summary>
        internal static bool InAnyPair(List<XMLMetaDataStartEndValuePair> Pairs, DateTime Time)
        {
            foreach (XMLMetaDataStartEndValuePair pair in Pairs)
            {
                // A null Start never matches, so a pair whose start text failed to parse is
                // ignored. For example, start 10:00 and end 12:00 match 10:00 and 11:59:59 but not
                // 12:00, and start 10:00 with no end matches any later time.
                if (pair.Start != null && pair.Start <= Time && (pair.End == null || Time < pair.End))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class XMLMetaDataFolder
    {
        [XmlElement("N")]
        public string Name;
        [XmlElement("BKSE")]
        public List<XMLMetaDataStartEndValuePair> BackupStartEndValuePairs = new List<XMLMetaDataStartEndValuePair>();
        [XmlElement("EXSE")]
        public List<XMLMetaDataStartEndValuePair> ExistedStartEndValuePairs = new List<XMLMetaDataStartEndValuePair>();

        public XMLMetaDataFolder()
        {
        }

        public XMLMetaDataFolder(string Name)
        {
            this.Name = Name;
        }

        public bool FolderBackupAt(DateTime Time)
        {
            return XMLMetaData.InAnyPair(BackupStartEndValuePairs, Time);
        }

        public bool FolderExistedAt(DateTime Time)
        {
            return XMLMetaData.InAnyPair(ExistedStartEndValuePairs, Time);
        }
    }

    public class XMLMetaDataFile
    {
        [XmlElement("N")]
        public string Name;
        [XmlElement("BKSE")]
        public List<XMLMetaDataStartEndValuePair> BackupStartEndValuePairs = new List<XMLMetaDataStartEndValuePair>();
        [XmlElement("EXSE")]
        public List<XMLMetaDataStartEndValuePair> ExistedStartEndValuePairs = new List<XMLMetaDataStartEndValuePair>();

        public XMLMetaDataFile()
        {
        }

        public XMLMetaDataFile(string Name)
        {
            this.Name = Name;
        }

        public bool FileBackupAt(DateTime Time)
        {
            return XMLMetaData.InAnyPair(BackupStartEndValuePairs, Time);
        }

        public bool FileExistedAt(DateTime Time)
        {
            return XMLMetaData.InAnyPair(ExistedStartEndValuePairs, Time);
        }
    }

    /// <summary>
    /// A time range; a null end is still open. Written as "yyyy-MM-dd HH-mm-ss", empty for null.
    /// </summary>
    public class XMLMetaDataStartEndValuePair
    {
        /// <summary>
        /// One-second resolution, so fractions of a second are lost on a write and read round trip.
        /// Hyphens stand in for colons in the time part.
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd HH-mm-ss";

        [XmlIgnore]
        public DateTime? Start;
        [XmlIgnore]
        public DateTime? End;

        public XMLMetaDataStartEndValuePair()
        {
        }

        public XMLMetaDataStartEndValuePair(DateTime? Start, DateTime? End)
        {
            this.Start = Start;
            this.End = End;
        }

        [XmlElement("S")]
        public string StartAsString
        {
            get { return ToText(Start); }
            set { Start = FromText(value); }
        }

        [XmlElement("E")]
        public string EndAsString
        {
            get { return ToText(End); }
            set { End = FromText(value); }
        }

        private static string ToText(DateTime? Value)
        {
            // The invariant culture fixes the digits and the Gregorian calendar whatever the
            // machine's locale. The result has a four-digit year, two-digit month and day, and a
            // 24-hour clock.
            return Value == null ? "" : Value.Value.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        private static DateTime? FromText(string Text)
        {
            DateTime parsed;
            // The parse is exact, so the empty string written for null, or text of any other
            // shape, fails and yields null. With DateTimeStyles.None the parsed value has Kind
            // Unspecified.
            if (DateTime.TryParseExact(Text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                return parsed;
            }
            return null;
        }
    }
}
