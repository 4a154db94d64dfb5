using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DeltaCore;

namespace Fenriro.Delta
{
    /// <summary>
    /// One reverse delta run for one large file. The source is copied to the destination (the
    /// latest copy) while the signature of the new data is made and saved beside it as
    /// destination + ".csdsig". GenerateReverseDelta also looks for the blocks of the old copy
    /// (SessionSignatureOld) in the new data, so the old copy can be replaced by a ".dlt" file that
    /// RestoreDeltaFile turns back into the old copy with the help of the new one.
    /// </summary>
    public class Session
    {
        private const int CHUNK_SIZE = 1048576;
        private const int MIN_BLOCK_SIZE = 704;
        private const int MAX_BLOCK_SIZE = 131072;

        private string SourceFile;
        private string OldFile;
        private string DestinationFile;
        private string SignatureFileName;
        private bool IsVss;
        private string WritingFile;
        private FileStream LogFile;
        private object LogLock;
        private ReverseDeltaOptions Options;
        private int Verbosity;

        /// <summary>
        /// Errors of the last run, in the "message^^: stack trace" form GeneralFile uses.
        /// </summary>
        public List<string> ErrorList;

        /// <summary>
        /// Signature of the old copy. The caller loads it with SignatureFile.GetDocument and sets
        /// its FileName to where that signature file now lies; a successful delta deletes it.
        /// </summary>
        public Signature SessionSignatureOld;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="SourceFile">File read for the new data (the shadow copy path when IsVss).</param>
        /// <param name="OldFile">The old copy, moved aside under its timestamped name; "" when there is none.</param>
        /// <param name="DestinationFile">Where the new data is copied (the latest copy).</param>
        /// <param name="IsVss">The source lies in a shadow copy.</param>
        /// <param name="WritingFile">The live file, as named in the log.</param>
        /// <param name="LogFile">Trace file, or null.</param>
        /// <param name="LogLock">Lock shared by all writers of the trace file.</param>
        /// <param name="Options"></param>
        /// <param name="Verbosity">1 writes only the main steps, 0 writes all.</param>
        public Session(string SourceFile, string OldFile, string DestinationFile, bool IsVss, string WritingFile, FileStream LogFile, ref object LogLock, ReverseDeltaOptions Options, int Verbosity)
        {
            this.SourceFile = SourceFile;
            this.OldFile = OldFile;
            this.DestinationFile = DestinationFile;
            this.SignatureFileName = DestinationFile + ".csdsig";
            this.IsVss = IsVss;
            this.WritingFile = WritingFile;
            this.LogFile = LogFile;
            this.LogLock = LogLock;
            this.Options = Options;
            this.Verbosity = Verbosity;
            this.ErrorList = new List<string>();
            this.SessionSignatureOld = new Signature();
        }

        /// <summary>
        /// Copies the source to the destination (when CopyFile) and saves a new signature with
        /// sequence 0. On failure or abort nothing it wrote is left behind.
        /// </summary>
        public Result GenerateNewFileSignatureCopy(bool CopyFile, ref bool Abort, ref long Progress)
        {
            LOG(1, "Signature and copy of " + WritingFile + (IsVss ? " from shadow copy " + SourceFile : "") + " to " + DestinationFile);
            try
            {
                Signature NewSignature;
                if (ReadSource(CopyFile, null, out NewSignature, ref Abort, ref Progress) && WriteSignature(NewSignature))
                {
                    return Result.NO_ERROR;
                }
            }
            catch (Exception Ex)
            {
                AddError(ErrorList, Ex);
            }
            return Failed(CopyFile, false);
        }

        /// <summary>
        /// Copies the source to the destination, saves its signature with the old sequence plus
        /// one, and writes the delta that rebuilds the old copy from the new one. The old copy and
        /// the old signature are then deleted, unless the delta is no smaller than the old copy:
        /// then the delta is dropped and both stay. On failure or abort the old copy and the old
        /// signature are untouched and nothing this run wrote is left behind.
        /// </summary>
        public Result GenerateReverseDelta(ref bool Abort, ref long Progress)
        {
            LOG(1, "Reverse delta of " + WritingFile + (IsVss ? " from shadow copy " + SourceFile : "") + " to " + DestinationFile + " against " + OldFile + ", sequence " + SessionSignatureOld.Sequence.ToString());
            try
            {
                // Start of each old block found in the new data -> where it was found.
                Dictionary<long, long> Found = new Dictionary<long, long>();
                Signature NewSignature;
                if (ReadSource(true, Found, out NewSignature, ref Abort, ref Progress))
                {
                    NewSignature.Sequence = SessionSignatureOld.Sequence + 1;
                    if (WriteSignature(NewSignature) && WriteDelta(Found))
                    {
                        if (GetDeltaDataFileSize() >= new FileInfo(OldFile).Length)
                        {
                            LOG(0, "Delta is not smaller than the old copy, keeping " + OldFile);
                            File.Delete(GetDeltaFileName());
                        }
                        else
                        {
                            File.Delete(SessionSignatureOld.FileName);
                            File.Delete(OldFile);
                        }
                        return Result.NO_ERROR;
                    }
                }
            }
            catch (Exception Ex)
            {
                AddError(ErrorList, Ex);
            }
            return Failed(true, true);
        }

        public long GetSignatureFileSize()
        {
            return GetFileSize(SignatureFileName);
        }

        public long GetDestinationFileSize()
        {
            return GetFileSize(DestinationFile);
        }

        /// <summary>
        /// The old copy's name up to its last '.', plus ".dlt", beside the old copy.
        /// </summary>
        public string GetDeltaFileName()
        {
            return OldFile.Substring(0, OldFile.LastIndexOf('.')) + ".dlt";
        }

        public long GetDeltaDataFileSize()
        {
            return GetFileSize(GetDeltaFileName());
        }

        /// <summary>
        /// Rebuilds in NewFileName the file a delta was made from. DataFile is the newer version
        /// the delta was made against (the copy that replaced it); DeltaFile the ".dlt". FileLocked
        /// tells that an input was held by another process. On failure no output is left.
        /// </summary>
        public static Result RestoreDeltaFile(string DataFile, string DeltaFile, string NewFileName, out List<string> ErrorList, out bool FileLocked)
        {
            ErrorList = new List<string>();
            FileLocked = false;
            DeltaData Delta;
            if (DeltaDataFile.GetDocument(out Delta, DeltaFile) != Result.SUCCESS)
            {
                ErrorList.Add("Cannot read delta file: " + DeltaFile);
                return Result.ChecksummingError;
            }
            GeneralFile Output = new GeneralFile(NewFileName, ref ErrorList);
            bool OutputOpen = false;
            FileStream Base = null;
            FileStream Literals = null;
            try
            {
                Base = new FileStream(DataFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                Literals = new FileStream(DeltaFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                // The literal data follows the DeltaData record at the end of the delta file.
                long LiteralStart = Literals.Length - Delta.LiteralData;
                if (Output.FileOpen(true, FileAccess.Write, FileShare.None) == Result.SUCCESS)
                {
                    OutputOpen = true;
                    byte[] Buffer = new byte[CHUNK_SIZE];
                    foreach (DataBlock Block in Delta.DataBlocks.Values)
                    {
                        FileStream From = (Block.BaseStart < 0) ? Literals : Base;
                        From.Seek((Block.BaseStart < 0) ? LiteralStart + Block.FilePointer : Block.BaseStart, SeekOrigin.Begin);
                        if (!CopyBytes(From, Output, Block.Length, Buffer))
                        {
                            break;
                        }
                    }
                    Output.FileClose();
                    if (ErrorList.Count == 0)
                    {
                        return Result.NO_ERROR;
                    }
                }
            }
            catch (Exception Ex)
            {
                // 32 and 33 are the Windows sharing and lock violation codes.
                FileLocked = (Ex.GetType() == typeof(IOException)) && (((Ex.HResult & 0xFFFF) == 32) || ((Ex.HResult & 0xFFFF) == 33));
                AddError(ErrorList, Ex);
            }
            finally
            {
                if (Base != null)
                {
                    Base.Close();
                }
                if (Literals != null)
                {
                    Literals.Close();
                }
                Output.FileClose(true);
            }
            if (OutputOpen)
            {
                DeleteFile(NewFileName);
            }
            return Result.ChecksummingError;
        }

        /// <summary>
        /// One pass over the source: copies it, builds the new signature from aligned blocks and,
        /// when Found is given, rolls a window of the old block size along the data looking up the
        /// old signature. A match (weak and MD5) records the old block and skips the window past it.
        /// </summary>
        private bool ReadSource(bool CopyFile, Dictionary<long, long> Found, out Signature NewSignature, ref bool Abort, ref long Progress)
        {
            NewSignature = new Signature();
            NewSignature.FileName = SignatureFileName;
            GeneralFile Destination = new GeneralFile(DestinationFile, ref ErrorList);
            try
            {
                using (FileStream Source = new FileStream(SourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (MD5 Md5 = MD5.Create())
                {
                    NewSignature.BlockSize = GetBlockSize(Source.Length);
                    if (CopyFile && (Destination.FileOpen(true, FileAccess.Write, FileShare.None) != Result.SUCCESS))
                    {
                        return false;
                    }
                    byte[] Chunk = new byte[CHUNK_SIZE];
                    byte[] Block = new byte[NewSignature.BlockSize];
                    int BlockFill = 0;
                    long BlockStart = 0;

                    int OldBlockSize = SessionSignatureOld.BlockSize;
                    Dictionary<uint, List<BlockChecksum>> OldBlocks = (Found == null) ? null : new Dictionary<uint, List<BlockChecksum>>(SessionSignatureOld.Checksums);
                    byte[] Window = new byte[(Found == null) ? 0 : CHUNK_SIZE + OldBlockSize];
                    byte[] WindowBlock = new byte[(Found == null) ? 0 : OldBlockSize];
                    long WindowStart = 0;
                    int WindowLength = 0;
                    long Position = 0;
                    bool HaveChecksum = false;
                    uint Checksum = 0;

                    int Read;
                    while ((Read = Source.Read(Chunk, 0, Chunk.Length)) > 0)
                    {
                        if (Abort)
                        {
                            LOG(1, "Aborted: " + WritingFile);
                            return false;
                        }
                        if (CopyFile && (Destination.FileWrite(Chunk, Read) != Result.SUCCESS))
                        {
                            return false;
                        }
                        Progress += Read;

                        for (int i = 0; i < Read; )
                        {
                            int Take = Math.Min(Read - i, Block.Length - BlockFill);
                            Buffer.BlockCopy(Chunk, i, Block, BlockFill, Take);
                            BlockFill += Take;
                            i += Take;
                            if (BlockFill == Block.Length)
                            {
                                NewSignature.AddChecksum(RollingChecksum.GenerateChecksum(Block, BlockFill), BlockStart, BlockFill, Md5.ComputeHash(Block, 0, BlockFill));
                                BlockStart += BlockFill;
                                BlockFill = 0;
                            }
                        }

                        if (Found != null)
                        {
                            // Drop what lies before the window, then add the chunk.
                            int Keep = (int)(Position - WindowStart);
                            Buffer.BlockCopy(Window, Keep, Window, 0, WindowLength - Keep);
                            WindowLength -= Keep;
                            WindowStart = Position;
                            Buffer.BlockCopy(Chunk, 0, Window, WindowLength, Read);
                            WindowLength += Read;
                            while (Position + OldBlockSize <= WindowStart + WindowLength)
                            {
                                int Offset = (int)(Position - WindowStart);
                                if (!HaveChecksum)
                                {
                                    Buffer.BlockCopy(Window, Offset, WindowBlock, 0, OldBlockSize);
                                    Checksum = RollingChecksum.GenerateChecksum(WindowBlock, OldBlockSize);
                                    HaveChecksum = true;
                                }
                                if (FindOldBlocks(OldBlocks, Checksum, Window, Offset, OldBlockSize, Position, Md5, Found))
                                {
                                    Position += OldBlockSize;
                                    HaveChecksum = false;
                                    continue;
                                }
                                if (Offset + OldBlockSize == WindowLength)
                                {
                                    break;
                                }
                                Checksum = RollingChecksum.UpdateChecksum(Checksum, Window[Offset], Window[Offset + OldBlockSize], OldBlockSize);
                                Position++;
                            }
                        }
                    }
                    if (BlockFill > 0)
                    {
                        NewSignature.AddChecksum(RollingChecksum.GenerateChecksum(Block, BlockFill), BlockStart, BlockFill, Md5.ComputeHash(Block, 0, BlockFill));
                    }
                    if (CopyFile)
                    {
                        Destination.FileClose();
                        // The copy keeps the source's time, as the plain copies do, so the folder check does not see it as changed.
                        File.SetLastWriteTimeUtc(DestinationFile, File.GetLastWriteTimeUtc(SourceFile));
                    }
                    LOG(0, "New signature block size " + NewSignature.BlockSize.ToString() + ((Found == null) ? "" : ", old blocks found: " + Found.Count.ToString()));
                    return ErrorList.Count == 0;
                }
            }
            finally
            {
                Destination.FileClose(true);
            }
        }

        /// <summary>
        /// Records every not yet found old block whose weak checksum, length and MD5 match the
        /// window at Position.
        /// </summary>
        private static bool FindOldBlocks(Dictionary<uint, List<BlockChecksum>> OldBlocks, uint Checksum, byte[] Window, int Offset, int Length, long Position, MD5 Md5, Dictionary<long, long> Found)
        {
            List<BlockChecksum> Blocks;
            if (!OldBlocks.TryGetValue(Checksum, out Blocks))
            {
                return false;
            }
            byte[] StrongChecksum = null;
            bool Matched = false;
            foreach (BlockChecksum Block in Blocks)
            {
                if ((Block.Length == Length) && !Found.ContainsKey(Block.Start))
                {
                    if (StrongChecksum == null)
                    {
                        StrongChecksum = Md5.ComputeHash(Window, Offset, Length);
                    }
                    if (RollingChecksum.CompareArrays(StrongChecksum, Block.StrongChecksum))
                    {
                        Found.Add(Block.Start, Position);
                        Matched = true;
                    }
                }
            }
            return Matched;
        }

        /// <summary>
        /// The delta file holds the DeltaData record followed by the literal data. Blocks are keyed
        /// by their place in the old copy; a found block points into the new copy (BaseStart), a
        /// missing one has BaseStart -1 and points into the literal data (FilePointer). Neighbours of
        /// the same kind that follow on are merged.
        /// </summary>
        private bool WriteDelta(Dictionary<long, long> Found)
        {
            DeltaData Delta = new DeltaData();
            Delta.FileName = Path.GetFileName(OldFile);
            Delta.DataFileName = Path.GetFileName(DestinationFile);
            Delta.BlockSize = SessionSignatureOld.BlockSize;
            Delta.Sequence = SessionSignatureOld.Sequence;

            List<BlockChecksum> OldBlocks = new List<BlockChecksum>();
            foreach (List<BlockChecksum> Blocks in SessionSignatureOld.Checksums.Values)
            {
                OldBlocks.AddRange(Blocks);
            }
            OldBlocks.Sort((A, B) => A.Start.CompareTo(B.Start));

            DataBlock Last = null;
            foreach (BlockChecksum Block in OldBlocks)
            {
                long BaseStart;
                bool Matched = Found.TryGetValue(Block.Start, out BaseStart);
                if (!Matched)
                {
                    BaseStart = -1;
                }
                if ((Last != null) && (Matched ? (Last.BaseStart >= 0) && (Last.BaseStart + Last.Length == BaseStart) : (Last.BaseStart < 0)))
                {
                    Last.Length += Block.Length;
                }
                else
                {
                    Last = new DataBlock(BaseStart, Block.Length, Matched ? -1 : Delta.LiteralData);
                    Delta.DataBlocks.Add(Block.Start, Last);
                }
                if (Matched)
                {
                    Delta.MatchedData += Block.Length;
                }
                else
                {
                    Delta.LiteralData += Block.Length;
                }
                Delta.OrigFileSize += Block.Length;
            }

            if (DeltaDataFile.SetDocument(ref Delta, GetDeltaFileName()) != Result.SUCCESS)
            {
                ErrorList.Add("Cannot write delta file: " + GetDeltaFileName());
                return false;
            }
            GeneralFile Output = new GeneralFile(GetDeltaFileName(), ref ErrorList);
            try
            {
                // Opened without Delete, so the literal data is appended after the record.
                if (Output.FileOpen(false, FileAccess.Write, FileShare.None) != Result.SUCCESS)
                {
                    return false;
                }
                using (FileStream Old = new FileStream(OldFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] Buffer = new byte[CHUNK_SIZE];
                    foreach (KeyValuePair<long, DataBlock> Pair in Delta.DataBlocks)
                    {
                        if (Pair.Value.BaseStart < 0)
                        {
                            Old.Seek(Pair.Key, SeekOrigin.Begin);
                            if (!CopyBytes(Old, Output, Pair.Value.Length, Buffer))
                            {
                                return false;
                            }
                        }
                    }
                }
                Output.FileClose();
            }
            finally
            {
                Output.FileClose(true);
            }
            LOG(0, "Delta " + GetDeltaFileName() + ": " + Delta.MatchedData.ToString() + " bytes matched, " + Delta.LiteralData.ToString() + " bytes literal");
            return ErrorList.Count == 0;
        }

        private bool WriteSignature(Signature NewSignature)
        {
            if (SignatureFile.SetDocument(ref NewSignature, SignatureFileName) != Result.SUCCESS)
            {
                ErrorList.Add("Cannot write signature file: " + SignatureFileName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes what this run wrote: the new signature, the copy (when made) and the delta (when
        /// one was being made).
        /// </summary>
        private Result Failed(bool CopyFile, bool Delta)
        {
            LOG(1, "Reverse delta failed: " + WritingFile + ((ErrorList.Count > 0) ? ", " + ErrorList[0] : ""));
            DeleteFile(SignatureFileName);
            if (CopyFile)
            {
                DeleteFile(DestinationFile);
            }
            if (Delta)
            {
                DeleteFile(GetDeltaFileName());
            }
            return Result.ChecksummingError;
        }

        /// <summary>
        /// The options' block size, or when that is not above 0 the square root of the file size
        /// rounded down to a multiple of 8, kept between MIN_BLOCK_SIZE and MAX_BLOCK_SIZE.
        /// </summary>
        private int GetBlockSize(long Length)
        {
            if (Options.BlockSize > 0)
            {
                return Options.BlockSize;
            }
            return Math.Min(MAX_BLOCK_SIZE, Math.Max(MIN_BLOCK_SIZE, (int)Math.Sqrt(Length) & ~7));
        }

        private static bool CopyBytes(FileStream From, GeneralFile To, long Length, byte[] Buffer)
        {
            while (Length > 0)
            {
                int Read = From.Read(Buffer, 0, (int)Math.Min(Length, Buffer.Length));
                if (Read == 0)
                {
                    throw new EndOfStreamException(From.Name + " is shorter than the delta needs");
                }
                if (To.FileWrite(Buffer, Read) != Result.SUCCESS)
                {
                    return false;
                }
                Length -= Read;
            }
            return true;
        }

        private static long GetFileSize(string FileName)
        {
            FileInfo Info = new FileInfo(FileName);
            return Info.Exists ? Info.Length : 0;
        }

        private static void DeleteFile(string FileName)
        {
            try
            {
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
            }
            catch
            {
            }
        }

        private static void AddError(List<string> ErrorList, Exception Ex)
        {
            ErrorList.Add(Ex.Message + (Ex.StackTrace != null && Ex.StackTrace != "" ? "^^: " + Ex.StackTrace : ""));
        }

        /// <summary>
        /// Writes when a log file is set and PassVerbosity is at least Verbosity.
        /// </summary>
        private void LOG(int PassVerbosity, string LogText)
        {
            if (LogFile != null && Verbosity <= PassVerbosity)
            {
                lock (LogLock)
                {
                    LogText = DateTime.Now.ToShortDateString() + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + ": " + LogText + "\r\n";
                    if (LogFile.CanWrite)
                    {
                        byte[] Bytes = new UTF8Encoding(true).GetBytes(LogText);
                        LogFile.Write(Bytes, 0, Bytes.Length);
                        LogFile.Flush();
                    }
                }
            }
        }
    }
}
