/*
 * Checks the static unit switch of smiPressureSupport. In mmHg values print as whole numbers with
 * the unit "mmHg". In kPa they are kept as tenths and print with one decimal. The switch goes back
 * to mmHg in finally because other tests read it.
 */
using ElsaFen;
using Xunit;

namespace TangoUI.Tests
{
    public class PressureSupportTests
    {
        [Fact]
        public void PressuresAreShownInTheChosenUnit()
        {
            try
            {
                smiPressureSupport.IsPressureMmHg = true;
                Assert.Equal("120", smiPressureSupport.PressureValueToString(120));
                Assert.Equal("mmHg", smiPressureSupport.PressureUnitText);

                smiPressureSupport.IsPressureMmHg = false;
                // 120 mmHg is 16.0 kPa, returned as 160 tenths.
                Assert.Equal(160, smiPressureSupport.ConvertMmHgToKPaX10(120));
                Assert.Equal("16.0", smiPressureSupport.PressureValueToString(120));
                // 80 mmHg is about 10.67 kPa, shown as 10.7.
                Assert.Equal("10.7", smiPressureSupport.PressureValueToString(80));
                Assert.Equal("kPa", smiPressureSupport.PressureUnitText);
            }
            finally
            {
                smiPressureSupport.IsPressureMmHg = true;
            }
        }
    }
}
