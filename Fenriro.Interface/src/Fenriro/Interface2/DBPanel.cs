/*
 * Panel that draws through a BufferedGraphics back buffer: callers draw on the Graphics property,
 * then Render or QuickRender copies the buffer to the screen. The buffer comes from the shared
 * BufferedGraphicsManager.Current context and is reallocated on every resize. Paint replaces the
 * screen Graphics that Render uses, so Render does nothing until the panel has painted once. The
 * buffer is released on Dispose and also when the application exits.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;
using Fenriro.UICommon;

namespace Fenriro.Interface2
{
    public class DBPanel : Panel
    {
        private const BufferedGraphics NO_MANAGED_BACK_BUFFER = null;

        private BufferedGraphicsContext GraphicManager;
        private BufferedGraphics ManagedBackBuffer;
        private Graphics mainGraphics;

        /// <summary>
        /// Drawing surface of the current back buffer. A resize disposes and replaces the buffer,
        /// so a Graphics fetched before a resize belongs to the old buffer.
        /// </summary>
        public Graphics Graphics
        {
            get { return ManagedBackBuffer.Graphics; }
        }

        public DBPanel()
        {

            InitializeComponent();
            // Disposes the buffer when the application exits, even if the panel itself is never
            // disposed.
            System.Windows.Forms.Application.ApplicationExit += MemoryCleanup;
            // Enables the double-buffering (Managed Methods)
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            GraphicManager = BufferedGraphicsManager.Current;
            // One pixel larger than the panel in each direction, so the requested client area
            // never exceeds the context's maximum buffer size.
            GraphicManager.MaximumBuffer = new Size(this.Width + 1, this.Height + 1);
            // Allocated against a panel Graphics created here, which is the target QuickRender
            // copies to.
            ManagedBackBuffer = GraphicManager.Allocate(this.CreateGraphics(), this.ClientRectangle);
        }

        private void MemoryCleanup(object sender, EventArgs e)
        {
            if (ManagedBackBuffer != null)
            {
                ManagedBackBuffer.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DBPanel
            // 
            this.Resize += new System.EventHandler(this.DBPanel_Resize);
            this.Paint += new PaintEventHandler(DBPanel_Paint);
            this.ResumeLayout(false);
        }

        private void DBPanel_Paint(object sender, PaintEventArgs e)
        {
            if (mainGraphics != null)
            {
                mainGraphics.Dispose();
            }
            // Each Paint disposes the previous panel Graphics and creates a fresh one for Render
            // to use.
            mainGraphics = this.CreateGraphics();
        }

        public void Render()
        {
            if (mainGraphics != null)
            {
                // Copies the buffer onto the panel Graphics obtained at the last Paint.
                ManagedBackBuffer.Render(mainGraphics);
            }
        }

        public void QuickRender()
        {
            // Copies the buffer to the Graphics it was allocated with and does not wait for a
            // Paint; after a resize, that is the Graphics created in DBPanel_Resize.
            ManagedBackBuffer.Render();
        }

        private void DBPanel_Resize(object sender, EventArgs e)
        {
            try
            {
                if (ManagedBackBuffer != null)
                {
                    ManagedBackBuffer.Dispose();
                }
                GraphicManager.MaximumBuffer = new Size(this.Width + 1, this.Height + 1);
                // Reallocated to the new client size. Refresh then raises Paint, which renews the
                // Graphics used by Render.
                ManagedBackBuffer = GraphicManager.Allocate(this.CreateGraphics(), this.ClientRectangle);
                this.Refresh();
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DBGraphics - Cannot resize Graphics Manager.");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        /// <summary>
        /// The panel and buffer Graphics, the buffer and (if not the shared one) context are released in that order, each in its own try so one
        /// failure does not skip the rest; base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (mainGraphics != null)
                {
                    mainGraphics.Dispose();
                }
                if (ManagedBackBuffer != null && ManagedBackBuffer.Graphics != null)
                {
                    ManagedBackBuffer.Graphics.Dispose();
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DBPanel - ManagedBackBuffer.Graphics - Cannot Dispose because it is busy.");
                UILogProvider.WriteToLog(ex.Message);
            }

            try
            {
                if (ManagedBackBuffer != null)
                {
                    ManagedBackBuffer.Dispose();
                    ManagedBackBuffer = null;
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DBPanel - ManagedBackBuffer - Cannot Dispose because it is busy.");
                UILogProvider.WriteToLog(ex.Message);
            }

            try
            {
                if (GraphicManager != null && GraphicManager != BufferedGraphicsManager.Current)
                {
                    GraphicManager.Dispose();
                    GraphicManager = null;
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("DBPanel - GraphicManager - Cannot Dispose because it is busy.");
                UILogProvider.WriteToLog(ex.Message);
            }

            base.Dispose(disposing);
        }
    }
}
