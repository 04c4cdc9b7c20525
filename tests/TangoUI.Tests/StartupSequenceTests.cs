/*
 * Start-up key sequences are fed through Program.DoKeyChangedProcedure and the static flags they
 * set are checked. The factory-defaults test also checks that the settings store exists and the
 * debug store has a .bak copy afterwards. Both tests clear their flag in finally because Program's
 * state is shared. The "device files" collection keeps these tests from running alongside others
 * that use the same paths.
 */
using System.IO;
using Xunit;

namespace TangoUI.Tests
{
    [Collection("device files")]
    public class StartupSequenceTests
    {
        [Fact]
        public void FactoryDefaultsSequenceFromTheKeypadResetsTheStoredSettings()
        {
            string lFile = "/FlashDisk/ElsaFen/TangoUI.TangoMdSettingsStore.smi";
            string lDebugFile = "/FlashDisk/ElsaFen/TangoUI.tmdDebugSettingsStore.smi";
            // Any existing settings files are moved aside first so the test starts without them;
            // Remove in finally deletes what the run made and puts them back.
            UpdateTests.SetAside(lFile, lFile + ".bak", lDebugFile, lDebugFile + ".bak");
            try
            {
                Directory.CreateDirectory("/FlashDisk/ElsaFen");
                Program.FWantFactoryDefaults = false;
                // Keys arrive active-low from the keypad, with no current form during start-up.
                foreach (uint lKeys in new uint[] { 0x10, 0x30, 0x10, 0x30, 0x10, 0x18, 0x10, 0x00 })
                {
                    // Inverting and masking to six bits turns each pressed-high pattern into
                    // active-low input; for example 0x10 becomes 0x2F, and the closing 0x00
                    // becomes 0x3F, all keys released.
                    Program.DoKeyChangedProcedure(~lKeys & 0x3F);
                }
                Assert.True(Program.FWantFactoryDefaults && File.Exists(lFile) && File.Exists(lDebugFile + ".bak"));
            }
            finally
            {
                Program.FWantFactoryDefaults = false;
                UpdateTests.Remove(lFile, lFile + ".bak", lDebugFile, lDebugFile + ".bak");
            }
        }

        [Fact]
        public void SerialAnalyzerSequenceWithoutTheSplashScreenSetsTheModeAsWhileAsleep()
        {
            // After the first activation the splash screen is gone; asleep there is no current form.
            Assert.Null(MainForm.FSplashScreen);
            Program.FIsSerialAnalyzerMode = false;
            try
            {
                // The pattern alternates 0x10 and 0x11 three times, then 0x10 and release, and
                // differs from the factory-defaults pattern above.
                foreach (uint lKeys in new uint[] { 0x10, 0x11, 0x10, 0x11, 0x10, 0x11, 0x10, 0x00 })
                {
                    Program.DoKeyChangedProcedure(~lKeys & 0x3F);
                }
                Assert.True(Program.FIsSerialAnalyzerMode);
            }
            finally
            {
                Program.FIsSerialAnalyzerMode = false;
            }
        }
    }
}
