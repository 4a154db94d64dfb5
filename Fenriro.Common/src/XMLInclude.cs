using System;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    /// <summary>
    /// Base of the module's path entries.
    /// </summary>
    [Serializable()]
    public class XMLData
    {
        [XmlElement("Path")]
        public string Path;
    }

    /// <summary>
    /// A folder or file a module backs up, with the folder its latest copy was written to.
    /// </summary>
    [Serializable()]
    [XmlRoot("Include")]
    public class XMLInclude : XMLData
    {
        [XmlElement("LatestDestPath")]
        public string LatestDestPath;
    }

    /// <summary>
    /// A path (and file filter) a module leaves out, below the path too when Recursive.
    /// </summary>
    [Serializable()]
    [XmlRoot("Exclude")]
    public class XMLExclude
    {
        [XmlElement("Path")]
        public string Path;
        [XmlElement("FileFilter")]
        public string FileFilter;
        [XmlElement("Recursive")]
        public bool Recursive;
    }

    /// <summary>
    /// A folder the module watches for changes.
    /// </summary>
    [Serializable()]
    [XmlRoot("FSW")]
    public class XMLFSW
    {
        [XmlElement("Path")]
        public string Path;
    }

    /// <summary>
    /// A named option of a module or of the master, with its parameter.
    /// </summary>
    [Serializable()]
    [XmlRoot("Option")]
    public class XMLOption
    {
        [XmlElement("Name")]
        public string Name;
        [XmlElement("Parameter")]
        public string Parameter;
    }
}
