using System.Drawing;

namespace TangoUI
{
    /// <summary>
    /// A menu item containing a list of notes text files
    /// </summary>
    public class tmdMenuListNotes : tmdMenuList
    {
        /// <summary>
        /// Constructor for a generic list of notes.
        /// </summary>
        /// <param name="aText">Menu text</param>
        public tmdMenuListNotes(string aText)
            : base(aText)
        {
            // The notes list is drawn entirely by the form's notes drawing, not the standard
            // submenu layout.
            IsDisplaySubMenu = false;
            IsDisplaySubMenuValues = false;
            DoDrawSelf = new DrawSelfDelegate(Draw); // Let this menu handle all drawing.
        }

        /// <summary>
        /// A delegate for drawing.
        /// </summary>
        /// <param name="aGraphics">Graphic to draw with</param>
        /// <param name="aMenu">The menu to draw</param>
        private void Draw(Graphics aGraphics, tmdMenuBase aMenu)
        {
            Program.FMenuForm.DrawNotesMenu(aGraphics, this, true);
        }
    }

    /// <summary>
    /// A menu item containing a list of notes text files
    /// </summary>
    public class tmdMenuListNotesUserPages : tmdMenuListNotes
    {
        private Rectangle FHeaderBounds;
        private Color FHeaderBackColor;
        private Color FHeaderForeColor;

        /// <summary>
        /// Given relative to the flash directory, as bare names with no leading or trailing
        /// slashes.
        /// </summary>
        private string FDirectory;
        /// <summary>
        /// Empty until a version is assigned, so it is never null unless set to null.
        /// </summary>
        private string FVersion = string.Empty;

        /// <summary>
        /// Constructor for a generic list of notes directory.
        /// </summary>
        /// <param name="aText">Menu text</param>
        ///<param name="aDirectory">Root notes directory relative to flash directory.</param>
        public tmdMenuListNotesUserPages(string aText, string aDirectory, Rectangle aHeaderBounds, Color aHeaderBackColor, Color aHeaderForeColor)
            : base(aText)
        {
            FDirectory = aDirectory;
            FHeaderBounds = aHeaderBounds;
            FHeaderBackColor = aHeaderBackColor;
            FHeaderForeColor = aHeaderForeColor;
        }

        /// <summary>
        /// Get root notes directory name- no leading nor trailing directory slashes, just the names.
        /// </summary>
        public string Directory
        {
            get
            {
                return FDirectory;
            }
        }

        /// <summary>
        /// The area on the display for the menu name.
        /// </summary>
        public Rectangle HeaderBounds
        {
            get
            {
                return FHeaderBounds;
            }
        }

        /// <summary>
        /// The background color for the display area header.
        /// </summary>
        public Color HeaderBackColor
        {
            get
            {
                return FHeaderBackColor;
            }
        }

        /// <summary>
        /// The fore color for the display area header.
        /// </summary>
        public Color HeaderForeColor
        {
            get
            {
                return FHeaderForeColor;
            }
        }
        /// <summary>
        /// The current version of the display pages selected if any.
        /// </summary>
        public string Version
        {
            get
            {
                return FVersion;
            }
            set
            {
                FVersion = value;
            }
        }
    }
}
