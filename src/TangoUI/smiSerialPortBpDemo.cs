/*
 * Presents a tmdBpDemo port through the smiSerialPort interface. Each constructor creates the
 * inner port with the same arguments and subscribes to its DataReceived and ErrorReceived events.
 * The private handlers then raise those events again with this wrapper as the sender. Stream
 * access, buffer, read, write and open or close calls are passed to the inner port. The
 * configuration and line-state properties read and write only fields of this class.
 */
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using ElsaFen;
using System.IO;

namespace TangoUI
{
	public class smiSerialPortBpDemo : smiSerialPort
	{
		/// <summary>
		/// Backing fields for the configuration properties. Their values exist only in this object
		/// and are never copied to or from FSerialPort.
		/// </summary>
		private int FBaudRate = 0;
		private bool FBreakState = false;
		private bool FCDHolding = false;
		private bool FCtsHolding = false;
		private int FDataBits = 0;
		private bool FDiscardNull = false;
		private bool FDsrHolding = false;
		private bool FDtrEnable = false;
		/// <summary>
		/// Starts as the platform's default encoding, not a value read from the inner port.
		/// </summary>
		private System.Text.Encoding FEncoding = System.Text.Encoding.Default;
		private Handshake FHandshake = Handshake.None;
		private string FNewLine = string.Empty;
		private Parity FParity = Parity.None;
		private byte FParityReplace = 0;
		private string FPortName = string.Empty;
		private int FReadBufferSize = 0;
		private int FReadTimeout = 0;
		private int FReceivedBytesThreshold = 0;
		private bool FRtsEnable = false;
		/// <summary>
		/// Every constructor assigns this, so the forwarding members rely on it being non-null.
		/// </summary>
		private tmdBpDemo FSerialPort = null;
		private StopBits FStopBits = StopBits.None;
		private int FWriteBufferSize = 0;
		private int FWriteTimeout = 0;

		/// <summary>
		/// These are raised only through DoDataReceived and DoErrorReceived, when the inner port
		/// raises its own events.
		/// </summary>
		public override event SerialDataReceivedEventHandler DataReceived;
		public override event SerialErrorReceivedEventHandler ErrorReceived;



		/// <summary>
		/// Like the other constructors, subscribes to DataReceived and ErrorReceived on the inner
		/// demo port so events raised there reach this wrapper's handlers.
		/// </summary>
		public smiSerialPortBpDemo(System.ComponentModel.IContainer container)
		{
			this.FSerialPort = new tmdBpDemo(container);
			this.FSerialPort.DataReceived += new SerialDataReceivedEventHandler(this.DoDataReceived);
			this.FSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(this.DoErrorReceived);
		}


		/// <summary>
		/// The null check skips raising the event when no handler is attached. Subscribers receive
		/// this wrapper as sender, not the inner port.
		/// </summary>
		private void DoDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			if (DataReceived != null)
				DataReceived(this, e);
		}

		/// <summary>
		/// Follows the same pattern as DoDataReceived for error events.
		/// </summary>
		private void DoErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
		{
			if (ErrorReceived != null)
				ErrorReceived(this, e);
		}

		/// <summary>
		/// Each overload differs only in the arguments passed to the tmdBpDemo constructor. The
		/// event wiring is identical in all of them.
		/// </summary>
		public smiSerialPortBpDemo()
		{
			this.FSerialPort = new tmdBpDemo();
			this.FSerialPort.DataReceived += new SerialDataReceivedEventHandler(this.DoDataReceived);
			this.FSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(this.DoErrorReceived);
		}

		public smiSerialPortBpDemo(string portName)
		{
			this.FSerialPort = new tmdBpDemo(portName);
			this.FSerialPort.DataReceived += new SerialDataReceivedEventHandler(this.DoDataReceived);
			this.FSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(this.DoErrorReceived);
		}

		public smiSerialPortBpDemo(string portName, int baudRate)
		{
			this.FSerialPort = new tmdBpDemo(portName, baudRate);
			this.FSerialPort.DataReceived += new SerialDataReceivedEventHandler(this.DoDataReceived);
			this.FSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(this.DoErrorReceived);
		}

		public smiSerialPortBpDemo(string portName, int baudRate, Parity parity)
		{
			this.FSerialPort = new tmdBpDemo(portName, baudRate, parity);
			this.FSerialPort.DataReceived += new SerialDataReceivedEventHandler(this.DoDataReceived);
			this.FSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(this.DoErrorReceived);
		}

		public smiSerialPortBpDemo(string portName, int baudRate, Parity parity, int dataBits)
		{
			this.FSerialPort = new tmdBpDemo(portName, baudRate, parity, dataBits);
			this.FSerialPort.DataReceived += new SerialDataReceivedEventHandler(this.DoDataReceived);
			this.FSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(this.DoErrorReceived);
		}

		public smiSerialPortBpDemo(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
		{
			this.FSerialPort = new tmdBpDemo(portName, baudRate, parity, dataBits, stopBits);
			this.FSerialPort.DataReceived += new SerialDataReceivedEventHandler(this.DoDataReceived);
			this.FSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(this.DoErrorReceived);
		}

		/// <summary>
		/// Read-only, and taken live from the inner port on every access.
		/// </summary>
		public override System.IO.Stream BaseStream
		{
			get
			{
				return this.FSerialPort.BaseStream;
			}
		}

		/// <summary>
		/// The setter stores the value here only, so it does not change the inner port's speed.
		/// </summary>
		public override int BaudRate
		{
			get
			{
				return FBaudRate;
			}
			set
			{
				FBaudRate = value;
			}
		}

		public override bool BreakState
		{
			get
			{
				return FBreakState;
			}
			set
			{
				FBreakState = value;
			}
		}

		/// <summary>
		/// This and BytesToWrite report the inner port's live buffer counts.
		/// </summary>
		public override int BytesToRead
		{
			get
			{
				return this.FSerialPort.BytesToRead;
			}
		}

		public override int BytesToWrite
		{
			get
			{
				return this.FSerialPort.BytesToWrite;
			}
		}

		/// <summary>
		/// The line-state getters have no setter and no code assigns their fields, so they return
		/// false.
		/// </summary>
		public override bool CDHolding
		{
			get
			{
				return FCDHolding;
			}
		}

		public override bool CtsHolding
		{
			get
			{
				return FCtsHolding;
			}
		}

		public override int DataBits
		{
			get
			{
				return FDataBits;
			}
			set
			{
				FDataBits = value;
			}
		}

		public override bool DiscardNull
		{
			get
			{
				return FDiscardNull;
			}
			set
			{
				FDiscardNull = value;
			}
		}

		public override bool DsrHolding
		{
			get
			{
				return FDsrHolding;
			}
		}

		public override bool DtrEnable
		{
			get
			{
				return FDtrEnable;
			}
			set
			{
				FDtrEnable = value;
			}
		}

		public override System.Text.Encoding Encoding
		{
			get
			{
				return FEncoding;
			}
			set
			{
				FEncoding = value;
			}
		}

		public override Handshake Handshake
		{
			get
			{
				return FHandshake;
			}
			set
			{
				FHandshake = value;
			}
		}

		/// <summary>
		/// Reflects the inner port directly, so it changes after Open and Close.
		/// </summary>
		public override bool IsOpen
		{
			get
			{
				return this.FSerialPort.IsOpen;
			}
		}

		public override string NewLine
		{
			get
			{
				return FNewLine;
			}
			set
			{
				FNewLine = value;
			}
		}

		public override Parity Parity
		{
			get
			{
				return FParity;
			}
			set
			{
				FParity = value;
			}
		}

		public override byte ParityReplace
		{
			get
			{
				return FParityReplace;
			}
			set
			{
				FParityReplace = value;
			}
		}

		public override string PortName
		{
			get
			{
				return FPortName;
			}
			set
			{
				FPortName = value;
			}
		}

		public override int ReadBufferSize
		{
			get
			{
				return FReadBufferSize;
			}
			set
			{
				FReadBufferSize = value;
			}
		}

		public override int ReadTimeout
		{
			get
			{
				return FReadTimeout;
			}
			set
			{
				FReadTimeout = value;
			}
		}

		public override int ReceivedBytesThreshold
		{
			get
			{
				return FReceivedBytesThreshold;
			}
			set
			{
				FReceivedBytesThreshold = value;
			}
		}

		public override bool RtsEnable
		{
			get
			{
				return FRtsEnable;
			}
			set
			{
				FRtsEnable = value;
			}
		}

		public override StopBits StopBits
		{
			get
			{
				return FStopBits;
			}
			set
			{
				FStopBits = value;
			}
		}

		public override int WriteBufferSize
		{
			get
			{
				return FWriteBufferSize;
			}
			set
			{
				FWriteBufferSize = value;
			}
		}

		public override int WriteTimeout
		{
			get
			{
				return FWriteTimeout;
			}
			set
			{
				FWriteTimeout = value;
			}
		}

		/// <summary>
		/// Close and Dispose pass straight to the inner port. The event subscriptions made in the
		/// constructor are not removed.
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

		public override void Open()
		{
			this.FSerialPort.Open();
		}

		/// <summary>
		/// Reads come from the inner port, so the ReadTimeout and Encoding values stored here do
		/// not affect them.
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

		public override int ReadChar()
		{
			return this.FSerialPort.ReadChar();
		}

		public override string ReadExisting()
		{
			return this.FSerialPort.ReadExisting();
		}

		/// <summary>
		/// The line ending comes from the inner port's own settings, not from the NewLine value
		/// stored here.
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
		/// Writes go straight to the inner port, and WriteTimeout here is not applied to them.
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
		/// Appends the inner port's line ending, not the NewLine value stored in this wrapper.
		/// </summary>
		public override void WriteLine(string text)
		{
			this.FSerialPort.WriteLine(text);
		}
	}
}
