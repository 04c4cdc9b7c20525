/*
 * Checks that a lower-case 'c' reaching the menu form's private key handler adds one reading with
 * systolic 130 to Program.FBpHistory. The shared history is swapped for a fresh one during the
 * test and restored afterwards, so readings already there neither disturb the count nor get
 * changed.
 */
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using ElsaFen.BpControl;
using Xunit;

namespace TangoUI.Tests
{
    public class ServiceKeyboardTests
    {
        [Fact]
        public void LowerCaseCTypedInTheMenuAddsATestReading()
        {
            smiBpCycleHistory lOld = Program.FBpHistory;
            Program.FBpHistory = new smiBpCycleHistory(10);
            try
            {
                // The form is made without running its constructor, so no window is created; the
                // handler is private and is reached by reflection.
                MenuForm lMenu = (MenuForm)FormatterServices.GetUninitializedObject(typeof(MenuForm));
                typeof(MenuForm).GetMethod("MenuForm_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(lMenu, new object[] { lMenu, new KeyPressEventArgs('c') });
                Assert.Equal(1, Program.FBpHistory.Count);
                Assert.Equal(130, Program.FBpHistory.Readings(0).Systolic);
            }
            finally
            {
                Program.FBpHistory = lOld;
            }
        }
    }
}
