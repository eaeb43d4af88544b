/*
 * Converts raw packet headers to and from bytes in one fixed layout: 2-byte magic number, 1-byte
 * data format, 2-byte uid, 4-byte checksum and 2-byte length, 11 bytes in all. Multi-byte fields
 * are kept little-endian whatever the host byte order, so Serialize and Deserialize agree across
 * machines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValneTia.Common.ExtensionMethods;
using ValneTia.IO.Serialization;

namespace DrabeLio.Core.Serialization.TurboVUi_V2 {
  public class CT_HeaderSerializer : IHeaderSerializer, ISerializer<CT_RawPacketHeader> {
    #region ISerializer<CT_RawPacketHeader> Members

    public byte[] Serialize(CT_RawPacketHeader obj) {
      List<byte> bytes = new List<byte>();

      bytes.AddRange(ToBytes(obj.MagicNumber));
      bytes.Add((byte)obj.DataFormat);
      bytes.AddRange(ToBytes(obj.uid));
      bytes.AddRange(ToBytes(obj.checksum));
      bytes.AddRange(ToBytes(obj.Length));

      return bytes.ToArray();
    }

    private byte[] ToBytes(ushort value) {
      byte[] arr = BitConverter.GetBytes(value);
      return CheckEndianess(arr);
    }

    private byte[] ToBytes(uint value) {
      byte[] arr = BitConverter.GetBytes(value);
      return CheckEndianess(arr);
    }

    /// <summary>
    /// BitConverter follows the host order, so on a big-endian host the bytes are reversed to keep
    /// the wire format little-endian.
    /// </summary>
    private byte[] CheckEndianess(byte[] bytes) {
      return BitConverter.IsLittleEndian ? bytes : bytes.Reverse().ToArray();
    }

    public CT_RawPacketHeader[] Deserialize(byte[] data) {
      List<CT_RawPacketHeader> retVal = new List<CT_RawPacketHeader>();

      int pos = 0;
      // Reads consecutive 11-byte headers until the buffer is used up, so 22 bytes yield two
      // headers and an empty array yields none.
      while (pos < data.Length) {
        CT_RawPacketHeader header = new CT_RawPacketHeader();

        header.MagicNumber = ToUInt16(data, pos);
        pos += 2;
        header.DataFormat = (PacketDataFormat)data.Crop(pos, 1)[0];
        pos += 1;
        header.uid = ToUInt16(data, pos);
        pos += 2;
        header.checksum = ToUInt32(data, pos);
        pos += 4;
        header.Length = ToUInt16(data, pos);
        pos += 2;

        retVal.Add(header);
      }

      return retVal.ToArray();
    }

    private ushort ToUInt16(byte[] data, int position) {
      if (!BitConverter.IsLittleEndian) {
        // On a big-endian host the two bytes are copied out and reversed, and reading restarts at
        // index 0 of the copy; bytes 0x01 0x02 give 0x0201 (513) on either kind of host.
        data = data.Skip(position).Take(sizeof(ushort)).Reverse().ToArray();
        position = 0;
      }
      return BitConverter.ToUInt16(data, position);
    }

    private uint ToUInt32(byte[] data, int position) {
      if (!BitConverter.IsLittleEndian) {
        data = data.Skip(position).Take(sizeof(uint)).Reverse().ToArray();
        position = 0;
      }
      return BitConverter.ToUInt32(data, position);
    }

    #endregion

    #region IHeaderSerializer Members

    public int GetHeaderSize() {
      return CT_RawPacketHeader.HeaderByteSize;
    }

    #endregion
  }
}
