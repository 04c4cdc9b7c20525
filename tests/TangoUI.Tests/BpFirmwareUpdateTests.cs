/*
 * Checks the BP module firmware update at two levels. The first drives the boot services class
 * directly through a send/receive delegate that answers with Bootloader. The second runs the
 * menu's tmdUpdate.Update, with the module played by a background thread on the far end of a socat
 * pty pair. Both use the same 512-byte image, written by HexLines as 16-byte Intel HEX data
 * records. Both record every packet received, so the tests can assert the block contents and the
 * order of the other commands.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.KadenzDKA.BootServices;
using Xunit;

namespace TangoUI.Tests
{
    // BpUpdate hands the boot services a send/receive delegate over its own SerialPort (not an
    // smiSerialPort; a pty opens here only with the start script's shim), so the bootloader is
    // played through that delegate.
    [Collection("device files")]
    public class BpFirmwareUpdateTests
    {
        // Answers each packet 02 cmd len data.. cs the way the boot services read it: the packet
        // echoed from the module (start 01), its result byte in place of the checksum, then a checksum.
        private static List<byte> Bootloader(byte[] aPacket, List<byte[]> aReceived)
        {
            aReceived.Add(aPacket);
            List<byte> lReply = new List<byte>(aPacket);
            lReply[0] = 0x01;
            // Result byte by command: 0x01 gets 'I', 0x06 and 0x00 get 'R', 0x0d gets 1, and every
            // other command, 0x08 and the 0x09 blocks included, gets 'F'.
            lReply[aPacket.Length - 1] = (byte)(aPacket[1] == 0x01 ? 'I' : aPacket[1] == 0x06 || aPacket[1] == 0x00 ? 'R' : aPacket[1] == 0x0d ? 1 : 'F');
            // Appends a byte that makes all reply bytes sum to zero modulo 256; if the earlier
            // bytes sum to 0x2C, it adds 0xD4.
            lReply.Add((byte)-lReply.Sum(b => b));
            return lReply;
        }

        // Page 0 holds code, page 1 is erased flash (all FF): 32 records of 16 bytes.
        private static readonly byte[] cImage = Enumerable.Range(0, 512).Select(i => (byte)(i < 256 ? i : 0xFF)).ToArray();

        /// <summary>
        /// Each record holds 16 data bytes at a big-endian 16-bit address with type 0, followed by
        /// the two's-complement checksum. The 512 bytes give 32 records at 0x0000..0x01F0, plus the
        /// end record.
        /// </summary>
        private static List<string> HexLines(byte[] lImage)
        {
            List<string> lLines = new List<string>();
            for (int lAddress = 0; lAddress < lImage.Length; lAddress += 16)
            {
                byte[] lRecord = new byte[] { 16, (byte)(lAddress >> 8), (byte)lAddress, 0 }.Concat(lImage.Skip(lAddress).Take(16)).ToArray();
                // Example: the record at 0x0100 is 10 01 00 00 followed by sixteen FF bytes. Its
                // bytes sum to 0x1001, whose low byte 01 makes the checksum FF.
                lLines.Add(":" + string.Concat(lRecord.Select(b => b.ToString("X2"))) + ((byte)-lRecord.Sum(b => b)).ToString("X2"));
            }
            lLines.Add(":00000001FF");
            return lLines;
        }

        [Fact]
        public void HexImageIsSentPageByPageAndTheResultReported()
        {
            byte[] lImage = cImage;
            string lFile = Path.GetTempFileName();
            File.WriteAllLines(lFile, HexLines(lImage));

            // Only LoadHexFile is exercised on this BpUpdate instance; the programming below runs
            // through a separate parser and the boot services.
            Assert.True(new BpUpdate(null, "COM3").LoadHexFile(lFile));
            IntelHexFileParser lHexFile = new IntelHexFileParser();
            lHexFile.LoadHexFile(lFile);
            List<byte[]> lReceived = new List<byte[]>();
            List<BootProgrammingEventArgs> lReports = new List<BootProgrammingEventArgs>();
            // The delegate ignores the timeout and answers at once, so every command gets its
            // reply within the same call.
            KadenzDKABootServices lBoot = new KadenzDKABootServices((aData, aTimeout) => Bootloader(aData, lReceived));
            lBoot.BootProgressEvent += (aSender, e) => lReports.Add(e);

            Assert.True(lBoot.InBootMode());
            Assert.True(lBoot.BootLoadCode(lHexFile));
            lBoot.BootRestart();
            File.Delete(lFile);

            List<byte[]> lBlocks = lReceived.Where(p => p[1] == 0x09).ToList();
            // Byte 3 of each 0x09 block runs 0..15 twice, restarting with each 256-byte page of
            // the image.
            Assert.Equal(Enumerable.Range(0, 32).Select(i => i % 16), lBlocks.Select(p => (int)p[3]));
            // Bytes 4..19 of the blocks, joined, equal the whole image, so the all-FF page is sent
            // in full as well.
            Assert.Equal(lImage, lBlocks.SelectMany(p => p.Skip(4).Take(16)));
            Assert.Equal(new byte[] { 0x01, 0x08, 0x0d, 0x08, 0x06, 0x00 }, lReceived.Select(p => p[1]).Where(c => c != 0x09));
            Assert.Equal(new byte[] { 0, 0 }, lReceived.Single(p => p[1] == 0x0d).Skip(3).Take(2));
            Assert.Equal("Loaded Skipped Done", string.Join(" ", lReports.Select(e => e.Result)));
        }

        // The update as the menu runs it: the hex file on the stick, the BP port a pty whose far end
        // plays the module: its program answers the enter-bootloader command with 0x50 and then
        // runs the bootloader, which answers packets as above until the restart command.
        [Fact]
        public void MenuUpdateProgramsTheModuleThroughItsPort()
        {
            // A fresh folder per run keeps its COM3 and bp links apart from earlier runs. The
            // collection attribute runs this class one test at a time with the others in "device
            // files".
            string lFolder = Path.Combine(Path.GetTempPath(), "bpfw" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lFolder);
            // socat joins two ptys, linked as COM3 for the code under test and as bp for the
            // module side.
            Process lSocat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0}/COM3 pty,raw,echo=0,link={0}/bp", lFolder)) { UseShellExecute = false });
            ProgramRunTests.WaitFor(() => File.Exists(lFolder + "/bp"), 5);
            UpdateTests.SetAside("/USB HD/ElsaFen", "/FlashDisk/ElsaFen/b8280", "/FlashDisk/ElsaFen/b8280Backup");
            // Opens the COM3 end at 9600 baud, 8 data bits, no parity and one stop bit.
            smiBpControl lBp = new smiBpControl(new smiSerialPortSerialPort(lFolder + "/COM3", 9600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One));
            List<byte[]> lReceived = new List<byte[]>();
            try
            {
                UpdateTests.MakeUpdateSet("/USB HD/ElsaFen/b8280", "2.0", "234.567", string.Join("\r\n", HexLines(cImage)) + "\r\n");
                // Two streams: under mono a FileStream that both reads and writes sends its read
                // buffer out again with what it writes.
                FileStream lFarIn = new FileStream(lFolder + "/bp", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                FileStream lFar = new FileStream(lFolder + "/bp", FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                new Thread(() =>
                {
                    byte[] lEnter = smiCommandConstants.cCommandEnterBootloadMode.Skip(1).ToArray();
                    List<byte> lIn = new List<byte>();
                    bool lIsBoot = false;
                    byte[] lBuffer = new byte[256];
                    try
                    {
                        for (int n; (n = lFarIn.Read(lBuffer, 0, lBuffer.Length)) > 0; )
                        {
                            lIn.AddRange(lBuffer.Take(n));
                            // Slides forward one byte at a time until the window starts with the
                            // enter sequence. After a match, the rest of that sequence stays
                            // queued for the packet loop, which drops any leading byte other than
                            // 0x02.
                            while (!lIsBoot && lIn.Count >= lEnter.Length)
                            {
                                if (lIn.Take(lEnter.Length).SequenceEqual(lEnter))
                                {
                                    lIsBoot = true;
                                    lFar.WriteByte(0x50);
                                    lFar.Flush();
                                }
                                lIn.RemoveAt(0);
                            }
                            // A packet is taken only when it starts with 0x02 and all its bytes
                            // have arrived. Byte 2 gives the full length, so 02 09 14 waits for 20
                            // bytes.
                            while (lIsBoot && lIn.Count > 0 && (lIn[0] != 0x02 || lIn.Count >= 3 && lIn.Count >= lIn[2]))
                            {
                                if (lIn[0] != 0x02) { lIn.RemoveAt(0); continue; }
                                byte[] lPacket = lIn.Take(lIn[2]).ToArray();
                                lIn.RemoveRange(0, lPacket.Length);
                                // The reply is one byte longer than the packet: the appended
                                // checksum.
                                lFar.Write(Bootloader(lPacket, lReceived).ToArray(), 0, lPacket.Length + 1);
                                // Command 0x00 ends boot mode, after which the thread watches for
                                // the enter sequence again.
                                lIsBoot = lPacket[1] != 0x00;
                            }
                            lFar.Flush();
                        }
                    }
                    catch (IOException) { }
                }) { IsBackground = true }.Start();

                // MainForm is made without running its constructor, and SuppressFinalize keeps its
                // finalizer from running on the unconstructed object.
                MainForm lForm = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
                GC.SuppressFinalize(lForm);
                StressProtocolTests.SetField(lForm, "FBpControl", lBp);
                Program.FMainForm = lForm;
                bool lIsUsbPresent = false;
                Assert.True(tmdUpdate.VerifyUpdatePrecondition(ref lIsUsbPresent) && tmdUpdate.NeedUpdateBp);
                UserMessage lMessage = new UserMessage(string.Empty);
                tmdUpdate.Update(lMessage);

                Assert.Equal(tmdCommonText.TitleUpdateCompleteStatusN + string.Format(tmdUpdate.cUpdateStatusFormatSuccess, tmdCommonText.UpdateItemBp), lMessage.FMessage);
                List<byte[]> lBlocks = lReceived.Where(p => p[1] == 0x09).ToList();
                Assert.Equal(cImage, lBlocks.SelectMany(p => p.Skip(4).Take(16)));
                // The menu path must send the same command order as the direct test above.
                Assert.Equal(new byte[] { 0x01, 0x08, 0x0d, 0x08, 0x06, 0x00 }, lReceived.Select(p => p[1]).Where(c => c != 0x09));
            }
            finally
            {
                Program.FMainForm = null;
                // The port is closed before socat is killed, and the folder with its links is
                // deleted last.
                lBp.Close();
                UpdateTests.Remove("/USB HD/ElsaFen", "/FlashDisk/ElsaFen/b8280", "/FlashDisk/ElsaFen/b8280Backup");
                lSocat.Kill();
                lSocat.WaitForExit();
                Directory.Delete(lFolder, true);
            }
        }
    }
}
