/*
 * Checks that a label drawn at 90 degrees through tmdDrawingSupport.DrawLabel lands on the shared
 * offscreen buffer as text running upward. The test puts a fresh 800x480 buffer on Program and
 * clears it to black. It then draws white text and counts bright pixels inside and outside a
 * narrow strip at the label's left edge.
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
            // A new buffer gives a blank surface, because DrawLabel takes no target and draws on
            // Program.FOffscreen.
            Program.FOffscreen = new tmdOffscreenBuffer(800, 480);
            Program.FOffscreen.FBufferGraphics.Clear(Color.Black);
            Label lLabel = new Label();
            lLabel.Bounds = new Rectangle(100, 100, 200, 20);
            lLabel.Font = new Font("DejaVu Sans", 14f);
            lLabel.Text = "mmHg mmHg";
            smiDrawTextObject lText = new smiDrawTextObject(lLabel, Brushes.White);

            tmdDrawingSupport.DrawLabel(lText, 90);

            Bitmap lBitmap = Program.FOffscreen.FBufferBitmap;
            int lUpward = 0, lSideways = 0;
            for (int y = 0; y < 480; y++)
            {
                for (int x = 0; x < 800; x++)
                {
                    if (lBitmap.GetPixel(x, y).R > 128)
                    {
                        // The strip is x from 100 to 129 and y above 120, which is the label's
                        // bottom edge (100 + 20). Any bright pixel elsewhere means text ran
                        // sideways along the 200-wide bounds.
                        if (x >= 100 && x < 130 && y < 120)
                            lUpward++;
                        else
                            lSideways++;
                    }
                }
            }
            // More than 50 bright pixels proves something was drawn, and zero outside the strip
            // proves it all went upward.
            Assert.True(lUpward > 50);
            Assert.Equal(0, lSideways);
        }
    }
}
