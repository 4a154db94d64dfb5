/*
 * Builds a menu row whose top strip, icon and caption all send clicks and mouse events to the same
 * handlers, so the row behaves as one button that raises ButtonClicked. The caption colour follows
 * the pointer. It shows HighlightedColor on enter and release and DownColor on press. On leave it
 * goes back to CaptionColor or ActiveColor, depending on the active flag. ToggleActive pairs the
 * selected or unselected bubble image with the matching caption colour, and runs from the
 * constructor and on every Active assignment. Registration calls pass through to the attached
 * MainControlBase when one is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Fenriro.Manager.Properties;

namespace Fenriro.Manager.ControlPanel.MenuControls
{
    public class MenuItem : UserControl
    {
        private IContainer components;
        protected Timer tmrClose;
        protected Timer tmrInterval2;
        protected Panel pnlContainer;
        protected Timer tmrOpen;
        protected PictureBox pbIcon;
        protected Label lblCaption;
        protected Panel pnlTop;
        protected ToolTip toolTip1;
        protected Panel pnlRight;

        /// <summary>
        /// Raised only by FireButtonClicked, which passes this control as sender.
        /// </summary>
        public event EventHandler ButtonClicked;

        private Color captionColor = Color.Black;

        /// <summary>
        /// Applied to the label at once, even while Active; ActiveColor returns on the next
        /// ToggleActive or mouse leave.
        /// </summary>
        public Color CaptionColor
        {
            get => captionColor;
            set
            {
                captionColor = value;
                lblCaption.ForeColor = captionColor;
            }
        }

        private Color highlightedColor = Color.Orange;

        /// <summary>
        /// Not applied until the next mouse event or ToggleActive.
        /// </summary>
        public Color HighlightedColor
        {
            get => highlightedColor;
            set => highlightedColor = value;
        }

        private Color downColor = Color.Orange;

        /// <summary>
        /// Shown only while a button is held over the row; MouseUp then switches to
        /// HighlightedColor, not back to the resting colour.
        /// </summary>
        public Color DownColor
        {
            get => downColor;
            set => downColor = value;
        }

        private Color activeColor = Color.AliceBlue;

        /// <summary>
        /// Caption colour used whenever active is true, both by ToggleActive and by the mouse-leave
        /// handler.
        /// </summary>
        public Color ActiveColor
        {
            get => activeColor;
            set => activeColor = value;
        }

        public string Caption
        {
            get => lblCaption.Text;
            set => lblCaption.Text = value;
        }

        public Image Icon
        {
            get => pbIcon.Image;
            set => pbIcon.Image = value;
        }

        private bool active;

        /// <summary>
        /// Always re-applies the look, even when the value is unchanged.
        /// </summary>
        public bool Active
        {
            get => active;
            set
            {
                active = value;
                ToggleActive();
            }
        }

        /// <summary>
        /// Starts with an instance, so the null checks below matter only after MainControl is set
        /// to null.
        /// </summary>
        private MainControlBase mainControl = new MainControlBase();

        public MainControlBase MainControl
        {
            get => mainControl;
            set => mainControl = value;
        }

        public MenuItem()
        {
            InitializeComponent();
            // Replaces the designer bubble and DimGray caption with the unselected bubble and
            // CaptionColor, which field initializers have already set.
            ToggleActive();
        }

        /// <summary>
        /// Forwards to MainControl; a null MainControl makes this a no-op.
        /// </summary>
        public virtual void RegisterSystemControllerEventHandlers()
        {
            if (MainControl != null)
                MainControl.RegisterSystemControllerEventHandlers();
        }

        public virtual void UnregisterSystemControllerEventHandlers()
        {
            if (MainControl != null)
                MainControl.UnregisterSystemControllerEventHandlers();
        }

        /// <summary>
        /// Attached to the panel, icon and caption, so the whole row acts as one button.
        /// </summary>
        private void pbIcon_Click(object sender, EventArgs e)
        {
            FireButtonClicked();
        }

        /// <summary>
        /// Callable from outside to raise ButtonClicked without a real click; with no subscribers
        /// the null check makes it do nothing.
        /// </summary>
        public virtual void FireButtonClicked()
        {
            if (ButtonClicked != null)
                ButtonClicked(this, new EventArgs());
        }

        private void pbIcon_MouseEnter(object sender, EventArgs e)
        {
            lblCaption.ForeColor = HighlightedColor;
        }

        /// <summary>
        /// Leaving the panel for a child fires this and then the child's MouseEnter, so the
        /// highlight comes back.
        /// </summary>
        private void pbIcon_MouseLeave(object sender, EventArgs e)
        {
            if (!active)
            {
                lblCaption.ForeColor = CaptionColor;
            }
            else
            {
                // Must match the caption colour chosen in ToggleActive, or hovering would change
                // the selected look.
                lblCaption.ForeColor = ActiveColor;
            }
        }

        /// <summary>
        /// Fires for any mouse button, so a right press also shows DownColor.
        /// </summary>
        private void pbIcon_MouseDown(object sender, MouseEventArgs e)
        {
            lblCaption.ForeColor = DownColor;
        }

        /// <summary>
        /// Goes back to the hover colour rather than the active one, since the pointer is still
        /// over the row when the button is released there.
        /// </summary>
        private void pbIcon_MouseUp(object sender, MouseEventArgs e)
        {
            lblCaption.ForeColor = HighlightedColor;
        }

        /// <summary>
        /// Does not change active; it only redraws the bubble and caption colour from it, so
        /// calling it twice gives the same look.
        /// </summary>
        public virtual void ToggleActive()
        {
            if (!active)
            {
                pnlTop.BackgroundImage = Resources.Menu_UnSelectedBubble;
                lblCaption.ForeColor = CaptionColor;
            }
            else
            {
                // The selected bubble comes from the brand manager, while the unselected one is a
                // local resource.
                pnlTop.BackgroundImage = Fenriro.Common.ProductBrandManager.SelectedBubble;
                lblCaption.ForeColor = ActiveColor;
            }
        }

        /// <summary>
        /// Does nothing here; a polling step only happens when an override supplies one.
        /// </summary>
        public virtual void UpdatePoll()
        {
        }

        /// <summary>
        /// The timers and tooltip were created with components, so disposing it releases them;
        /// base.Dispose handles the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MenuItem));
            tmrClose = new Timer(components);
            tmrInterval2 = new Timer(components);
            pnlContainer = new Panel();
            tmrOpen = new Timer(components);
            toolTip1 = new ToolTip(components);
            pnlTop = new Panel();
            pbIcon = new PictureBox();
            lblCaption = new Label();
            pnlRight = new Panel();
            pnlTop.SuspendLayout();
            ((ISupportInitialize)pbIcon).BeginInit();
            SuspendLayout();
            // 
            // tmrClose
            // 
            tmrClose.Interval = 25;
            // 
            // tmrInterval2
            // 
            tmrInterval2.Interval = 5000;
            // 
            // pnlContainer
            // 
            pnlContainer.Dock = DockStyle.Fill;
            pnlContainer.Location = new Point(0, 30);
            pnlContainer.Name = "pnlContainer";
            pnlContainer.Size = new Size(325, 0);
            pnlContainer.TabIndex = 9;
            // 
            // tmrOpen
            // 
            tmrOpen.Interval = 25;
            // 
            // pnlTop
            // 
            pnlTop.BackColor = Color.Transparent;
            pnlTop.BackgroundImage = (Image)resources.GetObject("pnlTop.BackgroundImage");
            pnlTop.BackgroundImageLayout = ImageLayout.Stretch;
            pnlTop.Controls.Add(pbIcon);
            pnlTop.Controls.Add(lblCaption);
            pnlTop.Controls.Add(pnlRight);
            pnlTop.Cursor = Cursors.Hand;
            pnlTop.Dock = DockStyle.Top;
            pnlTop.Location = new Point(0, 0);
            pnlTop.Name = "pnlTop";
            pnlTop.Size = new Size(325, 30);
            pnlTop.TabIndex = 8;
            pnlTop.MouseLeave += pbIcon_MouseLeave;
            pnlTop.Click += pbIcon_Click;
            pnlTop.MouseDown += pbIcon_MouseDown;
            pnlTop.MouseUp += pbIcon_MouseUp;
            pnlTop.MouseEnter += pbIcon_MouseEnter;
            // 
            // pbIcon
            // 
            pbIcon.BackColor = Color.Transparent;
            pbIcon.BackgroundImageLayout = ImageLayout.Center;
            pbIcon.Cursor = Cursors.Hand;
            pbIcon.Location = new Point(12, 3);
            pbIcon.Name = "pbIcon";
            pbIcon.Size = new Size(24, 24);
            pbIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            pbIcon.TabIndex = 0;
            pbIcon.TabStop = false;
            pbIcon.MouseLeave += pbIcon_MouseLeave;
            pbIcon.Click += pbIcon_Click;
            pbIcon.MouseDown += pbIcon_MouseDown;
            pbIcon.MouseUp += pbIcon_MouseUp;
            pbIcon.MouseEnter += pbIcon_MouseEnter;
            // 
            // lblCaption
            // 
            lblCaption.AutoEllipsis = true;
            lblCaption.AutoSize = true;
            lblCaption.BackColor = Color.Transparent;
            lblCaption.Cursor = Cursors.Hand;
            lblCaption.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblCaption.ForeColor = Color.DimGray;
            lblCaption.Location = new Point(43, 9);
            lblCaption.Name = "lblCaption";
            lblCaption.Size = new Size(60, 13);
            lblCaption.TabIndex = 1;
            lblCaption.Text = "[Caption]";
            lblCaption.MouseLeave += pbIcon_MouseLeave;
            lblCaption.Click += pbIcon_Click;
            lblCaption.MouseDown += pbIcon_MouseDown;
            lblCaption.MouseUp += pbIcon_MouseUp;
            lblCaption.MouseEnter += pbIcon_MouseEnter;
            // 
            // pnlRight
            // 
            pnlRight.Dock = DockStyle.Right;
            pnlRight.Location = new Point(310, 0);
            pnlRight.Name = "pnlRight";
            pnlRight.Size = new Size(15, 30);
            pnlRight.TabIndex = 8;
            // 
            // MenuItem
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Controls.Add(pnlContainer);
            Controls.Add(pnlTop);
            Name = "MenuItem";
            Padding = new Padding(0, 0, 0, 4);
            Size = new Size(325, 34);
            pnlTop.ResumeLayout(false);
            pnlTop.PerformLayout();
            ((ISupportInitialize)pbIcon).EndInit();
            ResumeLayout(false);
        }
    }
}
