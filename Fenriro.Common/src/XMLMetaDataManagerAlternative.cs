/*
 * Reads and writes an XMLMetaData tree of folders and files to an XML file. Each folder or file
 * has a name and two lists of start/end pairs, stored as MD at the root, FOL and FIL children, an
 * N for the name, and BKSE or EXSE blocks that each hold an S and an E. Three writers and three
 * readers give alternative routes to the same layout: hand-built text, XmlTextWriter,
 * XmlSerializer, XmlDocument and a forward-only XmlTextReader. The two methods marked
 * NoInternalLists work on FolderDictionary and FileDictionary directly. The other four call
 * CommitLists before writing or UpdateLists after reading. The class keeps no state between calls,
 * and each public method opens its own file at the given path and closes it on normal completion.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace Fenriro.Common
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls; the method chosen decides
    /// which XMLMetaData collections are read from or filled.
    /// </summary>
    public class XMLMetaDataManagerAlternative
    {
        // use this when creating tag strings
        private string PrepareFileNameForXML(string FileName)
        {
            // Replace returns new strings, so the caller's FileName is never changed; only the
            // returned copy is escaped.
            string RetVal = FileName;
            // The ampersand must be replaced first. Otherwise the "&" in the entities added below
            // would be escaped again: "a<b" would become "a&amp;lt;b" instead of "a&lt;b". In the
            // correct order, "a&<b" becomes "a&amp;&lt;b".
            RetVal = RetVal.Replace("&", "&amp;");
            // Quotes are escaped as well, which keeps the text valid inside element content;
            // apostrophes are passed through unchanged.
            RetVal = RetVal.Replace("\"", "&quot;");
            RetVal = RetVal.Replace("<", "&lt;");
            RetVal = RetVal.Replace(">", "&gt;");
            // Worked example: Tom & "Jerry" <1> comes back as Tom &amp; &quot;Jerry&quot;
            // &lt;1&gt;, and an empty name comes back empty, which later gives <N></N>.
            return RetVal;
        }
        /// <summary>
        /// Builds the whole document as one string in memory and writes it in a single call at the
        /// end, so the file is only touched after every entry has been formatted. All FOL elements
        /// come before all FIL elements, indented two spaces per level.
        /// </summary>
        public void SerializeWithStringBuilder(XMLMetaData instance, string Path)
        {
            // CommitLists runs first because the loops below read InternalReadOnlyFolderList and
            // InternalReadOnlyFileList rather than the dictionaries.
            instance.CommitLists();
            StringBuilder builder = new StringBuilder();
            // The declaration text says utf-8, which agrees with the Encoding.UTF8 writer used at
            // the end.
            builder.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            // XmlSerializer also puts these two namespace declarations on its root by default, so
            // files from this writer carry the same two declarations.
            builder.AppendLine("<MD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
            foreach (XMLMetaDataFolder folder in instance.InternalReadOnlyFolderList)
            {
                builder.AppendLine("  <FOL>");
                // The name must go through PrepareFileNameForXML because it is pasted in as raw
                // text; a folder named a<b is written as <N>a&lt;b</N>. Pair values are inserted
                // exactly as StartAsString and EndAsString return them.
                builder.AppendLine(string.Format("    <N>{0}</N>", this.PrepareFileNameForXML(folder.Name)));
                //
                // BKSE (backup start end pairs)
                //
                if (folder.BackupStartEndValuePairs.Count > 0)
                {
                    // Each pair becomes its own BKSE element, so a folder with three backup pairs
                    // gets three BKSE siblings, and an empty list writes none.
                    foreach (XMLMetaDataStartEndValuePair pair in folder.BackupStartEndValuePairs)
                    {
                        // A null Start or End is written as a self-closing element rather than
                        // left out. Every block therefore holds one S followed by one E, which
                        // DeserializeWithXmlDocument relies on when it reads ChildNodes[0] and
                        // [1].
                        builder.AppendLine("    <BKSE>");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.Start != null)
                            builder.AppendLine(string.Format("      <S>{0}</S>", pair.StartAsString));
                        else
                            builder.AppendLine("      <S />");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.End != null)
                            builder.AppendLine(string.Format("      <E>{0}</E>", pair.EndAsString));
                        else
                            builder.AppendLine("      <E />");
                        //
                        builder.AppendLine("    </BKSE>");
                    }
                }
                //
                // EXSE (existed since) pairs
                //
                if (folder.ExistedStartEndValuePairs.Count > 0)
                {
                    // EXSE blocks have the same S-then-E shape as BKSE and come after all of this
                    // folder's BKSE blocks.
                    foreach (XMLMetaDataStartEndValuePair pair in folder.ExistedStartEndValuePairs)
                    {
                        builder.AppendLine("    <EXSE>");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.Start != null)
                            builder.AppendLine(string.Format("      <S>{0}</S>", pair.StartAsString));
                        else
                            builder.AppendLine("      <S />");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.End != null)
                            builder.AppendLine(string.Format("      <E>{0}</E>", pair.EndAsString));
                        else
                            builder.AppendLine("      <E />");
                        //
                        builder.AppendLine("    </EXSE>");
                    }
                }
                //
                builder.AppendLine("  </FOL>");
            }
            //
            //################################################################################
            //
            foreach (XMLMetaDataFile file in instance.InternalReadOnlyFileList)
            {
                // Files use the same layout as folders, only under FIL instead of FOL.
                builder.AppendLine("  <FIL>");
                // Escaped for the same reason as folder names, since this line also inserts raw
                // text.
                builder.AppendLine(string.Format("    <N>{0}</N>", this.PrepareFileNameForXML(file.Name)));
                //
                // BKSE (backup start end pairs)
                //
                if (file.BackupStartEndValuePairs.Count > 0)
                {
                    foreach (XMLMetaDataStartEndValuePair pair in file.BackupStartEndValuePairs)
                    {
                        // Same shape as the folder BKSE block, so both readers handle folders and
                        // files with the same logic.
                        builder.AppendLine("    <BKSE>");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.Start != null)
                            builder.AppendLine(string.Format("      <S>{0}</S>", pair.StartAsString));
                        else
                            builder.AppendLine("      <S />");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.End != null)
                            builder.AppendLine(string.Format("      <E>{0}</E>", pair.EndAsString));
                        else
                            builder.AppendLine("      <E />");
                        //
                        builder.AppendLine("    </BKSE>");
                    }
                }
                //
                // EXSE (existed since) pairs
                //
                if (file.ExistedStartEndValuePairs.Count > 0)
                {
                    foreach (XMLMetaDataStartEndValuePair pair in file.ExistedStartEndValuePairs)
                    {
                        // EXSE for files, again after all BKSE blocks of the same file.
                        builder.AppendLine("    <EXSE>");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.Start != null)
                            builder.AppendLine(string.Format("      <S>{0}</S>", pair.StartAsString));
                        else
                            builder.AppendLine("      <S />");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.End != null)
                            builder.AppendLine(string.Format("      <E>{0}</E>", pair.EndAsString));
                        else
                            builder.AppendLine("      <E />");
                        //
                        builder.AppendLine("    </EXSE>");
                    }
                }
                //
                builder.AppendLine("  </FIL>");
            }
            //
            //################################################################################
            //                
            builder.Append("</MD>");
            //
            //################################################################################
            //                
            TextWriter writer = new StreamWriter(Path, false, Encoding.UTF8);
            // The StreamWriter was opened with append set to false, so an existing file at Path is
            // replaced; Encoding.UTF8 also emits a byte order mark ahead of the declaration.
            writer.Write(builder.ToString());
            // Close flushes the buffered text to disk and releases the file; the following Dispose
            // has nothing left to release.
            writer.Close();
            writer.Dispose();
        }
        /// <summary>
        /// Streams elements straight to the file through XmlTextWriter and never calls CommitLists,
        /// so its output comes from FolderDictionary and FileDictionary alone. Entries appear in
        /// the dictionaries' enumeration order, folders first.
        /// </summary>
        public void SerializeWithXmlTextWriter_NoInternalLists(XMLMetaData instance, string Path)
        {
            // Creating the writer with a path creates the file or overwrites an existing one.
            XmlTextWriter writer = new XmlTextWriter(Path, Encoding.UTF8);
            // Indentation adds whitespace between elements; XmlDocument.Load drops it by default
            // and the XmlTextReader loop passes over it as unnamed nodes.
            writer.Formatting = Formatting.Indented;
            // A processing instruction named xml is written as the XML declaration at the top of
            // the file.
            writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
            writer.WriteStartElement("MD");
            // With "xmlns" as the prefix and a null namespace, these calls emit namespace
            // declarations, giving the root xmlns:xsi and xmlns:xsd.
            writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            writer.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            foreach (XMLMetaDataFolder folder in instance.FolderDictionary.Values)
            {
                writer.WriteStartElement("FOL");
                // WriteElementString escapes the text itself, so the name is passed raw; running
                // it through PrepareFileNameForXML here would escape it twice and turn a&b into
                // a&amp;amp;b.
                writer.WriteElementString("N", folder.Name);
                //
                // BKSE (backup start end pairs)
                //
                if (folder.BackupStartEndValuePairs.Count > 0)
                {
                    foreach (XMLMetaDataStartEndValuePair pair in folder.BackupStartEndValuePairs)
                    {
                        // S and E are always written, with empty text when the value is null,
                        // keeping the S-then-E order that the readers index by position.
                        writer.WriteStartElement("BKSE");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.Start != null)
                            writer.WriteElementString("S", pair.StartAsString);
                        else
                            writer.WriteElementString("S", "");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.End != null)
                            writer.WriteElementString("E", pair.EndAsString);
                        else
                            writer.WriteElementString("E", "");
                        //
                        writer.WriteEndElement();
                    }
                }
                //
                // EXSE (existed since) pairs
                //
                if (folder.ExistedStartEndValuePairs.Count > 0)
                {
                    foreach (XMLMetaDataStartEndValuePair pair in folder.ExistedStartEndValuePairs)
                    {
                        // Same layout as the BKSE block above, under the EXSE name.
                        writer.WriteStartElement("EXSE");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.Start != null)
                            writer.WriteElementString("S", pair.StartAsString);
                        else
                            writer.WriteElementString("S", "");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.End != null)
                            writer.WriteElementString("E", pair.EndAsString);
                        else
                            writer.WriteElementString("E", "");
                        //
                        writer.WriteEndElement();
                    }
                }
                //
                writer.WriteEndElement();
            }
            // File entries are written only after every folder entry, matching the StringBuilder
            // writer.
            foreach (XMLMetaDataFile file in instance.FileDictionary.Values)
            {
                writer.WriteStartElement("FIL");
                // Raw name again, since WriteElementString does the escaping.
                writer.WriteElementString("N", file.Name);
                //
                // BKSE (backup start end pairs)
                //
                if (file.BackupStartEndValuePairs.Count > 0)
                {
                    foreach (XMLMetaDataStartEndValuePair pair in file.BackupStartEndValuePairs)
                    {
                        writer.WriteStartElement("BKSE");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.Start != null)
                            writer.WriteElementString("S", pair.StartAsString);
                        else
                            writer.WriteElementString("S", "");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.End != null)
                            writer.WriteElementString("E", pair.EndAsString);
                        else
                            writer.WriteElementString("E", "");
                        //
                        writer.WriteEndElement();
                    }
                }
                //
                // EXSE (existed since) pairs
                //
                if (file.ExistedStartEndValuePairs.Count > 0)
                {
                    foreach (XMLMetaDataStartEndValuePair pair in file.ExistedStartEndValuePairs)
                    {
                        writer.WriteStartElement("EXSE");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.Start != null)
                            writer.WriteElementString("S", pair.StartAsString);
                        else
                            writer.WriteElementString("S", "");
                        //
                        // modify to only add str if there is a valid nullable value
                        //
                        if (pair.End != null)
                            writer.WriteElementString("E", pair.EndAsString);
                        else
                            writer.WriteElementString("E", "");
                        //
                        writer.WriteEndElement();
                    }
                }
                //
                writer.WriteEndElement();
            }
            // Closes the MD root that was opened before the loops.
            writer.WriteEndElement();
            // Close flushes and releases the file.
            writer.Close();
            writer = null;
        }
        /// <summary>
        /// Reads the whole file through the XmlSerializer mapping of XMLMetaData. Which elements
        /// and members get filled is decided by that type, not by this method; UpdateLists then
        /// runs before the instance is returned.
        /// </summary>
        public XMLMetaData DeserializeWithXmlSerializer(string Path)
        {
            // This freshly created instance is replaced by the deserialized one a few lines below.
            XMLMetaData instance = new XMLMetaData();
            XmlSerializer reader = new XmlSerializer(typeof(XMLMetaData));
            // StreamReader detects a byte order mark, so files from the writers in this class,
            // with or without one, open the same way.
            TextReader textReader = new StreamReader(Path);
            // Malformed XML, or a root the mapping does not expect, makes Deserialize throw
            // InvalidOperationException.
            instance = (XMLMetaData)reader.Deserialize(textReader);
            textReader.Close();
            //
            //################################################################################################################
            //
            // sync the 'public' read-only collections with the serialized ones
            instance.UpdateLists();
            //
            //################################################################################################################
            //
            return instance;
        }
        /// <summary>
        /// Counterpart of DeserializeWithXmlSerializer: CommitLists runs before Serialize reads the
        /// instance, just as UpdateLists runs after Deserialize.
        /// </summary>
        public void SerializeWithXmlSerializer(XMLMetaData instance, string Path)
        {
            instance.CommitLists();
            // The variable named reader is the serializer used here for writing.
            XmlSerializer reader = new XmlSerializer(typeof(XMLMetaData));
            // StreamWriter(Path) overwrites an existing file and writes UTF-8 without a byte order
            // mark.
            TextWriter textWriter = new StreamWriter(Path);
            reader.Serialize(textWriter, instance);
            textWriter.Close();
        }
        /// <summary>
        /// Loads the whole document into memory and walks /MD/FOL and /MD/FIL with XPath. It builds
        /// folder and file objects into InternalReadOnlyFolderList and InternalReadOnlyFileList,
        /// then calls UpdateLists. It depends on position: the name must be the first child, and in
        /// each pair block S must come before E.
        /// </summary>
        public XMLMetaData DeserializeWithXmlDocument(string Path)
        {
            XMLMetaData instance = new XMLMetaData();
            XmlDocument document = new XmlDocument();
            // With no resolver, Load does not fetch any external DTD or entity the file refers to.
            document.XmlResolver = null;
            // Load throws XmlException on malformed XML. Because PreserveWhitespace is false by
            // default, indentation does not show up as child nodes, so the positional indexes
            // below land on elements.
            document.Load(Path);
            //
            // 1. folders
            //
            XmlNodeList folders = document.SelectNodes("/MD/FOL");
            // The absolute path matches only FOL elements directly under an MD root in no
            // namespace; a root with any other name yields an empty list and no folders.
            foreach (XmlNode folder in folders)
            {
                // The name comes from the first child, not from a lookup of N; an empty FOL has no
                // first child, and this line then throws NullReferenceException.
                string folderName = folder.FirstChild.InnerText;
                XMLMetaDataFolder instanceMetaDataFolder = new XMLMetaDataFolder(folderName);
                // Children other than N, BKSE and EXSE match none of the checks below and are
                // passed over.
                foreach (XmlNode folderChild in folder.ChildNodes)
                {
                    // skip the first folder child, which is the name
                    if (folderChild.Name == "N")
                        continue;
                    //
                    // 2. pairs
                    //
                    if (folderChild.Name == "BKSE")
                    {
                        // Indexes 0 and 1 are taken as start and end whatever their element names
                        // are; a block with fewer than two children gets a null node here, and
                        // reading its InnerText then throws.
                        XmlNode start = folderChild.ChildNodes[0];
                        XmlNode end = folderChild.ChildNodes[1];
                        //
                        // get the dates
                        //
                        DateTime? startDate = null;
                        DateTime tempStartDate;
                        // Parsing succeeds only for text in the exact form four-digit year, month
                        // and day joined by hyphens, a space, then 24-hour hours, minutes and
                        // seconds joined by hyphens. Any other text, including the empty text of
                        // <S />, leaves startDate null, and the fixed en-US culture keeps the
                        // result independent of the machine's culture.
                        if (DateTime.TryParseExact(
                            start.InnerText,
                            "yyyy-MM-dd HH-mm-ss",
                            new System.Globalization.CultureInfo("en-US"),
                            System.Globalization.DateTimeStyles.None,
                            out tempStartDate))
                        {
                            startDate = tempStartDate;
                        }
                        DateTime? endDate = null;
                        DateTime tempEndDate;
                        // End text is parsed the same way, so a pair can come back with either
                        // side null on its own.
                        if (DateTime.TryParseExact(
                            end.InnerText,
                            "yyyy-MM-dd HH-mm-ss",
                            new System.Globalization.CultureInfo("en-US"),
                            System.Globalization.DateTimeStyles.None,
                            out tempEndDate))
                        {
                            endDate = tempEndDate;
                        }
                        //
                        // create an instance pair
                        //
                        XMLMetaDataStartEndValuePair pair = new XMLMetaDataStartEndValuePair(startDate, endDate);
                        //
                        // add the pair to the folder
                        //
                        instanceMetaDataFolder.BackupStartEndValuePairs.Add(pair);
                    }
                    // This is a separate if rather than else-if, but the names differ, so at most
                    // one branch runs for a given child.
                    if (folderChild.Name == "EXSE")
                    {
                        // Same positional reading as BKSE: index 0 is the start and index 1 is the
                        // end.
                        XmlNode start = folderChild.ChildNodes[0];
                        XmlNode end = folderChild.ChildNodes[1];
                        //
                        // get the dates
                        //
                        DateTime? startDate = null;
                        DateTime tempStartDate;
                        if (DateTime.TryParseExact(
                            start.InnerText,
                            "yyyy-MM-dd HH-mm-ss",
                            new System.Globalization.CultureInfo("en-US"),
                            System.Globalization.DateTimeStyles.None,
                            out tempStartDate))
                        {
                            startDate = tempStartDate;
                        }
                        DateTime? endDate = null;
                        DateTime tempEndDate;
                        if (DateTime.TryParseExact(
                            end.InnerText,
                            "yyyy-MM-dd HH-mm-ss",
                            new System.Globalization.CultureInfo("en-US"),
                            System.Globalization.DateTimeStyles.None,
                            out tempEndDate))
                        {
                            endDate = tempEndDate;
                        }
                        //
                        // create an instance pair
                        //
                        XMLMetaDataStartEndValuePair pair = new XMLMetaDataStartEndValuePair(startDate, endDate);
                        //
                        // add the pair to the folder
                        //
                        instanceMetaDataFolder.ExistedStartEndValuePairs.Add(pair);
                    }
                }
                // Appended without any name lookup, so two FOL elements with the same name become
                // two separate entries.
                instance.InternalReadOnlyFolderList.Add(instanceMetaDataFolder);
            }
            //
            // 1. files
            //
            XmlNodeList files= document.SelectNodes("/MD/FIL");
            // Files are read exactly like folders, from FIL elements directly under MD.
            foreach (XmlNode file in files)
            {
                // The first child again supplies the name, with the same throw on an empty FIL.
                string fileName = file.FirstChild.InnerText;
                XMLMetaDataFile instanceMetaDataFile = new XMLMetaDataFile(fileName);
                foreach (XmlNode fileChild in file.ChildNodes)
                {
                    // skip the first file child, which is the name
                    if (fileChild.Name == "N")
                        continue;
                    //
                    // 2. pairs
                    //
                    if (fileChild.Name == "BKSE")
                    {
                        // Same positional start and end as the folder branch.
                        XmlNode start = fileChild.ChildNodes[0];
                        XmlNode end = fileChild.ChildNodes[1];
                        //
                        // get the dates
                        //
                        DateTime? startDate = null;
                        DateTime tempStartDate;
                        if (DateTime.TryParseExact(
                            start.InnerText,
                            "yyyy-MM-dd HH-mm-ss",
                            new System.Globalization.CultureInfo("en-US"),
                            System.Globalization.DateTimeStyles.None,
                            out tempStartDate))
                        {
                            startDate = tempStartDate;
                        }
                        DateTime? endDate = null;
                        DateTime tempEndDate;
                        if (DateTime.TryParseExact(
                            end.InnerText,
                            "yyyy-MM-dd HH-mm-ss",
                            new System.Globalization.CultureInfo("en-US"),
                            System.Globalization.DateTimeStyles.None,
                            out tempEndDate))
                        {
                            endDate = tempEndDate;
                        }
                        //
                        // create an instance pair
                        //
                        XMLMetaDataStartEndValuePair pair = new XMLMetaDataStartEndValuePair(startDate, endDate);
                        //
                        // add the pair to the file
                        //
                        instanceMetaDataFile.BackupStartEndValuePairs.Add(pair);
                    }
                    if (fileChild.Name == "EXSE")
                    {
                        // Same positional reading for file EXSE blocks.
                        XmlNode start = fileChild.ChildNodes[0];
                        XmlNode end = fileChild.ChildNodes[1];
                        //
                        // get the dates
                        //
                        DateTime? startDate = null;
                        DateTime tempStartDate;
                        if (DateTime.TryParseExact(
                            start.InnerText,
                            "yyyy-MM-dd HH-mm-ss",
                            new System.Globalization.CultureInfo("en-US"),
                            System.Globalization.DateTimeStyles.None,
                            out tempStartDate))
                        {
                            startDate = tempStartDate;
                        }
                        DateTime? endDate = null;
                        DateTime tempEndDate;
                        if (DateTime.TryParseExact(
                            end.InnerText,
                            "yyyy-MM-dd HH-mm-ss",
                            new System.Globalization.CultureInfo("en-US"),
                            System.Globalization.DateTimeStyles.None,
                            out tempEndDate))
                        {
                            endDate = tempEndDate;
                        }
                        //
                        // create an instance pair
                        //
                        XMLMetaDataStartEndValuePair pair = new XMLMetaDataStartEndValuePair(startDate, endDate);
                        //
                        // add the pair to the file
                        //
                        instanceMetaDataFile.ExistedStartEndValuePairs.Add(pair);
                    }
                }
                // As with folders, a repeated file name gives a second entry rather than a merge.
                instance.InternalReadOnlyFileList.Add(instanceMetaDataFile);
            }
            //
            //################################################################################################################
            //
            // sync the 'public' read-only collections with the serialized ones
            instance.UpdateLists();
            //
            //################################################################################################################
            //
            return instance;
        }
        /// <summary>
        /// Makes one forward-only pass, switching on the name of each node the reader stops on.
        /// Three cursor variables track the folder or file and the pair most recently opened. Names
        /// and pairs attach to whichever of folder or file FlagFileOrFolder points at. The result
        /// fills FolderDictionary and FileDictionary directly and skips UpdateLists.
        /// </summary>
        public XMLMetaData DeserializeWithXmlTextReader_NoInternalLists(string Path)
        {
            XMLMetaData instance = new XMLMetaData();
            XmlTextReader document = new XmlTextReader(Path);
            // Ignore makes the reader skip a DOCTYPE instead of processing it.
            document.DtdProcessing = DtdProcessing.Ignore;
            XMLMetaDataFolder tempFolder = null;
            XMLMetaDataFile tempFile = null;
            // The cursors stay null until their first start tag; an S or E met before any BKSE or
            // EXSE would therefore dereference a null tempPair.
            XMLMetaDataStartEndValuePair tempPair = null;
            // Worked example: a FOL start sets true, so the following N, BKSE and EXSE go to the
            // folder until a FIL start sets it back to false.
            bool FlagFileOrFolder = false; // true = folder, false = file
            // Read visits every node, including end tags, whitespace and the declaration; nodes
            // whose names match no case fall through to default.
            while (document.Read())
            {
                // An end tag has the same Name as its start tag, which is why FOL, FIL, BKSE and
                // EXSE check IsStartElement before acting.
                switch (document.Name)
                {
                    case "MD":
                        // do nothing
                        break;
                    case "FOL":
                        if (document.IsStartElement())
                        {
                            // The new folder has no name yet; it is keyed into the dictionary only
                            // once its N element is read.
                            tempFolder = new XMLMetaDataFolder();
                            FlagFileOrFolder = true;
                        }
                        break;
                    case "FIL":
                        if (document.IsStartElement())
                        {
                            tempFile = new XMLMetaDataFile();
                            FlagFileOrFolder = false;
                        }
                        break;
                    case "N":
                        // this is a call to read the element text from the content position                       
                        if (FlagFileOrFolder) // folder
                        {
                            // ReadElementContentAsString returns the text and moves the reader
                            // past the N end tag. The folder is added to the dictionary as soon as
                            // its name is known, and pairs read afterwards still land in it
                            // because the dictionary holds the same object.
                            tempFolder.Name = document.ReadElementContentAsString();
                            // here add the node to the instance dictionary
                            instance.FolderDictionary.Add(tempFolder.Name, tempFolder);
                        }
                        else // file
                        {
                            // Same handling for files, keyed into FileDictionary by name.
                            tempFile.Name = document.ReadElementContentAsString();
                            // here add the node to the instance dictionary
                            instance.FileDictionary.Add(tempFile.Name, tempFile);
                        }
                        break;
                    case "BKSE":
                        if (document.IsStartElement())
                        {
                            // The empty pair goes into its list before its S and E are read; they
                            // are filled in later through tempPair, which refers to the same
                            // object.
                            tempPair = new XMLMetaDataStartEndValuePair();
                            // determine if this is a folder or file
                            if (FlagFileOrFolder) // folder
                            {
                                tempFolder.BackupStartEndValuePairs.Add(tempPair);
                            }
                            else // file
                            {
                                tempFile.BackupStartEndValuePairs.Add(tempPair);
                            }
                        }
                        break;
                    case "EXSE":
                        if (document.IsStartElement())
                        {
                            // Same as BKSE, but the pair goes into the existed-since list of the
                            // current folder or file.
                            tempPair = new XMLMetaDataStartEndValuePair();
                            // determine if this is a folder or file
                            if (FlagFileOrFolder) // folder
                            {
                                tempFolder.ExistedStartEndValuePairs.Add(tempPair);
                            }
                            else // file
                            {
                                tempFile.ExistedStartEndValuePairs.Add(tempPair);
                            }
                        }
                        break;
                    case "S":
                        // S always goes to the most recent pair, whether it came from BKSE or
                        // EXSE, and the text is handed to StartAsString as read, so <S /> passes
                        // an empty string.
                        tempPair.StartAsString = document.ReadElementContentAsString();
                        break;
                    case "E":
                        // E is handled like S, through EndAsString on the same current pair.
                        tempPair.EndAsString = document.ReadElementContentAsString();
                        break;
                    // Whitespace nodes have an empty name, and together with the declaration and
                    // any unknown element they land here and are ignored.
                    default:
                        break;
                }
            }
            // Close releases the file handle before the instance is returned.
            document.Close();
            document = null;
            // Returned without UpdateLists, so only the dictionaries reflect what was read.
            return instance;
        }
    }
}
