/*
 * Drives a blood pressure module over a serial port. It queues one foreground and one background
 * command, sends them from a dedicated loop, times their acknowledgement and completion with
 * timers, and decodes the module's replies into readings, cuff pressure, version data and
 * real-time samples. Received bytes go from the port's DataReceived event through the receiver
 * into a round-robin packet buffer, and the receiver sets FBpProcessingRequired to wake
 * DoBpControl, which checksums each packet, hands it to ProcessBpPacket and then writes whichever
 * command slot is pending. Both command slots share one layout: byte 0 holds the retries left,
 * byte 1 holds a signed length that is positive while waiting to be sent, negative once sent and
 * awaiting a reply, and zero when empty, and the payload starts at byte 2. Timer callbacks, the
 * loop thread and public setters all touch these slots and flags, and results reach callers
 * through events and polled properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO.Ports;

namespace ElsaFen.BpControl
{
    /// <summary>
    /// The serial port is supplied by the caller, and this class never calls Open, DoBpControl or
    /// Stop itself, so the owner must open the port and run DoBpControl on a thread of its own.
    /// </summary>
    public class smiBpControl
    {
        /// <summary>
        /// Reading status as the BP module reports it in its error code (see tmdBpErrorCodes).
        /// </summary>
        public enum Status
        {
            cBP_STATUS_SUCCESS = tmdBpErrorCodes.NoError,
            cBP_STATUS_ABORT = tmdBpErrorCodes.UserAbort,
            cBP_STATUS_PNEUMATIC_LEAK = tmdBpErrorCodes.AirLeak,
        }

        /// <summary>
        /// Holds the raw values of the last reading packet (payload length 21); sys, dia, hrt and
        /// map are signed 16-bit values decoded by as_int.
        /// </summary>
        public struct BpReply
        {
            public int sys; // units of mmHg
            public int dia; // units of mmHg
            public int beatcount; // the number of beats
            public byte[] tc;
            public int hrt; // the intial or starting heart rate
            public int map; // the calculated or derived MAP
            public byte abort_code;
        }
        /// <summary>
        /// A struct field, so ProcessBpPacket writes into this instance directly rather than into a
        /// copy.
        /// </summary>
        public BpReply BP_Reply;
        /// <summary>
        /// FDR status values kept in lgblBpFdrStatus: 255 means no transfer is known, 128 is set
        /// once the strip has been read through to row 32 and the module sends 'K', and 0 lets
        /// 16-byte payloads be read as strip rows.
        /// </summary>
        public const byte cBpFdrStatusUndefined = 255;
        public const byte cBpFdrStatusVsnrReceived = 128;
        public const byte cBpFdrStatusGood = 0;

        /// <summary>
        /// Built from the ASCII digits in the version packet; it stays 0 when no digits are found.
        /// </summary>
        internal int FLastStartupCycleCount;
        /// <summary>
        /// Byte 0 is a ready flag set to 1 only after bytes 1 to 3 hold the three calibration
        /// bytes; ClearCalibationBuffer drops the flag back to 0.
        /// </summary>
        internal volatile byte[] FCalibrationBuffer = new byte[4];
        internal int FCalibrationData0Index = 1;
        public int FRealTimeDataStopIndex = 0;
        /// <summary>
        /// Real-time samples are appended here by LoadRealTimeData under lockObjectRealTimeData;
        /// FRealTimeDataStopIndex is the count of valid bytes and never goes past
        /// FRealTimeDataBufferSize.
        /// </summary>
        public byte[] FRealTimeDataBuffer = new byte[120];
        /// <summary>
        /// Set each time samples are appended; it is never reset here, so whoever waits on it must
        /// reset it.
        /// </summary>
        public ManualResetEvent FRealTimeDataProcessingNeeded = new ManualResetEvent(false);
        public object lockObjectRealTimeData = new object();
        public bool gblBpFdrGetHeader;
        /// <summary>
        /// Raw byte values copied from each cuff pressure packet; -1 until the first such packet
        /// arrives.
        /// </summary>
        public int FPeriodAbovePressureDetect = -1;
        public int FPeriodBelowPressureDetect = -1;
        public BufferEventHandler OnRawSendBpCharactersPreview;
        /// <summary>
        /// Scratch copy of the packet being processed; GetPacketsFromBuffer fills it from the ring,
        /// and ProcessBpPacket reads it by absolute index.
        /// </summary>
        private byte[] FLocalBuffer = new byte[smiPacketConstants.cMaxPacketSizeBpToWorld];
        private int FRealTimeDataBufferSize = 120;
        private string FBootLoaderVersion;
        private string FFirmwareVersion;
        private IntPtr FBpControlThreadHandle = IntPtr.Zero;
        /// <summary>
        /// Cleared only by Stop; the loop, timer-free paths and the background-complete event all
        /// check it, and volatile makes the change visible to the loop thread.
        /// </summary>
        private volatile bool FIsRunning = true;
        private bool FIsCurrentlyTakingBp;
        private volatile bool FIsForegroundCommandComplete;
        private volatile bool FIsForegroundCommandBusyResponse;
        private bool FIsModuleBpInProgress;
        private bool FIsTimerTimingBackgroundCommand;
        private string FSafetyVersion;
        private string FHardwareSerialNumber1;
        private string FHardwareSerialNumber2;
        private bool FIsReadyForNextModuleAction;
        /// <summary>
        /// Enumerator over FBpModuleMachine; DoBpControl advances it one step each time
        /// FIsReadyForNextModuleAction is set.
        /// </summary>
        private IEnumerator<int> FBpModuleActions;
        private IEnumerable<int> FBpModuleMachine;
        private byte[] FBackgroundCommand;
        private ManualResetEvent FBpProcessingRequired;
        private byte[] FForegroundCommand;
        private bool FIsAbortBpCommand;
        private smiLogger FLogger;
        private smiRoundRobinPacketBuffer FPacketBuffer;
        private smiPacketReceivedEventArgs FPacketReceivedEventArgs;
        private smiBpCommPacketReceiver FReceiver;
        private smiSerialPort FSerialPort;
        private int FTimeoutCompleteOverride;
        private int FTimeoutAck = 250;
        private int FTimeoutBackground = 200;
        private int FTimeoutComplete = 500;
        private bool disposed;
        private Timer tmrBackground;
        private Timer tmrCommandAck;
        private Timer tmrCommandComplete;
        private bool FIsBpAsleep;
        /// <summary>
        /// Starts as undefined, so the strip branch in ProcessBpPacket stays off until a status
        /// packet sets it to 0.
        /// </summary>
        private byte lgblBpFdrStatus = cBpFdrStatusUndefined;
        /// <summary>
        /// Counts strip rows: -1 before the first, incremented for each 16-byte row, so row 12 is
        /// index 11 and holds the VSNR bytes.
        /// </summary>
        private int lgblFdrStripIndex = -1;
        private ushort lgblBpFdrVsnr;
        /// <summary>
        /// 65535 cannot equal a one-byte reading number, so the first reading after start-up is
        /// always flagged new.
        /// </summary>
        private uint FLastBpReadingNumber = 65535u;
        private int FCuffPressure;
        private int FCurrentHeartRate;
        private bool FIsAbortComplete;
        private bool FIsKSoundDetect;
        private bool FIsNewBp;
        private bool FIsNewHeartRate;
        private bool FIsStartBpCommand;
        private string FName;
        private EventHandler FOnForegroundCommandBusy;
        private EventHandler FOnForegroundCommandTimeout;
        private EventHandler FOnForegroundCommandAck;
        private EventHandler FOnBaudRateChange;
        private smiBpReading FBpReading = new smiBpReading();
        private smiBpReading FCurrentBp = new smiBpReading();
        /// <summary>
        /// Keeps IsKSoundDetect true for 250 ticks after each detection, so short flags in the
        /// pressure stream are not lost between polls.
        /// </summary>
        private smiTickCountTimer FTimerKSoundMinPeriod = new smiTickCountTimer(250u, TickCountTimerStatus.AlwaysExpire);

        /// <summary>
        /// Builds the empty command slots, timers that are all stopped, and the receive chain; the
        /// port's event handlers are attached here and removed in Dispose.
        /// </summary>
        public smiBpControl(smiSerialPort aSerialPort)
        {
            FIsAbortComplete = false;
            FBpProcessingRequired = new ManualResetEvent(false);
            FForegroundCommand = new byte[smiCommandConstants.cMaxCountCommandBuffer];
            FBackgroundCommand = new byte[smiCommandConstants.cMaxCountCommandBuffer];
            FPacketReceivedEventArgs = new smiPacketReceivedEventArgs();
            // do not start the timers in timer constructors.
            // Instead set them individually with the Change method.
            tmrCommandAck = new Timer(TimeoutCommandAckCallback, null, Timeout.Infinite, Timeout.Infinite);
            // The complete timer is armed by BpCommandAcknowledged after an 'O' reply, or by a
            // strip row.
            tmrCommandComplete = new Timer(TimeoutCommandCompleteCallback, null, Timeout.Infinite, Timeout.Infinite);
            tmrBackground = new Timer(TimeoutBackgroundCommandCallback, null, Timeout.Infinite, Timeout.Infinite);
            // A packet error in the ring buffer calls DoOnPacketBufferError, which clears the
            // whole buffer.
            FPacketBuffer = new smiRoundRobinPacketBuffer("BpReceivePacketBuffer", smiPacketConstants.cBufferSizeBpReceive);
            FPacketBuffer.OnPacketError += new smiMessageEventHandler(DoOnPacketBufferError);
            FReceiver = new smiBpCommPacketReceiver(FPacketBuffer, FBpProcessingRequired);
            FSerialPort = aSerialPort;
            // Serial events are handled on the port's thread; the receiver only stores bytes and
            // signals, and all decoding happens on the DoBpControl thread.
            FSerialPort.DataReceived += new SerialDataReceivedEventHandler(FReceiver.ReceiveBPCharacters);
            FSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(FReceiver.BpPortError);
            BP_Reply.tc = new byte[8];
        }
        /// <summary>
        /// Dispose(false) only marks the object disposed; the port and timers are released only by
        /// an explicit Dispose.
        /// </summary>
        ~smiBpControl() { Dispose(false); }

        #region Methods
        public void SetTimeoutOverrideBpCommandComplete(int aTimeout)
        {
            FTimeoutCompleteOverride = aTimeout;
        }

        /// <summary>
        /// Only the ready flag is cleared; the old calibration bytes stay in place until the next
        /// calibration packet overwrites them.
        /// </summary>
        public void ClearCalibationBuffer()
        {
            FCalibrationBuffer[0] = 0;
        }

        public void ResetBpSleep()
        {
            FIsBpAsleep = false;
        }

        public bool IsBpAsleep()
        {
            return FIsBpAsleep;
        }

        /// <summary>
        /// Handle the BP sleep message.
        /// </summary>
        private void BpSleep()
        {
            FIsBpAsleep = true;
        }

        /// <summary>
        /// Setting the undefined status also resets the strip row counter, so a later transfer
        /// starts again from row 0.
        /// </summary>
        public void SetBpFdrStatus(byte aStatus)
        {
            lgblBpFdrStatus = aStatus;
            if (cBpFdrStatusUndefined == lgblBpFdrStatus)
            {
                lgblFdrStripIndex = -1;
            }
        }

        public byte GetBpFdrStatus()
        {
            return lgblBpFdrStatus;
        }

        public void SetBpFdrVsnr(ushort aVsnr)
        {
            lgblBpFdrVsnr = aVsnr;
        }

        public ushort GetBpFdrVsnr()
        {
            return lgblBpFdrVsnr;
        }

        public bool IsCurrentlyTakingBp
        {
            get { return FIsCurrentlyTakingBp; }
            set { FIsCurrentlyTakingBp = value; }
        }

        public bool IsModuleBpInProgress
        {
            get { return FIsModuleBpInProgress; }
        }

        public string PortName
        {
            get
            {
                if (null == FSerialPort)
                    return string.Empty;
                return FSerialPort.PortName;
            }
        }

        /// <summary>
        /// Used on a bad reply, a busy reply or a timeout: a command still in flight (negative
        /// length) is either sent again or dropped, depending on its retry count in byte 0.
        /// </summary>
        protected void CheckForCommandRetry(ref byte[] aCommand, EventHandler aOnNoMoreRetries)
        {
            // Only an in-flight command is retried; a pending or empty slot falls through to the
            // wake-up signal alone.
            if (0 > (sbyte)aCommand[1])
            {
                // Example: retries 2, length -5 becomes retries 1, length 5, so the loop sends it
                // again; with retries 0 it is dropped.
                if (0 < aCommand[0])
                {
                    --aCommand[0];
                    aCommand[1] = (byte)-(sbyte)aCommand[1];
                }
                else
                {
                    // Dropping the slot lets SetForegroundCommand accept a new command, and the
                    // callback tells the owner that the command failed.
                    ClearForegroundCommand(ref aCommand);
                    if (null != aOnNoMoreRetries)
                    {
                        aOnNoMoreRetries(this, null);
                    }
                }
            }
            SignalProcessingNeeded();
        }

        protected void ClearForegroundCommand(ref byte[] aCommand)
        {
            aCommand[1] = 0;
        }

        /// <summary>
        /// While an abort is pending the slot is kept, so a cuff pressure packet or a completed
        /// command cannot erase the queued abort; BpAbortAcknowledged and the background timeout
        /// clear the flag first.
        /// </summary>
        protected void ClearBackgroundCommand(ref byte[] aCommand)
        {
            if (!FIsAbortBpCommand)
                aCommand[1] = 0;
        }

        /// <summary>
        /// The timers and port are set to null after being disposed, and
        /// StartTimerBackgroundCommand, StopTimerBackgroundCommand and the abort handler check for
        /// null, but other timer calls do not, so the loop must be stopped before Dispose(true).
        /// </summary>
        protected virtual void Dispose(bool aIsDisposing)
        {
            if (!this.disposed)
            {
                if (aIsDisposing)
                {
                    
                    OnAbortComplete = null;
                    OnBackgroundCommandComplete = null;
                    OnForegroundCommandComplete = null;
                    OnCuffPressure = null;
                    OnBpReadingReceived = null;
                    OnBpVersionReceived = null;
                    OnRawSendBpCharactersPreview = null;
                    OnUnknownCommand = null;
                    FOnForegroundCommandAck = null;
                    FSerialPort.DataReceived -= FReceiver.ReceiveBPCharacters;
                    FSerialPort.ErrorReceived -= FReceiver.BpPortError;
                    FSerialPort.Dispose();
                    FSerialPort = null;
                    tmrCommandAck.Dispose();
                    tmrCommandAck = null;
                    tmrCommandComplete.Dispose();
                    tmrCommandComplete = null;
                    tmrBackground.Dispose();
                    tmrBackground = null;
                    FReceiver.ProcessingRequiredSignal = null;
                    FReceiver.Logger = null;   
                }
            }
            this.disposed = true;
        }

        /// <summary>
        /// Handle the BP abort acknowledged message.
        /// </summary>
        private void BpAbortAcknowledged()
        {
            // The timer may already have been disposed when this reply arrives, hence the null
            // check.
            if (null != tmrBackground)
                StopTimerBackgroundCommand();
            // Dropped first: ClearBackgroundCommand keeps the slot while the flag is set.
            FIsAbortBpCommand = false;
            ClearBackgroundCommand(ref FBackgroundCommand);
            FIsStartBpCommand = false;
            FIsCurrentlyTakingBp = false;
            FIsModuleBpInProgress = false;
            FIsAbortComplete = true;
            if (null != OnAbortComplete)
                OnAbortComplete(this, null);
        }

        /// <summary>
        /// Handle the BP busy message.
        /// </summary>
        private void BpBusy()
        {
            // The module answered, so the ack timeout must not also trigger a retry; the busy
            // reply itself uses up a retry.
            tmrCommandAck.Change(Timeout.Infinite, Timeout.Infinite);
            CheckForCommandRetry(ref FForegroundCommand, OnForegroundCommandBusy);
            FIsForegroundCommandBusyResponse = true;
        }

        /// <summary>
        /// Handle the BP command acknowledged message.
        /// </summary>
        private void BpCommandAcknowledged()
        {
            // Switches from waiting for an ack to waiting for completion, using the complete
            // timeout chosen when the command was sent.
            tmrCommandAck.Change(Timeout.Infinite, Timeout.Infinite);
            tmrCommandComplete.Change(FTimeoutComplete, Timeout.Infinite);
        }
        public IntPtr BpControlThreadHandle
        {
            get { return FBpControlThreadHandle; }
        }
        /// <summary>
        /// Setting a new machine throws away the old enumerator; a non-null value makes the loop
        /// take the first step right away, and null stops stepping.
        /// </summary>
        public IEnumerable<int> BpModuleAction
        {
            get { return FBpModuleMachine; }
            set
            {
                FIsReadyForNextModuleAction = false;
                FBpModuleActions = null;
                FBpModuleMachine = value;
                if (null != FBpModuleMachine)
                {
                    FBpModuleActions = FBpModuleMachine.GetEnumerator();
                    FIsReadyForNextModuleAction = true;
                }
            }
        }
        public string BootloaderVersion
        {
            get { return FBootLoaderVersion; }
        }
        public string FirmwareVersion
        {
            get { return FFirmwareVersion; }
        }
        public void ClearFirmwareVersion()
        {
            FFirmwareVersion = string.Empty;
        }
        public string HardwareSerialNumber
        {
            // Concatenation of the two serial fields from the version packet; either part may be
            // null before a version reply has been parsed.
            get { return FHardwareSerialNumber1 + FHardwareSerialNumber2; }
        }
        
        public bool GetIsForegroundCommandComplete()
        {
            return FIsForegroundCommandComplete;
        }
        public bool IsForegroundCommandComplete
        {
            get { return FIsForegroundCommandComplete; }
            set { FIsForegroundCommandComplete = value; }
        }
        public bool IsForegroundCommandBusyResponse
        {
            get { return FIsForegroundCommandBusyResponse; }
            set { FIsForegroundCommandBusyResponse = value; }
        }
        public string SafetyVersion
        {
            get { return FSafetyVersion; }
        }
        /// <summary>
        /// Invoked when a busy condition was returned by the device. (The device was busy.)
        /// </summary>
        public EventHandler OnForegroundCommandBusy
        {
            get { return FOnForegroundCommandBusy; }
            set { FOnForegroundCommandBusy = value; }
        }
        /// <summary>
        /// Handle a bad checksum received message.
        /// </summary>
        private void BpBadChecksum()
        {
            tmrCommandAck.Change(Timeout.Infinite, Timeout.Infinite);
            CheckForCommandRetry(ref FForegroundCommand, OnBadChecksum);
        }

        /// <summary>
        /// Handle the BP command complete message.
        /// </summary>
        private void BpCommandComplete()
        {
            tmrCommandComplete.Change(Timeout.Infinite, Timeout.Infinite);
            FIsForegroundCommandComplete = true;
            ClearForegroundCommand(ref FForegroundCommand);
            if (null != OnForegroundCommandComplete)
                OnForegroundCommandComplete(this, null);
            FIsStartBpCommand = false;
        }

        /// <summary>
        /// Handle a reading received from the BP device.
        /// </summary>
        private void BpReadingReceived()
        {
            if (null != OnBpReadingReceived)
                OnBpReadingReceived(this, null);
        }

        /// <summary>
        /// Handle a version information received from the BP device.
        /// </summary>
        private void BpVersionReceived()
        {
            if (null != OnBpVersionReceived)
                OnBpVersionReceived(this, null);
        }

        /// <summary>
        /// Handle the acknowledgment that the device has already set the interface voltage.
        /// </summary>
        private void BpInterfaceVoltageAlreadySet()
        {
            if (null != OnBpInterfaceVoltageAlreadySet)
                OnBpInterfaceVoltageAlreadySet(this, null);
        }

        /// <summary>
        /// Handle a packet error from the BP device.
        /// </summary>
        private void BpPacketError()
        {
            CheckForCommandRetry(ref FForegroundCommand, OnPacketError);
        }

        /// <summary>
        /// Handle the BP unknown command message.
        /// </summary>
        private void BpUnknownCommand()
        {
            if (null != OnUnknownCommand)
                OnUnknownCommand(this, null);
        }
        /// <summary>
        /// True from the moment a start command is queued until completion or abort, or while the
        /// owner marks a reading as being taken.
        /// </summary>
        public bool IsBpInProgress()
        {
            return FIsStartBpCommand || FIsCurrentlyTakingBp;
        }

        public void ClearForegroundCommandSend()
        {
            FForegroundCommand[1] = 0;
        }

        /// <summary>
        /// Check to see if a foreground command is allowed to be added at this time.
        /// </summary>
        /// <returns>Indicatior if foreground command is allowed.</returns>
        private bool IsForegroundCommandAllowed()
        {
            // A pending or empty slot counts as allowed; only a command awaiting a reply (negative
            // length) blocks a new send.
            return 0 <= (sbyte)FForegroundCommand[1];
        }

        /// <summary>
        /// Check if the PacketBuffer has packets to process.
        /// </summary>
        /// <returns>true if there is data in the buffer to process</returns>
        private bool IsInputToProcess()
        {
            return FPacketBuffer.ReaderCheckIsPacketToProcess();
        }

        /// <summary>
        /// Check to see if one of the commands appears to be ready for output.
        /// </summary>
        /// <returns>True if a command appears to be ready.</returns>
        private bool IsOutputAvailable()
        {
            // Only positive lengths count, so commands awaiting a reply do not keep the loop busy.
            return (0 < (sbyte)FForegroundCommand[1]) || (0 < (sbyte)FBackgroundCommand[1]);
        }


        /// <summary>
        /// Get the index offset to the next null.
        /// </summary>
        /// <param name="aBuffer">In. Buffer to check.</param>
        /// <param name="aStartIndex">In. The starting index to check.</param>
        /// <param name="aMaxIndex">In. The max valid index to check.</param>
        /// <returns>Offset of the index of the next null found if one was found.</returns>
        private int GetNextNullOffset(byte[] aBuffer, int aStartIndex, int aMaxIndex)
        {
            // Returns the field length plus one, so callers subtract 1 to get the string length.
            int xoffset;
            int xmax = aBuffer.Length - 1;
            if (xmax > aMaxIndex)
            {
                xmax = aMaxIndex;
            }
            for (xoffset = aStartIndex; xoffset <= xmax; xoffset++)
            {
                if (0 == aBuffer[xoffset]) break;
            }
            // Example: start 10 with a null at 13 gives 4, a length of 3; with no null up to max
            // index 17 the loop ends at 18 and gives 9, the full 8-byte field.
            return xoffset - aStartIndex + 1;
        }

        /// <summary>
        /// Process the BP packet.
        /// </summary>
        private void ProcessBpPacket(int aByteCount, byte[] aBuffer)
        {
            // Set only for cuff pressure packets, which are consumed here and not passed on to
            // OnPacketReceived.
            bool retf = false; // Handling complete flag. Will prevent default data processing if true.
            bool lgblBPProcessData = false; // Background command complete flag.
            // The packet is dispatched on its payload length, which is the byte count minus the
            // three bytes that are not payload.
            int processingByteCount = aByteCount - 3;
            int dindex;
            ushort vsnr_word;
            byte bp_status_flags_byte;
            int cc;
            int startx;
            switch (processingByteCount)
            {
                case 1:
                    {
                        // Single-byte payloads are status characters; the letters with no case
                        // below are ignored.
                        switch (aBuffer[smiPacketConstants.cBpPacketData0Index])
                        {
                            case (byte)'A': // Abort Acknowledged
                                BpAbortAcknowledged();
                                break;
                            case (byte)'B': // Busy
                                BpBusy();
                                break;
                            case (byte)'E': // Bad Checksum
                                BpBadChecksum();
                                break;
                            case (byte)'K': // Force Air Off Complete (command ack)
                                // Index 32 means the last strip row has been read, so the
                                // completion marks the VSNR as received and stops the header
                                // search.
                                if (32 == lgblFdrStripIndex)
                                {
                                    lgblFdrStripIndex = -1;
                                    gblBpFdrGetHeader = false; // Don't look for HEADER anymore
                                    SetBpFdrStatus(cBpFdrStatusVsnrReceived);
                                }
                                BpCommandComplete();
                                break;
                            case (byte)'N': // UnknownCmd
                                BpUnknownCommand();
                                break;
                            case (byte)'O': // Last command received command OK (acknowledge)
                                BpCommandAcknowledged();
                                break;
                            case (byte)'R':
                                DoBaudRateChange();
                                break;
                            case (byte)'S':
                                BpSleep();
                                break;
                            case (byte)'T': // Command Not Processed
                                BpBusy();
                                break;
                            case (byte)'C': // Bad firmware/application data CRC
                            case (byte)'D': // Application data rescue check failed
                            case (byte)'L':
                                // Fallthrough
                            case (byte)'M': // Safety processor data error
                            case (byte)'P':
                                // Fallthrough
                            case (byte)'Q': // Maintenance service cycle reduction error
                                // Fallthrough
                            default:
                                break;
                        }
                        break;
                    }
                // A calibration reply also ends the foreground command, so completion is raised
                // before the bytes are stored.
                case 3: // Calibration data
                    {
                        tmrCommandAck.Change(Timeout.Infinite, Timeout.Infinite);
                        BpCommandComplete();
                        FCalibrationBuffer[1] = aBuffer[smiPacketConstants.cBpPacketData0Index];
                        FCalibrationBuffer[2] = aBuffer[smiPacketConstants.cBpPacketData0Index + 1];
                        FCalibrationBuffer[3] = aBuffer[smiPacketConstants.cBpPacketData0Index + 2];
                        // The flag is written last, so a reader that sees 1 also sees all three
                        // data bytes.
                        FCalibrationBuffer[0] = 1;
                        break;
                    }
                // Only the first payload byte is kept as the status; a value of 0 arms strip
                // reading in the default case.
                case 6: // FDR status
                    {
                        tmrCommandAck.Change(Timeout.Infinite, Timeout.Infinite);
                        SetBpFdrStatus(aBuffer[smiPacketConstants.cBpPacketData0Index]);
                        BpCommandComplete();
                        
                    }
                    break;
                // The module's seven settings bytes, taken from payload index 1, overwrite indices
                // 3 to 9 of the shared set-interface-voltage command, so later sends of that
                // command carry them.
                case 8: // Set Interface Voltage Level
                    {
                        tmrCommandAck.Change(Timeout.Infinite, Timeout.Infinite);
                        for (int xi = 0; 7 > xi; ++xi)
                        {
                            smiCommandConstants.cCommandSetInterfaceVoltageSetting[xi + 3] =
                                aBuffer[smiPacketConstants.cBpPacketData0Index + 1 + xi];
                        }
                        // A 1 in the first copied byte means the module reports the voltage as
                        // already set.
                        if (1 == smiCommandConstants.cCommandSetInterfaceVoltageSetting[3])
                        {
                            BpInterfaceVoltageAlreadySet();
                        }
                        // Index 3 is then forced to 1 in the shared command, whatever the module
                        // sent.
                        smiCommandConstants.cCommandSetInterfaceVoltageSetting[3] = 1;
                        BpCommandComplete();
                        break;
                    }
                // Fields sit at fixed payload offsets: firmware 0 to 7, safety 8 to 15, bootloader
                // 16 to 31, serial parts 32 to 39 and 40 to 47; each is read up to its first null.
                case 61: //Read Version and Serial Number
                    {
                        tmrCommandAck.Change(Timeout.Infinite, Timeout.Infinite);
                        // Is version good
                        // All 3 digits set to asterisk '*' = Version not available

                        if ((42 != aBuffer[smiPacketConstants.cBpPacketData0Index])
                            || (42 != aBuffer[smiPacketConstants.cBpPacketData0Index + 1])
                            || (42 != aBuffer[smiPacketConstants.cBpPacketData0Index + 2]))
                        {
                            int xoffsetmax;
                            // If the first three bytes are all '*' (42), no field is parsed and
                            // the stored strings keep their earlier values.
                            xoffsetmax = GetNextNullOffset(aBuffer, smiPacketConstants.cBpPacketData0Index, smiPacketConstants.cBpPacketData0Index + 8 - 1);
                            FFirmwareVersion = Encoding.ASCII.GetString(aBuffer, smiPacketConstants.cBpPacketData0Index, xoffsetmax - 1);
                            xoffsetmax = GetNextNullOffset(aBuffer, smiPacketConstants.cBpPacketData0Index + 8, smiPacketConstants.cBpPacketData0Index + 16 - 1);
                            FSafetyVersion = Encoding.ASCII.GetString(aBuffer, smiPacketConstants.cBpPacketData0Index + 8, xoffsetmax - 1);
                            xoffsetmax = GetNextNullOffset(aBuffer, smiPacketConstants.cBpPacketData0Index + 16, smiPacketConstants.cBpPacketData0Index + 32 - 1);
                            FBootLoaderVersion = Encoding.ASCII.GetString(aBuffer, smiPacketConstants.cBpPacketData0Index + 16, xoffsetmax - 1);
                            xoffsetmax = GetNextNullOffset(aBuffer, smiPacketConstants.cBpPacketData0Index + 32, smiPacketConstants.cBpPacketData0Index + 40 - 1);
                            FHardwareSerialNumber1 = Encoding.ASCII.GetString(aBuffer, smiPacketConstants.cBpPacketData0Index + 32, xoffsetmax - 1);
                            xoffsetmax = GetNextNullOffset(aBuffer, smiPacketConstants.cBpPacketData0Index + 40, smiPacketConstants.cBpPacketData0Index + 40 + 7);
                            FHardwareSerialNumber2 = Encoding.ASCII.GetString(aBuffer, smiPacketConstants.cBpPacketData0Index + 40, xoffsetmax - 1);
                            FLastStartupCycleCount = 0;
                            // Reads the ASCII decimal digits from data index 54 up to absolute
                            // buffer index 60, stopping at a null and skipping anything that is
                            // not a digit; for example, "12a3" gives 123.
                            for (int xStartCountIndex = smiPacketConstants.cBpPacketData0Index + 54; xStartCountIndex < 61; ++xStartCountIndex)
                            {
                                byte dchar2 = aBuffer[xStartCountIndex];
                                if (0 == dchar2) break;
                                if ((0x30 <= dchar2)
                                    && (0x39 >= dchar2))
                                {
                                    FLastStartupCycleCount = (FLastStartupCycleCount * 10) + (dchar2 - 0x30);
                                }
                            }
                        }
                        BpVersionReceived();
                        BpCommandComplete();
                        break;
                    }
                // A finished reading: little-endian 16-bit values for sys, dia, heart rate and
                // MAP, a beat count, eight test codes, an error code, a reading number and an
                // abort code.
                case 21: //Last Reading Taken
                    {
                        lgblBPProcessData = true; // Process BP params
                        tmrCommandAck.Change(Timeout.Infinite, Timeout.Infinite);
                        // as_int takes the high byte first, so the byte at +1 is the high byte and
                        // the byte at +0 is the low byte.
                        BP_Reply.sys = as_int(aBuffer[smiPacketConstants.cBpPacketData0Index + 1], aBuffer[smiPacketConstants.cBpPacketData0Index]);
                        FBpReading.Systolic = BP_Reply.sys;
                        BP_Reply.dia = as_int(aBuffer[smiPacketConstants.cBpPacketData0Index + 3], aBuffer[smiPacketConstants.cBpPacketData0Index + 2]);
                        FBpReading.Diastolic = BP_Reply.dia;
                        BP_Reply.beatcount = aBuffer[smiPacketConstants.cBpPacketData0Index + 4];  // number of beats
                        FBpReading.FTestCodes[0] = aBuffer[smiPacketConstants.cBpPacketData0Index + 6]; // Channel Status
                        FBpReading.FTestCodes[1] = aBuffer[smiPacketConstants.cBpPacketData0Index + 7]; // Safety Relief 0xCC Occurred
                        FBpReading.FTestCodes[2] = aBuffer[smiPacketConstants.cBpPacketData0Index + 8]; // Reduced Pressure Mode (RPM) Position Out of Range
                        FBpReading.FTestCodes[3] = aBuffer[smiPacketConstants.cBpPacketData0Index + 9]; // Regulated Leak Test
                        FBpReading.FTestCodes[4] = aBuffer[smiPacketConstants.cBpPacketData0Index + 10]; // Medium Leak Test Failed
                        FBpReading.FTestCodes[5] = aBuffer[smiPacketConstants.cBpPacketData0Index + 11]; // Fast Leak Test Failed
                        FBpReading.FTestCodes[6] = aBuffer[smiPacketConstants.cBpPacketData0Index + 12]; // Leak Flow Detected
                        FBpReading.FTestCodes[7] = aBuffer[smiPacketConstants.cBpPacketData0Index + 13]; // Leak Detected
                        BP_Reply.hrt = as_int(aBuffer[smiPacketConstants.cBpPacketData0Index + 15], aBuffer[smiPacketConstants.cBpPacketData0Index + 14]);
                        FBpReading.HeartRate = BP_Reply.hrt;
                        BP_Reply.map = as_int(aBuffer[smiPacketConstants.cBpPacketData0Index + 17], aBuffer[smiPacketConstants.cBpPacketData0Index + 16]);
                        // derived MAP calculation = (Systolic + (Diastolic * 2))/3
                        if (!FBpReading.SystolicReading.IsOutOfRange
                            && !FBpReading.DiastolicReading.IsOutOfRange
                            && ((0 < BP_Reply.sys) && (0 < BP_Reply.dia)))
                        {
                            // Rounds half up: sys 120, dia 80 gives 280/3 = 93.33, so 93; sys 121,
                            // dia 80 gives 93.67, so 94. The module's own MAP stays in
                            // BP_Reply.map only.
                            FBpReading.Map = Convert.ToInt16(Math.Floor(((BP_Reply.sys) + ((BP_Reply.dia) * 2d)) / 3d + 0.5));
                        }
                        else if ((BP_Reply.sys == 0) && (BP_Reply.dia == 0))
                        {
                            // Both values zero counts as no reading, so MAP is 0 rather than
                            // undefined.
                            FBpReading.Map = 0;
                        }
                        else
                        {
                            // Any other mix, such as a value out of range or only one of the two
                            // positive, leaves MAP undefined.
                            FBpReading.Map = smiReading.cValueUndefined;
                        }
                        FBpReading.ModuleErrorCode = aBuffer[smiPacketConstants.cBpPacketData0Index + 18];
                        FBpReading.ErrorCode = FBpReading.ModuleErrorCode;
                        // An error code of 2 turns on the FDR header search; any other code turns
                        // it off.
                        if (2 == FBpReading.ErrorCode)
                        {
                            gblBpFdrGetHeader = true;
                        }else
                        {
                            gblBpFdrGetHeader = false;
                        }
                        FBpReading.ReadingNumber = aBuffer[smiPacketConstants.cBpPacketData0Index + 19];
                        BP_Reply.abort_code = aBuffer[smiPacketConstants.cBpPacketData0Index + 20];
                        FBpReading.DateTime = DateTime.Now;
                        ClearForegroundCommand(ref FForegroundCommand);
                        // A repeated reading number (the module resending the same result) is
                        // marked as not new.
                        FBpReading.IsNew = !(FBpReading.ReadingNumber == FLastBpReadingNumber);
                        FLastBpReadingNumber = FBpReading.ReadingNumber;
                        BpReadingReceived();
                        break;
                    }
                default: // Assume BP Data or Possibly Cuff Pressure
                    {
                        // Longer payloads with an even length are either FDR strip rows or cuff
                        // pressure packets; odd lengths are passed only to OnPacketReceived.
                        if (8 <= processingByteCount)
                        {
                            if (0x00 == (byte)(processingByteCount & 0x01))
                            {
                                // With the FDR status at 0, every 16-byte payload is taken as a
                                // strip row, never as cuff pressure.
                                if ((0x00 == lgblBpFdrStatus) // In process of getting strip
                                    && (16 == processingByteCount))
                                {
                                    // Each row counts as an ack and restarts the complete timer,
                                    // so a long strip transfer does not hit the ack timeout.
                                    BpCommandAcknowledged();
                                    lgblFdrStripIndex++;
                                    // Reading past row 32 returns the status to undefined, which
                                    // also resets the row index to -1.
                                    if (lgblFdrStripIndex > 32)
                                    {
                                        SetBpFdrStatus(cBpFdrStatusUndefined);
                                    }
                                    else if (11 == lgblFdrStripIndex)
                                    {
                                        // Little-endian: bytes 0x34 at +11 and 0x12 at +12 give
                                        // 0x1234, which is 4660.
                                        vsnr_word = (ushort)((aBuffer[smiPacketConstants.cBpPacketData0Index + 11])
                                            + ((aBuffer[smiPacketConstants.cBpPacketData0Index + 12]) * 256));
                                        SetBpFdrVsnr(vsnr_word);
                                    }
                                }
                                else if (0x00 == (byte)(processingByteCount & 0x01)) // even number of bytes - handle cuff pressure pkt
                                {
                                    // A cuff pressure packet answers the background poll, so its
                                    // timer and slot are cleared; a pending abort stays, because
                                    // ClearBackgroundCommand keeps it.
                                    StopTimerBackgroundCommand();
                                    ClearBackgroundCommand(ref FBackgroundCommand);
                                    retf = true;
                                    lgblBPProcessData = true;
                                    // Status bits: 0x40 K-sound, 0x20 new heart rate, 0x02 module
                                    // BP in progress, 0x01 no real-time data in this packet.
                                    bp_status_flags_byte = (byte)aBuffer[smiPacketConstants.cBpPacketData0Index + 7]; // BP Machine status flags 
                                    IsKSoundDetect = (0x0 != (byte)(bp_status_flags_byte & 0x40));
                                    FIsNewHeartRate = (0x0 != (byte)(bp_status_flags_byte & 0x20)); // BP pulse (heart) rate is ready
                                    FIsModuleBpInProgress = (0x0 != (byte)(bp_status_flags_byte & 0x02));
                                    FCurrentHeartRate = aBuffer[smiPacketConstants.cBpPacketData0Index];
                                    cc = as_int(aBuffer[smiPacketConstants.cBpPacketData0Index+2], aBuffer[smiPacketConstants.cBpPacketData0Index + 1]);
                                    // Pressure is clamped to 0..cPressureLimitMeti: 1 or a
                                    // negative value becomes 0, and 400 becomes 320.
                                    if (cc < 2)
                                    {
                                        cc = 0;
                                    }
                                    if (cc > cPressureLimitMeti)
                                    {
                                        cc = cPressureLimitMeti;
                                    }
                                    FCuffPressure = cc;
                                    if (null != OnCuffPressure)
                                    {
                                        OnCuffPressure(this, null);
                                    }
                                    FPeriodBelowPressureDetect = aBuffer[smiPacketConstants.cBpPacketData0Index + 5];
                                    FPeriodAbovePressureDetect = aBuffer[smiPacketConstants.cBpPacketData0Index + 6];
                                    // When bit 0x01 is clear, every payload byte after the first
                                    // eight is a sample; for example, a 16-byte payload adds 8
                                    // samples.
                                    if (0x00 == ((byte)(bp_status_flags_byte & 0x01)))
                                    {
                                        startx = smiPacketConstants.cBpPacketData0Index + 8;
                                        dindex = processingByteCount - 8;
                                        LoadRealTimeData(startx, dindex, aBuffer);
                                    }
                                }
                            }
                        }
                        break;
                    }
            }
            // Every packet except cuff pressure is passed on; the args point at FLocalBuffer only
            // for the duration of the event, so handlers must copy any data they keep.
            if (!retf)
            {
                if (null != OnPacketReceived)
                {
                    FPacketReceivedEventArgs.SetBuffer(aByteCount, ref aBuffer);
                    OnPacketReceived(this, FPacketReceivedEventArgs);
                    FPacketReceivedEventArgs.NullBuffer();
                }
            }
            // Reading and cuff pressure packets both end the background command and raise its
            // completion, but only while the loop is still running.
            if (FIsRunning && lgblBPProcessData)
            {
                StopTimerBackgroundCommand();
                ClearBackgroundCommand(ref FBackgroundCommand);
                if (null != OnBackgroundCommandComplete)
                    OnBackgroundCommandComplete(this, null);
            }
        }
        public smiLogger Logger
        {
            get { return FLogger; }
            set { FLogger = value; }
        }

        /// <summary>
        /// Signal processing needed.
        /// </summary>
        internal void SignalProcessingNeeded()
        {
            FBpProcessingRequired.Set();
        }

        /// <summary>
        /// The background timeout has elapsed. Handle the timeout condition.
        /// </summary>
        /// <param name="aState">The object is not used and may be null.</param>
        private void TimeoutBackgroundCommandCallback(object aState)
        {
            // Stops the timer first, so the callback cannot fire again while the slot is being
            // changed.
            StopTimerBackgroundCommand(); // Cable may have been removed.
            // Same retry rule as CheckForCommandRetry: an in-flight background command is sent
            // again while byte 0 is above zero; otherwise it is dropped.
            if (0 > (sbyte)FBackgroundCommand[1])
            {
                if (0 < FBackgroundCommand[0])
                {
                    --FBackgroundCommand[0];
                    FBackgroundCommand[1] = (byte)-(sbyte)FBackgroundCommand[1];
                }
                else
                {
                    // Out of retries, the abort flag is cleared first, or ClearBackgroundCommand
                    // would keep the abort in the slot forever.
                    if (FIsAbortBpCommand)
                    {
                        FIsAbortBpCommand = false;
                    }
                    ClearBackgroundCommand(ref FBackgroundCommand);
                }
            }
            SignalProcessingNeeded();
        }

        /// <summary>
        /// The foreground timout has elapsed. Handle the timeout condition.
        /// </summary>
        /// <param name="aState">The object is not used and may be null.</param>
        private void TimeoutCommandAckCallback(object aState)
        {
            // No ack arrived in time, which counts as a failed attempt and a retry when one is
            // left.
            CheckForCommandRetry(ref FForegroundCommand, OnForegroundCommandTimeout);
        }

        /// <summary>
        /// The foreground complete timout has elapsed. Handle the timeout condition.
        /// </summary>
        /// <param name="aState">The object is not used and may be null.</param>
        private void TimeoutCommandCompleteCallback(object aState)
        {
            // A command that was acked but never completed is dropped with no retry, unlike an ack
            // timeout.
            if (null != OnForegroundCommandTimeout)
                OnForegroundCommandTimeout(this, null);
            ClearForegroundCommand(ref FForegroundCommand);
            SignalProcessingNeeded();
        }

        public void Close()
        {
            if ((null != FSerialPort) && FSerialPort.IsOpen)
                FSerialPort.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void DoBaudRateChange()
        {
            if (null != FOnBaudRateChange)
                FOnBaudRateChange(this, null);
        }

        /// <summary>
        /// Main loop of the BP control thread. Sends queued commands and processes received packets.
        /// </summary>
        public void DoBpControl()
        {
            int xbusyCount = 0;
            // The handle is stored so callers can change the loop thread's priority or quantum
            // through BpControlThreadHandle; it is reset to zero when the loop exits.
            FBpControlThreadHandle = NativeCode.Win32.GetCurrentThread();
            uint xquantum = NativeCode.Win32.CeGetThreadQuantum(FBpControlThreadHandle);
            // A quantum above 50 ms is cut to 50 so the loop gets to run more often; smaller
            // values are left as they are.
            if (50u < xquantum)
            {
                NativeCode.Win32.CeSetThreadQuantum(FBpControlThreadHandle, 50u);
            }
            while (FIsRunning)
            {
                // With nothing to send, read or step, the loop waits on the event for up to 1000
                // ms; then it resets the event, so any signal that arrives during a pass is
                // handled on that same pass.
                if (!IsOutputAvailable() && !IsInputToProcess() && !FIsReadyForNextModuleAction)
                {
                    xbusyCount = 0;
                    FBpProcessingRequired.WaitOne(1000, false);
                    FBpProcessingRequired.Reset();
                }
                else if (FIsRunning)
                {
                    // While busy, the loop runs without waiting but sleeps 1 ms on every sixth
                    // pass, unless a state-machine step is due.
                    ++xbusyCount;
                    if (!FIsReadyForNextModuleAction && (5 < xbusyCount))
                    {
                        xbusyCount = 0;
                        Thread.Sleep(1);
                    }
                }
                if (!FIsRunning)
                    continue;
                // Takes exactly one step per request; the flag is cleared before MoveNext, so code
                // run inside the step can ask for the next one.
                if (FIsReadyForNextModuleAction)
                {
                    FIsReadyForNextModuleAction = false;
                    if (null != FBpModuleActions)
                    {
                        if (FBpModuleActions.MoveNext())
                        {
                            if (null != FLogger)
                                FLogger.Log(smiLoggerStatusLevel.Info, string.Format("BP machine state: {0}", FBpModuleActions.Current));
                        }
                        else
                        {
                            // An exhausted machine ends the reading from this side; the enumerator
                            // is left as it is, so later requests just call MoveNext again and get
                            // false.
                            FBpModuleMachine = null;
                            FIsCurrentlyTakingBp = false;
                        }
                    }
                }
                if (!FIsRunning)
                    continue;
                if (IsInputToProcess())
                {
                    GetPacketsFromBuffer();
                }
                // The foreground slot goes first; a background command is sent only on a pass with
                // no foreground command pending.
                if (FIsRunning && IsOutputAvailable())
                {
                    // A start command uses the longer start-BP timeouts; other commands use the
                    // normal ones.
                    if (0 < (sbyte)FForegroundCommand[1])
                    {
                        if (FIsStartBpCommand)
                            SendStartBpCommand(FForegroundCommand);
                        else
                            SendForegroundCommandNormal(FForegroundCommand);
                    }
                    else if (0 < (sbyte)FBackgroundCommand[1])
                    {
                        SendBackgroundCommand(FBackgroundCommand);
                    }
                }
            }
            FBpControlThreadHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Any ring buffer error is handled by discarding the whole buffer, which also drops any
        /// packets already queued.
        /// </summary>
        public void DoOnPacketBufferError(object aSender, smiMessageEventArgs e)
        {
            smiRoundRobinPacketBuffer xbuffer = aSender as smiRoundRobinPacketBuffer;
            if (null == xbuffer)
                return;
            DoPacketBufferError(xbuffer, e.Message);
        }

        public static void DoPacketBufferError(smiRoundRobinPacketBuffer aPacketBuffer, string aMessage)
        {
            if (null != aPacketBuffer)
                aPacketBuffer.ClearBuffer();
        }

        /// <summary>
        /// Read the received packets from the packet buffer and process those with a valid checksum.
        /// </summary>
        public void GetPacketsFromBuffer()
        {
            // Processes at most cMaxNumberPacketsToProcessSequentially packets per call, so input
            // cannot starve the sending of commands in DoBpControl.
            int xstartIndex;
            int xpacketSize;
            int xindex;
            int xsize;
            int xprocessedCount = 0;
            do
            {
                // The first ring byte at the start index is the packet size, and the size byte
                // itself is not copied.
                if (!FPacketBuffer.ReaderIsPacketToProcess(out xstartIndex, out xpacketSize))
                    break;
                if (xpacketSize > smiPacketConstants.cMaxPacketSizeBpToWorld)
                {
                    DoPacketBufferError(FPacketBuffer, "Packet to process too large from PacketBuffer: " + FName);
                }
                else
                {
                    xindex = xstartIndex;
                    // A stored size that does not match the size reported by the reader means the
                    // ring is corrupt, so it is cleared.
                    xsize = FPacketBuffer.buffer[xindex];
                    if (xpacketSize != xsize)
                    {
                        DoPacketBufferError(FPacketBuffer, "Process packet size mismatch: " + FName);
                        FPacketBuffer.ClearBuffer();
                    }
                    else
                    {
                        // Valid when the low byte of the sum of all copied bytes is 0; for
                        // example, bytes 0x10, 0x20, 0xD0 sum to 0x100, which passes.
                        int xchecksum = 0;
                        for (int xi = 0; xi < xsize; ++xi)
                        {
                            xindex = FPacketBuffer.ReaderGetNextIndex(xindex);
                            byte xchar = FPacketBuffer.buffer[xindex];
                            xchecksum += xchar;
                            FLocalBuffer[xi] = xchar;
                        }
                        // Checks again that the same packet is still at the head; if the buffer
                        // was cleared during the copy, the copy is discarded without marking
                        // anything as processed.
                        if (!FPacketBuffer.ReaderIsPacketToProcess(out xindex, out xsize))
                            break;
                        if ((xstartIndex == xindex) && (xpacketSize == xsize))
                        {
                            FPacketBuffer.ReaderPacketProcessed();
                            // The packet is marked as processed even when its checksum fails, so a
                            // bad packet is skipped rather than read again.
                            if (0 == (byte)xchecksum)
                                ProcessBpPacket(xsize, FLocalBuffer);
                        }
                        ++xprocessedCount;
                    }
                }
            } while (xprocessedCount < smiPacketConstants.cMaxNumberPacketsToProcessSequentially);
        }

        /// <summary>
        /// Appends samples under the lock and then signals FRealTimeDataProcessingNeeded; samples
        /// that do not fit are dropped.
        /// </summary>
        public void LoadRealTimeData(int aStartIndex, int aCount, byte[] aBuffer)
        {
            int xfree;
            lock (lockObjectRealTimeData)
            {
                // A negative stop index set by a consumer is treated as an empty buffer.
                if (0 > FRealTimeDataStopIndex)
                    FRealTimeDataStopIndex = 0;
                xfree = FRealTimeDataBufferSize - FRealTimeDataStopIndex;
                // Example: stop index 110 and 16 samples leaves 10 bytes free, so 10 are copied
                // and the index becomes 120; later calls copy nothing until it is lowered.
                if (aCount >= xfree)
                    aCount = xfree;
                if (0 > aCount)
                    aCount = 0;
                Array.Copy(aBuffer, aStartIndex, FRealTimeDataBuffer, FRealTimeDataStopIndex, aCount);
                FRealTimeDataStopIndex += aCount;
            }
            SignalRealTimeDataAvailable();
        }

        public bool IsOpen
        {
            get
            {
                if (null == FSerialPort)
                    return false;
                return FSerialPort.IsOpen;
            }
        }

        public void Open()
        {
            if ((null != FSerialPort) && !FSerialPort.IsOpen)
                FSerialPort.Open();
        }

        /// <summary>
        /// Returns both slots, all three timers, the abort state and the received-packet ring to
        /// idle; the abort flag is cleared first so the background slot can be emptied.
        /// </summary>
        public void ResetBpComms()
        {
            FIsAbortBpCommand = false;
            FIsAbortComplete = false;
            StopTimerBackgroundCommand();
            ClearBackgroundCommand(ref FBackgroundCommand);
            ClearForegroundCommand(ref FForegroundCommand);
            FPacketBuffer.ClearBuffer();
            tmrCommandAck.Change(Timeout.Infinite, Timeout.Infinite);
            tmrCommandComplete.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void ResetBuffers()
        {
            if (null == FSerialPort)
                return;
            FSerialPort.DiscardInBuffer();
            FSerialPort.DiscardOutBuffer();
        }

        /// <summary>
        /// Refuses while the background slot is awaiting a reply; otherwise it writes the payload,
        /// marks the slot as in flight and starts the background timeout.
        /// </summary>
        public bool SendBackgroundCommand(byte[] aCommand)
        {
            if (0 > (sbyte)FBackgroundCommand[1])
                return false;
            if (null != OnRawSendBpCharactersPreview)
                OnRawSendBpCharactersPreview(this, ref aCommand);
            FSerialPort.Write(aCommand, 2, aCommand[1]);
            // Negating the length marks the command as in flight; a retry flips it back to
            // positive.
            aCommand[1] = (byte)-(sbyte)aCommand[1];
            StartTimerBackgroundCommand();
            return true;
        }

        /// <summary>
        /// Sends the payload and starts the default ack timer, which SendForegroundCommandExtended
        /// then rearms with the timeout it wants.
        /// </summary>
        public bool SendCommand(int aTimeoutCommandComplete, byte[] aCommand)
        {
            try
            {
                FTimeoutComplete = aTimeoutCommandComplete;
                if (null != OnRawSendBpCharactersPreview)
                    OnRawSendBpCharactersPreview(this, ref aCommand);
                // Allows 2 ms per byte plus 10: an 8-byte payload gets 26 ms.
                FSerialPort.WriteTimeout = aCommand[1] * 2 + 10;
                FSerialPort.Write(aCommand, 2, aCommand[1]);
                tmrCommandAck.Change(FTimeoutAck, Timeout.Infinite);
                // If Write throws, this line is skipped, the length stays positive, and the loop
                // tries to send the command again.
                aCommand[1] = (byte)-(sbyte)aCommand[1];
                return true;
            }
            catch (SystemException xe)
            {
                // SystemException with an empty message is rethrown; any other write failure
                // returns false.
                if (xe.Message == string.Empty)
                    throw;
                return false;
            }
        }

        /// <summary>
        /// A value set through SetTimeoutOverrideBpCommandComplete is used once: for example, 4000
        /// makes the complete timeout 4000 and the ack timeout 2000, and then the override is reset
        /// to 0.
        /// </summary>
        public bool SendForegroundCommandExtended(int aTimeoutCommandAck, int aTimeoutCommandComplete, byte[] aCommand)
        {
            bool xisOverride = false;
            if (IsForegroundCommandAllowed())
            {
                // Zero or a negative override means none is set, so the caller's complete timeout
                // applies.
                if (0 >= FTimeoutCompleteOverride)
                {
                    FTimeoutComplete = aTimeoutCommandComplete;
                }
                else
                {
                    FTimeoutComplete = FTimeoutCompleteOverride;
                    FTimeoutCompleteOverride = 0;
                    xisOverride = true;
                }
                if (SendCommand(FTimeoutComplete, aCommand))
                {
                    if (xisOverride)
                        tmrCommandAck.Change(FTimeoutComplete / 2, Timeout.Infinite);
                    else
                        tmrCommandAck.Change(aTimeoutCommandAck, Timeout.Infinite);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends at once, bypassing the queue; aCommand must already be in slot layout (retries,
        /// length, payload), because aCommand[1] + 2 bytes are copied.
        /// </summary>
        public bool DirectSendForgroundCommand(int aTimeoutCommandAck, int aTimeoutCommandComplete, byte[] aCommand)
        {
            if (!IsForegroundCommandAllowed())
                return false;
            // Overwrites whatever pending command was in the foreground slot.
            Array.Copy(aCommand, 0, FForegroundCommand, 0, aCommand[1] + 2);
            return SendForegroundCommandExtended(aTimeoutCommandAck, aTimeoutCommandComplete, FForegroundCommand);
        }

        public bool SendForegroundCommandNormal(byte[] aCommand)
        {
            return SendForegroundCommandExtended(smiCommandConstants.cPeriodTimeoutNormalCommandAck, smiCommandConstants.cPeriodTimeoutNormalCommandComplete, aCommand);
        }

        public bool SendStartBpCommand(byte[] aCommand)
        {
            return SendForegroundCommandExtended(smiCommandConstants.cPeriodTimeoutStartBpCommandAck, smiCommandConstants.cPeriodTimeoutBPComplete, aCommand);
        }

        /// <summary>
        /// aCommand starts with its own length byte, so length + 1 bytes are copied to index 1; for
        /// example, a 3-byte command {3,a,b,c} becomes {retries,3,a,b,c}.
        /// </summary>
        public void PrepareCommandForSend(ref byte[] aOutBuffer, byte[] aCommand, int aMaxTryCount)
        {
            Array.Copy(aCommand, 0, aOutBuffer, 1, aCommand[0] + 1);
            aOutBuffer[0] = (byte)aMaxTryCount;
        }

        /// <summary>
        /// Returns true when the slot has retries left, its length byte equals aCommand[0], and the
        /// bytes at indices 1 through aCommand[0] - 1 match.
        /// </summary>
        private bool IsCommandAlreadyInProgress(ref byte[] aBuffer, ref byte[] aCommand)
        {
            if (0 == aBuffer[0])
                return false;
            if (aBuffer[1] != aCommand[0])
                return false;
            for (int xi = 1; xi < aCommand[0]; ++xi)
            {
                if (aBuffer[xi + 1] != aCommand[xi])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces any background command with the abort, drops any foreground command, and clears
        /// the current reading; the abort flag then blocks new foreground commands and keeps the
        /// slot until the abort is acknowledged or runs out of retries.
        /// </summary>
        public bool SetAbortCommand()
        {
            // Queuing the same abort again is a no-op that still reports success.
            if (IsCommandAlreadyInProgress(ref FBackgroundCommand, ref smiCommandConstants.cAbortCommand))
                return true;
            // Set before the slot is rewritten, so a cuff pressure packet arriving meanwhile
            // cannot clear the abort.
            FIsAbortBpCommand = true;
            FIsAbortComplete = false;
            StopTimerBackgroundCommand();
            ClearForegroundCommand(ref FForegroundCommand);
            FTimeoutBackground = smiCommandConstants.cPeriodTimeoutBackgroundCommand;
            // The abort gets its own retry count.
            PrepareCommandForSend(ref FBackgroundCommand, smiCommandConstants.cAbortCommand, smiCommandConstants.cCountMaxRetryAbortBp);
            SignalProcessingNeeded();
            FBpReading.Clear();
            return true;
        }

        /// <summary>
        /// Accepts only an empty slot; a pending or in-flight command makes it return false.
        /// </summary>
        public bool SetBackgroundCommand(byte[] aCommand)
        {
            if (0 != FBackgroundCommand[1])
                return false;
            FTimeoutBackground = smiCommandConstants.cPeriodTimeoutBackgroundCommand;
            PrepareCommandForSend(ref FBackgroundCommand, aCommand, smiCommandConstants.cCountMaxRetryBackground);
            SignalProcessingNeeded();
            return true;
        }

        public void StartTimerBackgroundCommand()
        {
            FIsTimerTimingBackgroundCommand = true;
            if (null != tmrBackground)
                tmrBackground.Change(FTimeoutBackground, Timeout.Infinite);
        }

        public void StopTimerBackgroundCommand()
        {
            if (null != tmrBackground)
                tmrBackground.Change(Timeout.Infinite, Timeout.Infinite);
            FIsTimerTimingBackgroundCommand = false;
        }

        /// <summary>
        /// Like SetBackgroundCommand, but with a retry count and timeout chosen by the caller.
        /// </summary>
        public bool SetBackgroundCommandExtended(int aMaxRetryCount, int aMaxTimeout, byte[] aCommand)
        {
            if (0 != FBackgroundCommand[1])
            {
                // A busy slot whose timer is not running would never time out, so the timer is
                // started to make sure it is eventually retried or cleared.
                if (!FIsTimerTimingBackgroundCommand)
                    StartTimerBackgroundCommand();
                return false;
            }
            FTimeoutBackground = aMaxTimeout;
            PrepareCommandForSend(ref FBackgroundCommand, aCommand, aMaxRetryCount);
            SignalProcessingNeeded();
            return true;
        }

        /// <summary>
        /// Refused during an abort or while the slot holds any command; the start flag chooses the
        /// timeouts DoBpControl uses when it sends the command.
        /// </summary>
        public bool SetForegroundCommand(bool aIsStartBpCommand, byte[] aCommand)
        {
            if (FIsAbortBpCommand || (0 != FForegroundCommand[1]))
                return false;
            FIsStartBpCommand = aIsStartBpCommand;
            PrepareCommandForSend(ref FForegroundCommand, aCommand, smiCommandConstants.cCountMaxRetryCommandNormal);
            SignalProcessingNeeded();
            return true;
        }

        public void SignalRealTimeDataAvailable()
        {
            FRealTimeDataProcessingNeeded.Set();
        }

        /// <summary>
        /// The loop exits on its next check of FIsRunning; the signal cuts short its 1000 ms wait.
        /// The loop thread is not joined here.
        /// </summary>
        public void Stop()
        {
            FIsRunning = false;
            SignalProcessingNeeded();
            Thread.Sleep(1);
        }

        #endregion Methods

        #region Members
        /// <summary>
        /// Upper clamp for cuff pressure, 320.
        /// </summary>
        private readonly int cPressureLimitMeti = (240 * 1 + 80);
        /// <summary>
        /// Joins a high and a low byte into a signed 16-bit value; for example, 0xFF, 0xFE gives
        /// 65534, which is above 0x7FFF, so the result is -((0x0001) + 1) = -2.
        /// </summary>
        public int as_int(byte aByte0, byte aByte1)
        {
            int xr = (aByte0 << 8) + aByte1;
            if (xr > 0x7FFF)
            {
                return -((~(xr) & 0x7fff) + 1);
            }
            return (xr);
        }

        public smiBpReading BpReading
        {
            get { return FBpReading; }
        }

        public int CuffPressure
        {
            get { return FCuffPressure; }
        }

        public smiBpReading CurrentBp
        {
            get { return FCurrentBp; }
            // Compares references only, so assigning the same object again leaves the field as it
            // is.
            set { if ((object)(FCurrentBp) != value) FCurrentBp = value; }
        }

        public int CurrentHeartRate
        {
            get { return FCurrentHeartRate; }
        }

        public bool IsAbortComplete
        {
            get { return FIsAbortComplete; }
        }
        public void ResetIsAbortComplete()
        {
            FIsAbortComplete = false;
        }
        public bool IsForegroundCommandInProgress
        {
            get { return (0 != FForegroundCommand[1]); }
        }

        /// <summary>
        /// Getter and setter differ: the getter reports whether the minimum-period timer is still
        /// running, not the last value set.
        /// </summary>
        public bool IsKSoundDetect
        {
            // A true set restarts the 250-tick timer, and a false set leaves it running, so the
            // getter stays true until that period ends.
            get { return !FTimerKSoundMinPeriod.IsExpired(); }
            set
            {
                FIsKSoundDetect = value;
                if (FIsKSoundDetect)
                {
                    FTimerKSoundMinPeriod.Restart();
                }
            }
        }

        public bool IsNewBp
        {
            get { return FIsNewBp; }
            set { FIsNewBp = value; }
        }

        public bool IsNewHeartRate
        {
            get { return FIsNewHeartRate; }
        }


        public void ClearNewHeartRateFlag()
        {
            FIsNewHeartRate = false;
        }

        public bool IsStartBpCommand
        {
            get { return FIsStartBpCommand; }
        }
        public void ClearIsStartBpCommand()
        {
            FIsStartBpCommand = false;
        }

        public string Name
        {
            get { return FName; }
            set
            {
                if (FName != value)
                {
                    FName = value;
                }
            }
        }
        public event EventHandler OnAbortComplete;
        public event EventHandler OnBackgroundCommandComplete;
        public event EventHandler FOnBadChecksum;
        public EventHandler OnBadChecksum
        {
            get { return FOnBadChecksum; }
            set { FOnBadChecksum = value; }
        }
        public event EventHandler OnCuffPressure;
        public event EventHandler OnForegroundCommandComplete;
        public event EventHandler OnBpReadingReceived;
        public event EventHandler OnBpVersionReceived;
        public event EventHandler OnBpInterfaceVoltageAlreadySet;
        public event EventHandler OnPacketError;
        public EventHandler OnForegroundCommandTimeout
        {
            get { return FOnForegroundCommandTimeout; }
            set { FOnForegroundCommandTimeout = value; }
        }
        /// <summary>
        /// Invoked when an ack is received from the device.
        /// </summary>
        public EventHandler OnForegroundCommandAck
        {
            get { return FOnForegroundCommandAck; }
            set { FOnForegroundCommandAck = value; }
        }
        public EventHandler OnBaudRateChange
        {
            get { return FOnBaudRateChange; }
            set { FOnBaudRateChange = value; }
        }
        /// <summary>
        /// Raised for every packet except cuff pressure; the args hold FLocalBuffer, which the next
        /// packet overwrites.
        /// </summary>
        public event smiPacketReceivedEventHandler OnPacketReceived;
        public event EventHandler FOnUnknownCommand;
        public EventHandler OnUnknownCommand
        {
            get { return FOnUnknownCommand; }
            set { FOnUnknownCommand = value; }
        }
        public smiBpCommPacketReceiver Receiver
        {
            get { return FReceiver; }
        }
       
        /// <summary>
        /// Sets no event, so if the loop is already waiting, the step runs when that wait ends, at
        /// most 1000 ms later, or sooner if another signal arrives.
        /// </summary>
        public void DoNextBpAction()
        {
            FIsReadyForNextModuleAction = true;
        }
        #endregion Members

    }
}
