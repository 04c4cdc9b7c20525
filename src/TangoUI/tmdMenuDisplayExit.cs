using System.Drawing;
using System.Windows.Forms;

namespace TangoUI
{
    /// <summary>
    ///  This menu will exit from the currently displayed menu.
    /// </summary>
    public class tmdMenuDisplayExit : tmdMenuBase
    {        
        /// <summary>
        /// Text to display on menu.
        /// </summary>
        private static string FExitText = "Exit";
        /// <summary>
        /// Static, so changing it alters the text of every exit menu constructed afterwards; menus
        /// already built keep the text they were given.
        /// </summary>
        public static string ExitText
        {
            get
            {
                return FExitText;
            }
            set
            {
                FExitText = value;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public tmdMenuDisplayExit()
            :
            base(FExitText)
        {
            IsDisplayMainMenu = true; // Should always be displayed.
            IsDisplaySubMenu = false;
            IsDisplaySubMenuValues = false;
        }

        /// <summary>
        /// Do nothing: entering this item already leaves the menu.
        /// </summary>
        public override void Select()
        {
        }

        /// <summary>
        /// Leave the current menu.
        /// </summary>
        public override void Enter()
        {
            // The top of the stack is this exit item itself, so it is dropped first; the second
            // pop returns the menu that was open before the one being left.
            Program.FMenuForm.PopMenu(); // Discard the exit menu.
            Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
        }
    }

    /// <summary>
    /// Exit item for the top-level menu: entering it ends all menus instead of popping back one
    /// level.
    /// </summary>
    public class tmdMainMenuExit : tmdMenuDisplayExit
    {
        public tmdMainMenuExit()
        {
            IsDisplayMainMenu = true; // Should always be displayed.
            IsDisplaySubMenu = false;
            IsDisplaySubMenuValues = false;
        }

        /// <summary>
        /// Do nothing.
        /// </summary>
        public override void Select()
        {
        }

        /// <summary>
        /// Leave all menus exit program.
        /// </summary>
        public override void Enter()
        {
            // No stack popping here; the whole menu session is ended.
            Program.EndMenus();
        }
    }

    /// <summary>
    /// Display "Exit" and no other selections.
    /// </summary>
    public class tmdMenuDisplayExitQuestion : tmdMenuDisplayExit
    {
        /// <summary>
        /// May be null, in which case nothing is drawn and Count returns zero.
        /// </summary>
        private UserMessageMenu FUserMessage;
        public DoUserMessageSelectDelegate OnUserMessageSelect;

        /// <summary>
        /// Construct a menu to ask "Exit" with Cancel or No.
        /// </summary>
        /// <param name="aUserMessage">The user message</param>
        public tmdMenuDisplayExitQuestion(UserMessageMenu aUserMessage)
        {
            IsDisplayMainMenu = true; // Should always be displayed.
            IsDisplaySubMenu = false;
            IsDisplaySubMenuValues = false;

            FUserMessage = aUserMessage;

            // The exit question draws the user message's selections rather than the standard menu
            // list.
            DoDrawSelf = new DrawSelfDelegate(DrawSelf); // Let this menu handle all drawing.
        }

        /// <summary>
        /// Draw this menu.
        /// </summary>
        /// <param name="aGraphics">Draw to</param>
        /// <param name="aMenu">The menu containing the drawing.</param>
        private void DrawSelf(Graphics aGraphics, tmdMenuBase aMenu)
        {
            if (FUserMessage == null) return;
            FUserMessage.Draw(aGraphics, CurrentIndex);
        }

        /// <summary>
        /// Clear the 2 menus we've popped up.
        /// </summary>
        public override void Select()
        {
            // Two pops are needed because both the exit question and the options menu that opened
            // it are on the stack; the select callback runs only after both are gone.
            Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();  // Discard the exit menu.
            Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();  // Discard the options menu.
            if (OnUserMessageSelect != null) OnUserMessageSelect(FUserMessage);
        }

        /// <summary>
        /// The number of selections.
        /// </summary>
        /// <returns>Number of selections on underlying message.</returns>
        public override int Count()
        {
            if (FUserMessage == null) return 0;
            return FUserMessage.Selections.Count;
        }

        /// <summary>
        /// Don't leave the menu people.
        /// </summary>
        public override void Enter()
        {
        }
    }
}
