using System;
using System.Text;
using System.Xml;
using System.IO;

namespace Fenriro.Common
{
    /// <summary>
    /// Reads and writes per-item backup and existed time ranges as compact XML. Elements: MD is the
    /// root, FOL is a folder, FIL is a file, N is a name, BKSE and EXSE are range pairs, and S and
    /// E are the start and end.
    /// </summary>
    public class XMLMetaDataManager
    {
        /// <summary>
        /// Serialize the class instance passed in as paraameter into a xml file on the given Path
        /// </summary>
        /// <param name="instance">XML Class Object to serialize</param>
        public void Serialize(XMLMetaData instance, string Path)
        {
            // Every save is read back to check it. If the read-back throws, the file is rewritten
            // with the alternative serializer and checked again. An exception from that second
            // check reaches the caller.
            SerializeWithXmlTextWriter(instance, Path);

            try
            {
                Deserialize(Path);
            }
            catch (Exception)
            {
                //lets try again with an alternative serializer method
                XMLMetaDataManagerAlternative xMMAlt = new XMLMetaDataManagerAlternative();
                xMMAlt.SerializeWithStringBuilder(instance, Path);
                Deserialize(Path);
            }
        }

        /// <summary>
        /// Deserialize a xml file into its corresponding class object from the given Path
        /// </summary>
        /// <param name="Path">The XML file Path to Deserialize</param>
        public XMLMetaData Deserialize(string Path)
        {
            // The file is parsed from a copy with a random name, so the original is never held
            // open while it is read. The copy is deleted afterwards, and a failed delete is
            // ignored.
            string SourceFilePath = XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD\\altdata." + System.IO.Path.GetRandomFileName() + ".dat";
            if (!Directory.Exists(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD"))
                Directory.CreateDirectory(XMLMasterFile.GetMasterPath() + "\\Lannoto_TempMD");

            //* Do a temp copy of the cat
            WhCopyUtilities.FileSafeCopy(Path, SourceFilePath, "");

            //*Deserialize the temporary file
            XMLMetaData obj = DeserializeWithXmlTextReader(SourceFilePath);

            //* Delete temporary since were done
            try
            {
                if (System.IO.File.Exists(SourceFilePath))
                    System.IO.File.Delete(SourceFilePath);
            }
            catch (Exception)
            {
            }

            return obj;
        }

        private void SerializeWithXmlTextWriter(XMLMetaData instance, string Path)
        {
            //before we start, make sure that Internal lists are committed
            //all modification has been done on the read only list of all files and folders
            //we need to "Update" the serializable lists for the static logs and commit the read only
            //into those lists.
            instance.CommitLists();

            XmlTextWriter xmlWriter = null;
            try
            {
                xmlWriter = new XmlTextWriter(Path, Encoding.UTF8);
                // Indentation adds whitespace nodes with empty names. The reader's switch skips
                // them.
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
                xmlWriter.WriteStartElement("MD"); // root Element
                xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                xmlWriter.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
               
                //Serialize All the Folders
                foreach (XMLMetaDataFolder folder in instance.InternalReadOnlyFolderList)
                {
                    xmlWriter.WriteStartElement("FOL"); // Open Folder Element

                    xmlWriter.WriteElementString("N", folder.Name); //Write Name Attribute

                    //Serialized All The Backup Start End values given the list is not empty
                    if (folder.BackupStartEndValuePairs.Count > 0)
                    {
                        foreach (XMLMetaDataStartEndValuePair value in folder.BackupStartEndValuePairs)
                        {
                            xmlWriter.WriteStartElement("BKSE"); //Open SE Element
                            // A null Start or End is written as an empty element so that the S/E
                            // order is kept.
                            if (value.Start != null) xmlWriter.WriteElementString("S", value.StartAsString);//Write Start attribute
                            else xmlWriter.WriteElementString("S", "");
                            if (value.End != null) xmlWriter.WriteElementString("E", value.EndAsString);//Write End attribute
                            else xmlWriter.WriteElementString("E", "");

                            xmlWriter.WriteEndElement(); //Close SE Element
                        }
                    }

                    //Serialized All The Existed Start End values given the list is not empty
                    if (folder.ExistedStartEndValuePairs.Count > 0)
                    {
                        foreach (XMLMetaDataStartEndValuePair value in folder.ExistedStartEndValuePairs)
                        {
                            xmlWriter.WriteStartElement("EXSE"); // Open SE Element

                            if (value.Start != null) xmlWriter.WriteElementString("S", value.StartAsString); //Write Start attribute
                            else xmlWriter.WriteElementString("S", "");
                            if (value.End != null) xmlWriter.WriteElementString("E", value.EndAsString);//Write End attribute
                            else xmlWriter.WriteElementString("E", "");

                            xmlWriter.WriteEndElement(); // Close SE Element
                        }
                    }
                    xmlWriter.WriteEndElement(); // Close Folder Element
                }


                //Serialize All the File
                foreach (XMLMetaDataFile file in instance.InternalReadOnlyFileList)
                {
                    xmlWriter.WriteStartElement("FIL"); // Open File Element
                    xmlWriter.WriteElementString("N", file.Name); // Write Name Attribute

                    //Serialized All The Backup Start End values given the list is not empty
                    if (file.BackupStartEndValuePairs.Count > 0)
                    {
                        foreach (XMLMetaDataStartEndValuePair value in file.BackupStartEndValuePairs)
                        {
                            xmlWriter.WriteStartElement("BKSE"); // Open SE Element

                            if (value.Start != null) xmlWriter.WriteElementString("S", value.StartAsString);//Write Start attribute
                            else xmlWriter.WriteElementString("S", "");
                            if (value.End != null) xmlWriter.WriteElementString("E", value.EndAsString);//Write End attribute
                            else xmlWriter.WriteElementString("E", "");

                            xmlWriter.WriteEndElement();  // Close SE Element
                        }
                    }


                    //Serialized All The Existed Start End values given the list is not empty
                    if (file.ExistedStartEndValuePairs.Count > 0)
                    {
                        foreach (XMLMetaDataStartEndValuePair value in file.ExistedStartEndValuePairs)
                        {
                            xmlWriter.WriteStartElement("EXSE");//Open SE Element

                            if (value.Start != null) xmlWriter.WriteElementString("S", value.StartAsString); //Write Start attribute
                            else xmlWriter.WriteElementString("S", "");
                            if (value.End != null) xmlWriter.WriteElementString("E", value.EndAsString);//Write End attribute
                            else xmlWriter.WriteElementString("E", "");

                            xmlWriter.WriteEndElement(); //Close SE Element
                        }
                    }

                    xmlWriter.WriteEndElement(); //Close File Element
                }


                // All folders are written before all files. The reader does not rely on this
                // order.
                xmlWriter.WriteEndElement(); // Close the Root Element
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                    xmlWriter = null;
                }
            }


        }

        private XMLMetaData DeserializeWithXmlTextReader(string Path)
        {
            XMLMetaData instance = new XMLMetaData();

            XmlTextReader xmlReader = null;
            try
            {
                xmlReader = new XmlTextReader(Path);
                // A null resolver stops any external DTD or entity from being fetched while
                // reading.
                xmlReader.XmlResolver = null;

                XMLMetaDataFolder currentFolder = null;
                XMLMetaDataFile currentFile = null;
                XMLMetaDataStartEndValuePair currentStartEndValue = null;
                bool currentValueIsFolder = false;

                while (xmlReader.Read())
                {
                    // Matching is by element name alone, so end tags also arrive here. That is why
                    // the container cases check IsStartElement.
                    switch (xmlReader.Name)
                    {
                        case "MD": break;
                        case "FOL":
                            if (xmlReader.IsStartElement())
                            {
                                currentFolder = new XMLMetaDataFolder();
                                instance.InternalReadOnlyFolderList.Add(currentFolder);
                                currentValueIsFolder = true;
                            }
                            break;
                        case "FIL":
                            if (xmlReader.IsStartElement())
                            {
                                currentFile = new XMLMetaDataFile();
                                instance.InternalReadOnlyFileList.Add(currentFile);
                                currentValueIsFolder = false;
                            }
                            break;
                        case "N":
                            // N, S and E go to the most recently opened FOL/FIL or BKSE/EXSE. One
                            // of these appearing before its container throws a
                            // NullReferenceException.
                            if (currentValueIsFolder) currentFolder.Name = xmlReader.ReadElementContentAsString();
                            else currentFile.Name = xmlReader.ReadElementContentAsString();
                            break;
                        case "BKSE":
                            if (xmlReader.IsStartElement())
                            {
                                currentStartEndValue = new XMLMetaDataStartEndValuePair();
                                if (currentValueIsFolder)
                                    currentFolder.BackupStartEndValuePairs.Add(currentStartEndValue);
                                else
                                    currentFile.BackupStartEndValuePairs.Add(currentStartEndValue);
                            }
                            break;
                        case "EXSE":
                            if (xmlReader.IsStartElement())
                            {
                                currentStartEndValue = new XMLMetaDataStartEndValuePair();
                                if (currentValueIsFolder)
                                    currentFolder.ExistedStartEndValuePairs.Add(currentStartEndValue);
                                else
                                    currentFile.ExistedStartEndValuePairs.Add(currentStartEndValue);
                            }
                            break;
                        case "S":
                            // ReadElementContentAsString moves the reader past the end tag, so the
                            // following Read skips one node. The S and E elements sit next to each
                            // other in the written output.
                            currentStartEndValue.StartAsString = xmlReader.ReadElementContentAsString();
                            break;
                        case "E":
                            currentStartEndValue.EndAsString = xmlReader.ReadElementContentAsString();
                            break;
                    }
                }
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                    xmlReader = null;
                }
            }

            // Copies the read-only lists filled above into the working state. This is the reverse
            // of CommitLists in the writer.
            instance.UpdateLists();

            return instance;
        }
    }
}
