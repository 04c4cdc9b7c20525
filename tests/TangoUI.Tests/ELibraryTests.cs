/*
 * Writes a page file and the bitmap it names into an Interface Notes topic folder, then checks the
 * elements the display file parser builds from it. Font and Brush lines set state that later Text
 * lines use. The Remark line and the Text line marked "no such font" add nothing, so seven lines
 * give three elements. The page's private element list is read by reflection, and the topic folder
 * is set aside before the test and removed in finally.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using TangoUI.Display;
using Xunit;

namespace TangoUI.Tests
{
    // The pages are parsed when the e-library menu draws them (tmdMenuUserDisplay.DrawSelf, which
    // needs the menu form); this calls the parser the same way, on a page in an Interface Notes topic.
    [Collection("device files")]
    public class ELibraryTests
    {
        [Fact]
        public void PageFileIsParsedIntoItsElements()
        {
            // The folder is made with forward slashes, while ParseFile is given the same path in
            // backslash form below.
            string lTopic = "/FlashDisk/ElsaFen/IFNotes/Cuff";
            UpdateTests.SetAside(lTopic);
            try
            {
                Directory.CreateDirectory(lTopic);
                using (Bitmap lLogo = new Bitmap(3, 2)) lLogo.Save(lTopic + "/logo.bmp", ImageFormat.Bmp);
                // In C# source "\\n" is a backslash followed by n in the file, and the parser must
                // turn it into a real newline (checked against "Cuff size\nadult").
                File.WriteAllLines(lTopic + "/Page1.Pge", new[] {
                    "Font 12 T Tahoma", "Brush 0 0 255", "Text 10 20 0 0 Cuff size\\nadult",
                    "Line 1 2 30 4 255 0 0 3", "Graphic 40 50 logo.bmp", "Text 1 1 1 0 no such font", "Remark" });
                Rectangle lBounds = new Rectangle(0, 61, 800, 480);

                // The bounds passed here are given to every element, as the Assert.All below
                // checks. The brush the Brush line makes becomes lPage.Brushes[0].
                smiDisplayPage lPage = smiDisplayFileParser.ParseFile(@"\FlashDisk\ElsaFen\IFNotes\Cuff\Page1.Pge", Brushes.Black, lBounds);
                List<smiDisplayElement> lElements = (List<smiDisplayElement>)typeof(smiDisplayPage).GetField("FElements", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lPage);

                Assert.Equal(3, lElements.Count);
                Assert.All(lElements, e => Assert.Equal(lBounds, e.Bounds));
                smiColorDisplayElementText lText = Assert.IsType<smiColorDisplayElementText>(lElements[0]);
                // The "T" after the size in the Font line yields a bold 12-point font, and the
                // Text line's element refers to the page's first brush.
                Assert.Equal(new object[] { 10, 20, "Cuff size\nadult", lPage.Brushes[0], 12f, true }, new object[] { lText.X, lText.Y, lText.Text, lText.Brush, lText.Font.Size, lText.Font.Bold });
                Assert.Equal(Color.FromArgb(0, 0, 255), ((SolidBrush)lPage.Brushes[0]).Color);
                smiDisplayElementLine lLine = Assert.IsType<smiDisplayElementLine>(lElements[1]);
                Assert.Equal(new object[] { 1, 2, 30, 4, Color.FromArgb(255, 0, 0) }, new object[] { lLine.X, lLine.Y, lLine.EndX, lLine.EndY, lLine.Color });
                smiDisplayElementImage lImage = Assert.IsType<smiDisplayElementImage>(lElements[2]);
                // The Graphic line's file name is resolved in the page's own folder, so logo.bmp
                // loads with its 3x2 size.
                Assert.Equal(new object[] { 40, 50, new Size(3, 2) }, new object[] { lImage.X, lImage.Y, lImage.Image.Size });
                // Empties the page before the finally block deletes the topic folder.
                lPage.ClearElements();
            }
            finally
            {
                // Paired with SetAside above, so the topic path is handed back even when an
                // assertion fails.
                UpdateTests.Remove(lTopic);
            }
        }
    }
}
