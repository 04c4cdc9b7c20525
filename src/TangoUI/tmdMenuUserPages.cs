using System.Drawing;
using System.IO;
using TangoUI.Display;

namespace TangoUI
{
    /// <summary>
    /// A page of a user display page
    /// </summary>
    public class tmdMenuUserPage
    {
        private string FTitle;

        public tmdMenuUserPage(string aTitle)
        {
            FTitle = aTitle;
        }

        /// <summary>
        /// Page title is the filename.
        /// </summary>
        public string Title
        {
            get
            {
                return FTitle;
            }
            set
            {
                FTitle = value;
            }
        }
    }

    public class tmdMenuUserDisplay : tmdMenuBase
    {
        private Brush FHeaderBackBrush;
        private Brush FHeaderForeBrush;

        private tmdUserPages FPages;

        private string FDirectory;
        /// <summary>
        /// Pages are drawn in an 800 by 480 area whose top is moved below the header in the
        /// constructor.
        /// </summary>
        Rectangle FUserBounds = new Rectangle(0, 0, 800, 480);
        Rectangle FHeaderRectangle = Rectangle.Empty;

        /// <summary>
        /// Constructor for a display with the user's display page.
        /// </summary>
        /// <param name="aHeaderBounds">The area dedicated to showing the Header text.</param>
        /// <param name="aBackColor">The background color of the Header area.</param>
        /// <param name="aForeColor">The text color of the Header area.</param>
        public tmdMenuUserDisplay(string aText, Rectangle aHeaderBounds, Color aBackColor, Color aForeColor)
            : base(aText)
        {
            IsDisplayMainMenu = false;
            IsDisplaySubMenu = false;
            IsDisplaySubMenuValues = false;

            FPages = new tmdUserPages(aText);

            DoDrawSelf = new DrawSelfDelegate(DrawSelf); // Let this menu handle all drawing.

            FHeaderBackBrush = tmdDrawingSupport.GetBrushFromColor(aBackColor);
            FHeaderForeBrush = tmdDrawingSupport.GetBrushFromColor(aForeColor);

            FHeaderRectangle = aHeaderBounds;
            // Starts one pixel below the header so page content never covers it.
            FUserBounds.Y = FHeaderRectangle.Bottom+1;
        }

        /// <summary>
        /// Shows the fonts in the current collection.
        /// </summary>
        private void ShowPageFonts(tmdUserPage aPage)
        {
            if (aPage == null) return;
            smiDisplayPage lPage = aPage.DisplayPage;
            if (lPage == null) return;
            // Replaces the page's elements with a sample line for each font, so the page's parsed
            // content is lost.
            lPage.ClearElements();
            Font lFont;
            SizeF lSize;
            string lText;
            int lCurX = 10; // Always start on the left.
            int lCurY = 10; // Start at first line on the screen.
            int lBrushIndex;
            Graphics lGraphics = Program.FMenuForm.CreateGraphics(); // Used to measure text.
            try
            {
                int i;
                for (i = 0; i < lPage.Fonts.Count; i++)
                {
                    lFont = lPage.Fonts[i];
                    if (lFont != null)
                    {
                        // Brushes are reused in turn when there are more fonts than brushes; zero
                        // brushes would divide by zero.
                        lBrushIndex = i % lPage.Brushes.Count;
                        lText = string.Format("Font: {0} {1}, {2}, {3}   Brush:{4}", i, lFont.Name, lFont.Size, lFont.Style, lBrushIndex);
                        lSize = lGraphics.MeasureString(lText, lFont);
                        lPage.Add(new smiColorDisplayElementText(lCurX, lCurY, lPage.Brushes[lBrushIndex], lFont, lText));
                        // Line spacing is 1.25 times the measured text height, e.g. 16 px text
                        // advances 20 px.
                        lCurY += (int)(lSize.Height * 1.25);
                    }
                }

                // Brushes beyond the font count are shown with the first font so every brush gets
                // a sample.
                for (i = lPage.Fonts.Count; i < lPage.Brushes.Count; i++)
                {
                    lFont = lPage.Fonts[0];
                    if (lFont != null)
                    {
                        lBrushIndex = i;
                        lText = string.Format("Font: {0}   Brush:{1}", lFont.Name, lBrushIndex);
                        lSize = lGraphics.MeasureString(lText, lFont);
                        lPage.Add(new smiColorDisplayElementText(lCurX, lCurY, lPage.Brushes[lBrushIndex], lFont, lText));
                        lCurY += (int)(lSize.Height * 1.25);
                    }
                }
            }
            finally
            {
                if (lGraphics != null) lGraphics.Dispose();
            }
        }

        public override void Select()
        {
            // Key 4 held while selecting shows the fonts instead of leaving the menu.
            if (Program.IsKeyPressed(4)) // Display available fonts.
            {
                if (FPages == null) return;
                tmdUserPage lPage = FPages.Pages[CurrentIndex]; // Work in page.
                if (lPage == null) return;
                ShowPageFonts(lPage);
                return;
            }
            // Key 16 clears every parsed page so each one is parsed again when next drawn.
            if (Program.IsKeyPressed(16)) // Parse all pages on demand.
            {   // Contrived to make parse time for all pages instead of when a person selects a page.
                if (FPages == null) return;
                for (int i = 0; i < FPages.Pages.Count; i++)
                    FPages.Pages[i].DisplayPage = null;
                return;
            }
            // With neither key held, select leaves the display.
            Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
        }

        /// <summary>
        /// Get/Set root notes directory name- no leading nor trailing directory slashes, just the names.
        /// </summary>
        public string Directory
        {
            get
            {
                return FDirectory;
            }
            set
            {
                FDirectory = value;
            }
        }

        public tmdUserPages PageCollection
        {
            get
            {
                return FPages;
            }
            set
            {
                FPages = value;
            }
        }

        /// <summary>
        /// The area used for drawing the user pages.
        /// </summary>
        public Rectangle UserBounds
        {
            get
            {
                return FUserBounds;
            }
        }
        
        /// <summary>
        /// The number of notes to display.
        /// </summary>
        /// <returns></returns>
        public override int Count()
        {
            if (FPages == null) return 0;
            return FPages.Count;
        }
        
        private void DrawSelf(Graphics aGraphics, tmdMenuBase aMenu)
        {
            aGraphics.FillRectangle(FHeaderBackBrush, FHeaderRectangle);
            tmdDrawingSupport.DrawLabel(Program.FMenuForm.lblUserDisplayPressMenuToExit);
            string lCaption;
            if (0 < FPages.Count)
            {
                // The long header format is used only if it fits left of the exit instruction,
                // plus two spaces; otherwise the short "(n/m)" form.
                lCaption = string.Format(tmdCommonText.UserPageHeaderPageOfPageFormat, Text, CurrentIndex + 1, FPages.Count);
			    SizeF lSize = aGraphics.MeasureString(lCaption, Program.FMenuForm.lblUserDisplayPressMenuToExit.Font);
			    SizeF lSizeInstruct = aGraphics.MeasureString(Program.FMenuForm.lblUserDisplayPressMenuToExit.Text + "  ", Program.FMenuForm.lblUserDisplayPressMenuToExit.Font);
    			
			    if (lSize.Width > Program.FMenuForm.lblUserDisplayPressMenuToExit.Right - lSizeInstruct.Width)
				    lCaption = string.Format("{0} ({1}/{2})", Text, CurrentIndex + 1, FPages.Count);
            }
            else lCaption = string.Format(tmdCommonText.UserPageHeaderNoPagesFormat, Text, CurrentIndex, FPages.Count);
            aGraphics.DrawString(lCaption, Program.FMenuForm.lblUserDisplayPressMenuToExit.Font, FHeaderForeBrush, 10, Program.FMenuForm.lblUserDisplayPressMenuToExit.Top);
            // FPages is used unchecked above, so this null test does not protect the earlier
            // lines.
            if (FPages != null && 0 < FPages.Pages.Count)
            {
                // Pages are parsed on first view and cached on the page, so parsing happens only
                // once per page until it is cleared.
                if (FPages.Pages[CurrentIndex].DisplayPage == null)
                {   // Needs to parse for this before drawing.
                    tmdMenuUserDisplay lUserDisplayMenu = aMenu as tmdMenuUserDisplay;
                    if (lUserDisplayMenu != null) // Sanity check.
                    {  // Parse and build a display element for each visible page.
                        string lFullUserPage = string.Empty;
                        // Check for language dependent directory first.
                        string lFileName = FPages.Pages[CurrentIndex].Title + ".Pge";
                        string lDirectory =  lUserDisplayMenu.Directory;
                        string lPagesRoot = Path.Combine(tmdUpdate.cDirectoryNameFlashElsaFen, lDirectory);

                        // Check a custom language subdirectory first.
                        string lLanguageSubdirectory = Path.Combine(lPagesRoot, Program.CultureName);
                        // A copy in the folder for the current culture takes precedence over the
                        // one in the pages root.
                        if (System.IO.Directory.Exists(lLanguageSubdirectory))
                        {
                            string lLanguageFilePath = Path.Combine(lLanguageSubdirectory, lFileName);
                            if (File.Exists(lLanguageFilePath))
                                lFullUserPage = lLanguageFilePath; // We have a selections page.
                        }
                        // With no language copy, the root path is used even if that file is also
                        // missing; the existence check below handles that.
                        if (string.IsNullOrEmpty(lFullUserPage)) // Lets try the default root.
                            lFullUserPage = Path.Combine(lPagesRoot, lFileName);
                        
                        // A missing file leaves DisplayPage null, so only the header is drawn and
                        // parsing is tried again on the next draw.
                        if (File.Exists(lFullUserPage))
                        {
                            Brush lTextBrush = new SolidBrush(Color.Black);
                            FPages.Pages[CurrentIndex].DisplayPage = smiDisplayFileParser.ParseFile(lFullUserPage, lTextBrush, lUserDisplayMenu.UserBounds); // Parse this page for drawing.
                        }
                    }
                }

                if (FPages.Pages[CurrentIndex].DisplayPage != null)
                    PageCollection.Pages[CurrentIndex].DisplayPage.Draw(aGraphics);
            }
        }
    }
}
