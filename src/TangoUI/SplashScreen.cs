/*
 * Shows a borderless, topmost splash form and draws progress and version text straight onto it.
 * Each paint draws a background bitmap that is loaded on first use and kept in a static field
 * shared by every instance, then redraws the progress bar empty. ShowProgress, ShowVersionInfo,
 * ShowAppVersion and ShowButtons draw through CreateGraphics outside the paint cycle, so anything
 * they draw is lost at the next repaint and must be drawn again. Closing the form disposes the
 * shared bitmap.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ElsaFen.Tango.Screen;


namespace TangoUI
{
    public class SplashScreen : System.Windows.Forms.Form
    {
        /// <summary>
        /// Progress bar box in client pixels: it spans x 50 to 750, inside the 798-pixel client
        /// width set in InitializeComponent.
        /// </summary>
        private const int FProgressLeft = 50;
        private const int FProgressWidth = 700;
        private const int FProgressTop = 350;
        private const int FProgressHeight = 25;

        /// <summary>
        /// Version strings sit in a 40-pixel band starting at y 400, and the margin also sets the
        /// gap to their separator lines.
        /// </summary>
        private const int FVersionTextTop = 400;
        private const int FVersionTextHeight = 40;
        private const int FVersionHorizontalMargin = 25;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Static, so the bitmap is loaded once and shared by all splash instances; closing
        /// disposes it and clears the field, so the next paint reloads it.
        /// </summary>
        private static Bitmap backgroundBmp = null;
        /// <summary>
        /// When true, ShowProgress writes ProgressText in ProgressFont over the top-left corner of
        /// the bar.
        /// </summary>
        public bool FIsVerboseProgress = false;
        public string ProgressText = string.Empty;
        public Font ProgressFont = new Font("Arial", 10, FontStyle.Regular);

        public SplashScreen()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (backgroundBmp == null)
                backgroundBmp = (Bitmap)TangoUI.Properties.Resources.ResourceManager.GetObject("SplashScreen");
            
            // ShowProgress(0) below redraws the bar frame with no fill, so every repaint empties
            // the bar until the next ShowProgress call.
            e.Graphics.DrawImage(backgroundBmp, 0, 0);
            ShowProgress(0);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Just fill this to prevent flicker
        }

        public void ShowButtons(Rectangle aBounds)
        {
            using (Graphics g = CreateGraphics())
            {
                // Source and destination rectangles are the same, so the area in aBounds is copied
                // from the offscreen buffer bitmap to the same place on the form.
                g.DrawImage(
                    Program.FOffscreen.FBufferBitmap,
                    aBounds,
                    aBounds,
                    GraphicsUnit.Pixel
                    );
            }
        }

        public void ShowProgress(int aPercentage)
        {
            Graphics g = CreateGraphics();
            g.DrawRectangle(
                new Pen(tmdColors.Blue40),
                new Rectangle(FProgressLeft, FProgressTop, FProgressWidth, FProgressHeight)
                );
			// Fill width is the bar width scaled by the percentage with integer math: at 50 it is
			// 700 * 50 / 100 = 350 pixels. Values above 100 fill past the frame.
			g.FillRectangle(
				new SolidBrush(tmdColors.Blue40),
				new Rectangle(FProgressLeft, FProgressTop,
								FProgressWidth * aPercentage / 100, FProgressHeight)
				);
			if (FIsVerboseProgress)
            {
                g.DrawString(ProgressText, ProgressFont, new SolidBrush(Color.Black), FProgressLeft, FProgressTop);
            }
            g.Dispose();
        }

        public void ShowVersionInfo(string aVersionText)
        {
            Graphics g = CreateGraphics();
            Font f = new Font("Arial", 20, FontStyle.Bold);
            SizeF s = g.MeasureString(aVersionText, f);

            // Right-aligns the text to the primary screen width, not the form width: on a screen
            // 800 wide with text 120 wide, l = 800 - 120 - 25 = 655.
            int l = Screen.PrimaryScreen.Bounds.Width - (int)Math.Round(s.Width) - FVersionHorizontalMargin;
            // Centres the text in the 40-pixel band: with a text height of 31, t = 400 + (40 - 31)
            // / 2 = 404, since integer division drops the half.
            int t = FVersionTextTop + (FVersionTextHeight - (int)Math.Round(s.Height)) / 2;

            g.DrawString(
                    aVersionText,
                    f,
                    new SolidBrush(tmdColors.Blue100),
                    l, t
                    );

            Pen p = new Pen(tmdColors.Blue100);

            // A 15-pixel vertical separator 25 pixels to the left of the text.
            g.DrawLine(
                p,
                l - FVersionHorizontalMargin,
                FVersionTextTop,
                l - FVersionHorizontalMargin,
                (FVersionTextTop + 15)
                );

            f.Dispose();
            p.Dispose();
            g.Dispose();
        }

        public void ShowAppVersion(string aVersionText)
        {
            Graphics g = CreateGraphics();
            Font f = new Font("Arial", 20, FontStyle.Bold);
            SizeF s = g.MeasureString(aVersionText, f);

            // Left-aligned counterpart of ShowVersionInfo, with the text starting 25 pixels from
            // the left edge.
            int l = FVersionHorizontalMargin;
            int t = FVersionTextTop + (FVersionTextHeight - (int)Math.Round(s.Height)) / 2;

            g.DrawString(
                    aVersionText,
                    f,
                    new SolidBrush(tmdColors.Blue100),
                    l, t
                    );

            Pen p = new Pen(tmdColors.Blue100);

            // The separator goes 25 pixels to the right of the measured text, so a text 200 wide
            // puts it at x = 25 + 200 + 25 = 250.
            g.DrawLine(
                p,
                l + (int)Math.Round(s.Width) + FVersionHorizontalMargin,
                FVersionTextTop,
                l + (int)Math.Round(s.Width) + FVersionHorizontalMargin,
                (FVersionTextTop + 15)
                );

            f.Dispose();
            p.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// Wired to the Closing event in InitializeComponent.
        /// </summary>
        private void SplashScreen_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (backgroundBmp != null)
            {
                backgroundBmp.Dispose();
                backgroundBmp = null;
            }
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
            this.SuspendLayout();
            // 
            // SplashScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ControlBox = false;
            this.ClientSize = new System.Drawing.Size(798, 455);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashScreen";
            this.Text = "SplashScreen";
            this.TopMost = true;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.SplashScreen_Closing);
            this.ResumeLayout(false);

        }
    }
}
