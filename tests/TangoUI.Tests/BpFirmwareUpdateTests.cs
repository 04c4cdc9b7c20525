using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElsaFen.KadenzDKA.BootServices;
using Xunit;

namespace TangoUI.Tests
{
    // BpUpdate hands the boot services a send/receive delegate over its own SerialPort (not an
    // smiSerialPort; a pty opens here only with the start script's shim), so the bootloader is
    // played through that delegate.
    public class BpFirmwareUpdateTests
    {
        // Answers each packet 02 cmd len data.. cs the way the boot services read it: the packet
        // echoed from the module (start 01), its result byte in place of the checksum, then a checksum.
        private static List<byte> Bootloader(byte[] aPacket, List<byte[]> aReceived)
        {
            aReceived.Add(aPacket);
            List<byte> lReply = new List<byte>(aPacket);
            lReply[0] = 0x01;
            lReply[aPacket.Length - 1] = (byte)(aPacket[1] == 0x01 ? 'I' : aPacket[1] == 0x06 || aPacket[1] == 0x00 ? 'R' : aPacket[1] == 0x0d ? 1 : 'F');
            lReply.Add((byte)-lReply.Sum(b => b));
            return lReply;
        }

        [Fact]
        public void HexImageIsSentPageByPageAndTheResultReported()
        {
            // Page 0 holds code, page 1 is erased flash (all FF): 32 records of 16 bytes.
            byte[] lImage = Enumerable.Range(0, 512).Select(i => (byte)(i < 256 ? i : 0xFF)).ToArray();
            List<string> lLines = new List<string>();
            for (int lAddress = 0; lAddress < lImage.Length; lAddress += 16)
            {
                byte[] lRecord = new byte[] { 16, (byte)(lAddress >> 8), (byte)lAddress, 0 }.Concat(lImage.Skip(lAddress).Take(16)).ToArray();
                lLines.Add(":" + string.Concat(lRecord.Select(b => b.ToString("X2"))) + ((byte)-lRecord.Sum(b => b)).ToString("X2"));
            }
            lLines.Add(":00000001FF");
            string lFile = Path.GetTempFileName();
            File.WriteAllLines(lFile, lLines);

            Assert.True(new BpUpdate(null, "COM3").LoadHexFile(lFile));
            IntelHexFileParser lHexFile = new IntelHexFileParser();
            lHexFile.LoadHexFile(lFile);
            List<byte[]> lReceived = new List<byte[]>();
            List<BootProgrammingEventArgs> lReports = new List<BootProgrammingEventArgs>();
            KadenzDKABootServices lBoot = new KadenzDKABootServices((aData, aTimeout) => Bootloader(aData, lReceived));
            lBoot.BootProgressEvent += (aSender, e) => lReports.Add(e);

            Assert.True(lBoot.InBootMode());
            Assert.True(lBoot.BootLoadCode(lHexFile));
            lBoot.BootRestart();
            File.Delete(lFile);

            List<byte[]> lBlocks = lReceived.Where(p => p[1] == 0x09).ToList();
            Assert.Equal(Enumerable.Range(0, 32).Select(i => i % 16), lBlocks.Select(p => (int)p[3]));
            Assert.Equal(lImage, lBlocks.SelectMany(p => p.Skip(4).Take(16)));
            Assert.Equal(new byte[] { 0x01, 0x08, 0x0d, 0x08, 0x06, 0x00 }, lReceived.Select(p => p[1]).Where(c => c != 0x09));
            Assert.Equal(new byte[] { 0, 0 }, lReceived.Single(p => p[1] == 0x0d).Skip(3).Take(2));
            Assert.Equal("Loaded Skipped Done", string.Join(" ", lReports.Select(e => e.Result)));
        }
    }
}
