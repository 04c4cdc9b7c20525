/*
 * Draws a pie-style timer dial for a control: a wedge swept clockwise from twelve o'clock to a
 * given angle, filled with the control's BackColor or shown as two radii in its ForeColor, then
 * clipped to a circle and outlined. The constructor records the control's bounds and colours and
 * builds a circle mask bitmap once, and Paint draws into a reusable intermediate bitmap that it
 * then copies onto the caller's Graphics at those bounds. Compositing switches one shared
 * ImageAttributes between two key colours, and Paint sets both keys on every call. Changes to the
 * control's size or colours made after construction are not picked up.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace TangoUI
{
    class TimerCircle
    {
        /// <summary>
        /// The mask bitmap holds the key colour everywhere except for a Blue ellipse that fills the
        /// bounds.
        /// </summary>
        private Bitmap                           _bitmapTimerCircleCircle;
        /// <summary>
        /// A scratch bitmap the size of the bounds, cleared and redrawn on every Paint.
        /// </summary>
        private Bitmap                           _bitmapTimerCircleIntermediate;
        private Rectangle                        _rectangleTimerCircleIntermediate;
        /// <summary>
        /// Pixels of this colour turn transparent when the finished image is copied onto the
        /// caller's Graphics.
        /// </summary>
        private Color                            _colorTimerCircleTransparent;
        private Color                            _colorTimerCircleMask;
        private Brush                            _brushTimerCircleFill;
        private Pen                              _penTimerCircleFill;
        private ImageAttributes                  _imageAttributesTimerCircle = new ImageAttributes();
        /// <summary>
        /// Index 0 is the centre and indices 1 to 4 trace the wedge's edge around the box; Paint
        /// overwrites 1 to 4 for every partial angle.
        /// </summary>
        private Point []                         _points;
        private Rectangle                        _Bounds;


        public TimerCircle(Control aControl)
        {
            int      wRadius;
            int      wRadius2;

            // The bounds are copied once, in the parent's coordinates, so Paint draws where the
            // control was at construction.
            _Bounds = new Rectangle(aControl.Bounds.Left, aControl.Bounds.Top, aControl.Bounds.Width, aControl.Bounds.Height);
            // Half the width and half the height give the centre, which is (50, 50) for a 100x100
            // control.
            wRadius  = _Bounds.Width  / 2;
            wRadius2 = _Bounds.Height / 2;

            _points       = new Point[5];
            _points[0].X  = wRadius;
            _points[0].Y  = wRadius2;
            _points[1].X  =  0;
            _points[1].Y  =  0;
            _points[2].X  = wRadius;
            _points[2].Y  =  0;
            _points[3].X  = wRadius;
            
            _points[3].Y  = wRadius2 / 2;

            _colorTimerCircleTransparent = Color.FromArgb(252, 2, 252);
            _brushTimerCircleFill        = new SolidBrush(aControl.BackColor);
            _penTimerCircleFill          = new Pen(aControl.ForeColor);
            _colorTimerCircleMask        = Color.Blue;

            _bitmapTimerCircleIntermediate    = new Bitmap(_Bounds.Width, _Bounds.Height);
            _rectangleTimerCircleIntermediate = new Rectangle(0, 0, _Bounds.Width, _Bounds.Height);

            _bitmapTimerCircleCircle          = new Bitmap(_Bounds.Width, _Bounds.Height);
            Graphics wGraphics                = Graphics.FromImage(_bitmapTimerCircleCircle);
            wGraphics.Clear(_colorTimerCircleTransparent);
            // Inside the ellipse the mask is Blue, and Paint keys Blue out so that only the
            // corners outside the circle are copied.
            wGraphics.FillEllipse(new SolidBrush(_colorTimerCircleMask), _rectangleTimerCircleIntermediate);
            wGraphics.Dispose();
        }

        internal void Paint(Graphics aGraphics, int aDegrees, bool aWantFill)
        {
            int       wXOff;

          // Angles are folded into 0..360: -90 becomes 90 and 400 becomes 40, while exactly 360
          // stays 360 and means a full circle, and 720 becomes 0 and draws no wedge.
          if(aDegrees < 0)
            aDegrees = -aDegrees;
            
          if(aDegrees > 360)
            aDegrees %= 360;

            // Gives the end point's distance along the current box edge in proportion to the angle
            // within its 45-degree octant; with centre X 50 and 30 degrees, 50*30/45 = 33.3, plus
            // .5 gives 34.
            wXOff = Convert.ToInt32(.5 + (_points[0].X * ((aDegrees % 45) / 45.0)));

            Graphics wGraphics = Graphics.FromImage(_bitmapTimerCircleIntermediate); // when done, dispose
            // Clearing to the key colour makes every pixel left undrawn below transparent in the
            // final copy.
            wGraphics.Clear(_colorTimerCircleTransparent);

            if(aDegrees != 0)
            {
              // A full turn clears the whole bitmap to the pen colour instead of building a
              // polygon.
              if(aDegrees == 360)
                wGraphics.Clear(_penTimerCircleFill.Color);
              else
              {            
                // In the first octant the edge runs right along the top from the top centre, so 30
                // degrees on a 100x100 box ends at (84, 0).
                if(aDegrees < 45)
                {
                  _points[1].X = _points[0].X;
                  _points[1].Y = _points[0].Y / 2;
                  _points[2].X = _points[0].X;
                  _points[2].Y = 0;
                  _points[3].X = _points[0].X + (wXOff / 2);
                  _points[3].Y = 0;
                  _points[4].X = _points[0].X + wXOff;
                  _points[4].Y = 0;
                }
                else if(aDegrees < 45 * 3)
                { 
                    // From 90 degrees the end point lies below the centre, so half the height is
                    // added: 100 degrees gives 12 + 50 = 62 and ends at (100, 62).
                    if ( aDegrees >= 45 * 2)
                    {
                      wXOff += _points[0].Y;
                    }
                    _points[1].X = _points[0].X;
                    _points[1].Y = 0;
                    _points[2].X = _rectangleTimerCircleIntermediate.Width;
                    _points[2].Y = 0;
                    _points[3].X = _rectangleTimerCircleIntermediate.Width;
                    _points[3].Y = (wXOff / 2);
                    _points[4].X = _rectangleTimerCircleIntermediate.Width;
                    _points[4].Y = wXOff;
                }
                else if(aDegrees < 45 * 5)
                {
                    // Along the bottom edge, moving left, 150 degrees gives an end x of 100 - 17 =
                    // 83 and 200 degrees gives 50 - 23 = 27.
                    if ( aDegrees < 45 * 4)
                    {
                        wXOff = _rectangleTimerCircleIntermediate.Width - wXOff;
                    }
                    else
                    {
                        wXOff = _points[0].X - wXOff;
                    }
                    _points[1].X = _points[0].X;
                    _points[1].Y = 0;
                    _points[2].X = _rectangleTimerCircleIntermediate.Width;
                    _points[2].Y = 0;
                    _points[3].X = _rectangleTimerCircleIntermediate.Width;
                    _points[3].Y = _rectangleTimerCircleIntermediate.Height;
                    _points[4].X = wXOff;
                    _points[4].Y = _rectangleTimerCircleIntermediate.Height;
                }
                else
                {
                    
                    // From 225 degrees on, the whole right half is filled first when fill is wanted.
                    // The polygon below only covers the left half.
                    if (aWantFill)
                      wGraphics.FillRectangle(_brushTimerCircleFill, _points[0].X, 0, _rectangleTimerCircleIntermediate.Width - _points[0].X, _rectangleTimerCircleIntermediate.Height);

                    // Along the left edge, moving up, 240 degrees gives an end y of 100 - 17 = 83
                    // and 300 degrees gives 50 - 34 = 16.
                    if (aDegrees < 45 * 7)
                    {
                        if ( aDegrees < 45 * 6)
                        {
                            wXOff = _rectangleTimerCircleIntermediate.Height - wXOff;
                        }
                    else
                    {
                        wXOff = _points[0].Y - wXOff;
                    }
                   
                        _points[1].X = _points[0].X;
                        _points[1].Y = _rectangleTimerCircleIntermediate.Height;
                        _points[2].X = _points[0].X / 2;
                        _points[2].Y = _rectangleTimerCircleIntermediate.Height;
                        _points[3].X = 0 ;
                        _points[3].Y = _rectangleTimerCircleIntermediate.Height;
                        _points[4].X = 0;
                        _points[4].Y = wXOff;
                    }
                    else
                    {
                        // The last octant runs back along the top toward the centre, so 330
                        // degrees ends at (17, 0).
                        _points[1].X = _points[0].X;
                        _points[1].Y = _rectangleTimerCircleIntermediate.Height;
                        _points[2].X = 0;
                        _points[2].Y = _rectangleTimerCircleIntermediate.Height;
                        _points[3].X = 0;
                        _points[3].Y = 0;
                        _points[4].X = wXOff;
                        _points[4].Y = 0;
                    }
                }

                // Without fill only two radii are drawn, one straight up from the centre and one
                // out to the sweep's end point.
                if(aWantFill)
                  wGraphics.FillPolygon(_brushTimerCircleFill, _points);
                else
                {                          
                  wGraphics.DrawLine(_penTimerCircleFill, _points[0].X, _points[0].Y, _points[0].X, 0);
                  wGraphics.DrawLine(_penTimerCircleFill, _points[0].X, _points[0].Y, _points[4].X, _points[4].Y);
                }
              }
            }

            // Copying the mask with Blue keyed out paints the key colour over everything outside
            // the circle, which trims the wedge to a round shape.
            _imageAttributesTimerCircle.SetColorKey(_colorTimerCircleMask, _colorTimerCircleMask);
            wGraphics.DrawImage(_bitmapTimerCircleCircle, _rectangleTimerCircleIntermediate, 0, 0, _bitmapTimerCircleIntermediate.Width, _bitmapTimerCircleIntermediate.Height, GraphicsUnit.Pixel, _imageAttributesTimerCircle);

            // draw outline circle
            wGraphics.DrawEllipse(_penTimerCircleFill, 0, 0, _bitmapTimerCircleIntermediate.Width - 1, _bitmapTimerCircleIntermediate.Height - 1);
            wGraphics.Dispose(); 
            // With the key switched to the transparent colour, the pixels outside the circle and
            // any area left undrawn show the caller's background.
            _imageAttributesTimerCircle.SetColorKey(_colorTimerCircleTransparent, _colorTimerCircleTransparent);
            aGraphics.DrawImage(_bitmapTimerCircleIntermediate, _Bounds, 0, 0, _bitmapTimerCircleIntermediate.Width, _bitmapTimerCircleIntermediate.Height, GraphicsUnit.Pixel, _imageAttributesTimerCircle);
        }

        /// <summary>
        /// Returns a copy of the bounds recorded by the constructor, because Rectangle is a value
        /// type.
        /// </summary>
        public Rectangle Bounds
        {
          get { return _Bounds;}
        }
    }
}
