/*
 * Calls MainForm's private button-sequence check by reflection, on a form whose constructor never
 * ran, with the pressed-key mask after each key change. It then reads the private flags that the
 * check sets. The sequence indexes are static fields set first, so each sequence starts as if its
 * first key were already down. The shared Program.FIsShowTestCodes is put back afterwards.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

namespace TangoUI.Tests
{
    [Collection("device files")] // with the other tests that use Program's static state
    public class DiagnosticsTests
    {
        private static void Field(string aName, object aValue)
        {
            // GetField returns null when no static non-public field has this name, and SetValue on
            // that null throws.
            typeof(MainForm).GetField(aName, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, aValue);
        }

        [Fact]
        public void HiddenSequencesOnTheMainScreenChooseTheConfigurationMenuAndToggleTestCodes()
        {
            MainForm lForm = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
            // The object was never built, so its finalizer is suppressed and cannot run on unset
            // state.
            GC.SuppressFinalize(lForm);
            MethodInfo lCheck = typeof(MainForm).GetMethod("CheckForButtonSequence", BindingFlags.Instance | BindingFlags.NonPublic);
            bool lOldTestCodes = Program.FIsShowTestCodes;
            try
            {
                // Menu pressed first: the button handler starts the menu sequences at their
                // second entry. Hold Menu; Up, Down; release.
                Field("FDiagnosticMenuSequenceIndex", 1);
                Field("FConfigurationMenuSequenceIndex", 1);
                Field("FToggleMapSequenceIndex", 1);
                // The masks follow the comment above: 0x01 is Menu, 0x20 Up and 0x08 Down. So 0x21
                // is Menu held with Up, and 0x09 is Menu held with Down.
                foreach (byte lKeys in new byte[] { 0x01, 0x21, 0x01, 0x09, 0x01, 0x00 }) lCheck.Invoke(lForm, new object[] { lKeys });
                Assert.True((bool)typeof(MainForm).GetField("FWantConfigurationMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lForm));
                Assert.False((bool)typeof(MainForm).GetField("FWantDiagnosticMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lForm));

                // Down pressed first: hold Down, press Up, release Down, release Up.
                Field("FTestCodeSequenceIndex", 1);
                foreach (byte lKeys in new byte[] { 0x08, 0x28, 0x20, 0x00 }) lCheck.Invoke(lForm, new object[] { lKeys });
                // Only a change is asserted, so the test passes whichever state the flag started
                // in.
                Assert.NotEqual(lOldTestCodes, Program.FIsShowTestCodes);
            }
            finally
            {
                Program.FIsShowTestCodes = lOldTestCodes;
            }
        }
    }
}
