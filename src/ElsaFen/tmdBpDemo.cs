/*
 * Simulates a blood-pressure module behind a SerialPort-like interface. Host code writes command
 * packets into an output buffer, and each Write extracts at most one framed packet and dispatches
 * it. The reply is framed into an input buffer, and a one-shot 50 ms timer raises DataReceived so
 * the host reads the reply back through Read or ReadExisting. A reading follows a tick-count
 * timeline: StartBp draws random results and turns on the real pumps through the base port. Each
 * streaming request then advances pressure, heartbeat and pressure-detect state through
 * UpdateBpParameters. Two locks guard the two buffers, because timer callbacks and host writes can
 * run on different threads.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;

using ElsaFen.BpControl;

namespace ElsaFen
{
    class tmdBpDemo : SerialPort
    {

        #region constants and locals

        /// <summary>
        /// A packet needs at least a start byte, a command byte and one more byte before its
        /// command can be looked up.
        /// </summary>
        const int cMinPacketLengthToBp = 3;
        const byte cPacketStartCharacterWorldToBp = 0x3A;
        /// <summary>
        /// Milliseconds covered by one streamed waveform sample.
        /// </summary>
        const int cDataPeriod = 25;

        /// <summary>
        /// Counts readings since the last forced high-systolic reading; see StartBp.
        /// </summary>
        int FBpCount;

        bool FIsOpen;
        
        /// <summary>
        /// Hides the base event, so only DoBpResponse raises it for simulated replies.
        /// </summary>
        public new event System.IO.Ports.SerialDataReceivedEventHandler DataReceived;

        object FLockObjectOutputBuffer = new Object();
        /// <summary>
        /// Bytes the host has written (commands to the module), waiting to be framed into packets.
        /// </summary>
        List<byte> FOutBuffer = new List<byte>(200);

        object FLockObjectInputBuffer = new Object();
        /// <summary>
        /// Reply bytes queued for the host to read; every reply is framed by AddCommandResponse.
        /// </summary>
        List<byte> FInBuffer = new List<byte>(200);
        /// <summary>
        /// Running total of bytes ever appended to FInBuffer, so DoBpResponse can tell which bytes
        /// a handler queued.
        /// </summary>
        int FInBufferAddedCount;

        bool FIsPumpRunning;
        bool FIsSysOnly;

        /// <summary>
        /// Tick count at which the next simulated heartbeat is due; it starts at 0, so the first
        /// streaming call schedules the first beat.
        /// </summary>
        uint FNextHeartBeatTickCount;
        uint FLastStreamOutTickCount;

        byte FSecondsAbovePressureDetect = 0;
        /// <summary>
        /// A tick count of 0 means the pressure is not being timed above the detect threshold.
        /// </summary>
        uint FTickCountAbovePressureDetect = 0;

        byte FSecondsBelowPressureDetect = 100;
        /// <summary>
        /// Starts nonzero with 100 seconds, so the module first reports as long below threshold,
        /// and StopPumps is not called until pressure has risen above 15 once.
        /// </summary>
        uint FTickCountBelowPressureDetect = 1;

        System.Threading.Timer FTimerBpResponse;

        /// <summary>
        /// Identity block returned by the 0x79 stage 2 request; SetNoopData lays out its fields.
        /// </summary>
        byte[] FDParamBuffer = new byte[200];
        readonly string FirmwareVersion = "DEMOvBP";
        readonly string SafetyVersion = "DEMOvSP";
        readonly string ProcessorLotCode = "LotCode_Demo";
        readonly string ModuleSerialNumber = "SN_DEMO";
        readonly byte[] FReplyA = { 0x41 };
        readonly byte[] FReplyO = { 0x4F };
        readonly byte[] FReplyK = { 0x4B };

        int FCycleCount;

        uint FPeriodInflate = 5000;
        /// <summary>
        /// Milliseconds for the cuff to fall from inflate pressure to zero; StartBp recomputes it
        /// on every reading.
        /// </summary>
        uint FPeriodDeflate = 13000;  // just a starting point

        int FSystolic = 120;
        int FDiastolic = 80;
        int FHeartRate = 70;
        int FMap = 93;

        byte FReadingNumber = 100;

        int FInflatePressure = 180;
        int FInitialInflatePressure = 160;
        int FMaxInflatePressure = 280;
        bool FIsNewPatient = true;

        int FDumpPressure = 40;

        bool FIsBpInProgress;
        uint FTickCountBpStart;
        int FCurrentPressure;
        byte FErrorCode;

        bool FIsEcgFlash;
        bool FIsKSoundFlash;

        /// <summary>
        /// 57 waveform samples at 25 ms each cover 1425 ms; a streaming reply sends at most the
        /// first 56.
        /// </summary>
        int[] FDataBuffer = new int[57];
        bool FIsHeartRateNew = true;
        int FBeatCount;
        /// <summary>
        /// Milliseconds between beats; 60000 / 70 gives 857.
        /// </summary>
        uint FHeartBeatPeriod = 60000 / 70;
        /// <summary>
        /// The fixed seed makes the sequence of simulated readings the same on every run.
        /// </summary>
        Random FRandom = new Random(2223);

        #endregion
        
        #region constructors

        /// <summary>
        /// Every constructor passes its settings to SerialPort and then fills the identity block.
        /// </summary>
        public tmdBpDemo(System.ComponentModel.IContainer container)
            : base(container)
        {
            Initialize();
        }

        public tmdBpDemo()
            : base()
        {
            Initialize();
        }

        public tmdBpDemo(string portName)
            : base(portName)
        {
            Initialize();
        }

        public tmdBpDemo(string portName, int baudRate)
            : base(portName, baudRate)
        {
            Initialize();
        }

        public tmdBpDemo(string portName, int baudRate, Parity parity)
            :
            base(portName, baudRate, parity)
        {
            Initialize();
        }

        public tmdBpDemo(string portName, int baudRate, Parity parity, int dataBits)
            :
            base(portName, baudRate, parity, dataBits)
        {
            Initialize();
        }

        public tmdBpDemo(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            :
            base(portName, baudRate, parity, dataBits, stopBits)
        {
            Initialize();
        }

        #endregion

        #region public properties

        /// <summary>
        /// Reports queued reply bytes; it does not lock, so the value can change right after it is
        /// read.
        /// </summary>
        public int BytesToRead
        {
            get
            {
                return FInBuffer.Count;
            }
        }

        /// <summary>
        /// Reports the simulated open flag set by Open and Close; the underlying port is opened
        /// separately by StartPumps.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return FIsOpen;
            }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Only clears the simulated flag; the base port opened for the pumps stays open.
        /// </summary>
        public new void Close()
        {
            FIsOpen = false;
        }

        public new void DiscardInBuffer()
        {
            lock (FLockObjectInputBuffer)
            {
                FInBuffer.Clear();
            }
        }

        public new void DiscardOutBuffer()
        {
            lock (FLockObjectOutputBuffer)
            {
                FOutBuffer.Clear();
            }
        }

        public new void Open()
        {
            FIsOpen = true;
        }

        /// <summary>
        /// Copies at most count bytes from the front of the reply queue and removes them; e.g. 10
        /// queued with count 4 returns 4 and leaves 6. An empty queue returns 0 without blocking.
        /// </summary>
        public new int Read(byte[] buffer, int offset, int count)
        {
            int readCount;
            lock (FLockObjectInputBuffer)
            {
                readCount = FInBuffer.Count;
                if (count < readCount)
                {
                    readCount = count;
                }
                for (int i = 0; i < readCount; i++)
                {
                    buffer[i + offset] = FInBuffer[i];
                }
                FInBuffer.RemoveRange(0, readCount);

            }
            return readCount;
        }


        /// <summary>
        /// Same as the byte overload, but each byte becomes the char of equal value.
        /// </summary>
        public new int Read(char[] buffer, int offset, int count)
        {
            int readCount;
            lock (FLockObjectInputBuffer)
            {
                readCount = FInBuffer.Count;
                if (count < readCount)
                {
                    readCount = count;
                }
                for (int i = 0; i < readCount; i++)
                {
                    buffer[i + offset] = (char)FInBuffer[i];
                }
                FInBuffer.RemoveRange(0, readCount);
            }

            return readCount;
        }

        /// <summary>
        /// Drains the whole reply queue, one char per byte.
        /// </summary>
        public new string ReadExisting()
        {
            string rtn;
            lock (FLockObjectInputBuffer)
            {
                char[] chars = new char[FInBuffer.Count];
                for (int i = 0; i < chars.Length; i++)
                {
                    chars[i] = (char)FInBuffer[i];
                }
                rtn = new string(chars);
                FInBuffer.Clear();
            }
            return rtn;
        }

        /// <summary>
        /// Appends the bytes, then handles at most one complete packet; leftover bytes wait for the
        /// next Write.
        /// </summary>
        public new void Write(byte[] buffer, int offset, int count)
        {
            lock (FLockObjectOutputBuffer)
            {
                for (int i = 0; i < count; i++)
                {
                    FOutBuffer.Add(buffer[offset + i]);
                }
            }
            // Called outside the output lock, because ExtractNextPacket takes that lock itself.
            ProcessOutputBuffer();
        }

        public new void Write(char[] buffer, int offset, int count)
        {
            lock (FLockObjectOutputBuffer)
            {
                for (int i = 0; i < count; i++)
                {
                    FOutBuffer.Add((byte)buffer[offset + i]);
                }
            }

            ProcessOutputBuffer();
        }
        #endregion

        #region private functions

        void Initialize()
        {
            SetNoopData();
        }

        /// <summary>
        /// Replies with the first aCount bytes of the identity block; a count above 200 runs past
        /// the array.
        /// </summary>
        void GetDParamData(byte aCount)
        {
            byte[] data = new byte[aCount];
            for (int i = 0; i < aCount; i++)
            {
                data[i] = FDParamBuffer[i];
            }
            AddCommandResponse(data);
        }

        int Min(int a, int b)
        {
            if (a < b)
            {
                return a;
            }
            return b;
        }

        /// <summary>
        /// Layout: firmware in bytes 0–7, safety version 8–15, lot code 16–31, serial number 32–47
        /// and the cycle count in decimal at 48–63. Each field is cut to its width, and all other
        /// bytes stay zero.
        /// </summary>
        void SetNoopData()
        {
            for (int index = 0; index < FDParamBuffer.Length; index++)
            {
                FDParamBuffer[index] = 0x00;
            }

            int len = Min(8, FirmwareVersion.Length);
            for (int index = 0; index < len; index++)
            {
                FDParamBuffer[index] = (byte)FirmwareVersion[index];
            }

            len = Min(8, SafetyVersion.Length);
            for (int index = 0; index < len; index++)
            {
                FDParamBuffer[index + 8] = (byte)SafetyVersion[index];
            }

            len = Min(16, ProcessorLotCode.Length);
            for (int index = 0; index < len; index++)
            {
                FDParamBuffer[index + 16] = (byte)ProcessorLotCode[index];
            }

            len = Min(16, ModuleSerialNumber.Length);
            for (int index = 0; index < len; index++)
            {
                FDParamBuffer[index + 32] = (byte)ModuleSerialNumber[index];
            }

            string count = FCycleCount.ToString();
            len = Min(16, count.Length);
            for (int index = 0; index < len; index++)
            {
                FDParamBuffer[index + 48] = (byte)count[index];
            }

        }

        /// <summary>
        /// Frames a reply as '&gt;', a length byte equal to payload + 3, the payload and a
        /// checksum. The checksum makes all bytes sum to 0 mod 256: for payload 0x4F, 0x3E + 0x04 +
        /// 0x4F = 0x91, so the checksum is 0x6F.
        /// </summary>
        void AddCommandResponse(byte[] aReply)
        {
            byte checksum;
            byte ch;
            byte length;

            lock (FLockObjectInputBuffer)
            {
                ch = ((byte)'>');
                FInBuffer.Add(ch);
                checksum = ch;

                length = (byte)(aReply.Length + 3);
                checksum += length;
                FInBuffer.Add(length);

                for (int i = 0; i < aReply.Length; i++)
                {
                    ch = aReply[i];
                    checksum += ch;
                    FInBuffer.Add(ch);
                }

                // Byte arithmetic wraps, so a running sum of 0 yields 0x100, which truncates to 0.
                ch = (byte)(0x100 - checksum);
                FInBuffer.Add(ch);
                FInBufferAddedCount += aReply.Length + 3;
            }
        }

        void SetAReply()
        {
            AddCommandResponse(FReplyA);
        }

        void SetOReply()
        {
            AddCommandResponse(FReplyO);
        }

        void SetKReply()
        {
            AddCommandResponse(FReplyK);
        }

        /// <summary>
        /// Queues two separate one-byte frames, 'O' and then 'K', not one two-byte frame.
        /// </summary>
        void SetOKReply()
        {
            SetOReply();
            SetKReply();
        }

        /// <summary>
        /// Returns bits 0–7; replies write this byte first, so 16-bit values go out least
        /// significant byte first.
        /// </summary>
        byte HighDataByte(uint aValue)
        {
            return (byte)(((int)aValue) & 0xFF);
        }

        /// <summary>
        /// Returns bits 8–15; e.g. 280 (0x0118) gives 0x01, while HighDataByte gives 0x18.
        /// </summary>
        byte LowDataByte(uint aValue)
        {
            return (byte)((((int)aValue) & 0xFF00) >> 8);
        }

        byte HighDataByte(int aValue)
        {
            return (byte)(((int)aValue) & 0xFF);
        }

        byte LowDataByte(int aValue)
        {
            return (byte)((((int)aValue) & 0xFF00) >> 8);
        }

        /// <summary>
        /// Drives the real pneumatics over the underlying port, opening it first if needed.
        /// </summary>
        private void StartPumps()
        {
            if (!base.IsOpen)
            {
                base.Open();
            }
            byte[] data =
                smiCommandConstants.GetOperatePneumaticsCommand(
                2,
                0,
                0,
                0);
            // The command array holds its length in element 0 and the bytes to send after it.
            base.Write(data, 1, data[0]);
            FIsPumpRunning = true;
        }

        private void StopPumps()
        {
            byte[] data =
                smiCommandConstants.GetOperatePneumaticsCommand(
                0,
                0,
                0,
                0);
            base.Write(data, 1, data[0]);
            FIsPumpRunning = false;
        }

        /// <summary>
        /// Starts a simulated reading at the current tick; UpdateBpParameters drives the rest from
        /// that start time.
        /// </summary>
        private void StartBp(bool aIsSysOnly)
        {
            FTickCountBpStart = NativeCode.Win32.GetTickCount();
            FIsBpInProgress = true;
            FErrorCode = 0;
            FIsSysOnly = aIsSysOnly;
            FReadingNumber++;
            FBeatCount = 0;

            // A returning patient is inflated 30 above the previous systolic, because new results
            // are drawn only below; the total is capped at the configured maximum.
            if (FIsNewPatient)
            {
                FInflatePressure = FInitialInflatePressure;
            }
            else
            {
                FInflatePressure = FSystolic + 30;
            }
            if (FInflatePressure > FMaxInflatePressure)
            {
                FInflatePressure = FMaxInflatePressure;
            }

            // Systolic falls in 100–119. After seven ordinary readings the eighth is forced to 285
            // and the count restarts.
            FSystolic = 120 + FRandom.Next(20) - 20;
            if (FBpCount > 6)
            {
                FBpCount = 0;
                FSystolic = 285;
            }
            else
            {
                FBpCount++;
            }
            // Diastolic falls in 65–79 and heart rate in 50–79.
            FDiastolic = 80 + FRandom.Next(15) - 15;
            FHeartRate = 80 + FRandom.Next(30) - 30;
            // Integer division truncates before 0.5 is added; e.g. 110/70 gives 250 / 3 = 83, and
            // 83.5 casts to 83.
            FMap = (int)(((FSystolic + FDiastolic + FDiastolic) / 3) + 0.5);

            // Deflation ends 20 below systolic for a systolic-only reading, otherwise 20 below
            // diastolic.
            if (aIsSysOnly)
            {
                FDumpPressure = FSystolic - 20;
            }
            else
            {
                FDumpPressure = FDiastolic - 20;
            }

            FHeartBeatPeriod = (uint)(60000 / FHeartRate);
            // Integer steps, e.g. rate 70 and pressure 160: 560 / 60 = 9, 160 / 9 = 17, so 17000
            // ms of deflation.
            FPeriodDeflate = (uint)((1000 * (FInflatePressure / ((FHeartRate * 8) / 60))));

            StartPumps();
        }

        /// <summary>
        /// Called once per streaming request; it moves pressure along the inflate and deflate
        /// timeline, updates the detect-time counters and fills one window of waveform samples.
        /// </summary>
        private void UpdateBpParameters(uint aCurrentTickCount, byte aDataType)
        {
            FIsEcgFlash = false;
            FIsHeartRateNew = false;
            FIsKSoundFlash = false;

            int timeInterval;
            if (FIsBpInProgress)
            {
                // The unsigned difference is cast to int; a result past int.MaxValue comes out
                // negative and is flipped positive.
                timeInterval = (int)(aCurrentTickCount - FTickCountBpStart);
                if (timeInterval < 0)
                {
                    timeInterval = (-timeInterval);
                }
                if (timeInterval <= FPeriodInflate)
                {
                    // Linear inflation, e.g. 2500 ms into a 5000 ms ramp toward 160 gives 80; the
                    // long cast keeps the product from truncating.
                    FCurrentPressure = (int)(((long)(timeInterval * FInflatePressure)) / FPeriodInflate);
                }
                else
                {
                    if (FIsPumpRunning)
                    {
                        StopPumps();
                    }
                    // Linear fall from inflate pressure to zero over FPeriodDeflate, held at 0
                    // after that.
                    if ((timeInterval - FPeriodInflate) < FPeriodDeflate)
                    {
                        FCurrentPressure = FInflatePressure
                            - (int)(((timeInterval - (long)FPeriodInflate) * FInflatePressure) / FPeriodDeflate);
                    }
                    else
                    {
                        FCurrentPressure = 0;
                    }
                    // Reaching the dump pressure completes the reading: a 'K' frame is queued and
                    // announced, and later readings use the previous-systolic inflate target.
                    if (FCurrentPressure <= FDumpPressure)
                    {
                        SetKReply();
                        StartResponseTimer();
                        FIsBpInProgress = false;
                        FIsNewPatient = false;
                    }
                }
            }
            else
            {
                // While idle, the pressure bleeds down by 4 per call until it reaches 0.
                if (0 < FCurrentPressure)
                {
                    FCurrentPressure = FCurrentPressure - 4;
                }
                else
                {
                    FCurrentPressure = 0;
                }
                if (FCurrentPressure < 0)
                {
                    FCurrentPressure = 0;
                }
            }

            // Above 15 the 'above' timer runs, and at or below it the 'below' timer runs; each
            // reports whole seconds and is capped at 100 once past 100000 ms.
            if (FCurrentPressure > 15)
            {
                FTickCountBelowPressureDetect = 0;
                FSecondsBelowPressureDetect = 0;

                if (FTickCountAbovePressureDetect == 0)
                {
                    FTickCountAbovePressureDetect = aCurrentTickCount;
                    FSecondsAbovePressureDetect = 0;
                }
                else if ((aCurrentTickCount - FTickCountAbovePressureDetect) > 100000)
                {
                    FSecondsAbovePressureDetect = 100;
                }
                else
                {
                    FSecondsAbovePressureDetect = (byte)((aCurrentTickCount - FTickCountAbovePressureDetect) / 1000);
                }
            }
            else
            {
                FSecondsAbovePressureDetect = 0;
                FTickCountAbovePressureDetect = 0;

                if (FTickCountBelowPressureDetect == 0)
                {
                    FTickCountBelowPressureDetect = aCurrentTickCount;
                    FSecondsBelowPressureDetect = 0;
                    // Runs once per drop below threshold, because the tick count is nonzero on
                    // later calls.
                    StopPumps();
                }
                else if ((aCurrentTickCount - FTickCountBelowPressureDetect) > 100000)
                {
                    FSecondsBelowPressureDetect = 100;
                }
                else
                {
                    FSecondsBelowPressureDetect = (byte)((aCurrentTickCount - FTickCountBelowPressureDetect) / 1000);
                }
            }

            //get data
            for (int index = 0; index < FDataBuffer.Length; index++)
            {
                FDataBuffer[index] = 0;
            }
            // The window spans 57 × 25 = 1425 ms; a beat older than that is skipped, but its
            // schedule still advances.
            int timingSpan = cDataPeriod * FDataBuffer.Length;
            if (aCurrentTickCount >= FNextHeartBeatTickCount)
            {
                UInt32 diffTickCount = aCurrentTickCount - FNextHeartBeatTickCount;
                // Snaps to the latest scheduled beat not after now. E.g. with a period of 857,
                // next at 10000 and now 11800: 2 periods fit, the beat is at 11714, it is 86 ms
                // old, so samples 3–7 are set and the next beat is due at 12571.
                UInt32 heartBeatIntervals = (UInt32)(diffTickCount / FHeartBeatPeriod);
                UInt32 nextHeartBeatTickCount =
                    FNextHeartBeatTickCount + (UInt32)(heartBeatIntervals * FHeartBeatPeriod);

                // If now falls exactly on a beat, nothing is emitted and the schedule is left for
                // the next call.
                if (aCurrentTickCount > nextHeartBeatTickCount)
                {
                    diffTickCount = aCurrentTickCount - nextHeartBeatTickCount;

                    if (diffTickCount < timingSpan)
                    {
                        FIsEcgFlash = true;
                        FBeatCount++;
                        // A K-sound is flagged only while cuff pressure lies between diastolic and
                        // systolic.
                        FIsKSoundFlash =
                            (FCurrentPressure >= FDiastolic)
                            && (FCurrentPressure <= FSystolic);

                        int pulseIndex = (int)(diffTickCount / cDataPeriod);
                        // The clamp to 52 keeps the five-sample pulse inside the 57-entry buffer.
                        if (pulseIndex > (FDataBuffer.Length - 5))
                        {
                            pulseIndex = (FDataBuffer.Length - 5);
                        }
                        // For data type 0 the pulse is drawn only during a K-sound; otherwise it
                        // is drawn on every beat.
                        if (aDataType != 0 || FIsKSoundFlash)
                        {
                            const int beatValue = 1024;
                            FDataBuffer[pulseIndex] = beatValue;
                            FDataBuffer[pulseIndex + 1] = beatValue;
                            FDataBuffer[pulseIndex + 2] = beatValue;
                            FDataBuffer[pulseIndex + 3] = beatValue;
                            FDataBuffer[pulseIndex + 4] = beatValue;
                        }
                    }
                    FNextHeartBeatTickCount = nextHeartBeatTickCount + FHeartBeatPeriod;
                }
            }
        }

        /// <summary>
        /// Returns false, so no reply and no DataReceived, for data types above 1. Otherwise the
        /// number of samples comes from the time since the previous stream request, e.g. 100 ms /
        /// 25 gives 4 samples and a 16-byte payload.
        /// </summary>
        private bool GetStreamingReply(byte aDataType)
        {
            if (aDataType > 1)
            {
                return false;
            }

            uint currentTickCount = NativeCode.Win32.GetTickCount();
            uint sampleLength = currentTickCount - FLastStreamOutTickCount;
            FLastStreamOutTickCount = currentTickCount;

            // Capped at 56 samples; more than 1400 ms between requests still sends 56.
            int numberToShow = Min(56, (int)((sampleLength) / cDataPeriod));
            int replyLength = 8 + (numberToShow * 2);
            byte[] reply = new byte[replyLength];

            UpdateBpParameters(currentTickCount, aDataType);

            // Status bits: 0x80 beat, 0x40 K-sound, 0x20 new heart rate, 0x02 reading in progress,
            // 0x01 no samples in this reply.
            byte statusBit = 0;
            if (FIsEcgFlash)
            {
                statusBit |= 0x80;
            }
            if (FIsKSoundFlash)
            {
                statusBit |= 0x40;
            }
            if (FIsHeartRateNew)
            {
                statusBit |= 0x20;
            }
            if (FIsBpInProgress)
            {
                statusBit |= 0x02;
            }
            if (numberToShow <= 0)
            {
                statusBit |= 0x01;
            }
            int cPressure = FCurrentPressure;
            // Bytes 3 and 4 stay zero.
            reply[0] = (byte)FBeatCount;
            reply[1] = HighDataByte(cPressure);
            reply[2] = LowDataByte(cPressure);
            reply[5] = FSecondsBelowPressureDetect;
            reply[6] = FSecondsAbovePressureDetect;
            reply[7] = statusBit;

            for (int index = 0; index < numberToShow; index++)
            {
                cPressure = FDataBuffer[index];

                reply[8 + (index * 2)] = HighDataByte(cPressure);
                reply[8 + (index * 2) + 1] = LowDataByte(cPressure);
            }
            AddCommandResponse(reply);

            return true;
        }

        /// <summary>
        /// The 21-byte result gives systolic, diastolic, heart rate and MAP as 16-bit values with
        /// the least significant byte first, plus a fixed 7 at byte 4, the error code and the
        /// reading number; the argument is not read.
        /// </summary>
        private void GetBpData(byte aDataType)
        {
            byte[] data = new byte[21];

            int diastolic = FDiastolic;
            int map = FMap;

            // A systolic-only reading reports zero diastolic and MAP, and error code 3.
            if (FIsSysOnly)
            {
                diastolic = 0;
                map = 0;
                FErrorCode = 3;
            }

            data[0] = HighDataByte(FSystolic);
            data[1] = LowDataByte(FSystolic);

            data[2] = HighDataByte(diastolic);
            data[3] = LowDataByte(diastolic);

            data[4] = 7;

            data[5] = 0;
            data[6] = 0;
            data[7] = 0;
            data[8] = 0;
            data[9] = 0;
            data[10] = 0;
            data[11] = 0;
            data[12] = 0;
            data[13] = 0;

            data[14] = HighDataByte(FHeartRate);
            data[15] = LowDataByte(FHeartRate);

            data[16] = HighDataByte(map);
            data[17] = LowDataByte(map);

            data[18] = FErrorCode;
            data[19] = FReadingNumber;
            data[20] = 0;

            AddCommandResponse(data);

        }

        /// <summary>
        /// Reads a little-endian 16-bit two's-complement value: 0x18, 0x01 gives 280; 0xFF, 0xFF
        /// gives 65535, which maps to -1.
        /// </summary>
        private int GetInt(byte aByte0, byte aByte1)
        {
            int rtn = (int)(aByte1 << 8) + aByte0;
            if (rtn > 32767)
            {
                return -1 * (((~rtn) & 0x7FFF) + 1);
            }
            return rtn;
        }


        /// <summary>
        /// Total packet length in bytes for each command, counting the start byte; 0 marks an
        /// unknown command.
        /// </summary>
        private int GetBpCommandPacketCount(byte aCommand)
        {
            int rtn = 0;

            switch (aCommand)
            {
                case 0x00:
                    rtn = 3;
                    break;
                case 0x04:
                    rtn = 4;
                    break;
                case 0x08:
                    rtn = 4;
                    break;
                case 0x0B:
                    rtn = 4;
                    break;
                case 0x13:
                    rtn = 4;
                    break;
                case 0x14:
                    rtn = 5;
                    break;
                case 0x16:
                    rtn = 5;
                    break;
                case 0x17:
                    rtn = 5;
                    break;
                case 0x19:
                    rtn = 6;
                    break;
                case 0x2B:
                    rtn = 5;
                    break;
                case 0x2E:
                    rtn = 4;
                    break;
                case 0x20:
                case 0x22:
                case 0x52:
                    rtn = 3;
                    break;
                case 0x30:
                    rtn = 5;
                    break;
                case 0x51:
                    rtn = 4;
                    break;
                case 0x79:
                    rtn = 5;
                    break;
                case 0x88:
                    rtn = 11;
                    break;
                default:
                    rtn = 0;
                    break;
            }
            return rtn;
        }

        /// <summary>
        /// Returns true only when a reply was queued, which tells ProcessOutputBuffer to start the
        /// response timer.
        /// </summary>
        private bool ProcessBpPacket(List<byte> aPacket)
        {

            if (null == aPacket)
            {
                return false;
            }
            if (aPacket.Count < cMinPacketLengthToBp)
            {
                return false;
            }
            byte command = aPacket[1];
            int packetCount = GetBpCommandPacketCount(command);

            // Recheck of the length ExtractNextPacket already used, so the packet is read only
            // within bounds.
            if (packetCount != aPacket.Count)
            {
                //ERROR
                return false;
            }

            byte stage;
            byte countOfDataToReturn;

            switch (command)
            {
                case 0x00:
                    SetNoopData();
                    SetOKReply();
                    return true;
                case 0x04:
                    SetOKReply();
                    return true;
                case 0x08:
                    SetOKReply();
                    return true;
                case 0x0B:
                    SetOKReply();
                    return true;
                case 0x13:
                    SetOKReply();
                    return true;
                case 0x14:
                    SetOKReply();
                    return true;
                case 0x16:
                    FMaxInflatePressure = GetInt(aPacket[2], aPacket[3]);
                    SetOKReply();
                    return true;
                case 0x17:
                    FInitialInflatePressure = GetInt(aPacket[2], aPacket[3]);
                    SetOKReply();
                    return true;
                case 0x19:
                    SetOKReply();
                    return true;
                case 0x2B:
                    SetOKReply();
                    return true;
                case 0x2E:
                    SetOKReply();
                    return true;
                case 0x20:
                case 0x22:
                case 0x52:
                    StartBp(false);
                    SetOReply();
                    return true;
                case 0x30:
                    // A systolic-only reading starts only when the first data byte is 9.
                    if (9 == aPacket[2])
                    {
                        StartBp(true);
                        SetOReply();
                        return true;
                    }
                    return false;
                case 0x51:
                    FIsNewPatient = (0 != aPacket[2]);
                    SetOKReply();
                    return true;
                case 0x79:
                    stage = aPacket[2];
                    countOfDataToReturn = aPacket[3];

                    // 0x79 carries a sub-request in byte 2 and a count or data type in byte 3.
                    switch (stage)
                    {
                        case 0x01:
                            if (countOfDataToReturn != 0)
                            {
                                return false;
                            }
                            SetAReply();
                            // Aborting a reading queues 'K' after 'A', records error 86 and stops
                            // the pumps; with no reading running, only 'A' is sent.
                            if (FIsBpInProgress)
                            {
                                SetKReply();
                                FErrorCode = 86;
                                FIsBpInProgress = false;
                                StopPumps();
                            }
                            return true;
                        case 0x02:
                            GetDParamData(countOfDataToReturn);
                            return true;
                        case 0x03:
                            GetBpData(countOfDataToReturn);
                            return true;
                        case 0x11:
                            return GetStreamingReply(countOfDataToReturn);
                        default:
                            break;
                    }
                    return false;
                case 0x88:
                    SetOKReply();
                    return true;
                default:
                    break;
            }
            return false;

        }

        /// <summary>
        /// Scans for the 0x3A start byte and drops anything before it. An unknown command drops
        /// just the start byte and rescans, and an incomplete packet is left for later. A complete
        /// packet is removed and kept only if all its bytes sum to 0 mod 256, otherwise scanning
        /// continues. Returns null when no valid packet is ready.
        /// </summary>
        private List<byte> ExtractNextPacket()
        {
            List<byte> rtn = null;

            lock (FLockObjectOutputBuffer)
            {
                int index = 0;
                while (FOutBuffer.Count > index)
                {
                    if (cPacketStartCharacterWorldToBp == FOutBuffer[index])
                    {
                        if (index > 0)
                        {
                            FOutBuffer.RemoveRange(0, index);
                            index = 0;
                        }
                        if (FOutBuffer.Count < cMinPacketLengthToBp)
                        {
                            break;
                        }

                        //check command
                        int packetCount = GetBpCommandPacketCount(FOutBuffer[1]);

                        //bad command
                        if (packetCount == 0)
                        {
                            FOutBuffer.RemoveAt(0);
                            index = 0;
                            continue;
                        }

                        // command packet not long enough
                        if (FOutBuffer.Count < packetCount)
                        {
                            break;
                        }

                        // command packet seems long enough
                        byte checksum = 0;
                        rtn = new List<byte>(packetCount);
                        for (int i = 0; i < packetCount; i++)
                        {
                            byte ch = FOutBuffer[i];
                            checksum += ch;
                            rtn.Add(ch);
                        }

                        FOutBuffer.RemoveRange(0, packetCount);
                        index = 0;
                        if (checksum == 0)
                        {
                            break;
                        }
                        // command packet bad checksum
                        rtn = null;
                        continue;
                    }
                    index++;
                }
                // Reached after a full scan found no start byte, so the remaining bytes are thrown
                // away.
                if (FOutBuffer.Count == index)
                {
                    FOutBuffer.Clear();
                }
            }
            return rtn;
        }

        /// <summary>
        /// Runs on a timer thread. Handlers read the input buffer under the same lock, and whatever
        /// they leave unread of the earlier replies is cleared afterwards; replies queued by the
        /// handler itself are kept.
        /// </summary>
        private void DoBpResponse(object state)
        {
            if (null != DataReceived)
            {
                lock (FLockObjectInputBuffer)
                {
                    // E.g. 10 bytes queued, the handler reads 6 and its own writes add 4: 8
                    // remain, 4 were added, so 4 old bytes are removed and the 4 new ones stay.
                    int addedBefore = FInBufferAddedCount;
                    DataReceived(this, null);
                    int addedDuring = FInBufferAddedCount - addedBefore;
                    FInBuffer.RemoveRange(0, Math.Max(0, FInBuffer.Count - addedDuring));
                }
            }
        }

        /// <summary>
        /// The timer is created idle on first use. Each call re-arms it as one-shot after 50 ms, so
        /// several replies in quick succession raise a single DataReceived.
        /// </summary>
        private void StartResponseTimer()
        {
            if (null == FTimerBpResponse)
            {
                FTimerBpResponse = new System.Threading.Timer(DoBpResponse, null, Timeout.Infinite, Timeout.Infinite);
            }
            FTimerBpResponse.Change(50, Timeout.Infinite);
        }

        /// <summary>
        /// Processes at most one packet per call and raises DataReceived only for commands that
        /// produced a reply.
        /// </summary>
        private void ProcessOutputBuffer()
        {
            List<byte> nextPacket = ExtractNextPacket();
            if (null == nextPacket)
            {
                return;
            }
            if (ProcessBpPacket(nextPacket))
            {
                StartResponseTimer();
            }
        }

        #endregion

    }

}
