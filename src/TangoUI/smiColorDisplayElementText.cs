using System;
using System.Drawing;

namespace TangoUI
{
    /// <summary>
    /// This is a smiColorDisplayElement which is used to draw colored text on the screen
    /// </summary>
    public class smiColorDisplayElementText: smiColorDisplayElement
    {
        /// <summary>
        /// Brush used to draw the text
        /// </summary>
        private Brush FBrush;
        /// <summary>
        /// Holds the text to draw
        /// </summary>
        private string FText;
        /// <summary>
        /// Holds the font used to draw the text
        /// </summary>
        private Font FFont;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aX">The X position of the element on the view</param>
        /// <param name="aY">The Y position of the element on the view</param>
        /// <param name="aColor">The color to use when drawing</param>
        /// <param name="aFont">The font used to draw</param>
        /// <param name="aText">The text to draw</param>
        public smiColorDisplayElementText(Int32 aX, Int32 aY, Color aColor, Font aFont, string aText)
            : base(aX, aY, aColor)
        {
            FFont = aFont;
            FText = aText;
            // The brush is made from the colour once, so a later change to the base colour does
            // not change the text colour.
            FBrush = new SolidBrush(aColor);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aX">The X position of the element on the view</param>
        /// <param name="aY">The Y position of the element on the view</param>
        /// <param name="aBrush">The brush to use to draw</param>
        /// <param name="aFont">The font used to draw</param>
        /// <param name="aText">The text to draw</param>
        public smiColorDisplayElementText(Int32 aX, Int32 aY, Brush aBrush, Font aFont, string aText)
            : base(aX, aY, Color.Black)
        {
            // The base colour is set to black here and is not used for drawing, because the
            // supplied brush alone decides the text colour.
            FFont = aFont;
            FText = aText;
            // The brush is stored as given and not copied, so any change the caller makes to it
            // shows on the next draw.
            FBrush = aBrush;
        }
        /// <summary>
        /// Gets or sets the Font used to draw the text
        /// </summary>
        public Font Font
        {
            get { return FFont; }
            set { FFont = value; }
        }
        /// <summary>
        /// Gets or sets the text to draw
        /// </summary>
        public string Text
        {
            get { return FText; }
            set { FText = value; }
        }
        /// <summary>
        /// Gets or sets the brush to draw with
        /// </summary>
        public Brush Brush
        {
            get { return FBrush; }
            set { FBrush = value; }
        }
        /// <summary>
        /// Draws itself on the supplied graphics object
        /// </summary>
        /// <param name="aGraphics"></param>
        public override void Draw(Graphics aGraphics)
        {
            // The text is drawn with its top-left corner at DrawX and DrawY, using whatever font,
            // brush and text are set at that moment.
            aGraphics.DrawString(FText, FFont, FBrush, (float)DrawX, (float)DrawY);
        }
    }
}
