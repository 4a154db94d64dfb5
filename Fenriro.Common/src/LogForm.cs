/*
 * Shows a log file in a read-only text box and keeps it up to date as the file grows. Showing the
 * form opens the file for shared reading, and DoReadNow decodes it in 2048-byte chunks into the
 * box. The stream stays open, so each later watcher event continues from where the last read
 * stopped. In verbosity mode, lines tagged with a level above the chosen detail are hidden, and
 * method markers are either stripped or shown as colons. Changing either option clears the box and
 * reads the file again from the start.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security.Permissions;

namespace Fenriro.Common
{
    public partial class LogForm : Form
    {
        /// <summary>
        /// Kept open between reads; its position marks where the next DoReadNow continues, so a
        /// watcher event only appends text written since. Each call to LogForm_Shown replaces it
        /// with a new stream.
        /// </summary>
        private FileStream fStream;
        private string FileName;
        private Byte[] ReadArray;
        private int NumberRead;
        /// <summary>
        /// When false, the option panel is hidden and every piece is shown as read, with no level
        /// filtering or marker handling.
        /// </summary>
        private Boolean HasVerbosity;

        public LogForm(string _FileName, bool _HasVerbosity)
        {
            InitializeComponent();

            FileName = _FileName;
            HasVerbosity = _HasVerbosity;

            if (!HasVerbosity)
            {
                panel1.Visible = false;
            }
            else
            {
                // Starts at detail level 1. This is set before SelectedIndexChanged is subscribed
                // below, so it doesn't trigger a reload during construction.
                DetailComboBox1.SelectedIndex = 0;
            }

            // The watcher stays off until DoReadNow first finishes, so no event arrives before
            // LogForm_Shown has opened the stream.
            LogFileSystemWatcher.EnableRaisingEvents = false;
            // Only the log file's name within the master path directory is watched, without
            // subdirectories and only for last-write changes. Changed and Created both go to the
            // same handler.
            LogFileSystemWatcher.Path = XMLMasterFile.GetMasterPath();
            LogFileSystemWatcher.Filter = Path.GetFileName(FileName);
            LogFileSystemWatcher.IncludeSubdirectories = false;
            LogFileSystemWatcher.InternalBufferSize = 0x2000;
            LogFileSystemWatcher.NotifyFilter = (NotifyFilters.LastWrite);

            LogFileSystemWatcher.Changed += new FileSystemEventHandler(LogFileSystemWatcher_Changed);
            LogFileSystemWatcher.Created += new FileSystemEventHandler(LogFileSystemWatcher_Changed);

            DetailComboBox1.SelectedIndexChanged += new EventHandler(DetailComboBox1_SelectedIndexChanged);
        }

        /// <summary>
        /// Runs on the form's thread because the designer sets SynchronizingObject to the form.
        /// Events are turned off while reading and turned back on in DoReadNow's finally, so writes
        /// made during a read are caught by its loop reading to the end rather than starting nested
        /// reads.
        /// </summary>
        private void LogFileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            LogFileSystemWatcher.EnableRaisingEvents = false;
            DoReadNow();
        }

        private void LogForm_Shown(object sender, EventArgs e)
        {
            // When the file is missing, the method returns before DoReadNow, so the watcher,
            // already off, is not turned back on.
            if (!File.Exists(FileName))
            {
                LogTextBox.Text = "File not found.";
                return;
            }

            // FileShare.ReadWrite lets another writer keep the file open for writing while the
            // form reads it.
            fStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            fStream.Seek(0, SeekOrigin.Begin);

            DoReadNow();
        }

        /// <summary>
        /// Strips method markers from a log line. With a '~', it keeps the text before it, skips
        /// the '~' and the next character, then keeps only what follows the first '^' after that,
        /// or nothing if there is none: "2|~ Foo^text" gives "2|" + "text" = "2|text". Without a
        /// '~', everything up to and including the first '^' is dropped. A line with neither marker
        /// is returned unchanged.
        /// </summary>
        private string RemoveMethodName(string PassString)
        {
            string firstpart = "";
            string secondpart = "";

            if (PassString.IndexOf('~') > -1)
            {
                firstpart = PassString.Substring(0, PassString.IndexOf('~'));
                PassString = PassString.Substring(PassString.IndexOf('~') + 2);

                if (PassString.IndexOf('^') > -1)
                {
                    secondpart = PassString.Substring(PassString.IndexOf('^') + 1);
                }
                else
                {
                    secondpart = "";
                }

                return firstpart + secondpart;
            }
            else
            {
                if (PassString.IndexOf('^') > -1)
                {
                    return PassString.Substring(PassString.IndexOf('^') + 1);
                }
                else
                {
                    return PassString;
                }
            }
        }

        /// <summary>
        /// Returns how many of the first count bytes form whole UTF-8 characters, leaving out a
        /// sequence cut off at the end.
        /// </summary>
        public static int CompleteUtf8Length(byte[] buffer, int count)
        {
            // Steps back over at most three trailing continuation bytes (10xxxxxx) to find the
            // lead byte of the last character.
            int lead = count - 1;
            while (lead >= 0 && lead > count - 4 && (buffer[lead] & 0xC0) == 0x80)
            {
                lead--;
            }
            // If no lead byte is found, or the byte reached is ASCII or a fourth continuation
            // byte, nothing is treated as cut and all count bytes are kept. For count 0, lead is
            // -1 and 0 is returned.
            if (lead < 0 || buffer[lead] < 0xC0)
            {
                return count;
            }
            // The lead byte gives the sequence length: 0xF0 and up means 4, 0xE0 and up means 3,
            // else 2. With count 10 and bytes 7 to 9 being E2 82 AC, lead is 7 and all 3 bytes are
            // present, so 10 is returned. With count 9 ending in E2 82, lead is 7 with 2 of 3
            // bytes present, so 7 is returned.
            int needed = buffer[lead] >= 0xF0 ? 4 : (buffer[lead] >= 0xE0 ? 3 : 2);
            return (count - lead < needed) ? lead : count;
        }

        private void DoReadNow()
        {
            try
            {
                char[] delimiter = new char[] { '\n' };
                string[] lines;
                string Data;
                Boolean RepeatLine = false;

                // Zeroing clears the previous contents; only the bytes read are decoded, and in
                // verbosity mode a piece starting with NUL is skipped.
                ReadArray = new Byte[2048];

                for (int x = 0; x < ReadArray.Length; x++)
                {
                    ReadArray[x] = 0;
                }

                // Read returns 0 at the current end of the file, which ends the loop; later
                // appends arrive through the watcher.
                NumberRead = fStream.Read(ReadArray, 0, ReadArray.Length);

                while (NumberRead > 0)
                {
                    UTF8Encoding temp = new UTF8Encoding(true);
                    // Only whole characters among the bytes read are decoded, and an unfinished
                    // one is left in the stream. A chunk boundary can split a line. Pieces
                    // without a trailing '\r' are appended without a newline so the next chunk
                    // continues them.
                    int Complete = CompleteUtf8Length(ReadArray, NumberRead);
                    // Moves back over the unfinished character's bytes so the next Read starts at
                    // its lead byte. ChunkStart is where this chunk began in the file and is
                    // checked after the pieces are handled.
                    fStream.Seek(Complete - NumberRead, SeekOrigin.Current);
                    long ChunkStart = fStream.Position - Complete;
                    Data = temp.GetString(ReadArray, 0, Complete);

                    // Splitting on '\n' leaves a '\r' at the end of each CRLF-terminated piece.
                    // That '\r' marks a complete line below, and a piece without it is the
                    // unfinished text after the chunk's last newline.
                    lines = Data.Split(delimiter);

                    foreach (string s in lines)
                    {
                        if (HasVerbosity)
                        {
                            // RepeatLine is local to this call, so it carries across chunks of one
                            // read but not across watcher events. It skips the first piece of the
                            // next chunk, which is the rest of a hidden line cut by the chunk
                            // boundary.
                            if (RepeatLine)
                            {
                                RepeatLine = false;
                            }
                            else if (s != null && s != "" && s[0] != 0 && DetailComboBox1.SelectedItem.ToString() != "")
                            {
                                if (s.Length < 4 && !s.EndsWith("\r"))
                                {
                                    // A piece cut off at the end of the chunk and shorter than four
                                    // characters is given back to the stream so the next read
                                    // starts with it.
                                    fStream.Seek(-temp.GetByteCount(s), SeekOrigin.Current);
                                }
                                else if (s[0] >= '1' && s[0] <= '6' && s[1] == '|')
                                {
                                    // Shown only when its level digit is at most the chosen
                                    // detail; since the list items run from 1 to 5, level-6 lines
                                    // stay hidden.
                                    if (Int32.Parse(s.Substring(0, 1)) <= Int32.Parse(DetailComboBox1.SelectedItem.ToString()))
                                    {
                                        string temps = s;
                                        if (!ShowProcesses.Checked)
                                        {
                                            temps = RemoveMethodName(temps);
                                        }
                                        else
                                        {
                                            temps = temps.Replace('~', ':');
                                            temps = temps.Replace('^', ':');
                                        }
                                        if (temps.EndsWith("\r"))
                                        {
                                            // Substring(3) drops the level digit, the '|' and the
                                            // next character, so "2| Hello\r" is shown as
                                            // "Hello\r\n".
                                            LogTextBox.AppendText(temps.Substring(3) + "\n");
                                        }
                                        else
                                        {
                                            LogTextBox.AppendText(temps.Substring(3));
                                        }
                                    }
                                    else
                                    {
                                        // A hidden line cut by the chunk end sets RepeatLine so
                                        // that its continuation is skipped too.
                                        if (!s.EndsWith("\r"))
                                        {
                                            RepeatLine = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // Lines without a level tag are shown at every detail setting,
                                    // with the same marker handling but nothing cut from the
                                    // front.
                                    string temps = s;
                                    if (!ShowProcesses.Checked)
                                    {
                                        temps = RemoveMethodName(temps);
                                    }
                                    else
                                    {
                                        temps = temps.Replace('~', ':');
                                        temps = temps.Replace('^', ':');
                                    }
                                    if (temps.EndsWith("\r"))
                                    {
                                        LogTextBox.AppendText(temps + "\n");
                                    }
                                    else
                                    {
                                        LogTextBox.AppendText(temps);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without verbosity, every piece is shown as read, including empty
                            // ones, with '\n' restored after complete lines.
                            if (s.EndsWith("\r"))
                            {
                                LogTextBox.AppendText(s + "\n");
                            }
                            else
                            {
                                LogTextBox.AppendText(s);
                            }
                        }
                    }

                    // Position equals ChunkStart only when nothing was consumed: either the chunk
                    // held just an unfinished character, or a short piece given back took the
                    // stream to where the chunk began. For example, a file holding just "2|" reads
                    // 2 bytes, the piece seeks back 2, and the loop stops instead of rereading the
                    // same bytes forever; the next write resumes there.
                    if (fStream.Position == ChunkStart)
                    {
                        break;
                    }

                    for (int x = 0; x < ReadArray.Length; x++)
                    {
                        ReadArray[x] = 0;
                    }

                    NumberRead = fStream.Read(ReadArray, 0, ReadArray.Length);
                }
            }
            finally
            {
                // Turning events back on re-arms the watcher for the next write; this is skipped
                // when the watched directory no longer exists.
                if (Directory.Exists(LogFileSystemWatcher.Path))
                {
                    LogFileSystemWatcher.EnableRaisingEvents = true;
                }
                LogTextBox.ScrollToCaret();
            }
        }

        /// <summary>
        /// Changing the detail level rereads the whole file from the start with the new filter.
        /// LogForm_Shown opens a new stream, and DoReadNow re-enables the watcher.
        /// </summary>
        private void DetailComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            LogFileSystemWatcher.EnableRaisingEvents = false;
            LogTextBox.Clear();
            LogForm_Shown(this, null);
        }

        /// <summary>
        /// Does the same reload as a detail change, so the lines already shown are rebuilt with or
        /// without method markers.
        /// </summary>
        private void ShowProcesses_CheckedChanged(object sender, EventArgs e)
        {
            LogFileSystemWatcher.EnableRaisingEvents = false;
            LogTextBox.Clear();
            LogForm_Shown(this, null);
        }

        /// <summary>
        /// Stops and disposes the watcher so that no event reaches the closing form.
        /// </summary>
        private void LogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            LogFileSystemWatcher.EnableRaisingEvents = false;
            LogFileSystemWatcher.Dispose();
        }

        /// <summary>
        /// Ctrl+W in the detail box reveals the process-names check box, and any other key hides
        /// it; hiding it leaves its checked state unchanged.
        /// </summary>
        private void DetailComboBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.W && e.Modifiers == Keys.Control)
            {
                this.ShowProcesses.Visible = true;
            }
            else
            {
                this.ShowProcesses.Visible = false;
            }
        }
    }
}
