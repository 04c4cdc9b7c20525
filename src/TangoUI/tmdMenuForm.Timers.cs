/*
 * Timer handler for verify calibration: while the cuff pressure screen is open, each 200 ms tick
 * queues an extended background command on the BP control requesting graph data.
 */
using System;
using System.Windows.Forms;

namespace TangoUI
{
    public partial class MenuForm
    {
        #region Constructor/destructor

        #endregion

        #region Methods

        #region Base class methods

        #endregion

        #region Event handlers
        private void tmrVerifyCalibration_Tick(object sender, EventArgs e)
        {
            Program.FMainForm.BpControl.SetBackgroundCommandExtended(0, 150, ElsaFen.BpControl.smiCommandConstants.cCommandGetGraphDataKSound);
        }
        #endregion

        #region Properties

        #endregion
        #endregion
    }
}
