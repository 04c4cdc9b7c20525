using System.IO;
using System.Runtime.Serialization;
using ElsaFen;
using Xunit;

namespace TangoUI.Tests
{
    [Collection("device files")]
    public class SettingsPersistenceTests
    {
        // MainForm loads the settings at start with LoadProgramConfiguration, which uses nothing of
        // the form itself: it runs here on a form that was never built.
        private static TangoMdSettingsStore LoadAtStart(ref bool aIsReset)
        {
            return ((MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm))).LoadProgramConfiguration(ref aIsReset);
        }

        [Fact]
        public void SavedSettingsAreLoadedAtTheNextStartFromTheFileOrItsBackup()
        {
            string lFile = "/FlashDisk/ElsaFen/TangoUI.TangoMdSettingsStore.smi";
            string lDebugFile = "/FlashDisk/ElsaFen/TangoUI.tmdDebugSettingsStore.smi";
            UpdateTests.SetAside(lFile, lFile + ".bak", lDebugFile, lDebugFile + ".bak");
            try
            {
                Directory.CreateDirectory("/FlashDisk");
                Program.FAppSettingStore = new TangoMdSettingsStore { FInterval = 3, FAlarmSystolicHigh = 200 };
                Program.FDebugSettingsStore = new tmdDebugSettingsStore();
                Program.SaveSettings();
                bool lIsReset = true;

                TangoMdSettingsStore lLoaded = LoadAtStart(ref lIsReset);
                Assert.True(lLoaded.FInterval == 3 && lLoaded.FAlarmSystolicHigh == 200 && lLoaded.FMaxInflate == 16 && !lIsReset);

                // A primary that no longer reads is replaced by the backup, and written again from it.
                File.WriteAllText(lFile, "<TangoMdSettingsStore");
                lLoaded = LoadAtStart(ref lIsReset);
                Assert.True(lLoaded.FInterval == 3 && lLoaded.FAlarmSystolicHigh == 200 && !lIsReset);
                TangoMdSettingsStore lReread = new TangoMdSettingsStore();
                Assert.True(smiConfigStore.LoadConfiguration(ref lReread, @"\FlashDisk\ElsaFen", string.Empty) && lReread.FInterval == 3);

                // Values that no longer match their check value are refused in both files: defaults.
                lReread.FInterval = 9;
                smiConfigStore.SaveConfiguration(lReread, @"\FlashDisk\ElsaFen", string.Empty, true);
                lLoaded = LoadAtStart(ref lIsReset);
                Assert.True(lLoaded.FInterval == 0 && lLoaded.FAlarmSystolicHigh == 0 && lIsReset);
                Assert.Equal(TangoMdSettingsCheck.CreateCheckValue(lLoaded), lLoaded.FCheckValue);
            }
            finally
            {
                UpdateTests.Remove(lFile, lFile + ".bak", lDebugFile, lDebugFile + ".bak");
            }
        }
    }
}
