/*
 * Holds two same-size bitmaps for off-screen drawing: one with only the background, and a composed
 * buffer drawn through one Graphics. Background changes are painted into the background bitmap and
 * then copied onto the buffer, whole or by rectangle, so RefreshBackground can erase a region back
 * to plain background. A native device context for the buffer is shared through a counted get and
 * release pair under a lock.
 */
#region Using directives

using System;
using System.Drawing;

#endregion

namespace ElsaFen
{
    internal class tmdOffscreenBuffer
    {
        public Bitmap FBufferBitmap;
        public Graphics FBufferGraphics;
        public Bitmap FBackgroundOnly;
        public readonly int cScreenCenterHorizontal = 328;
        public readonly int cScreenCenterVertical = 348 / 2;
        public Rectangle CenterScreenBounds = Rectangle.FromLTRB(0, 55, 576, 320);
        public Rectangle AlarmDisplayInfoBounds = Rectangle.FromLTRB(160, 0, 416, 64);


        /// <summary>
        /// Number of GetGraphicsMainBufferHdc calls not yet released.
        /// </summary>
        private int FBufferBitmapHdcLockCount = 0;
        /// <summary>
        /// Shared device context handle; zero when none is held.
        /// </summary>
        private IntPtr FBufferBitmapHdc = IntPtr.Zero;
        private readonly object FBufferBitmapHdcLockObject = new object();


        public tmdOffscreenBuffer(int aWidth, int aHeight)
        {
            FBackgroundOnly = new Bitmap(aWidth, aHeight);

            FBufferBitmap = new Bitmap(aWidth, aHeight);
            FBufferGraphics = Graphics.FromImage(FBufferBitmap);
        }

        /// <summary>
        /// Disposes the Graphics before the bitmap it draws on; these objects are freed only when
        /// the finalizer runs.
        /// </summary>
        ~tmdOffscreenBuffer()
        {
            FBufferGraphics.Dispose();
            FBufferBitmap.Dispose();
            FBackgroundOnly.Dispose();
        }

        /// <summary>
        /// The first caller obtains the handle from FBufferGraphics and later callers get the same
        /// one, each adding one to the count; every call must be paired with
        /// ReleaseGraphicsMainBufferHdc, and GDI+ rejects drawing through FBufferGraphics while the
        /// handle is out.
        /// </summary>
        public IntPtr GetGraphicsMainBufferHdc()
        {
            lock (FBufferBitmapHdcLockObject)
            {
                if (FBufferBitmapHdc == IntPtr.Zero)
                {
                    FBufferBitmapHdc = FBufferGraphics.GetHdc();
                }

                FBufferBitmapHdcLockCount++;

                return FBufferBitmapHdc;
            }
        }

        /// <summary>
        /// Hands the handle back to GDI+ when the count reaches zero and zeroes the caller's
        /// variable; throws AssertException when nothing is outstanding.
        /// </summary>
        public void ReleaseGraphicsMainBufferHdc(ref IntPtr aHdc)
        {
            smiDevelop.Assert(FBufferBitmapHdcLockCount > 0, "Main graphics buffer HDC released too many times");

            aHdc = IntPtr.Zero;

            lock (FBufferBitmapHdcLockObject)
            {
                FBufferBitmapHdcLockCount--;

                if (FBufferBitmapHdcLockCount <= 0)
                {
                    if (FBufferBitmapHdc != IntPtr.Zero)
                    {
                        FBufferGraphics.ReleaseHdc(FBufferBitmapHdc);
                        FBufferBitmapHdc = IntPtr.Zero;
                    }
                }
            }
        }


        public void SetMainBackground(Bitmap aImage)
        {
            if (null == aImage)
                return;

            // Drawn at 0,0, then the whole buffer is refreshed.
            Graphics g = Graphics.FromImage(FBackgroundOnly);
            g.DrawImage(aImage, 0, 0);
            g.Dispose();
            RefreshBackground();
        }


        public void SetMainBackground(int aLeft, int aTop, Bitmap aImage)
        {
            if (null == aImage)
                return;

            Graphics g = Graphics.FromImage(FBackgroundOnly);
            g.DrawImage(aImage, aLeft, aTop);
            g.Dispose();
            RefreshBackground(new Rectangle(aLeft, aTop, aImage.Width, aImage.Height));
        }


        public void SetMainBackground(Bitmap aImage, Rectangle aBounds)
        {
            if (null == aImage)
                return;

            Graphics g = Graphics.FromImage(FBackgroundOnly);
            // Copies a rectangle of the image to the same position in the background and refreshes
            // only that region.
            g.DrawImage(aImage, aBounds, aBounds, GraphicsUnit.Pixel);
            g.Dispose();
            RefreshBackground(aBounds);
        }


        /// <summary>
        /// Copies the other way, making what is on the buffer part of the background; the buffer
        /// itself is unchanged.
        /// </summary>
        public void SetMainBackgroundFromBuffer(Rectangle aRetcangle)
        {
            Graphics g = Graphics.FromImage(FBackgroundOnly);
            g.DrawImage(FBufferBitmap, aRetcangle, aRetcangle, GraphicsUnit.Pixel);
            g.Dispose();
        }


        public void SetDemoModeText(string aText, Font aFont, Brush aBrush, Point aLocation)
        {
            Graphics g = Graphics.FromImage(FBackgroundOnly);
            // Drawn into the background only; it reaches the buffer at the next RefreshBackground
            // covering that spot.
            g.DrawString(aText, aFont, aBrush, aLocation.X, aLocation.Y);
            g.Dispose();
        }


        public void RefreshBackground()
        {
            FBufferGraphics.DrawImage(FBackgroundOnly, 0, 0);
        }


        public void RefreshBackground(smiDrawTextObject aLabel)
        {
            smiDevelop.Assert(null != aLabel, "RefreshBackground() called without a label assigned");

            if (null != aLabel)
                RefreshBackground(aLabel.Bounds);
        }


        public void RefreshBackground(Rectangle aBounds)
        {
            // Copies the region to the same coordinates, erasing anything drawn there since.
            FBufferGraphics.DrawImage(FBackgroundOnly, aBounds.X, aBounds.Y, aBounds, GraphicsUnit.Pixel);
        }
    }
}
