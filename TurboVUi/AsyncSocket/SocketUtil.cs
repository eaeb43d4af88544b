using DrabeLio.Core.Serialization.TurboVUi_V2;

namespace AsyncSocket
{
    /// <summary>
    /// One frame taken out of the receive stream: its header and the decoded payload.
    /// </summary>
    public class DecodedSocketObject
    {
        public DecodedSocketObject(CT_RawPacketHeader header, object obj)
        {
            Header = header;
            Object = obj;
        }

        public CT_RawPacketHeader Header { get; private set; }
        public object Object { get; private set; }
    }

    public static class SocketUtil
    {
        private static readonly CT_HeaderSerializer headerSerializer = new CT_HeaderSerializer();
        private static readonly uint[] crcTable = CreateCrcTable();

        /// <summary>
        /// A ping is a header alone: magic, the Ping bit, uid 0, checksum 0, length 0.
        /// </summary>
        public static CT_RawPacketHeader CreatePingHeader()
        {
            return new CT_RawPacketHeader { MagicNumber = CT_RawPacketHeader.MAGIC_NUMBER, DataFormat = PacketDataFormat.Ping };
        }

        public static byte[] GetBytesFromPacketHeader(CT_RawPacketHeader header)
        {
            return headerSerializer.Serialize(header);
        }

        public static CT_RawPacketHeader GetPacketHeaderFromBytes(byte[] headerBytes)
        {
            return headerSerializer.Deserialize(headerBytes)[0];
        }

        /// <summary>
        /// CRC-32 (IEEE 802.3, as zlib's crc32) of the payload; an empty payload gives 0.
        /// </summary>
        public static uint Crc32(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
                crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }

        private static uint[] CreateCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }
    }
}
