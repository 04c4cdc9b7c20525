/*
 * Builds a display page from a text file in which each line describes one element: text, a font, a
 * brush, a line or an image. ParseFile reads the file line by line and hands each line to
 * ParseLine, which chooses a parser by the leading keyword. Font and Brush lines append to the
 * page's Fonts and Brushes lists and yield null, so a later Text line refers to them by their
 * position in those lists. A malformed line yields null instead of throwing, and that null is
 * still passed to the page's Add.
 */
using System;
using System.Drawing;
using System.IO;

namespace TangoUI.Display
{
	static class smiDisplayFileParser
	{
		/// <summary>
		/// Text starting with T or F, in any case, decides the value directly, so "true", "False"
		/// and "Tall" all work. Any other text must be an integer, where zero is false. For text
		/// such as "yes", the conversion throws and the method returns false.
		/// </summary>
		private static bool GetBoolValue(string aText, ref bool aValue)
		{
			try
			{

				if (aText.ToUpper().StartsWith("T"))
					aValue = true;
				else if (aText.ToUpper().StartsWith("F"))
					aValue = false;
				else
				{
					int aInt = Convert.ToInt32(aText);
					aValue = (aInt == 0) ? false : true;
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns false for text that is not an integer or that overflows Int32, and in that case
		/// aValue keeps its previous value.
		/// </summary>
		private static bool GetIntValue(string aText, ref int aValue)
		{
			try
			{

				aValue = Convert.ToInt32(aText);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// A missing or unreadable bitmap file gives false and leaves aImage unchanged.
		/// </summary>
		private static bool GetImage(string aText, ref Image aImage)
		{
			try
			{
				aImage = new Bitmap(aText);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Expects "x y file". Columns from the third on are joined again with single spaces, so
		/// the file name may contain spaces.
		/// </summary>
		private static smiDisplayElement ParseGraphicEntry(string aText, string aDirectory)
		{
			char[] aSepChar = new char[] { ' ' };
			char[] aDirectorySepChar = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

			if (String.IsNullOrEmpty(aText))
				return null;

			// Columns are separated by single spaces, so two spaces in a row create an empty
			// column, which then fails integer parsing.
			string[] aCol = aText.Split(aSepChar);
			if (aCol.Length < 3)
				return null;

			int aX = 0;
			if (!GetIntValue(aCol[0].Trim(), ref aX))
				return null;


			int aY = 0;
			if (!GetIntValue(aCol[1].Trim(), ref aY))
				return null;

			Image aImage = null;
			string aFilename = string.Join(" ", aCol, 2, aCol.Length - 2);
			string[] aSubStr = aFilename.Split(aDirectorySepChar);
			if(aSubStr.Length == 0)		return null;

			// A plain filename is taken from the page's own directory
			if(aSubStr.Length == 1)
				aFilename = Path.Combine(aDirectory, aSubStr[aSubStr.Length-1]);
			else
			{
				// When the name contains a path, only its last part is kept, and the image is
				// looked up one directory above the page. If the page directory is named after the
				// current culture, the lookup goes two directories up. For example, with the page
				// in \Disk\Pages\de and culture "de", "..\logo.bmp" resolves to \Disk\logo.bmp.
				string[] aDirectoryList = aDirectory.Split(aDirectorySepChar);
				int aElementsToRemove = 1;
				if (aDirectoryList[aDirectoryList.Length - 1] == Program.CultureName)
					aElementsToRemove++;
				// The kept directory parts are rejoined with a backslash, whatever the platform
				// separator is.
				aFilename = Path.Combine(string.Join(@"\", aDirectoryList, 0, aDirectoryList.Length - aElementsToRemove), aSubStr[aSubStr.Length - 1]);
			}

			if (!GetImage(aFilename.Trim(), ref aImage))
				return null;

			return new smiDisplayElementImage((int)aX, (int)aY, aImage);
		}

		/// <summary>
		/// Expects "x y fontIndex brushIndex text". For example, "5 10 0 1 Hi" draws "Hi" at (5,10)
		/// with the first font and the second brush. Fonts and brushes must be declared on earlier
		/// lines, because the indices are checked against the current list counts.
		/// </summary>
		private static smiDisplayElement ParseTextEntry(smiDisplayPage aDisplay, string aText)
		{
			char[] aSepChar = new char[] { ' ' };
			if (String.IsNullOrEmpty(aText))
				return null;

			string[] aCol = aText.Split(aSepChar);
			if (aCol.Length < 4)
				return null;

			int aX = 0;
			if (!GetIntValue(aCol[0].Trim(), ref aX))
				return null;


			int aY = 0;
			if (!GetIntValue(aCol[1].Trim(), ref aY))
				return null;


			int aFontIndex = 0;
			if (!GetIntValue(aCol[2].Trim(), ref aFontIndex))
				return null;

			int aBrushIndex = 0;
			if (!GetIntValue(aCol[3].Trim(), ref aBrushIndex))
				return null;

			// The two-character sequence \n in the file becomes a real line break in the displayed
			// text.
			string aString = string.Join(" ", aCol, 4, aCol.Length - 4).Replace("\\n", "\n");
			if (aBrushIndex >= aDisplay.Brushes.Count)
				return null;

			if (aFontIndex >= aDisplay.Fonts.Count)
				return null;

			return new smiColorDisplayElementText((int)aX, (int)aY, aDisplay.Brushes[(int)aBrushIndex], aDisplay.Fonts[(int)aFontIndex], aString);
		}

		/// <summary>
		/// Expects "size bold name". For example, "12 T Tahoma" gives a 12-point bold Tahoma, and
		/// any false bold value gives a regular style.
		/// </summary>
		private static Font ParseFontEntry(smiDisplayPage aDisplay, string aText)
		{
			char[] aSepChar = new char[] { ' ' };
			if (String.IsNullOrEmpty(aText))
				return null;

			string[] aCol = aText.Split(aSepChar);
			if (aCol.Length < 3)
				return null;

			int aSize = 0;
			if (!GetIntValue(aCol[0].Trim(), ref aSize))
				return null;


			bool aBoldVal = false;
			if (!GetBoolValue(aCol[1].Trim(), ref aBoldVal))
				return null;

			string aName = string.Join(" ", aCol, 2, aCol.Length - 2);

			FontStyle aFontStyle = FontStyle.Regular;
			if (aBoldVal)
				aFontStyle = FontStyle.Bold;


			Font aFont = new Font(aName, (Single)aSize, aFontStyle);
			// Adding to the page is what gives the font its index for later Text lines.
			aDisplay.Fonts.Add(aFont);
			return aFont;

		}

		/// <summary>
		/// Expects exactly three columns, "r g b". Color.FromArgb accepts components from 0 to 255
		/// only.
		/// </summary>
		private static Brush ParseBrushEntry(smiDisplayPage aDisplay, string aText)
		{
			char[] aSepChar = new char[] { ' ' };
			if (String.IsNullOrEmpty(aText))
				return null;

			string[] aCol = aText.Split(aSepChar);
			if (aCol.Length != 3)
				return null;

			int aR = 0;
			if (!GetIntValue(aCol[0].Trim(), ref aR))
				return null;


			int aG = 0;
			if (!GetIntValue(aCol[1].Trim(), ref aG))
				return null;

			int aB = 0;
			if (!GetIntValue(aCol[2].Trim(), ref aB))
				return null;

			Color aColor = Color.FromArgb(aR, aG, aB);
			Brush aBrush = new SolidBrush(aColor);

			aDisplay.Brushes.Add(aBrush);
			return aBrush;
		}

		/// <summary>
		/// Expects exactly eight columns: "x1 y1 x2 y2 r g b width".
		/// </summary>
		private static smiDisplayElement ParseLineEntry(string aText)
		{
			char[] aSepChar = new char[] { ' ' };
			if (String.IsNullOrEmpty(aText))
				return null;

			string[] aCol = aText.Split(aSepChar);
			if (aCol.Length != 8)
				return null;

			int aX1 = 0;
			if (!GetIntValue(aCol[0].Trim(), ref aX1))
				return null;

			int aY1 = 0;
			if (!GetIntValue(aCol[1].Trim(), ref aY1))
				return null;

			int aX2 = 0;
			if (!GetIntValue(aCol[2].Trim(), ref aX2))
				return null;


			int aY2 = 0;
			if (!GetIntValue(aCol[3].Trim(), ref aY2))
				return null;

			int aR = 0;
			if (!GetIntValue(aCol[4].Trim(), ref aR))
				return null;

			int aG = 0;
			if (!GetIntValue(aCol[5].Trim(), ref aG))
				return null;

			int aB = 0;
			if (!GetIntValue(aCol[6].Trim(), ref aB))
				return null;

			int aLineSize = 0;
			if (!GetIntValue(aCol[7].Trim(), ref aLineSize))
				return null;

			Color aColor = Color.FromArgb(aR, aG, aB);
			return new smiDisplayElementLine(aX1, aY1, aX2, aY2, aLineSize, aColor);
		}

		private static smiDisplayElement ParseLine(smiDisplayPage aDisplay, string aString, string aDirectory)
		{
			if (String.IsNullOrEmpty(aString))
				return null;

			// Keywords are case-sensitive. Each Substring skips the keyword and the single space
			// after it, so its length is the keyword length plus one.
			if (aString.StartsWith("Text"))
				return ParseTextEntry(aDisplay, aString.Substring(5));
			else if (aString.StartsWith("Font"))
			{
				ParseFontEntry(aDisplay, aString.Substring(5));
				return null;
			}
			else if (aString.StartsWith("Brush"))
			{
				ParseBrushEntry(aDisplay, aString.Substring(6));
				return null;
			}
			else if (aString.StartsWith("Line"))
				return ParseLineEntry(aString.Substring(5));
			else if (aString.StartsWith("Graphic"))
				return ParseGraphicEntry(aString.Substring(8), aDirectory);
			else
				return null;
			
		}

		/// <summary>
		/// Returns the page even when every line fails, and in that case it holds only the nulls
		/// passed to Add.
		/// </summary>
		public static smiDisplayPage ParseFile(string aFilename, Brush aBackgroundBrush, Rectangle aBounds)
		{
			smiDisplayPage aPageDisplay = new smiDisplayPage(aBackgroundBrush, aBounds);

			// FileShare.ReadWrite lets the file be opened here while another handle has it open
			// for writing.
			using (TextReader aMemStream = new StreamReader(File.Open(aFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				// The page file's directory is the base for relative image names in Graphic lines.
				string aDirectory = Path.GetDirectoryName(aFilename);
				string aLineText;
				while ((aLineText = aMemStream.ReadLine()) != null)
				{
					aPageDisplay.Add(smiDisplayFileParser.ParseLine(aPageDisplay, aLineText, aDirectory));
				}
			}


			return aPageDisplay;
		}
	}
}
