/*
 * Saves and loads the file-count collection as one XML document in the master folder, named by the
 * FILECOUNTS setting. Both methods build the same path, so GetDocument reads exactly what
 * SetDocument wrote. Any exception closes the open stream and becomes a FAILURE result.
 */
namespace Fenriro.Common {
  public static class XMLFileCountsFile {
    public static Definitions.ReturnResult SetDocument(XMLFileCountsCollection xCollection) {
      System.IO.TextWriter tw = null;
      try {
        string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.FILECOUNTS;
        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XMLFileCountsCollection));
        // StreamWriter creates the file or overwrites an existing one, so each save replaces the
        // whole document.
        tw = new System.IO.StreamWriter(MasterFile);
        serializer.Serialize(tw, xCollection);
        tw.Close();
        return Definitions.ReturnResult.SUCCESS;
      } catch {
        if (tw != null) {
          tw.Close();
        }
        return Definitions.ReturnResult.FAILURE;
      }
    }
    public static Definitions.ReturnResult GetDocument(out XMLFileCountsCollection xCollection) {
      // Set before the try so the out value is an empty collection, not null, when reading fails.
      xCollection = new XMLFileCountsCollection();
      System.IO.TextReader tr = null;
      try {
        string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.FILECOUNTS;
        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XMLFileCountsCollection));
        tr = new System.IO.StreamReader(MasterFile);
        xCollection = (XMLFileCountsCollection)serializer.Deserialize(tr);
        tr.Close();
      } catch {
        if (tr != null) {
          tr.Close();
        }
        return Definitions.ReturnResult.FAILURE;
      }
      return Definitions.ReturnResult.SUCCESS;
    }
  }
}
