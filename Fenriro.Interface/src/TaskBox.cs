/*
 * Lays out and draws a fixed 175-pixel-wide column of command buttons on the left edge of a parent
 * control, and routes mouse input to them. SetPosition sizes the column from the parent's height
 * and creates the five buttons. It must run before Draw, HitTest or DrawRequired. Draw stacks
 * Back, Home, Restore, Open and Refresh from the top with 30-pixel gaps. Restore and Open take
 * their labels from UISystemController's modes, and Open can be left out of the stack. HitTest
 * maps a point to a button and raises that button's event on a click. BeginHighlight and
 * EndHighlight keep at most one button highlighted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Interface.Controls;
using Fenriro.Interface.Properties;
using Fenriro.UICommon;
using Button = Fenriro.Interface.Controls.Button;
using UI_Classes = Fenriro.Interface;

namespace Fenriro.Interface
{
    public class TaskBox
    {
        private Control parentControl;
        private int left;
        private int top;
        private int height;
        private int width;
        /// <summary>
        /// Set through the DrawRequired setter and cleared at the end of Draw.
        /// </summary>
        private bool drawRequired = false;

        //Buttons
        private bool showRestoreButton = false;
        private bool showOpenButton = false;        
        private Button btnRestore;
        private Button btnOpen;        
        private Button btnHome;
        private Button btnBack;
        private Button btnRefresh;

        public event EventHandler OpenButtonClicked;
        public event EventHandler RestoreButtonClicked;        
        public event EventHandler HomeButtonClicked;
        public event EventHandler BackButtonClicked;
        public event EventHandler RefreshButtonClicked;

        //Properties
        public bool DrawRequired
        {
            // True when this box or any of its five buttons needs drawing. It reads every button
            // without a null check, so it needs SetPosition to have run first.
            get
            {
                if (drawRequired) return true;
                if (btnRestore.DrawRequired) return true;
                if (btnOpen.DrawRequired) return true;
                if (btnHome.DrawRequired) return true;
                if (btnBack.DrawRequired) return true;
                if (btnRefresh.DrawRequired) return true;
                return false;
            }
            set
            {
                drawRequired = value;
            }
        }

        public Rectangle DrawAreaRequired
        {
            get
            {
                // Covers 100 pixels more below the box than its own height.
                return new Rectangle(left, top, width, height + 100);
            }
        }

        public bool ShowRestoreButton
        {
            get
            {
                return showRestoreButton;
            }
            set
            {
                showRestoreButton = value;
            }
        }

        public bool ShowOpenButton
        {
            get
            {
                return showOpenButton;
            }
            set
            {
                showOpenButton = value;
            }
        }

        public TaskBox(Control ParentControl)
        {
            parentControl = ParentControl;            
        }

        /// <summary>
        /// The column is centred vertically. Example: a parent height of 800 gives height 550 and
        /// top 400 − 275 = 125. Each call builds new button instances through SetLayout, so
        /// highlight state on the old ones is lost.
        /// </summary>
        public void SetPosition()
        {
            width = 175;
            height = parentControl.Height - 250;            
            left = 0;
            top = (parentControl.Height / 2) - (height / 2);
            SetLayout();
        }

        /// <summary>
        /// All buttons start at x 10 with width 150. Their vertical position is set later by Draw,
        /// not here. Restore uses alpha 200 and the others 75, set both in the constructor
        /// arguments and again through Alpha.
        /// </summary>
        private void SetLayout()
        {
            //Create Buttons

            btnRestore = new Button(10, 0, 150, 25, "Restore...", 200, 8, Color.DarkRed, Color.Black, Color.AliceBlue, DrawingCommon.Font_MicrosoftSansSerif_10, TextAlignment.Left, Resources.restoremodule, 48, 48);
            btnOpen = new Button(10, 0, 150, 25, "Open", 75, 8, Color.DimGray, Color.Black, Color.AliceBlue, DrawingCommon.Font_MicrosoftSansSerif_10, TextAlignment.Left, Resources.DownloadAndOpen, 48, 48);
            btnBack = new Button(10, 0, 150, 25, "Go Back", 75, 8, Color.DimGray, Color.Black, Color.AliceBlue, DrawingCommon.Font_MicrosoftSansSerif_10, TextAlignment.Left, Resources.BackIcon, 48, 48);
            btnHome = new Button(10, 0, 150, 25, "Go Home", 75, 8, Color.DimGray, Color.Black, Color.AliceBlue, DrawingCommon.Font_MicrosoftSansSerif_10, TextAlignment.Left, Resources.GoHome, 48, 48);
            btnRefresh = new Button(10, 0, 150, 25, "Refresh", 75, 8, Color.DimGray, Color.Black, Color.AliceBlue, DrawingCommon.Font_MicrosoftSansSerif_10, TextAlignment.Left, Resources.Reload, 48, 48);

            btnRestore.Alpha = 200;
            btnRestore.AnimateOnHighlight = true;

            btnOpen.Alpha = 75;
            btnOpen.AnimateOnHighlight = true;

            btnBack.Alpha = 75;
            btnBack.AnimateOnHighlight = true;

            btnHome.Alpha = 75;
            btnHome.AnimateOnHighlight = true;

            btnRefresh.Alpha = 75;
            btnRefresh.AnimateOnHighlight = true;
        }

        /// <summary>
        /// Positions are recomputed on every draw. Each button sits at the running NextButtonTop,
        /// which then grows by that button's Height plus 30. Example: with top 125 and buttons 25
        /// high, Back is at 125, Home at 180 and Restore at 235. A skipped Open moves Refresh up by
        /// one slot.
        /// </summary>
        public void Draw(Graphics Graphics)
        {
            int NextButtonTop = top;

            if (btnBack != null)
            {
                btnBack.Visible = false;
                btnBack.SetTop(NextButtonTop);
                btnBack.Visible = true;
                btnBack.Draw(Graphics);
                NextButtonTop = NextButtonTop + (btnBack.Height + 30);
            }

            if (btnHome != null)
            {
                btnHome.Visible = false;
                btnHome.SetTop(NextButtonTop);
                btnHome.Visible = true;
                btnHome.Draw(Graphics);
                NextButtonTop = NextButtonTop + (btnHome.Height + 30);
            }

            if (btnRestore != null)
            {
                btnRestore.Visible = false;
                // In folder browsing, the label shows how many paths are selected: 0 gives
                // "Restore All..." and 3 gives "Restore (3)...". In any other mode the label keeps
                // its last value.
                if( UI_Classes.UISystemController.ActiveUIMode == UI_Classes.Mode.FolderBrowser )
                {                    
                    if (UI_Classes.UISystemController.SelectedPathsForRestore.Count == 0)
                    {
                        btnRestore.Label = "Restore All...";
                    }
                    else
                    {
                        btnRestore.Label = string.Format("Restore ({0})...", UI_Classes.UISystemController.SelectedPathsForRestore.Count);
                    }
                }
                else if( UI_Classes.UISystemController.ActiveUIMode == UI_Classes.Mode.FilePreview )
                {
                    btnRestore.Label = "Restore File";
                }
                btnRestore.SetTop(NextButtonTop);
                btnRestore.Visible = true;
                btnRestore.Draw(Graphics);
                NextButtonTop = NextButtonTop + (btnRestore.Height + 30);
            }

            if (btnOpen != null)
            {
                btnOpen.Visible = false;
                // Open appears only for the live files ('On My PC', Current) or in file preview.
                // Otherwise it is skipped and refresh moves up.
                if (UI_Classes.UISystemController.ActiveMode == ActiveModeType.Current || UI_Classes.UISystemController.ActiveUIMode == UI_Classes.Mode.FilePreview)
                {
                    // Previewing always shows "Full Preview"; folder browsing of the live files
                    // shows "Open Folder".
                    if( UI_Classes.UISystemController.ActiveMode == ActiveModeType.Current )
                    {
                        if( UI_Classes.UISystemController.ActiveUIMode == UI_Classes.Mode.FilePreview )
                        {
                            btnOpen.Label = "Full Preview";
                        }
                        else
                        {
                            btnOpen.Label = "Open Folder";
                        }
                    }
                    else
                    {
                        btnOpen.Label = "Full Preview";
                    }
                    btnOpen.SetTop(NextButtonTop);
                    btnOpen.Visible = true;
                    btnOpen.Draw(Graphics);
                    NextButtonTop = NextButtonTop + (btnOpen.Height + 30);
                }
            }

            if (btnRefresh != null)
            {
                btnRefresh.Visible = false;
                btnRefresh.SetTop(NextButtonTop);
                btnRefresh.Visible = true;
                btnRefresh.Draw(Graphics);
                NextButtonTop = NextButtonTop + (btnRefresh.Height + 25);
            }

            // Cleared only after every button has been drawn.
            drawRequired = false;
        }
                
        /// <summary>
        /// Tests all five buttons rather than stopping at the first hit. Each hit raises its own
        /// event when Click is true, and the out Button ends as the last hit in the order Restore,
        /// Open, Back, Home, Refresh. It returns false with a null Button when nothing is hit.
        /// </summary>
        public bool HitTest(Point p, out Button Button, bool Click)
        {
            bool HitThis = false;
            Button = null;            

            if (btnRestore != null)
            {
                if (btnRestore.HitTest(p))
                {
                    if (Click)
                    {
                        if(RestoreButtonClicked != null) RestoreButtonClicked(this, new EventArgs());
                    }
                    Button = btnRestore;
                    HitThis = true;
                }
            }

            if (btnOpen != null)
            {
                if (btnOpen.HitTest(p))
                {
                    if (Click)
                    {
                        if (OpenButtonClicked != null) OpenButtonClicked(this, new EventArgs());
                    }
                    Button = btnOpen;
                    HitThis = true;
                }
            }

            if (btnBack != null)
            {
                if (btnBack.HitTest(p))
                {
                    if (Click)
                    {
                        if (BackButtonClicked != null) BackButtonClicked(this, new EventArgs());
                    }
                    Button = btnBack;
                    HitThis = true;
                }
            }

            if (btnHome != null)
            {
                if (btnHome.HitTest(p))
                {
                    if (Click)
                    {
                        if (HomeButtonClicked != null) HomeButtonClicked(this, new EventArgs());
                    }
                    Button = btnHome;
                    HitThis = true;
                }
            }

            if (btnRefresh != null)
            {
                if (btnRefresh.HitTest(p))
                {
                    if (Click)
                    {
                        if (RefreshButtonClicked != null) RefreshButtonClicked(this, new EventArgs());
                    }
                    Button = btnRefresh;
                    HitThis = true;
                }
            }
            return HitThis;
        }

        /// <summary>
        /// Ends the highlight on every button other than the one passed, then begins it on that
        /// one. Passing null clears every highlight.
        /// </summary>
        public void BeginHighlight(Button Button)
        {
            if (btnRestore != Button)
            {
                if (btnRestore != null)
                {
                    btnRestore.EndHighlight();
                }
            }

            if (btnOpen != Button)
            {
                if (btnOpen != null)
                {
                    btnOpen.EndHighlight();
                }
            }

            if (btnBack != Button)
            {
                if (btnOpen != null)
                {
                    btnBack.EndHighlight();
                }
            }

            if (btnHome != Button)
            {
                if (btnOpen != null)
                {
                    btnHome.EndHighlight();
                }
            }

            if (btnRefresh != Button)
            {
                if (btnOpen != null)
                {
                    btnRefresh.EndHighlight();
                }
            }

            if (Button != null)
            {
                Button.BeginHighlight();
            }
        }

        /// <summary>
        /// Ends the highlight on every button except the one passed, which keeps whatever state it
        /// has. Passing null ends all of them.
        /// </summary>
        public void EndHighlight(Button Button)
        {
            if (btnRestore != Button)
            {
                if (btnRestore != null)
                {
                    btnRestore.EndHighlight();
                }
            }

            if (btnOpen != Button)
            {
                if (btnOpen != null)
                {
                    btnOpen.EndHighlight();
                }
            }

            if (btnBack != Button)
            {
                if (btnOpen != null)
                {
                    btnBack.EndHighlight();
                }
            }

            if (btnHome != Button)
            {
                if (btnOpen != null)
                {
                    btnHome.EndHighlight();
                }
            }

            if (btnRefresh != Button)
            {
                if (btnOpen != null)
                {
                    btnRefresh.EndHighlight();
                }
            }         
        }

        /// <summary>
        /// Only btnOpen and btnRestore are disposed and nulled. After this call Draw and HitTest
        /// skip those two, while the other three are still drawn.
        /// </summary>
        public void Dispose()
        {
            if (btnOpen != null)
            {
                btnOpen.Dispose();
                btnOpen = null;
            }

            if (btnRestore != null)
            {
                btnRestore.Dispose();
                btnRestore = null;
            }
        }
    }
}
