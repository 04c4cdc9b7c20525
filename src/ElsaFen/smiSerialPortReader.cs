using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace ElsaFen
{
    /// <summary>
    /// Mono on Linux never raises SerialPort.DataReceived and throws on ReceivedBytesThreshold.
    /// There, each open port gets a reader loop that hands waiting bytes to the receive handler,
    /// as the event would, until the port is closed.
    /// </summary>
    internal static class smiSerialPortReader
    {
        private const int cPollPeriod = 10; // ms

        public static readonly bool IsEventMissing =
            (null != Type.GetType("Mono.Runtime")) && (PlatformID.Unix == Environment.OSVersion.Platform);

        private static readonly List<SerialPort> FPortsRead = new List<SerialPort>();

        /// <summary>
        /// Starts the loop for an open port; a port that already has one keeps it.
        /// </summary>
        public static void Start(SerialPort aPort, SerialDataReceivedEventHandler aHandler)
        {
            if (!IsEventMissing)
            {
                return;
            }
            lock (FPortsRead)
            {
                if (FPortsRead.Contains(aPort))
                {
                    return;
                }
                FPortsRead.Add(aPort);
            }
            Thread lThread = new Thread(delegate() { ReadWhileOpen(aPort, aHandler); });
            lThread.Name = "Read " + aPort.PortName;
            lThread.IsBackground = true;
            lThread.Start();
        }

        private static void ReadWhileOpen(SerialPort aPort, SerialDataReceivedEventHandler aHandler)
        {
            while (true)
            {
                lock (FPortsRead)
                {
                    if (!aPort.IsOpen)
                    {
                        FPortsRead.Remove(aPort);
                        return;
                    }
                }
                try
                {
                    if (aPort.BytesToRead > 0)
                    {
                        aHandler(aPort, null);
                    }
                }
                catch (Exception)
                {
                    // A port closed while it was read; the loop ends at the next check.
                }
                Thread.Sleep(cPollPeriod);
            }
        }
    }
}
