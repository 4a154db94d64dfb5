/*
 * Wraps one FileStream for a named file so callers can open, seek, read, write and close it
 * through methods that report a Result instead of throwing. FileName must be set before FileOpen
 * creates fStream. Every seek, read, write, flush and close then works on that stream, so FileOpen
 * must come first and FileClose last. Failures are appended as text to the error list the caller
 * hands to the constructor, so that list is shared and keeps growing across calls. FileSafeMove is
 * static and does not touch the instance state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

using Microsoft.Win32.SafeHandles;
namespace Fenriro.Delta
{
    /// <summary>
    /// Handles all general file I/O, in and out.
    /// </summary>
    public class GeneralFile
    {
        /// <summary>
        /// Path used by FileOpen; the constructors set it to an empty string or to the given name.
        /// </summary>
        private string fileName = null;

        /// <summary>
        /// The filename.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        /// <summary>
        /// Same list object the caller passed in, so entries added here are visible to the caller.
        /// Each exception entry is the message, followed by "^^: " and the stack trace when one
        /// exists.
        /// </summary>
        private List<string> ErrorList;

        /// <summary>
        /// Null until FileOpen succeeds. While it is null, FileSeek, FileSeekPosition and Flush do
        /// nothing, but the read, write and close methods hit a NullReferenceException that their
        /// catch blocks turn into an error entry.
        /// </summary>
        private FileStream fStream = null;

        private SafeFileHandle win32FilePointer;

        public SafeFileHandle Win32FilePointer
        {
            get { return win32FilePointer; }
            set { win32FilePointer = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ErrorList"></param>
        public GeneralFile(ref List<string> ErrorList)
        {
            this.FileName = "";
            this.ErrorList = ErrorList;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ErrorList"></param>
        public GeneralFile(string FileName, ref List<string> ErrorList)
        {
            this.FileName = FileName;
            this.ErrorList = ErrorList;
        }

        /// <summary>
        /// Used to seek (reposition the pointer) in the current file being handled
        /// </summary>
        /// <param name="Origin"></param>
        public void FileSeek(SeekOrigin Origin)
        {
            if (fStream != null)
            {
                // The offset is always zero, so Begin rewinds to the start and End moves to the
                // current length, for example position 50 in a 50-byte file.
                fStream.Seek(0, Origin);
            }
        }

        public void FileSeekPosition(long Origin, System.IO.SeekOrigin SeekOrigin)
        {
            if (fStream != null)
            {
                // Origin is the signed offset from SeekOrigin, e.g. -4 with End lands four bytes
                // before the end; an invalid resulting position throws and is not caught here.
                fStream.Seek(Origin, SeekOrigin);
            }
        }

        /// <summary>
        /// Flushes the files buffer.
        /// </summary>
        public void Flush()
        {
            if (fStream != null)
            {
                if (fStream.CanRead)
                {
                    fStream.Flush();
                }
            }
        }

        /// <summary>
        /// Open a file for subsequent action.
        /// </summary>
        /// <param name="Delete"></param>
        /// <param name="Access"></param>
        /// <param name="Share"></param>
        /// <returns></returns>
        public Result FileOpen(bool Delete, FileAccess Access, FileShare Share)
        {
            try
            {
                // With Delete set, an existing file is removed first so the CreateNew below starts
                // from an empty file; CreateNew still throws if the file reappears in between, and
                // that ends up as a FAILURE.
                if (File.Exists(FileName))
                {
                    if (Delete)
                    {
                        File.Delete(FileName);
                    }
                }
                if (Delete)
                {
                    
                    fStream = new FileStream(FileName, FileMode.CreateNew, Access, Share);
                }
                else
                {
                    // Without Delete the existing content is kept and the position moves to the
                    // end, so the next write appends. For example, on a 100-byte file the stream
                    // starts at offset 100, and a read must seek back first.
                    fStream = new FileStream(FileName, FileMode.OpenOrCreate, Access, Share);
                    fStream.Seek(0, SeekOrigin.End);
                }

                

                return Result.SUCCESS;
            }
            catch (Exception Ex)
            {
                // Any failure, such as a missing directory or a sharing conflict, is logged
                // instead of thrown, and fStream keeps whatever value it had before the call.
                this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
                return Result.FAILURE;
            }
        }

        /// <summary>
        /// Close the file.
        /// </summary>
        public void FileClose()
        {
            try
            {
                // If FileOpen never succeeded, fStream is null and the resulting exception is
                // logged here rather than thrown.
                fStream.Close();
            }
            catch (Exception Ex)
            {
                this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
            }
        }
        /// <summary>
        /// Close the file.
        /// </summary>
        /// <param name="DoNotThrowException">Suppress exceptions.</param>
        public void FileClose(bool DoNotThrowException)
        {
            try
            {
                fStream.Close();
            }
            catch (Exception Ex)
            {
                // With the flag set, a failing close is ignored silently instead of being logged.
                if (!DoNotThrowException)
                {
                    this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
                }
            }
        }

        /// <summary>
        /// Writes array to the current file.
        /// </summary>
        /// <param name="writearray"></param>
        /// <returns></returns>
        public Result FileWrite(byte[] writearray)
        {
            try
            {
                // A stream opened with FileAccess.Read reports CanWrite false, so the write is
                // refused and logged with the method name instead of throwing.
                if (fStream.CanWrite)
                {
                    fStream.Write(writearray, 0, writearray.Length);
                    return Result.SUCCESS;
                }
                else
                {
                    this.ErrorList.Add(MethodBase.GetCurrentMethod() + ": Cannot write to file: " + this.FileName);
                    return Result.FAILURE;
                }
            }
            catch (Exception Ex)
            {
                this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
                return Result.FAILURE;
            }
        }

        /// <summary>
        /// Writes array to the current file.
        /// </summary>
        /// <param name="writearray"></param>
        /// /// <param name="Length"></param>
        /// <returns></returns>
        public Result FileWrite(byte[] writearray, int Length)
        {
            try
            {
                if (fStream.CanWrite)
                {
                    // Writes only the first Length bytes of writearray; a Length beyond the array
                    // size makes Write throw, which is logged as a failure.
                    fStream.Write(writearray, 0, Length);
                    return Result.SUCCESS;
                }
                else
                {
                    this.ErrorList.Add(MethodBase.GetCurrentMethod() + ": Cannot write to file: " + this.FileName);
                    return Result.FAILURE;
                }
            }
            catch (Exception Ex)
            {
                this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
                return Result.FAILURE;
            }
        }

        /// <summary>
        /// Writes a single byte to the current file.
        /// </summary>
        /// <param name="writebyte"></param>
        /// <returns></returns>
        public Result FileWrite(byte writebyte)
        {
            try
            {
                if (fStream.CanWrite)
                {
                    fStream.WriteByte(writebyte);
                    return Result.SUCCESS;
                }
                else
                {
                    this.ErrorList.Add(MethodBase.GetCurrentMethod() + ": Cannot write to file: " + this.FileName);
                    return Result.FAILURE;
                }
            }
            catch (Exception Ex)
            {
                this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
                return Result.FAILURE;
            }
        }

        /// <summary>
        /// Writes a string to the current file.
        /// </summary>
        /// <param name="writestring"></param>
        /// <returns></returns>
        public Result FileWrite(string writestring)
        {
            try
            {
                if (fStream.CanWrite)
                {
                    // GetBytes returns only the encoded characters, so no byte order mark is
                    // written even though the encoding object is created with one enabled.
                    UTF8Encoding UTF8WithoutMarker = new UTF8Encoding(true);
                    byte[] array = UTF8WithoutMarker.GetBytes(writestring);
                    fStream.Write(array, 0, array.Length);

                    // Unlike the byte overloads, string writes flush immediately, so the text
                    // reaches the file before the method returns.
                    fStream.Flush();
                    return Result.SUCCESS;
                }
                else
                {
                    this.ErrorList.Add(MethodBase.GetCurrentMethod() + ": Cannot write to file: " + this.FileName);
                    return Result.FAILURE;
                }
            }
            catch (Exception Ex)
            {
                this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
                return Result.FAILURE;
            }
        }

        /// <summary>
        /// Reads a file byte array from the current file
        /// </summary>
        /// <param name="readarray"></param>
        /// <param name="arraylength"></param>
        /// <param name="bytesread"></param>
        /// <returns></returns>
        public Result FileRead(ref byte[] readarray, int arraylength, out int bytesread)
        {
            bytesread = 0;
            // The caller's array is always replaced by a new one of arraylength bytes. bytesread
            // tells how many of them were filled, which can be fewer near the end of the file and
            // 0 at the end.
            readarray = new byte[arraylength];
            arraylength = 0;

            try
            {
                if (fStream.CanRead)
                {
                    bytesread = fStream.Read(readarray, 0, readarray.Length);
                    return Result.SUCCESS;
                }
                else
                {
                    this.ErrorList.Add(MethodBase.GetCurrentMethod() + ": Cannot read from file: " + this.FileName);
                    return Result.FAILURE;
                }
            }
            catch (Exception Ex)
            {
                this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
                return Result.FAILURE;
            }

        }

        /// <summary>
        /// Reads a single byte from the current file.
        /// </summary>
        /// <param name="readbyte"></param>
        /// <returns></returns>
        public Result FileRead(out byte readbyte)
        {
            readbyte = 0;
            try
            {
                if (fStream.CanRead)
                {
                    int tmp = fStream.ReadByte();
                    // ReadByte returns -1 at end of file. That case returns FAILURE without adding
                    // an error, so callers can use it as an end-of-file signal.
                    if (tmp == -1)
                    {
                        return Result.FAILURE;
                    }
                    readbyte = (byte)tmp;
                    return Result.SUCCESS;
                }
                else
                {
                    this.ErrorList.Add(MethodBase.GetCurrentMethod() + ": Cannot read from file: " + this.FileName);
                    return Result.FAILURE;
                }
            }
            catch (Exception Ex)
            {
                this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
                return Result.FAILURE;
            }


        }

        /// <summary>
        /// Reads a string from the current file.
        /// </summary>
        /// <param name="readstring"></param>
        /// <param name="stringlength"></param>
        /// <returns></returns>
        public Result FileRead(out string readstring, ref int stringlength)
        {
            readstring = "";
            try
            {
                if (fStream.CanRead)
                {
                    // stringlength is both input and output: it sets the buffer size and comes
                    // back as the number of bytes actually read, e.g. asking for 10 with 4 left
                    // returns 4.
                    byte[] readarray = new byte[stringlength];
                    UTF8Encoding UTF8WithoutMarker = new UTF8Encoding(true);
                    stringlength = fStream.Read(readarray, 0, readarray.Length);
                    readstring = UTF8WithoutMarker.GetString(readarray);
                    return Result.SUCCESS;
                }
                else
                {
                    this.ErrorList.Add(MethodBase.GetCurrentMethod() + ": Cannot read from file: " + this.FileName);
                    return Result.FAILURE;
                }
            }
            catch (Exception Ex)
            {
                this.ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
                return Result.FAILURE;
            }
        }

        /// <summary>
        /// Moves a file.
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Destination"></param>
        public static void FileSafeMove(string Source, string Destination)
        {
            // First ensure the destination directory exists
            if (!Directory.Exists(Path.GetDirectoryName(Destination)))
            {
                // Exceptions in this method are not caught, so, unlike the instance methods, its
                // failures reach the caller instead of an error list.
                Directory.CreateDirectory(Path.GetDirectoryName(Destination));
            }

            // Then ensure there's no equal file existing
            if (File.Exists(Destination))
            {
                // File.Move fails when the destination exists, so an existing destination file is
                // deleted first, which makes the move overwrite it.
                File.Delete(Destination);
            }
            File.Move(Source, Destination);
        }
    }
}
