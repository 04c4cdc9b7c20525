/*
 * Wraps a serial port set to 8 data bits, no parity, one stop bit and no handshake, with 200 ms
 * read and write timeouts and 500-byte buffers. Received bytes are read in one block, optionally
 * rewritten by OnTransformReceiveData and passed to OnReceiveData, and this link is registered
 * with Program as the stress system link. Send drops any backlog above half the write buffer,
 * optionally rewrites the outgoing bytes through OnTransformSendData and writes them, ignoring
 * failures. Open and SetPortParameters both hand the port to smiSerialPortReader.Start with the
 * same handler used for DataReceived.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace TangoUI
{
    class smiSerialCommLink: SendBytes
    {
        #region Members

        System.IO.Ports.SerialPort FSerialPort;
        public ProcessBytesDelegate OnReceiveData = null;
        /// <summary>
        /// Called with the count and array by reference, so it may change the length or substitute
        /// a new array before OnReceiveData sees them.
        /// </summary>
        public TransformBytesDelegate OnTransformReceiveData = null;
        public TransformBytesDelegate OnTransformSendData = null;
        
        #endregion
        #region Constructor

        public smiSerialCommLink(string aPortName, int aBuadRate, ProcessBytesDelegate aOnReceiveBytes)
        {
            FSerialPort = new SerialPort(aPortName, aBuadRate, Parity.None, 8, StopBits.One);
            FSerialPort.DataReceived +=
                new System.IO.Ports.SerialDataReceivedEventHandler(DoDataReceived);
            OnReceiveData = aOnReceiveBytes;
            FSerialPort.WriteTimeout = 200; // ms
            FSerialPort.WriteBufferSize = 500;
            FSerialPort.ReadBufferSize = 500;
            // if nothing read after 200 ms, it is an error
            FSerialPort.ReadTimeout = 200; // ms
            // when this is set to 1, the timeout doesn't work
            if (!ElsaFen.smiSerialPortReader.IsEventMissing)
                FSerialPort.ReceivedBytesThreshold = 1; // 1 byte
            FSerialPort.Handshake = Handshake.None;
        }

        #endregion

        #region Public Interface

        public void Open()
        {
            if (!FSerialPort.IsOpen)
            {
                FSerialPort.Open();
            }
            // Runs even when the port was already open, so each call passes the port to
            // smiSerialPortReader.Start again.
            ElsaFen.smiSerialPortReader.Start(FSerialPort, DoDataReceived);
        }

        public void Close()
        {
            if (FSerialPort.IsOpen)
            {
                FSerialPort.Close();
            }
        }

        public bool IsOpen()
        {
            return FSerialPort.IsOpen;
        }

        /// <summary>
        /// Closes the port if needed, applies the new settings and always reopens it, so the port
        /// is open afterwards even if it was closed before the call.
        /// </summary>
        public void SetPortParameters(int aBaudRate, System.IO.Ports.Parity aParity, int aDataBits, System.IO.Ports.StopBits aStopBits)
        {
            if (FSerialPort.IsOpen)
            {
                FSerialPort.Close();
            }

            FSerialPort.BaudRate = aBaudRate;
            FSerialPort.Parity = aParity;
            FSerialPort.DataBits = aDataBits;
            FSerialPort.StopBits = aStopBits;

            FSerialPort.Open();
            ElsaFen.smiSerialPortReader.Start(FSerialPort, DoDataReceived);
        }

        /// <summary>
        /// Handlers are only added here, so calling this twice with the same handler runs it twice
        /// per error.
        /// </summary>
        public void SetErrorReceivedHandler(System.IO.Ports.SerialErrorReceivedEventHandler aErrorReceivedHandler)
        {
            FSerialPort.ErrorReceived += aErrorReceivedHandler;
        }

        public int WriteBufferSize
        {
            get
            {
                return FSerialPort.WriteBufferSize;
            }
        }

        public int BytesToWrite
        {
            get
            {
                return FSerialPort.BytesToWrite;
            }
        }

        public void DiscardOutBuffer()
        {
            FSerialPort.DiscardOutBuffer();
        }

        public Encoding Encoding
        {
            get
            {
                return FSerialPort.Encoding;
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Reads every byte reported by BytesToRead into a new array of that size; Read may return
        /// fewer, and the returned count, not the array length, is what is passed on.
        /// </summary>
        private void DoDataReceived(Object aSender,
          System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            SerialPort lPort = aSender as SerialPort;
            if (lPort == null)
            {
                // not a serial port?
                return;
            }

            int lByteCount = lPort.BytesToRead;
            byte[] lBytes = new byte[lByteCount];
            lByteCount = lPort.Read(lBytes, 0, lByteCount);

            if (OnTransformReceiveData != null)
            {
                // The transform is skipped for empty reads, but OnReceiveData is still called with
                // a count of 0.
                if (lByteCount > 0)
                {
                    uint lCount = (uint)lByteCount;
                    OnTransformReceiveData(ref lCount, ref lBytes);
                    lByteCount = (int)lCount;
                }
            }

            if (OnReceiveData != null)
            {
                // Whenever data arrives on a link other than Program.FStressSerialPort, this link
                // is passed to Program.SetStressSystemCommLink.
                if (!ReferenceEquals(this, Program.FStressSerialPort))
                {
                    Program.SetStressSystemCommLink(this, false);
                }
                OnReceiveData((uint)lByteCount, lBytes);
            }
        }

        /// <summary>
        /// aOffset and aCount are cast to int; any exception from the write, such as a timeout
        /// after 200 ms, is discarded and the call returns normally.
        /// </summary>
        public void Send(UInt32 aOffset, UInt32 aCount, byte[] aBytes)
        {
            try
            {
                // for some reason, what takes 30 ms to write when the buffer is 
                // full, takes 500 ms to write when the buffer is half full.
                if (FSerialPort.BytesToWrite > (FSerialPort.WriteBufferSize >> 1))
                {
                    // With the 500-byte buffer, more than 250 pending bytes causes everything
                    // still queued to be thrown away before the new data is written.
                    FSerialPort.DiscardOutBuffer();
                }
                if (OnTransformSendData != null)
                {
                    // The transform may change aCount and replace aBytes; the write uses the
                    // values it leaves, with aOffset unchanged.
                    OnTransformSendData(ref aCount, ref aBytes);
                }
                FSerialPort.Write(aBytes, (int)aOffset, (int)aCount);
            }
            catch
            {
                // swallow it, this is if the port fails to send
            }
        }

        #endregion
    }
}
