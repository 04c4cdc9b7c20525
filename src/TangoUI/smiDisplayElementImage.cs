using System;
using System.Drawing;

namespace TangoUI
{
    /// <summary>
    /// This is a smiDisplayElement which is used to draw a picture on the screen
    /// </summary>
    public class smiDisplayElementImage: smiDisplayElement
    {
        internal Image FImage;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aX">The X position of the element on the view</param>
        /// <param name="aY">The Y position of the element on the view</param>
        /// <param name="aImage">The picture to display</param>
        public smiDisplayElementImage(Int32 aX, Int32 aY, Image aImage)
            : base(aX, aY)
        {
            // The image is kept by reference, so the caller must keep it alive for as long as this
            // element is drawn.
            FImage = aImage;
        }
        /// <summary>
        /// Gets or sets the image to draw
        /// </summary>
        public Image Image
        {
            get { return FImage; }
            set { FImage = value; }
        }
        /// <summary>
        /// Draws itself on the supplied graphics object
        /// </summary>
        /// <param name="aGraphics"></param>
        public override void Draw(Graphics aGraphics)
        {
            // The image is drawn at DrawX and DrawY at its own size, with no scaling.
            aGraphics.DrawImage(FImage, this.DrawX, this.DrawY);
        }
    }
}
