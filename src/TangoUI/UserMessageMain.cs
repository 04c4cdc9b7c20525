/*
 * Draws a modal message panel: a rounded black box with a large message line, a smaller prompt, an
 * optional bitmap on the left and a stack of selectable rows along the bottom, and turns a confirm
 * press into a callback. Construction sets fonts and default positions. AdjustTextPlacement can
 * then move the message and prompt so they clear the selection rows. Draw repaints everything and
 * uses CurrentIndex to highlight one row. A prompt containing the two-character marker \c is split
 * into colored runs when Prompt is set, and an optional last row acts as a "do not show again"
 * check box that Select toggles instead of closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TangoUI
{
   class UserMessageMain : UserMessage
   {
      #region Public Declarations

      /// <summary>
      /// Signature for the selection callback: it receives the message and the clamped CurrentIndex
      /// of the row chosen in Select.
      /// </summary>
      public delegate void UserResponseDelegate(UserMessage aUserMessage, int aResponse);

      #endregion


      #region Constructors


      /// <summary>
      /// Explicit-bounds overload: only the message and its font are set up here, while the prompt
      /// text, prompt font and prompt color keep their field defaults.
      /// </summary>
      public UserMessageMain(int aLeft, int aTop, int aWidth, int aHeight,
                             int aFontSize, string aMessage)
                             : base(aLeft, aTop, aWidth, aHeight, aFontSize, aMessage)
      {

      }  // end UserMessageMain public constructor


      /// <summary>
      /// Uses the default 600 by 360 box at (100, 56), so FBounds.Top is 56, the message starts at
      /// y 116 and the prompt at y 266 until AdjustTextPlacement or PromptTop moves them.
      /// </summary>
      public UserMessageMain(string aMessage, int aMessageFontSize,
                             string aPrompt, int aPromptFontSize)
                             : this(100, 56, 600, 360, aMessageFontSize, aMessage)
      {
         const FontStyle bits = FontStyle.Regular;

         MessageColor = Color.Cyan;
         FPromptColor = SystemColors.ControlLight;
         // CRLF pairs are collapsed to a single CR first, because the prompt parser splits on both
         // characters and would otherwise see an empty line between each pair.
         Prompt = aPrompt.Replace("\r\n", "\r");
         FPromptFont = new Font(Program.cFontNameMessageBoxNormal,
                                aPromptFontSize, bits);
         this.MessageTop = FBounds.Top + 60;
         this.FPromptTop = MessageTop + 150;

      }  // end UserMessageMain public constructor


      /// <summary>
      /// Fits the message to the box width, then spreads the message and prompt over the height
      /// left above the selection rows. Run it after Selections, Prompt and Bitmap are set, since
      /// it reads the selection count and MessageLeft, and Bitmap changes MessageLeft.
      /// </summary>
      public void AdjustTextPlacement(Graphics aGraphics)
      {
         // check to see if the width will fit first
         SizeF msgSize = aGraphics.MeasureString(FMessage, FMessageFont);
         SizeF pmptSize = aGraphics.MeasureString(FPrompt, FPromptFont);

         int selectionTop;
         // Width available to the message runs from MessageLeft to 10 pixels short of the right
         // edge; a wider message gets a smaller font scaled by CalcNewSize and is measured again.
         int maxR = FBounds.Right - MessageLeft - 10;
         if (msgSize.Width > maxR)
         {
            float r = tmdDrawingSupport.CalcNewSize(FMessageFont.Size, 
                                                    msgSize.Width, maxR);
            Font minF = new Font(FMessageFont.Name, r, FMessageFont.Style);
            FMessageFont = minF;
            msgSize = aGraphics.MeasureString(FMessage, FMessageFont);
         }  // end fi the text needs resizing

         // need to check for selection text
         if (this.Selections.Count > 0)
         {
            // Passing Count rather than Count - 1 returns the slot one row above the topmost
            // selection, so the text area ends with a free row between it and the selections.
            selectionTop = GetThisSelectionTop(this.Selections.Count);

         }  // end if there are currently selections
         else
         {
            selectionTop = FBounds.Bottom - 25;

         }  // end if no selections

         // Worked example with the default box (Top 56, Bottom 416) and no selections:
         // selectionTop is 391 and drawableHeight is 310; a 60-high message and a 100-high prompt
         // leave 150 unused.
         int drawableHeight = selectionTop - FBounds.Top - 25;
         int messageAndPromptHeight = drawableHeight - (int)(msgSize.Height + pmptSize.Height); // determine the unused drawable

         // now check to see if they both fit
         if (0 >= messageAndPromptHeight) //  no unused drawable so just stack the message and the prompt
         {
            FPromptTop = selectionTop - (int)pmptSize.Height;
            this.MessageTop = FBounds.Top + 10; //  just leave top at 10

         }  // end if it won't fit
         else // all is good so center the message and the text inside these bounds
         {
            // A third of the unused space goes above the message and a third below the prompt,
            // leaving the last third between them; the example above gives MessageTop 131 and
            // PromptTop 241.
            int unusedHalf = messageAndPromptHeight / 3;
            this.MessageTop = FBounds.Top + 25 + unusedHalf;
            FPromptTop = selectionTop - unusedHalf - (int)pmptSize.Height;

         }  // end if it would fit

      }  // end method AdjustTextPlacement


      /// <summary>
      /// Setting the prompt also rebuilds FDisplayLines, and Draw uses that field to choose between
      /// one plain DrawString and the multi-color run loop.
      /// </summary>
      public string Prompt
      {
         get  { return FPrompt;  }
         set
         {
            FPrompt = value;
            // Only prompts containing the \c marker get parsed lines; otherwise FDisplayLines
            // is cleared.
            if (!string.IsNullOrEmpty(FPrompt) && 0 <= FPrompt.IndexOf(@"\c"))
            {
               FDisplayLines = ParseDisplayLines(FPrompt);
            }  // end if special characters found
            else
            {
               FDisplayLines = null;
            }
         }

      }  // end property Prompt


      /// <summary>
      /// Finalizer releases the prompt font and the bitmap, then the base finalizer releases the
      /// message font; a bitmap assigned through Bitmap is disposed here, so the message owns it
      /// once set.
      /// </summary>
      ~UserMessageMain()
      {
         if (FPromptFont != null)
         {
            FPromptFont.Dispose();
            FPromptFont = null;
            
         }  // end if font not null

         if (FBitmap != null)
         {
            FBitmap.Dispose();
            FBitmap = null;
            
         }  // end if bitmap not null

      }  // end destructor UserMessageMain

      #endregion


      #region Instance Variables

      /// <summary>
      /// Absolute y of the prompt's first line; the constructors and AdjustTextPlacement overwrite
      /// this starting value.
      /// </summary>
      internal int FPromptTop = 240;
      /// <summary>
      /// Brush color for prompt runs that follow an odd number of \c markers on their line.
      /// </summary>
      private Color FExtraPromptColor = SystemColors.ControlLight;

      #endregion


      #region Instance Members

      /// <summary>
      /// Single callback invoked by Select; assigning replaces any earlier delegate, and there is
      /// no getter.
      /// </summary>
      private UserResponseDelegate FOnUserSelect;
      public UserResponseDelegate OnUserSelect
      {
         set { FOnUserSelect = value; }

      }  // end property OnUserSelect


      public Color ExtraPromptColor
      {
         get  { return FExtraPromptColor;   }
         set  { FExtraPromptColor = value;  }

      }  // end Color ExtraPromptColor


      /// <summary>
      /// The getter returns an absolute y, but the setter treats its value as an offset from the
      /// box top: with Top 56, setting 200 reads back as 256.
      /// </summary>
      public int PromptTop
      {
         get  { return FPromptTop;   }
         set  { FPromptTop = FBounds.Top + value;  }

      }  // end property PromptTop


      public UserMessageMain(string aMessage, string aPrompt)
         : this(aMessage, 40, aPrompt, 20)
      {

      }  //  end UserMessageMain public constructor


      /// <summary>
      /// Setting a bitmap also moves the text column right so it clears the image that Draw paints
      /// at x 142; with the default box MessageLeft becomes 316, and 140 without a bitmap.
      /// </summary>
      public Bitmap Bitmap
      {
         get { return FBitmap; }
         set
         {
            FBitmap = value;
            if (FBitmap != null)
            {
               this.MessageLeft = FBounds.Left + 216;
            }
            else
            {
               this.MessageLeft = FBounds.Left + 40;
            }
               
         }  // end set Bitmap
      }  // end property Bitmap


      /// <summary>
      /// Top y of selection row aIndex, counted upward from the bottom: row 0 sits 25 above the
      /// bottom and each row is twice the normal selection font size high. With Bottom 416 and a
      /// 20-point font, row 0 is at 351 and row 1 at 311.
      /// </summary>
      internal int GetThisSelectionTop(int aIndex)
      {
         return (int)(FBounds.Bottom - 25 - (aIndex + 1) * (Program.FMainForm.lblSelectionNormal.Font.Size * 2));

      }  // end method GetThisSelectionTop

      #endregion


      #region Special Prompt Drawing

      /// <summary>
      /// One run of prompt text plus whether it is drawn in the extra prompt color.
      /// </summary>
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


      /// <summary>
      /// A prompt line as an ordered list of runs, drawn left to right.
      /// </summary>
      private class DisplayLine
      {
         internal List<LinePart> FLineParts = new List<LinePart>();

         public DisplayLine()
         {


         }  // end DisplayLine public constructor

      }  //  end class DisplayLine


      /// <summary>
      /// Parsed prompt lines, or null when the prompt has no \c marker.
      /// </summary>
      private List<DisplayLine> FDisplayLines;

      /// <summary>
      /// Splits the prompt into lines and each line into runs at every literal backslash-c pair,
      /// flipping the color at each marker. For example "Press \cOK\c now" yields "Press " plain,
      /// "OK" extra and " now" plain. Markers are dropped, empty runs are skipped, and the color
      /// starts plain again on every non-empty line.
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
            // A blank line still gets one part with null text so Draw advances a line height for
            // it; that part carries the color state left over from the line before.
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

                  // Skip both marker characters; a marker at the very end of a line leaves an
                  // empty tail, which is not added.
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
      /// Repaints the whole panel in layers: box, message, prompt, optional bitmap with separator,
      /// then the selection rows, so later layers draw over earlier ones.
      /// </summary>
      public override void Draw(Graphics aGraphics)
      {
         Brush b;
         // The rounded box is drawn through a device context, and the handle must be released
         // before any further Graphics calls, which fail while it is held.
         IntPtr h = aGraphics.GetHdc();
         tmdDrawingSupport.DrawFilledRoundRect(h, FBounds,
                                   Color.Black, Color.Black);
         aGraphics.ReleaseHdc(h);

         b = tmdDrawingSupport.GetBrushFromColor(this.MessageColor);
         // The message, and further down the bitmap and its separator, go to the shared off-screen
         // buffer graphics rather than aGraphics.
         DrawMessage(Program.FOffscreen.FBufferGraphics, b);
         tmdDrawingSupport.ReleaseBrush(ref b);
         b = tmdDrawingSupport.GetBrushFromColor(FPromptColor);
         if (null == FDisplayLines)
         {
            aGraphics.DrawString(FPrompt, FPromptFont, b,
                                 MessageLeft, FPromptTop);
         }
         else
         {
            Brush extraB = tmdDrawingSupport.GetBrushFromColor(FExtraPromptColor);
            // Measuring a space first gives a height for a prompt that starts with a blank line;
            // afterwards each run with text updates sz, and a null-text run reuses the previous
            // size.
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
                  // Runs are placed end to end by measured width, and each line moves top down by
                  // the height of its last measured run.
                  left += (int)sz.Width;

               }  // next line part

               top += (int)sz.Height;
            }  // next line

            
            tmdDrawingSupport.ReleaseBrush(ref extraB);
         }  // end if no multiple colors in prompt

         tmdDrawingSupport.ReleaseBrush(ref b);

         // With a bitmap, a dark grey vertical line at x 280 separates the image from the text
         // column.
         if (this.FBitmap != null)
         {
            Pen p = new Pen(Color.FromArgb(50, 50, 50));
            Program.FOffscreen.FBufferGraphics.DrawLine(p, 280, 100, 280, 375);
            p.Dispose();
            Program.FOffscreen.FBufferGraphics.DrawImage(FBitmap, 142, 112);
         }  // end if bitmap is valid

       {
         int selTop;
         // Clamped current index; the matching row takes its font and colors from
         // lblSelectionSelected, and every other row takes them from lblSelectionNormal.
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
                                                // Row text sits a third of the font size below the
                                                // row top, inside a row twice the font size high.
                                                int messTop = (int)(selTop + lblCurrent.Font.Size / 3);
                                                b = tmdDrawingSupport.GetBrushFromColor(lblCurrent.BackColor);

                                                // Row backgrounds start at x 280 and end at the
                                                // box's right edge: with the default box, 600 - 280
                                                // + 100 gives a width of 420, reaching x 700.
                                                int messageWidth = this.FBounds.Width - 280 + this.FBounds.Left;

                                                aGraphics.FillRectangle(b, new System.Drawing.Rectangle(280, selTop,
                                                                                   messageWidth, 
                                                                                   (int)lblCurrent.Font.Size * 2));

                                                tmdDrawingSupport.ReleaseBrush(ref b);
                                                b = tmdDrawingSupport.GetBrushFromColor(lblCurrent.ForeColor);

                                                // When IsAskDoNotShow is set, the last row is the
                                                // do-not-show check box: its text may be shrunk to
                                                // fit, and a small box is drawn at MessageLeft.
                                                if (FIsAskDoNotShow && i == FSelections.Count - 1)
                                                {
                                                   SizeF sz = aGraphics.MeasureString(Selections[i], lblCurrent.Font);
                                                   // Width left for the text once the gap from x 280 to
                                                   // MessageLeft is taken out of the row background.
                                                   float w = messageWidth - (MessageLeft - 280);

                                                   if (sz.Width > w)
                                                   {
                                                      // The shrunk font is computed once and cached in
                                                      // FDoNotShowAgainFont, so later draws reuse it even
                                                      // if the row font changes.
                                                      if (null == FDoNotShowAgainFont)
                                                      {
                                                         float s = tmdDrawingSupport.CalcNewSize(lblCurrent.Font.Size, sz.Width, w - 16);
                                                         FDoNotShowAgainFont = new Font(lblCurrent.Font.Name, s, lblCurrent.Font.Style);

                                                      }  // end if we haven't setup the font yet

                                                      aGraphics.DrawString(Selections[i], FDoNotShowAgainFont,
                                                                       b, MessageLeft, messTop);

                                                   }
                                                   else
                                                   {
                                                      aGraphics.DrawString(Selections[i], lblCurrent.Font,
                                                                           b, MessageLeft, messTop);
                                                   }  // end if the message will fit in the line


                                                   using (Pen p = new Pen(lblCurrent.ForeColor))
                                                   {
                                                      const int cDivideBy = 3;
                                                      // With an 18-point font, boxSize is 12, smallerTop
                                                      // is selTop + 12 and bottom is selTop + 24, so the
                                                      // two diagonals form an X exactly across the box.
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

                                                }
                                                else
                                                {
                                                   aGraphics.DrawString(Selections[i], lblCurrent.Font,
                                                                           b, MessageLeft, messTop);
                                                }  // end if this is the do not show response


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

       }  //  07

      }  //  end method Draw


      /// <summary>
      /// Handles a confirm press. On the do-not-show row it only flips the check and returns false,
      /// leaving the panel open; otherwise it reports CurrentIndex to the callback, runs
      /// DoButtonPress, which in the base clears Program.FUserMessage, and returns true.
      /// </summary>
      public bool Select(ref bool aIsChanging)
      {
         if (FIsAskDoNotShow && CurrentIndex == FSelections.Count - 1)
         {
            FIsDoNotShowAgain = !FIsDoNotShowAgain;
            return false;
         }  // end if "do not show <message type>"

         if (FOnUserSelect != null)
         {
            FOnUserSelect(this, this.CurrentIndex);
         }   //  end if FOnDelegate != null

         DoButtonPress();
         return true;

      }  //  end method Select


      /// <summary>
      /// Hook for other buttons; here it does nothing, so in this class only Select closes the
      /// panel.
      /// </summary>
      public virtual void OtherButtonPress(byte aButtons)
      {


      }  // end method OtherButtonPress

      #endregion


      #region More Instance Variables

      private string FPrompt;
      internal Font FPromptFont;
      /// <summary>
      /// Brush color for plain prompt text, set by the main constructor.
      /// </summary>
      internal Color FPromptColor;

      #endregion


      #region More Instance Members

      protected Bitmap FBitmap;
      internal bool FIsAskDoNotShow;
      internal bool FIsDoNotShowAgain;
      /// <summary>
      /// Smaller font for an over-wide do-not-show row, created on first need in Draw.
      /// </summary>
      internal Font FDoNotShowAgainFont;

      /// <summary>
      /// Turning this on appends the indented do-not-show text as the last selection, and turning
      /// it off removes the last selection, so that entry must still be last; setting the same
      /// value again changes nothing.
      /// </summary>
      public bool IsAskDoNotShow
      {
         get  { return FIsAskDoNotShow;   }
         set
         {
            if (FIsAskDoNotShow != value)
            {
               FIsAskDoNotShow = value;

               if (FIsAskDoNotShow)
               {
                  this.Selections.Add(string.Format("   {0}", tmdCommonText.DoNotShowAgainText));

               }
               else
               {
                  this.Selections.RemoveAt(this.Selections.Count - 1);


               }  // end if is set

            }

         }  // end set IsAskDoNotShow

      }  // end property IsAskDoNotShow


      public bool IsDoNotShowAgain
      {
         get  { return FIsDoNotShowAgain;   }
         set  { FIsDoNotShowAgain = value;  }

      }  // end property IsDoNotShowAgain


      #endregion


   }  //  end class UserMessageMain

   #region Class UserNotificationMain

   /// <summary>
   /// Same panel as UserMessageMain, differing only in how other buttons are handled.
   /// </summary>
   class UserNotificationMain : UserMessageMain
   {
      #region Constructors

      public UserNotificationMain(int aLeft, int aTop, int aWidth, int aHeight,
                                int aFontSize, string aMessage)
                                : base(aLeft, aTop, aWidth, aHeight, aFontSize, aMessage)
      {

      }  // end UserNotificationMain public constructor


      public UserNotificationMain(string aMessage, int aMessageFontSize,
                             string aPrompt, int aPromptFontSize)
                             : base(aMessage, aMessageFontSize, aPrompt, aPromptFontSize)
      {

      }  // end UserNotificationMain public constructor


      public UserNotificationMain(string aMessage, string aPrompt)
         : base(aMessage, aPrompt)
      {

      }  //  end UserNotificationMain public constructor
      
      #endregion


      #region Public Methods

      /// <summary>
      /// Any other button dismisses the notification the way a confirm does, but without calling
      /// OnUserSelect.
      /// </summary>
      public override void OtherButtonPress(byte aKeys)
      {
         this.DoButtonPress();


      }  // end method OtherButtonPress

      #endregion


   }  //  end class UserNotificationMain

   #endregion

}  //  end namespace TangoUI
