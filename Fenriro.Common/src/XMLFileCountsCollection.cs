/*
 * Wraps a list of per-module file counts under one root, writing each item as a repeated
 * Collection element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    [Serializable]
    [XmlRoot("XMLFileCountsCollection")]
    public class XMLFileCountsCollection
    {
        [XmlIgnore]
        private List<XMLFileCounts> collection;
        /// <summary>
        /// List of Counts
        /// </summary>
        [XmlElement("Collection")]
        public List<XMLFileCounts> Collection
        {
            get { return this.collection; }
            set { this.collection = value; }
        }

        /// <summary>
        /// The list starts empty, so callers and deserialization can append to it at once.
        /// </summary>
        public XMLFileCountsCollection()
        {
            Collection = new List<XMLFileCounts>();
        }
    }
}
