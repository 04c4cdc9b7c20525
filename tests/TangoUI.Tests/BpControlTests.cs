/*
 * Runs the BP control loop on a background thread against the demo BP module, sends an abort and
 * waits for its completion event. It then checks that a background data request is accepted again;
 * Stop in finally ends the loop whether or not the asserts pass.
 */
using System.IO.Ports;
using System.Threading;
using ElsaFen.BpControl;
using Xunit;

namespace TangoUI.Tests
{
    /// <summary>
    /// The BP control with the demo BP module behind it, as demo mode joins them.
    /// </summary>
    public class BpControlTests
    {
        [Fact]
        public void AcknowledgedAbortFreesTheBackgroundSlot()
        {
            smiBpControl lBp = new smiBpControl(new smiSerialPortBpDemo("COM3", 9600, Parity.None, 8, StopBits.One));
            new Thread(lBp.DoBpControl) { IsBackground = true }.Start();
            bool lIsAborted = false;
            // The handler is attached before the abort is sent, so the completion event cannot
            // come before it is there.
            lBp.OnAbortComplete += delegate { lIsAborted = true; };
            try
            {
                lBp.SetAbortCommand();
                Assert.True(ProgramRunTests.WaitFor(() => lIsAborted, 5));
                Assert.True(lBp.SetBackgroundCommand(smiCommandConstants.cCommandGetBpData));
            }
            finally
            {
                lBp.Stop();
            }
        }
    }
}
