/*
 * Loads and saves the program's master configuration, an XMLMaster stored as XML in a per-user or
 * machine-wide folder, with a binary twin, a .bak copy and a rolling archive kept as fallbacks.
 * SetDocument moves the previous master into .bak and a timestamped ConfigArchive file before it
 * writes the new XML and its .bin twin. GetDocument reads the XML through a temporary copy. When
 * that fails, it tries the .bin twin, then the .bak file and then, when asked, the newest readable
 * archive, and it saves whatever it recovered back through SetDocument. The restore and
 * cached-master methods read or write masters in other places with the same XmlSerializer. The
 * load and save methods that return bool report false on success and true on failure.
 */
namespace Fenriro.Common {
  using System;
  using System.Collections.Generic;
  using System.Xml.Serialization;

  using System.Threading;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;
  using System.IO;

  public static class XMLMasterFile {

    public enum ChildNodeType { FILE_SYSTEM }

    /// <summary>
    /// Order matters here: the existing .bak is archived first, then the current master becomes the
    /// new .bak, and only then is the new XML written, so a write that fails partway still leaves
    /// the previous master in .bak. ExOut holds a placeholder exception unless something throws.
    /// </summary>
    public static bool SetDocument(ref XMLMaster Master, out System.Exception ExOut) {
      ExOut = new System.Exception();
      System.IO.TextWriter tw = null;
      System.IO.TextWriter twb = null;
      System.IO.FileStream fileWriteStream = null;
      try {
        string MasterFile = GetMasterFile();
        XmlSerializer serializer = new XmlSerializer(typeof(XMLMaster));
        if (System.IO.File.Exists(MasterFile)) {
          // 3.0.11 Backup the Master file in the ConfigArchive folder that will be retained for the last 200 changes
          if (File.Exists(MasterFile + ".bak")) {
            WhCopyUtilities.CheckDirectory(WhCopyUtilities.AddFinalSlashToPath(GetMasterPath()) + "ConfigArchive");
            // The name ends in the local time as yyyy-MM-dd HH-mm-ss, the pattern
            // ReturnTimeStampArchive parses back. A master named M.xml saved at 14:05:09 gets an
            // archive ending "M.xml-<year>-<month>-<day> 14-05-09.bak". Two saves in the same
            // second share one name, and the later copy overwrites the earlier one.
            string ArchiveName = WhCopyUtilities.AddFinalSlashToPath(GetMasterPath()) + @"ConfigArchive\" + GetMasterFileName() + "-" + System.DateTime.Now.Year.ToString("0000") + "-" + System.DateTime.Now.Month.ToString("00") + "-" + System.DateTime.Now.Day.ToString("00") + " " + System.DateTime.Now.Hour.ToString("00") + "-" + System.DateTime.Now.Minute.ToString("00") + "-" + System.DateTime.Now.Second.ToString("00") + ".bak";
            System.IO.File.Copy(MasterFile + ".bak", ArchiveName, true);

            // Cleanup the folder so it only contains 200 change files, just in case this runs forever
            try {
              int CountFiles = System.IO.Directory.GetFiles(WhCopyUtilities.AddFinalSlashToPath(GetMasterPath()) + "ConfigArchive").Length;
              // Pruning starts only above 300 files, and then it deletes the oldest in timestamp
              // order until 200 remain: 301 files lose their 101 oldest. A name without a readable
              // stamp sorts by its last write time. Two files with the same key make
              // SortedList.Add throw, which the empty catch turns into no pruning on this save.
              if (CountFiles > 300) {
                string[] Files = System.IO.Directory.GetFiles(WhCopyUtilities.AddFinalSlashToPath(GetMasterPath()) + "ConfigArchive");
                SortedList<DateTime, string> ArchiveFiles = new SortedList<DateTime, string>();
                foreach (string file in Files) {
                  ArchiveFiles.Add(WhCopyUtilities.ReturnTimeStampArchive(file), file);
                }
                int CountDeleted = 0;
                foreach (var file in ArchiveFiles) {
                  WhCopyUtilities.FileSafeDelete(file.Value);
                  CountDeleted++;
                  if (CountFiles - CountDeleted <= 200) {
                    break;
                  }
                }
              }
            } catch { }
          }
          // The master being replaced becomes the .bak that GetDocument falls back to.
          System.IO.File.Copy(MasterFile, MasterFile + ".bak", true);
        }
        tw = new System.IO.StreamWriter(MasterFile);
        if (tw != null) {
          serializer.Serialize(tw, Master);
        }
        System.Threading.Thread.Sleep(10);
        //2.1.0.8
        try {
          // The binary twin uses the same path with .bin in place of .xml. It is deleted and then
          // recreated with CreateNew. Any failure in this block is swallowed, so once the XML is
          // written the call reports success.
          if (File.Exists(MasterFile.Replace(".xml", ".bin"))) {
            File.Delete(MasterFile.Replace(".xml", ".bin"));
          }
          if (System.IO.File.Exists(MasterFile.Replace(".xml", ".bin")) == false) {
            fileWriteStream = new System.IO.FileStream(MasterFile.Replace(".xml", ".bin"), System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.None);
            IFormatter br = new BinaryFormatter();
            br.Serialize(fileWriteStream, Master);
            fileWriteStream.Close();
            fileWriteStream = null;
          }
        } catch { }
        return false;
      } catch (System.Exception exc) {
        ExOut = exc;
        return true;
      } finally {
        if (tw != null) {
          tw.Close();
        }

        if (twb != null) {
          twb.Close();
        }
        if (fileWriteStream != null) {
          fileWriteStream.Close();
        }
      }
    }
    /// <summary>
    /// The binary master is read back only as the types a master is made of: the classes of this
    /// assembly, enums and lists of those. Any other type in the file fails the read.
    /// </summary>
    class MasterBinder : SerializationBinder {
      /// <summary>
      /// BinaryFormatter calls this for each type named in the stream; throwing here aborts
      /// Deserialize, which GetDocumentBinary reports as failure.
      /// </summary>
      public override Type BindToType(string assemblyName, string typeName) {
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (!IsMasterType(type)) {
          throw new SerializationException("Not a type of the master file: " + typeName);
        }
        return type;
      }

      static bool IsMasterType(Type type) {
        // A null type, from a name Type.GetType could not resolve, is rejected. Lists are checked
        // through their element type recursively, so List<List<T>> passes only when T does.
        return type != null && (type.Assembly == typeof(XMLMaster).Assembly || type.IsEnum
          || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && IsMasterType(type.GetGenericArguments()[0])));
      }
    }

    /// <summary>
    /// Reads the .bin twin of the master and returns false only when Master was replaced by the
    /// deserialized object, true otherwise. The copy it reads from is deleted in finally either
    /// way.
    /// </summary>
    static bool GetDocumentBinary(ref XMLMaster Master){
      FileStream fileReadStream = null;
      string str = null;
      string str2 = "";
      try
      { 
        str = GetMasterFile();
        // 3.0.45 Change from xmb to matching bin
        str = str.Replace(".xml", ".bin");
        // A random suffix gives each read its own copy, so the live .bin file is not held open
        // while it is parsed.
        str2 = str + Path.GetRandomFileName();
        File.Copy(str, str2, true);
        if (File.Exists(str2)){
          fileReadStream = new FileStream(str2, System.IO.FileMode.Open, FileAccess.Read, FileShare.None);
          IFormatter fmt = new BinaryFormatter();
          fmt.Binder = new MasterBinder();
          Master = (XMLMaster)fmt.Deserialize(fileReadStream);
          fileReadStream.Close();
          fileReadStream = null;
          return false;
        }
        return true;
      }
      catch{
        return true;
      }
      finally{
        if (fileReadStream != null){
          fileReadStream.Close();
        }
        try { if (str2 != "" && File.Exists(str2)){
            File.Delete(str2);
          }
        }
        catch { }
      }
    }
    /// <summary>
    /// Sources are tried in this order: the XML master, the .bin twin, the .bak XML, and with
    /// TryArchive the archives from newest to oldest. FallBack receives an archive's timestamp only
    /// when that archive was loaded, otherwise it stays DateTime.MinValue. Without TryArchive, the
    /// whole chain is repeated up to three more times, 3 seconds apart, before true is returned.
    /// </summary>
    public static bool GetDocument(ref XMLMaster Master, bool TryArchive, out DateTime FallBack, out System.Exception ExOut) {
      ExOut = new System.Exception();
      System.IO.TextReader tr = null;
      System.IO.TextReader trb = null;
      string MasterFile = null;
      bool Is2XFile = false;
      string CopiedFile = "";
      string CopiedFileBin = "";
      FallBack = DateTime.MinValue;
      int retries = 3;
      if (TryArchive) {  // if we catch an exception working on an archive, its not worth retrying and repeating retry 3 more times
        retries = 0;
      }
      bool Retry = false;
      while (true) {
        try {
          MasterFile = GetMasterFile();
          if (System.IO.File.Exists(MasterFile)) {
            // The master is parsed from a randomly named copy beside it, deleted in finally, so
            // the live file is not kept open while it is read.
            CopiedFile = MasterFile + System.IO.Path.GetRandomFileName();
            File.Copy(MasterFile, CopiedFile, true);
              tr = new System.IO.StreamReader(CopiedFile);
          }
          XmlSerializer serializer = new XmlSerializer(typeof(XMLMaster));
          try {
            Master = (XMLMaster)serializer.Deserialize(tr);
          } catch (System.Exception first) {
            // ExOut keeps this first error even when a later fallback succeeds and the method
            // returns false.
            ExOut = first;
            // Deserialization exception.  This usually indicates the format has changed, which means we've upgraded.
            try {
              // GetDocumentBinary returns false on success, so this branch means the .bin twin was
              // loaded.
              if (!GetDocumentBinary(ref Master)){
                Is2XFile = true;
              }
              else if (System.IO.File.Exists(MasterFile + ".bak")) {
                CopiedFileBin = MasterFile + ".bak" + System.IO.Path.GetRandomFileName();
                File.Copy(MasterFile + ".bak", CopiedFileBin, true);
                trb = new System.IO.StreamReader(CopiedFileBin);
                Master = (XMLMaster)serializer.Deserialize(trb);
                Is2XFile = true;
              } else {
                throw new System.Exception("Bak file does not exist. Original Exception = " + first.Message);
              }
            }
            catch (System.Exception second) {
              ExOut = new System.Exception("Cannot get backup: Exception 1 = " + first.Message + ", Exception 2 = " + second.Message);
              //2.1.0.19 add an attempt to deserialize ConfigArchive files
              if(TryArchive) {
                string ArchFolder = WhCopyUtilities.AddFinalSlashToPath(GetMasterPath()) + "ConfigArchive";
                try {
                  if (System.IO.Directory.Exists(ArchFolder)) {
                    if(System.IO.Directory.Exists(ArchFolder + "_copy")) {
                      WhCopyUtilities.Win32DeleteDirectory(ArchFolder + "_copy");
                    }
                    // The archive folder is copied to ConfigArchive_copy, after any earlier copy
                    // is deleted, and only the copy is read. The copy is deleted after a
                    // successful load; after a failure it stays until the next attempt removes it.
                    WhCopyUtilities.Win32RawCopyDirectory(ArchFolder, ArchFolder + "_copy");
                    ArchFolder += "_copy";
                    string[] Files = System.IO.Directory.GetFiles(ArchFolder, "*.bak");
                    if (Files.Length == 0) { throw new System.Exception("No archive files"); }
                    SortedList<DateTime, string> ArchiveFiles = new SortedList<DateTime, string>();
                    foreach (string file in Files) {
                      ArchiveFiles.Add(WhCopyUtilities.ReturnTimeStampArchive(file), file);                      
                    }
                    bool Success = false;
                    // SortedList keeps its keys ascending, so counting down from the last index
                    // tries the newest archive first. Each file that fails to parse costs a 5
                    // second pause before the next older one is tried.
                    for (int i = ArchiveFiles.Count-1; i >= 0; i--) {
                      TextReader PassTr = null;
                      try {
                        PassTr = new StreamReader(ArchiveFiles.Values[i]);
                        Master = (XMLMaster)serializer.Deserialize(PassTr);
                        Success = true;
                        FallBack = ArchiveFiles.Keys[i];
                        break;
                      } catch { PassTr.Close(); PassTr = null; Thread.Sleep(5000);}
                      finally { if (PassTr != null) {PassTr.Close(); PassTr = null;} Thread.Sleep(100);}
                    }
                    if (!Success){
                      throw new System.Exception("Cannot load any archive file");
                    }
                    WhCopyUtilities.Win32DeleteDirectory(ArchFolder);
                    Is2XFile = true;
                  } else {
                    throw new System.Exception("No archive folder");
                  }
                }
                catch(System.Exception third) {
                  ExOut = new System.Exception("Cannot get backup: Exception 1 = " + first.Message + ", Exception 2 = " + second.Message + ", Exception 2 = " + third.Message);
                  if (retries-- > 0) {
                    System.Threading.Thread.Sleep(3000);
                    Retry = true;
                  } else { return true; }
                }
              } else {
                if (retries-- > 0) {
                  System.Threading.Thread.Sleep(3000);
                  Retry = true;
                } else { return true; }
              }
            }
          }
          if (Retry) {
            Retry = false;
						continue;
          }
          return false;
        } catch (System.Exception exc) {
          ExOut = exc;
          return true;
        } finally {
          if (tr != null) {
            tr.Close();
          }
          if (trb != null) {
            trb.Close();
          }
          // Every recovery path sets Is2XFile, and the recovered master is then saved again
          // through SetDocument. That save moves the unreadable XML into .bak and the old .bak
          // into the archive before rewriting the XML. The save's own error is ignored.
          if (Is2XFile) {
            Thread.Sleep(200);
            System.Exception SetEx;
            SetDocument(ref Master, out SetEx);

          }
          try { if (CopiedFile != "" && File.Exists(CopiedFile)){
              File.Delete(CopiedFile);
            }
            if (CopiedFileBin != "" && File.Exists(CopiedFileBin)) {
              File.Delete(CopiedFileBin);
            }
          }
          catch { }
        }
      } // while true, retry till max retries     
    }

    
    /// <summary>
    /// Loads a master from an explicit file rather than from the product's master path. It tries
    /// FileName, then FileName.xmb. If both fail, it copies FileName.bak over FileName and
    /// FileName.xmb.bak over FileName.xmb and tries the same two again, so this fallback overwrites
    /// those files on disk.
    /// </summary>
    public static Definitions.ReturnResult GetRestoreDocument(out XMLMaster Master, string FileName) {
      Master = new XMLMaster();
      System.IO.TextReader tr = null;
      System.IO.TextReader trb = null;
      try {
        XmlSerializer serializer = new XmlSerializer(typeof(XMLMaster));
        if (System.IO.File.Exists(FileName)) {
          tr = new System.IO.StreamReader(FileName);
        }
        if (System.IO.File.Exists(FileName + ".xmb")) {
          trb = new System.IO.StreamReader(FileName + ".xmb");
        }
        // A missing FileName makes this StreamReader throw FileNotFoundException, which the outer
        // catch turns into FAILURE.
        if (tr == null) {
          tr = new System.IO.StreamReader(FileName);
        }
        try {
          Master = (XMLMaster)serializer.Deserialize(tr);
        } catch {
          try {
            Master = (XMLMaster)serializer.Deserialize(trb);
          } catch {
            try {
              if (tr != null) {
                tr.Close();
              }
              if (trb != null) {
                trb.Close();
              }
              if (System.IO.File.Exists(FileName + ".bak")) {
                System.IO.File.Copy(FileName + ".bak", FileName, true);
              }
              if (System.IO.File.Exists(FileName + ".xmb.bak")) {
                System.IO.File.Copy(FileName + ".xmb.bak", FileName + ".xmb", true);
              }
              if (System.IO.File.Exists(FileName)) {
                tr = new System.IO.StreamReader(FileName);
              }
              if (System.IO.File.Exists(FileName + ".xmb")) {
                trb = new System.IO.StreamReader(FileName + ".xmb");
              }
              Master = (XMLMaster)serializer.Deserialize(tr);
              // 2.1.0.11 Support cfg files in .xmb format as well as .xml
            } catch {
              try {
                Master = (XMLMaster)serializer.Deserialize(trb);
                // 2.1.0.11
              } catch {
                return Definitions.ReturnResult.FAILURE;
              }
            }
          }
        }
        return Definitions.ReturnResult.SUCCESS;
      } catch {
        return Definitions.ReturnResult.FAILURE;
      } finally {
        if (tr != null) {
          tr.Close();
        }
        if (trb != null) {
          trb.Close();
        }
      }
    }


    /// <summary>
    /// Returns true when the master file is missing or can be opened for reading and writing. After
    /// a 200 ms pause it tries up to 21 times, 500 ms apart, about 10.5 seconds in all, before
    /// returning false.
    /// </summary>
    public static bool IsMasterFileAccessible() {
      string MasterFile = GetMasterFile();
      int t = 20;
      try {
        System.Threading.Thread.Sleep(200);
        if (System.IO.File.Exists(MasterFile)) {
          bool Accessible = false;
          System.IO.FileStream stream = null;
          while (!Accessible) {
            try {
              try {
                stream = new System.IO.FileStream(MasterFile, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
                Accessible = true;
                stream.Close();
                stream = null;
              } catch {
                if (stream != null) {
                  stream.Close();
                  stream = null;
                }
                System.Threading.Thread.Sleep(500);
                if (t-- == 0) {
                  return false;
                }
                continue;
              }
            } finally {
              if (stream != null) {
                stream.Close();
                stream = null;
              }
            }
          }
          return true;
        }
        return true;
      } catch {
        return false;
      }
    }

    /// <summary>
    /// The master lives in the machine-wide application data folder for one product code and in the
    /// current user's local application data folder for every other code. The folder is created
    /// when missing, and "" is returned when it cannot be made.
    /// </summary>
    public static string GetMasterPath() {
      try {
        //2.0.1.48 - better folder structure, separate path per product
        if (ProductBrandManager.ProductCode == "ALTAROBACKUPFS") {
          string Path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
          if (!Path.EndsWith(@"\")) { Path += @"\"; }
          Path += ProductBrandManager.FENRIRO_DIR + @"\" + ProductBrandManager.FENRIRO_SUBDIR;
          if (!Directory.Exists(Path)) {
            Directory.CreateDirectory(Path);
          }
          if (Directory.Exists(Path)) {
            return Path;
          }
          return "";
        } else {
          string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
          if (!Path.EndsWith(@"\")) { Path += @"\"; }
          Path += ProductBrandManager.FENRIRO_DIR + @"\" + ProductBrandManager.FENRIRO_SUBDIR;
          if (!Directory.Exists(Path)) {
            Directory.CreateDirectory(Path);
          }
          if (Directory.Exists(Path)) {
            return Path;
          }
          return "";
        }
      } catch {
        return "";
      }
    }
    public static string GetMasterFileName() {
      return ProductBrandManager.XML_MASTER;
    }
    public static string GetMasterFile() {
      // When GetMasterPath returns "", this gives the master's name with only a leading backslash.
      return GetMasterPath() + @"\" + GetMasterFileName();
    }


    // Cached master for Restore Services is cached in its own folder like the Master for this product
    // on the VServers so the machine name is not included.

    public static bool CachedMasterFileExists(string DestPath) {
      // Everything from DestPath's last backslash on is dropped. The master is then looked for in
      // the DATA_DIR folder and after that in the FENRIRO_SUBDIR folder of what remains:
      // "D:\Backups\Client1" leads to "D:\Backups\<DATA_DIR>\<master name>" first. DestPath must
      // contain a backslash.
      if (DestPath == "") { return false; }
      DestPath = DestPath.Substring(0, DestPath.LastIndexOf(@"\"));

      // 2.1.0.3
      if (System.IO.File.Exists(DestPath + (DestPath.EndsWith(@"\") ? "" : @"\") + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + GetMasterFileName())) { return true; }

      // 2.1.0.8
      if (System.IO.File.Exists(DestPath + (DestPath.EndsWith(@"\") ? "" : @"\") + ProductBrandManager.FENRIRO_SUBDIR + @"\" + GetMasterFileName())) { return true; }
      return false;
    }
    /// <summary>
    /// Returns SUCCESS with xMaster loaded. On FAILURE, xMaster is left as the new empty XMLMaster
    /// created on the next line.
    /// </summary>
    public static Definitions.ReturnResult GetCachedMasterFile(string Path, ref XMLMaster xMaster) {
      xMaster = new XMLMaster();
      System.IO.TextReader tr = null;
      string MasterFile = null;
      int AlsoTryEncrypted = 0;
      try {
        Path = WhCopyUtilities.RemoveFinalSlashFromPath(Path);
        // A trailing separator is removed first, so "D:\Backups\Client1\" and "D:\Backups\Client1"
        // both lead to "D:\Backups". The FENRIRO_SUBDIR copy is preferred, and the DATA_DIR copy
        // is used when it is absent.
        Path = Path.Substring(0, Path.LastIndexOf("\\"));
        // 2.1.0.2
        MasterFile = Path + (Path.EndsWith(@"\") ? "" : @"\") + ProductBrandManager.FENRIRO_SUBDIR + @"\" + GetMasterFileName();
        if (!System.IO.File.Exists(MasterFile)) {
          MasterFile = Path + (Path.EndsWith(@"\") ? "" : @"\") + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + @"\" + GetMasterFileName();
        }
        if (AlsoTryEncrypted > 0 && WhCryptFile.DecryptFile(MasterFile, MasterFile + ".dec", Fenriro.Common.Properties.FileNames.Default.ENCRYPTION_KEY)) {
          return Definitions.ReturnResult.FAILURE;
        }
        XmlSerializer serializer = new XmlSerializer(typeof(XMLMaster));
        
        if (AlsoTryEncrypted > 0){ tr = new System.IO.StreamReader(MasterFile + ".dec"); } else { tr = new System.IO.StreamReader(MasterFile); }
        xMaster = (XMLMaster)serializer.Deserialize(tr);
        tr.Close();
        // 2.1.0.2
        if (AlsoTryEncrypted > 0) {
          System.IO.File.Delete(MasterFile + ".dec");
        }
      } catch {
        if (tr != null) {
          tr.Close();
        }
        // 2.1.0.2
        if(System.IO.File.Exists(MasterFile + ".dec")) {
          System.IO.File.Delete(MasterFile + ".dec");
        }
        return Definitions.ReturnResult.FAILURE;
      }
      return Definitions.ReturnResult.SUCCESS;
    }
    // 2.1.0.3 Cached document goes to the product subfolder because on some
    // VServers the \data (Fenriro.Common.Properties.FileNames.Default.DATA_DIR) folder does not exist
    public static bool SetCachedDocument(ref XMLMaster Master, string Path) {
      System.IO.TextWriter tw = null;
      bool AlsoEncrypt = false;
      try {
        // 2.1.0.2
        Path = WhCopyUtilities.RemoveFinalSlashFromPath(Path);
        Path = Path.Substring(0, Path.LastIndexOf("\\"));
        // The cache is written only to the FENRIRO_SUBDIR folder, the first place
        // GetCachedMasterFile looks. That folder is not created here, so when it is missing
        // StreamWriter throws and the method returns true.
        string MasterFile = Path + (Path.EndsWith(@"\") ? "" : @"\") + ProductBrandManager.FENRIRO_SUBDIR  + @"\" + GetMasterFileName();

        XmlSerializer serializer = new XmlSerializer(typeof(XMLMaster));
        tw = new System.IO.StreamWriter(MasterFile);
        serializer.Serialize(tw, Master);
        tw.Close();
        if (AlsoEncrypt) {
          // 2.1.0.2 Encrypt local cache using a static password to make it harder for attackers to inject client VNs, etc.
          if (!WhCryptFile.EncryptFile(MasterFile, MasterFile + ".enc", Fenriro.Common.Properties.FileNames.Default.ENCRYPTION_KEY)) {
            System.IO.File.Copy(MasterFile + ".enc", MasterFile, true);
            System.IO.File.Delete(MasterFile + ".enc");
          } else {
            return true;
          }
        }
        return false;
      } catch {
        if (tw != null) {
          tw.Close();
        }
        return true;
      }
    }


  }                       // class

}                         // namespace
