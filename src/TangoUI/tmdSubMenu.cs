using System;

namespace TangoUI
{
    /// <summary>
    /// A simple menu item for the sub menu.
    /// </summary>
    public class tmdSubMenu : tmdMenuList
    {
        /// <summary>
        /// Null means the item has no special submenu drawing.
        /// </summary>
        private DrawSubMenuDelegate FDoDrawAsSubMenu = null;
        /// <summary>
        /// A drawing delegate for drawing the values in a submenu.
        /// </summary>
        public DrawSubMenuDelegate DoDrawAsSubMenu
        {
            get
            {
                return FDoDrawAsSubMenu;
            }
            set
            {
                FDoDrawAsSubMenu = value;
            }
        }

        /// <summary>
        /// A custom exit menu when this menu is entered.  If null a default will be used.
        /// </summary>
        public tmdMenuDisplayExit CustomExitMenu = null;

        /// <summary>
        /// Default constructor for a list of submenu items.
        /// </summary>
        /// <param name="aText">Text to display</param>
        public tmdSubMenu(string aText)
            : base(aText)
        {
            IsDisplayMainMenu = true;
            IsDisplaySubMenu = true;
            IsDisplaySubMenuValues = true;
        }

        /// <summary>
        /// Constructor with all options sections.
        /// </summary>
        /// <param name="aText">Text to display</param>
        /// <param name="aIsDisplayMainMenu">Do display when displaying main menu</param>
        /// <param name="aIsDisplaySubMenu">Do display when in sub menu</param>
        /// <param name="aIsDisplaySubMenuValues">Do display submenu values when in submenu</param>
        public tmdSubMenu(string aText, bool aIsDisplayMainMenu, bool aIsDisplaySubMenu, bool aIsDisplaySubMenuValues)
            : base(aText)
        {
            IsDisplayMainMenu = aIsDisplayMainMenu;
            IsDisplaySubMenu = aIsDisplaySubMenu;
            IsDisplaySubMenuValues = aIsDisplaySubMenuValues;
        }

        /// <summary>
        /// Add the exit menu (custom or default) on entering.
        /// </summary>
        public override void Enter()
        {
            // An exit item is appended on every entry and removed again in Exit, so the list holds
            // at most one exit while the menu is open.
            base.Enter();
            if (CustomExitMenu == null)
                Items.Add(new tmdMenuDisplayExit());
            else
                Items.Add(CustomExitMenu);
            // With no valid prior position the cursor starts on the exit item, which is the last
            // entry.
            if (FCurrentIndex < 0 || FCurrentIndex >= Count())
                FCurrentIndex = Count() - 1;
        }

        /// <summary>
        /// Remove an exit menu if it exists.
        /// </summary>
        public void RemoveExit()
        {
            // Guards the Items.Count-1 index below from going negative on an empty list.
            if (0 >= Items.Count) return;
            if (CustomExitMenu == null)
            {
                // Remove all trailing exit menus.
                for (int i= Items.Count-1; i >= 0; i--)
                {
                    // Stops at the first non-exit item so exit entries placed earlier in the list
                    // are kept.
                    if (Items[i] is tmdMenuDisplayExit)
                        Items.RemoveAt(i);
                    else break;
                }
            }
            else if (CustomExitMenu.Equals(Items[Items.Count-1])) Items.RemoveAt(Items.Count-1);
        }

        /// <summary>
        /// Do exit.
        /// </summary>
        /// <param name="aNextMenu">Next menu to process.</param>
        public override void Exit(tmdMenuBase aNextMenu)
        {
            // Removing the exit before leaving keeps repeated Enter calls from stacking extra exit
            // items.
            RemoveExit();
            base.Exit(aNextMenu);
        }
    }
}
