/*
 * Tests the serial wrappers against one socat pair of pseudo-terminals in a fresh temporary
 * folder. The wrapper opens the COM end, and the test reads and writes the far end as a plain
 * file. The first test covers the stress link's receive callback and Send. The second covers the
 * BP-module port's DataReceived event. The third covers the round-robin packet buffer alone, with
 * no port. Dispose stops socat and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ElsaFen;
using Xunit;

namespace TangoUI.Tests
{
    /// <summary>
    /// The port wrappers on a linked pair of pseudo-terminals (socat), as the program's COM ports
    /// are linked here.
    /// </summary>
    public class SerialReceiveTests : IDisposable
    {
        private readonly string FFolder = Path.Combine(Path.GetTempPath(), "serial" + Guid.NewGuid().ToString("N"));
        private readonly Process FSocat;

        public SerialReceiveTests()
        {
            Directory.CreateDirectory(FFolder);
            FSocat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0}/COM pty,raw,echo=0,link={0}/far", FFolder)) { UseShellExecute = false });
            // Waits up to 5 seconds for both links to appear.
            ProgramRunTests.WaitFor(() => File.Exists(FFolder + "/COM") && File.Exists(FFolder + "/far"), 5);
        }

        public void Dispose()
        {
            FSocat.Kill();
            FSocat.WaitForExit();
            Directory.Delete(FFolder, true);
        }

        [Fact]
        public void StressLinkDeliversReceivedBytesAndSendsItsAnswer()
        {
            StringBuilder lReceived = new StringBuilder();
            // Only the first aCount bytes of the buffer hold data. The callback locks because it
            // runs on another thread than the test.
            smiSerialCommLink lLink = new smiSerialCommLink(FFolder + "/COM", 9600,
                delegate(uint aCount, byte[] aBytes) { lock (lReceived) lReceived.Append(Encoding.ASCII.GetString(aBytes, 0, (int)aCount)); });
            lLink.Open();
            try
            {
                using (FileStream lFar = new FileStream(FFolder + "/far", FileMode.Open, FileAccess.ReadWrite))
                {
                    lFar.Write(Encoding.ASCII.GetBytes("STRT\n\r"), 0, 6);
                    lFar.Flush();
                    Assert.True(ProgramRunTests.WaitFor(() => { lock (lReceived) return lReceived.ToString() == "STRT\n\r"; }, 5));
                    // The first receive leaves this link registered as Program.FStressSerialPort.
                    Assert.Same(lLink, Program.FStressSerialPort);

                    // Reading the far end then blocks until the two bytes sent here arrive.
                    lLink.Send(0, 2, Encoding.ASCII.GetBytes("OK"));
                    byte[] lAnswer = new byte[2];
                    Assert.Equal(2, lFar.Read(lAnswer, 0, 2));
                    Assert.Equal("OK", Encoding.ASCII.GetString(lAnswer));
                }
            }
            finally
            {
                lLink.Close();
            }
        }

        [Fact]
        public void BpModulePortRaisesDataReceivedWithTheWrapperAsSender()
        {
            smiSerialPortSerialPort lPort = new smiSerialPortSerialPort(FFolder + "/COM", 9600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            object lSender = null;
            int lCount = 0;
            lPort.DataReceived += delegate(object aSender, System.IO.Ports.SerialDataReceivedEventArgs e)
            {
                lSender = aSender;
                // Reads all available bytes inside the handler, counting what the wrapper reports
                // through the sender it passed.
                lCount = ((smiSerialPort)aSender).BytesToRead;
                ((smiSerialPort)aSender).Read(new byte[lCount], 0, lCount);
            };
            lPort.Open();
            try
            {
                // WriteAllBytes opens the far end, writes three bytes and closes it.
                File.WriteAllBytes(FFolder + "/far", new byte[] { 0x02, 0x05, 0x41 });
                Assert.True(ProgramRunTests.WaitFor(() => lSender != null, 5));
                Assert.Same(lPort, lSender);
                // Only more than zero is required, because the event may fire before all three
                // bytes have arrived.
                Assert.True(lCount > 0);
            }
            finally
            {
                lPort.Close();
            }
        }

        [Fact]
        public void BpPacketBufferClearedDuringProcessingHandsOnTheNextPackets()
        {
            // A buffer named "BP" with 64 bytes, emptied first and then given two packets that
            // start with 0x41 and 0x42.
            ElsaFen.BpControl.smiRoundRobinPacketBuffer lBuffer = new ElsaFen.BpControl.smiRoundRobinPacketBuffer("BP", 64);
            lBuffer.ClearBuffer();
            lBuffer.WriterStartNewPacket(0x41);
            lBuffer.WriterPacketComplete();
            lBuffer.WriterStartNewPacket(0x42);
            lBuffer.WriterPacketComplete();

            // A packet is marked processed before any was fetched.
            lBuffer.ReaderPacketProcessed();

            int lStart, lCount;
            // The first query then reports nothing to process. The next one hands out the first
            // packet, whose byte after lStart is 0x41.
            Assert.False(lBuffer.ReaderIsPacketToProcess(out lStart, out lCount));
            Assert.True(lBuffer.ReaderIsPacketToProcess(out lStart, out lCount));
            Assert.Equal(0x41, lBuffer.buffer[lStart + 1]);
        }
    }
}
