/*
 * Declares a serial-port contract that mirrors the members of System.IO.Ports.SerialPort, so
 * callers can work against a port without binding to one concrete implementation. Every property,
 * method and the DataReceived and ErrorReceived events are abstract, so a derived class supplies
 * all real port behaviour. The base class itself implements only the PinChanged event, keeping its
 * handlers in a protected delegate field that the derived class invokes. None of the constructors
 * does anything with its arguments, so a derived class must apply any port name, baud rate,
 * parity, data bits or stop bits itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;


namespace ElsaFen
{
    /// <summary>
    /// Abstract base for serial ports; its only state is the PinChanged handler list.
    /// </summary>
    public abstract class smiSerialPort
    {
        // Fields
        // Protected so a concrete port can raise PinChanged when its own port sees a pin change.
        protected SerialPinChangedEventHandler FPinChanged;

        // Events
        public event SerialPinChangedEventHandler PinChanged
        {
            // On an instance accessor, Synchronized locks the object itself, so concurrent
            // subscribe and unsubscribe calls cannot overwrite each other's update to FPinChanged.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Combining with a null field yields just the new handler, so the first
                // subscription needs no special case.
                this.FPinChanged = (SerialPinChangedEventHandler)System.Delegate.Combine(this.FPinChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                // Removing a handler that was never added leaves the list unchanged, and removing
                // the last one sets the field back to null, so code raising the event must check
                // for null first.
                this.FPinChanged = (SerialPinChangedEventHandler)System.Delegate.Remove(this.FPinChanged, value);
            }
        }
        /// <summary>
        /// Unlike PinChanged, these events have no storage here, so each derived class must hold
        /// and raise its own handlers.
        /// </summary>
        public abstract event System.IO.Ports.SerialDataReceivedEventHandler DataReceived;
        public abstract event System.IO.Ports.SerialErrorReceivedEventHandler ErrorReceived;


        // Properties
        public abstract Stream BaseStream { get; }
        public abstract int BaudRate { get; set; }
        public abstract bool BreakState { get; set; }
        public abstract int BytesToRead { get; }
        public abstract int BytesToWrite { get; }
        public abstract bool CDHolding { get; }
        public abstract bool CtsHolding { get; }
        public abstract int DataBits { get; set; }
        public abstract bool DiscardNull { get; set; }
        public abstract bool DsrHolding { get; }
        public abstract bool DtrEnable { get; set; }
        public abstract Encoding Encoding { get; set; }
        public abstract Handshake Handshake { get; set; }
        public abstract bool IsOpen { get; }
        public abstract string NewLine { get; set; }
        public abstract Parity Parity { get; set; }
        public abstract byte ParityReplace { get; set; }
        public abstract string PortName { get; set; }
        public abstract int ReadBufferSize { get; set; }
        public abstract int ReadTimeout { get; set; }
        public abstract int ReceivedBytesThreshold { get; set; }
        public abstract bool RtsEnable { get; set; }
        public abstract StopBits StopBits { get; set; }
        public abstract int WriteBufferSize { get; set; }
        public abstract int WriteTimeout { get; set; }


        // Methods
        public abstract void Close();
        public abstract void DiscardInBuffer();
        public abstract void DiscardOutBuffer();
        public abstract void Dispose();
        public abstract void Open();
        public abstract int Read(byte[] buffer, int offset, int count);
        public abstract int Read(char[] buffer, int offset, int count);
        public abstract int ReadByte();
        public abstract int ReadChar();
        public abstract string ReadExisting();
        public abstract string ReadLine();
        public abstract string ReadTo(string value);
        public abstract void Write(string text);
        public abstract void Write(byte[] buffer, int offset, int count);
        public abstract void Write(char[] buffer, int offset, int count);
        public abstract void WriteLine(string text);


        // Constructors
        public smiSerialPort(IContainer container)
        {
        }

        /// <summary>
        /// The base keeps no port settings, so this and every other constructor do nothing.
        /// </summary>
        public smiSerialPort()
        {
        }

        /// <summary>
        /// The port name is discarded here; a derived class must pass it on or set PortName itself.
        /// </summary>
        public smiSerialPort(string portName)
        {
        }

        public smiSerialPort(string portName, int baudRate)
        {
        }

        public smiSerialPort(string portName, int baudRate, Parity parity)
        {
        }

        public smiSerialPort(string portName, int baudRate, Parity parity, int dataBits)
        {
        }

        /// <summary>
        /// As with the shorter overloads, none of these five settings is kept by the base class.
        /// </summary>
        public smiSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
        }
    }
}
