/*
 * Saves and loads XMLErrors documents as plain XML with XmlSerializer under the master path's
 * DATA_DIR\ERROR_DIR folder. The overloads that take a module name keep one file per module and
 * snapshot second, named from the snapshot time. The others share a single RestoreErrors.xml.
 * Every method catches all exceptions and reports only SUCCESS or FAILURE, closing its writer or
 * reader first.
 */
namespace Fenriro.Common {
  using System;
  using System.Xml.Serialization;

  // Errors/Warnings are NOT encrypted.
  public static class XMLErrorsFile
  {
    public static Definitions.ReturnResult SetDocument(ref XMLErrors Errors, string ModuleName){
      System.IO.TextWriter tw = null;
      try {

        // The trailing backslash lets the file name be appended directly below. The folder is
        // created on demand, so a new module needs no setup.
        string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + Fenriro.Common.Properties.FileNames.Default.ERROR_DIR + @"\" + ModuleName + @"\";
        if (!System.IO.Directory.Exists(MasterFile)) {
          System.IO.Directory.CreateDirectory(MasterFile);
        }
        // The name is the zero-padded year-month-day, a space, then hour-minute-second joined by
        // hyphens, plus .xml; hour 9, minute 5 and second 7 give 09-05-07. Sub-second parts are
        // dropped, so two saves for one module within the same second write the same file and the
        // later replaces the earlier.
        MasterFile = MasterFile + Errors.SnapshotTime.Year.ToString("0000") + "-" + Errors.SnapshotTime.Month.ToString("00") + "-" + Errors.SnapshotTime.Day.ToString("00") + " " + Errors.SnapshotTime.Hour.ToString("00") + "-" + Errors.SnapshotTime.Minute.ToString("00") + "-" + Errors.SnapshotTime.Second.ToString("00") + ".xml";
        XmlSerializer serializer = new XmlSerializer(typeof(XMLErrors));
        tw = new System.IO.StreamWriter(MasterFile);
        serializer.Serialize(tw, Errors);
        tw.Close();
        return Definitions.ReturnResult.SUCCESS;
      } catch {
        if (tw != null) {
          tw.Close();
        }
        return Definitions.ReturnResult.FAILURE;
      }
    }
    /// <summary>
    /// Every call replaces RestoreErrors.xml, so only the most recent document of this kind is
    /// kept.
    /// </summary>
    public static Definitions.ReturnResult SetDocument(ref XMLErrors Errors)
    {
      System.IO.TextWriter tw = null;
      try {
        string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + Fenriro.Common.Properties.FileNames.Default.ERROR_DIR + @"\";
        if (!System.IO.Directory.Exists(MasterFile))
        {
          System.IO.Directory.CreateDirectory(MasterFile);
        }
        MasterFile = MasterFile + "RestoreErrors.xml";
        XmlSerializer serializer = new XmlSerializer(typeof(XMLErrors));
        tw = new System.IO.StreamWriter(MasterFile);
        serializer.Serialize(tw, Errors);
        tw.Close();
        return Definitions.ReturnResult.SUCCESS;
      }
      catch
      {
        if (tw != null)
        {
          tw.Close();
        }
        return Definitions.ReturnResult.FAILURE;
      }
    }



    /// <summary>
    /// SnapshotTime must match the saved one to the second, since the path is rebuilt with the same
    /// pattern as SetDocument. The directory is not created here, so a missing folder just ends in
    /// FAILURE.
    /// </summary>
    public static Definitions.ReturnResult GetDocument(ref XMLErrors xResults, string ModuleName, DateTime SnapshotTime) {
      // xResults is replaced before any reading, so on FAILURE the caller gets an empty XMLErrors,
      // never the object it passed in.
      xResults = new XMLErrors();
      System.IO.TextReader tr = null;
      string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + Fenriro.Common.Properties.FileNames.Default.ERROR_DIR + @"\" + ModuleName + @"\";
      MasterFile = MasterFile + SnapshotTime.Year.ToString("0000") + "-" + SnapshotTime.Month.ToString("00") + "-" + SnapshotTime.Day.ToString("00") + " " + SnapshotTime.Hour.ToString("00") + "-" + SnapshotTime.Minute.ToString("00") + "-" + SnapshotTime.Second.ToString("00") + ".xml";
      try {
        XmlSerializer serializer = new XmlSerializer(typeof(XMLErrors));
        tr = new System.IO.StreamReader(MasterFile);
        xResults = (XMLErrors)serializer.Deserialize(tr);
        tr.Close();
      } catch {
        if (tr != null) {
          tr.Close();
        }
        return Definitions.ReturnResult.FAILURE;
      }
      return Definitions.ReturnResult.SUCCESS;
    }
    public static Definitions.ReturnResult GetDocument(ref XMLErrors xResults)
    {
      xResults = new XMLErrors();
      string MasterFile = XMLMasterFile.GetMasterPath() + @"\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + Fenriro.Common.Properties.FileNames.Default.ERROR_DIR + @"\";
      MasterFile = MasterFile + "RestoreErrors.xml";
      System.IO.TextReader tr = null;
      try
      {
        XmlSerializer serializer = new XmlSerializer(typeof(XMLErrors));
        tr = new System.IO.StreamReader(MasterFile);
        xResults = (XMLErrors)serializer.Deserialize(tr);
        tr.Close();
      }
      catch
      {
        if (tr != null)
        {
          tr.Close();
        }
        return Definitions.ReturnResult.FAILURE;
      }
      return Definitions.ReturnResult.SUCCESS;
    }
  }

}
