/*
 * Decodes a pulse-oximeter stream read from serial port COM2 at 9600 baud, 8 data bits, no parity
 * and one stop bit. Incoming bytes collect in a 10-byte buffer, which ReceiveSpO2Characters scans
 * for 3-byte packets and turns into heart rate, SpO2 and sensor status flags exposed through
 * properties. A callback set with SetOnInitialSpO2Reading fires on the first packet found and is
 * then cleared, so later packets update the readings instead. Stop makes the handler drop all
 * further data, and Dispose calls Stop and Close before unhooking the port events and releasing
 * the port.
 */
using System;
using System.IO.Ports;

namespace ElsaFen.BpControl
{
    /// <summary>
    /// Description of smiSpO2Control.
    /// </summary>
    public class smiSpO2Control
    {
        /// <summary>
        /// Signature of the one-shot callback that ReceiveSpO2Characters invokes when it finds a
        /// packet while a callback is set.
        /// </summary>
        public delegate void OnInitialReadingDelegate();
        private OnInitialReadingDelegate OnInitialSpO2Reading;

        bool FIsHeartRateAvailable;
        /// <summary>
        /// Set to DateTime.Now.Ticks after the first-packet callback fires and after each pass of
        /// the read loop that does not return early.
        /// </summary>
        private Int64 FLastBytesReceivedTick;
        /// <summary>
        /// Count of valid bytes at the start of FReceiveBuffer and the offset where the next read
        /// lands; it is kept between DataReceived events so a packet split across events can be
        /// completed.
        /// </summary>
        private int FNextBufferIndex;
        /// <summary>
        /// Starts true; once Stop clears it, ReceiveSpO2Characters returns without reading the
        /// port.
        /// </summary>
        private bool FIsRunning = true;
        private byte[] FReceiveBuffer = new byte[10];
        /// <summary>
        /// Must match the length of FReceiveBuffer, since reads are clamped to this size.
        /// </summary>
        private readonly int FReceiveBufferSize = 10;
        private SerialPort FSerialPort;

        public smiSpO2Control()
        {
            // The port is only configured here; Open opens it.
            FSerialPort = new SerialPort("COM2", 9600, Parity.None, 8, StopBits.One);
            FSerialPort.DataReceived +=
                new System.IO.Ports.SerialDataReceivedEventHandler(ReceiveSpO2Characters);
            FSerialPort.ErrorReceived +=
                new System.IO.Ports.SerialErrorReceivedEventHandler(SpO2PortError);
            // Starts with both readings at smiReading.cValueNotAvailable and every new flag
            // raised.
            ResetData();
        }

        #region Dispose pattern

        private bool disposed = false;

        // protected to prevent finalizing of derived class, allow derived class to dispose
        protected virtual void Dispose(bool aIsDisposing)
        {
            // Only the first call with aIsDisposing true unhooks and releases the port; disposed
            // is set on every call, so a first call with false also blocks any later release.
            if (!disposed)
            {
                if (aIsDisposing)
                {
                    // previously written code in destructor
                    FSerialPort.DataReceived -=
                      new System.IO.Ports.SerialDataReceivedEventHandler(ReceiveSpO2Characters);
                    FSerialPort.ErrorReceived -=
                              new System.IO.Ports.SerialErrorReceivedEventHandler(SpO2PortError);
                    FSerialPort.Dispose();
                    // Clearing the field makes Open and Close do nothing afterwards, as both test
                    // for null.
                    FSerialPort = null;
                }
            }
            disposed = true;
        }

        #endregion

        #region smiSpO2ControlPort Implementation

        public void SetOnInitialSpO2Reading(OnInitialReadingDelegate aDelegate)
        {
            // Replaces any callback already waiting; passing null means the next packet is decoded
            // rather than reported through the callback.
            OnInitialSpO2Reading = aDelegate;
        }

        public void Close()
        {
            // Does nothing when the port is already closed or has been released by Dispose.
            if ((FSerialPort != null) && FSerialPort.IsOpen)
            {
                FSerialPort.Close();
            }
        }

        public void Dispose()
        {
            // With Stop first, a DataReceived event arriving during shutdown returns without
            // reading the port.
            Stop();
            Close();
            Dispose(true);
            GC.SuppressFinalize(this);
            
        }

        public void Open()
        {
            if ((FSerialPort != null) && !FSerialPort.IsOpen)
            {
                FSerialPort.Open();
                // The port and ReceiveSpO2Characters are also handed to smiSerialPortReader.Start,
                // in addition to the DataReceived subscription made in the constructor.
                smiSerialPortReader.Start(FSerialPort, ReceiveSpO2Characters);
            }
        }

        /// <summary>
        /// Reads the waiting bytes into FReceiveBuffer after the FNextBufferIndex bytes already
        /// held, then scans backward from the newest complete 3-byte window for a packet start: a
        /// first byte with bit 7 set followed by two bytes with bit 7 clear. A packet either fires
        /// the pending initial-reading callback or updates the readings; otherwise the last two
        /// buffered bytes are kept and the loop reads again while bytes remain.
        /// </summary>
        public void ReceiveSpO2Characters(Object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort lPort = sender as SerialPort;
            if (!FIsRunning)
            {
                return;
            }

            if (lPort == null)
            {
                return;
            }

            int lByteCount = lPort.BytesToRead;

            while (lByteCount > 0)
            {
                // Clamps the read to the free space in the buffer, e.g. with 8 bytes held and 5
                // waiting only 2 are read.
                if (FNextBufferIndex + lByteCount > FReceiveBufferSize)
                {
                    lByteCount = FReceiveBufferSize - FNextBufferIndex;
                }

                // Read may return fewer bytes than asked; the returned count is what advances
                // FNextBufferIndex.
                lByteCount = lPort.Read(FReceiveBuffer, FNextBufferIndex, lByteCount);

                FNextBufferIndex = FNextBufferIndex + lByteCount;

                // From here lByteCount holds the number of buffered bytes rather than bytes to
                // read; the two-byte shift below uses it.
                lByteCount = FNextBufferIndex;

                // See if we got a full packet yet
                if (FNextBufferIndex < PACKET_SIZE)
                {
                    // With fewer than 3 bytes held, they are kept and the handler waits for the
                    // next DataReceived event.
                    return;
                }

                // see if we can find a packet
                int lIndex = FNextBufferIndex - PACKET_SIZE;

                // The scan starts at the last index that still leaves room for 3 bytes, e.g. 7
                // when 10 bytes are held, and moves toward 0.
                while (lIndex >= 0)
                {
                    if (((FReceiveBuffer[lIndex] & 0x80) != 0) &&
                        ((FReceiveBuffer[lIndex + 1] & 0x80) == 0) &&
                        ((FReceiveBuffer[lIndex + 2] & 0x80) == 0))
                    {
                        // found a packet
                        if (OnInitialSpO2Reading != null)
                        {
                            // The first packet after SetOnInitialSpO2Reading only signals that the
                            // device is sending; its values are not decoded, the callback is
                            // cleared and all readings are reset.
                            OnInitialSpO2Reading();
                            OnInitialSpO2Reading = null;
                            ResetData();
                            FLastBytesReceivedTick = DateTime.Now.Ticks;
                            return;
                        }

                        // Bits 6 to 2 of the first byte are status flags; bits 1 and 0 are the top
                        // of the heart rate.
                        FIsSensorDisconnect = ((FReceiveBuffer[lIndex] & 0x40) != 0);
                        FIsOutOfTrack = ((FReceiveBuffer[lIndex] & 0x20) != 0);
                        FIsLowPerfusion = ((FReceiveBuffer[lIndex] & 0x10) != 0);
                        FIsMarginalPerfusion = ((FReceiveBuffer[lIndex] & 0x8) != 0);
                        FIsArtifact = ((FReceiveBuffer[lIndex] & 0x4) != 0);
                        // Heart rate is 9 bits, the low 2 bits of the first byte above the 7 bits
                        // of the second, e.g. 0x81 then 0x10 gives (1 << 7) + 16 = 144.
                        int lHeartRate = ((FReceiveBuffer[lIndex] & 0x3) << 7) + FReceiveBuffer[lIndex + 1];
                        // 511 has all nine bits set and is reported as smiReading.cValueUndefined,
                        // leaving IsHeartRateAvailable unchanged.
                        if (lHeartRate == 511)
                        {
                            HeartRate = smiReading.cValueUndefined;
                        }
                        else
                        {
                            HeartRate = lHeartRate;
                            // Stays true until ResetData, even if later packets carry 511.
                            FIsHeartRateAvailable = true;
                        }

                        int lSpO2 = FReceiveBuffer[lIndex + 2];
                        // Values above 100 map to smiReading.cValueUndefined; the SpO2 setter
                        // applies the same rule.
                        if (lSpO2 > 100)
                        {
                            SpO2 = smiReading.cValueUndefined;
                        }
                        else
                        {
                            SpO2 = lSpO2;
                        }
                        // Sets FIsNew; IsNew also reports true while either per-value flag is set.
                        IsNew = true;

                        // FNextBufferIndex is still nonzero only when the packet sat at the first
                        // index scanned; the buffer is then emptied and the handler returns.
                        if (FNextBufferIndex > 0)
                        {
                            FNextBufferIndex = 0;
                            return;
                        }

                        // A packet found at a later index leaves the scan and falls through to the
                        // two-byte shift below.
                        break;
                    }
                    else
                    {
                        // Each miss also sets FNextBufferIndex to 0 before the next, lower index
                        // is tried.
                        lIndex--;
                        FNextBufferIndex = 0;
                    }
                }

                // I'll assume that lByteCount is >= PACKET_SIZE because of the check above
                // copy in some bytes to see if we can find a complete packet
                FReceiveBuffer[0] = FReceiveBuffer[lByteCount - 2];
                FReceiveBuffer[1] = FReceiveBuffer[lByteCount - 1];

                // The two moved bytes count as held, e.g. bytes 8 and 9 of a full 10-byte buffer
                // now sit at 0 and 1, so the next read appends after them and a packet split
                // across reads can still be completed.
                FNextBufferIndex = 2;

                // Get the count of bytes again.
                lByteCount = lPort.BytesToRead;

                FLastBytesReceivedTick = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// Puts both readings back to smiReading.cValueNotAvailable and raises every new flag so
        /// the next reader sees a change; the sensor-disconnect flag is left as it was.
        /// </summary>
        public void ResetData()
        {
            FHeartRate = smiReading.cValueNotAvailable;
            FIsNewHeartRate = true;

            FSpO2 = smiReading.cValueNotAvailable;
            FIsNewSpO2 = true;

            FIsArtifact = false;
            FIsLowPerfusion = false;
            FIsMarginalPerfusion = false;
            FIsOutOfTrack = false;

            FIsNew = true;

            FIsHeartRateAvailable = false;
        }

        public void SpO2PortError(Object sender, SerialErrorReceivedEventArgs e)
        {
        }

        public void Stop()
        {
            // Only clears FIsRunning; the port stays open until Close.
            FIsRunning = false;
        }

        int FHeartRate;
        /// <summary>
        /// The setter marks the heart rate as new only when the value actually changes.
        /// </summary>
        public int HeartRate
        {
            get { return FHeartRate; }
            set
            {
                if (FHeartRate != value)
                {
                    FHeartRate = value;
                    FIsNewHeartRate = true;
                }
            }
        }

        bool FIsArtifact;
        public bool IsArtifact
        {
            get { return FIsArtifact; }
            set
            {
                if (FIsArtifact != value)
                {
                    FIsArtifact = value;
                }
            }
        }

        /// <summary>
        /// Read-only; true once a packet has carried a heart rate other than 511 since the last
        /// ResetData.
        /// </summary>
        public bool IsHeartRateAvailable
        {
            get
            {
                return FIsHeartRateAvailable;
            }
        }

        bool FIsLowPerfusion;
        public bool IsLowPerfusion
        {
            get { return FIsLowPerfusion; }
            set
            {
                if (FIsLowPerfusion != value)
                {
                    FIsLowPerfusion = value;
                }
            }
        }

        bool FIsMarginalPerfusion;
        public bool IsMarginalPerfusion
        {
            get { return FIsMarginalPerfusion; }
            set
            {
                if (FIsMarginalPerfusion != value)
                {
                    FIsMarginalPerfusion = value;
                }
            }
        }

        bool FIsNew;
        /// <summary>
        /// Reading gives true while any of FIsNew, FIsNewSpO2 or FIsNewHeartRate is set, but the
        /// setter changes only FIsNew, so assigning false leaves IsNew true until the other two
        /// flags are cleared as well.
        /// </summary>
        public bool IsNew
        {
            get { return (FIsNew || FIsNewSpO2 || FIsNewHeartRate); }
            set
            {
                if (FIsNew != value)
                {
                    FIsNew = value;
                }
            }
        }

        bool FIsNewHeartRate;
        /// <summary>
        /// Raised by the HeartRate setter on change and by ResetData; no code here clears it, so a
        /// reader must set it false itself.
        /// </summary>
        public bool IsNewHeartRate
        {
            get { return FIsNewHeartRate; }
            set
            {
                if (FIsNewHeartRate != value)
                {
                    FIsNewHeartRate = value;
                }
            }
        }

        bool FIsNewSpO2;
        public bool IsNewSpO2
        {
            get { return FIsNewSpO2; }
            set
            {
                if (FIsNewSpO2 != value)
                {
                    FIsNewSpO2 = value;
                }
            }
        }

        bool FIsOutOfTrack;
        public bool IsOutOfTrack
        {
            get { return FIsOutOfTrack; }
            set
            {
                if (FIsOutOfTrack != value)
                {
                    FIsOutOfTrack = value;
                }
            }
        }

        bool FIsSensorDisconnect;
        public bool IsSensorDisconnect
        {
            get { return FIsSensorDisconnect; }
            set
            {
                if (FIsSensorDisconnect != value)
                {
                    FIsSensorDisconnect = value;
                }
            }
        }

        private int FSpO2 = smiReading.cValueNotAvailable;
        /// <summary>
        /// On a change, values above 100 are stored as smiReading.cValueUndefined and FIsNewSpO2 is
        /// raised.
        /// </summary>
        public int SpO2
        {
            get { return FSpO2; }
            set
            {
                if (FSpO2 != value)
                {
                    if (value > 100)
                    {
                        FSpO2 = smiReading.cValueUndefined;
                    }
                    else
                    {
                        FSpO2 = value;
                    }
                    FIsNewSpO2 = true;
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// One packet is 3 bytes: the status and heart-rate-high byte with bit 7 set, then the
        /// heart-rate-low and SpO2 bytes with bit 7 clear.
        /// </summary>
        private const int PACKET_SIZE = 3;

        #endregion

    }
}
