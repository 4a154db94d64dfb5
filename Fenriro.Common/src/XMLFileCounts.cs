/*
 * Holds counts of affected files for one module, with a separate long counter for each category of
 * Word, Excel, PowerPoint, picture and music files, plus a counter for all files. Each count is a
 * property over a private field, serialized under an element of the same name. The class stores
 * values only and computes nothing.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    [Serializable]
    [XmlRoot("XMLFileCounts")]
    public class XMLFileCounts
    {
        #region Properties

        /// <summary>
        /// ModuleName is the label that tells one set of counts apart from another inside
        /// XMLFileCountsCollection. Nothing here checks that it is unique.
        /// </summary>
        [XmlIgnore]
        private string moduleName;
        /// <summary>
        /// The file type name
        /// </summary>
        [XmlElement("ModuleName")]
        public string ModuleName
        {
            get { return this.moduleName; }
            set { this.moduleName = value; }
        }


        /// <summary>
        /// Counters are long, so very large totals do not overflow. Nothing stops a caller from
        /// setting a negative value.
        /// </summary>
        [XmlIgnore]
        private long wordCount;
        /// <summary>
        /// The number of Word files affected
        /// </summary>
        [XmlElement("WordCount")]
        public long WordCount
        {
            get { return this.wordCount; }
            set { this.wordCount = value; }
        }


        [XmlIgnore]
        private long excelCount;
        /// <summary>
        /// The number of Excel files affected
        /// </summary>
        [XmlElement("ExcelCount")]
        public long ExcelCount
        {
            get { return this.excelCount; }
            set { this.excelCount = value; }
        }


        [XmlIgnore]
        private long powerPointCount;
        /// <summary>
        /// The number of PowerPoint Files affected
        /// </summary>
        [XmlElement("PowerPointCount")]
        public long PowerPointCount
        {
            get { return this.powerPointCount; }
            set { this.powerPointCount = value; }
        }


        [XmlIgnore]
        private long pictureCount;
        /// <summary>
        /// The number of picture files affected
        /// </summary>
        [XmlElement("PictureCount")]
        public long PictureCount
        {
            get { return this.pictureCount; }
            set { this.pictureCount = value; }
        }


        [XmlIgnore]
        private long musicCount;
        /// <summary>
        /// The number of music file affected
        /// </summary>
        [XmlElement("MusicCount")]
        public long MusicCount
        {
            get { return this.musicCount; }
            set { this.musicCount = value; }
        }


        /// <summary>
        /// AllFilesCount is stored independently and is not derived from the category counters. No
        /// code here checks that it matches their sum.
        /// </summary>
        [XmlIgnore]
        private long allFilesCount;
        /// <summary>
        /// The number of all files affected
        /// </summary>
        [XmlElement("AllFilesCount")]
        public long AllFilesCount
        {
            get { return this.allFilesCount; }
            set { this.allFilesCount = value; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// XmlSerializer uses this constructor. Counts start at zero, and the name starts empty
        /// rather than null, so a deserialized record missing elements keeps these defaults.
        /// </summary>
        public XMLFileCounts()
        {
            WordCount = 0;
            ExcelCount = 0;
            PowerPointCount = 0;
            PictureCount = 0;
            MusicCount = 0;
            AllFilesCount = 0;
            ModuleName = "";
        }

        /// <summary>
        /// Values are copied in as given. Unlike the parameterless constructor, a null ModuleName
        /// stays null.
        /// </summary>
        public XMLFileCounts(string ModuleName, long WordCount, long ExcelCount, long PowerPointCount, long PictureCount, long MusicCount, long AllFilesCount)
        {
            this.ModuleName = ModuleName;
            this.WordCount = WordCount;
            this.ExcelCount = ExcelCount;
            this.PowerPointCount = PowerPointCount;
            this.PictureCount = PictureCount;
            this.MusicCount = MusicCount;
            this.AllFilesCount = AllFilesCount;
        }

        #endregion

    }
}
