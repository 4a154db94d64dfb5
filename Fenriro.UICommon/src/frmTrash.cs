/*
 * Fills a two-column list with every trashed file and its size from GetAllTrashedItems. The
 * heading comes from a separate GetTotalSizeOfTrash call. Both are done once in the constructor,
 * so the form does not refresh while open, and both sizes go through GetSizeText.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.UICommon.Properties;

namespace Fenriro.UICommon
{
    /// <summary>
    /// Lists the files in the trash folders of all backed-up folders on the backup drive, with
    /// their sizes and the total, as the system controller finds them.
    /// </summary>
    public class frmTrash : Form
    {
        private IContainer components = null;
        private Label lblTotal;
        private ListView lstFiles;
        private ColumnHeader colFile;
        private ColumnHeader colSize;
        private Panel pnlBottom;
        private Button btnClose;

        public frmTrash()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            long fileCount;
            // The file count comes back through the out parameter, alongside the returned total
            // size.
            long totalSize = Fenriro.SystemController.SystemController.Instance.GetTotalSizeOfTrash(out fileCount);
            foreach (KeyValuePair<string, long> file in Fenriro.SystemController.SystemController.Instance.GetAllTrashedItems())
            {
                lstFiles.Items.Add(new ListViewItem(new string[] { file.Key, GetSizeText(file.Value) }));
            }
            lblTotal.Text = fileCount.ToString() + " files, " + GetSizeText(totalSize) + " in the trash";
        }

        private static string GetSizeText(long Size)
        {
            // Rounds up to whole units of 1024: 0 gives 0 KB, 1 gives 1 KB and 1025 gives 2 KB. N0
            // adds the current culture's group separators.
            return ((Size + 1023) / 1024).ToString("N0") + " KB";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblTotal = new Label();
            lstFiles = new ListView();
            colFile = new ColumnHeader();
            colSize = new ColumnHeader();
            pnlBottom = new Panel();
            btnClose = new Button();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // lblTotal
            // 
            lblTotal.Font = new Font("Tahoma", 9f);
            lblTotal.Location = new Point(12, 12);
            lblTotal.Name = "lblTotal";
            lblTotal.Size = new Size(596, 20);
            lblTotal.TabIndex = 0;
            // 
            // lstFiles
            // 
            lstFiles.Columns.AddRange(new ColumnHeader[] { colFile, colSize });
            lstFiles.FullRowSelect = true;
            lstFiles.Location = new Point(12, 36);
            lstFiles.Name = "lstFiles";
            lstFiles.Size = new Size(596, 224);
            lstFiles.TabIndex = 1;
            lstFiles.View = View.Details;
            // 
            // colFile
            // 
            colFile.Text = "File";
            colFile.Width = 480;
            // 
            // colSize
            // 
            colSize.Text = "Size";
            colSize.TextAlign = HorizontalAlignment.Right;
            colSize.Width = 100;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnClose);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 272);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(620, 40);
            pnlBottom.TabIndex = 2;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Location = new Point(523, 8);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(85, 23);
            btnClose.TabIndex = 0;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // frmTrash
            // 
            AcceptButton = btnClose;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnClose;
            ClientSize = new Size(620, 312);
            Controls.Add(lstFiles);
            Controls.Add(lblTotal);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmTrash";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Trash";
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
