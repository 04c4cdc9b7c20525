/*
 * Defines drawable elements that keep coordinates as offsets from the origin of a shared Bounds
 * rectangle and add that origin only when computing where to draw. The base class holds the
 * offsets and Bounds, a colored subclass adds a Color, and the line element keeps a Pen and an end
 * point and draws through Graphics.DrawLine.
 */
using System.Drawing;

namespace TangoUI
{
    public abstract class smiDisplayElement
    {
        /// <summary>
        /// Until Bounds is assigned it is the default empty Rectangle, so drawing positions equal
        /// the raw offsets.
        /// </summary>
        private Rectangle FBounds;
        private int FY;
        private int FX;

        public smiDisplayElement(int aX, int aY)
        {
            this.FX = aX;
            this.FY = aY;
        }

        public int X
        {
            get { return this.FX; }
            set { this.FX = value; }
        }

        public int Y
        {
            get { return this.FY; }
            set { this.FY = value; }
        }

        /// <summary>
        /// For example, Bounds at (10, 20) with X = 5 gives DrawX = 15.
        /// </summary>
        public int DrawX
        {
            get { return this.Bounds.X + FX; }
        }

        public int DrawY
        {
            get { return this.FBounds.Y + FY; }
        }

        public Rectangle Bounds
        {
            get { return FBounds; }
            set { FBounds = value; }
        }

        public abstract void Draw(Graphics aGraphics);
    }

    public abstract class smiColorDisplayElement : smiDisplayElement
    {
        private Color FColor;

        public smiColorDisplayElement(int aX, int aY,Color aColor) : base(aX, aY)
        {
            this.FColor = aColor;
        }

        public Color Color
        {
            get { return this.FColor; }
            set { this.FColor = value; }
        }
    }

    public class smiDisplayElementLine : smiColorDisplayElement
    {
        private int FEndY;
        private int FEndX;
        private Pen FPen;

        public smiDisplayElementLine(int aX, int aY, int aEndX, int aEndY, int aWidth, Color aColor) : base(aX, aY, aColor)
        {
            FEndX = aEndX;
            FEndY = aEndY;
            // The element creates this pen from the constructor color and width.
            FPen = new Pen(aColor);
            FPen.Width = aWidth;
        }

        /// <summary>
        /// The element's Color is read from the supplied pen, and the pen is stored as given.
        /// </summary>
        public smiDisplayElementLine(int aX, int aY, int aEndX, int aEndY, Pen aPen) : base(aX, aY, aPen.Color)
        {
            FEndX = aEndX;
            FEndY = aEndY;
            FPen = aPen;
        }

        public int EndX
        {
            get { return this.FEndX; }
            set { this.FEndX = value; }
        }


        public int EndY
        {
            get { return this.FEndY; }
            set { this.FEndY = value; }
        }

        /// <summary>
        /// The end point gets the same Bounds offset as the start, so moving Bounds moves the whole
        /// line.
        /// </summary>
        private int DrawEndX
        {
            get { return this.Bounds.X + FEndX; }
        }

        private int DrawEndY
        {
            get { return this.Bounds.Y + FEndY; }
        }
        public override void Draw(Graphics aGraphics)
        {
            aGraphics.DrawLine(FPen,DrawX,DrawY,DrawEndX,DrawEndY);
        }
    }
}
