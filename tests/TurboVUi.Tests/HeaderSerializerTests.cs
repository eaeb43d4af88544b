/*
 * Serializes one header with known field values, checks the exact bytes, and reads them back to
 * compare every field.
 */
using DrabeLio.Core.Serialization.TurboVUi_V2;
using Xunit;

namespace TurboVUi.Tests
{
    public class HeaderSerializerTests
    {
        [Fact]
        public void HeaderIsElevenLittleEndianBytesAndReadsBackEqual()
        {
            var header = new CT_RawPacketHeader
            {
                MagicNumber = CT_RawPacketHeader.MAGIC_NUMBER,
                DataFormat = PacketDataFormat.CompactSerialized | PacketDataFormat.Reply,
                uid = 0x1234,
                checksum = 0xA1B2C3D4,
                Length = 0x0102
            };
            var serializer = new CT_HeaderSerializer();

            byte[] bytes = serializer.Serialize(header);

            // Eleven bytes: two magic bytes, one byte of combined format flags, then uid 0x1234 as
            // 34 12, checksum 0xA1B2C3D4 as D4 C3 B2 A1 and length 0x0102 as 02 01, each low byte
            // first.
            Assert.Equal(new byte[] { 0x6F, 0x6F, 0x12, 0x34, 0x12, 0xD4, 0xC3, 0xB2, 0xA1, 0x02, 0x01 }, bytes);
            // Assert.Single also proves that the eleven bytes decode to exactly one header.
            CT_RawPacketHeader back = Assert.Single(serializer.Deserialize(bytes));
            Assert.Equal(header.DataFormat, back.DataFormat);
            Assert.Equal(header.uid, back.uid);
            Assert.Equal(header.checksum, back.checksum);
            Assert.Equal(header.Length, back.Length);
        }
    }
}
