/*
 * Keeps a rectangle and a brush for drawing one item. It is filled from explicit coordinates or
 * copied from a label's bounds, and Clear drops the brush and sets X to -1.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ElsaFen
{
	/// <summary>
	/// Holds the bounds and brush used to draw an item.
	/// </summary>
	public class smiDrawInfo
	{
		internal Rectangle FBounds;
		private Brush FBrush;

		public smiDrawInfo(int aLeft, int aTop, int aWidth, int aHeight)
		{
			FBounds.X = aLeft;
			FBounds.Y = aTop;
			FBounds.Width = aWidth;
			FBounds.Height = aHeight;
		}

		/// <summary>
		/// Only X is reset, so Y, Width and Height keep their last values.
		/// </summary>
		public virtual void Clear()
		{
			FBrush = null;
			FBounds.X = -1;
		}

		public virtual void SetFromLabel(Label aLabel, Brush aBrush)
		{
			FBounds = aLabel.Bounds;
			FBrush = aBrush;
		}

		public Rectangle Bounds
		{
			get
			{
				return FBounds;
			}
			set
			{
				if (FBounds != value)
				{
					FBounds = value;
				}
			}
		}

		public Brush Brush
		{
			get
			{
				return FBrush;
			}
			set
			{
				if (!object.ReferenceEquals(FBrush, value))
				{
					FBrush = value;
				}
			}
		}
	}
}
