/*
 * Keeps a background brush, a bounds rectangle and an ordered list of display elements for one
 * page. Every element gets the page bounds when it is added and again whenever Bounds changes.
 * Draw fills the background first, then draws the elements in the order they were added, so later
 * ones paint over earlier ones.
 */
using System.Collections.Generic;
using System.Drawing;
using ElsaFen;

namespace TangoUI
{
		public class smiDisplayPage
		{

				private List<Brush> FBrushes = new List<Brush>();
				private List<Font> FFonts = new List<Font>();
				private Brush FBackgroundBrush;
				private Rectangle FBounds;
				private List<smiDisplayElement> FElements = new List<smiDisplayElement>();

				public List<Brush> Brushes { get { return FBrushes; } }
				public void AddBrush(Brush aBrush) { Brushes.Add(aBrush); }

				public void ClearElements()
				{
						for (int i = 0; i < FElements.Count; i++)
						{
								// Image elements have their Image disposed before the list is
								// emptied; other elements are only dropped from the list.
								if (FElements[i] is smiDisplayElementImage) { (FElements[i] as smiDisplayElementImage).Image.Dispose(); }
								FElements[i] = null;
						}
						FElements.Clear();
				}

				public smiDisplayPage(Brush aBackgroundBrush, Rectangle aBounds)
				{
						FBackgroundBrush = aBackgroundBrush;
						FBounds = aBounds;
				}
				public Rectangle Bounds
				{
						get { return FBounds; }
						set
						{
								FBounds = value;
								for (int i = 0; i < FElements.Count; i++)
								{
										FElements[i].Bounds = FBounds;
								}
						}
				}

				public void Add(smiDisplayElement aElement)
				{
						if (null != aElement)
						{
								aElement.Bounds = FBounds;
								FElements.Add(aElement);
						}
				}

				public void Draw(Graphics aGraphics)
				{
						aGraphics.FillRectangle(FBackgroundBrush, FBounds);
						for (int i = 0; i < FElements.Count; i++)
						{
								FElements[i].Draw(aGraphics);
						}
				}

				public List<Font> Fonts { get { return FFonts; } }
		}
}
