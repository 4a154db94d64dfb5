/*
 * Saves and loads a module's include/exclude collection as XML with XmlSerializer at
 * GetMasterPath()\DATA_DIR\CHANGES_DIR\<ModuleName>\IncludeExclude.xml. Both methods create the
 * module folder if it is missing and report serializer errors as FAILURE instead of throwing.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Fenriro.Common
{
    public static class XMLIncludeExcludeFile
    {
        public static Definitions.ReturnResult SetDocument(ref XMLIncludeExcludeCollection IncExcCollection, String ModuleName)
        {
            TextWriter textWriter = null;
            try
            {
                // Entries with a blank path are set to null in the caller's collection before
                // writing. Because of the else-if, Include is checked only when Exclude is null.
                foreach (XMLIncludeExcludeWithAction action in IncExcCollection.XIncExcList)
                {
                    if (action.Exclude != null)
                    {
                        if (action.Exclude.Path == "")
                            action.Exclude = null;
                    }
                    else if (action.Include != null && action.Include.Path == "")
                        action.Include = null;
                }
                string destinationPath = XMLMasterFile.GetMasterPath() + @"\" + Properties.FileNames.Default.DATA_DIR + @"\" + Properties.FileNames.Default.CHANGES_DIR + @"\" + ModuleName + @"\";
                if (!Directory.Exists(destinationPath))
                    Directory.CreateDirectory(destinationPath);
                destinationPath += @"IncludeExclude.xml";
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(XMLIncludeExcludeCollection));
                // StreamWriter overwrites any existing file, so a failure during Serialize can
                // leave a partly written file behind.
                textWriter = new StreamWriter(destinationPath);
                xmlSerializer.Serialize(textWriter, IncExcCollection);
                textWriter.Close();
                return Definitions.ReturnResult.SUCCESS;
            }
            catch
            {
                if (textWriter != null)
                    textWriter.Close();
                return Definitions.ReturnResult.FAILURE;
            }
        }

        public static Definitions.ReturnResult GetDocument(out XMLIncludeExcludeCollection IncExcCollection, string ModuleName)
        {
            IncExcCollection = new XMLIncludeExcludeCollection();
            string destinationPath = XMLMasterFile.GetMasterPath() + @"\" + Properties.FileNames.Default.DATA_DIR + @"\" + Properties.FileNames.Default.CHANGES_DIR + @"\" + ModuleName + @"\";
            // The folder is created outside the try, so an IO error here propagates instead of
            // returning FAILURE.
            if (!Directory.Exists(destinationPath))
                Directory.CreateDirectory(destinationPath);

            destinationPath += @"IncludeExclude.xml";
            TextReader textReader = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(XMLIncludeExcludeCollection));
                textReader = new StreamReader(destinationPath);
                // When the file is missing or the XML is malformed, IncExcCollection stays the
                // empty collection created at the top.
                IncExcCollection = (XMLIncludeExcludeCollection)xmlSerializer.Deserialize(textReader);
                textReader.Close();
                return Definitions.ReturnResult.SUCCESS;
            }

            catch { if (textReader != null)    textReader.Close(); return Definitions.ReturnResult.FAILURE; }
        }
    }
}
