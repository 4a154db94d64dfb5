/*
 * Saves a DeltaData to a file and loads it back with BinaryFormatter, reporting the outcome as a
 * Result instead of throwing. In either method, any exception is caught, the stream is closed and
 * FAILURE is returned.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Fenriro.Delta {
    public static class DeltaDataFile {

        public static Result SetDocument(ref DeltaData SetDeltaData, string FileName) {
            FileStream FS = null;
            try {
                if (File.Exists(FileName)) {
                    File.Delete(FileName);
                }
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(FileName)) && !Directory.Exists(Path.GetDirectoryName(FileName))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                }
                // CreateNew fails if the file exists, which the delete above normally prevents.
                // FileShare.None keeps other openers out while the file is written.
                FS = new FileStream(FileName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                IFormatter Formatter = new BinaryFormatter();
                Formatter.Serialize(FS, SetDeltaData);
                FS.Close();
                return Result.SUCCESS;
            } catch {
                if (FS != null) {
                    FS.Close();
                }
                return Result.FAILURE;
            }
        }

        public static Result GetDocument(out DeltaData GetDeltaData, string FileName) {
            // This is assigned before the try, so when loading fails the caller gets a fresh empty
            // DeltaData rather than null.
            GetDeltaData = new DeltaData();
            FileStream FS = null;
            try {
                FS = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.None);
                IFormatter Formatter = new BinaryFormatter();
                // The binder rejects types outside its allowed set, so a file that names another
                // type fails here and yields FAILURE.
                Formatter.Binder = new DeltaSerializationBinder();
                GetDeltaData = (DeltaData)Formatter.Deserialize(FS);
                FS.Close();
                return Result.SUCCESS;
            } catch {
                if (FS != null) {
                    FS.Close();
                }
                return Result.FAILURE;
            }
        }

    }

}
