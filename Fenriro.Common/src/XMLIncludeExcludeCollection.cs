/*
 * Data classes serialized as XML: one record pairs either an include or an exclude with the tree
 * change applied and its snapshot time, and the collection holds these records in order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    /// <summary>
    /// One change to a module's includes or excludes, and the snapshot it was made at.
    /// </summary>
    [Serializable()]
    [XmlRoot("IncludeExcludeWithAction")]
    public class XMLIncludeExcludeWithAction
    {
        /// <summary>
        /// Each constructor sets only one of Include and Exclude. The other stays null, and
        /// XmlSerializer writes no element for it.
        /// </summary>
        [XmlElement("Include")]
        public XMLInclude Include;
        [XmlElement("Exclude")]
        public XMLExclude Exclude;
        [XmlElement("Action")]
        public Definitions.TreeViewChanges Action;
        [XmlElement("SnapshotTime")]
        public DateTime SnapshotTime;

        public XMLIncludeExcludeWithAction()
        {
        }

        public XMLIncludeExcludeWithAction(XMLInclude Include, Definitions.TreeViewChanges Action, DateTime SnapshotTime)
        {
            this.Include = Include;
            this.Action = Action;
            this.SnapshotTime = SnapshotTime;
        }

        public XMLIncludeExcludeWithAction(XMLExclude Exclude, Definitions.TreeViewChanges Action, DateTime SnapshotTime)
        {
            this.Exclude = Exclude;
            this.Action = Action;
            this.SnapshotTime = SnapshotTime;
        }
    }

    [Serializable()]
    [XmlRoot("IncludeExcludeCollection")]
    public class XMLIncludeExcludeCollection
    {
        /// <summary>
        /// XmlElement on the list writes each record as a repeated IncExc element directly under
        /// the root, with no wrapping element.
        /// </summary>
        [XmlElement("IncExc")]
        public List<XMLIncludeExcludeWithAction> XIncExcList = new List<XMLIncludeExcludeWithAction>();
    }
}
