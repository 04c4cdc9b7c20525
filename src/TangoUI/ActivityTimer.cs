/*
 * Keeps the device active by forcing the system power state on and resetting the system idle timer
 * through native coredll calls. ResetIdleTimer owns a Windows Forms timer whose tick calls the
 * static ResetTimer. StartTimer and StopTimer only enable or disable that timer, so nothing is
 * reset until StartTimer runs. TurnOffBackLight forces the user-idle state, and the next tick
 * forces the on state again.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TangoUI {
    class ActivityTimer {
        public ActivityTimer() {
        }

        public class ResetIdleTimer {
            [DllImport("coredll.dll")]
            static extern void SystemIdleTimerReset();

            const Int32 POWER_STATE_ON = 0x00010000;   // On state
            const Int32 POWER_STATE_OFF = 0x00020000;  // No power, screen is off
            const Int32 POWER_STATE_SUSPEND = 0x00200000;     // Suspend state
            const Int32 POWER_STATE_USERIDLE = 0x01000000;    // User idle state, backlight off
            const Int32 POWER_FORCE = 0x00001000;

            [DllImport("coredll.dll")]
            static extern Int32 SetSystemPowerState(string pwrState, Int32 pwrStateFlags, Int32 options);

            private Timer m_Timer;
            /// <summary>
            /// The interval is in milliseconds, and the new timer is disabled, so ticks begin only
            /// after StartTimer.
            /// </summary>
            public ResetIdleTimer(int milisec) {
                m_Timer = new Timer();
                m_Timer.Interval = milisec;
                m_Timer.Tick += new EventHandler(Timer_Tick);
            }

            static public void ResetTimer() {
                SetSystemPowerState(null, POWER_STATE_ON, POWER_FORCE);
                SystemIdleTimerReset();
            }

            static public void TurnOffBackLight() {
                SetSystemPowerState(null, POWER_STATE_USERIDLE, POWER_FORCE);
            }

            public void StartTimer() {
                m_Timer.Enabled = true;
            }

            public void StopTimer() {
                m_Timer.Enabled = false;
            }

            private void Timer_Tick(object sender, EventArgs e) {
                ResetTimer();
            }
        }
    }
}
