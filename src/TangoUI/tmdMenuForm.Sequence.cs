/*
 * Test helpers tied to the form's KeyPress. Escape closes the menu form, while "C" and "E" in
 * either case append a synthetic good reading or error reading to Program.FBpHistory. Both helpers
 * share FCycleCount, so each press changes the values or error code of the next one.
 */
using System;
using System.Windows.Forms;

using ElsaFen;
using ElsaFen.BpControl;

namespace TangoUI
{
    public partial class MenuForm
    {
        #region Constructor/destructor

        #endregion

        #region Methods

        #region Add Cycles to Bp table for testing
        private void AddCycleError()
        {
            // Error reading with the counter as its error code and zero values, stamped with the
            // current time.
            smiBpReading lReading = new smiBpReading();
            lReading.ErrorCode = FCycleCount;
            lReading.Systolic = 0;
            lReading.Diastolic = 0;
            lReading.HeartRateReading.Value = 0;
            lReading.DateTime = DateTime.Now;
            Program.FBpHistory.Add(lReading);
            FCycleCount++;
        }

        private void AddCycleHistory()
        {
            // Good reading whose values grow with the counter; the third press (count 2) gives
            // 132/92 with rate 62.
            smiBpReading lReading = new smiBpReading();
            lReading.ErrorCode = 0;
            lReading.Systolic = 130 + FCycleCount;
            lReading.Diastolic = 90 + FCycleCount;
            lReading.HeartRateReading.Value = 60 + FCycleCount;
            lReading.DateTime = DateTime.Now;
            Program.FBpHistory.Add(lReading);
            // calculate MAP
            for (int lIndex = 0; lIndex < Program.FBpHistory.Count; lIndex++)
            {
                if ((Program.FBpHistory.Readings(lIndex).ErrorCode == 0) && (0 < Program.FBpHistory.Readings(lIndex).SystolicReading.Value) && (0 < Program.FBpHistory.Readings(lIndex).DiastolicReading.Value))
                {
                    // MAP is recomputed for all readings as (sys + 2×dia)/3. For example, 130/90
                    // gives 103, using integer division. Readings that are not valid get
                    // cValueNotAvailable.
                    Program.FBpHistory.Readings(lIndex).Map = (Program.FBpHistory.Readings(lIndex).SystolicReading.Value + Program.FBpHistory.Readings(lIndex).DiastolicReading.Value * 2) / 3;
                }
                else
                {
                    Program.FBpHistory.Readings(lIndex).Map = smiReading.cValueNotAvailable;
                }
            }
            FCycleCount++;
        }

        private void MenuForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Upper-cased so that "c" and "C" both match.
            char lKey = Char.ToUpper(e.KeyChar);
            // 27 is the Escape character.
            if (27 == lKey)
            {
                this.Close();
                e.Handled = true;
                return;
            }
            if ('C' == lKey)
            {
                AddCycleHistory();
                return;
            }
            if ('E' == lKey)
            {
                this.AddCycleError();
                return;
            }
        }

        #endregion

        #endregion
    }
}
