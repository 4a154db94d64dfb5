namespace Fenriro.Common
{
    partial class LogForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogForm));
            this.LogTextBox = new System.Windows.Forms.RichTextBox();
            this.LogFileSystemWatcher = new System.IO.FileSystemWatcher();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ShowProcesses = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.DetailComboBox1 = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.LogFileSystemWatcher)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // LogTextBox
            // 
            this.LogTextBox.BackColor = System.Drawing.Color.White;
            this.LogTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LogTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LogTextBox.Location = new System.Drawing.Point(0, 34);
            this.LogTextBox.Name = "LogTextBox";
            this.LogTextBox.ReadOnly = true;
            this.LogTextBox.Size = new System.Drawing.Size(468, 274);
            this.LogTextBox.TabIndex = 0;
            this.LogTextBox.Text = "";
            // 
            // LogFileSystemWatcher
            // 
            this.LogFileSystemWatcher.EnableRaisingEvents = true;
            this.LogFileSystemWatcher.Filter = "*.dat";
            this.LogFileSystemWatcher.SynchronizingObject = this;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ShowProcesses);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.DetailComboBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(468, 34);
            this.panel1.TabIndex = 3;
            // 
            // ShowProcesses
            // 
            this.ShowProcesses.AutoSize = true;
            this.ShowProcesses.Location = new System.Drawing.Point(12, 9);
            this.ShowProcesses.Name = "ShowProcesses";
            this.ShowProcesses.Size = new System.Drawing.Size(130, 17);
            this.ShowProcesses.TabIndex = 5;
            this.ShowProcesses.Text = "Show Process Names";
            this.ShowProcesses.UseVisualStyleBackColor = true;
            this.ShowProcesses.Visible = false;
            this.ShowProcesses.CheckedChanged += new System.EventHandler(this.ShowProcesses_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(345, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Detail:";
            // 
            // DetailComboBox1
            // 
            this.DetailComboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DetailComboBox1.FormatString = "N0";
            this.DetailComboBox1.FormattingEnabled = true;
            this.DetailComboBox1.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5"});
            this.DetailComboBox1.Location = new System.Drawing.Point(385, 7);
            this.DetailComboBox1.MaxLength = 1;
            this.DetailComboBox1.Name = "DetailComboBox1";
            this.DetailComboBox1.Size = new System.Drawing.Size(70, 21);
            this.DetailComboBox1.TabIndex = 3;
            this.DetailComboBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DetailComboBox1_KeyDown);
            // 
            // LogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(468, 308);
            this.Controls.Add(this.LogTextBox);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LogForm";
            this.Text = "Lannoto Backup Log";
            this.Shown += new System.EventHandler(this.LogForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LogForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.LogFileSystemWatcher)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RichTextBox LogTextBox;
        private System.IO.FileSystemWatcher LogFileSystemWatcher;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox DetailComboBox1;
        private System.Windows.Forms.CheckBox ShowProcesses;
    }
}
