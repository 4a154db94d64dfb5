/*
 * Holds four license strings and writes them to, or reads them from, an XML file whose root is
 * LKDetails, with elements LK, LK2, LK3 and UID. Serialize and Deserialize are static and take the
 * file path; the instance itself only carries the values.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Fenriro.Common.Properties;

namespace Fenriro.Common
{
    [Serializable]
    [XmlRoot("LKDetails")]
    public class XMLLicenseKey
    {
        /// <summary>
        /// The private fields are only backing stores; the public properties carry the XML element
        /// names.
        /// </summary>
        [XmlIgnore]
        private string licenseKey = "";
        /// <summary>
        /// This field has a non-empty default. XmlSerializer builds the object with its defaults
        /// before applying elements, so a file without LK2 keeps this value.
        /// </summary>
        [XmlIgnore]
        private string licenseKey2 = "jRUhcBN/AbLuu94+H4V/TPETCy0RYQ4H";
        [XmlIgnore]
        private string licenseKey3 = "";
        [XmlIgnore]
        private string uid = "";
        
        [XmlElement("LK")]
        public string LicenseKey
        {
            get { return licenseKey; }
            set { licenseKey = value; }
        }

        [XmlElement("LK2")]
        public string LicenseKey2
        {
            get { return licenseKey2; }
            set { licenseKey2 = value; }
        }

        [XmlElement("LK3")]
        public string LicenseKey3
        {
            get { return licenseKey3; }
            set { licenseKey3 = value; }
        }

        [XmlElement("UID")]
        public string UID
        {
            get { return uid; }
            set { uid = value; }
        }

        /// <summary>
        /// Makes sure the license directory under the master path exists, then writes the instance
        /// to Path, replacing any existing file. Path is used as given and need not lie in that
        /// directory.
        /// </summary>
        public static void Serialize(XMLLicenseKey instance, string Path)
        {
            string temp = XMLMasterFile.GetMasterPath() + '\\' + FileNames.Default.LICENSE_DIR;

            if (!Directory.Exists(temp))
            {
                Directory.CreateDirectory(temp);
            }

            var Serializer = new XmlSerializer(typeof(XMLLicenseKey));        
            TextWriter writer = new StreamWriter(Path);
            Serializer.Serialize(writer, instance);
            writer.Close();
        }

        /// <summary>
        /// Reads the instance back from Path; members whose elements are absent keep their field
        /// defaults.
        /// </summary>
        public static XMLLicenseKey Deserialize(string Path)
        {
            XMLLicenseKey Instance;

            var Serializer = new XmlSerializer(typeof(XMLLicenseKey));
            TextReader reader = new StreamReader(Path);
            Instance = (XMLLicenseKey)Serializer.Deserialize(reader);
            reader.Close();

            return Instance;
        }
    }
}
