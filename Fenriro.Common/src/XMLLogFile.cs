/*
 * Saves and loads XMLLog change logs as plain XML, in one folder per module below
 * DATA_DIR\CHANGES_DIR under the master path, with one file per module and snapshot second. Both
 * methods catch every exception and report only SUCCESS or FAILURE.
 */
namespace Fenriro.Common {
  using System;
  using System.Xml.Serialization;

  // Changes Logs are NOT encrypted.
  public static class XMLLogFile {
    public static Definitions.ReturnResult SetDocument(ref XMLLog xLog, string ModuleName) {
      System.IO.TextWriter tw = null;
      try {

        string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + Fenriro.Common.Properties.FileNames.Default.CHANGES_DIR + @"\" + ModuleName + @"\";
        if (!System.IO.Directory.Exists(MasterFile)) {
          System.IO.Directory.CreateDirectory(MasterFile);
        }
        // The name comes from xLog.SnapshotTime as zero-padded year-month-day, a space, and
        // hour-minute-second joined by hyphens. GetDocument rebuilds the same name, so both sides
        // must keep this pattern in step. A second log for one module in the same second replaces
        // the first.
        MasterFile = MasterFile + xLog.SnapshotTime.Year.ToString("0000") + "-" + xLog.SnapshotTime.Month.ToString("00") + "-" + xLog.SnapshotTime.Day.ToString("00") + " " + xLog.SnapshotTime.Hour.ToString("00") + "-" + xLog.SnapshotTime.Minute.ToString("00") + "-" + xLog.SnapshotTime.Second.ToString("00") + ".xml";
        XmlSerializer serializer = new XmlSerializer(typeof(XMLLog));
        tw = new System.IO.StreamWriter(MasterFile);
        serializer.Serialize(tw, xLog);
        tw.Close();
        return Definitions.ReturnResult.SUCCESS;
      } catch {
        if (tw != null) {
          tw.Close();
        }
        return Definitions.ReturnResult.FAILURE;
      }
    }
    public static Definitions.ReturnResult GetDocument(ref XMLLog xLog, string ModuleName, DateTime SnapshotTime) {
      // Reset before reading, so a failed read leaves the caller an empty XMLLog rather than its
      // earlier object.
      xLog = new XMLLog();
      System.IO.TextReader tr = null;
      string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + Fenriro.Common.Properties.FileNames.Default.CHANGES_DIR + @"\" + ModuleName + @"\";
      MasterFile = MasterFile + SnapshotTime.Year.ToString("0000") + "-" + SnapshotTime.Month.ToString("00") + "-" + SnapshotTime.Day.ToString("00") + " " + SnapshotTime.Hour.ToString("00") + "-" + SnapshotTime.Minute.ToString("00") + "-" + SnapshotTime.Second.ToString("00") + ".xml";
      try {
        XmlSerializer serializer = new XmlSerializer(typeof(XMLLog));
        tr = new System.IO.StreamReader(MasterFile);
        xLog = (XMLLog)serializer.Deserialize(tr);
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
