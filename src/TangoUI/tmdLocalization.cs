/*
 * Draws a rounded message box with a title band on top and a list of selectable entries stacked
 * upward from the bottom edge, highlighting the current entry. A status variant also paints a
 * progress bar over the lower band. The one-argument constructor splits the box into upper and
 * lower halves for the two background bands; the six-argument constructor leaves both halves
 * empty. Draw(Graphics, int) sets the current index, can shrink the message font once, then calls
 * Draw(Graphics), which stores the top of the highest entry in FSelectionsTop. SetProgressMessage
 * reads that value to size its bar, so a full draw should come first.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace TangoUI
{
    public class UserMessageMenu : UserMessage
    {
        public UserMessageMenu(string aMessage)
            : base(175, 100, 450, 275, 21, aMessage)
        {
            this.MessageLeft = FBounds.Left + 32;
            this.MessageTop = FBounds.Top + 64;

            FUpperBounds = FBounds;
            FLowerBounds = FBounds;

            // With the default box (top 100, height 275), the upper half is 137 high and the lower
            // half runs from 237 to the bottom at 375, height 138, so odd heights give the extra
            // pixel to the lower half.
            FUpperBounds.Height = FBounds.Height / 2;
            FLowerBounds.Y = FUpperBounds.Bottom;
            FLowerBounds.Height = FBounds.Bottom - FLowerBounds.Top;
        }

        public UserMessageMenu(int aLeft, int aTop, int aWidth, int aHeight, int aFontSize, string aMessage)
            : base(aLeft, aTop, aWidth, aHeight, aFontSize, aMessage)
        {
        }

      
        internal Rectangle FLowerBounds = Rectangle.Empty;
        internal Rectangle FUpperBounds = Rectangle.Empty;
        internal int FSelectionsTop = 0;

        /// <summary>
        /// Entries stack upward from 25 px above the bottom, each twice the label size tall. With
        /// bottom 375 and size 10, index 0 gives 330 and index 2 gives 290. A negative index, as
        /// with no selections, gives bottom minus 55.
        /// </summary>
        private int GetThisBoxTop( int aIndex, int aLabelSize )
        {
            if (aIndex < 0 )
            {
                return FBounds.Bottom - 55;
            }
            return FBounds.Bottom - 25 - ((int)aIndex + 1) * (int)(aLabelSize * 2);
        }

        public void AdjustTextPlacement( Graphics aGraphics, int aLabelSize )
        {
            SizeF MessageStringSize = aGraphics.MeasureString(FMessage, FMessageFont);
            int lLastEntryTop = 0;
            int lLeftHalf = FBounds.Right - this.MessageLeft - 10;

            // Shrinks the font only when the message overflows the width from its left edge to 10
            // px inside the right edge, then measures again so the vertical centering uses the new
            // height.
            if (MessageStringSize.Width > lLeftHalf)
            {
                float NewSize = tmdDrawingSupport.CalcNewSize(FMessageFont.Size, MessageStringSize.Width, lLeftHalf);
                FMessageFont = new Font(FMessageFont.Name, NewSize, FMessageFont.Style);    // Adjusted font
                MessageStringSize = aGraphics.MeasureString(FMessage, FMessageFont);
            }

            lLastEntryTop = GetThisBoxTop(Selections.Count - 1, aLabelSize);

            // Centres the message between 25 px below the top and the highest entry. With top 100,
            // highest entry 290 and text height 30: space 165, margin 135, so the top is 100 + 25
            // + 67 = 192.
            int lMessageSpace = lLastEntryTop - ((int)FBounds.Top + 25);

            int lMessageMargin = lMessageSpace - (int)(MessageStringSize.Height);

            if( lMessageMargin <= 0 )
            {
                // When the text is taller than the space, it is pinned 10 px below the top and may
                // overlap the entries.
                this.MessageTop = FBounds.Top + 10;
            }
            else
            {
                int lTopEndofMargin = lMessageMargin / 2;

                this.MessageTop = FBounds.Top + 25 + lTopEndofMargin;
            }
       
        }



    /// <summary>
    /// Draw message box using current settings and a menu position indicator
    /// </summary>
    /// <param name="aGraphics"></param>
    public override void Draw( Graphics aGraphics)
    {
        SizeF MessageStringSize = aGraphics.MeasureString(FMessage, FMessageFont);
        int lLabelSize = (int)(Program.FMenuForm.lblSelectionNormal.Font.Size);



        // The rounded bands are drawn through the device context, which must be released before
        // any further Graphics call on the same object.
        IntPtr aHDC = aGraphics.GetHdc();

        // Define the message box - Black bar above then Slate Gray bar below.


        tmdDrawingSupport.DrawFilledRoundRect(aHDC, FUpperBounds, (Bitmap)TangoUI.Properties.Resources.ResourceManager.GetObject("UserMessageMenuTop"), Color.Black);
        tmdDrawingSupport.DrawFilledRoundRect(aHDC, FLowerBounds, ElsaFen.Tango.Screen.tmdColors.Slate70, Color.Black);

        aGraphics.ReleaseHdc(aHDC);
        // Leaves 30 px of the top band and 25 px of the bottom band visible around the black body.
        aGraphics.FillRectangle(new SolidBrush(Color.Black), new Rectangle(FBounds.Left, FBounds.Top + 30, FBounds.Width, FBounds.Height - 55));

        int lEntryBottom = this.GetThisBoxTop( Selections.Count - 1, lLabelSize );


        aGraphics.DrawString(FMessage, FMessageFont, tmdDrawingSupport.GetBrushFromColor(this.MessageColor), (float)this.MessageLeft, (float)this.MessageTop);

        // Keep track of the border of the message area
        
        Label lLabel;
        int lSelectionIndex = this.CurrentIndex;
        for( int i = 0; i < Selections.Count; i++ )
        {
            if (i == lSelectionIndex)
            {
                lLabel = Program.FMenuForm.lblSelectionSelected;
            }
            else
            {
                lLabel = Program.FMenuForm.lblSelectionNormal;
            }

            // Each entry's height comes from its own label's font, so a selected style with a
            // different size shifts the positions.
            lEntryBottom = GetThisBoxTop(i, (int)lLabel.Font.Size);
            int lTextTop = lEntryBottom + (int)(lLabel.Font.Size / 3);
            aGraphics.FillRectangle(tmdDrawingSupport.GetBrushFromColor(lLabel.BackColor), new Rectangle(this.FBounds.Left + 1, lEntryBottom, this.FBounds.Width - 2, ((int)lLabel.Font.Size * 2)));
            aGraphics.DrawString(Selections[i], lLabel.Font, tmdDrawingSupport.GetBrushFromColor(lLabel.ForeColor), (float)this.MessageLeft, lTextTop);
        }

        // After the loop this holds the top of the highest entry; with no selections it keeps the
        // bottom-minus-55 value.
        FSelectionsTop = lEntryBottom;
    }

        public void Draw(Graphics aGraphics, int aIndex)
        {
            this.CurrentIndex = aIndex;
           
            if (this.FForceTextResize == true)
            {
                // Fits the font to the area between the message top and the top of the entry
                // stack, less 20 px of width. The flag is then cleared so the fit runs only once.
                int BoxBottom = (int)(FBounds.Bottom - 25 - (Selections.Count * (Program.FMenuForm.lblSelectionNormal.Font.Size * 2)));

                this.FMessageFont = tmdDrawingSupport.CreateFontForTextBounds(aGraphics, this.FMessageFont, this.FMessage, FBounds.Right - this.MessageLeft - 20, BoxBottom - this.MessageTop);

                FForceTextResize = false;
            }
        
            this.Draw(aGraphics);
        }
    }

    public class UserMessageMenuStatus : UserMessageMenu
    {
        // More hardcoded stuff
        Font FProgressFont = new System.Drawing.Font(Program.cFontNameMessageBoxNormal, 20f, FontStyle.Bold);
        Brush FProgressBrush = new SolidBrush( Color.White );
        int FProgressPercent = 0;
        string FProgressText = "";
        Rectangle FProgressTextBounds = new Rectangle(-1, -1, 0, 0);

        public UserMessageMenuStatus(string aMessage)
            : base( aMessage )
        {
        }

        public UserMessageMenuStatus(int aLeft, int aTop, int aWidth, int aHeight, int aFontSize, string aMessage)
            : base(aLeft, aTop, aWidth, aHeight, aFontSize, aMessage)
        {
        }

        public void SetProgressMessage(string aText)
        {
            
            // Stores the text even when the form is null, then paints straight onto the form
            // instead of waiting for a repaint.
            System.Windows.Forms.Form FForm = Program.FMenuForm;
            this.FProgressText = aText;

            if (FForm == null)
            {
                return;
            }

            // Call this to force a repaint (since it is usually coming from an alternate thread), it will flicker but so what.
            if (FProgressTextBounds.Left < 0) 
            {
                FProgressTextBounds.X =  FLowerBounds.Left + 10;
                FProgressTextBounds.Y = FLowerBounds.Top;
                // Computed once, on the first call, from the last drawn FSelectionsTop; later
                // changes to the entries do not resize it.
                FProgressTextBounds.Height = this.FSelectionsTop - FProgressTextBounds.Top;

                FProgressTextBounds.Width = FLowerBounds.Width - 20;
            }

            // The grey fill is width × percent / 100, so a 410 px bar at 50 percent fills 205 px.
            Graphics aGraphics = FForm.CreateGraphics();

            // Fill in the backround, for which we will draw an dark background then an inner relivent background.
            aGraphics.FillRectangle(tmdDrawingSupport.GetBrushFromColor(Color.Black), FProgressTextBounds);

            // Next, the inner display
            aGraphics.FillRectangle(tmdDrawingSupport.GetBrushFromColor(Color.SlateGray), FProgressTextBounds.Left, FProgressTextBounds.Top, FProgressTextBounds.Width * FProgressPercent / 100, FProgressTextBounds.Height);

            // Next draw the text on the message
            aGraphics.DrawString(this.FProgressText, FProgressFont, this.FProgressBrush, (float)(FProgressTextBounds.Left), (float)FProgressTextBounds.Top);
            
            aGraphics.Dispose();
        }


        /// <summary>
        /// Clamps the value to 0–100 but does not repaint; the bar shows it on the next
        /// SetProgressMessage.
        /// </summary>
        public void SetProgressPercent( int aProgress )
        {
            if (aProgress < 0)
            {
                aProgress = 0;
            }

            if (aProgress > 100)
            {
                aProgress = 100;
            }

            FProgressPercent = aProgress;
        }

    }
}
