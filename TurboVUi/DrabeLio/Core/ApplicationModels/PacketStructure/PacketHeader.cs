/*
 * Holds the fields of a packet header as plain values. Every constructor ends in the five-argument
 * one, which stamps MAGIC_NUMBER into MagicNumber and stores the rest. The shorter overloads
 * default the base type to CompactSerializer, the reply flag to false, and length and checksum to
 * zero.
 */
namespace DrabeLio.Core.ApplicationModels.PacketStructure {
  /// <summary>
  /// This class represents the header of a packet exchanged with the server.
  /// </summary>
  public class PacketHeader {
    public const ushort MAGIC_NUMBER = 28527;

    /// <summary>
    /// Initialize a new PacketHeader.
    /// </summary>
    /// <param name="unique_id">Unique id of the packet</param>
    public PacketHeader(ushort unique_id)
      : this(unique_id, CT_BaseHeaderType.CompactSerializer, false, 0, 0) {
    }

    public PacketHeader(ushort unique_id, bool is_reply)
      : this(unique_id, CT_BaseHeaderType.CompactSerializer, is_reply, 0, 0) {
    }

    public PacketHeader(ushort unique_id, CT_BaseHeaderType base_type)
      : this(unique_id, base_type, false, 0, 0) {
    }

    public PacketHeader(ushort unique_id, CT_BaseHeaderType base_type, bool is_reply)
      : this(unique_id, base_type, is_reply, 0, 0) {
    }


    public PacketHeader(ushort unique_id, CT_BaseHeaderType base_type, bool is_reply, ushort length, uint checksum) {
      MagicNumber = MAGIC_NUMBER;
      UniqueID = unique_id;
      BaseType = base_type;
      IsReply = is_reply;
      Length = length;
      Checksum = checksum;
    }

    public ushort MagicNumber { get; protected set; }
    public CT_BaseHeaderType BaseType { get; protected set; }
    public ushort UniqueID { get; protected set; }
    public bool IsReply { get; protected set; }
    /// <summary>
    /// No constructor here sets IsEncrypted or IsCompressed, so both stay false unless a derived
    /// class assigns them through the protected setters.
    /// </summary>
    public bool IsEncrypted { get; protected set; }
    public bool IsCompressed { get; protected set; }
    public uint Checksum { get; protected set; }
    public ushort Length { get; protected set; }
  }
}
