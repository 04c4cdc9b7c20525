/*
 * Tests menu drawing and menu actions on MenuForm objects created without running a constructor,
 * with only the fields each test touches set. Each test saves the Program statics it replaces and
 * restores them in finally. MenuActionTests joins the "device files" collection, so xUnit does not
 * run it in parallel with the other tests that share those statics and paths.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using ElsaFen;
using ElsaFen.BpControl;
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
            // The question box finds the selection labels through Program.FMenuForm, so a bare
            // form with only those two labels is put there.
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
                    // Drawing on the same Graphics after Draw fails if Draw left it disposed or
                    // unusable.
                    lGraphics.FillRectangle(Brushes.Black, 0, 0, 1, 1);
                }
            }
            finally
            {
                Program.FMenuForm = lOld;
            }
        }
    }

    [Collection("device files")]
    public class MenuActionTests
    {
        [Fact]
        public void DownloadWritesTheReadingsToUsbResultsAndClearEmptiesTheTable()
        {
            const string cResults = "/FlashDisk/ElsaFen/Results";
            const string cUsb = "/USB HD";
            smiBpCycleHistory lOldHistory = Program.FBpHistory;
            bool lOldLoaded = Program.FIsBpHistoryLoaded;
            TangoMdDebugSettings lOldDebug = Program.FDebugSettings;
            bool lOldMmHg = smiPressureSupport.IsPressureMmHg;
            // Pairs with UpdateTests.Remove in finally for the same two paths.
            UpdateTests.SetAside(cResults, cUsb);
            try
            {
                Directory.CreateDirectory(cUsb);
                Program.FDebugSettings = new TangoMdDebugSettings(new tmdDebugSettingsStore());
                smiPressureSupport.IsPressureMmHg = true;
                // One reading of 120/80/70, marked as loaded and not cancelled: the state the
                // download reads.
                Program.FBpHistory = new smiBpCycleHistory(Program.FBpHistoryMaxCount);
                Program.FBpHistory.FBpHistory.Add(new smiBpReading { Systolic = 120, Diastolic = 80, HeartRate = 70 });
                Program.FIsBpHistoryLoaded = true;
                Program.WantCancelBpHistoryLoad = false;
                MenuForm lMenu = (MenuForm)FormatterServices.GetUninitializedObject(typeof(MenuForm));
                GC.SuppressFinalize(lMenu);

                // Download Data runs this on a pool thread.
                typeof(MenuForm).GetMethod("DoDownloadDataToUsb", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lMenu, new object[] { null });
                // Single fails unless exactly one file was written under the USB Results folder.
                // Two lines are expected: a first line, then the reading with systolic, diastolic
                // and rate as 120,80,70.
                string[] lLines = File.ReadAllLines(Directory.GetFiles(cUsb + "/Results").Single());
                Assert.Equal(2, lLines.Length);
                Assert.Contains(",120,80,70,", lLines[1]);

                // Yes on the question shown when leaving the table.
                UserMessageMenu lQuestion = new UserMessageMenu(tmdCommonText.TitleClearMeasurementTable);
                lQuestion.Selections.Add(tmdCommonText.No);
                lQuestion.Selections.Add(tmdCommonText.Yes);
                // Index 1 is Yes, the answer that clears the table.
                lQuestion.CurrentIndex = 1;
                typeof(MenuForm).GetMethod("DoOnClearMeasurementTableUserMessage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lMenu, new object[] { lQuestion });
                Assert.Equal(0, Program.FBpHistory.Count);
                // Clearing also removes the Results folder on the flash disk.
                Assert.False(Directory.Exists(cResults));
                // After the answer is handled, the question's selection is back on No.
                Assert.Equal(tmdCommonText.No, lQuestion.Selections[lQuestion.CurrentIndex]);
            }
            finally
            {
                Program.FBpHistory = lOldHistory;
                Program.FIsBpHistoryLoaded = lOldLoaded;
                Program.FDebugSettings = lOldDebug;
                smiPressureSupport.IsPressureMmHg = lOldMmHg;
                UpdateTests.Remove(cResults, cUsb);
            }
        }

        [Fact]
        public void LanguageMenuListsOnlyLanguagesWhoseCultureFolderExists()
        {
            string lOldDirectory = Program.ProgramDirectory;
            string lDirectory = Path.Combine(Path.GetTempPath(), "tango-languages");
            Directory.CreateDirectory(Path.Combine(lDirectory, "fi-FI"));
            try
            {
                Program.ProgramDirectory = lDirectory;
                TangoMdSettings lSettings = new TangoMdSettings(new TangoMdSettingsStore(), new tmdCurrentAppSettings());
                // Only fi-FI exists under the temporary program directory, so Finnish is the one
                // listed language besides English, which needs no folder.
                Assert.Equal(new[] { "English", "Suomalainen" }, Enumerable.Range(0, lSettings.FLanguage.ChoiceCount).Select(lSettings.FLanguage.Choices));
                // The restart saves the language id of the chosen entry, found by the same index.
                Assert.Equal("fi-FI", TangoMdSettings.Languages[1].CultureName);
            }
            finally
            {
                Directory.Delete(lDirectory, true);
                Program.ProgramDirectory = lOldDirectory;
                // Built once more after the old directory is restored, so the language choices
                // taken from the folders match that directory for later tests.
                new TangoMdSettings(new TangoMdSettingsStore(), new tmdCurrentAppSettings());
            }
        }

        [Fact]
        public void StressSystemSettingKnowsTheIndexOfItsCustomChoice()
        {
            TangoMdSettings lSettings = new TangoMdSettings(new TangoMdSettingsStore(), new tmdCurrentAppSettings());
            // CustomProtocolIndex has to point at the Custom entry of the stress system choices.
            Assert.Equal(tmdStressSystems.Custom, lSettings.FStressSystem.Choices(lSettings.CustomProtocolIndex));
        }
    }
}
