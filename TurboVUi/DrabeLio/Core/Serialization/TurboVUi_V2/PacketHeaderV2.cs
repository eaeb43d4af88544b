/*
 * The raw constructor decodes the DataFormat byte with one AND mask per option, and RawHeader
 * rebuilds that byte from the same properties with OR. PacketDataFormat gives each option its own
 * power-of-two bit, which is what lets both directions combine and test bits independently.
 */
using DrabeLio.Core.ApplicationModels.PacketStructure;

namespace DrabeLio.Core.Serialization.TurboVUi_V2
{
    /// <summary>
    /// Header for the V2 wire format. It converts between the PacketHeader fields and the flat
    /// CT_RawPacketHeader, whose DataFormat byte holds the format and option bits.
    /// </summary>
    public class PacketHeaderV2 : PacketHeader
    {
        /// <summary>
        /// Overloads that omit a base type use CompactSerializer, and those that omit is_reply pass
        /// false.
        /// </summary>
        public PacketHeaderV2(ushort unique_id) : base(unique_id, CT_BaseHeaderType.CompactSerializer, false)
        {

        }

        public PacketHeaderV2(ushort unique_id, bool is_reply) : base(unique_id, CT_BaseHeaderType.CompactSerializer, is_reply)
        {

        }

        public PacketHeaderV2(ushort unique_id, CT_BaseHeaderType base_type) : base(unique_id, base_type, false)
        {

        }

        public PacketHeaderV2(ushort unique_id, CT_BaseHeaderType base_type, bool is_reply) : base(unique_id, base_type, is_reply)
        {

        }

        public PacketHeaderV2(ushort unique_id, CT_BaseHeaderType base_type, bool is_reply, ushort length, uint checksum) : base(unique_id, base_type, is_reply, length, checksum)
        {

        }

        /// <summary>
        /// Only UniqueID, BaseType, IsReply, Length and Checksum are passed to the base
        /// constructor; IsEncrypted, IsCompressed and MagicNumber are not.
        /// </summary>
        public PacketHeaderV2(PacketHeader header) : base(header.UniqueID, header.BaseType, header.IsReply, header.Length, header.Checksum)
        {
        }

        /// <summary>
        /// Only uid goes to the base constructor; the rest is read from the raw struct. A
        /// DataFormat of 18 (16 + 2) gives IsReply true, IsEncrypted and IsCompressed false, and
        /// BaseType CompactSerializer.
        /// </summary>
        public PacketHeaderV2(CT_RawPacketHeader raw_header) : base(raw_header.uid)
        {
            Length = raw_header.Length;
            Checksum = raw_header.checksum;
            IsReply = ((byte)raw_header.DataFormat & (byte)PacketDataFormat.Reply) > 0;
            IsEncrypted = ((byte)raw_header.DataFormat & (byte)PacketDataFormat.ENCRYPTED) > 0;
            IsCompressed = ((byte)raw_header.DataFormat & (byte)PacketDataFormat.Compressed) > 0;
            // The base type comes from the first matching bit in this order, so NetSerialized wins
            // when CompactSerialized is also set; with none of the three bits set, BaseType keeps
            // whatever the base constructor gave it.
            if(((byte)raw_header.DataFormat & (byte)PacketDataFormat.NetSerialized) > 0)
            {
                BaseType = CT_BaseHeaderType.Version1;
            } else if(((byte)raw_header.DataFormat & (byte)PacketDataFormat.CompactSerialized) > 0)
            {
                BaseType = CT_BaseHeaderType.CompactSerializer;
            } else if (((byte)raw_header.DataFormat & (byte)PacketDataFormat.Ping) > 0)
            {
                BaseType = CT_BaseHeaderType.Ping;
            }

            MagicNumber = raw_header.MagicNumber;
        }

        /// <summary>
        /// Builds a fresh struct on each read from one base-type bit plus the option bits;
        /// CompactSerializer with IsReply and IsCompressed set gives 2 | 16 | 4 = 22.
        /// </summary>
        public CT_RawPacketHeader RawHeader
        {
            get
            {
                PacketDataFormat formatFlags;
                if (BaseType == CT_BaseHeaderType.Version1)
                {
                    formatFlags = PacketDataFormat.NetSerialized;
                }
                else if (BaseType == CT_BaseHeaderType.CompactSerializer)
                {
                    formatFlags = PacketDataFormat.CompactSerialized;
                }
                else
                {
                    // Every BaseType other than Version1 and CompactSerializer takes the Ping bit.
                    formatFlags = PacketDataFormat.Ping;
                }
                if (IsReply)
                {
                    formatFlags |= PacketDataFormat.Reply;
                }
                if (IsEncrypted)
                {
                    formatFlags |= PacketDataFormat.ENCRYPTED;
                }
                if (IsCompressed)
                {
                    formatFlags |= PacketDataFormat.Compressed;
                }
                return new CT_RawPacketHeader { MagicNumber = this.MagicNumber, uid = UniqueID, DataFormat = formatFlags, Length = Length, checksum = Checksum };
            }
        }
    }

    /// <summary>
    /// Each value is a distinct bit of one byte, so values combine with OR and are tested with AND.
    /// </summary>
    public enum PacketDataFormat : byte
    {
        NetSerialized = 1,
        CompactSerialized = 2,
        Compressed = 4,
        ENCRYPTED = 8,
        Reply = 16,
        Ping = 32,
        Protobuf = 64,
    }

    public struct CT_RawPacketHeader
    {
        public const ushort MAGIC_NUMBER = 28527;
        public ushort MagicNumber;
        public PacketDataFormat DataFormat;
        public ushort uid;
        public uint checksum;
        public ushort Length;

        public static CT_RawPacketHeader Null = new CT_RawPacketHeader();
        /// <summary>
        /// 11 is the sum of the field widths: MagicNumber 2, DataFormat 1, uid 2, checksum 4 and
        /// Length 2 bytes.
        /// </summary>
        public static int HeaderByteSize = 11;
    }
}
