/*
 * Provides an XML form of the signature. SerializableDictionary extends SortedDictionary with
 * IXmlSerializable and writes each entry as an item element that holds a key element and a value
 * element; an XmlSerializer for TKey or TValue fills each one. XML.BlockEntry and XML.Signature
 * mirror the binary BlockChecksum and Signature, mapping public properties to named elements, and
 * the Checksums property uses the dictionary above. XML.SignatureFile writes and reads an
 * XML.Signature with XmlSerializer and reports the outcome as a Result.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml;

namespace Fenriro.Delta {

    public class XML {

        public class SerializableDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>, IXmlSerializable {

            #region IXmlSerializable Members

            /// <summary>
            /// Return any schema - not implemented
            /// </summary>
            public XmlSchema GetSchema() {
                return null;
            }

            /// <summary>
            /// Read Xml
            /// </summary>
            public void ReadXml(XmlReader reader) {
                //  create serializers based on the Types we were given
                XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
                XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

                // This is captured before Read, because Read moves past the start element and
                // IsEmptyElement would then describe the next node. For a self-closing element
                // there is nothing more to consume.
                bool wasEmpty = reader.IsEmptyElement;
                reader.Read();

                //  return early if empty
                if (wasEmpty) return;

                //  read all items in
                while (reader.NodeType != XmlNodeType.EndElement) {
                    //  read to the type definition for key and value
                    reader.ReadStartElement("item");
                    // The item, key and value start tags must appear in exactly this order or
                    // ReadStartElement throws XmlException. The key and value serializers each
                    // consume their own element inside these wrappers.
                    reader.ReadStartElement("key");
                    TKey key = (TKey)keySerializer.Deserialize(reader);
                    reader.ReadEndElement();
                    reader.ReadStartElement("value");
                    TValue value = (TValue)valueSerializer.Deserialize(reader);
                    reader.ReadEndElement();

                    //  add it to our dictionary
                    this.Add(key, value);
                    // This closes the item element. A duplicate key in the input makes the Add
                    // above throw ArgumentException, which ends the read.
                    reader.ReadEndElement();
                    // MoveToContent skips whitespace and comments, so the loop test sees the next
                    // item or the dictionary's closing tag rather than a text node.
                    reader.MoveToContent();
                }

                //  clear the xml
                reader.ReadEndElement();
            }

            /// <summary>
            /// Write Xml
            /// </summary>
            public void WriteXml(XmlWriter writer) {
                //  create serializers based on the Types we were given
                XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
                XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

                //  write each key/value pair
                foreach (TKey key in this.Keys) {
                    // Items are written in ascending key order because the dictionary is sorted.
                    // The enclosing element is not written here: XmlSerializer writes it for the
                    // property, and ReadXml consumes both its start and its end.
                    writer.WriteStartElement("item");
                    writer.WriteStartElement("key");
                    keySerializer.Serialize(writer, key);
                    writer.WriteEndElement();
                    writer.WriteStartElement("value");
                    TValue value = this[key];
                    valueSerializer.Serialize(writer, value);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            #endregion
        }

        /// <summary>
        /// BlockEntry carries the same three values as BlockChecksum. XmlSerializer writes them as
        /// elements named Start, Length and StrongChecksum, with the byte array as base64 text.
        /// </summary>
        [Serializable]
        [XmlRoot("BlockEntry")]
        public class BlockEntry {

            [XmlIgnore]
            private long start;

            [XmlIgnore]
            private int length;

            [XmlIgnore]
            private byte[] strongChecksum;

            [XmlElement("Start")]
            public long Start { get { return start; } set { start = value; } }

            [XmlElement("Length")]
            public int Length { get { return length; } set { length = value; } }

            [XmlElement("StrongChecksum")]
            public byte[] StrongChecksum { get { return strongChecksum; } set { strongChecksum = value; } }

            public BlockEntry() {
                this.Start = 0;
                this.Length = 0;
                // Unlike BlockChecksum, the default strong checksum here is a one-byte array
                // holding zero, not an empty array.
                byte[] SCDefault = { 0x0 };
                this.StrongChecksum = SCDefault;
            }

            public BlockEntry(long Start, int Length, byte[] StrongChecksum) {
                this.Start = Start;
                this.Length = Length;
                this.StrongChecksum = StrongChecksum;
            }

        }

        /// <summary>
        /// This holds the same data as the binary Signature but without Sequence. XmlSerializer
        /// needs the public parameterless constructor below to rebuild it.
        /// </summary>
        [Serializable]
        [XmlRoot("Signature")]
        public class Signature {

            [XmlIgnore]
            private string fileName;

            [XmlIgnore]
            private int blockSize;

            [XmlIgnore]
            private int protocol;

            [XmlIgnore]
            private SerializableDictionary<uint, List<BlockEntry>> checksums;

            [XmlElement("FileName")]
            public string FileName { get { return fileName; } set { fileName = value; } }

            [XmlElement("BlockSize")]
            public int BlockSize { get { return blockSize; } set { blockSize = value; } }

            [XmlElement("Protocol")]
            public int Protocol { get { return protocol; } set { protocol = value; } }

            [XmlElement("Checksums")]
            public SerializableDictionary<uint, List<BlockEntry>> Checksums { get { return checksums; } set { checksums = value; } }

            /// <summary>
            /// Protocol is not set here and stays 0, while the binary Signature defaults to 1.
            /// </summary>
            public Signature() {
                this.FileName = "";
                this.BlockSize = 0;
                this.Checksums = new SerializableDictionary<uint, List<BlockEntry>>();
            }

            /// <summary>
            /// Grouping works as in the binary AddChecksum: a block whose checksum already exists
            /// is appended to that key's list, and otherwise a new one-element list is added.
            /// </summary>
            public void AddChecksum(uint Checksum, long Start, int Length, byte[] StrongChecksum) {

                List<BlockEntry> Block;
                BlockEntry bData;

                if (Checksums.ContainsKey(Checksum)) {
                    Checksums.TryGetValue(Checksum, out Block);
                    bData = new BlockEntry(Start, Length, StrongChecksum);
                    Block.Add(bData);
                } else {
                    BlockEntry bData2 = new BlockEntry(Start, Length, StrongChecksum);
                    List<BlockEntry> Block2 = new List<BlockEntry>();
                    Block2.Add(bData2);
                    Checksums.Add(Checksum, Block2);
                }
            }

        }

        public static class SignatureFile {

            /// <summary>
            /// Unlike the binary writers, this method neither deletes the file first nor creates a
            /// missing directory. StreamWriter overwrites an existing file, and a missing directory
            /// makes it throw, which returns FAILURE.
            /// </summary>
            public static Result SetDocument(ref XML.Signature XMLSignature, string FileName) {
                TextWriter TW = null;
                try {
                    XmlSerializer S = new XmlSerializer(typeof(XML.Signature));
                    TW = new StreamWriter(FileName);
                    S.Serialize(TW, XMLSignature);
                    TW.Close();
                    return Result.SUCCESS;
                } catch {
                    if (TW != null) {
                        TW.Close();
                    }
                    return Result.FAILURE;
                }
            }

            public static Result GetDocument(out XML.Signature XMLSignature, string FileName) {
                // This is set before the try, so a failed read leaves the caller with a default
                // XML.Signature rather than null.
                XMLSignature = new XML.Signature();
                TextReader TR = null;
                try {
                    XmlSerializer S = new XmlSerializer(typeof(XML.Signature));
                    TR = new StreamReader(FileName);
                    XMLSignature = (XML.Signature)S.Deserialize(TR);
                    TR.Close();
                    return Result.SUCCESS;
                } catch {
                    if (TR != null) {
                        TR.Close();
                    }
                    return Result.FAILURE;
                }
            }
        }

    }

}
