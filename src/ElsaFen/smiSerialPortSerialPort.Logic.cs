/*
 * Adapts a System.IO.Ports.SerialPort to the smiSerialPort base type, and every override forwards
 * straight to the one wrapped port held in FSerialPort. Each constructor builds that port from its
 * arguments and then runs Initialize, which subscribes to the port's three events and applies
 * fixed timeouts, buffer sizes, handshake and encoding. The port's events are raised again through
 * this object's DataReceived, ErrorReceived and FPinChanged with this object as sender, so
 * subscribers never see the inner port. Open is the one member that does more than forward: after
 * opening, it hands the port and the data-received relay to smiSerialPortReader.Start.
 */
namespace ElsaFen
{
    using System.Text;
    using System.ComponentModel;
    using System.IO.Ports;

    public class smiSerialPortSerialPort : smiSerialPort
    {

        #region Field Declarations
        /// <summary>
        /// The wrapped port; each constructor assigns it once and nothing replaces it, so every
        /// forwarding member and every event relay works on the same instance.
        /// </summary>
        private SerialPort FSerialPort;
        #endregion

        #region Event Generation
        /// <summary>
        /// Raised from DoDataReceived, both when the wrapped port fires its own event and when
        /// smiSerialPortReader calls the relay that Open passes to it.
        /// </summary>
        public override event SerialDataReceivedEventHandler DataReceived;

        public override event SerialErrorReceivedEventHandler ErrorReceived;

        /// <summary>
        /// Passes the original event arguments on unchanged, with this wrapper as sender; when
        /// nobody has subscribed, the null check drops the event instead of throwing
        /// NullReferenceException.
        /// </summary>
        private void DoDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (DataReceived != null)
                DataReceived(this, e);
        }

        private void DoErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            if (ErrorReceived != null)
                ErrorReceived(this, e);
        }

        /// <summary>
        /// Pin changes go out through FPinChanged with this wrapper as sender, and only when it is
        /// non-null.
        /// </summary>
        private void DoPinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (FPinChanged != null)
                FPinChanged(this, e);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// This constructor calls Initialize like the others, so the events are hooked up and the
        /// timeouts, buffer sizes, handshake and encoding are set.
        /// </summary>
        public smiSerialPortSerialPort(IContainer container)
        {
            // SerialPort(IContainer) adds the new port component to the given container.
            this.FSerialPort = new System.IO.Ports.SerialPort(container);
            // Initialize reads FSerialPort at once, so it has to run after the field is assigned.
            Initialize();
        }

        private void Initialize()
        {
            // SerialPort raises these events on a secondary thread, so handlers attached to the
            // wrapper's events run there too and not on the UI thread.
            FSerialPort.DataReceived += new SerialDataReceivedEventHandler(DoDataReceived);
            FSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(DoErrorReceived);
            FSerialPort.PinChanged += new SerialPinChangedEventHandler(DoPinChanged);
            // Timeouts are in milliseconds, so a Read or Write that cannot finish within 200 ms
            // throws TimeoutException instead of blocking.
            FSerialPort.WriteTimeout = 200;
            // The 500-byte buffer sizes are set here because SerialPort rejects changes to them
            // once the port is open.
            FSerialPort.WriteBufferSize = 500;
            FSerialPort.ReadBufferSize = 500;
            FSerialPort.ReadTimeout = 200;
            // A threshold of 1 has DataReceived raised as soon as any byte is waiting; when
            // smiSerialPortReader.IsEventMissing is true the threshold is left as it is.
            if (!smiSerialPortReader.IsEventMissing)
                FSerialPort.ReceivedBytesThreshold = 1;
            // No flow control and ASCII text: Write, WriteLine and the string reads encode one
            // byte per character, and characters outside the 7-bit range become '?'.
            FSerialPort.Handshake = Handshake.None;
            FSerialPort.Encoding = Encoding.ASCII;
        }

        /// <summary>
        /// These constructors differ only in which SerialPort constructor they call; any setting
        /// that is not passed keeps the SerialPort default, and each one ends with the same
        /// Initialize call.
        /// </summary>
        public smiSerialPortSerialPort()
        {
            this.FSerialPort = new System.IO.Ports.SerialPort();
            Initialize();
        }

        public smiSerialPortSerialPort(string portName)
        {
            this.FSerialPort = new System.IO.Ports.SerialPort(portName);
            Initialize();
        }

        public smiSerialPortSerialPort(string portName, int baudRate)
        {
            this.FSerialPort = new System.IO.Ports.SerialPort(portName, baudRate);
            Initialize();
        }

        public smiSerialPortSerialPort(string portName, int baudRate, Parity parity)
        {
            this.FSerialPort = new System.IO.Ports.SerialPort(portName, baudRate, parity);
            Initialize();
        }

        public smiSerialPortSerialPort(string portName, int baudRate, Parity parity, int dataBits)
        {
            this.FSerialPort = new System.IO.Ports.SerialPort(portName, baudRate, parity, dataBits);
            Initialize();
        }

        public smiSerialPortSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            this.FSerialPort = new System.IO.Ports.SerialPort(portName, baudRate, parity, dataBits, stopBits);
            Initialize();
        }
        #endregion

        #region Properties
        /// <summary>
        /// SerialPort throws InvalidOperationException when BaseStream is read while the port is
        /// closed.
        /// </summary>
        public override System.IO.Stream BaseStream
        {
            get { return this.FSerialPort.BaseStream; }
        }

        public override int BaudRate
        {
            get { return this.FSerialPort.BaudRate; }
            set { this.FSerialPort.BaudRate = value; }
        }

        public override bool BreakState
        {
            get { return this.FSerialPort.BreakState; }
            set { this.FSerialPort.BreakState = value; }
        }

        public override int BytesToRead
        {
            get { return this.FSerialPort.BytesToRead; }
        }

        public override int BytesToWrite
        {
            get { return this.FSerialPort.BytesToWrite; }
        }

        public override bool CDHolding
        {
            get { return this.FSerialPort.CDHolding; }
        }

        public override bool CtsHolding
        {
            get { return this.FSerialPort.CtsHolding; }
        }

        public override int DataBits
        {
            get { return this.FSerialPort.DataBits; }
            set { this.FSerialPort.DataBits = value; }
        }

        public override bool DiscardNull
        {
            get { return this.FSerialPort.DiscardNull; }
            set { this.FSerialPort.DiscardNull = value; }
        }

        public override bool DsrHolding
        {
            get { return this.FSerialPort.DsrHolding; }
        }

        public override bool DtrEnable
        {
            get { return this.FSerialPort.DtrEnable; }
            set { this.FSerialPort.DtrEnable = value; }
        }

        public override Encoding Encoding
        {
            get { return this.FSerialPort.Encoding; }
            set { this.FSerialPort.Encoding = value; }
        }

        public override Handshake Handshake
        {
            get { return this.FSerialPort.Handshake; }
            set { this.FSerialPort.Handshake = value; }
        }

        public override bool IsOpen
        {
            get { return this.FSerialPort.IsOpen; }
        }

        public override string NewLine
        {
            get { return this.FSerialPort.NewLine; }
            set { this.FSerialPort.NewLine = value; }
        }

        public override Parity Parity
        {
            get { return this.FSerialPort.Parity; }
            set { this.FSerialPort.Parity = value; }
        }

        public override byte ParityReplace
        {
            get { return this.FSerialPort.ParityReplace; }
            set { this.FSerialPort.ParityReplace = value; }
        }

        /// <summary>
        /// PortName cannot change while the port is open; SerialPort throws
        /// InvalidOperationException if you try.
        /// </summary>
        public override string PortName
        {
            get { return this.FSerialPort.PortName; }
            set { this.FSerialPort.PortName = value; }
        }

        /// <summary>
        /// Replaces Initialize's 500-byte value, and setting it while the port is open throws
        /// InvalidOperationException.
        /// </summary>
        public override int ReadBufferSize
        {
            get { return this.FSerialPort.ReadBufferSize; }
            set { this.FSerialPort.ReadBufferSize = value; }
        }

        public override int ReadTimeout
        {
            get { return this.FSerialPort.ReadTimeout; }
            set { this.FSerialPort.ReadTimeout = value; }
        }

        /// <summary>
        /// SerialPort rejects values below 1 with ArgumentOutOfRangeException.
        /// </summary>
        public override int ReceivedBytesThreshold
        {
            get { return this.FSerialPort.ReceivedBytesThreshold; }
            set { this.FSerialPort.ReceivedBytesThreshold = value; }
        }

        public override bool RtsEnable
        {
            get { return this.FSerialPort.RtsEnable; }
            set { this.FSerialPort.RtsEnable = value; }
        }

        public override StopBits StopBits
        {
            get { return this.FSerialPort.StopBits; }
            set { this.FSerialPort.StopBits = value; }
        }

        public override int WriteBufferSize
        {
            get { return this.FSerialPort.WriteBufferSize; }
            set { this.FSerialPort.WriteBufferSize = value; }
        }

        public override int WriteTimeout
        {
            get { return this.FSerialPort.WriteTimeout; }
            set { this.FSerialPort.WriteTimeout = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The subscriptions made in Initialize stay in place after Close, so the wrapper can be
        /// opened again and its events are still relayed.
        /// </summary>
        public override void Close()
        {
            this.FSerialPort.Close();
        }

        public override void DiscardInBuffer()
        {
            this.FSerialPort.DiscardInBuffer();
        }

        public override void DiscardOutBuffer()
        {
            this.FSerialPort.DiscardOutBuffer();
        }

        public override void Dispose()
        {
            this.FSerialPort.Dispose();
        }

        /// <summary>
        /// The port must be open before it is passed on, so if opening throws (for example when the
        /// port name does not exist or is already in use), smiSerialPortReader.Start is never
        /// reached.
        /// </summary>
        public override void Open()
        {
            this.FSerialPort.Open();
            smiSerialPortReader.Start(this.FSerialPort, DoDataReceived);
        }

        /// <summary>
        /// Copies up to count bytes that have already arrived and returns how many were copied, and
        /// it throws TimeoutException if nothing arrives within ReadTimeout.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.FSerialPort.Read(buffer, offset, count);
        }

        public override int Read(char[] buffer, int offset, int count)
        {
            return this.FSerialPort.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return this.FSerialPort.ReadByte();
        }

        /// <summary>
        /// Returns a single character, decoded with the ASCII encoding, as an int.
        /// </summary>
        public override int ReadChar()
        {
            return this.FSerialPort.ReadChar();
        }

        /// <summary>
        /// Returns at once with whatever is buffered, which may be an empty string.
        /// </summary>
        public override string ReadExisting()
        {
            return this.FSerialPort.ReadExisting();
        }

        /// <summary>
        /// Blocks until the NewLine text arrives or ReadTimeout runs out, and the NewLine text is
        /// left out of the result.
        /// </summary>
        public override string ReadLine()
        {
            return this.FSerialPort.ReadLine();
        }

        public override string ReadTo(string value)
        {
            return this.FSerialPort.ReadTo(value);
        }

        /// <summary>
        /// Throws TimeoutException if the bytes cannot be handed off within WriteTimeout.
        /// </summary>
        public override void Write(string text)
        {
            this.FSerialPort.Write(text);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.FSerialPort.Write(buffer, offset, count);
        }

        public override void Write(char[] buffer, int offset, int count)
        {
            this.FSerialPort.Write(buffer, offset, count);
        }

        /// <summary>
        /// Sends the current NewLine value right after the text.
        /// </summary>
        public override void WriteLine(string text)
        {
            this.FSerialPort.WriteLine(text);
        }
        #endregion
    }
}
