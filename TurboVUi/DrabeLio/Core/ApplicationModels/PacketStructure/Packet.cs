namespace DrabeLio.Core.ApplicationModels.PacketStructure {

  /// <summary>
  /// This class represents the base class for a server to client data transmission. The payload
  /// contains the fully qualified data class that was sent from the server (which is recompiled
  /// on the client).
  /// </summary>
  public class Packet {
    /// <summary>
    /// Initialize a new Packet.
    /// </summary>
    /// <param name="payload">contains the serialized version of the expected data class that was
    /// sent by the server</param>
    /// <param name="header">Packet header</param>
    public Packet(object payload, PacketHeader header) {
      // The header fields are copied as given and can only be set here.
      Payload = payload;
      Header = header;
    }
    
    /// <summary>
    /// The packet header
    /// </summary>
    public PacketHeader Header { get; private set; }

    /// <summary>
    /// The data class sent by the packet.
    /// </summary>
    public object Payload { get; private set; }

    /// <summary>
    /// Returns a string that represents the payload in this packet
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      return string.Format("Payload={0}", Payload);
    }
  }
}
