/*
 * Checks that the Intel HEX converter drops the record at 0x0FFE below the bootloader. Data from
 * 0x1000 and from the next upper address 0x0001 is joined into one array, and the jump to upper
 * address 0x0003 ends the output. A line without its leading colon converts to null.
 */
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;
using Xunit;

namespace alroVel.Tests
{
    public class IntelHexTests
    {
        [Fact]
        public void ConvertsDataRecordsAboveTheBootloaderAndStopsAtAGapInTheLinearAddress()
        {
            string[] hex =
            {
                ":020000040000FA",
                ":020FFE00AABB8A",
                ":041000000102030400E2",
                ":020000040001F9",
                ":02000000CCDD55",
                ":020000040003F7",
                ":02000000EEFF11",
            };

            byte[] bin = IntelHex2BinConverter.convert(hex);

            Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04, 0xCC, 0xDD }, bin);
            Assert.Null(IntelHex2BinConverter.convert(new[] { "020000040000FA" }));
        }
    }
}
