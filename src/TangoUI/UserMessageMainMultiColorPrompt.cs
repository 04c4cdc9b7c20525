/*
 * A variant of the main message panel whose prompt is always drawn as colored runs, using a
 * highlight color passed to each constructor. Draw parses Prompt into lines and runs on its first
 * call and keeps the result, then paints the box, message, prompt runs, optional bitmap and
 * selection rows in the same layout the base class uses. The parsed lines and the extra color live
 * in this class's own fields, so the base ExtraPromptColor property and the base's parsed lines
 * play no part here, and Prompt changes after the first Draw are not parsed again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TangoUI
{
   class UserMessageMainMultiColorPrompt : UserMessageMain
   {

      #region Instance Variables

      /// <summary>
      /// Parsed prompt, null until the first Draw fills it.
      /// </summary>
      private List<DisplayLine> FDisplayLines;
      /// <summary>
      /// Color for runs after an odd number of \c markers on a line; only the constructors set it.
      /// </summary>
      private Color FExtraPromptColor;

      #endregion


      #region Constructors


      /// <summary>
      /// Explicit-bounds overload: aColor becomes the highlight color for marked runs.
      /// </summary>
      public UserMessageMainMultiColorPrompt(int aLeft, int aTop, int aWidth, int aHeight,
                                int aFontSize, string aMessage, Color aColor)
                                : base(aLeft, aTop, aWidth, aHeight, aFontSize, aMessage)
      {
         FExtraPromptColor = aColor;
      }  // end UserMessageMainMultiColorPrompt public constructor


      public UserMessageMainMultiColorPrompt(string aMessage, int aMessageFontSize,
                             string aPrompt, int aPromptFontSize, Color aColor)
                             : base(aMessage, aMessageFontSize, aPrompt, aPromptFontSize)
      {
         FExtraPromptColor = aColor;

      }  // end UserMessageMainMultiColorPrompt public constructor


      /// <summary>
      /// Default layout with a 40-point message and a 20-point prompt, plus the highlight color.
      /// </summary>
      public UserMessageMainMultiColorPrompt(string aMessage, string aPrompt, Color aColor)
         : base(aMessage, aPrompt)
      {
         FExtraPromptColor = aColor;

      }  //  end UserMessageMainMultiColorPrompt public constructor
      
      #endregion


      #region Special Prompt Drawing

      private class LinePart
      {
         internal bool ExtraColor;
         internal string Text;

         public LinePart(bool aIsExtraColor, string aText)
         {
            ExtraColor = aIsExtraColor;
            Text = aText;

         }  // end LinePart public constructor

      }  //  end class LinePart


      private class DisplayLine
      {
         internal List<LinePart> FLineParts = new List<LinePart>();

         public DisplayLine()
         {


         }  // end DisplayLine public constructor

      }  //  end class DisplayLine

      /// <summary>
      /// Same parsing as the base: lines split on CR or LF, and each line is cut at every \c into
      /// runs that alternate plain and highlighted, starting plain. "A\cB" gives "A" plain and "B"
      /// highlighted; "\cB" gives only "B" highlighted, because the empty leading run is skipped.
      /// </summary>
      private List<DisplayLine> ParseDisplayLines(string aPrompt)
      {
         List<DisplayLine> displayLines = new List<DisplayLine>();

         if (string.IsNullOrEmpty(aPrompt))
         {
            return displayLines;
            
         }  // end if string is null or empty

         string[] lines = aPrompt.Split(new char[] {'\n', '\r'});
         bool extraColor = false;
         int p;

         foreach (string line in lines)
         {
            DisplayLine newLine = new DisplayLine();
            displayLines.Add(newLine);
            // A blank line becomes a single null-text part, which still takes a line of vertical
            // space in Draw.
            if (string.IsNullOrEmpty(line))
            {
               newLine.FLineParts.Add(new LinePart(extraColor, null));

            }
            else
            {
               extraColor = false;
               int b = 0;
               p = line.IndexOf(@"\c");
               while (0 <= p)
               {
                  string text = line.Substring(b, p - b);
                  if (!string.IsNullOrEmpty(text))
                  {
                     newLine.FLineParts.Add(new LinePart(extraColor, text));
                  }  // end if there is text

                  b = p + 2;
                  extraColor = !extraColor;
                  p = line.IndexOf(@"\c", b);
               }  // end while it was found

               string tmpText = line.Substring(b, line.Length - b);
               if (!string.IsNullOrEmpty(tmpText))
               {
                  newLine.FLineParts.Add(new LinePart(extraColor, tmpText));
               }  // end if there is text

            }  // end if line is null or empty

         }  // next line

         return displayLines;

      }  // end method ParseDisplayLines

      #endregion


      #region Drawing Methods

      /// <summary>
      /// Paints the panel; unlike the base, the prompt always goes through the run loop, so a
      /// prompt without markers is drawn with each line as one plain run.
      /// </summary>
      public override void Draw(Graphics aGraphics)
      {
         Brush b;

         // Parsing happens only once; a null or empty Prompt gives an empty list, and then no
         // prompt is drawn.
         if (FDisplayLines == null)
         {
            FDisplayLines = ParseDisplayLines(Prompt);
         }


         // The device context has to be released before aGraphics is used again.
         IntPtr h = aGraphics.GetHdc();
         tmdDrawingSupport.DrawFilledRoundRect(h, FBounds,
                                   Color.Black, Color.Black);
         aGraphics.ReleaseHdc(h);

         b = tmdDrawingSupport.GetBrushFromColor(this.MessageColor);
         DrawMessage(Program.FOffscreen.FBufferGraphics, b);
         tmdDrawingSupport.ReleaseBrush(ref b);

         b = tmdDrawingSupport.GetBrushFromColor(FPromptColor);
         Brush extraB = tmdDrawingSupport.GetBrushFromColor(FExtraPromptColor);
         // Starting from the size of a space lets a blank first line still move down; each run
         // with text then updates it.
         SizeF sz = aGraphics.MeasureString(" ", FPromptFont);
         int left;
         int top = FPromptTop;
         Brush drawB;

         foreach (DisplayLine l in FDisplayLines)
         {
            left = this.MessageLeft;

            foreach (LinePart lp in l.FLineParts)
            {
               if (!string.IsNullOrEmpty(lp.Text))
               {
                  sz = aGraphics.MeasureString(lp.Text, FPromptFont);
               }  // ed if the line is not null or empty

               if (lp.ExtraColor)
               {
                  drawB = extraB;
               }
               else
               {
                  drawB = b;

               }  // end if extra color

               aGraphics.DrawString(lp.Text, FPromptFont, drawB, left, top);
               // Runs are laid end to end, and the line height comes from the last measured run.
               left += (int)sz.Width;

            }  // next line part

            top += (int)sz.Height;
         }  // next line

         
         tmdDrawingSupport.ReleaseBrush(ref extraB);
         

         tmdDrawingSupport.ReleaseBrush(ref b);

         // Bitmap at (142, 112) with a separator at x 280, both drawn on the off-screen buffer
         // graphics.
         if (this.FBitmap != null)
         {
            Pen p = new Pen(Color.FromArgb(50, 50, 50));
            Program.FOffscreen.FBufferGraphics.DrawLine(p, 280, 100, 280, 375);
            p.Dispose();
            Program.FOffscreen.FBufferGraphics.DrawImage(FBitmap, 142, 112);
         }  // end if bitmap is valid

       {
         int selTop;
         // Clamped index of the highlighted row.
         int selectionLen = CurrentIndex;
            {  
               {
                  {
                     {
                        {
                           {
                              {
                                 {
                                    {
                                          {
                                             Label lblCurrent;

                                             for (int i = 0; i < Selections.Count; i++)
                                             {
                                                if (i == selectionLen)
                                                {
                                                   lblCurrent = Program.FMainForm.lblSelectionSelected;
                                                }
                                                else
                                                {
                                                   lblCurrent = Program.FMainForm.lblSelectionNormal;
                                                }  // end if i is selectionLen

                                                selTop = GetThisSelectionTop(i);
                                                // Text sits a third of the font size below the row
                                                // top.
                                                int messTop = (int)(selTop + lblCurrent.Font.Size / 3);
                                                b = tmdDrawingSupport.GetBrushFromColor(lblCurrent.BackColor);

                                                // Row background runs from x 280 to the box's right
                                                // edge and is twice the font size high.
                                                aGraphics.FillRectangle(b, new System.Drawing.Rectangle(280, selTop,
                                                                                   this.FBounds.Width - 280 + this.FBounds.Left, 
                                                                                   (int)lblCurrent.Font.Size * 2));

                                                tmdDrawingSupport.ReleaseBrush(ref b);
                                                b = tmdDrawingSupport.GetBrushFromColor(lblCurrent.ForeColor);

                                                // Every row's text, including the do-not-show row,
                                                // uses the label font unchanged, with no shrinking
                                                // as in the base Draw.
                                                aGraphics.DrawString(Selections[i], lblCurrent.Font,
                                                                     b, MessageLeft, messTop);

                                                // Check box for the do-not-show row, crossed when
                                                // IsDoNotShowAgain is set; an 18-point font gives a
                                                // 12-pixel box.
                                                if (this.FIsAskDoNotShow && i == FSelections.Count - 1)
                                                {
                                                   using (Pen p = new Pen(lblCurrent.ForeColor))
                                                   {
                                                      const int cDivideBy = 3;
                                                      int boxSize = (int)lblCurrent.Font.Size * 2 / cDivideBy;
                                                      int smallerTop = selTop + (int)lblCurrent.Font.Size - (boxSize / 2);
                                                      int bottom = selTop + (2 * boxSize);

                                                      aGraphics.DrawRectangle(p, MessageLeft, smallerTop, boxSize, boxSize);

                                                      if (this.FIsDoNotShowAgain)
                                                      {
                                                         aGraphics.DrawLine(p, MessageLeft, smallerTop, MessageLeft + boxSize, bottom);
                                                         aGraphics.DrawLine(p, MessageLeft, bottom, MessageLeft + boxSize, smallerTop);
                                                      }  // end if cross out

                                                   }  // end using the pen

                                                }  // end if it is a do not show again

                                                tmdDrawingSupport.ReleaseBrush(ref b);

                                             }  // end for Selections
                                          }  // 18
                                       }  // 17
                                    }  // 16
                                 }  // 15
                              }  // 14
                           }  // 13
                        }  // 12
                     }  // 11
                  }  // 10
               }  //  09
           }  //  08

       }  //  end method Draw

      #endregion


   }  //  end class UserMessageMainMultiColorPrompt

}  //  end namespace TangoUI
