/*
 * Runs a byte-level serial handshake with a remote device. Incoming bytes drive a state machine
 * that receives 16-byte command frames and sends 24-byte status and blood-pressure frames.
 * ProcessCharacters passes each byte to the ENQ, ACK, NAK, EOT and abort handling. A one-shot
 * System.Threading.Timer calls ProcessCommsTimeout when the line goes quiet, and that call
 * retries, gives up or starts a queued send depending on FCurrentState. Outgoing data is built
 * into FOutputByteBuffer and is either started at once with ENQ when idle or flagged in
 * FIsTransmissionQueued for a later idle timeout. The timer path and the receive path both change
 * state under FLockObjectState.
 */
using System;
using System.Threading;
using ElsaFen.BpControl;

namespace TangoUI
{
    internal class tmdProtocolFukuda : tmdProtocolBase
    {
        /// <summary>
        /// ProcessCharacters drops a batch longer than this whole and forces fukIdle; a full
        /// 16-byte command frame still fits in one batch.
        /// </summary>
        private readonly int cMaxAllowableCharactersToProcess = 17;
        /// <summary>
        /// Signature of FOnEcgTriggerDetect, which is called with true when a received batch
        /// contains a SYN byte.
        /// </summary>
        public delegate void SetEcgTriggerDetectDelegate(bool aIsTriggerDetected);

        #region Constants
        /// <summary>
        /// Length of every outgoing frame: STX, the fields, ETX, a space and two check characters,
        /// as laid out in PrepareFukudaReply.
        /// </summary>
        private const byte cOutputBufferSize = 24;
        /// <summary>
        /// Length of an incoming command frame; ProcessInfoBuffer runs as soon as this many bytes
        /// have been collected after an accepted ENQ.
        /// </summary>
        private const byte cInfoBufferSize = 16;
        /// <summary>
        /// Delay before the first timeout, which in fukUnknown sends the initial 'E' frame and
        /// makes the link idle.
        /// </summary>
        private const int cPeriodInitialSelfCheck = 5000;
        /// <summary>
        /// Periods are milliseconds passed to Timer.Change: 240 ms waits for a reply to ENQ or for
        /// further traffic, 360 ms for a reply to a sent block, and 20 ms is the short gap before a
        /// queued send starts.
        /// </summary>
        private const int cPeriodTimeoutRequestService = 240;
        private const int cPeriodStandardTimeout = 240;
        private const int cPeriodBlockSend = 360;
        private const int cPeriodGoodReceive = 20;
        private const int cPeriodBadReceive = 360;
        private const int cPeriodTimeoutReceiveProblem = 360;
        private const int cPeriodAbortWait = 360;
        private const int cPeriodUnknownStatus = 300;
        private const int cPeriodNormalSendWait = 20;
        /// <summary>
        /// ASCII control codes of the link; SYN is treated as an ECG trigger marker, and TTD is the
        /// abort byte counted in ProcessCharacters.
        /// </summary>
        private const byte cSYN = (byte)'\x16';
        private const byte cSTX = (byte)'\x02';
        private const byte cETX = (byte)'\x03';
        private const byte cEOT = (byte)'\x04';
        private const byte cENQ = (byte)'\x05';
        private const byte cACK = (byte)'\x06';
        private const byte cNAK = (byte)'\x15';
        private const byte cTTD = (byte)'\x18';
        private const byte cSpaceByte = (byte)' ';
        private const byte cNAK_UnknownCommand = (byte)'\x15';
        private const byte cNAK_InvalidFormat = (byte)'\x15';
        private const byte cNAK_InvalidBlockCheck = (byte)'\x15';
        private const byte cNAK_InvalidTime = (byte)'\x15';
        private const byte cNAK_InMenu = (byte)'\x15';
        private const byte cNAK_InformationBlockAbort = (byte)'\x15';
        private const byte cNAK_NonBlockAbort = (byte)'\x15';
        private const byte cNAK_Abort = (byte)'\x15';
        #endregion

        #region Private Variables
        /// <summary>
        /// Number of consecutive TTD bytes seen since entering fukAbortRequested; the third one
        /// ends the abort with EOT.
        /// </summary>
        private int FAbortByteCount;
        /// <summary>
        /// Set when a remote Measure command starts a reading and cleared by SetNewBp, so
        /// GetBpTrigger can tell a remotely started reading from a local one.
        /// </summary>
        private bool FIsStressBpStart;
        /// <summary>
        /// Last phase byte received in a command; it is copied into every status and BP frame.
        /// </summary>
        private byte FCurrentPhase = (byte)'R'; //RUN (moving)
        private byte FCurrentFunction = (byte)'S'; //Test Only
        private byte FCurrentTriggerMode = (byte)'M'; //Manual
        /// <summary>
        /// Receive buffer for one command frame, filled byte by byte while in fukServiceAccepted;
        /// FInfoBufferIndex is reset to 0 on each accepted ENQ.
        /// </summary>
        private byte[] FInfoBuffer;
        private byte FInfoBufferIndex;
        /// <summary>
        /// Holds only the latest outgoing frame: a new PrepareFukudaReply overwrites it even while
        /// an earlier frame is queued or being retried, so a queued send goes out with the newest
        /// values.
        /// </summary>
        private byte[] FOutputByteBuffer;
        /// <summary>
        /// Shared by every ReplyByte call.
        /// </summary>
        private byte[] FSingleByteBuffer;
        /// <summary>
        /// Serializes the timer callback, which runs on a thread-pool thread, with
        /// ProcessCharacters and with send requests.
        /// </summary>
        private object FLockObjectState = new object();
        /// <summary>
        /// Cap for GetTimerInSeconds: 1 h 39 min 59 s is 5999 s, which PrepareFukudaReply writes as
        /// minutes 99 and seconds 59, the largest value its two-digit minute field holds.
        /// </summary>
        private TimeSpan FMaxPeriod;
        /// <summary>
        /// Start of protocol time; every frame reports the time elapsed since this point, and
        /// PresetProtocolTimer moves it back to set that elapsed value.
        /// </summary>
        private DateTime FDateTimeStart;
        public SetEcgTriggerDetectDelegate FOnEcgTriggerDetect;
        /// <summary>
        /// Fields of the last stored BP frame, written by StoreBpReading or ClearCurrentBpReading
        /// and sent by FukudaBpReply.
        /// </summary>
        private byte FBpTriggerMode = (byte)'M'; //Manual
        private byte FBpAlarm10 = (byte)'0'; //No Error
        private byte FBpAlarm1 = (byte)'0'; //No Error
        private byte FBpPhase = (byte)'R'; //RUN (moving)
        #endregion

        #region Constructors
        public tmdProtocolFukuda()
        {
            // Created disarmed (due time and period -1); RestartCommsTimer arms it as a one-shot
            // for each wait.
            FTimerComms = new
              System.Threading.Timer(new System.Threading.TimerCallback(DoCommsTimeout), null, -1, -1);
            FDateTimeStart = DateTime.Now;
            FMaxPeriod = new TimeSpan(1, 39, 59);
            FInfoBuffer = new byte[cInfoBufferSize];
            FOutputByteBuffer = new byte[cOutputBufferSize];
            FSingleByteBuffer = new byte[1];
            // The first timeout fires in fukUnknown, which sends an initial 'E' frame and moves to
            // fukIdle.
            RestartCommsTimer(cPeriodInitialSelfCheck);
        }

        /// <summary>
        /// Finalizer: detaches the trigger callback and stops the timer so no further timeout is
        /// scheduled.
        /// </summary>
        ~tmdProtocolFukuda()
        {
            FOnEcgTriggerDetect = null;
            StopCommsTimer();
        }
        #endregion

        #region Types and Internal Variables
        private bool IsSyncEnabled = false;
        private Timer FTimerComms;

        /// <summary>
        /// fukRequestService and fukSendInfo cover our own transmission; fukServiceAccepted,
        /// fukDataAccepted and fukReceiveProblem cover receiving a command; fukAbortRequested
        /// covers a TTD abort; fukUnknown lasts until the first timeout.
        /// </summary>
        public enum StateFukuda
        {
            fukUnknown,
            fukIdle,
            fukRequestService,
            fukSendInfo,
            fukServiceAccepted,
            fukDataAccepted,
            fukReceiveProblem,
            fukAbortRequested
        };
        private StateFukuda FCurrentState = StateFukuda.fukUnknown;
        /// <summary>
        /// Set when a frame is ready but the link is busy; a path that returns to fukIdle with this
        /// flag set arms a short timer so that ProcessCommsTimeout starts the send with ENQ.
        /// </summary>
        private bool FIsTransmissionQueued;
        /// <summary>
        /// Retry counters: ENQ is sent at most three times in all (the first try plus two retries),
        /// and a block at most twice, before giving up.
        /// </summary>
        private int FTryCountRequestService = 0;
        private int FTryCountSendInfo = 0;
        /// <summary>
        /// Mirrors whether a one-shot wait is pending; the end of ProcessCharacters uses it to
        /// rearm the timer in any non-idle state that was left without one.
        /// </summary>
        private bool FIsCommsTimerActive = false;
        /// <summary>
        /// Stored reading values; FBpSeconds is the protocol time at the moment of storing.
        /// </summary>
        private int FBpSeconds;
        private int FBpSystolic;
        private int FBpDiastolic;
        #endregion

        #region Internal Methods
        /// <summary>
        /// Every transition goes through here, so each change is logged with its old and new state.
        /// </summary>
        private void SetCurrentState(StateFukuda aNewState)
        {
            this.TryLog(ElsaFen.smiLoggerStatusLevel.Info, string.Format("Fukuda change state {0} to {1}", this.FCurrentState, aNewState));
            FCurrentState = aNewState;
        }

        /// <summary>
        /// A remote ENQ asks to send a command. While IsBpInProgress() is true the request is
        /// refused with EOT. In fukUnknown it gets NAK. In fukIdle or fukReceiveProblem it is
        /// accepted with ACK and the receive buffer restarts at index 0. In fukRequestService,
        /// where our own ENQ is outstanding, it only restarts the wait, so our request stays
        /// pending.
        /// </summary>
        private void HandleEnqRequest()
        {
            if (IsBpInProgress())
            {
                ReplyByte(cEOT);
                if (FIsTransmissionQueued)
                {
                    // If the state is fukIdle when the 20 ms timeout fires, that timeout starts
                    // the queued send.
                    RestartCommsTimer(cPeriodNormalSendWait);
                }
                return;
            }

            switch (FCurrentState)
            {
                case StateFukuda.fukUnknown:
                    ReplyByte(cNAK);
                    break;
                case StateFukuda.fukIdle:
                    SetCurrentState(StateFukuda.fukServiceAccepted);
                    FInfoBufferIndex = 0;
                    ReplyByte(cACK);
                    RestartCommsTimer(cPeriodTimeoutRequestService);
                    break;
                case StateFukuda.fukReceiveProblem:
                    SetCurrentState(StateFukuda.fukServiceAccepted);
                    FInfoBufferIndex = 0;
                    ReplyByte(cACK);
                    RestartCommsTimer(cPeriodStandardTimeout);
                    break;
                case StateFukuda.fukRequestService:
                    RestartCommsTimer(cPeriodStandardTimeout);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A remote ACK in fukRequestService grants our ENQ, so the 24-byte frame is sent and a 360
        /// ms wait for its ACK begins.
        /// </summary>
        private void HandleAckRequest()
        {
            switch (FCurrentState)
            {
                case StateFukuda.fukRequestService:
                    SetCurrentState(StateFukuda.fukSendInfo);
                    SendToWorld(0, cOutputBufferSize, FOutputByteBuffer);
                    RestartCommsTimer(cPeriodBlockSend);
                    break;
                case StateFukuda.fukSendInfo:
                    // ACK after the block ends the exchange; a block queued while it was sent
                    // starts after the short gap.
                    SetCurrentState(StateFukuda.fukIdle);
                    ReplyByte(cEOT);
                    if (FIsTransmissionQueued)
                    {
                        RestartCommsTimer(cPeriodNormalSendWait);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A remote NAK under fukRequestService resends ENQ after the first and second NAK, and the
        /// third NAK gives up with EOT. Under fukSendInfo the frame is resent once, and the second
        /// NAK gives up. Giving up also clears FIsTransmissionQueued, so any frame queued meanwhile
        /// is dropped as well.
        /// </summary>
        private void HandleNakRequest()
        {
            switch (FCurrentState)
            {
                case StateFukuda.fukRequestService:
                    FTryCountRequestService++;
                    if (FTryCountRequestService < 3)
                    {
                        ReplyByte(cENQ);
                        RestartCommsTimer(cPeriodStandardTimeout);
                    }
                    else
                    {
                        SetCurrentState(StateFukuda.fukIdle);
                        ReplyByte(cEOT);
                        FIsTransmissionQueued = false;
                    }
                    break;
                case StateFukuda.fukSendInfo:
                    FTryCountSendInfo++;
                    if (FTryCountSendInfo < 2)
                    {
                        SendToWorld(0, cOutputBufferSize, FOutputByteBuffer);
                        RestartCommsTimer(cPeriodBlockSend);
                    }
                    else
                    {
                        SetCurrentState(StateFukuda.fukIdle);
                        ReplyByte(cEOT);
                        FIsTransmissionQueued = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Timer work, done under the lock. fukUnknown sends the first 'E' status frame, and
        /// fukIdle starts a queued send. The two sending states retry or give up as
        /// HandleNakRequest does, except that a block timeout returns to ENQ with a fresh ENQ
        /// count. The receiving states answer silence first with NAK, then with EOT, and
        /// fukAbortRequested closes with EOT.
        /// </summary>
        private void ProcessCommsTimeout()
        {
            bool lIsRestart = false;
            // Cleared first because the one-shot has already fired; any branch below that waits
            // again sets it through RestartCommsTimer.
            FIsCommsTimerActive = false;

            //serialized context
            lock (FLockObjectState)
            {
                lIsRestart = true;
                switch (FCurrentState)
                {
                    case StateFukuda.fukUnknown:
                        FCurrentPhase = (byte)'R';
                        SetCurrentState(StateFukuda.fukIdle);
                        // FukudaReply re-enters FLockObjectState through
                        // ProcessTransmitInfoRequest; Monitor locks are reentrant, and because the
                        // state is already fukIdle the frame is sent at once with ENQ.
                        FukudaReply((byte)'E', (byte)'0', (byte)'0',
                          FCurrentPhase, GetTimerInSeconds(), 0, 0);
                        break;
                    case StateFukuda.fukIdle:
                        if (FIsTransmissionQueued)
                        {
                            SetCurrentState(StateFukuda.fukRequestService);
                            ReplyByte(cENQ);
                            // Counters restart, so this send gets its full three ENQ attempts and
                            // two block attempts.
                            FTryCountRequestService = 0;
                            FTryCountSendInfo = 0;
                            FIsTransmissionQueued = false;
                            RestartCommsTimer(cPeriodStandardTimeout);
                        }
                        break;
                    case StateFukuda.fukRequestService:
                        FTryCountRequestService++;
                        if (FTryCountRequestService < 3)
                        {
                            ReplyByte(cENQ);
                            RestartCommsTimer(cPeriodStandardTimeout);
                        }
                        else
                        {
                            SetCurrentState(StateFukuda.fukIdle);
                            ReplyByte(cEOT);
                            FIsTransmissionQueued = false;
                        }
                        break;
                    case StateFukuda.fukSendInfo:
                        // After silence following the block, while FTryCountSendInfo allows, the
                        // whole exchange restarts from ENQ rather than resending the block
                        // directly.
                        FTryCountSendInfo++;
                        if (FTryCountSendInfo < 2)
                        {
                            FTryCountRequestService = 0;
                            SetCurrentState(StateFukuda.fukRequestService);
                            ReplyByte(cENQ);
                            RestartCommsTimer(cPeriodStandardTimeout);
                        }
                        else
                        {
                            SetCurrentState(StateFukuda.fukIdle);
                            ReplyByte(cEOT);
                            FIsTransmissionQueued = false;
                        }
                        break;
                    // No further bytes for 240 ms after ACK, or no EOT after a frame was handled:
                    // NAK tells the sender, and a 360 ms wait follows in which a new ENQ is
                    // accepted again by HandleEnqRequest.
                    case StateFukuda.fukServiceAccepted:
                        SetCurrentState(StateFukuda.fukReceiveProblem);
                        ReplyByte(cNAK);
                        RestartCommsTimer(cPeriodBadReceive);
                        break;
                    case StateFukuda.fukDataAccepted:
                        SetCurrentState(StateFukuda.fukReceiveProblem);
                        ReplyByte(cNAK);
                        RestartCommsTimer(cPeriodBadReceive);
                        break;
                    // A second silence in a row after a receive problem ends the exchange.
                    case StateFukuda.fukReceiveProblem:
                        ReplyByte(cEOT);
                        SetCurrentState(StateFukuda.fukIdle);
                        break;
                    case StateFukuda.fukAbortRequested:
                        ReplyByte(cEOT);
                        SetCurrentState(StateFukuda.fukIdle);
                        break;
                    default:
                        break;
                }
            }

            //undo serialization
            if (!lIsRestart)
            {
                RestartCommsTimer(cPeriodNormalSendWait);
            }

        }

        /// <summary>
        /// From fukIdle this sends ENQ at once and waits 240 ms for ACK. In any other state it only
        /// sets FIsTransmissionQueued, and the frame already in FOutputByteBuffer is started by a
        /// later timeout in fukIdle.
        /// </summary>
        private void ProcessTransmitInfoRequest()
        {
            bool lIsRestart = false;

            //serialized context
            lock (FLockObjectState)
            {
                lIsRestart = true;
                if (FCurrentState == StateFukuda.fukIdle)
                {
                    SetCurrentState(StateFukuda.fukRequestService);
                    FIsTransmissionQueued = false;
                    ReplyByte(cENQ);
                    RestartCommsTimer(cPeriodStandardTimeout);
                    FTryCountRequestService = 0;
                    FTryCountSendInfo = 0;
                }
                else
                {
                    FIsTransmissionQueued = true;
                }
            }

            //undo serialization
            if (!lIsRestart)
            {
                FIsTransmissionQueued = true;
            }
        }
        #endregion

        #region Reply Methods
        /// <summary>
        /// Sends one control or echo byte immediately, outside the retry logic.
        /// </summary>
        private void ReplyByte(byte aByte)
        {
            FSingleByteBuffer[0] = aByte;
            SendToWorld(0, 1, FSingleByteBuffer);
        }
        #endregion

        #region Internal Protocol Timer Methods
        /// <summary>
        /// Calls Change only when a wait is marked active; exceptions from Change, such as on a
        /// disposed timer, are swallowed so the finalizer's call does not throw.
        /// </summary>
        private void StopCommsTimer()
        {
            if (FIsCommsTimerActive)
            {
                try
                {
                    //one shot timer
                    FTimerComms.Change(System.Threading.Timeout.Infinite,
                      System.Threading.Timeout.Infinite);
                }
                catch
                { }
            }
            FIsCommsTimerActive = false;
        }

        /// <summary>
        /// Disarms and then rearms as a one-shot with due time aTimeout ms and an infinite period,
        /// so the callback fires once unless another call moves it first.
        /// </summary>
        private void RestartCommsTimer(int aTimeout)
        {
            FTimerComms.Change(System.Threading.Timeout.Infinite,
              System.Threading.Timeout.Infinite);
            //one shot timer
            FTimerComms.Change(aTimeout, System.Threading.Timeout.Infinite);
            FIsCommsTimerActive = true;
        }

        /// <summary>
        /// After the base clears its input, any exchange is abandoned. The state drops to fukIdle
        /// unless our ENQ is outstanding in fukRequestService, and the timer is left stopped.
        /// </summary>
        public override void ResetInputBuffer()
        {
            base.ResetInputBuffer();
            StopCommsTimer();
            this.TryLog(ElsaFen.smiLoggerStatusLevel.Info, "ResetInputBuffer");

            //serialized context
            lock (FLockObjectState)
            {
                if (FCurrentState != StateFukuda.fukRequestService)
                {
                    SetCurrentState(StateFukuda.fukIdle);
                }
            }

            //undo serialization
            StopCommsTimer();
            IsSyncEnabled = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread, which is why ProcessCommsTimeout takes FLockObjectState.
        /// </summary>
        private void DoCommsTimeout(Object state)
        {
            ProcessCommsTimeout();
        }
        #endregion

        #region Internal Protocol Reporting Methods
        /// <summary>
        /// Backdates FDateTimeStart so that GetTimerInSeconds returns aInputSeconds now and counts
        /// up from there.
        /// </summary>
        private void PresetProtocolTimer(int aInputSeconds)
        {
            FDateTimeStart = DateTime.Now.AddSeconds(-aInputSeconds);
        }

        private void ResetProtocolTimer()
        {
            FDateTimeStart = DateTime.Now;
        }
        #endregion

        #region Internal Helper Methods
        /// <summary>
        /// Scans the whole array, whatever count the caller received with it.
        /// </summary>
        private bool IsContainedIn(byte aSearchValue, ref byte[] aArray)
        {
            for (int i = 0; i < aArray.Length; i++)
            {
                if (aSearchValue == aArray[i])
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsDigit(byte aByte)
        {
            return (('0' <= aByte) && (aByte <= '9'));
        }

        /// <summary>
        /// Meaningful only after IsDigit; for example '7' (0x37) gives 7.
        /// </summary>
        private int AsciiByteToInt(byte aByte)
        {
            return aByte - '0';
        }

        /// <summary>
        /// Reduces aValue modulo 1000 and splits it into three ASCII digits; for example 1234
        /// becomes 234 and yields '2', '3', '4', and 45 yields '0', '4', '5'.
        /// </summary>
        private void GetValueCharacters(
          int aValue,
          out byte a100sPlace,
          out byte a10sPlace,
          out byte a1sPlace)
        {
            aValue = aValue % 1000;
            int lValue = (aValue / 100);
            a100sPlace = (byte)('0' + lValue);

            aValue = aValue % 100;
            lValue = (aValue / 10);
            a10sPlace = (byte)('0' + lValue);

            aValue = aValue % 10;
            a1sPlace = (byte)('0' + aValue);
        }

        /// <summary>
        /// Block check: XOR of aBuffer from aStartIndex to aEndIndex inclusive, split into two
        /// printable characters. The low nibble goes to aBCC2 and bits 4-6 go to aBCC1, each ORed
        /// with 0x30, and bit 7 is dropped. For example, XOR 0x5A gives aBCC1 0x35 and aBCC2 0x3A.
        /// </summary>
        private void PrepareHorizontalParity(
          ref byte[] aBuffer, int aStartIndex, int aEndIndex, out byte aBCC1, out byte aBCC2)
        {
            byte lByteHIGHLOW = 0;
            for (int i = aStartIndex; i <= aEndIndex; i++)
            {
                lByteHIGHLOW ^= aBuffer[i];
            }
            aBCC2 = (byte)(lByteHIGHLOW & (byte)0x0F | (byte)0x30);
            aBCC1 = (byte)((lByteHIGHLOW >> 4) & (byte)0x07 | (byte)0x30);
        }

        /// <summary>
        /// Builds the 24-byte frame: STX, space, trigger, space, two alarm digits, phase, space,
        /// mm, ss, three systolic digits, space, three diastolic digits, space, ETX, space, then
        /// two check characters over bytes 1 to 20, so STX is excluded and ETX is included.
        /// </summary>
        private void PrepareFukudaReply(
          byte aTriggerMode,
          byte aAlarm10,
          byte aAlarm1,
          byte aPhase,
          int aSeconds,
          int aSystolic,
          int aDiastolic)
        {
            FOutputByteBuffer[0] = cSTX;
            FOutputByteBuffer[1] = cSpaceByte;
            FOutputByteBuffer[2] = aTriggerMode;
            FOutputByteBuffer[3] = cSpaceByte;
            FOutputByteBuffer[4] = aAlarm10;
            FOutputByteBuffer[5] = aAlarm1;
            FOutputByteBuffer[6] = aPhase;
            FOutputByteBuffer[7] = cSpaceByte;
            byte lHIGHLOW;
            byte lMIDDLE;
            byte lLOW;
            // Only the tens and ones digits are used, so 125 s gives minutes '0','2' and seconds
            // '0','5'; the 99:59 cap in GetTimerInSeconds keeps minutes to two digits.
            GetValueCharacters(aSeconds / 60, out lHIGHLOW, out lMIDDLE, out lLOW);
            FOutputByteBuffer[8] = lMIDDLE;
            FOutputByteBuffer[9] = lLOW;
            GetValueCharacters(aSeconds % 60, out lHIGHLOW, out lMIDDLE, out lLOW);
            FOutputByteBuffer[10] = lMIDDLE;
            FOutputByteBuffer[11] = lLOW;
            GetValueCharacters(aSystolic, out lHIGHLOW, out lMIDDLE, out lLOW);
            FOutputByteBuffer[12] = lHIGHLOW;
            FOutputByteBuffer[13] = lMIDDLE;
            FOutputByteBuffer[14] = lLOW;
            FOutputByteBuffer[15] = cSpaceByte;
            GetValueCharacters(aDiastolic, out lHIGHLOW, out lMIDDLE, out lLOW);
            FOutputByteBuffer[16] = lHIGHLOW;
            FOutputByteBuffer[17] = lMIDDLE;
            FOutputByteBuffer[18] = lLOW;
            FOutputByteBuffer[19] = cSpaceByte;
            FOutputByteBuffer[20] = cETX;
            FOutputByteBuffer[21] = cSpaceByte;
            // Computed after bytes 1 to 20 are final; writing any of those bytes after this line
            // would leave the check characters stale.
            PrepareHorizontalParity(ref FOutputByteBuffer, 1, 20, out lMIDDLE, out lLOW);
            FOutputByteBuffer[22] = lMIDDLE;
            FOutputByteBuffer[23] = lLOW;
        }

        /// <summary>
        /// Fills FOutputByteBuffer and then starts or queues its transmission through
        /// ProcessTransmitInfoRequest.
        /// </summary>
        private void FukudaReply(
          byte aTriggerMode,
          byte aAlarm10,
          byte aAlarm1,
          byte aPhase,
          int aSeconds,
          int aSystolic,
          int aDiastolic)
        {
            PrepareFukudaReply(aTriggerMode, aAlarm10, aAlarm1, aPhase,
              aSeconds, aSystolic, aDiastolic);
            ProcessTransmitInfoRequest();
        }

        /// <summary>
        /// Elapsed time since FDateTimeStart, clamped to FMaxPeriod and truncated to whole seconds;
        /// for example, two hours elapsed reports 5999.
        /// </summary>
        private int GetTimerInSeconds()
        {
            TimeSpan lTime = DateTime.Now - FDateTimeStart;
            if (0 < lTime.CompareTo(FMaxPeriod))
            {
                lTime = FMaxPeriod;
            }
            return (int)lTime.TotalSeconds;
        }

        private void StartSelfCheck(bool aIsFromStressSystem)
        {
            ReportSelfCheck();
        }

        /// <summary>
        /// Status frame with trigger 'S', no alarm, the current phase and time, and zero pressures.
        /// </summary>
        private void ReportSelfCheck()
        {
            FukudaReply((byte)'S', (byte)'0', (byte)'0', FCurrentPhase,
              GetTimerInSeconds(), 0, 0);
        }
        #endregion

        #region Command Processing
        /// <summary>
        /// Applies one decoded command. The trigger, function and phase are stored before any
        /// checks, so even a rejected command changes the phase in later frames and the trigger
        /// seen by GetBpTrigger. Phase 'O' takes priority over every trigger and function. Accepted
        /// commands get ACK; anything unmatched gets NAK followed by the trigger, function and
        /// phase bytes echoed back.
        /// </summary>
        private bool ProcessFukudaCommand(
          byte aTriggerMode, byte aFunction, byte aPhase,
          int aMinutes, int aSeconds)
        {
            bool lIsCommandOk = false;
            // Read before any command runs; for trigger 'T' it is passed on as the current elapsed
            // time.
            int lCurrentTime = GetTimerInSeconds();
            FCurrentTriggerMode = aTriggerMode;
            FCurrentPhase = aPhase;
            FCurrentFunction = aFunction;

            if (aPhase == (byte)'O')
            {
                //For Nurse Logged in and out
                Program.FMainForm.StressSystemElsafenNewPatient(true, false, true);
                ClearCurrentBpReading();
                ReplyByte(cACK);
                return true;
            }

            switch (aTriggerMode)
            {
                case (byte)'K':
                    switch (aFunction)
                    {
                        case (byte)'M': //Measure
                            FIsStressBpStart = true;
                            Program.FMainForm.StressSystemStartBp();
                            ReplyByte(cACK);
                            lIsCommandOk = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case (byte)'T':
                    // Runs for every 'T' command, even one whose function is then rejected.
                    Program.FMainForm.StressSystemSetRawInterval(lCurrentTime);
                    switch (aFunction)
                    {
                        case (byte)'M': //Measure
                            FIsStressBpStart = true;
                            Program.FMainForm.StressSystemStartBp();
                            ReplyByte(cACK);
                            lIsCommandOk = true;
                            break;
                        default:
                            break;
                    }
                    break;

                case (byte)'S':
                    switch (aFunction)
                    {
                        case (byte)'T': //Adjust Time
                            // For example, minutes 12 and seconds 30 preset 750 s.
                            PresetProtocolTimer(aMinutes * 60 + aSeconds);
                            ReplyByte(cACK);
                            lIsCommandOk = true;
                            break;
                        case (byte)'M': //Measure
                            FIsStressBpStart = true;
                            Program.FMainForm.StressSystemStartBp();
                            ReplyByte(cACK);
                            lIsCommandOk = true;
                            break;
                        case (byte)'C': //Cancel Running BP
                            Program.FMainForm.StressSystemResetBpParameter(false, false, true);
                            ReplyByte(cACK);
                            lIsCommandOk = true;
                            break;
                        case (byte)'E': //EKG
                        case (byte)'L': //Loop
                        case (byte)'P': //Pneumatic (BP)
                            IsSyncEnabled = true;
                            ReplyByte(cACK);
                            lIsCommandOk = true;
                            break;
                        case (byte)'O': //Operator (Nurse) Changed
                            IsSyncEnabled = false;
                            if (aPhase == (byte)'O')
                            {
                                Program.FMainForm.StressSystemElsafenNewPatient(true, false, true);
                                ClearCurrentBpReading();
                            }
                            ReplyByte(cACK);
                            lIsCommandOk = true;
                            break;
                        case (byte)'\0': //Undefined (null)
                        // ACK goes out first. The self-check frame is then queued, because the
                        // link is still in fukServiceAccepted, and the remote's EOT starts its
                        // send 20 ms later.
                        case (byte)'S': //Test Only (Self-Diagnostic)
                            ReplyByte(cACK);
                            StartSelfCheck(true);
                            lIsCommandOk = true;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            if (!lIsCommandOk)
            {
                ReplyByte(cNAK);
                ReplyByte(aTriggerMode);
                ReplyByte(aFunction);
                ReplyByte(aPhase);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates a received 16-byte frame: STX at 0, spaces at 1, 3, 5, 7 and 13, ETX at 12,
        /// check characters at 14 and 15 over bytes 1 to 12, and ASCII digits mm ss at 8 to 11.
        /// Trigger, function and phase sit at 2, 4 and 6. Each failure sends NAK and returns false,
        /// so the caller moves to fukReceiveProblem.
        /// </summary>
        private bool ProcessInfoBuffer()
        {
            if ((FInfoBuffer[0] != cSTX)
              || (FInfoBuffer[1] != cSpaceByte)
              || (FInfoBuffer[3] != cSpaceByte)
              || (FInfoBuffer[5] != cSpaceByte)
              || (FInfoBuffer[7] != cSpaceByte)
              || (FInfoBuffer[13] != cSpaceByte)
              || (FInfoBuffer[12] != cETX))
            {
                ReplyByte(cNAK);
                return false;
            }

            byte lCheckByte1;
            byte lCheckByte0;
            PrepareHorizontalParity(ref FInfoBuffer, 1, 12, out lCheckByte0, out lCheckByte1);
            // Bit 7 of each received check character is masked off before comparing; the computed
            // characters never have it set.
            if ((lCheckByte0 != (FInfoBuffer[14] & (byte)0x7F))
              || (lCheckByte1 != (FInfoBuffer[15] & (byte)0x7F)))
            {
                ReplyByte(cNAK);
                // On a check mismatch, the expected characters follow the NAK.
                ReplyByte(lCheckByte0);
                ReplyByte(lCheckByte1);
                return false;
            }

            if (!IsDigit(FInfoBuffer[8]) || !IsDigit(FInfoBuffer[9])
              || !IsDigit(FInfoBuffer[10]) || !IsDigit(FInfoBuffer[11]))
            {
                ReplyByte(cNAK);
                return false;
            }

            byte lTriggerMode = FInfoBuffer[2];
            byte lFunction = FInfoBuffer[4];
            byte lPhase = FInfoBuffer[6];
            // For example, '0','5','3','0' gives 5 minutes and 30 seconds.
            int lMinutes = AsciiByteToInt(FInfoBuffer[8]) * 10 + AsciiByteToInt(FInfoBuffer[9]);
            int lSeconds = AsciiByteToInt(FInfoBuffer[10]) * 10 + AsciiByteToInt(FInfoBuffer[11]);

            return ProcessFukudaCommand(lTriggerMode, lFunction, lPhase, lMinutes, lSeconds);
        }

        /// <summary>
        /// Entry point for received bytes. The ECG callback fires once per batch that contains SYN,
        /// before anything else. When IsBpScreen() is false, an ENQ is answered with NAK and the
        /// state is forced to fukIdle. Otherwise each byte is dispatched under FLockObjectState:
        /// control bytes go to their handlers, and other bytes are collected into FInfoBuffer while
        /// in fukServiceAccepted.
        /// </summary>
        public override void ProcessCharacters(uint aCount, byte[] aNewCharacters)
        {
            bool lIsRestart = false;
            if ((FOnEcgTriggerDetect != null) && IsContainedIn(cSYN, ref aNewCharacters))
            {
                FOnEcgTriggerDetect(true);
            }

            base.ProcessCharacters(aCount, aNewCharacters);

            // Any arrival cancels the pending wait; the paths below that need one rearm it.
            StopCommsTimer();

            if (!IsBpScreen())
            {
                if (IsContainedIn(cENQ, ref aNewCharacters))
                {
                    ReplyByte(cNAK);
                }
                //serialized context
                lock (FLockObjectState) { SetCurrentState(StateFukuda.fukIdle); }

                return;
            }

            int i = 0;
            // A batch over 17 bytes is discarded whole, and the link returns to fukIdle with the
            // timer stopped.
            if (aCount > cMaxAllowableCharactersToProcess)
            {
                lock (FLockObjectState) { SetCurrentState(StateFukuda.fukIdle); }

                return;
            }

            //serialized context
            lock (FLockObjectState)
            {
                lIsRestart = true;
                while (i < aCount)
                {
                    // Stopped for each byte, so a wait armed by an earlier byte in the batch does
                    // not survive a later one; only the last byte's wait, or the fallback below,
                    // is kept.
                    StopCommsTimer();
                    byte lByte = aNewCharacters[i];
                    switch (lByte)
                    {
                        case cSYN:
                            //ECG Trigger
                            break;
                        case cTTD:
                            // Three TTD bytes in a row end an abort: the first two each get NAK
                            // and a 20 ms wait, and the third gets EOT and fukIdle. If 20 ms pass
                            // without the next TTD, ProcessCommsTimeout sends EOT and goes idle
                            // anyway.
                            if (FCurrentState != StateFukuda.fukAbortRequested)
                            {
                                FAbortByteCount = 0;
                                SetCurrentState(StateFukuda.fukAbortRequested);
                            }
                            FAbortByteCount++;
                            if (FAbortByteCount < 3)
                            {
                                ReplyByte(cNAK);
                                RestartCommsTimer(cPeriodNormalSendWait);
                            }
                            else
                            {
                                ReplyByte(cEOT);
                                SetCurrentState(StateFukuda.fukIdle);
                                if (FIsTransmissionQueued)
                                {
                                    RestartCommsTimer(cPeriodAbortWait);
                                }
                            }
                            break;
                        // EOT ends the exchange in any state; a queued frame starts 20 ms later
                        // after a good receive, or 360 ms later otherwise.
                        case cEOT:
                            if (FIsTransmissionQueued)
                            {
                                if (FCurrentState == StateFukuda.fukDataAccepted)
                                {
                                    RestartCommsTimer(cPeriodNormalSendWait);
                                }
                                else
                                {
                                    RestartCommsTimer(cPeriodAbortWait);
                                }
                            }
                            SetCurrentState(StateFukuda.fukIdle);
                            break;
                        case cENQ:
                            HandleEnqRequest();
                            break;
                        case cACK:
                            HandleAckRequest();
                            break;
                        case cNAK:
                            HandleNakRequest();
                            break;
                        default:
                            switch (FCurrentState)
                            {
                                case StateFukuda.fukIdle:
                                case StateFukuda.fukDataAccepted:
                                case StateFukuda.fukReceiveProblem:
                                case StateFukuda.fukAbortRequested:
                                    break;
                                case StateFukuda.fukRequestService:
                                    RestartCommsTimer(cPeriodStandardTimeout);
                                    break;
                                case StateFukuda.fukServiceAccepted:
                                    // FInfoBufferIndex was reset by the ENQ that entered this
                                    // state, and reaching 16 leaves the state, so writes stay
                                    // within the buffer.
                                    FInfoBuffer[FInfoBufferIndex] = lByte;
                                    FInfoBufferIndex++;
                                    if (FInfoBufferIndex >= cInfoBufferSize)
                                    {
                                        // ProcessInfoBuffer has already sent ACK or NAK; the
                                        // remote is then expected to send EOT within 240 ms.
                                        if (ProcessInfoBuffer())
                                        {
                                            SetCurrentState(StateFukuda.fukDataAccepted);
                                        }
                                        else
                                        {
                                            SetCurrentState(StateFukuda.fukReceiveProblem);
                                        }
                                        RestartCommsTimer(cPeriodStandardTimeout);
                                    }
                                    break;
                                default:
                                    break;
                            }
                            break;
                    }
                    i++;
                }
                // Fallback: any non-idle state left without a running wait, or with a frame
                // queued, is rearmed with 360 ms in fukSendInfo and 240 ms otherwise, so each
                // non-idle state still ends in a timeout; when a frame is queued, this also
                // replaces any shorter wait set above.
                if (FCurrentState != StateFukuda.fukIdle)
                {
                    if (FIsTransmissionQueued || !FIsCommsTimerActive)
                    {
                        if (FCurrentState == StateFukuda.fukSendInfo)
                        {
                            RestartCommsTimer(cPeriodBlockSend);
                        }
                        else
                        {
                            RestartCommsTimer(cPeriodStandardTimeout);
                        }
                    }
                }
            }

            //undo serialization
            if (!lIsRestart && (FCurrentState != StateFukuda.fukIdle)
              && (!FIsCommsTimerActive))
            {
                if (FCurrentState == StateFukuda.fukSendInfo)
                {
                    RestartCommsTimer(cPeriodBlockSend);
                }
                else
                {
                    RestartCommsTimer(cPeriodStandardTimeout);
                }
            }
        }
        #endregion Command Processing

        #region Blood Pressure Calls
        /// <summary>
        /// Maps ErrorCode 5 to 7 and every other code to 0.
        /// </summary>
        private int GetFukudaBpQuality(ElsaFen.BpControl.smiBpReading aBp)
        {
            int lErrorCode = aBp.ErrorCode;
            if (lErrorCode == 5)
            {
                return 7;
            }
            return 0;
        }

        /// <summary>
        /// Trigger byte for a stored reading: the last command's trigger mode when a remote Measure
        /// started it, 'M' when IsBpStartFromButtonPress is set, otherwise 'A'.
        /// </summary>
        private byte GetBpTrigger()
        {
            if (FIsStressBpStart)
            {
                return FCurrentTriggerMode;
            }
            if (Program.FMainForm.IsBpStartFromButtonPress)
            {
                return (byte)'M';
            }
            return (byte)'A';
        }

        /// <summary>
        /// Both branches store the trigger, zero alarms, the current phase and the current time;
        /// only a reading that IsGoodBp accepts keeps its pressures, and any other reading reports
        /// 0/0.
        /// </summary>
        private void StoreBpReading(ElsaFen.BpControl.smiBpReading aBp)
        {
            if (IsGoodBp(aBp))
            {
                FBpTriggerMode = GetBpTrigger();
                FBpAlarm10 = (byte)'0';
                FBpAlarm1 = (byte)'0';
                FBpPhase = FCurrentPhase;
                FBpSeconds = GetTimerInSeconds();
                FBpSystolic = aBp.Systolic;
                FBpDiastolic = aBp.Diastolic;
            }
            else
            {
                FBpTriggerMode = GetBpTrigger();
                FBpAlarm10 = (byte)'0';
                FBpAlarm1 = (byte)'0';
                FBpPhase = FCurrentPhase;
                FBpSeconds = GetTimerInSeconds();
                FBpSystolic = 0;
                FBpDiastolic = 0;
            }
        }

        /// <summary>
        /// Resets the stored frame to zero time and zero pressures without sending it; the trigger
        /// is recomputed from the current flags, and the return value is always 0.
        /// </summary>
        public override int ClearCurrentBpReading()
        {
            FBpTriggerMode = GetBpTrigger();
            FBpAlarm10 = (byte)'0';
            FBpAlarm1 = (byte)'0';
            FBpPhase = FCurrentPhase;
            FBpSeconds = 0;
            FBpSystolic = 0;
            FBpDiastolic = 0;

            return 0;
        }

        private void FukudaBpReply()
        {
            FukudaReply(FBpTriggerMode, FBpAlarm10, FBpAlarm1, FBpPhase,
              FBpSeconds, FBpSystolic, FBpDiastolic);
        }

        /// <summary>
        /// Stores and sends the reading, then clears FIsStressBpStart; this order matters because
        /// GetBpTrigger reads that flag while the reading is stored.
        /// </summary>
        public override void SetNewBp(
          ElsaFen.BpControl.smiBpReading aBp,
          bool aIsFromAbort)
        {
            StoreBpReading(aBp);
            FukudaBpReply();
            FIsStressBpStart = false;
        }
        #endregion Blood Pressure Calls
    }
}
