/*
 * Shows a preview of the active source file inside a parent control. The preview paints the file's
 * bitmap resting on a horizon line, with a reflection below it, a name label, a folder label, and
 * page and file navigation buttons. LoadFilePreview only starts a fade out. When the fade-out
 * timer reaches its alpha floor it either raises an exit event or calls ContinueLoadFilePreview.
 * That method picks the current, latest or history copy and either runs the generator form or
 * hands the preview to the downloader. SetPosition must run before Draw, and the owner repaints
 * whenever DrawRequired is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

using Fenriro.Interface.Controls;
using Fenriro.UICommon;
using Fenriro.Common;
using Fenriro.Common.Properties;
using Fenriro.SystemController;
using Fenriro.FilePreviewLib;
using Fenriro.CommArch;
using Fenriro.Interface.Properties;

using Button = Fenriro.Interface.Controls.Button;

namespace Fenriro.Interface
{
    #region FilePreview

    /// <summary>
    /// Holds the preview geometry, the loading state and the fade animation. Much of the data it
    /// shows comes from UISystemController's shared state: the active path, the mode, the snapshot
    /// and the folder browser.
    /// </summary>
    public class FilePreview
    {
        #region Declarations

        #region Events

        /// <summary>
        /// Raised by the fade-out tick once the image has fully faded, when exitToHome is set and
        /// exitToFolderBrowser is not.
        /// </summary>
        public event EventHandler BackToModuleManager;
        /// <summary>
        /// Raised by the fade-out tick once the image has fully faded, when exitToFolderBrowser is
        /// set. This flag takes precedence over exitToHome.
        /// </summary>
        public event EventHandler BackToFolderBrowser;

        #endregion
        #region Private

        /// <summary>
        /// Page count of the current file. LoadFilePreview(string) resets it to 1 for every new
        /// file, and Draw shows at least 1 even if it is zero or less.
        /// </summary>
        private int numberOfPages = 1;
        Font font = new Font("Microsoft Sans Serif", 9, FontStyle.Bold);
        Font fontSmall = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
        Brush brush_text = Brushes.WhiteSmoke;
        Brush brush_text_trans = new SolidBrush(Color.FromArgb(225, Color.White));

        /// <summary>
        /// Set by ContinueLoadFilePreview when no copy of the file can be resolved. While it is
        /// true, Draw keeps painting infoImage even after previewLoaded is set.
        /// </summary>
        private bool noBackupAvailable = false;

        private bool exitToHome = false;
        private bool exitToFolderBrowser = false;

        /// <summary>
        /// Alpha currently applied to bitmapImage, kept between 20 and 255 and moved 100 per tick.
        /// Fading in from 20 goes 120, 220, 255, and the next tick stops the timer.
        /// </summary>
        private int alpha_animated = 20;
        private int currentPage = 0;

        private string progressLabel = "";

        Image image_Reflection;
        Graphics graphics_Reflection;

        /// <summary>
        /// Status image (loading, no backup) drawn centred, fitted within 300x300, while no preview
        /// is loaded or no backup exists.
        /// </summary>
        Image infoImage = Resources.LoadingPreview;

        /// <summary>
        /// Set whenever visible state changes. Draw clears it, so the owner can poll it to decide
        /// when to repaint.
        /// </summary>
        private bool drawRequired = false;

        private int screen_width;
        private int screen_height;
        /// <summary>
        /// Screen height minus 100, set in SetPosition. It is the base value of Horizon and of
        /// MaxImageHeight.
        /// </summary>
        private int horizon_offset;

        private int left;
        private int top;
        /// <summary>
        /// Set equal to top in SetPosition, so Horizon currently evaluates to horizon_offset.
        /// </summary>
        private int top_animated;
        private int height;
        private int width;

        /// <summary>
        /// Border rectangle derived from the parent size in SetPosition. SetLayout uses it to place
        /// btnBorder 20 px outside it on each side.
        /// </summary>
        public int widthBorder;
        public int heightBorder;
        public int leftBorder;
        public int topBorder;

        /// <summary>
        /// Parent width minus 400, set in SetPosition. It bounds the image width and the width
        /// available for the label text.
        /// </summary>
        private int maxImageWidth;

        private bool trans = false;
        private bool highlight = false;

        private string fileExtension = "";
        private string fileName = "";
        private string filePath = "";
        /// <summary>
        /// Folder in the latest tree that holds the file, without the file name. Only History mode
        /// sets it. It is passed to RestoreDeltaFile when a .dlt history copy is rebuilt.
        /// </summary>
        private string deltaPathToLatestFolder = "";

        /// <summary>
        /// All buttons stay null until SetLayout creates them. Draw then positions and labels most
        /// of them on every paint.
        /// </summary>
        private Button btnName;
        private Button btnFolderPath;
        private Button btnBorder;

        private Button btnNext;
        private Button btnPrevious;

        private Button btnNextPage;
        private Button btnPreviousPage;

        private Button btnPageCount;

        /// <summary>
        /// Handles previews for every extension except the web page types. It is given this
        /// instance to load into.
        /// </summary>
        private FilePreviewDownloadManager previewDownloader = new FilePreviewDownloadManager();

        private int progressValue = 0;
        /// <summary>
        /// False from the start of ContinueLoadFilePreview until a preview or a status image is
        /// ready. While false, Draw overlays infoImage.
        /// </summary>
        private bool previewLoaded = false;
        Control parentControl = null;

        /// <summary>
        /// Both timers tick every 25 ms on the UI thread. FadeIn and FadeOut each disable the other
        /// timer, so only one fade runs at a time.
        /// </summary>
        System.Windows.Forms.Timer tmrFadeIn = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer tmrFadeOut = new System.Windows.Forms.Timer();

        /// <summary>
        /// Replaced on each fade tick by a copy at the new alpha, and the previous instance is
        /// disposed. Callers should not keep a reference to it across ticks.
        /// </summary>
        Image bitmapImage;

        #endregion
        #region Public

        public int NumberOfPages
        {
            get { return numberOfPages; }
            set { numberOfPages = value; }
        }

        public bool ExitToHome
        {
            get { return exitToHome; }
            set { exitToHome = value; }
        }

        public bool ExitToFolderBrowser
        {
            get { return exitToFolderBrowser; }
            set { exitToFolderBrowser = value; }
        }

        public int CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; }
        }

        /// <summary>
        /// Full rectangle of the preview, which is what HitTest(Point) tests against.
        /// </summary>
        public Rectangle DrawAreaRequired
        {
            get
            {
                return new Rectangle(left, top, width, height);
            }
        }

        public bool DrawRequired
        {
            get { return drawRequired; }
            set { drawRequired = value; }
        }

        /// <summary>
        /// Y of the line the image rests on and the reflection starts from. With parent height 768:
        /// horizon_offset 668, and top_animated minus top is 0, so Horizon is 668.
        /// </summary>
        public int Horizon
        {
            get 
            { 
                return top_animated - top + horizon_offset;
            }
        }

        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        /// <summary>
        /// Height left between the top margin and the horizon, less 40 px. With parent height 768:
        /// 668 - 75 - 40 = 553.
        /// </summary>
        public int MaxImageHeight
        {
            get { return horizon_offset - top - 40; }
        }

        public int MaxImageWidth
        {
            get
            {
                return maxImageWidth;
            }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Right
        {
            get { return left + width; }
        }

        public int Bottom
        {
            get { return top + height; }
        }

        public bool Highlight
        {
            get { return highlight; }
            // Requests a redraw only when the value actually changes.
            set
            {
                if (value != highlight)
                {
                    drawRequired = true;
                }

                highlight = value;
            }
        }

        public bool Transparant
        {
            get { return trans; }
            set { trans = value; }
        }

        public string ProgressLabel
        {
            get
            {
                return progressLabel;
            }
            set
            {
                progressLabel = value;
            }
        }

        public int ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                progressValue = value;
            }
        }

        public bool PreviewLoaded
        {
            get
            {
                return previewLoaded;
            }
            set
            {
                previewLoaded = value;
            }
        }

        public Image BitmapImage
        {
            get
            {
                return bitmapImage;
            }
            set
            {
                bitmapImage = value;
            }
        }

        public Image InfoImage
        {
            get
            {
                return infoImage;
            }
            set
            {
                infoImage = value;
            }
        }

        public string FileExtension
        {
            get
            {
                return fileExtension;
            }
            set
            {
                fileExtension = value;
            }
        }

        public string FileName
        {
            get
            {
                return fileName.ToString();
            }
            set
            {
                this.fileName = value;
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        /// <summary>
        /// Empty unless the last load ran in History mode.
        /// </summary>
        public string DeltaPathToLatestFolder
        {
            get
            {
                return deltaPathToLatestFolder;
            }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// The timers are created disabled. FadeIn and FadeOut start them.
        /// </summary>
        public FilePreview()
        {
            tmrFadeIn.Enabled = false;
            tmrFadeIn.Interval = 25;
            tmrFadeIn.Tick += new EventHandler(tmrFadeIn_Tick);

            tmrFadeOut.Enabled = false;
            tmrFadeOut.Interval = 25;
            tmrFadeOut.Tick += new EventHandler(tmrFadeOut_Tick);
        }

        #endregion

        #region Core

        #region Draw

        /// <summary>
        /// Draw the control
        /// </summary>
        /// <param name="Graphics">Pass through graphics value</param>
        public void Draw(Graphics Graphics)
        {
            // Cleared before painting. Fade ticks and load steps set it again when another paint
            // is needed.
            drawRequired = false;

            // Without a bitmap, text and buttons are laid out below a box of the full maximum
            // image size, bottom-aligned on the horizon.
            Size size = new Size(MaxImageWidth, MaxImageHeight);

            int imageLeft = left + ((width / 2) - (size.Width / 2));
            int imageTop = Horizon - MaxImageHeight;

            if (previewLoaded == false || noBackupAvailable)
            {
                // The status image is scaled to fit 300x300 by DrawingCommon.GetNewSize.
                Size size_loading = DrawingCommon.GetNewSize(infoImage.Width, infoImage.Height, 300, 300);

                // Centres vertically in the control, then lifts by the gap between the bottom and
                // the horizon. For height 693, Horizon 668 and a 300-px image: 75 + (346 - 150) -
                // 25 = 246.
                int loading_top = this.top + ((this.height / 2) - (size_loading.Height / 2)) - (this.height - Horizon);
                int loading_left = this.left + ((width / 2) - (size_loading.Width / 2));

                // Draw 'Loading' image
                Graphics.DrawImage(infoImage, new Rectangle(loading_left, loading_top, size_loading.Width, size_loading.Height));
            }

            // The loaded bitmap is scaled into the maximum box, then bottom-aligned on the horizon
            // and centred horizontally. Text and buttons below follow its real size.
            if (bitmapImage != null)
            {
                // Update values based on loaded BitmapImage
                size = DrawingCommon.GetNewSize(bitmapImage.Width, bitmapImage.Height, MaxImageWidth, MaxImageHeight);
                imageTop = Horizon - size.Height;
                imageLeft = left + ((width / 2) - (size.Width / 2));

                // Draw Image
                Graphics.DrawImage(bitmapImage, new Rectangle(imageLeft, imageTop, size.Width, size.Height));
            }

            // Labels use ActiveSourceFilePath, not fileName, so a restored temp copy or a history
            // copy still shows the original name and folder. The path needs a backslash, because
            // the folder part is everything before the last one.
            string filename_actual = UISystemController.ActiveSourceFilePath.Substring(
                UISystemController.ActiveSourceFilePath.LastIndexOf(@"\") + 1);

            string folder_actual = "In the folder \'" + UISystemController.ActiveSourceFilePath.Substring(0, 
                UISystemController.ActiveSourceFilePath.LastIndexOf(@"\")) + "\'";

            // Draw file and folder path text
            string filename = DrawingCommon.TruncateStringToFit(Graphics, filename_actual, MaxImageWidth - 20, 40, this.font);
            
            // Labels get 20 px (name) and 40 px (folder) of padding around the measured text. They
            // are centred, 5 px and 32 px below the image.
            int textBGWidth_file = (int)Graphics.MeasureString(filename, this.font).Width + 20;
            Point textBGLocation_file = new Point(0, 0);
            textBGLocation_file = new Point(left + ((width / 2) - (textBGWidth_file / 2)), imageTop + size.Height + 5);

            string folderpath = DrawingCommon.TruncateStringToFit(Graphics, folder_actual, MaxImageWidth - 20, 40, this.fontSmall);

            int textBGWidth_folderpath = (int)Graphics.MeasureString(folderpath, this.fontSmall).Width + 40;
            Point textBGLocation_folderpath = new Point(0, 0);
            textBGLocation_folderpath = new Point(left + ((width / 2) - (textBGWidth_folderpath / 2)), imageTop + size.Height + 32);

            // Reflection

            // Create image.
            if (bitmapImage != null)
            {
                // The reflection strip is 150 px high and the control's width. The image is drawn
                // shifted up so only its bottom 150 rows land in it. For an image 553 high, y =
                // -403 shows rows 403 to 552.
                image_Reflection = new Bitmap(this.Width, 150);

                // Create graphics object for alteration.
                graphics_Reflection = Graphics.FromImage(image_Reflection);

                // Draw image to screen.
                graphics_Reflection.DrawImage(bitmapImage, left + ((this.Width / 2) - (size.Width / 2)), -(size.Height - 150), size.Width, size.Height);

                // Draw Image.
                DrawingCommon.DrawReflection(Graphics, image_Reflection, Color.Black, 125, 0, this.Horizon);

                // Dispose of variables.
                image_Reflection.Dispose();
                image_Reflection = null;

                graphics_Reflection.Dispose();
                graphics_Reflection = null;

                GC.Collect();
            }

            // Blacks out everything below the reflection. The reflection height comes from
            // GetReflectionHeight with the same 150 and 125 values used for the reflection.
            Graphics.FillRectangle(Brushes.Black, new Rectangle(0, Horizon + DrawingCommon.GetReflectionHeight(150, 125), this.Width, screen_height - Horizon + DrawingCommon.GetReflectionHeight(150, 125)));

            #region Page Number

            if (btnPageCount != null)
            {
                // Clamps a page beyond the count to the last page. For example, currentPage 5 with
                // 3 pages gives "Page 3 of 3".
                int page = this.currentPage;
                int numOfPages = this.numberOfPages;

                if (page > numOfPages)
                {
                    page = numOfPages - 1;
                }

                btnPageCount.Label = String.Format("Page {0} of {1}", page + 1, numOfPages > 0 ? numOfPages : 1);

                int textBGWidth_bracket = (int)Graphics.MeasureString(btnPageCount.Label, fontSmall).Width + 20;
                btnPageCount.TextAlignment = TextAlignment.Center;
                // The page counter is centred on width / 2, 78 px below the image. The navigation
                // buttons are placed from its left and right edges.
                btnPageCount.SetLeft(width / 2 - textBGWidth_bracket / 2);
                btnPageCount.SetTop(imageTop + size.Height + 78);
                btnPageCount.SetWidth(textBGWidth_bracket);
                btnPageCount.SetHeight(18);

                btnPageCount.Draw(Graphics);
            }

            if (btnName != null)
            {
                btnName.Label = filename;
                btnName.TextAlignment = TextAlignment.Center;
                btnName.SetLeft(textBGLocation_file.X);
                btnName.SetTop(textBGLocation_file.Y);
                btnName.SetWidth(textBGWidth_file);
                btnName.Draw(Graphics);
            }

            if (btnFolderPath != null)
            {
                btnFolderPath.Label = folderpath;
                btnFolderPath.TextAlignment = TextAlignment.Left;
                btnFolderPath.SetLeft(textBGLocation_folderpath.X);
                btnFolderPath.SetTop(textBGLocation_folderpath.Y);
                btnFolderPath.SetWidth(textBGWidth_folderpath);
                btnFolderPath.Draw(Graphics);
            }


            // Next Page shows only with more than one page and when not on the last page. With 3
            // pages it shows for currentPage 0 and 1. It sits 10 px right of the counter in a
            // 105-px slot.
            if (btnNextPage != null && this.numberOfPages > 1 && (this.currentPage + 1) < this.numberOfPages)
            {
                btnNextPage.SetLeft(btnPageCount.Left + btnPageCount.Width + 10);
                btnNextPage.SetTop(imageTop + size.Height + 76);
                btnNextPage.SetWidth(105);
                btnNextPage.SetHeight(22);
                btnNextPage.Draw(Graphics);

                btnNextPage.Visible = true;
            }
            else
            {
                btnNextPage.Visible = false;
            }

            // Previous Page shows whenever there are several pages and currentPage is at least 1.
            // It sits in the 105-px slot 10 px left of the counter.
            if (btnPreviousPage != null && this.numberOfPages > 1 && (this.currentPage + 1) > 1)
            {
                btnPreviousPage.SetLeft(btnPageCount.Left - 105 - 10);
                btnPreviousPage.SetTop(imageTop + size.Height + 76);
                btnPreviousPage.SetWidth(105);
                btnPreviousPage.SetHeight(22);
                btnPreviousPage.Draw(Graphics);

                btnPreviousPage.Visible = true;
            }
            else
            {
                btnPreviousPage.Visible = false;
            }

            #endregion

            // File buttons take the next 105-px slot outward, so the row reads previous file,
            // previous page, counter, next page, next file. Each shows only when the folder
            // browser's test call returns true.
            if (btnNext != null && UISystemController.FolderBrowser.TestGetNextFile())
            {
                btnNext.SetLeft(btnPageCount.Left + btnPageCount.Width + 10 + 105);
                btnNext.SetTop(imageTop + size.Height + 76);
                btnNext.SetWidth(105);
                btnNext.SetHeight(22);
                btnNext.Draw(Graphics);

                btnNext.Visible = true;
            }
            else
            {
                btnNext.Visible = false;
            }

            if (btnPrevious != null && UISystemController.FolderBrowser.TestGetPreviousFile())
            {
                btnPrevious.SetLeft(btnPageCount.Left - 105 - 10 - 105);
                btnPrevious.SetTop(imageTop + size.Height + 76);
                btnPrevious.SetWidth(105);
                btnPrevious.SetHeight(22);
                btnPrevious.Draw(Graphics);

                btnPrevious.Visible = true;
            }
            else
            {
                btnPrevious.Visible = false;
            }
        }
        #endregion
        #region HitTest

        /// <summary>
        /// Region of interaction
        /// </summary>
        /// <param name="P">Hit testing (x,y) coordinates</param>
        public bool HitTest(Point P)
        {
            // Tests the whole preview area. The overload taking a click flag tests the individual
            // buttons.
            return DrawAreaRequired.Contains(P);
        }

        #endregion

        /// <summary>
        /// Stops any fade out before starting the fade in. A failure is logged and not rethrown.
        /// </summary>
        public void FadeIn()
        {
            try
            {
                if (tmrFadeOut != null)
                    tmrFadeOut.Enabled = false;
                if (tmrFadeIn != null)
                    tmrFadeIn.Enabled = true;
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("LannotoBrowserControl - FilePreview - FadeIn()");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        /// <summary>
        /// Stops any fade in before starting the fade out. The fade-out tick, not this method,
        /// decides what happens once the image has faded.
        /// </summary>
        public void FadeOut()
        {
            try
            {
                if (tmrFadeIn != null)
                    tmrFadeIn.Enabled = false;
                if (tmrFadeOut != null)
                    tmrFadeOut.Enabled = true;
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("LannotoBrowserControl - FilePreview - FadeOut()");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        /// <summary>
        /// Steps alpha down by 100 to a floor of 20. From 255 that is 155, 55, 20. The tick after
        /// reaching 20 stops the timer and then navigates. Folder browser exit wins, then home,
        /// otherwise the pending load continues.
        /// </summary>
        void tmrFadeOut_Tick(object sender, EventArgs e)
        {
            if (alpha_animated > 20)
            {
                alpha_animated -= 100;
                if (alpha_animated < 20) alpha_animated = 20;

                // The new alpha copy replaces the field before the old bitmap is disposed.
                // bitmapImage must therefore be a Bitmap here.
                Bitmap blendImg = (Bitmap)bitmapImage;
                bitmapImage = DrawingCommon.SetImageAlpha(blendImg, alpha_animated);
                blendImg.Dispose();
                blendImg = null;

                drawRequired = true;
            }
            else
            {
                tmrFadeOut.Enabled = false;

                if (exitToFolderBrowser)
                {
                    if (BackToFolderBrowser != null)
                        BackToFolderBrowser(this, new EventArgs());
                }
                else
                {
                    if (exitToHome)
                    {
                        if (BackToModuleManager != null)
                            BackToModuleManager(this, new EventArgs());
                    }
                    else
                        ContinueLoadFilePreview();
                }
            }
        }

        /// <summary>
        /// Mirror of the fade out, stepping up by 100 and capping at 255, then stopping on the
        /// following tick.
        /// </summary>
        void tmrFadeIn_Tick(object sender, EventArgs e)
        {
            if (alpha_animated < 255)
            {
                alpha_animated += 100;
                if (alpha_animated > 255) alpha_animated = 255;

                Bitmap blendImg = (Bitmap)bitmapImage;
                bitmapImage = DrawingCommon.SetImageAlpha(blendImg, alpha_animated);
                blendImg.Dispose();
                blendImg = null;

                drawRequired = true;
            }
            else
            {
                tmrFadeIn.Enabled = false;
            }
        }

        /// <summary>
        /// Derives all geometry from the parent. For a 1024x768 parent at left 0: width 1024, top
        /// 75, height 693, horizon_offset 668, maxImageWidth 624, border 624x518 at (200, 125).
        /// </summary>
        public void SetPosition(Control ParentControl, bool ResetAnimation)
        {
            parentControl = ParentControl;
            screen_width = ParentControl.Width;
            width = ParentControl.Width;
            screen_height = ParentControl.Height;

            top = 75;
            height = (ParentControl.Height - top);

            left = ParentControl.Left;

            top_animated = top;

            horizon_offset = screen_height - 100;

            maxImageWidth = width - 400;

            widthBorder = ParentControl.Width - 400;
            heightBorder = ParentControl.Height - 250;
            leftBorder = ParentControl.Width / 2 - widthBorder / 2;
            topBorder = ParentControl.Height / 2 - heightBorder / 2;

            // Buttons are rebuilt so that their sizes follow the new geometry.
            SetLayout();
        }

        /// <summary>
        /// Creates new button instances on every call. The navigation and page buttons start at a
        /// placeholder 100x100 at (0, 0) because Draw positions them on each paint.
        /// </summary>
        public void SetLayout()
        {
            btnName = new Button(left - 10 + 140, top - 9, width - 160, 24, "", 125, 5, Color.Black, Color.Black, Color.White, font, Fenriro.Interface.Controls.TextAlignment.Left);
            btnName.Alpha = 0;

            btnFolderPath = new Button(left - 10 + 140, top - 9, width - 160, 18, "", 125, 5, Color.Black, Color.Black, Color.Gainsboro, fontSmall, Fenriro.Interface.Controls.TextAlignment.Left);
            btnFolderPath.Alpha = 0;
            btnFolderPath.SetImage(Resources.folder125, 16, 16);

            btnBorder = new Button(leftBorder - 20, topBorder - 20, widthBorder + 40, 44, "", 100, 10, Color.White, Color.DarkGray, Color.LemonChiffon, fontSmall, Fenriro.Interface.Controls.TextAlignment.Center);

            btnNext = new Button(0, 0, 100, 100, "Next File", 0, 5, Color.Black, Color.Black, Color.DarkGray, fontSmall, Fenriro.Interface.Controls.TextAlignment.Right, Resources._1leftarrow, 16, 16);
            btnPrevious = new Button(0, 0, 100, 100, "Previous File", 0, 5, Color.Black, Color.Black, Color.DarkGray, fontSmall, Fenriro.Interface.Controls.TextAlignment.Left, Resources._1rightarrow, 16, 16);

            btnNextPage = new Button(0, 0, 100, 100, "Next Page", 0, 5, Color.Black, Color.Black, Color.DarkGray, fontSmall, Fenriro.Interface.Controls.TextAlignment.Right, Resources._1leftarrow, 16, 16);
            btnPreviousPage = new Button(0, 0, 100, 100, "Previous Page", 0, 5, Color.Black, Color.Black, Color.DarkGray, fontSmall, Fenriro.Interface.Controls.TextAlignment.Left, Resources._1rightarrow, 16, 16);

            btnPageCount = new Button(0, 0, 100, 100, "Page x of y", 0, 5, Color.Black, Color.Black, Color.DimGray, fontSmall, Fenriro.Interface.Controls.TextAlignment.Center);

            btnNext.Alpha = 0;
            btnPrevious.Alpha = 0;

            btnNextPage.Alpha = 0;
            btnPreviousPage.Alpha = 0;

            btnPageCount.Alpha = 0;
        }

        /// <summary>
        /// Counts the preview and its extension in the usage report; a path without a dot counts in
        /// full. It then restarts at page 0 of 1, publishes the path as active and resets the
        /// slider's snapshots.
        /// </summary>
        public bool LoadFilePreview(string FilePath)
        {
            UsageReportServiceProvider.PushObject.FilePreviewCount += 1;
            UsageReportServiceProvider.IncreaseFilePreviewFileTypeCount(FilePath.Substring(FilePath.LastIndexOf(@".") + 1));

            this.currentPage = 0;
            this.numberOfPages = 1;

            UISystemController.ActiveSourceFilePath = FilePath;

            UISystemController.SliderControl.ResetSnapshotsFile(true, FilePath);

            return LoadFilePreview();
        }

        /// <summary>
        /// Clears both exit flags so the fade-out tick ends in ContinueLoadFilePreview. It returns
        /// true at once. The real load happens once the fade has finished.
        /// </summary>
        public bool LoadFilePreview()
        {
            this.exitToHome = false;
            this.exitToFolderBrowser = false;

            // Do fade out
            FadeOut();

            return true;
        }

        /// <summary>
        /// Runs after a fade out. It picks the file to show from the active mode, then either opens
        /// the generator form, starts the downloader, or shows a status image and fades in. It
        /// always returns true.
        /// </summary>
        public bool ContinueLoadFilePreview()
        {
            string path = "";
            string lannoto_temp_file = "";
            bool getDifFromHistory = false;
            this.deltaPathToLatestFolder = "";

            noBackupAvailable = false;

            // Set loading information
            this.infoImage = Resources.LoadingPreview;
            this.bitmapImage = Resources.blankSmall;
            this.previewLoaded = false;
            this.drawRequired = true;

            // Change the path to the file to preview.
            switch (UISystemController.ActiveMode)
            {
                // Current mode uses the live source file, or reports no backup if it no longer
                // exists.
                case ActiveModeType.Current:
                    {
                        if (System.IO.File.Exists(UISystemController.ActiveSourceFilePath))
                        {
                            path = UISystemController.ActiveSourceFilePath;
                        }
                        else
                        {
                            noBackupAvailable = true;
                        }
                    }
                    break;
                // The latest copy mirrors the source path under the module's latest folder, with
                // colons removed. For example, C:\Docs\a.txt becomes
                // <dest>\<module>\<latest>\C\Docs\a.txt. If it is missing or an error occurs, path
                // stays empty and the no-backup branch runs.
                case ActiveModeType.Latest:
                    {
                        try
                        {
                            string dest = SystemController.SystemController.Instance.GetGlobalDestinationPath(
                                SystemController.SystemController.Instance.GetUNCPath(),
                                SystemController.SystemController.Instance.GetProcessID(),
                                SystemController.SystemController.Instance.GetProcessName(),
                               SystemController.SystemController.Instance.GetDestinationFolder());
                            dest = dest + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + FileNames.Default.LATEST_DIR;

                            string dateFolder = dest + "\\" + UISystemController.ActiveSourceFilePath.Replace(":", "");

                            string selectedPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(
                                SystemController.SystemController.Instance.GetUNCPath(),
                                SystemController.SystemController.Instance.GetProcessID(),
                                SystemController.SystemController.Instance.GetProcessName(),
                               SystemController.SystemController.Instance.GetDestinationFolder());
                            selectedPath = selectedPath + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + FileNames.Default.HISTORY_DIR;

                            string selectedFolder = selectedPath + "\\" + UISystemController.ActiveSourceFilePath.Replace(":", "");

                            // Check if path for selected folder exists
                            if (WhCopyUtilities.FileExists(dateFolder))
                            {
                                path = dateFolder;
                            }
                            else
                            {
                                noBackupAvailable = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Program.LogAndErrorReturn("LannotoBrowserControl - FilePreview - ContinueLoadFilePreview - Latest", ex, String.Empty);
                        }
                    }
                    break;
                case ActiveModeType.History:
                    {
                        try
                        {
                            // Get Date and Delta of selected file
                            string dest = SystemController.SystemController.Instance.GetGlobalDestinationPath(
                                SystemController.SystemController.Instance.GetUNCPath(),
                                SystemController.SystemController.Instance.GetProcessID(),
                                SystemController.SystemController.Instance.GetProcessName(),
                               SystemController.SystemController.Instance.GetDestinationFolder());
                            dest = dest + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + FileNames.Default.LATEST_DIR;

                            string dateFolder = dest + @"\" + UISystemController.ActiveSourceFilePath.Replace(":", "");

                            // Folder part of the mirrored latest path, used later as the base when
                            // a .dlt delta is restored.
                            this.deltaPathToLatestFolder = dest + @"\" + UISystemController.ActiveSourceFilePath.Replace(":", "");
                            this.deltaPathToLatestFolder = this.deltaPathToLatestFolder.Substring(0, this.deltaPathToLatestFolder.LastIndexOf(@"\"));

                            string selectedPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(
                                SystemController.SystemController.Instance.GetUNCPath(),
                                SystemController.SystemController.Instance.GetProcessID(),
                                SystemController.SystemController.Instance.GetProcessName(),
                               SystemController.SystemController.Instance.GetDestinationFolder());
                            selectedPath = selectedPath + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + FileNames.Default.HISTORY_DIR;

                            string selectedFolder = selectedPath + @"\" + UISystemController.ActiveSourceFilePath.Replace(":", "");

                            string file = UISystemController.ActiveSourceFilePath.Substring(
                                UISystemController.ActiveSourceFilePath.LastIndexOf(@"\") + 1,
                                UISystemController.ActiveSourceFilePath.Length - (UISystemController.ActiveSourceFilePath.LastIndexOf(@"\") + 1));

                            string dir = selectedFolder.Substring(0, selectedFolder.LastIndexOf(@"\"));

                            List<string> files = WhCopyUtilities.Win32GetFilePattern_WithFullPattern(dir, file + "-*");

                            files.Sort(StringComparer.OrdinalIgnoreCase);

                            if (files.Count == 0)
                            {
                                path = dateFolder;
                            }
                            else
                            {
                                string pathGet = "";

                                foreach (string str in files)
                                {
                                    // Files ending in .csdsig are skipped, so a version only
                                    // qualifies through a file with another suffix.
                                    if (str.EndsWith(".csdsig"))
                                    {
                                        continue;
                                    }

                                    // The stamp is the 19 characters ending 4 before the end of
                                    // the name. Year, month, day, hour, minute and second are read
                                    // at offsets 0, 5, 8, 11, 14 and 17.
                                    string date = str.Substring(str.Length - 23, 19);
                                    DateTime dt = new DateTime(int.Parse(date.Substring(0, 4)), int.Parse(date.Substring(5, 2)), int.Parse(date.Substring(8, 2)), int.Parse(date.Substring(11, 2)), int.Parse(date.Substring(14, 2)), int.Parse(date.Substring(17, 2)));
                                    // The snapshot time is rebuilt without its fraction of a
                                    // second so both sides compare at whole seconds.
                                    if (new DateTime(UISystemController.ActiveSnapshot.SnapshotTime.Year, UISystemController.ActiveSnapshot.SnapshotTime.Month, UISystemController.ActiveSnapshot.SnapshotTime.Day, UISystemController.ActiveSnapshot.SnapshotTime.Hour, UISystemController.ActiveSnapshot.SnapshotTime.Minute, UISystemController.ActiveSnapshot.SnapshotTime.Second) <= dt)
                                    {
                                        // Marks that the path is a history version. Its own
                                        // extension differs from the source's, so the extension is
                                        // later taken from the source path.
                                        getDifFromHistory = true;

                                        pathGet = str;

                                        break;
                                    }
                                }

                                if (pathGet == "")
                                {
                                    path = dateFolder;
                                }
                                else
                                {
                                    path = pathGet;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            UILogProvider.WriteToLog("FilePreview - Cannot get file path from history.");
                            UILogProvider.WriteToLog(ex.Message);

                            noBackupAvailable = true;
                        }
                    }
                    break;
            }

            // Get file structures for image
            if (path != "" && noBackupAvailable == false && WhCopyUtilities.IsFileNameTooLong(path) == false)
            {
                FileInfo fileInfo = new FileInfo(path);
                fileName = fileInfo.Name;
                filePath = fileInfo.FullName;

                if (getDifFromHistory == true)
                {
                    // Extension from the source path, including the dot and upper-cased. For
                    // example, C:\Docs\page.html gives ".HTML", and a path with no dot gives "".
                    if (UISystemController.ActiveSourceFilePath.LastIndexOf(".") > -1)
                    {
                        fileExtension = UISystemController.ActiveSourceFilePath.Substring(UISystemController.ActiveSourceFilePath.LastIndexOf("."), UISystemController.ActiveSourceFilePath.Length - UISystemController.ActiveSourceFilePath.LastIndexOf(".")).ToUpper();
                    }
                    else
                    {
                        fileExtension = "";
                    }
                }
                else
                    fileExtension = fileInfo.Extension.ToUpper();
                
                if (fileInfo.Exists)
                {
                    switch (fileExtension.ToUpper())
                    {
                        case ".PHP":
                        case ".JSP":
                        case ".ASP":
                        case ".HTM":
                        case ".HTML":
                            {
                                // A history delta is first rebuilt into the temp folder under the
                                // master path. Only a RestoreResult of OK switches the path to the
                                // rebuilt file. Otherwise the .dlt path itself goes to the
                                // generator.
                                if (path.EndsWith(".dlt"))
                                {
                                    List<string> getFilesToDelete = new List<string>();
                                    bool IsLocked = false;
                                    long sizesAllObtainFiles = 0;
                                    Fenriro.Common.Definitions.RestoreResult result = WhCopyUtilities.RestoreDeltaFile(path, this.deltaPathToLatestFolder, XMLMasterFile.GetMasterPath() + @"\Lannoto_Temp\" + fileName, true, null, ref getFilesToDelete, out lannoto_temp_file, out sizesAllObtainFiles, out IsLocked);

                                    if (result == Fenriro.Common.Definitions.RestoreResult.OK)
                                    {
                                        path = XMLMasterFile.GetMasterPath() + @"\Lannoto_Temp\" + fileName;

                                        fileInfo = new FileInfo(path);
                                        fileName = fileInfo.Name;
                                        filePath = fileInfo.FullName;
                                    }
                                }

                                // ShowDialog blocks until the form closes. frm_PreviewReady closes
                                // it and installs the bitmap.
                                frmFilePreviewGenerator frm = new frmFilePreviewGenerator(path, fileExtension, 800, 500);

                                frm.PreviewReady += new OnPreviewReadyEventHandler(frm_PreviewReady);
                                frm.ShowDialog();
                            }
                            break;
                        default:
                            {
                                // Run downloader progress bar
                                this.previewDownloader.LoadPreview(this);
                            }
                            break;
                    }
                }
                else
                {
                    // The resolved path no longer exists, so a "does not exist" image is faded in
                    // as a finished preview.
                    FadeIn();
                    this.BitmapImage = Resources.FilePreview_NoExist;
                    this.PreviewLoaded = true;
                    this.DrawRequired = true;
                }
            }
            else
            {
                // No usable copy. The no-backup status image is shown over a blank bitmap, or over
                // the unavailable image when the path is too long.
                FadeIn();
                this.infoImage = Resources.NoBackupFile;
                this.bitmapImage = Resources.blankSmall;

                if (WhCopyUtilities.IsFileNameTooLong(path))
                {
                    this.bitmapImage = Resources.FilePreview_Unavailable;
                }

                this.PreviewLoaded = true;
                this.DrawRequired = true;
            }

            return true;
        }

        /// <summary>
        /// Completes a generator-form preview. The form is closed and disposed before the bitmap is
        /// used.
        /// </summary>
        private void frm_PreviewReady(Form sender, Bitmap bmp)
        {
            this.PreviewLoaded = true;
            this.DrawRequired = true;

            // Remove event handlers from controls
            ((frmFilePreviewGenerator)sender).DisposeControls();

            sender.Close();
            sender.Dispose();
            sender = null;
            
            // Starts the bitmap at alpha 20, which matches alpha_animated after a completed fade
            // out. The fade in then steps up from the same value.
            bmp = DrawingCommon.SetImageAlpha(bmp, 20);

            this.BitmapImage = (Bitmap)bmp.Clone();
            bmp.Dispose();
            bmp = null;

            // Do fade in
            FadeIn();

            GC.Collect();
        }

        #region ImagePreview Events - User Input

        /// <summary>
        /// Reloads the current file and page through the usual fade.
        /// </summary>
        void btnReload_Clicked(object sender, EventArgs e)
        {
            LoadFilePreview();
        }

        /// <summary>
        /// Up, close and back all return to the folder browser after the fade out.
        /// </summary>
        void btnUp_Clicked(object sender, EventArgs e)
        {
            exitToHome = false;
            exitToFolderBrowser = true;
            FadeOut();
        }

        /// <summary>
        /// Loads a new file only if the folder browser moved its selection. The active path it
        /// leaves is passed to LoadFilePreview.
        /// </summary>
        private void Previous()
        {
            if (UISystemController.FolderBrowser.GetPreviousFile())
            {
                LoadFilePreview(UISystemController.ActiveSourceFilePath);
            }
        }

        private void Next()
        {
            if (UISystemController.FolderBrowser.GetNextFile())
            {
                LoadFilePreview(UISystemController.ActiveSourceFilePath);
            }
        }

        /// <summary>
        /// Page moves change currentPage and reload without resetting the page count. Range is not
        /// checked here, because Draw only shows a page button when the move stays in range.
        /// </summary>
        private void PreviousPage()
        {
            currentPage--;

            LoadFilePreview();
        }

        private void NextPage()
        {
            currentPage++;

            LoadFilePreview();
        }

        void btnClose_Clicked(object sender, EventArgs e)
        {
            exitToHome = false;
            exitToFolderBrowser = true;
            FadeOut();
        }

        void btnBack_Clicked(object sender, EventArgs e)
        {
            exitToHome = false;
            exitToFolderBrowser = true;
            FadeOut();
        }

        /// <summary>
        /// Home returns to the module manager after the fade out.
        /// </summary>
        void btnHome_Clicked(object sender, EventArgs e)
        {
            exitToHome = true;
            exitToFolderBrowser = false;
            FadeOut();
        }

        #endregion

        #region Core

        /// <summary>
        /// Tests the four navigation buttons independently. With Click false it only reports a hit,
        /// for example for hover. With Click true it also runs each hit button's action.
        /// </summary>
        public bool HitTest(Point P, bool Click)
        {
            bool didHitSomething = false;

            if (btnPrevious != null && btnPrevious.HitTest(P))
            {
                if (Click)
                    Previous();
                
                didHitSomething = true;
            }

            if (btnNext != null && btnNext.HitTest(P))
            {
                if (Click)
                    Next();

                didHitSomething = true;
            }

            if (btnPreviousPage != null && btnPreviousPage.HitTest(P))
            {
                if (Click)
                    PreviousPage();

                didHitSomething = true;
            }

            if (btnNextPage != null && btnNextPage.HitTest(P))
            {
                if (Click)
                    NextPage();

                didHitSomething = true;
            }
            
            return didHitSomething;
        }
        #endregion

        #endregion

        // Dispose
        public void Dispose()
        {
            // Releases the downloader, images, brush, several buttons, the bold font, the
            // reflection objects and both timers. Each field is nulled after disposal, so a
            // repeated call skips it.
            if (previewDownloader != null)
            {
                previewDownloader.Dispose();
                previewDownloader = null;
            }

            if (bitmapImage != null)
            {
                bitmapImage.Dispose();
                bitmapImage = null;
            }
            if (infoImage != null)
            {
                infoImage.Dispose();
                infoImage = null;
            }

            if (brush_text_trans != null)
            {
                brush_text_trans.Dispose();
                brush_text_trans = null;
            }

            if (btnBorder != null)
            {
                btnBorder.Dispose();
                btnBorder = null;
            }

            if (btnName != null)
            {
                btnName.Dispose();
                btnName = null;
            }

            if (btnPrevious != null)
            {
                btnPrevious.Dispose();
                btnPrevious = null;
            }

            if (btnNext != null)
            {
                btnNext.Dispose();
                btnNext = null;
            }

            if (font != null)
            {
                font.Dispose();
                font = null;
            }

            if (graphics_Reflection != null)
            {
                graphics_Reflection.Dispose();
                graphics_Reflection = null;
            }
            if (image_Reflection != null)
            {
                image_Reflection.Dispose();
                image_Reflection = null;
            }

            // Disposing the timers stops further fade ticks from touching the disposed bitmap.
            if (tmrFadeIn != null)
            {
                tmrFadeIn.Dispose();
                tmrFadeIn = null;
            }
            if (tmrFadeOut != null)
            {
                tmrFadeOut.Dispose();
                tmrFadeOut = null;
            }
        }
    }

    #endregion
}
