using System;
using System.Drawing;
using ElsaFen;
using ElsaFen.Tango.Screen;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;


namespace TangoUI
{
		/// <summary>
		/// This class keeps static state (FInfoMesssageBounds and FTempLabel) that every caller
		/// shares, so drawing calls are meant to run one at a time.
		/// </summary>
		public static class tmdDrawingSupport
		{

				#region Local Fields

				// ------------------------------------------------------------

				private static readonly int cLargeMessageBoxTextSize = 50;
				/// <summary>
				/// These are the starting point sizes for the message box title and message;
				/// DrawMessageBoxInfo may shrink them to fit.
				/// </summary>
				private static readonly int cSmallMessageBoxTextSize = 20;

				/// <summary>
				/// Holds the bounds of the last message box drawn. It is read back through
				/// MessageBoxBounds and by PaintRoundRectGroupbox.
				/// </summary>
				private static Rectangle FInfoMesssageBounds = new Rectangle();
				private static readonly int cRoundRectCornerDiameter = 50;

				private static smiDrawTextObject FTempLabel;

				#endregion Local Fields

				#region Local Methods

			// ------------------------------------------------------------

				// Calculates the new size of text scaled proportionately to a new available space based on the current
				// reference space.
				public static float CalcNewSize(float aCurrentSize, float aCurrentSpace, float aNewSpace)
				{
						// Scales the size in proportion to the space. For example, 20pt text that
						// is 300 wide, put into 150, becomes 10pt. A zero aCurrentSpace gives an
						// infinite or NaN float rather than an exception, and negative results are
						// clamped to 0.
						float lNewSize = (aCurrentSize * aNewSpace) / aCurrentSpace;
						if (lNewSize < 0) { return 0; }
						return lNewSize;
				}


				/// <summary>
				/// The font only ever shrinks, never grows. When no shrink is needed, aBaseFont
				/// itself is returned, so callers should dispose the result only when it is a
				/// different object.
				/// </summary>
				public static Font CreateFontForTextBounds(Graphics aGraphics, Font aBaseFont, string aText, int aWidth, int aHeight)
				{
						float lFontSize = 0;

						// If nothing was passed in or if 0 for both height and width, just return aBaseFont.
						if (string.IsNullOrEmpty(aText) || (0 >= aWidth && 0 >= aHeight)) { return aBaseFont; }

						// If we don't have both a graphics reference and base font, just return aBaseFont.
						if (null == aGraphics || null == aBaseFont) { return aBaseFont; }

						// Get the size of what we're measuring in the control.

						SizeF lResizeContainer = aGraphics.MeasureString(aText, aBaseFont);

						// If we were specified a container width to draw into and it's smaller than the width for the base font...
						//Just compare textWidth as we already know that aWidth > 0
						if (0 < aWidth && lResizeContainer.Width > aWidth)
						{
								//...then calculate the new font size.
								lFontSize = CalcNewSize(aBaseFont.Size, lResizeContainer.Width, aWidth);
						}
						// If we were specified a container height to draw into and it's is smaller than the height for the base font...
						//Just compare textHeight as we already know that aHeight > 0
						if (0 < aHeight && lResizeContainer.Height > aHeight)
						{
								// This is the size that makes the measured height fit aHeight.
								float lHeightFitFontSize = CalcNewSize(aBaseFont.Size, lResizeContainer.Height, aHeight);

								// ...and if we've not specified a new base font size, or we're changing to a base font size
								// lower than we determined above when checking for the width...
								if (1 >= lFontSize || (lFontSize > lHeightFitFontSize))
								{
										// ...then set the font to the new calculated size.
										lFontSize = lHeightFitFontSize;
								}
						}
						// A size of zero means neither dimension overflowed.
						if (0 < lFontSize)
						{
								return new Font(aBaseFont.Name, lFontSize, aBaseFont.Style);
						}
						else
						{
								return aBaseFont;
						}
				}

				/// <summary>
				/// Only TopCenter and TopRight shift the text; every other alignment stays at
				/// aBounds.Left. When the text is wider than the bounds, the remaining width is
				/// negative, which moves centred or right-aligned text left of the bounds.
				/// DrawLabel relies on this to detect overflow.
				/// </summary>
				private static int GetTextLeft(Font aFont, string aText, Rectangle aBounds, ContentAlignment aAlignment, out SizeF aTextSize)
				{
						int lLeft = aBounds.Left;

						// Get the size of what we're measuring in the control.
						aTextSize = Program.FOffscreen.FBufferGraphics.MeasureString(aText, aFont);
						// Calculate the space we have remaining at that location: container space - element.
						int lWidthRemaining = Convert.ToInt32(aBounds.Width - aTextSize.Width);

						switch (aAlignment)
						{
								case ContentAlignment.TopCenter: { lLeft += (lWidthRemaining / 2); } break;
								case ContentAlignment.TopRight: { lLeft += lWidthRemaining; } break;

						}
						return lLeft;
				}

				#endregion Local Methods

				#region Interface

				// ------------------------------------------------------------

				public static Brush GetBrushFromColor(Color aColor) 
				{
						return new SolidBrush(aColor);
				}
				/// <summary>
				/// The caller's variable is set to null so the disposed brush is not used again
				/// through it.
				/// </summary>
				public static void ReleaseBrush(ref Brush aBrush) 
				{
						aBrush.Dispose();
						aBrush = null;
				}

				/// <summary>
				/// Each call creates a new brush from the label colour and hands it to the new
				/// object. The object is also remembered in FTempLabel.
				/// </summary>
				public static smiDrawTextObject MakeNewDrawTextObject(Label aLabel) 
				{
						FTempLabel = new smiDrawTextObject(aLabel, GetBrushFromColor(aLabel.ForeColor));
						return FTempLabel;
				}
				/// <summary>
				/// Only the text is carried over from aOldObject; the font, bounds and brush come
				/// from aLabel.
				/// </summary>
				public static smiDrawTextObject MakeNewDrawTextObject(Label aLabel, smiDrawTextObject aOldObject)
				{
						FTempLabel = MakeNewDrawTextObject(aLabel);
						if (aOldObject != null) { FTempLabel.Text = aOldObject.Text; }
						return FTempLabel;
				}

				public static void DrawIntegerText(int aValue, Rectangle aBounds, Font aFont, Brush aBrush) 
				{
						// The not-available test comes first, so a value that meets both
						// thresholds draws nothing at all rather than the undefined text.
						if (smiReading.cValueNotAvailable >= aValue) { return; }
						if (smiReading.cValueUndefined >= aValue)
						{
								Program.FOffscreen.FBufferGraphics.DrawString(smiReading.sTextValueUndefined, aFont, aBrush, (float)(aBounds.X), (float)(aBounds.Y));
						}
						else
						{
								Program.FOffscreen.FBufferGraphics.DrawString(aValue.ToString(), aFont, aBrush, (float)(aBounds.X), (float)(aBounds.Y));
						}
				}

				public static void DrawIntegerText(int aValue, smiDrawTextObject aLabel) 
				{
						smiDevelop.Assert((null != aLabel), "Draw integer text called without a label assigned");
						// The text is set but not drawn here; it shows on the next DrawLabel of
						// this object.
						if (smiReading.cValueNotAvailable >= aValue) { aLabel.Text = smiReading.sTextValueNotAvailable; return; }
						else if (smiReading.cValueUndefined >= aValue) { aLabel.Text = smiReading.sTextValueUndefined; }
						else { aLabel.Text = aValue.ToString(); }
						DrawLabel(aLabel);
				}

				public static void DrawPressureText(int aPressureMmHg, smiDrawTextObject aLabel) 
				{
						smiDevelop.Assert((null != aLabel), "Draw pressure text called without a label assigned");
						// The same order as DrawIntegerText applies: not-available is checked
						// first and returns without drawing.
						if (smiReading.cValueNotAvailable >= aPressureMmHg) 
						{ 
								aLabel.Text = smiReading.sTextValueNotAvailable; 
								return;
						}
						else if (smiReading.cValueUndefined >= aPressureMmHg) 
						{ 
								aLabel.Text = smiReading.sTextValueUndefined; 
						}
						else 
						{ 
								// A valid pressure is formatted by smiPressureSupport rather than
								// by ToString.
								aLabel.Text = smiPressureSupport.PressureValueToString(aPressureMmHg);
						}
						DrawLabel(aLabel); 
				}

				public static void DrawMessageBoxInfo(string aLargeText, Brush aLargeTextBrush, string aSmallText, Brush aSmallTextBrush)
				{
						SizeF lLargeMessageBoxSize, lSmallMessageBoxSize;
						Font lLargeMessageBoxFont = null, lSmallMessageBoxFont = null;

						// These are placeholders; both are recalculated before use.
						int lBoundsWidth = 10;
						int lBoundsHeight = 10;
						const int lBoundSpace = 40;

						Graphics lGraphics = Program.FOffscreen.FBufferGraphics;
						try
						{
								if (!string.IsNullOrEmpty(aLargeText))
								{
										lLargeMessageBoxFont = new Font(Program.cFontNameMessageBoxNormal, cLargeMessageBoxTextSize, FontStyle.Bold);
										lLargeMessageBoxSize = lGraphics.MeasureString(aLargeText, lLargeMessageBoxFont);
								}
								else
								{
										lLargeMessageBoxSize = new SizeF(0, 0);
								}

								if (!string.IsNullOrEmpty(aSmallText))
								{
										lSmallMessageBoxFont = new Font(Program.cFontNameMessageBoxNormal, cSmallMessageBoxTextSize, FontStyle.Bold);
										lSmallMessageBoxSize = lGraphics.MeasureString(aSmallText, lSmallMessageBoxFont);
								}
								else
								{
										lSmallMessageBoxSize = new SizeF(0, 0);
								}

								// Set the border of the msg box to some reasonable size relative to the size of the screen.

								// The nearest screen edge is used as a starting point for detemining the size of the boundry box.
								// This allows for the text boxes to fill the visible screen up to the bounds
								// established below.

								float lFontSize;
								Rectangle lFillArea = Program.FOffscreen.CenterScreenBounds;
								// This is twice the distance from the centre to the fill area's
								// right edge, less three margins. For example, a width of 400 with
								// a centre at 200 gives 2*200 - 3*40 = 280.
								int lResizeSpace = (2 * (lFillArea.Width - Program.FOffscreen.cScreenCenterHorizontal)) - (3 * lBoundSpace);
								int lMaxTextWidth = Convert.ToInt32(lLargeMessageBoxSize.Width);
								if (lMaxTextWidth > lResizeSpace)
								{
										lFontSize = CalcNewSize(cLargeMessageBoxTextSize, lMaxTextWidth, lResizeSpace);

										lLargeMessageBoxFont.Dispose();
										lLargeMessageBoxFont = new Font(Program.cFontNameMessageBoxNormal, lFontSize, FontStyle.Bold);
										lLargeMessageBoxSize = lGraphics.MeasureString(aLargeText, lLargeMessageBoxFont);
										// Recalc the max width based on the new textbox.
										lMaxTextWidth = Convert.ToInt32(lLargeMessageBoxSize.Width);
								}

								// The small text is only measured against the limit when it is
								// wider than the (possibly shrunk) large text.
								if (lMaxTextWidth < lSmallMessageBoxSize.Width)
								{
										lMaxTextWidth = Convert.ToInt32(lSmallMessageBoxSize.Width);
										if (lMaxTextWidth > lResizeSpace)
										{
												lFontSize = CalcNewSize(cSmallMessageBoxTextSize, lMaxTextWidth, lResizeSpace);

												lSmallMessageBoxFont.Dispose();
												lSmallMessageBoxFont = new Font(Program.cFontNameMessageBoxNormal, lFontSize, FontStyle.Bold);
												lSmallMessageBoxSize = lGraphics.MeasureString(aSmallText, lSmallMessageBoxFont);
												// Recalc the max width based on the new textbox.
												lMaxTextWidth = Convert.ToInt32(lSmallMessageBoxSize.Width);
										}
								}

								// The box is at least 365 wide before margins, so it is at least
								// 445 wide once 2*40 is added.
								lBoundsWidth = 365;
								if (lBoundsWidth < lMaxTextWidth) { lBoundsWidth = lMaxTextWidth; }
								// The height is just the two text heights stacked, with no
								// vertical padding.
								lBoundsHeight = Convert.ToInt32(lLargeMessageBoxSize.Height + lSmallMessageBoxSize.Height);

								// Add the space to the left and right edges.
								lBoundsWidth += (2 * lBoundSpace);

								FInfoMesssageBounds.X = (Program.FOffscreen.cScreenCenterHorizontal - (lBoundsWidth / 2));
								FInfoMesssageBounds.Width = lBoundsWidth;

								FInfoMesssageBounds.Y = (Program.FOffscreen.cScreenCenterVertical - (lBoundsHeight / 2));
								FInfoMesssageBounds.Height = lBoundsHeight;

								// Native GDI objects are selected into the buffer DC, and the
								// previous ones are restored before deleting; a GDI object that is
								// still selected cannot be deleted.
								IntPtr lMainMemDcHdc = Program.FOffscreen.GetGraphicsMainBufferHdc();
								IntPtr lBrushBackGroud = NativeCode.Win32Graphics.CreateSolidBrush(NativeCode.Win32Graphics.ColorToWin32(tmdColors.Blue100));
								IntPtr lOldBrushHandle = NativeCode.Win32Graphics.SelectObject(lMainMemDcHdc, lBrushBackGroud);
								IntPtr lPenOutline = NativeCode.Win32Graphics.CreatePen((int)NativeCode.Win32Graphics.PenStyles.PS_SOLID, 3, NativeCode.Win32Graphics.ColorToWin32(tmdColors.Blue70));
								IntPtr lOldPenHandle = NativeCode.Win32Graphics.SelectObject(lMainMemDcHdc, lPenOutline);

								NativeCode.Win32Graphics.RoundRect(lMainMemDcHdc,
										FInfoMesssageBounds.Left,
										FInfoMesssageBounds.Top,
										FInfoMesssageBounds.Right,
										FInfoMesssageBounds.Bottom,
										cRoundRectCornerDiameter,
										cRoundRectCornerDiameter);
								NativeCode.Win32Graphics.SelectObject(lMainMemDcHdc, lOldBrushHandle);
								NativeCode.Win32Graphics.SelectObject(lMainMemDcHdc, lOldPenHandle);
								NativeCode.Win32Graphics.DeleteObject(lBrushBackGroud);
								NativeCode.Win32Graphics.DeleteObject(lPenOutline);
								// The native HDC is released before the managed Graphics draws on
								// the same buffer.
								Program.FOffscreen.ReleaseGraphicsMainBufferHdc(ref lMainMemDcHdc);

								// Each line is centred horizontally on the screen centre, and the
								// small text sits directly below the large text.
								if (lLargeMessageBoxFont != null)
								{
										lGraphics.DrawString(aLargeText, lLargeMessageBoxFont, aLargeTextBrush,
												Program.FOffscreen.cScreenCenterHorizontal - (Convert.ToInt32(lLargeMessageBoxSize.Width) / 2), FInfoMesssageBounds.Top);
								}
								if (lSmallMessageBoxFont != null)
								{
										lGraphics.DrawString(aSmallText,
												lSmallMessageBoxFont,
												aSmallTextBrush,
												Program.FOffscreen.cScreenCenterHorizontal - (Convert.ToInt32(lSmallMessageBoxSize.Width) / 2),
												FInfoMesssageBounds.Top + Convert.ToInt32(lLargeMessageBoxSize.Height));
								}

								if (lSmallMessageBoxFont != null) { lSmallMessageBoxFont.Dispose(); }
								if (lLargeMessageBoxFont != null) { lLargeMessageBoxFont.Dispose(); }
						}
						finally
						{
								// lGraphics is the shared offscreen buffer's Graphics: it stays
								// open for the other drawing code.
						}
				}

				public static void DrawMessageBoxInfo(MessageBoxInfo aMessageBoxInfo)
				{
						DrawMessageBoxInfo(aMessageBoxInfo.Title, aMessageBoxInfo.TitleBrush, aMessageBoxInfo.Message, aMessageBoxInfo.MessageBrush);
				}

				// ------------------------------------------------------------

				public static void DrawFilledRoundRect(IntPtr aGraphicsHDC, Rectangle aBounds, Bitmap aBitmap, Color aBorderColor) 
				{
						// Fill the background of the bounds using the image passed in.
						IntPtr lBrushBitmap = aBitmap.GetHbitmap();
						// The bitmap handle backs the pattern brush, so it is deleted only after
						// the brush.
						IntPtr lDeviceBrush = NativeCode.Win32Graphics.CreatePatternBrush(lBrushBitmap);
						IntPtr lOldBrushHandle = NativeCode.Win32Graphics.SelectObject(aGraphicsHDC, lDeviceBrush);

						// Save the selected pen, create a new one with the border color, and restore the pen when exiting the function.
						IntPtr lPenOutline = NativeCode.Win32Graphics.CreatePen((int)NativeCode.Win32Graphics.PenStyles.PS_SOLID, 1, NativeCode.Win32Graphics.ColorToWin32(aBorderColor));
						IntPtr lOldPenHandle = NativeCode.Win32Graphics.SelectObject(aGraphicsHDC, lPenOutline);

						NativeCode.Win32Graphics.RoundRect(aGraphicsHDC,
								aBounds.Left,
								aBounds.Top,
								aBounds.Right,
								aBounds.Bottom,
								cRoundRectCornerDiameter,
								cRoundRectCornerDiameter);

						// The original brush and pen are restored before the created ones are
						// deleted.
						NativeCode.Win32Graphics.SelectObject(aGraphicsHDC, lOldBrushHandle);
						NativeCode.Win32Graphics.SelectObject(aGraphicsHDC, lOldPenHandle);

						NativeCode.Win32Graphics.DeleteObject(lDeviceBrush);
						NativeCode.Win32Graphics.DeleteObject(lPenOutline);
						NativeCode.Win32Graphics.DeleteObject(lBrushBitmap);
				}

				public static void DrawFilledRoundRect(IntPtr aGraphicsHDC, Rectangle aBounds, Color aBackgroundColor, Color aBorderColor) 
				{
						IntPtr lBrushBackGroud = NativeCode.Win32Graphics.CreateSolidBrush(NativeCode.Win32Graphics.ColorToWin32(aBackgroundColor));
						IntPtr lOldBrushHandle = NativeCode.Win32Graphics.SelectObject(aGraphicsHDC, lBrushBackGroud);

						// Save the selected pen, create a new one with the border color, and restore the pen when exiting the function.
						IntPtr lPenOutline = NativeCode.Win32Graphics.CreatePen((int)NativeCode.Win32Graphics.PenStyles.PS_SOLID, 1, NativeCode.Win32Graphics.ColorToWin32(aBorderColor));
						IntPtr lOldPenHandle = NativeCode.Win32Graphics.SelectObject(aGraphicsHDC, lPenOutline);

						NativeCode.Win32Graphics.RoundRect(aGraphicsHDC,
								aBounds.Left,
								aBounds.Top,
								aBounds.Right,
								aBounds.Bottom,
								cRoundRectCornerDiameter,
								cRoundRectCornerDiameter);

						NativeCode.Win32Graphics.SelectObject(aGraphicsHDC, lOldBrushHandle);
						NativeCode.Win32Graphics.SelectObject(aGraphicsHDC, lOldPenHandle);

						NativeCode.Win32Graphics.DeleteObject(lBrushBackGroud);
						NativeCode.Win32Graphics.DeleteObject(lPenOutline);
				}

				public static Rectangle MessageBoxBounds { get { return FInfoMesssageBounds; } }

				/// <summary>
				/// Returns the shrunk font size when the text had to shrink, or 0 when it fit, when
				/// nothing was drawn, or when the object was null. Shrunk text is drawn at
				/// Bounds.Left and centred vertically; fitting text uses its alignment and the top
				/// of the bounds.
				/// </summary>
				public static float DrawLabel(smiDrawTextObject aDrawTextObject, Brush aBrush)
				{
						if (null == aDrawTextObject) { return 0; }
						int lleft, ltop;
						SizeF lNewTextSize;
						float lNewFontSize;
						Font lFont;

						ltop = aDrawTextObject.Bounds.Top;
						lleft = GetTextLeft(aDrawTextObject.Font, aDrawTextObject.Text, aDrawTextObject.Bounds, aDrawTextObject.TextAlign, out lNewTextSize);

						if (lleft < aDrawTextObject.Bounds.Left)
						{
								// For example, 20pt text that is 200 wide in bounds 100 wide
								// becomes 10pt.
								lNewFontSize = CalcNewSize(aDrawTextObject.Font.Size, lNewTextSize.Width, aDrawTextObject.Bounds.Width);

								// If the size is zero or negative, nothing is drawn.
								if (lNewFontSize <= 0) { return 0; }

								// Create a new Font object with the new sized font.
								lFont = new Font(aDrawTextObject.Font.Name, lNewFontSize, aDrawTextObject.Font.Style);

								lNewTextSize = Program.FOffscreen.FBufferGraphics.MeasureString(aDrawTextObject.Text, lFont);

								// Center the text vertically within the bounds.
								ltop = aDrawTextObject.Bounds.Top + (aDrawTextObject.Bounds.Height / 2) - (int)Math.Round((lNewTextSize.Height / 2));

								Program.FOffscreen.FBufferGraphics.DrawString(aDrawTextObject.Text, lFont, aBrush, (float)aDrawTextObject.Bounds.Left, (float)ltop);
								lFont.Dispose();

								return lNewFontSize;
						}

						// Draw the text with the old font since it all fits.

						Program.FOffscreen.FBufferGraphics.DrawString(aDrawTextObject.Text, aDrawTextObject.Font, aBrush, (float)lleft, (float)ltop);
						return 0;
				}

				public static float DrawLabel(smiDrawTextObject aDrawTextObject)
				{
						if (null != aDrawTextObject) 
						{ 
								return DrawLabel(aDrawTextObject, aDrawTextObject.Brush);
						}
						return 0;
				}

				// Draws text at a font size shrunk as needed. To be used for dialog boxes
				// and other forms where it's imperative that the text be centered and visible.
				public static void DrawLabel(smiDrawTextObject aDrawTextObject, float aFontSize)
				{
						int lLeft, lTop;
						SizeF lNewTextSize;
						Font lFont;

						// Create a new Font object with the new sized font.
						lFont = new Font(aDrawTextObject.Font.Name, aFontSize, aDrawTextObject.Font.Style);

						lLeft = GetTextLeft(lFont, aDrawTextObject.Text, aDrawTextObject.Bounds, aDrawTextObject.TextAlign, out lNewTextSize);

						// Center the text vertically within the bounds.
						lTop = aDrawTextObject.Bounds.Top + (aDrawTextObject.Bounds.Height / 2) - (int)Math.Round((lNewTextSize.Height / 2));

						Program.FOffscreen.FBufferGraphics.DrawString(aDrawTextObject.Text, lFont, aDrawTextObject.Brush, (float)lLeft, (float)lTop);
						lFont.Dispose();

				}

				// Draws the text rotated by the given angle in degrees, starting at the bottom left of its bounds.
				public static void DrawLabel(smiDrawTextObject aTextObject, int aAngle)
				{
						if (PlatformID.WinCE != Environment.OSVersion.Platform)
						{
								// Desktop GDI+ takes no rotated LogFont: the drawing is turned
								// instead, counterclockwise as the escapement turns it.
								System.Drawing.Drawing2D.GraphicsState lState = Program.FOffscreen.FBufferGraphics.Save();
								Program.FOffscreen.FBufferGraphics.TranslateTransform(aTextObject.Bounds.Left, aTextObject.Bounds.Bottom);
								Program.FOffscreen.FBufferGraphics.RotateTransform(-aAngle);
								Program.FOffscreen.FBufferGraphics.DrawString(aTextObject.Text, aTextObject.Font, aTextObject.Brush, 0, 0,
										new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip));
								Program.FOffscreen.FBufferGraphics.Restore(lState);
								return;
						}
						LogFont lLogFont = new LogFont();
						// LOGFONT escapement is in tenths of a degree, so 90 degrees becomes 900.
						// Orientation matches it so the glyphs turn with the baseline.
						lLogFont.Escapement = aAngle * 10;
						lLogFont.Orientation = lLogFont.Escapement;
						// The height comes from the point size truncated to an integer, and the
						// width is set to half of that.
						lLogFont.Height = (int)aTextObject.Font.Size;
						lLogFont.Width = lLogFont.Height / 2;
						lLogFont.Weight = LogFontWeight.DoNotCare;
						lLogFont.Italic = 0;
						lLogFont.Underline = 0;
						lLogFont.StrikeOut = 0;
						lLogFont.CharSet = LogFontCharSet.Default;
						lLogFont.OutPrecision = LogFontPrecision.Default;
						lLogFont.ClipPrecision = LogFontClipPrecision.Default;
						lLogFont.Quality = LogFontQuality.ClearType;
						lLogFont.PitchAndFamily = LogFontPitchAndFamily.Default;
						// The face name is null-terminated for the native LOGFONT structure.
						lLogFont.FaceName = aTextObject.Font.Name + "\0";

						Font lFont = Font.FromLogFont(lLogFont);
						// The anchor is the bottom-left of the bounds. NoClip lets the rotated
						// text extend outside them.
						Program.FOffscreen.FBufferGraphics.DrawString(aTextObject.Text, lFont, aTextObject.Brush, aTextObject.Bounds.Left, (float)aTextObject.Bounds.Bottom,
								new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip));
						lFont.Dispose();
				}
				// ------------------------------------------------------------

				public static void DrawLabel(Label aLabel)
				{
						SizeF lNewTextSize;
						int lleft = GetTextLeft(aLabel.Font, aLabel.Text, aLabel.Bounds, aLabel.TextAlign, out lNewTextSize);
						Brush lBrush = GetBrushFromColor(aLabel.ForeColor);
						Program.FOffscreen.FBufferGraphics.DrawString(aLabel.Text, aLabel.Font, lBrush, (float)lleft, (float)aLabel.Top);
						ReleaseBrush(ref lBrush);
				}

				#endregion Interface

				/// <summary>
				/// Draw the specified group box with a rounded rectangle border color around it, but without the native border.
				/// </summary>
				/// <param name="e">A <see cref="PaintEventArgs"/> containing the event data describing the context for PaintBorder.</param>
				/// <param name="aCaption">The caption or header text of the grouping box.</param>
				public static void PaintRoundRectGroupbox(PaintEventArgs e, string aCaption)
				{
						// The panel is drawn from FInfoMesssageBounds, the last message box
						// bounds, not from the paint event's bounds.
						int backColor = NativeCode.Win32Graphics.ColorToWin32(SystemColors.ControlLight);
						IntPtr mainMemDcHdc = Program.FOffscreen.GetGraphicsMainBufferHdc();
						try
						{
								IntPtr newBrush = NativeCode.Win32Graphics.CreateSolidBrush(backColor);
								IntPtr oldBrush = NativeCode.Win32Graphics.SelectObject(mainMemDcHdc, newBrush);
								NativeCode.Win32Graphics.RoundRect(mainMemDcHdc, FInfoMesssageBounds.Left, FInfoMesssageBounds.Top, FInfoMesssageBounds.Right, FInfoMesssageBounds.Bottom, cRoundRectCornerDiameter, cRoundRectCornerDiameter);
								NativeCode.Win32Graphics.SelectObject(mainMemDcHdc, oldBrush);
								NativeCode.Win32Graphics.DeleteObject(newBrush);

								// The panel below the caption, outlined with a black border pen.
								DrawFilledRoundRect(mainMemDcHdc, Rectangle.FromLTRB(FInfoMesssageBounds.Left, FInfoMesssageBounds.Top + 18, FInfoMesssageBounds.Right, FInfoMesssageBounds.Bottom), SystemColors.ControlLight, Color.Black);
						}
						finally
						{
								// The HDC is released even if drawing throws.
								Program.FOffscreen.ReleaseGraphicsMainBufferHdc(ref mainMemDcHdc);
						}

						if (!string.IsNullOrEmpty(aCaption))
						{
								Font lCaptionFont = new Font("Tahoma", 9.0F, FontStyle.Bold);
								Brush lTextFill = new SolidBrush(Color.Black);
								try
								{
										// The caption is drawn at the fixed offset (14, 2) on the
										// event's Graphics, not on the offscreen buffer.
										e.Graphics.DrawString(aCaption, lCaptionFont, lTextFill, 14f, 2f);
								}
								finally
								{
										lCaptionFont.Dispose();
										lTextFill.Dispose();
								}
						}
				}

		}

}
