/*
 * Stores the sync results as an XML log in the DATA_DIR subfolder of the master path, named by the
 * SYNCLOG setting. SetDocument creates that subfolder if needed and then overwrites the log, and
 * GetDocument reads it back.
 */
namespace Fenriro.Common {

  public static class XMLSyncLog {

    public static Definitions.ReturnResult SetDocument(ref XMLSyncCollection xResults) {
      System.IO.TextWriter tw = null;
      try {

        string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + Fenriro.Common.Properties.FileNames.Default.SYNCLOG;
        // StreamWriter does not create missing folders, so the save would fail here without this
        // step.
        if (!System.IO.Directory.Exists(WhCopyUtilities.PathGetDirectoryName(MasterFile))) {
          System.IO.Directory.CreateDirectory(WhCopyUtilities.PathGetDirectoryName(MasterFile));
        }
        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XMLSyncCollection));
        tw = new System.IO.StreamWriter(MasterFile);
        serializer.Serialize(tw, xResults);
        tw.Close();
        return Definitions.ReturnResult.SUCCESS;
      } catch {
        if (tw != null) {
          tw.Close();
        }
        return Definitions.ReturnResult.FAILURE;
      }
    }
    public static Definitions.ReturnResult GetDocument(ref XMLSyncCollection xResults) {
      // The caller's collection is replaced with an empty one first, so its earlier contents are
      // lost even when loading fails.
      xResults = new XMLSyncCollection();
      System.IO.TextReader tr = null;
      // The path is built outside the try, so an exception here reaches the caller instead of
      // becoming FAILURE.
      string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + Fenriro.Common.Properties.FileNames.Default.SYNCLOG;
      try {
        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XMLSyncCollection));
        tr = new System.IO.StreamReader(MasterFile);
        xResults = (XMLSyncCollection)serializer.Deserialize(tr);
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
