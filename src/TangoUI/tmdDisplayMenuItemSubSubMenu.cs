using System;
using System.Drawing;
using System.Windows.Forms;

namespace TangoUI
{
    /// <summary>
    /// A menu item that shows a submenu with values.
    /// </summary>
    public class tmdDisplayMenuItemSubSubMenu : tmdSubMenu
    {
        DateTime FDateTime = DateTime.Now;

        public tmdDisplayMenuItemSubSubMenu(string aText)
            : base(aText)
        {
            IsDisplaySubMenu = false;
            IsDisplaySubMenuValues = true;
            // Drawing always includes the submenu values, whatever IsDisplaySubMenu says.
            DoDrawSelf = new DrawSelfDelegate(Draw); // Let this menu handle all drawing.
        }

        /// <summary>
        /// A delegate for drawing.
        /// </summary>
        /// <param name="aGraphics">Graphic to draw with</param>
        /// <param name="aMenu">The menu to draw</param>
        private void Draw(Graphics aGraphics, tmdMenuBase aMenu)
        {
            Program.FMenuForm.DrawSubMenu(aGraphics, this, true, IsDisplaySubMenuValues);
        }
    }
    
    public class tmdSubMenuShowFixedTable : tmdSubMenu
    {
        DrawMenuShowFixedTableEntriesDelegate FShowFixedTable;

        public tmdSubMenuShowFixedTable(string aText, DrawMenuShowFixedTableEntriesDelegate aShowFixedTable)
            : base(aText)
        {
            IsDisplayMainMenu = true;
            IsDisplaySubMenu = false;
            IsDisplaySubMenuValues = false;
            FShowFixedTable = aShowFixedTable;
            DoDrawSelf = new DrawSelfDelegate(DrawSelf); // Let this menu handle all drawing.
            DoDrawAsSubMenu = new DrawSubMenuDelegate(DrawAsSubMenu);
        }

        private void Draw(Graphics aGraphics, tmdMenuBase aMenu, bool aIsFocused)
        {
            // The table sits to the right of the main menu panel; the height of 100 is replaced
            // below once the header top and footer are known.
            Rectangle lTableBounds = new Rectangle(Program.FMenuForm.pnlMainMenu.Right + 1, 0, Program.FMenuForm.Width - (Program.FMenuForm.pnlMainMenu.Right + 1), 100);
            // The layout is sized for the items plus 8 extra rows, so the table area stays the
            // same however few items there are.
            Program.FMenuForm.CalculateMenuTop(Items.Count + 8); // Will always present a big fixed menu page.
            int lHeaderTop = Program.FMenuForm.MenuTop;
            // MenuTop is moved down past 8 rows so the submenu items are drawn under the table
            // instead of over it.
            Program.FMenuForm.MenuTop = Program.FMenuForm.GetMenuItemTop(8); // We're always going to show 8 entries in the sub menu.
            int lFooterBottom = Program.FMenuForm.MenuTop - 1;
            lTableBounds.Y = lHeaderTop;
            // The table fills the gap between the original menu top and the row above the moved
            // menu top.
            lTableBounds.Height = lFooterBottom - lHeaderTop;
            // The start index is the history count minus 6, so the table shows the newest entries;
            // with fewer than 6 entries it is negative.
            if (FShowFixedTable != null) FShowFixedTable(aGraphics, lTableBounds, Program.FBpHistory.Count - 6);
            Program.FMenuForm.DrawSubMenu(aGraphics, this, aIsFocused, false);
        }

        /// <summary>
        /// A delegate for drawing.
        /// </summary>
        /// <param name="aGraphics">Graphic to draw with</param>
        /// <param name="aMenu">The menu to draw</param>
        private void DrawSelf(Graphics aGraphics, tmdMenuBase aMenu)
        {
            Draw(aGraphics, aMenu, true);
        }

        /// <summary>
        /// A delegate for drawing submenu items.
        /// </summary>
        /// <param name="aGraphics">Graphic to draw with</param>
        /// <param name="aMenu">The menu to draw</param>
        private void DrawAsSubMenu(Graphics aGraphics, tmdMenuBase aMenu)
        {
            Draw(aGraphics, aMenu, false);
        }
    }

    /// <summary>
    /// A menu item showing the BP history table page by page.
    /// </summary>
    public class tmdDisplayMenuItemTable : tmdSubMenu
    {
        /// <summary>
        /// Entries per page. Paging moves by cPageSize-1, so one row from the previous page stays
        /// visible.
        /// </summary>
        private const int cPageSize = 12;

        public MethodInvoker FOnCancelLoad;
        
        public tmdDisplayMenuItemTable(string aText, MethodInvoker aOnCancelLoad)
            : base(aText)
        {
            IsDisplayMainMenu = false;
            IsDisplaySubMenu = false;
            IsDisplaySubMenuValues = false;
            DoDrawSelf = new DrawSelfDelegate(Draw); // Let this menu handle all drawing.
            FOnCancelLoad = aOnCancelLoad;
        }

        /// <summary>
        /// A delegate for drawing.
        /// </summary>
        /// <param name="aGraphics">Graphic to draw with</param>
        /// <param name="aMenu">The menu to draw</param>
        private void Draw(Graphics aGraphics, tmdMenuBase aMenu)
        {
            // Nothing is drawn while a cancel is pending or before the history has finished
            // loading.
            if (Program.WantCancelBpHistoryLoad) return;
            if (!Program.FIsBpHistoryLoaded) return;

            Rectangle lMainPnlRect = new Rectangle(0, 0, Program.FMenuForm.Width - 1, Program.FMenuForm.Height);
            // Same measurement scheme as the fixed table: sized for a full page, then MenuTop
            // moved down 13 rows to mark the table's lower edge.
            Program.FMenuForm.CalculateMenuTop(cPageSize); // Will always present a big fixed menu page.
            int lMenuTop = Program.FMenuForm.MenuTop; // Remember for later.
            Program.FMenuForm.MenuTop = Program.FMenuForm.GetMenuItemTop(13); // We're always going to show 13 entries in the sub menu.
            int lMenuBottom = Program.FMenuForm.MenuTop - 1; // Remember for later.
            lMainPnlRect.Y = lMenuTop;
            lMainPnlRect.Height = lMenuBottom - lMenuTop;
            Program.FMenuForm.DrawMenuBpTableEntries(aGraphics, lMainPnlRect, CurrentIndex);
        }

        public override int Count()
        {
            // The row count comes from the global history, not from Items.
            return Program.FBpHistory.Count;
        }

        /// <summary>
        /// Use 11 from current position
        /// </summary>
        public override void Next()
        {
            // Moves 11 rows, e.g. index 0 becomes 11.
            FCurrentIndex = CurrentIndex + (cPageSize -1); // Scroll one page.
            // Capped at Count-6, and never below 0.
            if (FCurrentIndex >= Count()-6) FCurrentIndex = Count() - 6; // Bound it.
            if (FCurrentIndex < 0) FCurrentIndex = 0; // Bound it.
        }
        
        /// <summary>
        /// Use 11 from current position
        /// </summary>
        public override void Previous()
        {
            FCurrentIndex = CurrentIndex - (cPageSize - 1); // Scroll one page.
            if (FCurrentIndex < 0) FCurrentIndex = 0; // Bound it.
        }

        public override void Select()
        {
            // Leaving the table also cancels a history load still in progress.
            if (FOnCancelLoad != null) FOnCancelLoad(); // Cancel a load in process.
            Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu(); // Discard menu.
        }

        /// <summary>
        /// Start at the end of the table.
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            int lCount = Count();
            // Opens on the newest page, e.g. 30 entries start at index 18; with 12 or fewer it
            // starts at 0.
            if (lCount > tmdDisplayMenuItemTable.cPageSize)
                CurrentIndex = Count() - cPageSize; // Start at last page.
            else CurrentIndex = 0; // Only one page, start at the top.
        }
    }
}
