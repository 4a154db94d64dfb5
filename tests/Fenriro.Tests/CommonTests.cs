/*
 * Tests of the common library that all run in the "Master path" collection, where one shared
 * fixture points the master-file location at a temporary folder for the whole process. Each test
 * gets its own scratch folder, made in the constructor and deleted on dispose. They check that
 * brand values, the master file, the metadata catalogue, stored credentials and snapshot times
 * come back unchanged after a write and a read, and how a damaged master falls back to its binary
 * copy.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Fenriro.Common;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// Points LocalApplicationData (where XMLMasterFile keeps its files) at a temp folder, so no
    /// test touches the user's own folders.
    /// </summary>
    public class MasterPathFixture : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name keeps separate runs from sharing or deleting each other's
        /// files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "fenriro-common-" + Guid.NewGuid().ToString("N"));

        public MasterPathFixture()
        {
            // On Linux and macOS, .NET resolves LocalApplicationData from XDG_DATA_HOME, so this
            // redirect reaches every later lookup of that folder in the process.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        }

        public void Dispose()
        {
            // Root may never have been created if no test wrote a master file, hence the existence
            // check.
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The test classes that read or write master files share one master path and run one after
    /// the other, as the path is set for the whole process.
    /// </summary>
    [CollectionDefinition("Master path")]
    public class MasterPathCollection : ICollectionFixture<MasterPathFixture>
    {
    }

    /// <summary>
    /// Joining the collection gives this class the shared fixture and keeps its tests from running
    /// alongside the other master-path tests.
    /// </summary>
    [Collection("Master path")]
    public class CommonTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fenriro-common-test-" + Guid.NewGuid().ToString("N"));
        private readonly MasterPathFixture fixture;

        public CommonTests(MasterPathFixture fixture)
        {
            this.fixture = fixture;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void DefaultBrandLoadsWithItsNamesImagesAndIcons()
        {
            Assert.Equal("Fenriro.Engine", ProductBrandManager.EngineExecutableName);
            Assert.Equal("Fenriro.Manager", ProductBrandManager.ManagerExecutableName);
            Assert.Equal("XMLMaster.xml", XMLMasterFile.GetMasterFileName());
            Assert.Equal(16, ProductBrandManager.ProductIcon.Width);
            Assert.NotNull(ProductBrandManager.NotifyIconIdle);
            Assert.Equal(16, ProductBrandManager.Banner.Width);
            // Proves the environment redirect took effect before the first master path was read.
            Assert.StartsWith(fixture.Root, XMLMasterFile.GetMasterPath());

            using (LogForm form = new LogForm(Path.Combine(dir, "log.dat"), false))
            {
                Assert.NotNull(form.Icon);
            }
        }

        [Fact]
        public void NoLicenceKeyVerifiesAgainstTheDefaultBrand()
        {
            // The key is two separately Base64-encoded parts joined with no separator; the test
            // only requires that verification rejects it.
            string key = Convert.ToBase64String(new byte[128]) + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("KEY|2099-01-01||||"));

            Assert.False(Licensing.VerifyLicenseKey(key, out string message));
            Assert.Contains("invalid", message);
        }

        [Fact]
        public void MasterWithAModuleIsSavedAndReadBack()
        {
            XMLMaster master = new XMLMaster { ProcessID = "7", ProcessName = "PC", DeviceID = "/media/backup" };
            XMLModule module = new XMLModule { ModuleName = "Documents" };
            module.IncludeList.Add(new XMLInclude { Path = @"C:\Users\me\Documents", LatestDestPath = @"E:\TorviNix\Documents" });
            module.ExcludeList.Add(new XMLExclude { Path = @"C:\Users\me\Documents\tmp", FileFilter = "*.tmp", Recursive = true });
            master.ModuleList.Add(module);

            // SetDocument and GetDocument return false when they succeed, so Assert.False checks
            // success and the exception text is shown otherwise.
            Assert.False(XMLMasterFile.SetDocument(ref master, out Exception saveError), saveError.ToString());
            XMLMaster back = new XMLMaster();
            Assert.False(XMLMasterFile.GetDocument(ref back, false, out DateTime fallBack, out Exception readError), readError.ToString());

            // Whole-master equality first, then module fields read one by one, including the
            // exclude entry's Recursive flag.
            Assert.True(XMLMaster.IsEqual(ref master, ref back));
            XMLModule backModule = Assert.Single(back.ModuleList);
            Assert.Equal("Documents", backModule.ModuleName);
            Assert.True(XMLModule.IsEqual(module, backModule));
            Assert.Equal(@"E:\TorviNix\Documents", backModule.IncludeList[0].LatestDestPath);
            Assert.True(backModule.ExcludeList[0].Recursive);
        }

        /// <summary>Marks its own deserialization, standing for a type that is no part of a master.</summary>
        [Serializable]
        public class ForeignInMaster
        {
            /// <summary>
            /// Static because the deserialized object is never handed back; the flag is the only
            /// way to see that one was built.
            /// </summary>
            public static bool Read;

            /// <summary>
            /// BinaryFormatter calls this once it has built an instance, so Read turns true exactly
            /// when a ForeignInMaster object is created.
            /// </summary>
            [System.Runtime.Serialization.OnDeserialized]
            private void OnRead(System.Runtime.Serialization.StreamingContext context)
            {
                Read = true;
            }
        }

        [Fact]
        public void ADamagedMasterIsReadFromItsBinaryCopyWhichTakesOnlyTheMastersOwnTypes()
        {
            XMLMaster master = new XMLMaster { ProcessID = "8", ProcessName = "PC", DeviceID = "/media/backup" };
            XMLModule module = new XMLModule { ModuleName = "Pictures" };
            module.IncludeList.Add(new XMLInclude { Path = @"C:\Users\me\Pictures" });
            module.Schedules.Add(new Schedule { ScheduleType = Definitions.ScheduleType.BLACKOUT });
            master.ModuleList.Add(module);
            // Backslashes in the returned path are turned into the platform separator so File
            // calls work on any OS.
            string file = XMLMasterFile.GetMasterFile().Replace('\\', Path.DirectorySeparatorChar);
            XMLMaster back = new XMLMaster();

            // A binary copy holding another type is not read: its object is never made.
            Assert.False(XMLMasterFile.SetDocument(ref master, out Exception saveError), saveError.ToString());
            // Removing the backup copy leaves the .bin file as the only other source the read
            // could fall back to.
            File.Delete(file + ".bak");
            // Text that is not XML, so parsing the master fails.
            File.WriteAllText(file, "damaged");
            // The binary copy is replaced with a serialized object of a type no master contains.
            using (FileStream bin = File.Create(Path.ChangeExtension(file, ".bin")))
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(bin, new ForeignInMaster());
            }
            // The read reports failure (true), and the foreign type's object is never made.
            Assert.True(XMLMasterFile.GetDocument(ref back, false, out DateTime fallBack, out Exception readError));
            Assert.False(ForeignInMaster.Read);

            // A fresh save, then the same damage; this time the read with its second argument true
            // succeeds and matches the saved master, down to the blackout schedule.
            Assert.False(XMLMasterFile.SetDocument(ref master, out saveError), saveError.ToString());
            File.Delete(file + ".bak");
            File.WriteAllText(file, "damaged");
            Assert.False(XMLMasterFile.GetDocument(ref back, true, out fallBack, out readError), readError.ToString());
            Assert.True(XMLMaster.IsEqual(ref master, ref back));
            Assert.Equal(Definitions.ScheduleType.BLACKOUT, Assert.Single(back.ModuleList).Schedules[0].ScheduleType);
        }

        [Fact]
        public void MetaDataCatalogueIsWrittenAndReadBack()
        {
            DateTime start = new DateTime(2024, 3, 1, 10, 20, 30);
            XMLMetaData metaData = new XMLMetaData();
            // The name holds &, < and >, so the round trip also checks XML escaping of names.
            XMLMetaDataFolder folder = new XMLMetaDataFolder("R&D <old>");
            folder.BackupStartEndValuePairs.Add(new XMLMetaDataStartEndValuePair(start, start.AddDays(1)));
            // A null End marks an interval that is still open.
            folder.ExistedStartEndValuePairs.Add(new XMLMetaDataStartEndValuePair(start, null));
            metaData.FolderDictionary[folder.Name] = folder;
            XMLMetaDataFile file = new XMLMetaDataFile("a.txt");
            file.BackupStartEndValuePairs.Add(new XMLMetaDataStartEndValuePair(start, null));
            metaData.FileDictionary[file.Name] = file;
            string path = Path.Combine(dir, "md.xml");

            // Separate manager instances for writing and reading, so nothing held in memory can
            // carry over.
            new XMLMetaDataManager().Serialize(metaData, path);
            XMLMetaData back = new XMLMetaDataManager().Deserialize(path);

            XMLMetaDataFolder backFolder = back.FolderDictionary["R&D <old>"];
            Assert.Equal(start.AddDays(1), backFolder.BackupStartEndValuePairs.Single().End);
            Assert.Equal(start, backFolder.ExistedStartEndValuePairs.Single().Start);
            Assert.Null(backFolder.ExistedStartEndValuePairs.Single().End);
            Assert.Null(back.FileDictionary["a.txt"].BackupStartEndValuePairs.Single().End);
        }

        [Fact]
        public void FolderBackupAtHoldsFromStartUpToEndOrOnwardsWhenOpen()
        {
            // Two intervals: [t, t+2 days) and an open one from t+5 days.
            DateTime t = new DateTime(2024, 1, 1);
            XMLMetaData metaData = new XMLMetaData();
            XMLMetaDataFolder folder = new XMLMetaDataFolder("F");
            folder.BackupStartEndValuePairs.Add(new XMLMetaDataStartEndValuePair(t, t.AddDays(2)));
            folder.BackupStartEndValuePairs.Add(new XMLMetaDataStartEndValuePair(t.AddDays(5), null));
            metaData.FolderDictionary["F"] = folder;

            // One second before the first start: false.
            Assert.False(metaData.FolderBackupAt("F", t.AddSeconds(-1)));
            // The start itself counts: true.
            Assert.True(metaData.FolderBackupAt("F", t));
            // The end is excluded: false at exactly t+2 days.
            Assert.False(metaData.FolderBackupAt("F", t.AddDays(2)));
            // Three years on still lies inside the open interval: true.
            Assert.True(metaData.FolderBackupAt("F", t.AddYears(3)));
            // A folder missing from the catalogue gives false, not an exception.
            Assert.False(metaData.FolderBackupAt("G", t));
        }

        [Fact]
        public void StoredCredentialPasswordReadsBackTheSame()
        {
            XMLCredentialManager manager = new XMLCredentialManager();
            // The password holds XML special characters and is encrypted before it is stored in
            // the entry.
            manager.Credentials.Add(new XMLCredentialManagerEntry { NetworkPath = @"\\nas\backup", UserName = "me", PasswordEncrypted = XMLCredentialManagerEntry.EncryptPassword("p&ss <word>") });
            // The sub folder does not exist beforehand, so the write has to create it.
            string path = Path.Combine(dir, "sub", "cred.dat");

            XMLCredentialManager.EncryptAndSerialize(manager, path);
            XMLCredentialManager back = XMLCredentialManager.DecryptAndDeserialize(path);

            XMLCredentialManagerEntry entry = Assert.Single(back.Credentials);
            Assert.Equal(@"\\nas\backup", entry.NetworkPath);
            Assert.Equal("p&ss <word>", XMLCredentialManagerEntry.DecryptPassword(entry.PasswordEncrypted));
            // The stored file does not carry the type name, so it is not the plain serialized
            // manager.
            Assert.DoesNotContain("CredentialManager", File.ReadAllText(path));
        }

        [Fact]
        public void TimesSetUnderACultureWithAnotherCalendarReadBackTheSame()
        {
            // Kept so the finally block can restore the thread's culture for later tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // th-TH counts years in the Buddhist era.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                DateTime time = new DateTime(2020, 1, 2, 3, 4, 5);
                // The setter and getter must round-trip the same instant whatever calendar the
                // thread's culture uses.
                Assert.Equal(time, new XMLResults { SnapshotTime = time }.SnapshotTime);
                Assert.Equal(time, new XMLLog { SnapshotTime = time }.SnapshotTime);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
