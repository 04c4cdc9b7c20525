/*
 * Drives a BP module through sequences of foreground commands, each run as an iterator that yields
 * an int state or error code every time it has to wait. Callbacks from smiBpControl only set flag
 * fields and call SignalBpMachineProcessingNeeded, which steps the control and sets the shared
 * ManualResetEvent. One-shot timers started by StartWaitPeriod signal the same way, so a wait also
 * ends when no reply comes. On each resume an iterator reads the flags to decide whether the
 * command completed or must be resent, skipped or abandoned; the flags, FCurrentCommandIndex and
 * the retry counters are shared by all three iterators. Setting FIsRunning false, as Stop does,
 * makes a running iterator leave at its next check.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

using ElsaFen;
using ElsaFen.BpControl;


namespace TangoUI
{
    internal class smiBpCommandCooridinator
    {
        // BP event process error codes
        public const int cBpErrorStateNone = 0;
        /// <summary>
        /// Error codes are 6000 plus an offset. ErrorState holds one of them or cBpErrorStateNone.
        /// The iterators also yield 6002, 6003 or 6006 as plain values when they skip a command and
        /// carry on.
        /// </summary>
        public const int cBpErrorStateBase = 6000;
        private const int cBpErrorStateCannotSetCommand = cBpErrorStateBase + 1;
        private const int cBpErrorStateCannotCompleteCommand = cBpErrorStateBase + 2;
        private const int cBpErrorStateCannotCompleteGetBpCommand = cBpErrorStateBase + 3;
        private const int cBpErrorStateBadBpCommand = cBpErrorStateBase + 4;
        private const int cBpErrorStateUiBpTimeout = cBpErrorStateBase + 5;
        private const int cBpErrorStateCannotCompleteGetFdrHeaderCommand = cBpErrorStateBase + 6;
        // BP event process state codes
        private const int cBpStatePreCommandInProgress = 100;
        /// <summary>
        /// DoBpCommands adds the running command number to these states. For example, the third
        /// command (number 2) yields 102 while waiting for completion and 2002 while waiting to be
        /// resent after an incomplete reply.
        /// </summary>
        private const int cBpStateGetBpDataCommandInProgress = 200;
        private const int cBpStateGetFdrHeaderDataCommandInProgress = 300;
        private const int cBpStateWaitForCommandRetry = 1000;
        private const int cBpStateWaitForBusyModule = 1100;
        private const int cBpStateWaitForCommandRetryIncomplete = 2000;
        // state timer period
        private const int cPeriodTimerSafety = 20;
        /// <summary>
        /// All periods are milliseconds. StartWaitPeriod passes each one, plus the 20 ms safety
        /// margin, as a System.Threading.Timer due time. Take BP gets 180000, an FDR strip dump
        /// 1600 and other commands 400.
        /// </summary>
        private const int cPeriodWaitToSkipIncompleteCommand = 50;
        private const int cPeriodWaitToRetryCommand = 300;
        private const int cPeriodWaitToRetryCommandOnBusy = 400;
        private const int cPeriodCommandCompleteNormal = 400;
        private const int cPeriodCommandCompleteDumpHeader = 1600;
        private const int cPeriodCommandCompleteTakeBp = 180000;

        public delegate void OnSetupCommandsCompleteDelegate();
        /// <summary>
        /// When false, raw-send logging drops buffers that IsStreamingPacketCommand matches.
        /// </summary>
        private bool FIsIncludeStreamingSend;
        /// <summary>
        /// Set only by DoBpCommands; its finally block uses it to choose between the error and
        /// normal finish log lines.
        /// </summary>
        private bool FIsMachineError;     // error to stop BP machine
        public OnSetupCommandsCompleteDelegate OnSetupCommandsComplete;   // called when ALL sequencial commands are completed (not take BP)
        /// <summary>
        /// Position in the current command list, shared by all three iterators. Each iterator
        /// zeroes it through PrepareForFirstCommand, and the GetNext methods advance it only when
        /// told the last command succeeded.
        /// </summary>
        private int FCurrentCommandIndex;
        /// <summary>
        /// Decremented on each refused SetForegroundCommand; reaching zero ends the sequence with
        /// cBpErrorStateCannotSetCommand, so a command gets three send attempts.
        /// </summary>
        private int FSetCommandRetryCount = 3;   // allow 3 times to set BP command
        /// <summary>
        /// Deadline of the current wait, restarted by StartWaitPeriod; the wait loops break out
        /// when it reads expired.
        /// </summary>
        private smiTickCountTimer FTimerMachineTimeout = new smiTickCountTimer(cPeriodCommandCompleteNormal, TickCountTimerStatus.AlwaysExpire);
        /// <summary>
        /// Resend gate checked at the top of DoBpCommands' loop. PrepareForNextCommand either
        /// forces it expired for an immediate send or restarts it for 300 ms.
        /// </summary>
        private smiTickCountTimer FTimerTryCommandAgain = new smiTickCountTimer(cPeriodWaitToRetryCommand, TickCountTimerStatus.AlwaysExpire);
        private ElsaFen.smiLogger FLogger;
        /// <summary>
        /// Resend budget for a command that neither completes nor fails outright in time.
        /// PrepareForNextCommand sets it to 2, and it is decremented before the &gt; 0 test, so one
        /// resend is allowed unless DoBpCommands grants its busy bonus.
        /// </summary>
        private int FIncompleteCommandRetryCount;
        /// <summary>
        /// Private copies of the queued commands, sent in order by DoBpCommands before
        /// FTakeBpCommand.
        /// </summary>
        private List<byte[]> FSetupCommands = new List<byte[]>();
        /// <summary>
        /// Sent after every setup command; when it is null, DoBpCommands ends once the setup list
        /// is done. ClearSetupCommands does not reset it.
        /// </summary>
        public byte[] FTakeBpCommand;   // increasedAtiendantPressure if not 'null'
        private bool FIsRunning;
        private int FErrorState;
        /// <summary>
        /// Same object as the control's FRealTimeDataProcessingNeeded; set on every signal and
        /// null-checked there.
        /// </summary>
        private ManualResetEvent FBpMachineEvent;
        /// <summary>
        /// Created on first use by StartTimer; one-shot, and its callback only signals.
        /// </summary>
        private System.Threading.Timer FTimerWaitToResendCommand;
        private smiBpControl FBpControl;
        private EventHandler FOnExitMachine;

        /// <summary>
        /// Per-command reply flags, written by the control's callbacks and read by the iterators;
        /// ResetCommandFlags clears all of them between attempts.
        /// </summary>
        private bool FIsBadChecksum;
        private bool FIsPacketError;
        private bool FIsBusyResponse;
        private bool FIsReadingReceived;
        private bool FIsCommandComplete;
        private bool FIsCommandAcknowledged;
        private bool FIsCommandTimeout;
        private bool FIsBaudRateChange;
        private bool FIsUnknownCommand;
        private bool FIsTimeoutBpTooLong;

        private bool FIsBpInProgress;
        private bool FIsMachineInUse;
        /// <summary>
        /// Extra completion timeout chosen by GetNextGetBpCommmand for the command it just
        /// returned, zero for normal commands; DoGetBpResult reads it right after that call.
        /// </summary>
        private int lgblExtendedBpCompleteTimeout;
        /// <summary>
        /// Gates the informational log lines written by the reply callbacks; SetLogging changes it.
        /// </summary>
        private bool FIsLogBpMachineEvents = true;



        /// <summary>
        /// Events wired with += are added to the control's handler lists. The members set with =
        /// replace whatever handler was there, so this object becomes the only receiver of
        /// acknowledgements, timeouts, busy replies, baud-rate changes, bad checksums and
        /// unknown-command replies.
        /// </summary>
        public smiBpCommandCooridinator(smiBpControl aBpControl)
        {
            FBpControl = aBpControl;
            FBpControl.OnBpReadingReceived += DoBpReadingReceived;
            FBpControl.OnForegroundCommandComplete += DoOnForegroundCommandComplete;
            FBpControl.OnForegroundCommandAck = DoOnForegroundCommandAck;
            FBpControl.OnForegroundCommandTimeout = DoOnForegroundCommandTimeout;
            FBpControl.OnForegroundCommandBusy = DoOnForegroundCommandBusy;
            FBpControl.OnPacketError += DoOnPacketError;
            FBpControl.OnBaudRateChange = DoOnBaudRateChange;
            FBpControl.OnBadChecksum = DoOnBadChecksum;
            FBpControl.OnUnknownCommand = DoOnUnknownCommand;

            // Kept by reference, so setting it in SignalBpMachineProcessingNeeded sets the
            // control's own event object.
            FBpMachineEvent = FBpControl.FRealTimeDataProcessingNeeded;
            FIsMachineInUse = false;
            ResetCommandFlags();
        }

        public smiLogger Logger
        {
            get { return FLogger; }
            set { FLogger = value; }
        }

        // to save event logs
        public void SetLogging(bool aIsLogRawSend, bool aIsIncludeStreamingSend, bool aIsLogRawReceive, bool aIsLogPacketReceive, bool aIsLogMachineEvents)
        {
            // The raw previews are single handlers set by assignment, so repeating a call changes
            // nothing. The packet handler uses += and -=: two calls with true subscribe twice, and
            // it then takes two calls with false to unsubscribe.
            FIsIncludeStreamingSend = aIsIncludeStreamingSend;
            if (aIsLogRawSend)
            {
                FBpControl.OnRawSendBpCharactersPreview = DoOnRawSendBpCharactersPreview;
            }
            else
            {
                FBpControl.OnRawSendBpCharactersPreview = null;
            }
            if (aIsLogRawReceive)
            {
                FBpControl.Receiver.OnReceiveRawBpCharactersPreview = DoOnReveiveRawBpCharactersPreview;
            }
            else
            {
                FBpControl.Receiver.OnReceiveRawBpCharactersPreview = null;
            }
            if (aIsLogPacketReceive)
            {
                FBpControl.OnPacketReceived += DoOnBpPacketReceived;
            }
            else
            {
                FBpControl.OnPacketReceived -= DoOnBpPacketReceived;
            }
            FIsLogBpMachineEvents = aIsLogMachineEvents;
        }

        /// <summary>
        /// Compares bytes 1 to 4 with a fixed pattern and does not check byte 0; a buffer shorter
        /// than five bytes makes the indexing throw.
        /// </summary>
        private bool IsStreamingPacketCommand(ref byte[] aBuffer)
        {
            if (5 != aBuffer[1])
            {
                return false;
            }
            if (58 != aBuffer[2])
            {
                return false;
            }
            if (121 != aBuffer[3])
            {
                return false;
            }
            if (17 != aBuffer[4])
            {
                return false;
            }
            return true;
        }

        private void DoOnRawSendBpCharactersPreview(object sender, ref byte[] aBuffer)
        {
            // Without a logger nothing is logged and no filtering is done.
            if (FLogger == null)
            {
                return;
            }

            // streaming data requests are logged only when requested
            if (!FIsIncludeStreamingSend)
            {
                if (IsStreamingPacketCommand(ref aBuffer))
                {
                    return;
                }
            }
            // Logs aBuffer[1] + 2 bytes, treating byte 1 as a count that leaves out two bytes; for
            // example, a byte 1 of 5 logs 7 bytes.
            FLogger.LogByteArray(smiLoggerStatusLevel.Info, "RawCharsToBp -> ", aBuffer[1] + 2, ref aBuffer);
        }

        private void DoOnReveiveRawBpCharactersPreview(object sender, ref byte[] aBuffer)
        {
            if (FLogger == null)
            {
                return;
            }
            // Unlike the send preview, no byte count is passed here.
            FLogger.LogByteArray(smiLoggerStatusLevel.Info, "RawCharsFromBp <- ", ref aBuffer);
        }

        private void DoOnBpPacketReceived(object aSender, smiPacketReceivedEventArgs e)
        {
            if (FLogger == null)
            {
                return;
            }
            FLogger.LogBpPacketReceived(smiLoggerStatusLevel.Info, "PacketFromBp=", e);
        }

        /// <summary>
        /// Assigned only when an iterator starts (reset to none) and when a sequence is abandoned
        /// or ends on an error.
        /// </summary>
        public int ErrorState
        {
            get { return FErrorState; }
        }
        /// <summary>
        /// Nothing here sets it true, and each iterator stops at its first check when it is false,
        /// so it must be true for a sequence to run.
        /// </summary>
        public bool IsRunning
        {
            get { return FIsRunning; }
            set { FIsRunning = value; }
        }
        /// <summary>
        /// Invoked only from DoBpCommands' finally block, with null EventArgs.
        /// </summary>
        public EventHandler OnExitThread
        {
            get { return FOnExitMachine; }
            set { FOnExitMachine = value; }
        }

        ////////////////////
        private void ResetCommandFlags()
        {
            // FIsCommandAcknowledged is cleared too, so after a reset a bad checksum or
            // unknown-command reply counts again.
            FIsBadChecksum = false;
            FIsPacketError = false;
            FIsBusyResponse = false;
            FIsReadingReceived = false;
            FIsCommandComplete = false;
            FIsCommandAcknowledged = false;
            FIsCommandTimeout = false;
            FIsBaudRateChange = false;

            FIsUnknownCommand = false;
            FIsTimeoutBpTooLong = false;
        }
        private bool IsBusyResponse()
        {
            return FIsBusyResponse;
        }
        /// <summary>
        /// True until a terminating reply arrives: completion, busy, timeout and bad checksum each
        /// end a wait. A packet error, an unknown command or a baud-rate change only wakes the
        /// loop, which keeps waiting until completion or the deadline.
        /// </summary>
        private bool IsCommandInProgress()
        {
            // for short period commands (such as setting FDR status / data)
            return !FIsCommandComplete && !FIsBusyResponse && !FIsCommandTimeout && !FIsBadChecksum;
        }
        private bool IsTakeBpInProgress()
        {
            // for long wait BP command considering module holding Y-tube error
            return !FIsCommandComplete && !FIsBusyResponse && !FIsCommandTimeout && !FIsBadChecksum && !FIsTimeoutBpTooLong;
        }
        /// <summary>
        /// Read only by DoBpCommands, where an unknown-command reply ends the whole sequence.
        /// </summary>
        private bool IsBadCommandError()
        {
            return FIsUnknownCommand;
        }
        private bool IsBadBpError()
        {
            return FIsBadChecksum || FIsUnknownCommand || FIsTimeoutBpTooLong;
        }

        ////////////////////
        public void ClearSetupCommands()
        {
            // Also drops the completion delegate, so the delegate must be set again after
            // clearing; FTakeBpCommand is left as it is.
            OnSetupCommandsComplete = null;
            FSetupCommands.Clear();
        }
        public int AddSetupCommand(byte[] aCommand)
        {
            // Stores a copy, so later changes to the caller's array do not alter the queue.
            // Returns the new count, for example 1 for the first command; a null command throws.
            byte[] lCommand = new byte[aCommand.Length];
            Array.Copy(aCommand, lCommand, aCommand.Length);
            FSetupCommands.Add(lCommand);
            return FSetupCommands.Count;
        }

        private void LogCurrentTime()
        {
            if (FLogger != null)
            {
                FLogger.LogCurrentTime();
            }
        }
        private void TryLog(smiLoggerStatusLevel aStatusLevel, string aText)
        {
            if (FLogger != null)
            {
                FLogger.Log(aStatusLevel, aText);
            }
        }

        ////////////////////
        private void DoOnBadChecksum(object sender, EventArgs e)
        {
            // Once the module has acknowledged the command, a bad checksum is only logged and
            // neither sets the flag nor ends the wait.
            if (FIsCommandAcknowledged)
            {
                if (FIsLogBpMachineEvents)
                {
                    TryLog(smiLoggerStatusLevel.Info, "Command bad checksum ignored");
                }
                return;
            }

            FIsBadChecksum = true;
            if (FIsLogBpMachineEvents)
            {
                TryLog(smiLoggerStatusLevel.Info, "Command bad checksum");
            }
            SignalBpMachineProcessingNeeded();
        }
        private void DoOnPacketError(object sender, System.EventArgs e)
        {
            // Recorded but not tested by any wait predicate, so the loop wakes and goes on
            // waiting.
            FIsPacketError = true;
            if (FIsLogBpMachineEvents)
            {
                TryLog(smiLoggerStatusLevel.Info, "Command packet error");
            }
            SignalBpMachineProcessingNeeded();
        }
        private void DoOnForegroundCommandBusy(object sender, System.EventArgs e)
        {
            // Busy ends a normal wait. During take BP, DoBpCommands clears it again while the
            // control reports IsModuleBpInProgress.
            FIsBusyResponse = true;
            if (FIsLogBpMachineEvents)
            {
                TryLog(smiLoggerStatusLevel.Info, "Command busy response");
            }
            SignalBpMachineProcessingNeeded();
        }

        /// <summary>
        /// A reading counts as completion of the current command.
        /// </summary>
        public void DoBpReadingReceived(object sender, System.EventArgs e)
        {
            FIsReadingReceived = true;
            FIsCommandComplete = true;
            SignalBpMachineProcessingNeeded();
        }
        private void DoOnForegroundCommandComplete(object sender, System.EventArgs e)
        {
            FIsCommandComplete = true;
            if (FIsLogBpMachineEvents)
            {
                TryLog(smiLoggerStatusLevel.Info, "Foreground command complete");
            }
            SignalBpMachineProcessingNeeded();
        }
        private void DoOnForegroundCommandAck(object sender, System.EventArgs e)
        {
            // Does not signal, so the flag is seen only when the loop next wakes. Once set,
            // bad-checksum and unknown-command replies are ignored, and a take-BP timeout becomes
            // cBpErrorStateUiBpTimeout.
            FIsCommandAcknowledged = true;
            if (FIsLogBpMachineEvents)
            {
                TryLog(smiLoggerStatusLevel.Info, "Foreground command acknowledged");
            }
        }
        private void DoOnForegroundCommandTimeout(object sender, System.EventArgs e)
        {
            // Ends every wait loop. In DoBpCommands it is fatal only for an acknowledged take-BP
            // command; otherwise it is handled as an incomplete reply and resent.
            FIsCommandTimeout = true;
            if (FIsLogBpMachineEvents)
            {
                TryLog(smiLoggerStatusLevel.Info, "Foreground command timeout");
            }
            SignalBpMachineProcessingNeeded();
        }
        private void DoOnBaudRateChange(object sender, System.EventArgs e)
        {
            // Recorded and signalled, but no predicate in this class reads the flag.
            FIsBaudRateChange = true;
            SignalBpMachineProcessingNeeded();
        }
        private void DoOnUnknownCommand(object sender, System.EventArgs e)
        {
            // Before acknowledgement, this sets the flag that DoBpCommands treats as fatal.
            if (FIsCommandAcknowledged)
            {
                if (FIsLogBpMachineEvents)
                {
                    TryLog(smiLoggerStatusLevel.Info, "Unknown command ignored");
                }
                return;
            }

            FIsUnknownCommand = true;
            if (FIsLogBpMachineEvents)
            {
                TryLog(smiLoggerStatusLevel.Info, "Unknown command");
            }
            SignalBpMachineProcessingNeeded();
        }





        /// <summary>
        /// Runs on whichever thread raised the callback, on the timer's thread-pool thread or on
        /// Stop's caller. The control is stepped before the event is set.
        /// </summary>
        private void SignalBpMachineProcessingNeeded()
        {
            TryLog(smiLoggerStatusLevel.Info, "BP machine processing needed signaled");

            FBpControl.DoNextBpAction();    // execute next action or Receiver.SkipReceivingPacket();
            if (FBpMachineEvent != null)
            {
                FBpMachineEvent.Set();
            }
        }
        /// <summary>
        /// The period Timeout.Infinite makes each call schedule a single callback. A second call
        /// before the first fires moves the due time instead of adding another callback.
        /// </summary>
        private void StartTimer(uint aInitialTimeout)
        {
            if (FTimerWaitToResendCommand == null)
            {
                FTimerWaitToResendCommand = new System.Threading.Timer(DoBpTimerCallback, null, aInitialTimeout, Timeout.Infinite);
            }
            else
            {
                FTimerWaitToResendCommand.Change(aInitialTimeout, Timeout.Infinite);
            }
        }
        /// <summary>
        /// Cancels a pending callback without disposing the timer, so StartTimer can reuse it.
        /// </summary>
        private void StopTimer()
        {
            if (FTimerWaitToResendCommand == null)
            {
                return;
            }
            FTimerWaitToResendCommand.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void DoBpTimerCallback(object state)
        {
            SignalBpMachineProcessingNeeded();
        }

        public bool IsBpInProgress
        {
            get { return FIsBpInProgress; }
            set { FIsBpInProgress = value; }
        }
        public bool IsMachineInUse
        {
            get { return FIsMachineInUse; }
            set { FIsMachineInUse = value; }
        }

        /// <summary>
        /// The callback is due 20 ms after the tick-count deadline, so by the time it wakes the
        /// iterator FTimerMachineTimeout reads expired and the wait loop breaks. For example, 400
        /// gives a deadline at 400 ms and a wake-up at 420 ms.
        /// </summary>
        private void StartWaitPeriod(uint aPeriod)
        {
            FTimerMachineTimeout.Restart(aPeriod);
            StartTimer(aPeriod + cPeriodTimerSafety);
        }

        /// <summary>
        /// Called before the first command, after a completion, after a busy pause and after giving
        /// up on a command. true opens the resend gate so DoBpCommands sends at once; false makes
        /// it wait 300 ms. It also clears every reply flag and refills both retry counters.
        /// </summary>
        private void PrepareForNextCommand(bool aIsSetCommandImmediately)
        {
            StopTimer();
            if (aIsSetCommandImmediately)
            {
                FTimerTryCommandAgain.StopTiming(true);   // expired to skip wait period
            }
            else 
            {
                FTimerTryCommandAgain.Restart(cPeriodWaitToRetryCommand);
            }

            ResetCommandFlags();
            FSetCommandRetryCount = 3;      // required only when this command sets new status or FDR header data
            FIncompleteCommandRetryCount = 2;
        }
        private void PrepareForFirstCommand()
        {
            FCurrentCommandIndex = 0;
        }
        /// <summary>
        /// A success advances the index; a failure returns the same command again. When the index
        /// reaches the setup count, a success fires OnSetupCommandsComplete and the take-BP
        /// command, if any, is returned with aIsStartBpCommand true. For example, with two setup
        /// commands plus take BP, indexes 0 and 1 give the setup commands, 2 gives take BP, and a
        /// successful take BP moves to 3, which returns false.
        /// </summary>
        private bool GetNextCommmand(bool aIsCommandSuccess, out bool aIsStartBpCommand, out byte[] aCurrentCommand)
        {
            aIsStartBpCommand = false;
            aCurrentCommand = null;
            if (aIsCommandSuccess)
            {
                FCurrentCommandIndex++;
            }
            // Acts as an if, since the body always returns.
            while (FCurrentCommandIndex < FSetupCommands.Count)
            {
                aCurrentCommand = FSetupCommands[FCurrentCommandIndex];
                return true;
            }
            if (FSetupCommands.Count == FCurrentCommandIndex)
            {
                // finished all pre-commands such as 'transfer data', 'purge'
                if (aIsCommandSuccess && OnSetupCommandsComplete != null)
                {
                    OnSetupCommandsComplete();  // delegate to smiBpControl
                }
                if (FTakeBpCommand == null)
                {
                    return false;
                }
                else
                {
                    aIsStartBpCommand = true;
                    aCurrentCommand = FTakeBpCommand;
                    return true;
                }
            }
            // Reached once the index has passed the setup count, which happens after take BP has
            // finished.
            return false;
        }

        ////////////////////
        private bool GetNextGetBpCommmand(bool aIsCommandSuccess, out byte[] aCurrentCommand)
        {
            // Reset on every call, so only the strip dump at index 5 gets the extended timeout.
            lgblExtendedBpCompleteTimeout = 0;

            if (aIsCommandSuccess)
            {   // last command is done
                FCurrentCommandIndex++;

                // After the first two commands the sequence continues only if the control's
                // gblBpFdrGetHeader is set; otherwise the index jumps to 8, which the default case
                // ends. Without the header request the list is prep version data (0), get BP data
                // (1), then false.
                if (2 <= FCurrentCommandIndex)
                {   // for FDR-only
                    if (!FBpControl.gblBpFdrGetHeader)
                    {   // FDR header not requested: finish the sequence
                        FCurrentCommandIndex = 8;
                    }
                }
            }

            switch (FCurrentCommandIndex)
            {
                case 0:
                    // for data integretiy
                    FBpControl.SetBpFdrStatus(0xFF);   // invalid FDR status 
                    aCurrentCommand = smiCommandConstants.cCommandPrepVersionData;
                    break;
                case 1:
                    aCurrentCommand = smiCommandConstants.cCommandGetBpData;
                    break;
                case 2:
                    aCurrentCommand = smiCommandConstants.cCommandFdrGoToLast;
                    break;
                case 3:
                    aCurrentCommand = smiCommandConstants.cCommandFdrMoveToRam;
                    break;
                case 4:
                    // check FDR status
                    aCurrentCommand = smiCommandConstants.cCommandFdrGetStatus;
                    break;
                case 5:
                    // check if FDR status is 0 (ready)
                    if (FBpControl.GetBpFdrStatus() != 0)
                    {
                        aCurrentCommand = null;
                        FCurrentCommandIndex = 8;
                        FBpControl.gblBpFdrGetHeader = false;
                        return false;
                    }


                    aCurrentCommand = smiCommandConstants.cCommandFdrReplyAllStrips;
                    FBpControl.SetBpFdrStatus(0); // cancel FDR (default - ready)

                    // The dump gets 1600 ms, which DoGetBpResult lengthens by 100 ms for its own
                    // wait.
                    lgblExtendedBpCompleteTimeout = cPeriodCommandCompleteDumpHeader;
                    FBpControl.SetTimeoutOverrideBpCommandComplete(lgblExtendedBpCompleteTimeout);
                    break;
                default:
                    FBpControl.gblBpFdrGetHeader = false;
                    aCurrentCommand = null;
                    break;
            }
            // True for indexes 0 to 5; both the jump to 8 and a success after index 5 give false.
            return FCurrentCommandIndex < 6;
        }

        /// <summary>
        /// Runs prep version, get BP data and, when requested, the FDR header commands, yielding a
        /// state code at each wait. A busy reply pauses 500 ms and resends the same command. An
        /// incomplete reply is resent once after 10 ms and then skipped as if it had succeeded.
        /// Only three refused sends in a row set ErrorState.
        /// </summary>
        public IEnumerable<int> DoGetBpResult()
        {
            bool lIsHandShake=false;
            byte[] lCurrentCommand = null;

            FIsMachineInUse = true;
            FErrorState = cBpErrorStateNone;

            try
            {
                PrepareForFirstCommand();
                PrepareForNextCommand(true);

                while (GetNextGetBpCommmand(lIsHandShake, out lCurrentCommand))
                {
                    // Cleared before the send, so SetForegroundCommand receives false here; the
                    // flag only tells the next GetNextGetBpCommmand call whether to advance.
                    lIsHandShake = false;
                    if (!FBpControl.SetForegroundCommand(lIsHandShake, lCurrentCommand))
                    {
                        FSetCommandRetryCount--;
                        if (FSetCommandRetryCount <= 0)
                        {
                            TryLog(smiLoggerStatusLevel.Error, "Could not set the command to send in [GetBpData]");
                            FErrorState = cBpErrorStateCannotSetCommand;
                            break;
                        }
                        StartWaitPeriod(cPeriodWaitToRetryCommand);   // wait for period and retry to set command again - 
                        yield return cBpStateWaitForCommandRetry;
                        continue;
                    }
                    FSetCommandRetryCount = 3;      // required after success

                    if (!FIsRunning)
                    {
                        break;   // exit called during wait security period of BP command
                    }


                    // For the FDR dump the override is applied again before a 1700 ms wait.
                    if (0 < lgblExtendedBpCompleteTimeout)
                    {
                        // FDR!!
                        FBpControl.SetTimeoutOverrideBpCommandComplete(lgblExtendedBpCompleteTimeout);
                        StartWaitPeriod((uint)(lgblExtendedBpCompleteTimeout + 100));
                    }
                    else
                    {
                        StartWaitPeriod(cPeriodCommandCompleteNormal);
                    }

                    // Yields 200 until a terminating flag is set or the deadline passes. A cleared
                    // FIsRunning ends the iterator at once and runs the finally block.
                    while (IsCommandInProgress())
                    {
                        if (!FIsRunning)
                        {
                            yield break;
                        }
                        if (FTimerMachineTimeout.IsExpired())
                        {
                            break;
                        }

                        yield return cBpStateGetBpDataCommandInProgress;   // wait until complete the command as defined time period
                    }

                    // A busy reply spends no retry count: after the pause the flags are reset and,
                    // because lIsHandShake stays false, the same command is resent. A module that
                    // keeps answering busy is therefore resent without limit.
                    if (IsBusyResponse())
                    {
                        StartWaitPeriod(500);
                        yield return cBpStateWaitForBusyModule;
                        PrepareForNextCommand(true);
                    }
                    else if (FIsCommandComplete)
                    {
                        PrepareForNextCommand(true);
                        lIsHandShake = true;
                        continue;
                    }
                    else
                    {
                        // Two attempts in all: the counter goes from 2 to 1 on the first failure
                        // (resend after 10 ms) and from 1 to 0 on the second (skip).
                        FIncompleteCommandRetryCount--;
                        if (FIncompleteCommandRetryCount > 0)
                        {
                            ResetCommandFlags();
                            FTimerTryCommandAgain.StopTiming(true);   // expired to skip wait period
                            // The 10 ms callback wakes the caller almost at once so it can resend.
                            StartTimer(10);    // 10 ms to accelerate setting
                            yield return cBpStateWaitForCommandRetryIncomplete;   // wait and retry
                            continue;
                        }
                        StartWaitPeriod(cPeriodWaitToSkipIncompleteCommand);
                        yield return cBpErrorStateCannotCompleteGetBpCommand;   // fail to complete command many times
                        // false restarts the resend gate, which this method never checks;
                        // lIsHandShake true then advances past the failed command.
                        PrepareForNextCommand(false);
                        lIsHandShake = true;
                        continue;
                    }

                }
            }
            finally
            {
                // Clears the header request however the sequence ends, including a yield break
                // after Stop and disposal of the enumerator.
                FBpControl.gblBpFdrGetHeader = false;
                FIsMachineInUse = false;
            }
        }

        /// <summary>
        /// Sends the setup queue and then the take-BP command, yielding state codes that carry the
        /// current command number. A completion advances to the next command. An unknown-command
        /// reply, an acknowledged take-BP timeout or running out of send attempts ends the sequence
        /// with ErrorState set. Other failures are resent and, once retries run out, skipped; take
        /// BP gets one extra round, and a never-acknowledged take BP with an empty setup queue is
        /// an error.
        /// </summary>
        public IEnumerable<int> DoBpCommands()
        {
            bool lIsHandShake = false;
            bool lIsStartBpCommand = false;
            bool lIsFirstTakeBpRetry = true;
            bool lIsFirstBadPacketRetry = true;
            byte[] lCurrentCommand = null;
            // Acknowledgement limit for take BP: restarted when take BP is sent and consulted only
            // until the module is seen in progress. It is built with the 400 ms normal period.
            smiTickCountTimer lTimerCommandTimeLimit = new smiTickCountTimer(cPeriodCommandCompleteNormal, TickCountTimerStatus.NeverExpire); ;
            // Counts commands that completed or were skipped; added to the yielded state codes and
            // used in the log text.
            int lBpCommandNumber = 0;

            FIsMachineInUse = true;
            FIsMachineError = false;
            FErrorState = cBpErrorStateNone;
            FBpControl.ResetIsAbortComplete();
            PrepareForFirstCommand();
            LogCurrentTime();
            TryLog(smiLoggerStatusLevel.Info, "Bp Machine Start");
            TryLog(smiLoggerStatusLevel.Info, 
                string.Format("{0} cmds, Take BP: {1}", FSetupCommands.Count, (null != FTakeBpCommand)));

            try
            {
                PrepareForNextCommand(true);
                /////
                while (GetNextCommmand(lIsHandShake, out lIsStartBpCommand, out lCurrentCommand))
                {
                    // lIsHandShake true means the previous command completed or was skipped, so
                    // the command number moves on.
                    if (lIsHandShake)
                    {
                        lBpCommandNumber++;
                    }
                    lIsHandShake = false;

                    if (!FIsRunning)
                    {
                        break;
                    }
                    // While the gate runs, continue goes straight back to GetNextCommmand with a
                    // false handshake, which returns the same command. The loop therefore repeats
                    // without yielding until the 300 ms gate expires.
                    if (!FTimerTryCommandAgain.IsExpired())
                    {
                        continue;   // wait until the retry period is over
                    }
                    // Cleared before each send, so flags left from an earlier attempt do not count
                    // for this one.
                    ResetCommandFlags();

                    // try command
                    if (!FBpControl.SetForegroundCommand(lIsStartBpCommand, lCurrentCommand))
                    {
                        FSetCommandRetryCount--;
                        if (FSetCommandRetryCount <= 0)
                        {
                            FIsMachineError = true;
                            FErrorState = cBpErrorStateCannotSetCommand;
                            TryLog(smiLoggerStatusLevel.Error, "Could not set the command to send : [" + lBpCommandNumber.ToString() + "]");
                            break;  // fail to try command
                        }
                        StartWaitPeriod(cPeriodWaitToRetryCommand);   // wait for period and retry to set command again - 
                        yield return cBpStateWaitForCommandRetry + lBpCommandNumber;
                        continue;
                    }

                    if (!FIsRunning)
                    {
                        break;   // exit called during wait security period of BP command
                    }

                    // Take BP waits up to 180000 ms; every other command waits 400 ms.
                    if (lIsStartBpCommand)
                    {
                        lTimerCommandTimeLimit.Restart();
                        StartWaitPeriod(cPeriodCommandCompleteTakeBp);
                    }
                    else
                    {
                        StartWaitPeriod(cPeriodCommandCompleteNormal);
                    }

                    // For take BP the wait also goes on while the module answers busy but reports
                    // a BP in progress.
                    while (IsCommandInProgress() || 
                        (lIsStartBpCommand && (IsBusyResponse() && FBpControl.IsModuleBpInProgress))
                        )
                    {
                        if (!FIsRunning)
                        {
                            yield break;
                        }
                        if (lIsStartBpCommand)
                        {
                            if (IsBusyResponse() && FBpControl.IsModuleBpInProgress)
                            {
                                // in-progress after receiving 'busy' from the module controller!
                                FIsBusyResponse = false;    // to be changed to 'in-progress'
                            }
                            // 'take BP' has different processing 
                            if (!FIsCommandAcknowledged)
                            {
                                // Seeing the module in progress counts as acknowledgement. Until
                                // then the 400 ms limit applies, so a take BP that never starts
                                // ends its wait early.
                                if (FBpControl.IsModuleBpInProgress)
                                {
                                    FIsCommandAcknowledged = true;
                                }
                                if (lTimerCommandTimeLimit.IsExpired())
                                {
                                    break;
                                }
                            }
                        }
                        if (FTimerMachineTimeout.IsExpired())
                        {
                            break;
                        }
                        yield return cBpStatePreCommandInProgress + lBpCommandNumber;   // wait until complete the command as defined time period
                    }

                    // Completion also restores the busy-retry bonus for the next command.
                    if (FIsCommandComplete)
                    {
                        PrepareForNextCommand(true);
                        lIsHandShake = true;
                        lIsFirstBadPacketRetry = true;
                        continue;
                    }

                    // An unknown-command reply is fatal for the whole sequence. The log prints
                    // lCurrentCommand[0] + 1 bytes, treating byte 0 as a count.
                    if (IsBadCommandError())
                    {
                        FIsMachineError = true;
                        FErrorState = cBpErrorStateBadBpCommand;
                        TryLog(smiLoggerStatusLevel.Error, "Unknown command to BP:\n " + smiLogger.ByteArrayToString((int)lCurrentCommand[0] + 1, ref lCurrentCommand));
                        break;
                    }

                    // FIsMachineError stays false on this path, so the finish log reads normal
                    // while ErrorState holds the timeout code.
                    if (lIsStartBpCommand && FIsCommandAcknowledged && FIsCommandTimeout)
                    {
                        FErrorState = cBpErrorStateUiBpTimeout;
                        break;
                    }

                    // A budget of 2 allows one resend. The first busy failure adds 2: 2 minus 1
                    // plus 2 gives 3, so there are four attempts in all, each resend after a 400
                    // ms pause.
                    FIncompleteCommandRetryCount--;
                    if (FIncompleteCommandRetryCount > 0)
                    {
                        if (IsBusyResponse())
                        {
                            StartWaitPeriod(cPeriodWaitToRetryCommandOnBusy);
                            if (lIsFirstBadPacketRetry)
                            {
                                lIsFirstBadPacketRetry = false;
                                FIncompleteCommandRetryCount += 2;  // retry until  
                            }
                        }
                        else
                        {
                            // Non-busy failures are resent almost at once: the gate is forced open
                            // and a 10 ms callback wakes the caller.
                            FTimerTryCommandAgain.StopTiming(true);   // expired to skip wait period
                            StartTimer(10);    // 10 ms to accelerate setting
                        }
                        yield return cBpStateWaitForCommandRetryIncomplete + lBpCommandNumber;   // wait and retry
                        continue;
                    }

                    // Cleared because a skipped command is reported to GetNextCommmand as a
                    // success, which would otherwise fire the setup-complete delegate although a
                    // command failed.
                    OnSetupCommandsComplete = null;
                    StartWaitPeriod(cPeriodWaitToSkipIncompleteCommand);
                    // When the setup queue is empty, a take BP that was never acknowledged becomes
                    // an error instead of being retried.
                    if (FSetupCommands.Count == 0 && lIsStartBpCommand && !FIsCommandAcknowledged)
                    {   // failed to get take BP command complete
                        FIsMachineError = true;
                        FErrorState = cBpErrorStateCannotCompleteCommand;
                        TryLog(smiLoggerStatusLevel.Error, "Could not complete BP command : [" + lBpCommandNumber.ToString() + "]");
                        break;
                    }
                    // Yields 6002 without the command number and carries on.
                    yield return cBpErrorStateCannotCompleteCommand;   // fail to complete command many times

                    // false restarts the 300 ms gate, so the next send waits at the loop head.
                    PrepareForNextCommand(false);
                    // Take BP gets one extra round of retries: the index is kept and both budgets
                    // were just refilled. A second exhausted round skips it, which ends the
                    // sequence.
                    if (lIsStartBpCommand && lIsFirstTakeBpRetry)
                    {
                        lIsFirstTakeBpRetry = false;   // retry the take BP command once
                        continue;
                    }
                    lIsHandShake = true;
                }
            }
            finally
            {
                // Runs on a normal end, on any break, and on a yield break after Stop or disposal
                // of the enumerator.
                StopTimer();
                FIsMachineInUse = false;
                if (FOnExitMachine != null)
                {
                    FOnExitMachine(this, null);
                }

                // FIsRunning still true means the sequence ended by itself rather than through
                // Stop.
                if (FIsRunning)
                {   // normal exit
                    if (FIsMachineError)
                    {
                        TryLog(smiLoggerStatusLevel.Info, "Bp Machine finish on error");
                    }
                    else
                    {
                        TryLog(smiLoggerStatusLevel.Info, "Bp Machine normal finish");
                    }
                }
                else
                { 
                    TryLog(smiLoggerStatusLevel.Info, "Bp Machine external exit");
                }
                LogCurrentTime();
            }
        }


        /// <summary>
        /// Indexes 0 to 2 read the version and both interface voltage settings. Index 3 writes the
        /// setting unless Program.FIsKdkaInterfaceVoltageSet is true, in which case the index is
        /// set to 100 so that any later call falls to the default and returns false.
        /// </summary>
        private bool GetNextInterfaceVoltageCommmand(bool aIsCommandSuccess, out byte[] aCurrentCommand)
        {
            if (aIsCommandSuccess)
            {
                FCurrentCommandIndex++;
            }
            switch (FCurrentCommandIndex)
            {
                case 0:
                    aCurrentCommand = smiCommandConstants.cCommandPrepVersionData;
                    break;
                case 1:
                    aCurrentCommand = smiCommandConstants.cCommandGetInterfaceVoltageSetting0;
                    break;
                case 2:
                    aCurrentCommand = smiCommandConstants.cCommandGetInterfaceVoltageSetting1;
                    break;
                case 3:
                    if (Program.FIsKdkaInterfaceVoltageSet)
                    {
                        aCurrentCommand = null;
                        FCurrentCommandIndex = cBpStatePreCommandInProgress;   // wrong index number 
                        return false;
                    }
                    // Writes byte 3 of the shared static command array in place and recomputes its
                    // checksum, so every later user of cCommandSetInterfaceVoltageSetting sees the
                    // change.
                    smiCommandConstants.cCommandSetInterfaceVoltageSetting[3] = 1;
                    smiCommandConstants.RecalculateChecksum(ref smiCommandConstants.cCommandSetInterfaceVoltageSetting);
                    aCurrentCommand = smiCommandConstants.cCommandSetInterfaceVoltageSetting;
                    break;
                default:
                    aCurrentCommand = null;
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Uses the same send, wait and retry scheme as DoGetBpResult over the interface-voltage
        /// list. It yields 300 while waiting and 6006 when a command is skipped; ErrorState is set
        /// only after three refused sends.
        /// </summary>
        public IEnumerable<int> DoCheckBpInterfaceVoltage()
        {
            bool lIsHandShake = false;
            byte[] lCurrentCommand = null;

            FIsMachineInUse = true;
            FErrorState = cBpErrorStateNone;

            try
            {
                PrepareForFirstCommand();
                PrepareForNextCommand(true);

                while (GetNextInterfaceVoltageCommmand(lIsHandShake, out lCurrentCommand))
                {
                    lIsHandShake = false;
                    if (!FBpControl.SetForegroundCommand(lIsHandShake, lCurrentCommand))
                    {
                        FSetCommandRetryCount--;
                        if (FSetCommandRetryCount <= 0)
                        {
                            TryLog(smiLoggerStatusLevel.Error, "Could not set the command to send in [CheckInterfaceVoltage]");
                            FErrorState = cBpErrorStateCannotSetCommand;
                            break;
                        }
                        StartWaitPeriod(cPeriodWaitToRetryCommand);   // wait for period and retry to set command again - 
                        yield return cBpStateWaitForCommandRetry;
                        continue;
                    }
                    FSetCommandRetryCount = 3;      // required after success

                    if (!FIsRunning)
                    {
                        break;   // exit called during wait security period of BP command
                    }

                    StartWaitPeriod(cPeriodCommandCompleteNormal);
                    // Each command waits at most 400 ms, yielding 300 every time the caller
                    // resumes the iterator.
                    while (IsCommandInProgress())
                    {
                        if (!FIsRunning)
                        {
                            yield break;
                        }
                        if (FTimerMachineTimeout.IsExpired())
                        {
                            break;
                        }

                        yield return cBpStateGetFdrHeaderDataCommandInProgress;   // wait until complete the command as defined time period
                    }

                    // As in DoGetBpResult, busy spends no retry count: after 500 ms the same
                    // command is resent.
                    if (IsBusyResponse())
                    {
                        StartWaitPeriod(500);
                        yield return cBpStateWaitForBusyModule;
                        PrepareForNextCommand(true);
                    }
                    else if (FIsCommandComplete)
                    {
                        PrepareForNextCommand(true);
                        lIsHandShake = true;
                        continue;
                    }
                    else
                    {
                        FIncompleteCommandRetryCount--;
                        if (FIncompleteCommandRetryCount > 0)
                        {
                            ResetCommandFlags();
                            FTimerTryCommandAgain.StopTiming(true);   // expired to skip wait period
                            StartTimer(10);    // 10 ms to accelerate setting
                            yield return cBpStateWaitForCommandRetryIncomplete;   // wait and retry
                            continue;
                        }
                        StartWaitPeriod(cPeriodWaitToSkipIncompleteCommand);
                        yield return cBpErrorStateCannotCompleteGetFdrHeaderCommand;   // fail to complete command many times
                        PrepareForNextCommand(false);
                        lIsHandShake = true;
                        continue;
                    }

                }
            }
            finally
            {
                // Only the in-use flag is restored here; a one-shot callback already scheduled is
                // left to fire.
                FIsMachineInUse = false;
            }
        }

        ////////////////////
        public void Stop()
        {
            // Clears the run flag and signals so that a waiting caller resumes the iterator, which
            // leaves at its next FIsRunning check. Stop then sleeps 1 ms and returns without
            // waiting for the iterator to end.
            FIsRunning = false;
            SignalBpMachineProcessingNeeded();
            System.Threading.Thread.Sleep(1);
        }
    }
}
