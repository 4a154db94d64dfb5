/*
 * Opens a minimized form that loads a file into a WebBrowser control and turns the rendered page
 * into a bitmap. Showing the form copies sources ending in .alt into the Preview_Temp folder. A
 * BackgroundWorker then picks the path, and its completion handler points the browser at it and
 * starts a 5-second timer. Whichever fires first, the DocumentCompleted snapshot or the timer's
 * NoFilePreview image, passes through ReturnBitmap. ReturnBitmap raises PreviewReady, stores the
 * image and closes the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.UICommon;

namespace Fenriro.FilePreviewLib
{
    /// <summary>
    /// Receives the form and the finished image; the same Bitmap is then kept in GeneratedPreview.
    /// </summary>
    public delegate void OnPreviewReadyEventHandler(Form sender, Bitmap bmp);

    public class frmFilePreviewGenerator : Form
    {
        //- Evants
        public event OnPreviewReadyEventHandler PreviewReady;

        //- Properties
        

        public Image GeneratedPreview
        {
            get
            {
                return this.generatedPreview;
            }
        }
        //- Strings
        string sourcePath = "";
        string previewPath = "";
        string sourceExtension = "";
        //- Images
        Image generatedPreview;
        //- Controls
        private System.ComponentModel.IContainer components = null;
        private WebBrowser webBrowser1;
        private SplitContainer splitContainer1;
        private Panel pnlWeb;
        private System.ComponentModel.BackgroundWorker bgwLoader;
        private System.Windows.Forms.Timer tmrStopWaiting;
        //- Costructor
        public frmFilePreviewGenerator(string Path, string Extension, int Width, int Height)
        {
            this.InitializeComponent();

            this.webBrowser1.DocumentCompleted += 
                new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);

            this.sourceExtension = Extension;
            this.sourcePath = Path;
            // The form is made twice the requested width; the browser fills the left panel of the
            // split container.
            this.Width = Width * 2;
            this.Height = Height;
            // Work starts on Shown rather than in the constructor, so the form is already
            // displayed before the copy and navigation run.
            this.Shown += new EventHandler(frmFilePreviewGenerator_Load);            
        }

        /// <summary>
        /// Disposes the stored preview, which is the same Bitmap passed to PreviewReady handlers,
        /// so they must be finished with it before this is called.
        /// </summary>
        public void DisposeControls()
        {
            if (this.generatedPreview != null)
            {
                this.generatedPreview.Dispose();
                this.generatedPreview = null;
            }
            if (this.webBrowser1 != null)
            {
                this.webBrowser1.Dispose();
                this.webBrowser1 = null;
            }
        }
        
        //- Load...
        private void frmFilePreviewGenerator_Load(object sender, EventArgs e)
        {
            // The match is case-sensitive, so only a lower-case .alt suffix triggers the copy.
            if (this.sourcePath.EndsWith(".alt"))
            {
                try
                {                    
                    string path = "";
                    string filename = this.sourcePath.Substring(
                        this.sourcePath.LastIndexOf("\\") + 1,
                            this.sourcePath.Length
                                - this.sourcePath.LastIndexOf("\\") - 1);

                    path = XMLMasterFile.GetMasterPath() + "\\Preview_Temp";

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // The copy's name is the current UTC file time, then the original file name,
                    // then sourceExtension; a.alt with extension .htm becomes the file-time digits
                    // followed by a.alt.htm.
                    path = path + "\\"
                        + DateTime.Now.ToFileTimeUtc().ToString()
                            + filename + this.sourceExtension;
                    
                    WhCopyUtilities.FileSafeCopy(this.sourcePath, path, "");
                    // sourcePath switches to the copy only after the copy returns; if anything
                    // throws, the empty catch leaves the original path in use.
                    this.sourcePath = path;
                }
                catch
                {
                }                    
            }
            
            this.GetPreview();
        }

        public void GetPreview() 
        {
            this.bgwLoader.RunWorkerAsync();
        }

        private void webBrowser1_DocumentCompleted(
            object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Bitmap bmp = new Bitmap(
                this.webBrowser1.Width, this.webBrowser1.Height);

            // Captures the whole browser area into a bitmap of the browser's own size.
            this.webBrowser1.DrawToBitmap(
                bmp, 
                    new Rectangle(
                        this.webBrowser1.Location, this.webBrowser1.Size));
            this.ReturnBitmap(bmp);
        }

        public void ReturnBitmap(Bitmap bmp) 
        {
            // Handlers run before the image is stored and the form closes.
            if (this.PreviewReady != null)
            {
                this.PreviewReady(this, bmp);
            }
            this.generatedPreview = bmp;
            this.Close();
        }

        private void bgwLoader_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                FileInfo info = new FileInfo(this.sourcePath);
                string sFileExtension = this.sourceExtension.ToUpper();
                // previewPath becomes the source path itself; an exception instead leaves it empty
                // for the completion handler.
                this.previewPath = this.sourcePath;                
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Cannot generate Web Browser based preview.");
                UILogProvider.WriteToLog(ex.Message);
                this.previewPath = "";
            }
        }

        private void bgwLoader_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // An empty previewPath means the background step failed.
            if (this.previewPath == "")
            {
                this.Close();
            }

            try
            {
                FileInfo info = new FileInfo(this.sourcePath);
                string sFileExtension = info.Extension.ToUpper();
                // Navigation starts here; DocumentCompleted or the timer tick then ends the form
                // through ReturnBitmap.
                this.webBrowser1.Url = new Uri(this.previewPath);
                // The interval is 5000 ms, set in InitializeComponent; the timer is enabled only
                // once navigation has begun.
                this.tmrStopWaiting.Enabled = true;
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Cannot generate Web Browser based preview.");
                UILogProvider.WriteToLog(ex.Message);
                this.Close();
            }           
        }        

        private void tmrStopWaiting_Tick(object sender, EventArgs e)
        {
            // Disabled first so the tick is handled only once.
            this.tmrStopWaiting.Enabled = false;
            this.ReturnBitmap(
                Fenriro.FilePreviewLib.Properties.Resources.NoFilePreview);
        }

        protected override void Dispose(bool disposing)
        {
            // The components container holds the timer, so disposing it stops and releases the
            // timer.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(frmFilePreviewGenerator));
            this.webBrowser1 = new WebBrowser();
            this.splitContainer1 = new SplitContainer();
            this.pnlWeb = new Panel();
            this.bgwLoader = new System.ComponentModel.BackgroundWorker();
            this.tmrStopWaiting = new System.Windows.Forms.Timer(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.pnlWeb.SuspendLayout();
            this.SuspendLayout();
            //- webBrowser1
            this.webBrowser1.AllowNavigation = false;
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new Size(500, 566);
            this.webBrowser1.TabIndex = 2;
            //- splitContainer1
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.pnlWeb);
            this.splitContainer1.Size = new Size(992, 566);
            this.splitContainer1.SplitterDistance = 500;
            this.splitContainer1.TabIndex = 3;
            //- pnlWeb
            this.pnlWeb.BackColor = Color.Red;
            this.pnlWeb.Controls.Add(this.webBrowser1);
            this.pnlWeb.Dock = DockStyle.Fill;
            this.pnlWeb.Location = new Point(0, 0);
            this.pnlWeb.Name = "pnlWeb";
            this.pnlWeb.Size = new Size(500, 566);
            this.pnlWeb.TabIndex = 3;
            //- bgwLoader
            this.bgwLoader.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwLoader_DoWork);
            this.bgwLoader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwLoader_RunWorkerCompleted);
            //- tmrStopWaiting
            this.tmrStopWaiting.Interval = 5000;
            this.tmrStopWaiting.Tick += new EventHandler(this.tmrStopWaiting_Tick);
            //- frmFilePreviewGenerator
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(992, 566);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmFilePreviewGenerator";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "File Preview Generator";
            this.WindowState = FormWindowState.Minimized;
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.pnlWeb.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }        
}
