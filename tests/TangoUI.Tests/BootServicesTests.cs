/*
 * Tests IntelHexFileParser on small Intel HEX files written to temp files. The tests cover the
 * address range it reports, the data bytes it keeps, and the fact that extended-address,
 * start-address and end records add no bytes.
 */
using System.IO;
using ElsaFen.KadenzDKA.BootServices;
using Xunit;

namespace TangoUI.Tests
{
    public class BootServicesTests
    {
        [Fact]
        public void HexFileDataRecordsAreLoadedInOrderWithTheirAddressRange()
        {
            string lFile = Path.GetTempFileName();
            // The second record starts at 0x10 with two bytes, so the range ends at 0x11. Yet 0x0B
            // is read at index 4, because GetByteFromBuf counts bytes in load order, not by
            // address.
            File.WriteAllLines(lFile, new[] { ":03000000010203F7", ":020010000A0BD9" });
            IntelHexFileParser lParser = new IntelHexFileParser();

            Assert.True(lParser.LoadHexFile(lFile));
            Assert.Equal(0u, lParser.HexFileStartAddr);
            Assert.Equal(0x11u, lParser.HexFileEndAddr);
            Assert.Equal(2, lParser.GetByteFromBuf(1));
            Assert.Equal(0x0B, lParser.GetByteFromBuf(4));
        }

        [Fact]
        public void AddressRecordsCarryNoImageBytesAndTheEndRecordEndsAGoodLoad()
        {
            string lFile = Path.GetTempFileName();
            File.WriteAllLines(lFile, new[] { ":020000040000FA", ":03000000010203F7", ":0400000500000000F7", ":00000001FF" });
            IntelHexFileParser lParser = new IntelHexFileParser();

            Assert.True(lParser.LoadHexFile(lFile));
            Assert.Equal(2u, lParser.HexFileEndAddr);
            Assert.Equal(new byte[] { 1, 2, 3 }, new[] { lParser.GetByteFromBuf(0), lParser.GetByteFromBuf(1), lParser.GetByteFromBuf(2) });
        }
    }
}
