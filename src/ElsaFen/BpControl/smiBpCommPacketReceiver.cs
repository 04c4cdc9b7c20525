using System;
using System.IO.Ports;
using System.Threading;
using ElsaFen;

namespace ElsaFen.BpControl
{
    // Factors that would make this out of date
    // 1) Disabling the deflate before the programming of the state table.

    // Stores all received characters from the BP.  This class is being used by the
    // SerialMonitorControl where it is reading the raw bytes as they are received.
    public class smiBpCommPacketReceiver
    {
        /// <summary>
        /// Size of the buffer used for each read from the port.
        /// </summary>
        private static readonly int fReceiveBufferSize = 70;

        /// <summary>
        /// Environment.TickCount wraps about every 49.7 days, so comparisons should use differences
        /// rather than absolute order.
        /// </summary>
        private long FLastBytesReceivedTick = 0;
        /// <summary>
        /// Nonzero until a start byte arrives; the start byte then reseeds the sum with its own
        /// value.
        /// </summary>
        private int FPacketChecksum = 0xFF;
        /// <summary>
        /// -1 means waiting for a start byte, 0 means the next byte is the length, and a positive
        /// value is the number of bytes still expected.
        /// </summary>
        private int FPacketLength = -1;
        private smiLogger FLogger = null;
        private smiRoundRobinPacketBuffer FPacketBuffer;

        /// <summary>
        /// previews the bytes that are received when the port is read
        /// </summary>
        public BufferEventHandler OnReceiveRawBpCharactersPreview;

        /// <summary>
        /// Set when the packet processing runs into a full packet.
        /// </summary>
        private ManualResetEvent FProcessingRequiredSignal;

        // Array of bytes captured in the Receive() call.
        private byte[] fReceiveBuffer = new byte[fReceiveBufferSize];

        public smiBpCommPacketReceiver(smiRoundRobinPacketBuffer aPacketBuffer,
            ManualResetEvent aProcessingRequiredSignal)
        {
            this.FProcessingRequiredSignal = aProcessingRequiredSignal;
            this.FPacketBuffer = aPacketBuffer;
        }


        public smiBpCommPacketReceiver( smiRoundRobinPacketBuffer aPacketBuffer,
            ManualResetEvent aProcessingRequiredSignal, smiLogger aLogger)
            : this(aPacketBuffer, aProcessingRequiredSignal)
        {
            this.FLogger = aLogger;
        }


        /// <summary>
        /// Used when it is receiving the packets from the BP to parse the incoming host
        /// packets from the BP.
        /// </summary>
        /// <param name="aCount">number of bytes from the receive bufer to handle.</param>
        /// <param name="aBytes">the receive buffer.</param>
        private void ProcessReceivedBytes(int aCount, byte[] aBytes)
        {
            for (int i = 0; i < aCount; ++i)
            {
                byte ByteValue = aBytes[i];

                // Every byte, including the start and length bytes and the final checksum byte,
                // adds to the sum; a valid packet's sum has a low byte of zero.
                this.FPacketChecksum += (int)ByteValue;

                // Start of protocol
                if (this.FPacketLength < 0)
                {
                    // Bytes outside a packet are dropped until a start character appears, which
                    // lets the receiver resynchronize after noise.
                    if (smiPacketConstants.cBpReceivePacketStartCharacter == (byte)ByteValue)
                    {
                        this.FPacketBuffer.WriterStartNewPacket(ByteValue);
                        this.FPacketLength = 0;
                        this.FPacketChecksum = (int)ByteValue;
                    }
                }

                // Length field
                else if (0 == this.FPacketLength)
                {
                    // Lengths at or above the maximum are rejected, and the receiver returns to
                    // searching for a start byte.
                    if ((byte)ByteValue < smiPacketConstants.cBpReceiveMaxPacketLength)
                    {
                        // Length is defined as including the length field, and
                        // we do not count the length field byte as received.
                        this.FPacketLength = (int)ByteValue - 2;
                        this.FPacketBuffer.WriterNextPacketByte(ByteValue);
                    }
                    else
                    {
                        // Packet is too large - likley due to packet length byte being corrupted.
                        this.FPacketLength = -1;
                    }
                }

                // Normal byte
                else
                {
                    this.FPacketBuffer.WriterNextPacketByte(ByteValue);
                    this.FPacketLength--;

                    if (0 == this.FPacketLength)
                    {
                        // Only the low 8 bits of the running sum are checked. A packet that fails
                        // this is dropped without being completed, and the next one overwrites its
                        // partial data.
                        if (0 == (byte)this.FPacketChecksum)
                        {
                            this.FPacketBuffer.WriterPacketComplete();

                            // Signal the worker thread that there is a full packet to process.
                            this.SignalProcessingRequired();
                            if (null != this.FProcessingRequiredSignal)
                            {
                                this.FProcessingRequiredSignal.Set();
                            }
                        }

                        // The receiver returns to start search whether or not the checksum passed.
                        this.FPacketLength = -1;
                    }
                }
            }
        }


        /// <summary>
        /// Signals the worker thread.
        /// </summary>
        private void SignalProcessingRequired()
        {
            if (null != this.FProcessingRequiredSignal)
            {
                this.FProcessingRequiredSignal.Set();
            }
        }


        /// <summary>
        /// A serial error may have lost bytes mid-packet, so the partial packet is abandoned rather
        /// than resumed.
        /// </summary>
        public void BpPortError(object sender, SerialErrorReceivedEventArgs e)
        {
            // Break the pattern, try to reach a known good state.

            this.ResetCurrentPacket();
        }


        /// <summary>
        /// Receives the serial data from the BP device.
        /// 
        /// Ports are currently set for 'Dtr On' and 'Rts Off'.
        /// </summary>
        /// <param name="sender">Local copy of the port to use.</param>
        /// <param name="e">Event arguments, not likely to be used.</param>
        public void ReceiveBPCharacters(object sender, SerialDataReceivedEventArgs e)
        {
            smiSerialPort port = sender as smiSerialPort;
            if (null == port)
            {
                return;
            }

            // The port is drained in chunks of at most the buffer size, and BytesToRead is checked
            // again after each chunk to pick up bytes that arrived meanwhile.
            int BytesToRead = port.BytesToRead;

            while (0 < BytesToRead)
            {
                if (BytesToRead > fReceiveBufferSize)
                {
                    BytesToRead = fReceiveBufferSize;
                }

                // The count passed on below is the number of bytes actually read.
                BytesToRead = port.Read(fReceiveBuffer, 0, BytesToRead);

                // Pass the serial characters to the observer before
                // passing them to the main thread.
                if (null != this.OnReceiveRawBpCharactersPreview)
                {
                    // The preview handler sees the whole 70-byte buffer, and only the first
                    // BytesToRead entries are fresh.
                    this.OnReceiveRawBpCharactersPreview(this, ref fReceiveBuffer);
                }

                this.ProcessReceivedBytes(BytesToRead, fReceiveBuffer);

                BytesToRead = port.BytesToRead;
                this.FLastBytesReceivedTick = Environment.TickCount;
            }
        }


        /// <summary>
        /// Some failure mode of the serial port has caused the bytes to come in in a manner
        /// that are inconsistant with the expected packets.  Break the pattern and hope
        /// a full packet comes in next time.
        /// </summary>
        public void ResetCurrentPacket()
        {
            // Must match the constructor's initial state, so that the next start byte begins a
            // clean packet.
            this.FPacketChecksum = 0xFF;
            this.FPacketLength = -1;
        }


        /// <summary>
        /// Tick at which inactivity failsafe special case comparisons can be made.
        /// </summary>
        public long LastBytesReceivedTick
        {
            get { return this.FLastBytesReceivedTick; }
        }


        public smiLogger Logger
        {
            get { return this.FLogger; }
            set { this.FLogger = value; }
        }


        public ManualResetEvent ProcessingRequiredSignal
        {
            set
            {
                if (this.FProcessingRequiredSignal != value)
                {
                    this.FProcessingRequiredSignal = value;
                }
            }
        }
    }
}
