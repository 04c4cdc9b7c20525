/*
 * Maps stored setting indexes to date and time format strings, applies a changed settings object
 * to timers, screen state and pending module commands, and rebuilds the stress-system serial link
 * when its protocol settings change. UpdateSettings drives most of this: it reads each setting's
 * IsChanged flag, raises need-send flags or redraws, clears the flags it handled and ends by
 * calling LoadStressSystem. LoadStressSystem picks a protocol handler and line framing and, on
 * hardware held to eight data bits, installs byte transforms that rewrite bit 7 in software to
 * imitate seven-bit framings. The module helpers busy-wait on wall-clock time while sending a
 * foreground command and polling its completion flags, and ContinueGetBpFirmwareVersion expects
 * StartGetBpFirmwareVersion to have run first. LoadProgramConfiguration chooses between a main and
 * a backup settings file by their check values and falls back to defaults.
 */
using System;
using System.Windows.Forms;

using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.Tango;

namespace TangoUI
{
    /// <summary>
    /// Tango main form.
    /// </summary>
    public partial class MainForm : TangoMdBase
    {
        #region Private Methods

        #region Handle Program Configuration Read/Write

        /// <summary>
        /// Casts the stored choice index straight to DateFormat, so the order of the date choices
        /// must match the enum; any index that is neither of the two named cases, out-of-range
        /// values included, falls through to the month-first string.
        /// </summary>
        internal string GetDateFormatString(int aIndex)
        {
            switch ((DateFormat)aIndex)
            {
                case DateFormat.DDMMYYYY:
                    {
                        return tmdCommonText.DateFormatDDMMYYYY;
                    }
                case DateFormat.DDMMMYYYY:
                    {
                        return tmdCommonText.DateFormatDDMMMYYYY;
                    }
                default:
                    {
                        return tmdCommonText.DateFormatMMDDYYYY;
                    }
            }
        }

        /// <summary>
        /// Same pattern as the date lookup: the index is cast to TimeFormat, and anything that is
        /// not one of the three named cases, including unknown indexes, yields the 24-hour
        /// hours-and-minutes string.
        /// </summary>
        internal string GetTimeFormatString(int aIndex)
        {
            switch ((TimeFormat)aIndex)
            {
                case TimeFormat.HHMMAmPm:
                    {
                        return tmdCommonText.TimeFormatHHMMAmPm;
                    }
                case TimeFormat.HHMMSS24Hr:
                    {
                        return tmdCommonText.TimeFormatHHMMSS24Hr;
                    }
                case TimeFormat.HHMMSSAmPm:
                    {
                        return tmdCommonText.TimeFormatHHMMSSAmPm;
                    }
                default:
                    {
                        return tmdCommonText.TimeFormatHHMM24Hr;
                    }
            }
        }
        #endregion Handle Program Configuration Read/Write

        #region Handle Changes Setup Parameters

        /// <summary>
        /// Copies the interval into FInterval and, when the interval timer already exists, gives it
        /// a new period from GetIntervalTickCount; a null timer is left for later code to create.
        /// </summary>
        private void SetUpReadingInterval(TangoMdSettings aSettings)
        {
            this.FInterval = aSettings.FInterval.CurrentIntValue;
            if (null != FTimerBpInterval)
            {
                FTimerBpInterval.TimeoutPeriod = GetIntervalTickCount(this.FInterval);
            }

            // Comparing the shown text first means an unchanged interval costs no redraw; when it
            // differs, the extra-info background is refreshed before the labels are drawn so the
            // new text is not painted over the old, and FIsNeedScreenRedraw asks for the screen to
            // be pushed out later.
            if (FScreen.DisplayInterval.Text != aSettings.FInterval.CurrentValueText)
            {
                FScreen.DisplayInterval.Text = aSettings.FInterval.CurrentValueText;
                Program.FOffscreen.RefreshBackground(FScreen.ExtraInfoBounds);
                FScreen.DrawExtraInfoLabels();
                this.FIsNeedScreenRedraw = true;
            }
        }

        /// <summary>
        /// Update setup/configuration parameters.
        /// Called by subform tmdScreenSetup
        /// </summary>
        /// <param name="aSettings"></param>
        public void UpdateSettings(TangoMdSettings aSettings)
        {
            // Restarted here and again at the end of the method, so its period counts from when
            // all the settings work below has finished.
            FTimerIsAbortingBp.Restart();

            // Choice index 0 means shrinking is off and the timer is stopped; otherwise the value
            // is minutes turned into milliseconds, e.g. 5 minutes gives 5 × 1000 × 60 = 300000.
            if (aSettings.FBpShrinkAfterPeriod.CurrentIndex != 0)
            {
                //need convert minutes to ms
                FTimerBpShrink.TimeoutPeriod = Convert.ToUInt32(aSettings.FBpShrinkAfterPeriod.CurrentIntValue) * 1000 * 60;
                // Only a timer that is not counting and a reading with a positive systolic value
                // on screen start a new countdown, so a countdown already running keeps its
                // original start.
                if ((TickCountTimerStatus.NeverExpire == FTimerBpShrink.TimerStatus) && (0 < FScreen.BpReading.Systolic))
                {
                    FTimerBpShrink.Restart();
                }
            }
            else
            {
                FTimerBpShrink.StopTiming(false);
            }

            // Same rule as the shrink timer: index 0 stops the reset timer, any other choice is
            // minutes converted to milliseconds, and the countdown is started only when idle and a
            // reading is shown.
            if (aSettings.FBpResetAfterPeriod.CurrentIndex != 0)
            {
                //need convert minutes to ms
                FTimerBpReset.TimeoutPeriod = Convert.ToUInt32(aSettings.FBpResetAfterPeriod.CurrentIntValue) * 1000 * 60;
                if ((TickCountTimerStatus.NeverExpire == FTimerBpReset.TimerStatus) && (0 < FScreen.BpReading.Systolic))
                {
                    FTimerBpReset.Restart();
                }
            }
            else
            {
                FTimerBpReset.StopTiming(false);
            }

            // A change of main display view sends the graph selection back to reading number 0 and
            // clears the flag so this happens once per change.
            if (aSettings.FMainBpDisplayView.IsChanged)
            {
                aSettings.FMainBpDisplayView.IsChanged = false;
                FCurrentGraphSelectionReadingNumber = 0;
            }

            if (Program.FDebugSettings.FIsMapAllowed.IsChanged)
            {
                // Production flags are copied from the debug settings only when they changed, so
                // values set elsewhere are not overwritten on every call.
                tmdProductionParameters.IsMapAllowed = Program.FDebugSettings.FIsMapAllowed.GetCurrentBooleanValue();
            }

            if (Program.FDebugSettings.FIsSpO2Allowed.IsChanged)
            {
                tmdProductionParameters.IsSpO2Allowed = Program.FDebugSettings.FIsSpO2Allowed.GetCurrentBooleanValue();
            }

            // Index 1 selects the graph view; every other index means the non-graph view.
            IsGraphMainBpDisplay = (aSettings.FMainBpDisplayView.CurrentIndex == 1);

            if (aSettings.FBpPressureUnits.IsChanged)
            {
                // Units are reapplied before the flag is cleared, so the change is acted on once.
                SetBpPressureUnits();
                aSettings.FBpPressureUnits.IsChanged = false;
            }

            //set to general and time formats as might have been changed
            Program.FDateDisplayFormat = this.GetDateFormatString(Program.FAppSettings.FDateFormat.CurrentIndex);
            // Both format strings are recomputed on every call from the application settings, not
            // from aSettings, since either may have changed.
            Program.FTimeDisplayFormat = this.GetTimeFormatString(Program.FAppSettings.FTimeFormat.CurrentIndex);

            // CheckForSysOnly gets the new settings first, and SetDisplayToSysOnly is then given
            // FIsSysOnly, so the display follows the field as it stands after that check.
            CheckForSysOnly(aSettings);
            SetDisplayToSysOnly(this.FIsSysOnly, false);

            FInterval = aSettings.FInterval.CurrentIntValue;
            // Unlike SetUpReadingInterval, a changed interval only stops the interval timer here
            // and sets no new period on it.
            if (aSettings.FInterval.IsChanged)
            {
                aSettings.FInterval.IsChanged = false;
                FTimerBpInterval.StopTiming(false);
            }

            // True only for one production variant when the chosen safety-delay index equals the
            // index of the choice whose text is the off text; every other variant keeps the delay.
            FIsIgnoreInterBpSafetyDelay	= (tmdProductionParameters.VariantBelrilix == tmdProductionParameters.TangoVariant && (aSettings.FSafetyDelay.CurrentIndex == aSettings.FSafetyDelay.IndexOfChoice(tmdCommonText.SafetyDelayOff)));

            //HR alarms, also used for TR alarms in Tango-U mode
            FScreen.AlarmLimitHeartRateHigh = aSettings.FAlarmHeartRateHigh.CurrentIntValue;
            FScreen.AlarmLimitHeartRateLow = aSettings.FAlarmHeartRateLow.CurrentIntValue;
            // The beeper choice index is cast directly to tmdBeeper, so the choice list order must
            // match that enum.
            FBeeper = ((tmdBeeper)(aSettings.FBeeper.CurrentIndex));

            //Get ecg waveform mode (Ecg or Pleth)
            SetWaveformDisplay((tmdCommonText.WaveDisplayEcg == aSettings.FWaveformDisplay.CurrentValueText), FIsStressSystemConnected);

            //Set dump pressure
            if (aSettings.FDumpPressure.IsChanged)
            {
                // Each changed module parameter only raises a need-send flag here, leaving the
                // command to be sent later; IsChanged is cleared right after so the next
                // UpdateSettings does not queue the same change again.
                SetNeedSendDumpPressure(true);
                aSettings.FDumpPressure.IsChanged = false;
            }

            //Set initial inflate
            if (aSettings.FInitialInflateAus.IsChanged || aSettings.FInitialInflateOsc.IsChanged)
            {
                // Both initial-inflate settings feed one command, so a change to either raises one
                // flag and both change flags are cleared together.
                SetNeedSendInitialInflate(true);
                aSettings.FInitialInflateAus.IsChanged = false;
                aSettings.FInitialInflateOsc.IsChanged = false;
            }

            //Set max inflate
            if (aSettings.FMaxInflate.IsChanged)
            {
                SetNeedSendMaxInflate(true);
                aSettings.FMaxInflate.IsChanged = false;
            }

            //Set bin skip
            if (aSettings.FBinSkip.IsChanged)
            {
                SetNeedSendSetBinSkip(true);
                aSettings.FBinSkip.IsChanged = false;
            }

            //Set EcgDelay
            if (aSettings.FEcgDelay.IsChanged)
            {
                SetNeedSendSetEcgDelay(true);
                aSettings.FEcgDelay.IsChanged = false;
            }

            if (aSettings.FEcgGain.IsChanged || aSettings.FKSoundGain.IsChanged)
            {
                // ECG gain and K-sound gain share one command, so either change sends both and
                // both flags are cleared.
                SetNeedSendSetEKGain(true);
                aSettings.FEcgGain.IsChanged = false;
                aSettings.FKSoundGain.IsChanged = false;
            }

            if (aSettings.FDeflateRate.IsChanged)
            {
                SetNeedSendDeflateRate(true);
                aSettings.FDeflateRate.IsChanged = false;
            }

            // A change of the systolic or diastolic high limit re-runs the alarm check on every
            // stored reading of the current study; with no study or no readings nothing is
            // checked.
            if ((aSettings.FAlarmSystolicHigh.IsChanged || aSettings.FAlarmDiastolicHigh.IsChanged)
                && (null != FStudyInfo)
                && 0 < FStudyInfo.BpReadings.Count)
            {
                for (int i = 0; i < FStudyInfo.BpReadings.Count; i++)
                {
                    CheckReadingForAlarms(FStudyInfo.BpReadings[i], 0, false);
                }
            }
            // LoadStressSystem is called without force, so it returns at once unless the stress
            // system, custom protocol or ECG trigger setting is flagged as changed.
            CheckForShrunkBp();
            LoadStressSystem(false);

            // Index 0 switches the inactivity sleep off; otherwise the minutes value is multiplied
            // by cOneMinuteSecondCount to get seconds, turned into a timeout period and the timer
            // is restarted from now.
            if (0 == Program.FAppSettings.FPowerOffInactivityPeriod.CurrentIndex)
            {
                this.FTimerSleepAfter.StopTiming(false);
            }
            else
            {
                this.FTimerSleepAfter.Restart(this.FTimerSleepAfter.ConvertSecondsToTimeoutPeriod(Program.FAppSettings.FPowerOffInactivityPeriod.CurrentIntValue * cOneMinuteSecondCount));
            }

            // The graph label shows the double-product text when that choice is selected and the
            // heart-rate text for any other choice.
            if (Program.FAppSettings.FGraphDisplayHrOrDp.CurrentValueText == tmdCommonText.GraphDisplayDoubleProduct)
            {
                this.FScreen.SetLabelTextGraphViewSelectedHeartRate(tmdCommonText.GraphDisplayDoubleProduct);
            }
            else
            {
                this.FScreen.SetLabelTextGraphViewSelectedHeartRate(tmdCommonText.GraphDisplayHeartRate);
            }

            FTimerIsAbortingBp.Restart();
        }
        #endregion Handle Changes Setup Parameters

        #region Handle Stress System Changes and Communications

        /// <summary>
        /// A transmit-buffer-full error takes the COM1 stress link offline through
        /// SetStressSystemCommLink with false; every error type, that one included, is logged with
        /// its event type.
        /// </summary>
        private void DoOnUsbSerialPortErrorReceived(Object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
        {
            if (System.IO.Ports.SerialError.TXFull == e.EventType)
            {
                Program.SetStressSystemCommLink(Program.FCom1SerialPort, false);
            }
            Program.LogException(-1000, string.Format("USB serial error: {0}", e.EventType));
        }

        /// <summary>
        /// Logging hook for raw received bytes, used only in serial analyzer mode; it returns
        /// quietly when there is no machine or no logger and passes aCount as the byte count to
        /// log.
        /// </summary>
        private void DoLogStressSystemReceiveRawBytes(uint aOffset, uint aCount, byte[] aBytes)
        {
            if (null == BpMachine)
            {
                return;
            }
            if (null == BpMachine.Logger)
            {
                return;
            }
            BpMachine.Logger.LogByteArray(smiLoggerStatusLevel.Info, "SSystem rcvd:<", Convert.ToInt32(aCount), ref aBytes);
        }

        /// <summary>
        /// Mirror of the receive hook for bytes sent to the stress system, with the same early
        /// returns.
        /// </summary>
        private void DoLogStressSystemSendRawBytes(uint aOffset, uint aCount, byte[] aBytes)
        {
            if (null == BpMachine)
            {
                return;
            }
            if (null == BpMachine.Logger)
            {
                return;
            }
            BpMachine.Logger.LogByteArray(smiLoggerStatusLevel.Info, "SSystem send:>", Convert.ToInt32(aCount), ref aBytes);
        }

        private Boolean Is7BitParityOdd(byte aByte)
        {
            /// <summary>
            /// Odd number of 1 bits [0..6] doesn't count parity bit [7]
            /// </summary>
            /// <param name="aByte"></param>
            /// <returns></returns>
            byte b = 0;
            // Counts the set bits among bits 0 to 6 one mask at a time; bit 7 is never tested, so
            // 0xC1 and 0x41 give the same count of 2.
            if (0 != (0x01 & aByte)) { b++; }
            if (0 != (0x02 & aByte)) { b++; }
            if (0 != (0x04 & aByte)) { b++; }
            if (0 != (0x08 & aByte)) { b++; }
            if (0 != (0x10 & aByte)) { b++; }
            if (0 != (0x20 & aByte)) { b++; }
            if (0 != (0x40 & aByte)) { b++; }
            // Only the lowest bit of the count decides: 0x43 has three low bits set and gives
            // true, 0x41 has two and gives false.
            return (0 != (b & 0x01)); // odd when LSB is ON
        }

        /// <summary>
        /// If during our UART's tx/rx, we either need to do software parity
        /// calculation or transformation, or use a custom UART hardware
        /// transformation.  The following routines are used for testing
        /// converting 7Even1 from device to normal serial mode during Rx.
        /// 
        /// Perform transformation in software TX/RX
        /// </summary>
        /// <param name="aByte"></param>
        /// <returns></returns>
        public Boolean Is8BitParityEven(byte aByte)
        {
            // True when all eight bits hold an even number of ones: with the low seven odd, bit 7
            // must be set. E.g. 0xC3 gives true, 0x43 gives false, 0x41 gives true.
            return Is7BitParityOdd(aByte) ? (0 != (0x80 & aByte)) : (0 == (0x80 & aByte));
        }

        /// <summary>
        /// 
        /// Will compare 8Bit parity to 7Bit parity, and toggle off parity
        /// bit if 8Bit parity matches 7Bit argh stupid stress system using
        /// 7Even1 instead of 8Even1.
        /// 
        /// </summary>
        /// <param name="aCount"></param>
        /// <param name="aBytes"></param>
        public void DoTransformReceiveCom8None1To7Even1(ref uint aCount, ref byte[] aBytes)
        {
            // Works in place on the first aCount bytes and leaves aCount unchanged, so the caller
            // sees the same buffer and length.
            for (int i = 0; i < aCount; i++)
            {
                Is8BitParityEven(aBytes[i]);
                // A 7E1 frame (start, 7 data, parity, stop) is as long as an 8N1 frame, so the
                // parity bit lands in bit 7; clearing it leaves the data, e.g. 0xC3 becomes 0x43.
                aBytes[i] &= 0x7F; //remove unnecessary parity bit
            }
        }

        /// <summary>
        /// 
        /// Ignores any parity state on input, converts output parity to
        /// match parity of upper 7 bits in order to emulate 7Even1 device.
        /// 
        /// </summary>
        /// <param name="aCount"></param>
        /// <param name="aBytes"></param>
        public void DoTransformSendCom7Even1To8None1(ref uint aCount, ref byte[] aBytes)
        {
            // Builds the parity bit a 7E1 line would carry and puts it in bit 7 so an 8N1 port
            // sends the same frame; any incoming bit 7 is overwritten.
            for (int i = 0; i < aCount; i++)
            {
                if (Is7BitParityOdd(aBytes[i]))
                {
                    // Low seven bits odd, so bit 7 is set to make the ones even, e.g. 0x43 becomes
                    // 0xC3.
                    aBytes[i] |= 0x80;
                }
                else
                {
                    // Low seven bits already even, so bit 7 is cleared, e.g. 0xC1 becomes 0x41.
                    aBytes[i] &= 0x7F;
                }
            }
        }

        /// <summary>
        /// 
        /// Same as previous but assume 7None2, instead of 7Even1.
        /// 
        /// </summary>
        /// <param name="aCount"></param>
        /// <param name="aBytes"></param>
        public void DoTransformReceiveCom8None1To7None2(ref uint aCount, ref byte[] aBytes)
        {
            // In a 7N2 frame the first stop bit falls where an 8N1 port reads bit 7, so it is
            // dropped and only the seven data bits remain.
            for (int i = 0; i < aCount; i++)
            {
                aBytes[i] &= 0x7F; //remove unnecessary parity bit
            }
        }

        /// <summary>
        /// Setting bit 7 on every byte sends a mark bit before the single 8N1 stop bit, which on
        /// the line matches a seven-bit frame with two stop bits.
        /// </summary>
        public void DoTransformSendCom7None2To8None1(ref uint aCount, ref byte[] aBytes)
        {
            for (int i = 0; i < aCount; i++)
            {
                aBytes[i] |= 0x80;
            }
        }

        /// <summary>
        /// 
        /// Called when Stress System is changed.  Change the protocol handler data receiver, serial port
        /// parameters including portname, command buffer if applicable.  Several protocols support ecg
        /// trigger, so change ecg trigger detection method if applicable.
        /// 
        /// </summary>
        /// <param name="aWantForceChange">Whether to change stress system handler wihtout testing for differences.</param>
        private void LoadStressSystem(Boolean aWantForceChange)
        {
            // Used only in the USB log message; it keeps this text if no USB name is looked up.
            string vPortName = "None";

            // Without force the method does nothing unless at least one of the three stress
            // settings is flagged as changed.
            if (!aWantForceChange
                && !Program.FAppSettings.FStressSystem.IsChanged
                && !Program.FAppSettings.FCustomProtocol.IsChanged
                && !Program.FAppSettings.FEcgTrigger.IsChanged
                )
            {
                return;
            }

            // Receive callbacks are cleared on every existing port before the handler is replaced,
            // so incoming bytes do not reach the old handler during the switch.
            if (null != Program.FStressSerialPort)
            {
                Program.FStressSerialPort.OnReceiveData = null;
            }

            if (null != Program.FUsbSerialPort)
            {
                Program.FUsbSerialPort.OnReceiveData = null;
            }

            if (null != Program.FCom1SerialPort)
            {
                Program.FCom1SerialPort.OnReceiveData = null;
            }

            //determine which stress system protocol to load, case for custom option
            StressSystem vStressSystem = tmdStressSystems.GetStressSystem(Program.FAppSettings.FStressSystem.CurrentIndex);
            EcgTrigger vEcgTrigger;
            StressProtocol vStressProtocol;
            if (StressSystem.Custom == vStressSystem)
            {
                vStressProtocol = tmdStressProtocols.GetStressProtocol(Program.FAppSettings.FCustomProtocol.CurrentValueText);
                vEcgTrigger = tmdStressProtocols.GetEcgTrigger(Program.FAppSettings.FEcgTrigger.CurrentValueText);
            }
            else
            {
                tmdStressProtocols.GetStressProtocolFromStressSystem(vStressSystem, out vStressProtocol, out vEcgTrigger);
            }

            //instantiate protocol handler
            Program.FStressSystem = tmdStressProtocols.CreateStressSystemHandler(vStressProtocol, Program.FStressSystem);

            // Only this handler type combined with a serial-sync trigger gets the trigger-detect
            // callback wired to SetSerialEcgTrigger and the serial trigger direction set.
            if ((Program.FStressSystem is tmdProtocolFukuda) && (EcgTrigger.SerialSync == vEcgTrigger))
            {
                ((tmdProtocolFukuda)Program.FStressSystem).FOnEcgTriggerDetect = new tmdProtocolFukuda.SetEcgTriggerDetectDelegate(SetSerialEcgTrigger);
                TangoHwSupport.SetSerialEcgTriggerDirection(true);
            }

            // With no handler the failure is logged and all port setup is skipped, but the
            // need-send flags, trigger and flag clearing below still run.
            if (null == Program.FStressSystem)
            {
                Program.LogException(-1000, string.Format("No stress system in LoadStressSystem\nStress Index:{0}\n{1}", Program.FAppSettings.FStressSystem.CurrentIndex, vStressSystem));
            }
            else
            {
                // The USB link is created only once, and only when the registry marks the stress
                // port as USB; an empty port name leaves it null and later USB steps are skipped.
                if ((null == Program.FUsbSerialPort) && Program.GetRegistryStressSystemPortIsUsb())
                {
                    vPortName = Program.GetUsbComPortName();
                    if (!string.IsNullOrEmpty(vPortName))
                    {
                        Program.FUsbSerialPort = new smiSerialCommLink(vPortName, 9600, new ProcessBytesDelegate(Program.FStressSystem.ProcessCharacters));
                    }

                    if (null != Program.FUsbSerialPort)
                    {
                        Program.FUsbSerialPort.SetErrorReceivedHandler(new System.IO.Ports.SerialErrorReceivedEventHandler(this.DoOnUsbSerialPortErrorReceived));
                    }
                }

                // The COM1 link is created once, by its name.
                if (null == Program.FCom1SerialPort)
                {
                    Program.FCom1SerialPort = new smiSerialCommLink("COM1", 9600, new ProcessBytesDelegate(Program.FStressSystem.ProcessCharacters));
                }

                // Receive callbacks were cleared above, so they are pointed at the new handler
                // here, covering ports that already existed before this call.
                if (null != Program.FUsbSerialPort)
                {
                    Program.FUsbSerialPort.OnReceiveData = new ProcessBytesDelegate(Program.FStressSystem.ProcessCharacters);
                }
                Program.FCom1SerialPort.OnReceiveData = new ProcessBytesDelegate(Program.FStressSystem.ProcessCharacters);

                //determine COM comms parameters
                int vBaudRate;
                System.IO.Ports.Parity vParity;
                int vDataBits;
                System.IO.Ports.StopBits vStopBits;
                // Line framing per protocol: baud rate, parity, data bits and stop bits; any
                // protocol not listed uses 9600 baud, 8 data bits, no parity, one stop bit.
                switch (vStressProtocol)
                {
                    case (StressProtocol.ElsaFen):
                        {
                            vBaudRate = 2400;
                            vParity = System.IO.Ports.Parity.Even;
                            vDataBits = 8;
                            vStopBits = System.IO.Ports.StopBits.One;
                            break;
                        }
                    case (StressProtocol.Bosch):
                        {
                            vBaudRate = 2400;
                            vParity = System.IO.Ports.Parity.None;
                            vDataBits = 8;
                            vStopBits = System.IO.Ports.StopBits.One;
                            break;
                        }
                    case (StressProtocol.Ergoline):
                        {
                            vBaudRate = 4800;
                            vParity = System.IO.Ports.Parity.None;
                            vDataBits = 8;
                            vStopBits = System.IO.Ports.StopBits.One;
                            break;
                        }
                    case (StressProtocol.Solberel):
                        {
                            vBaudRate = 1200;
                            vParity = System.IO.Ports.Parity.Even;
                            vDataBits = 7;
                            vStopBits = System.IO.Ports.StopBits.One;
                            break;
                        }
                    case (StressProtocol.NihonKohden):
                        {
                            vBaudRate = 1200;
                            vParity = System.IO.Ports.Parity.Even;
                            vDataBits = 7;
                            vStopBits = System.IO.Ports.StopBits.One;
                            break;
                        }
                    case (StressProtocol.Biosound):
                        {
                            vBaudRate = 1200;
                            vParity = System.IO.Ports.Parity.None;
                            vDataBits = 7;
                            vStopBits = System.IO.Ports.StopBits.Two;
                            break;
                        }
                    case (StressProtocol.Bosostron):
                        {
                            vBaudRate = 1200;
                            vParity = System.IO.Ports.Parity.None;
                            vDataBits = 8;
                            vStopBits = System.IO.Ports.StopBits.One;
                            break;
                        }
                    case (StressProtocol.FukudaDenshi):
                        {
                            vBaudRate = 4800;
                            vParity = System.IO.Ports.Parity.Even;
                            vDataBits = 7;
                            vStopBits = System.IO.Ports.StopBits.One;
                            break;
                        }
                    default:
                        {
                            vBaudRate = 9600;
                            vParity = System.IO.Ports.Parity.None;
                            vDataBits = 8;
                            vStopBits = System.IO.Ports.StopBits.One;
                            break;
                        }
                }

                //Get PXA status, if true implies TangoPC else implies TangoM/Z.
                //Tango11M/Z can only support 8data bits, so if n is lessthan 8 bit, must do software hack for M/Z
                Program.FCom1SerialPort.OnTransformReceiveData = null;
                // Both transform hooks are cleared before choosing, so a transform from an earlier
                // protocol never stays on a framing that does not need it.
                Program.FCom1SerialPort.OnTransformSendData = null;

                // A PXA CPU, or any framing with 8 or more data bits, uses the framing as given;
                // otherwise seven-bit framings are emulated on an 8N1 port.
                if (TangoHwSupport.GetIsCpuPxa(true) || 8 <= vDataBits)
                {
                    Program.FCom1SerialPort.SetPortParameters(vBaudRate, vParity, vDataBits, vStopBits);
                }
                else
                {
                    // E.g. a 7E1 protocol at 1200 baud opens COM1 as 1200 8N1 with the parity
                    // transforms; any seven-bit framing other than 7E1 or 7N2 is passed to the
                    // port unchanged.
                    if (7 == vDataBits && System.IO.Ports.StopBits.One == vStopBits && System.IO.Ports.Parity.Even == vParity)
                    {
                        vDataBits = 8;
                        vStopBits = System.IO.Ports.StopBits.One;
                        vParity = System.IO.Ports.Parity.None;
                        Program.FCom1SerialPort.OnTransformReceiveData = new TransformBytesDelegate(this.DoTransformReceiveCom8None1To7Even1);
                        Program.FCom1SerialPort.OnTransformSendData = new TransformBytesDelegate(this.DoTransformSendCom7Even1To8None1);
                    }
                    else if (7 == vDataBits && System.IO.Ports.StopBits.Two == vStopBits && System.IO.Ports.Parity.None == vParity)
                    {
                        vDataBits = 8;
                        vStopBits = System.IO.Ports.StopBits.One;
                        vParity = System.IO.Ports.Parity.None;
                        Program.FCom1SerialPort.OnTransformReceiveData = new TransformBytesDelegate(this.DoTransformReceiveCom8None1To7None2);
                        Program.FCom1SerialPort.OnTransformSendData = new TransformBytesDelegate(this.DoTransformSendCom7None2To8None1);
                    }

                    Program.FCom1SerialPort.SetPortParameters(vBaudRate, vParity, vDataBits, vStopBits);
                }

                // The USB port is given the framing values as they stand after any rewrite above;
                // a failure is logged with the port name and not rethrown.
                if (null != Program.FUsbSerialPort)
                {
                    try
                    {
                        Program.FUsbSerialPort.SetPortParameters(vBaudRate, vParity, vDataBits, vStopBits);
                    }
                    catch
                    {
                        Program.LogException(-1000, string.Format("Could not set USB port parameters [{0}]", vPortName));
                    }
                }

                //Finalize bringing the stress system online
                Program.SetStressSystemCommLink(Program.FCom1SerialPort, true);
            }

            // Trigger and waveform mode are queued for resend after every reload, since the
            // trigger source may have changed.
            SetNeedSendSetTriggerMode(true);
            SetNeedSendSetWaveformMode(true);

            // Internal ECG power is switched on only when the trigger source is the internal one
            // and off for every other source.
            FEcgTrigger = vEcgTrigger;
            TangoHwSupport.SetInternalEcgPower(this.FEcgTrigger == EcgTrigger.Internal);

            // Raw-byte logging is hooked to the handler only in serial analyzer mode.
            if (Program.FIsSerialAnalyzerMode)
            {
                Program.FStressSystem.OnReceiveRawBytes = new tmdProtocolBase.MonitorBytesDelegate(this.DoLogStressSystemReceiveRawBytes);
                Program.FStressSystem.OnSendRawBytes = new tmdProtocolBase.MonitorBytesDelegate(this.DoLogStressSystemSendRawBytes);
            }

            //Done we are establishing new values from the registry
            Program.FAppSettings.FStressSystem.IsChanged = false;
            // Flags are cleared only after the new link is in place, so a later call without force
            // returns at its first check.
            Program.FAppSettings.FCustomProtocol.IsChanged = false;
            Program.FAppSettings.FEcgTrigger.IsChanged = false;

            //Re-init the Stess System in the next onTick
            this.StartStressSystemInitTimer();
        }
        #endregion Handle Stress System Changes and Communications

        #region Handle Bp Control Communications

        /// <summary>
        /// 
        /// </summary>
        /// <param name="aStatusLevel"></param>
        /// <param name="aText"></param>
        private void TryLog(smiLoggerStatusLevel aStatusLevel, string aText)
        {
            // Skips logging when the control has no logger.
            if (null != FBpControl.Logger)
            {
                FBpControl.Logger.Log(aStatusLevel, aText);
            }
        }

        /// <summary>
        /// Busy wait half a second with the module held in reset, release it
        /// and busy wait three seconds for the module to come up.
        /// </summary>
        internal void ResetAndReleaseBpModule()
        {
            //put down for half a second
            DateTime vNow = DateTime.Now;
            // Holds the module in reset for 500 ms, then waits 3 s after release; both waits spin
            // on the clock without sleeping, so the calling thread is blocked about 3.5 s.
            DateTime vEndTime = vNow.AddMilliseconds(500);

            Program.PutBpModuleInReset();
            // Empty loop body: it re-reads the clock until the end time is reached.
            do { } while ((vNow = DateTime.Now).CompareTo(vEndTime) < 0);

            Program.ReleaseBpModuleFromReset();

            //now wait three seconds for module reset
            vNow = DateTime.Now;
            vEndTime = vNow.AddSeconds(3);
            do { } while ((vNow = DateTime.Now).CompareTo(vEndTime) < 0);

            TryLog(ElsaFen.smiLoggerStatusLevel.None, "BP module reset");
            // After the module restarts, comms state and buffers are reset so bytes from before
            // the reset are not read as replies.
            BpControl.ResetBpComms();
            BpControl.ResetBuffers();
        }

        /// <summary>
        /// Try for aTimeoutSeconds to get BpMachine to give us command send state.
        /// </summary>
        /// <param name="aCommand"></param>
        /// <param name="aTimeoutSeconds"></param>
        /// <returns>False on timeout</returns>
        private bool WaitForSend(byte[] aCommand, int aTimeoutSeconds)
        {
            // Clears the send state first, then retries the send back to back with no pause until
            // one succeeds or the deadline passes.
            bool vDidSend = false;
            DateTime vEndTime;
            DateTime vNow = DateTime.Now;
            vEndTime = vNow.AddSeconds(aTimeoutSeconds);
            BpControl.ClearForegroundCommandSend();
            while (!vDidSend)
            {
                vDidSend = FBpControl.SendForegroundCommandExtended(1000, 1200, aCommand);
                // The deadline is checked after each attempt, so at least one send is made even
                // with a zero timeout, and the result is that of the last attempt.
                if (0 < (DateTime.Now.CompareTo(vEndTime)))
                { break; }
            }
            return vDidSend;
        }

        /// <summary>
        /// Try for aTimeoutSeconds to get BpMachine to give us
        /// complete status.  Do additional processing at aExtraTimeoutSeconds.
        /// </summary>
        /// <param name="aCommand"></param>
        /// <param name="aTimeoutSeconds"></param>
        /// <param name="aExtraTimeoutSeconds"></param>
        /// <param name="aResponseReceived"></param>
        /// <returns></returns>
        private bool WaitForAck(byte[] aCommand, int aTimeoutSeconds, int aExtraTimeoutSeconds, ref bool aResponseReceived)
        {
            // Counts polls before the busy check: a busy resend is only considered once 20 polls
            // have passed.
            int vCountExtraTimes = 20;
            DateTime vEndTime = DateTime.Now.AddSeconds(aTimeoutSeconds);

            // Polls the completion flag with no sleep; passing the deadline returns false at once.
            while (!FBpControl.IsForegroundCommandComplete)
            {
                if (0 < (DateTime.Now.CompareTo(vEndTime)))
                {
                    return false;
                }

                if (0 < aExtraTimeoutSeconds)
                {
                    if (0 < vCountExtraTimes)
                    {
                        vCountExtraTimes--;
                    }

                    // After the 20th poll, a busy response marks aResponseReceived, clears the
                    // busy flag and resends the command.
                    if (0 == vCountExtraTimes
                        && FBpControl.IsForegroundCommandBusyResponse)
                    {
                        aResponseReceived = true;
                        FBpControl.IsForegroundCommandBusyResponse = false;
                        if (FBpControl.SendForegroundCommandExtended(1000, 1200, aCommand))
                        {
                            TryLog(smiLoggerStatusLevel.Info, "Wait Ack: Busy response, resend");
                            // A successful resend extends the deadline once, e.g. 2 s plus 1 s
                            // extra gives 3 s, and zeroing the extra seconds blocks any second
                            // resend; a failed resend leaves them so a later busy response can try
                            // again.
                            vEndTime = vEndTime.AddSeconds(aExtraTimeoutSeconds);
                            aExtraTimeoutSeconds = 0;
                        }
                    }
                }
            }

            //delay a little longer to allow bytes to arrive also
            DateTime vNow = DateTime.Now;
            // After completion, waits a further 20 ms in 1 ms sleeps so trailing reply bytes can
            // arrive before returning true.
            vEndTime = vNow.AddMilliseconds(20);
            while (0 > (DateTime.Now.CompareTo(vEndTime)))
            {
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Opens the control port if needed, clearing its buffers on open, then sends a
        /// version-prep command without waiting; the reply is picked up by
        /// ContinueGetBpFirmwareVersion.
        /// </summary>
        internal void StartGetBpFirmwareVersion()
        {
            //open the Bp virtual com port
            if (!FBpControl.IsOpen)
            {
                FBpControl.Open();
                FBpControl.ResetBuffers();
            }

            //prepare and send the get version command
            byte[] vBytes = new byte[20];
            FBpControl.PrepareCommandForSend(ref vBytes, smiCommandConstants.cCommandPrepVersionData, 3);

            // Both flags are cleared before the direct send so the later wait sees only this
            // command's outcome.
            BpControl.IsForegroundCommandBusyResponse = false;
            FBpControl.IsForegroundCommandComplete = false;
            FBpControl.DirectSendForgroundCommand(1000, 1200, vBytes);

            TryLog(smiLoggerStatusLevel.None, "StartGetBpVersion");
        }

        /// <summary>
        /// Called after StartGetBpFirmwareVersion ONLY because of the
        /// previous extra send/wait/send in place.
        /// </summary>
        internal void ContinueGetBpFirmwareVersion(bool aAllowBlocking)
        {
            // Set only by the final version send loop below.
            bool vReturnStatus = false;
            //check is module is ready
            byte[] vBytes = new byte[20];
            // Despite its name this flag records whether WaitForAck saw a busy response and
            // resent, not a count.
            bool vResendCount = false;

            FBpControl.PrepareCommandForSend(ref vBytes, smiCommandConstants.cCommandPrepVersionData, 1);
            // The result of this first wait is not used; the completion flag checked next decides
            // whether to escalate.
            WaitForAck(vBytes, 2, 1, ref vResendCount);

            // With blocking allowed and no ack yet, escalation runs through up to three further
            // send-and-ack rounds, resetting the module when no busy response was seen.
            if (aAllowBlocking && !BpControl.IsForegroundCommandComplete)
            {
                if (!WaitForSend(vBytes, 1))
                {
                    TryLog(smiLoggerStatusLevel.Error, "CGVer: Could not send NOP");
                    return;
                }

                vResendCount = false;
                if (!WaitForAck(vBytes, 2, 1, ref vResendCount))
                {
                    TryLog(smiLoggerStatusLevel.Info, "CGVer: Try harder");
                    // A busy response shows the module is alive, so the reset is done only when
                    // none arrived.
                    if (!BpControl.IsForegroundCommandBusyResponse)
                    {
                        this.ResetAndReleaseBpModule();
                    }
                    BpControl.IsForegroundCommandBusyResponse = false;

                    FBpControl.PrepareCommandForSend(ref vBytes, smiCommandConstants.cCommandPrepVersionData, 1);
                    if (!WaitForSend(vBytes, 1))
                    {
                        TryLog(smiLoggerStatusLevel.Error, "CGVer: Could not send NOP");
                        return;
                    }

                    vResendCount = false;
                    FBpControl.PrepareCommandForSend(ref vBytes, smiCommandConstants.cCommandPrepVersionData, 1);
                    if (!WaitForAck(vBytes, 2, 1, ref vResendCount))
                    {
                        TryLog(smiLoggerStatusLevel.Error, "CGVer: NOP Ack timeout");
                        if (!vResendCount)
                        {
                            this.ResetAndReleaseBpModule();
                        }

                        TryLog(smiLoggerStatusLevel.Info, "CGVer: Resend x2 NOP");
                        vResendCount = false;
                        BpControl.IsForegroundCommandBusyResponse = false;
                        FBpControl.PrepareCommandForSend(ref vBytes, smiCommandConstants.cCommandPrepVersionData, 1);
                        if (!WaitForSend(vBytes, 1))
                        {
                            TryLog(smiLoggerStatusLevel.Error, "CGVer: Could not send NOP");
                            return;
                        }

                        FBpControl.PrepareCommandForSend(ref vBytes, smiCommandConstants.cCommandPrepVersionData, 1);
                        if (!WaitForAck(vBytes, 3, 1, ref vResendCount))
                        {
                            TryLog(smiLoggerStatusLevel.Error, "CGVer: NOP Ack timeout");
                            if (!vResendCount)
                            {
                                this.ResetAndReleaseBpModule();
                            }

                            TryLog(smiLoggerStatusLevel.Info, "CGVer: Resend x3 NOP");
                            vResendCount = false;
                            BpControl.IsForegroundCommandBusyResponse = false;
                            FBpControl.PrepareCommandForSend(ref vBytes, smiCommandConstants.cCommandPrepVersionData, 1);
                            if (!WaitForSend(vBytes, 1))
                            {
                                TryLog(smiLoggerStatusLevel.Error, "CGVer: Could not send NOP");
                                return;
                            }

                            FBpControl.PrepareCommandForSend(ref vBytes, smiCommandConstants.cCommandPrepVersionData, 1);
                            if (!WaitForAck(vBytes, 2, 1, ref vResendCount))
                            {
                                TryLog(smiLoggerStatusLevel.Error, "CGVer: NOP Ack timeout");
                            }
                        }
                    }

                    // If every round failed without even a busy reply, the module is reset once
                    // more before the method gives up below.
                    if (!BpControl.IsForegroundCommandComplete
                        && !BpControl.IsForegroundCommandBusyResponse)
                    {
                        this.ResetAndReleaseBpModule();
                    }
                }
            }

            // Whether or not blocking was allowed, nothing more is done unless the prep command
            // completed.
            if (!BpControl.IsForegroundCommandComplete)
            {
                TryLog(smiLoggerStatusLevel.Error, "CGVer: Ack not received, exit");
                return;
            }

            FBpControl.PrepareCommandForSend(ref vBytes, smiCommandConstants.cCommandGetVersionData, 3);
            // Sends the get-version command up to 4 times, stopping at the first send that
            // succeeds; each attempt, the successful one included, is followed by DelayWait with
            // cFiveMinuteSecondCount.
            int vSendCount = 0;
            while (!vReturnStatus)
            {
                vReturnStatus = FBpControl.SendForegroundCommandExtended(1000, 1000, vBytes);
                //wait five minutes for version string to be received.
                Program.DelayWait(cFiveMinuteSecondCount);
                if (++vSendCount >= 4)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Called by tmdMain on successful Bp machine reset and Bp version leading 
        /// to system update.  This function calls smiBpCommandCoordinator's method
        /// for checking need for whether to send commands accounting for Bp 
        /// busy/cuff noise response.
        /// </summary>
        internal void ReinitializeBpModule()
        {
            // Raises eight need-send flags so every listed module parameter is sent again; the ECG
            // delay and gain flags are left as they are.
            this.FNeedSendSetWaveformMode = true;
            this.FNeedSendSetTriggerMode = true;
            this.FNeedSendSetBinSkip = true;
            this.FNeedSendNewPatient = true;
            this.FNeedSendDeflateRate = true;
            this.FNeedSendInitialInflate = true;
            this.FNeedSendMaxInflate = true;
            this.FNeedSendDumpPressure = true;
            // Hands the raised flags to CheckForNeedSendBpCommand with true to start sending.
            this.CheckForNeedSendBpCommand(true);
        }
        #endregion Handle Bp Control Communications
        #endregion Private Methods

        /// <summary>
        /// Load program configuration 
        /// If load failed then create a default configuration
        /// and save it.
        /// </summary>
        /// <param name="aIsConfigurationReset"></param>
        internal TangoMdSettingsStore LoadProgramConfiguration(ref Boolean aIsConfigurationReset)
        {
            // The main and backup files are each loaded into a separate store and are accepted
            // only if loading succeeded and the stored check value equals one computed from the
            // loaded contents.
            TangoMdSettingsStore vTempConfig = new TangoMdSettingsStore();
            TangoMdSettingsStore vTempConfigBackup = new TangoMdSettingsStore();
            bool vConfigLoadOk;
            bool vConfigLoadBackupOk;
            // Cleared first so every path except the defaults path reports no reset.
            aIsConfigurationReset = false;

            vConfigLoadOk = ElsaFen.smiConfigStore.LoadConfiguration<TangoMdSettingsStore>(
                ref vTempConfig,
                TangoPersistence.PersistenceDirectoryName, string.Empty);

            if (vConfigLoadOk)
            {
                vConfigLoadOk = vTempConfig.FCheckValue == TangoMdSettingsCheck.CreateCheckValue(vTempConfig);
            }

            vConfigLoadBackupOk = ElsaFen.smiConfigStore.LoadConfigurationBackup<TangoMdSettingsStore>(
                ref vTempConfigBackup,
                TangoPersistence.PersistenceDirectoryName, string.Empty);

            if (vConfigLoadBackupOk)
            {
                vConfigLoadBackupOk = vTempConfigBackup.FCheckValue == TangoMdSettingsCheck.CreateCheckValue(vTempConfigBackup);
            }

            //We didn't successfully load configuration master or backup files, reset to factory
            if (!vConfigLoadOk && !vConfigLoadBackupOk)
            {
                Program.FAppSettingStore = new TangoMdSettingsStore();
                TangoMdSettingsDefault.SetDefaults(ref Program.FAppSettingStore);

                if (ElsaFen.smiConfigStore.DoesConfigurationFileExist<TangoMdSettingsStore>(Program.FAppSettingStore, TangoPersistence.PersistenceDirectoryName, string.Empty)
                    || ElsaFen.smiConfigStore.DoesConfigurationBackupFileExist<TangoMdSettingsStore>(Program.FAppSettingStore, TangoPersistence.PersistenceDirectoryName, string.Empty)
                    )
                {
                    aIsConfigurationReset = true;
                }
            }
            //We have a valid temp config but not a backup config, do a configuration save
            else if (vConfigLoadOk)
            {
                // A valid main file is used as is; the backup is rewritten from it only when the
                // backup did not pass its check.
                Program.FAppSettingStore = vTempConfig;
                if (!vConfigLoadBackupOk)
                {
                    ElsaFen.smiConfigStore.SaveConfiguration<TangoMdSettingsStore>(vTempConfig, TangoPersistence.PersistenceDirectoryName, string.Empty, true);
                }
            }
            //We don't have a valid temp config but do have a valid backup config, load that.
            else
            {
                // Only the backup passed, so it is used and also saved back as the main
                // configuration.
                Program.FAppSettingStore = vTempConfigBackup;
                ElsaFen.smiConfigStore.SaveConfiguration<TangoMdSettingsStore>(vTempConfigBackup, TangoPersistence.PersistenceDirectoryName, string.Empty);
            }

            // The store returned is the same object assigned to Program.FAppSettingStore.
            return Program.FAppSettingStore;
        }
    }
}
