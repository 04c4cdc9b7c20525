namespace TangoUI
{
    /// <summary>
    /// A simple sub menu item.
    /// </summary>
    class tmdSubMenuItem : tmdMenuBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public tmdSubMenuItem(string aText)
            : base(aText)
        {
            IsDisplayMainMenu = true;
            IsDisplaySubMenu = true;
            IsDisplaySubMenuValues = false;
        }

        /// <summary>
        /// Full paramter constructor.
        /// </summary>
        /// <param name="aText">Text to display</param>
        /// <param name="aIsDisplayMainMenu">Do display when displaying main menu</param>
        /// <param name="aIsDisplaySubMenu">Do display when in sub menu</param>
        /// <param name="aIsDisplaySubMenuValues">Do display submenu values when in submenu</param>
        public tmdSubMenuItem(string aText, bool aIsDisplayMainMenu, bool aIsDisplaySubMenu, bool aIsDisplaySubMenuValues)
            : base(aText)
        {
            IsDisplayMainMenu = aIsDisplayMainMenu;
            IsDisplaySubMenu = aIsDisplaySubMenu;
            IsDisplaySubMenuValues = aIsDisplaySubMenuValues;
        }

        /// <summary>
        /// Moves to the selected child item when the index is in range; with an out-of-range index
        /// and children present, nothing happens.
        /// </summary>
        public override void Select()
        {
            // If we have sub menu items, attempt to switch to the next one.  If this is the exit item, leave the menu.
            if (Count() > 0 && FCurrentIndex >= 0 && FCurrentIndex < Count())
                Program.FMenuForm.CurrentMenu = Items[CurrentIndex];
            else
            {
                // An item with no children behaves as an exit and returns to the previous menu.
                if (Count() == 0)
                    Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu(); // This is an exit, pop to main menu.
            }
        }
    }
}
