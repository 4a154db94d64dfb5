/*
 * Wraps a list of XMLResults objects under one root, writing each item as a repeated ResultsList
 * element directly beneath it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    [Serializable]
    [XmlRoot("ResultsCollection")]
    public class XMLResultsCollection
    {
        [XmlIgnore]
        private List<XMLResults> pResultsCollection;
        /// <summary>
        /// List of <see cref="XMLResults"/> objects
        /// </summary>
        [XmlElement("ResultsList")]
        public List<XMLResults> ResultsList
        {
            get { return this.pResultsCollection; }
            set { this.pResultsCollection = value; }
        }

        /// <summary>
        /// The list starts empty, so items can be appended immediately, either by callers or during
        /// deserialization.
        /// </summary>
        public XMLResultsCollection()
        {
            ResultsList = new List<XMLResults>();
        }
    }
    
}
