/*
 * Both tests draw into a fresh 800x480 Program.FOffscreen buffer through tmdDrawingSupport and
 * find where the output landed by scanning pixel colours. Each test replaces the shared offscreen
 * buffer and leaves its own buffer in place.
 */
using System.Drawing;
using System.Windows.Forms;
using ElsaFen;
using Xunit;

namespace TangoUI.Tests
{
    public class DrawingTests
    {
        /// <summary>
        /// The graph view's pressure units are drawn turned by 90 degrees, upward from the bottom
        /// left of their label.
        /// </summary>
        [Fact]
        public void RotatedLabelIsDrawnUpwardFromItsBottomLeft()
        {
            Program.FOffscreen = new tmdOffscreenBuffer(800, 480);
            Program.FOffscreen.FBufferGraphics.Clear(Color.Black);
            Label lLabel = new Label();
            lLabel.Bounds = new Rectangle(100, 100, 200, 20);
            lLabel.Font = new Font("DejaVu Sans", 14f);
            lLabel.Text = "mmHg mmHg";
            smiDrawTextObject lText = new smiDrawTextObject(lLabel, Brushes.White);

            // Unturned, the text would run right across the label's 200-pixel width and light
            // pixels outside the narrow column checked below.
            tmdDrawingSupport.DrawLabel(lText, 90);

            Bitmap lBitmap = Program.FOffscreen.FBufferBitmap;
            int lUpward = 0, lSideways = 0;
            for (int y = 0; y < 480; y++)
            {
                for (int x = 0; x < 800; x++)
                {
                    // On the black background, a red channel above 128 marks a pixel drawn by the
                    // white brush.
                    if (lBitmap.GetPixel(x, y).R > 128)
                    {
                        // The column from x 100 to 129 and above y 120 rises from the label's
                        // bottom left corner at (100, 120). Any lit pixel outside it counts
                        // against the test.
                        if (x >= 100 && x < 130 && y < 120)
                            lUpward++;
                        else
                            lSideways++;
                    }
                }
            }
            Assert.True(lUpward > 50);
            Assert.Equal(0, lSideways);
        }

        /// <summary>
        /// A message box without a title draws its message; the group box panel drawn from its
        /// bounds is filled and outlined where the box stands.
        /// </summary>
        [Fact]
        public void UntitledMessageBoxAndTheGroupBoxPanelAreDrawnAtTheBoxBounds()
        {
            Program.FOffscreen = new tmdOffscreenBuffer(800, 480);
            Program.FOffscreen.FBufferGraphics.Clear(Color.White);
            // The box is drawn with no title, and its bounds are then read back from
            // MessageBoxBounds.
            tmdDrawingSupport.DrawMessageBoxInfo(null, null, "Message", Brushes.Black);
            Rectangle lBounds = tmdDrawingSupport.MessageBoxBounds;
            Bitmap lBitmap = Program.FOffscreen.FBufferBitmap;
            int lTextPixels = 0;
            for (int x = lBounds.Left; x < lBounds.Right; x++)
            {
                // The middle row of the box is scanned; on white, a red channel below 64 counts as
                // text.
                if (lBitmap.GetPixel(x, lBounds.Top + lBounds.Height / 2).R < 64)
                    lTextPixels++;
            }
            Assert.True(lTextPixels > 5);

            Program.FOffscreen.FBufferGraphics.Clear(Color.White);
            using (Bitmap lControl = new Bitmap(10, 10))
            using (Graphics lGraphics = Graphics.FromImage(lControl))
            {
                // The event's Graphics and rectangle belong to a separate 10x10 bitmap. The
                // asserts read the shared offscreen buffer at the message box bounds instead.
                tmdDrawingSupport.PaintRoundRectGroupbox(new PaintEventArgs(lGraphics, new Rectangle(0, 0, 10, 10)), null);
            }
            int lMiddle = lBounds.Left + lBounds.Width / 2;
            // Three points down the middle column: fill 5 pixels below the top, the black outline
            // 18 pixels down, and fill again 4 pixels above the bottom.
            Assert.Equal(SystemColors.ControlLight.ToArgb(), lBitmap.GetPixel(lMiddle, lBounds.Top + 5).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), lBitmap.GetPixel(lMiddle, lBounds.Top + 18).ToArgb());
            Assert.Equal(SystemColors.ControlLight.ToArgb(), lBitmap.GetPixel(lMiddle, lBounds.Bottom - 4).ToArgb());
        }
    }
}
