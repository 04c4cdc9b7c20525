using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using ElsaFen;
using ElsaFen.BpControl;
using Xunit;

namespace TangoUI.Tests
{
    /// <summary>
    /// SpO2 packets reach the receive handler through a serial port whose mono stream reads a pipe
    /// (no port is opened, so no modem-line ioctl).
    /// </summary>
    [Collection("device files")] // with the other tests that use Program's static state
    public class SpO2Tests
    {
        [DllImport("libc")] static extern int pipe(int[] aFds);
        [DllImport("libc")] static extern IntPtr write(int aFd, byte[] aBytes, IntPtr aCount);
        [DllImport("libc")] static extern int close(int aFd);

        private static void Receive(smiSpO2Control aControl, SerialPort aPort, int aFd, params byte[] aBytes)
        {
            write(aFd, aBytes, (IntPtr)aBytes.Length);
            aControl.ReceiveSpO2Characters(aPort, null);
        }

        [Fact]
        public void PacketsGiveSpO2AndPulseAndAreAnsweredToTheStressSystem()
        {
            int[] lPipe = new int[2];
            pipe(lPipe);
            int lMaster = lPipe[1];
            object lStream = FormatterServices.GetUninitializedObject(typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream"));
            GC.SuppressFinalize(lStream); // its finalizer would close the fd number, by then maybe another port's
            StressProtocolTests.SetField(lStream, "fd", lPipe[0]);
            StressProtocolTests.SetField(lStream, "read_timeout", -1);
            SerialPort lPort = new SerialPort();
            StressProtocolTests.SetField(lPort, "stream", lStream);
            StressProtocolTests.SetField(lPort, "is_open", true);
            smiSpO2Control lSpO2 = new smiSpO2Control();
            try
            {
                // Shown as disconnected: the first packet only reports the connection
                int lConnected = 0;
                lSpO2.SetOnInitialSpO2Reading(delegate { lConnected++; });
                Receive(lSpO2, lPort, lMaster, 0x81, 0x14, 97);
                Assert.Equal(1, lConnected);
                Assert.Equal(smiReading.cValueNotAvailable, lSpO2.SpO2);

                // A stray byte, then a packet: status bit 7, pulse 0x81/0x14 = 148, SpO2 97
                Receive(lSpO2, lPort, lMaster, 0x14, 0x81, 0x14, 97);
                Assert.Equal(148, lSpO2.HeartRate);
                Assert.Equal(97, lSpO2.SpO2);
                Assert.False(lSpO2.IsSensorDisconnect);

                StressProtocolTests.OnBpScreen(f =>
                {
                    StressProtocolTests.SetField(f, "FSpO2Control", lSpO2);
                    tmdProtocolBase p = StressProtocolTests.Create(StressSystem.CardioSys);
                    Assert.Equal("S:0097%\n\r", StressProtocolTests.Feed(p, "SPO2\n\r"));
                });

                // Sensor off: disconnect flag, pulse 511 and SpO2 127 are undefined
                Receive(lSpO2, lPort, lMaster, 0xC3, 0x7F, 0x7F);
                Assert.True(lSpO2.IsSensorDisconnect);
                Assert.Equal(smiReading.cValueUndefined, lSpO2.HeartRate);
                Assert.Equal(smiReading.cValueUndefined, lSpO2.SpO2);
            }
            finally
            {
                StressProtocolTests.SetField(lPort, "is_open", false);
                close(lPipe[0]);
                close(lPipe[1]);
            }
        }
    }
}
