using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

namespace TangoUI.Tests
{
    public class MenuTests
    {
        [Fact]
        public void MenuQuestionBoxDrawsOnTheSharedBufferGraphics()
        {
            // The language restart prompt and every other menu question draw through this box.
            MenuForm lOld = Program.FMenuForm;
            Program.FMenuForm = (MenuForm)FormatterServices.GetUninitializedObject(typeof(MenuForm));
            Program.FMenuForm.lblSelectionNormal = new Label();
            Program.FMenuForm.lblSelectionSelected = new Label();
            try
            {
                UserMessageMenu lMessage = new UserMessageMenu(tmdCommonText.ProgramRestartedLanguageChange);
                lMessage.Selections.Add(tmdCommonText.No);
                lMessage.Selections.Add(tmdCommonText.Yes);
                using (Bitmap lBitmap = new Bitmap(800, 480))
                using (Graphics lGraphics = Graphics.FromImage(lBitmap))
                {
                    lMessage.Draw(lGraphics);
                    lGraphics.FillRectangle(Brushes.Black, 0, 0, 1, 1);
                }
            }
            finally
            {
                Program.FMenuForm = lOld;
            }
        }
    }
}
