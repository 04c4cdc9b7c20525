/*
 * Exercises the blood-pressure history on the device's results folder. Each Save adds one numbered
 * .SBP file, Load reads the files back into Program's history, and ExtraHistoryFileDeleter trims
 * the folder to Program.FBpHistoryMaxCount. Files gives the names in sorted order so the order can
 * be asserted. Both tests set the results folder aside first and remove it in finally, and the
 * second also restores the static maximum.
 */
using System.IO;
using System.Linq;
using ElsaFen.BpControl;
using Xunit;

namespace TangoUI.Tests
{
    [Collection("device files")]
    public class HistoryTests
    {
        private const string cResults = "/FlashDisk/ElsaFen/Results";

        private static string[] Files()
        {
            // Names are zero-padded to eight digits, so string order is the same as numeric order.
            return Directory.GetFiles(cResults, "*.SBP").Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ReadingsAreSavedAsNumberedFilesAndLoadedInTheBackground()
        {
            UpdateTests.SetAside(cResults);
            try
            {
                Directory.CreateDirectory("/FlashDisk");
                smiBpCycleHistory lHistory = new smiBpCycleHistory(Program.FBpHistoryMaxCount);
                lHistory.Clear();
                foreach (int lSystolic in new[] { 120, 130, 140 })
                {
                    // What Add does, without its pool thread.
                    lHistory.FBpHistory.Add(new smiBpReading { Systolic = lSystolic, Diastolic = 80 });
                    // Saving after each add gives one file per reading, numbered 1, 2, 3 in save
                    // order.
                    BpHistoryPersistence.Save(lHistory);
                }
                Assert.Equal(new[] { "00000001.SBP", "00000002.SBP", "00000003.SBP" }, Files());

                // A cancelled load leaves the history as it was.
                smiBpCycleHistory lBefore = Program.FBpHistory;
                Program.CancelBpHistoryLoad();
                // With the cancel flag raised, Load returns false and leaves the ref history
                // untouched, which Assert.Same checks against the object held before.
                Assert.False(BpHistoryPersistence.Load(ref Program.FBpHistory, true, ref Program.FWantCancelBpHistoryLoad));
                Assert.Same(lBefore, Program.FBpHistory);

                // The menu queues this on a pool thread.
                Program.FIsBpHistoryLoaded = false;
                // Called directly on the test thread, so the loaded flag and readings can be
                // checked without waiting.
                Program.DoLoadBpHistory(null);
                Assert.True(Program.FIsBpHistoryLoaded);
                // The readings come back in file-number order, which is the order they were saved.
                Assert.Equal(new[] { 120, 130, 140 }, Program.FBpHistory.FBpHistory.Select(r => r.Systolic));
            }
            finally
            {
                UpdateTests.Remove(cResults);
            }
        }

        [Fact]
        public void ExtraHistoryFilesAreDeletedDownToTheNewestMaximum()
        {
            int lMaxCount = Program.FBpHistoryMaxCount;
            UpdateTests.SetAside(cResults);
            try
            {
                Directory.CreateDirectory(cResults);
                // Five empty files, 00000001.SBP to 00000005.SBP.
                for (int i = 1; i <= 5; i++) File.WriteAllText(Path.Combine(cResults, i.ToString("D8") + ".SBP"), "");
                Program.FBpHistoryMaxCount = 3;

                // Constructing the deleter starts its work on a thread, and the test polls
                // IsThreadInProgress for up to 5 seconds.
                ExtraHistoryFileDeleter lDeleter = new ExtraHistoryFileDeleter(1);
                ProgramRunTests.WaitFor(() => !lDeleter.IsThreadInProgress, 5);

                // With a maximum of 3, the two lowest-numbered files go and the three newest stay.
                Assert.Equal(new[] { "00000003.SBP", "00000004.SBP", "00000005.SBP" }, Files());
            }
            finally
            {
                // Other tests in the collection read this static, so it goes back to its earlier
                // value.
                Program.FBpHistoryMaxCount = lMaxCount;
                UpdateTests.Remove(cResults);
            }
        }
    }
}
