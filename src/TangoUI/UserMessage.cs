using System;
using System.Collections.Generic;
using System.Drawing;

namespace TangoUI
{
   /// <summary>
   /// Base message box: a bounded area with a headline string and font, plus a list of selections
   /// the user steps through with one current index.
   /// </summary>
   public class UserMessage
   {
      #region Instance Variables

      private Color FMessageColor = SystemColors.ControlLight;
      /// <summary>
      /// -1 means no selection yet; CurrentIndex clamps it, so readers see 0 until set.
      /// </summary>
      protected int FCurrentIndex = -1;

      #endregion

      #region Protected Variables

      protected internal Rectangle FBounds;
      protected internal string FMessage;
      protected internal Font FMessageFont;
      protected List<string> FSelections = new List<string>();

      #endregion

      #region Constructors

      public UserMessage(int aLeft, int aTop, int aWidth, int aHeight,
                           int aFontSize, string aMessage)
      {
         FBounds = new Rectangle(aLeft, aTop, aWidth, aHeight);
         // Font is owned here and released in the finalizer; DrawMessage may replace it.
         FMessageFont = new Font(Program.cFontNameMessageBoxNormal, aFontSize, FontStyle.Bold);
         FMessage = aMessage;

      }  // end UserMessage public constructor


      /// <summary>
      /// Default box is 600 by 360 at (100, 58) with a 50 point headline.
      /// </summary>
      public UserMessage(string aMessage) : this(100, 58, 600, 360, 50, aMessage)
      {

      }  // end UserMessage public constructor


      ~UserMessage()
      {
         if (FMessageFont != null)
         {
            FMessageFont.Dispose();
            FMessageFont = null;
            
         }  // end if font not null

      }  // end destructor UserMessage

      #endregion


      #region Public Fields

      public Color MessageColor
      {
         get  { return FMessageColor;   }
         set  { FMessageColor = value;  }

      }  // end Color MessageColor


      private int FMessageLeft;

      public int MessageLeft
      {
         get  { return FMessageLeft;   }
         set  { FMessageLeft = value;  }

      }  // end int MessageLeft


      private int FMessageTop;

      public int MessageTop
      {
         get  { return FMessageTop;   }
         set  { FMessageTop = value;  }

      }  // end int MessageTop


      /// <summary>
      /// Clamped to 0..Count-1 on read, so the raw field may be out of range. With an empty list
      /// this returns -1, because the first branch wins when FCurrentIndex is 0 or more.
      /// </summary>
      public int CurrentIndex
      {
         get
         {
            if (FCurrentIndex >= Selections.Count)
            {
               return Selections.Count - 1;
            }
            else if (FCurrentIndex < 0)
            {
               return 0;
            }
            else
            {
               return FCurrentIndex;
            }  // end if index greater than count

         }  // end get CurrentIndex
         set { FCurrentIndex = value; }

      }  // end property CurrentIndex


      internal bool FForceTextResize;
      public bool ForceTextResize
      {
         get  { return FForceTextResize;  }
         set  { FForceTextResize = value; }

      }  // end property ForceTextResize


      public List<string> Selections
      {
         get { return FSelections; }
         set { FSelections = value; }

      }  // end property Selections

      #endregion


      #region Standard Methods

      public virtual void DrawMessage(Graphics aGraphics, Brush aBrush)
      {
         // Resizes once, against the space right of MessageLeft and below MessageTop, less 20 and
         // 10 pixel margins, then clears the flag so later draws reuse the new font.
         if (FForceTextResize)
         {
            FMessageFont = tmdDrawingSupport.CreateFontForTextBounds(aGraphics,
                                    FMessageFont, FMessage,
                                    FBounds.Right - MessageLeft - 20, 
                                    FBounds.Bottom - MessageTop - 10);
            FForceTextResize = false;
         }  //   end if force text resize

         aGraphics.DrawString(FMessage, FMessageFont, aBrush,
                              MessageLeft, MessageTop);

      }  // end method DrawMessage


      public virtual void Draw(Graphics aGraphics)
      {
         // Only sets the headline position; subclasses do the actual painting.
         MessageTop = FBounds.Top + 64;

      }  // end method Draw


      #endregion


      #region Selections

      public virtual void DoButtonPress()
      {
         // Clearing the program's current message ends this box.
         Program.FUserMessage = null;

      }  //  end method DoButtonPress

      /// <summary>
      /// Moves toward index 0 and wraps to the last entry; with fewer than two selections, stepping
      /// acts as a press and closes the box.
      /// </summary>
      public void Next()
      {
         if (FSelections.Count < 2)
         {
            DoButtonPress();
         }
         else
         {
            // Starts from the clamped value so an unset -1 index begins from 0.
            FCurrentIndex = CurrentIndex - 1;
            if (FCurrentIndex < 0)
            {
               FCurrentIndex = FSelections.Count - 1;
            }  // end above bounds

         }  // end if only one selection

      }  // end method Next


      /// <summary>
      /// Mirror of Next: moves toward the end and wraps to 0.
      /// </summary>
      public void Previous()
      {
         if (FSelections.Count < 2)
         {
            DoButtonPress();
         }
         else
         {
            FCurrentIndex = CurrentIndex + 1;
            if (FCurrentIndex >= FSelections.Count)
            {
               FCurrentIndex = 0;
            }  // end above bounds

         }  // end if only one selection

      }  // end method Previous

      #endregion


   }  //  end class UserMessage

}  //  end namespace TangoUI
