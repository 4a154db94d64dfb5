/*
 * Shows a log file as a list with the newest entry on top, and keeps it current by reading only
 * bytes appended since the last read. The file is opened with shared read access on Shown or on a
 * filter change, and DoReadNow reads it in 2048-byte chunks, splits them into lines and inserts
 * them at the top of lstLog. A FileSystemWatcher calls DoReadNow again on writes, staying disabled
 * while a read runs. For verbose logs, lines starting with a digit and '|' are filtered by the
 * chosen level, and unprefixed lines extend the entry above.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Fenriro.SystemController;
using Fenriro.Common;

namespace Fenriro.Manager
{
    public class frmWhLogForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Kept open between reads, so each DoReadNow continues where the previous one stopped; a
        /// filter change opens it again from the start.
        /// </summary>
        private FileStream fStream;
        private string FileName;
        private byte[] ReadArray;
        private int NumberRead;
        /// <summary>
        /// Set at construction; when false the filter panel is hidden and every line is shown
        /// without filtering.
        /// </summary>
        private bool HasVerbosity;
        /// <summary>
        /// Carries across chunks and reads: true after a leveled entry was filtered out, so the
        /// unprefixed continuation lines after it are dropped too.
        /// </summary>
        private bool LastEntryHidden;
        private System.ComponentModel.IContainer components;
        private System.IO.FileSystemWatcher LogFileSystemWatcher;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox DetailComboBox1;
        private System.Windows.Forms.CheckBox ShowProcesses;
        private System.Windows.Forms.Panel pnlError;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ListView lstLog;
        private System.Windows.Forms.ColumnHeader colMain;
        private System.Windows.Forms.ImageList imageList1;

        public frmWhLogForm(string _FileName, bool _HasVerbosity)
        {
            this.InitializeComponent();
            FileName = _FileName;
            HasVerbosity = _HasVerbosity;

            if (!HasVerbosity)
            {
                panel1.Visible = false;
            }
            else
            {
                // This runs before the SelectedIndexChanged handler is attached at the end of the
                // constructor, so it starts no reload.
                DetailComboBox1.SelectedIndex = 0;
            }

            // Watching begins only when DoReadNow's finally block re-enables it; if the file is
            // missing when the form is shown, no read runs and later writes are not picked up.
            this.LogFileSystemWatcher.EnableRaisingEvents = false;
            this.LogFileSystemWatcher.Path = XMLMasterFile.GetMasterPath().Replace('\\', Path.DirectorySeparatorChar);


            // Overrides the *.dat filter set in InitializeComponent so only a file with the log's
            // own name raises events in the master directory.
            this.LogFileSystemWatcher.Filter = Path.GetFileName(FileName);
            this.LogFileSystemWatcher.IncludeSubdirectories = false;
            this.LogFileSystemWatcher.InternalBufferSize = (8 * 1024);
            this.LogFileSystemWatcher.NotifyFilter = (NotifyFilters.LastWrite);

            this.LogFileSystemWatcher.Changed +=new FileSystemEventHandler(LogFileSystemWatcher_Changed);
            this.LogFileSystemWatcher.Created += new FileSystemEventHandler(LogFileSystemWatcher_Changed);
            this.DetailComboBox1.SelectedIndexChanged +=new EventHandler(DetailComboBox1_SelectedIndexChanged);
        }

        /// <summary>
        /// Runs on the form's thread because SynchronizingObject is this form. Disabling first
        /// keeps further events out while the read runs; DoReadNow turns them back on.
        /// </summary>
        void LogFileSystemWatcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            this.LogFileSystemWatcher.EnableRaisingEvents = false;
            this.DoReadNow();
        }

        /// <summary>
        /// Also called by the filter controls to reload. A missing file shows the error panel and
        /// leaves the list empty; otherwise a new stream starts at offset 0 and LastEntryHidden is
        /// reset so the first continuation line is not dropped.
        /// </summary>
        private void LogForm_Shown(object sender, EventArgs e)
        {
            pnlError.Visible = false;

            if(File.Exists(FileName)==false)
            {
                lstLog.Items.Clear();
                pnlError.Visible = true;
                return;
            }

            fStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            fStream.Seek(0, SeekOrigin.Begin);
            LastEntryHidden = false;
            DoReadNow();
            
        }

        /// <summary>
        /// Keeps the text before '~', skips '~' and the character after it, then keeps only what
        /// follows '^'. Example: "3|X~ Run^done" gives "3|X" + "done" = "3|Xdone". With '~' but no
        /// '^' only the text before '~' remains; with only '^', everything through it is dropped,
        /// the level prefix too.
        /// </summary>
        private string RemoveMethodName(string PassString)
        {
            string StartString = "";
            string EndString = "";

            if (PassString.IndexOf('~') > -1)
            {
                StartString = PassString.Substring(0, PassString.IndexOf('~'));
                PassString = PassString.Substring(PassString.IndexOf('~') + 2);

                if (PassString.IndexOf('^') > -1)
                {
                    EndString = PassString.Substring(PassString.IndexOf('^') + 1);
                }

                return StartString + EndString;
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
        /// Reads from the stream's current position to its end, so the first call after Shown loads
        /// the whole file and later calls load only appended bytes. Lines split on '\n' keep a
        /// trailing '\r' from CRLF, so a piece without it is a line cut at the chunk end.
        /// </summary>
        private void DoReadNow()
         {
            pnlError.Visible = false;

            try
            {
                string[] split;
                bool _FlagSkip;
                char[] trimChars = new char[] { '\n' };

                // Kept across chunks of this call: when set, the next piece is dropped, discarding
                // the remainder of a hidden entry whose line was cut at a chunk end.
                _FlagSkip =false;

                ReadArray = new byte[2048];
                
                for(int k=0; k< ReadArray.Length;k++)
                {
                    ReadArray[k] = 0;
                }

                NumberRead = fStream.Read(ReadArray, 0, ReadArray.Length); 

                while (NumberRead > 0)
                {
                    System.Text.UTF8Encoding uniEncoding = new System.Text.UTF8Encoding(true);
                    // Only the NumberRead bytes are decoded. A character cut at the chunk end is
                    // handed back to the stream and decoded whole with the next chunk.
                    int used = LogForm.CompleteUtf8Length(ReadArray, NumberRead);
                    // Example: with NumberRead 2048 and used 2046, the seek moves back 2 bytes so
                    // the next Read starts with them; when used equals NumberRead the seek is by
                    // 0.
                    bool handedBack = used < NumberRead;
                    fStream.Seek(used - NumberRead, SeekOrigin.Current);
                    string src = uniEncoding.GetString(ReadArray, 0, used);

                    split = src.Split(trimChars);

                    foreach (string ss in split)
                    {
                        if (HasVerbosity == true)
                        {
                            if (_FlagSkip == true)
                            {
                                _FlagSkip = false;
                            }
                            else
                            {
                                // Empty pieces, pieces starting with '\0' and an empty selection
                                // are skipped without changing any state.
                                if (ss != null && ss != "" && ss[0] != '\0' && DetailComboBox1.SelectedItem.ToString() != "")
                                {
                                    //if there is nothin valid here, move back (ie. there is a "\r\n" split only
                                    if (ss.Length < 4 && ss != "\r" && !ss.EndsWith("\r"))
                                    {
                                        // A tail under four characters without '\r' cannot yet
                                        // hold a prefix and text, so its bytes are rewound and
                                        // read again with what follows. Example: a chunk ending in
                                        // "2|a" rewinds 3 bytes.
                                        fStream.Seek(-uniEncoding.GetByteCount(ss), SeekOrigin.Current);
                                        handedBack = true;
                                    }
                                    else if (ss[0] >= '1' && ss[0] <= '6' && ss[1] == '|')
                                    {
                                        // Maps the combo text to the highest level shown:
                                        // important entries 2, More details 3, Even more details
                                        // 4, All entries 5, anything else 2. Level 1 entries are
                                        // thus always shown and level 6 entries never, since no
                                        // choice exceeds 5.
                                        int level = 1;
                                                                    
                                        switch (DetailComboBox1.SelectedItem.ToString())
                                        {
                                            case ("Only important entries"):
                                                {
                                                    level = 2;
                                                    break;
                                                }

                                            case ("More details"):
                                                {
                                                    level = 3;
                                                    break;
                                                }

                                            case ("Even more details"):
                                                {
                                                    level = 4;
                                                    break;
                                                }

                                            case ("All entries"):
                                                {
                                                    level = 5;
                                                    break;
                                                }

                                            default:
                                                {
                                                    level = 2;
                                                    break;
                                                }
                                        }


                                        // Example: "4|..." passes for "Even more details" (4 <= 4)
                                        // but is hidden for "More details" (4 > 3).
                                        if (int.Parse(ss[0].ToString()) <= level)
                                        {
                                            LastEntryHidden = false;
                                            string Printstr;
                                            Printstr = ss;

                                            if (ShowProcesses.Checked == false)
                                            {
                                                Printstr = RemoveMethodName(Printstr);
                                            }
                                            else
                                            {
                                                Printstr = Printstr.Replace('~', ':');
                                                Printstr = Printstr.Replace('^', ':');
                                            }

                                            // Substring(3) drops the level digit, the '|' and the
                                            // character after it; line breaks are removed so each
                                            // entry fits one row.
                                            lstLog.Items.Insert(0, Printstr.Substring(3).Replace("\r", "").Replace("\n", ""), 0);
                                            
                                            // Level 1 entries get image 1 (Alert16.png) and all
                                            // others image 0 (Messagebox_info.png), following the
                                            // image list order.
                                            if (int.Parse(ss[0].ToString()) == 1)
                                            {
                                                lstLog.Items[0].ImageIndex = 1;
                                            }
                                            else
                                            {
                                                lstLog.Items[0].ImageIndex = 0;
                                            }
                                        }
                                        else
                                        {
                                            // Hidden entries also hide their continuation lines
                                            // through LastEntryHidden; a cut remainder of this
                                            // line is skipped through _FlagSkip.
                                            LastEntryHidden = true;
                                            if (!ss.EndsWith("\r"))
                                            {
                                                _FlagSkip = true;
                                            }
                                        }
                                    }
                                    else if (!LastEntryHidden)
                                    {
                                        // An unprefixed line continues the entry above, so its
                                        // text is appended to item 0, the newest row. Only when
                                        // the list is empty does it become its own row, with its
                                        // first three characters dropped as for a prefixed line.
                                        string Printstr;
                                        Printstr = ss;

                                        if (ShowProcesses.Checked == false)
                                        {
                                            Printstr = RemoveMethodName(Printstr);
                                        }
                                        else
                                        {
                                           Printstr = Printstr.Replace('~', ':');
                                           Printstr = Printstr.Replace('^', ':');
                                        }

                                        if (lstLog.Items.Count > 0)
                                        {

                                            lstLog.Items[0].Text = lstLog.Items[0].Text + Printstr.Replace("\r", "").Replace("\n", "");
                                        }
                                        else
                                        {
                                            lstLog.Items.Insert(0, Printstr.Substring(3).Replace("\r", "").Replace("\n", ""), 0);

                                            if (ss[0] == '1')
                                            {
                                                lstLog.Items[0].ImageIndex = 1;
                                            }
                                            else
                                            {
                                                lstLog.Items[0].ImageIndex = 0;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            // Without verbosity every piece becomes a top row; pieces ending in
                            // '\r' get back the '\n' that Split removed, and empty pieces such as
                            // the one after a final newline are skipped.
                            if (ss.EndsWith("\r"))
                            {
                                lstLog.Items.Insert(0, ss + "\n", 0);
                            }
                            else if (ss != "")
                            {
                                lstLog.Items.Insert(0, ss, 0);
                            }
                        }
                    }


                    // At the end of the file, bytes handed back wait for the next change event.
                    if (handedBack && NumberRead < ReadArray.Length)
                    {
                        // Without this stop the next Read would return the same handed-back bytes,
                        // which would be handed back again without end.
                        break;
                    }

                    //reset readarray
                    for (int k = 0; k < ReadArray.Length; k++)
                    {
                        ReadArray[k] = 0;
                    }

                    // Continues where the previous chunk ended, less any handed-back bytes; a
                    // return of 0 at the end of the file ends the loop.
                    NumberRead = fStream.Read(ReadArray, 0, ReadArray.Length);
                }
            }
            catch
            {
                // Any exception shows the same panel that reports a missing file; rows inserted
                // before the failure stay in the list.
                pnlError.Visible = true;
            }
            finally
            {
                // Enabling a FileSystemWatcher on a missing directory throws, so the watcher stays
                // off when its directory is gone.
                if (Directory.Exists(this.LogFileSystemWatcher.Path))
                {
                    this.LogFileSystemWatcher.EnableRaisingEvents = true;
                }
            }
        }

        /// <summary>
        /// Filtered-out rows cannot be recovered from the list, so a level change clears it and
        /// rereads the file from the start.
        /// </summary>
        private void DetailComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.LogFileSystemWatcher.EnableRaisingEvents = false;
            lstLog.Items.Clear();
            LogForm_Shown(this, null);
        }

        /// <summary>
        /// Same reload as a level change, so every row is rebuilt with or without process names.
        /// </summary>
        private void ShowProcesses_CheckedChanged(object sender, EventArgs e)
        {
            this.LogFileSystemWatcher.EnableRaisingEvents = false;
            lstLog.Items.Clear();
            LogForm_Shown(this, null);
        }

        /// <summary>
        /// Disabling and disposing the watcher keeps change events from reaching a closing form.
        /// </summary>
        private void LogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.LogFileSystemWatcher.EnableRaisingEvents = false;
            this.LogFileSystemWatcher.Dispose();
        }

        /// <summary>
        /// Ctrl+W in the level box reveals the process-name checkbox, hidden by default; any other
        /// key hides it again without changing its checked state.
        /// </summary>
        private void DetailComboBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.W && e.Modifiers == Keys.Control)
            {
                ShowProcesses.Visible = true;
            }
            else
            {
                ShowProcesses.Visible = false;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the container that owns imageList1; the form's controls are disposed by the
        /// base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Two settings here matter to the code above: SynchronizingObject makes watcher events run
        /// on the form's thread, and the image list gives index 0 to the info icon and 1 to the
        /// alert icon. The watcher filter and enabled state set here are replaced in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWhLogForm));
            this.LogFileSystemWatcher = new System.IO.FileSystemWatcher();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ShowProcesses = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.DetailComboBox1 = new System.Windows.Forms.ComboBox();
            this.pnlError = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lstLog = new System.Windows.Forms.ListView();
            this.colMain = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.LogFileSystemWatcher)).BeginInit();
            this.panel1.SuspendLayout();
            this.pnlError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // LogFileSystemWatcher
            // 
            this.LogFileSystemWatcher.EnableRaisingEvents = true;
            this.LogFileSystemWatcher.Filter = "*.dat";
            this.LogFileSystemWatcher.SynchronizingObject = this;
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::Fenriro.Manager.Properties.Resources.Dimmed;
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.ShowProcesses);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.DetailComboBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(784, 34);
            this.panel1.TabIndex = 3;
            // 
            // ShowProcesses
            // 
            this.ShowProcesses.AutoSize = true;
            this.ShowProcesses.BackColor = System.Drawing.Color.Transparent;
            this.ShowProcesses.ForeColor = System.Drawing.Color.DimGray;
            this.ShowProcesses.Location = new System.Drawing.Point(12, 9);
            this.ShowProcesses.Name = "ShowProcesses";
            this.ShowProcesses.Size = new System.Drawing.Size(130, 17);
            this.ShowProcesses.TabIndex = 5;
            this.ShowProcesses.Text = "Show Process Names";
            this.ShowProcesses.UseVisualStyleBackColor = false;
            this.ShowProcesses.Visible = false;
            this.ShowProcesses.CheckedChanged += new System.EventHandler(this.ShowProcesses_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.DimGray;
            this.label1.Location = new System.Drawing.Point(470, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Level of Detail:";
            // 
            // DetailComboBox1
            // 
            this.DetailComboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DetailComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DetailComboBox1.FormatString = "N0";
            this.DetailComboBox1.FormattingEnabled = true;
            this.DetailComboBox1.Items.AddRange(new object[] {
            "Only important entries",
            "More details",
            "Even more details",
            "All entries"});
            this.DetailComboBox1.Location = new System.Drawing.Point(554, 6);
            this.DetailComboBox1.MaxLength = 1;
            this.DetailComboBox1.Name = "DetailComboBox1";
            this.DetailComboBox1.Size = new System.Drawing.Size(215, 21);
            this.DetailComboBox1.TabIndex = 3;
            this.DetailComboBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DetailComboBox1_KeyDown);
            // 
            // pnlError
            // 
            this.pnlError.BackColor = System.Drawing.Color.LightYellow;
            this.pnlError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlError.Controls.Add(this.label3);
            this.pnlError.Controls.Add(this.label2);
            this.pnlError.Controls.Add(this.pictureBox1);
            this.pnlError.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlError.Location = new System.Drawing.Point(0, 34);
            this.pnlError.Name = "pnlError";
            this.pnlError.Size = new System.Drawing.Size(784, 84);
            this.pnlError.TabIndex = 0;
            this.pnlError.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.DimGray;
            this.label3.Location = new System.Drawing.Point(57, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(147, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "The Log File cannot be found.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.SteelBlue;
            this.label2.Location = new System.Drawing.Point(57, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(252, 20);
            this.label2.TabIndex = 1;
            this.label2.Text = "Unable to load the Application Log";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Location = new System.Drawing.Point(12, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(38, 38);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lstLog
            // 
            this.lstLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colMain});
            this.lstLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lstLog.ForeColor = System.Drawing.Color.DimGray;
            this.lstLog.GridLines = true;
            this.lstLog.Location = new System.Drawing.Point(0, 118);
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(784, 446);
            this.lstLog.SmallImageList = this.imageList1;
            this.lstLog.TabIndex = 0;
            this.lstLog.UseCompatibleStateImageBehavior = false;
            this.lstLog.View = System.Windows.Forms.View.Details;
            // 
            // colMain
            // 
            this.colMain.Text = "";
            this.colMain.Width = 677;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Messagebox_info.png");
            this.imageList1.Images.SetKeyName(1, "Alert16.png");
            // 
            // frmWhLogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 564);
            this.Controls.Add(this.lstLog);
            this.Controls.Add(this.pnlError);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(400, 400);
            this.Name = "frmWhLogForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Oops!Backup™ - Application Log";
            this.Shown += new System.EventHandler(this.LogForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LogForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.LogFileSystemWatcher)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.pnlError.ResumeLayout(false);
            this.pnlError.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
