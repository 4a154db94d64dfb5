using System;
using System.IO;
using System.Text;

namespace Fenriro.Common
{
    /// <summary>
    /// A log or data file kept open between writes. FileOpen returns true when the file could not
    /// be opened; the other calls do nothing while no file is open, so a log that failed to open
    /// drops its lines instead of throwing. Callers lock around writes from several threads.
    /// </summary>
    public class WhLogFile
    {
        private string fileName = "";
        private FileStream fStream = null;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// The open stream, or null while no file is open.
        /// </summary>
        public FileStream FStream
        {
            get { return fStream; }
        }

        /// <summary>
        /// Opens FileName. NewFile starts from an empty file; otherwise the file is kept and writes
        /// append to its end. Returns true on failure.
        /// </summary>
        public bool FileOpen(bool NewFile, FileAccess Access, FileShare Share)
        {
            try
            {
                FileClose();
                fStream = new FileStream(fileName, NewFile ? FileMode.Create : FileMode.OpenOrCreate, Access, Share);
                if (!NewFile)
                {
                    fStream.Seek(0, SeekOrigin.End);
                }
                return false;
            }
            catch
            {
                fStream = null;
                return true;
            }
        }

        /// <summary>
        /// Writes the text as UTF-8 without a byte order mark; Flush pushes it to disk at once.
        /// </summary>
        public void FileWrite(string Text, bool Flush)
        {
            if (fStream != null)
            {
                byte[] bytes = new UTF8Encoding(false).GetBytes(Text);
                fStream.Write(bytes, 0, bytes.Length);
                if (Flush)
                {
                    fStream.Flush();
                }
            }
        }

        public void FileWrite(byte[] Buffer, int Count)
        {
            if (fStream != null)
            {
                fStream.Write(Buffer, 0, Count);
            }
        }

        /// <summary>
        /// Reads up to Buffer.Length bytes; Count is set to the number read, 0 at the end of the
        /// file.
        /// </summary>
        public void FileRead(ref byte[] Buffer, ref int Count)
        {
            Count = 0;
            if (fStream != null)
            {
                Count = fStream.Read(Buffer, 0, Buffer.Length);
            }
        }

        public void FileSeek(SeekOrigin Origin)
        {
            if (fStream != null)
            {
                fStream.Seek(0, Origin);
            }
        }

        public void FlushFile()
        {
            if (fStream != null)
            {
                fStream.Flush();
            }
        }

        public void FileClose()
        {
            if (fStream != null)
            {
                fStream.Close();
                fStream = null;
            }
        }
    }
}
