/*
 * Base for packet socket serializers: fixes the header type once at construction and leaves byte
 * conversion, buffer clearing and the Protobuf switch to derived classes.
 */
using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.IO.Sockets.ObjectSockets;

namespace DrabeLio.Core.Serialization {

  public abstract class AbstractCT_SocketSerializer : ISocketSerializer<Packet> {
    public abstract void Clear();

    public abstract byte[] Serialize(Packet obj);

    public abstract Packet[] Deserialize(byte[] data);

    public CT_BaseHeaderType HeaderType { get; private set; }

    public abstract bool UseProtobufSerializer { get; set; }

    public AbstractCT_SocketSerializer(CT_BaseHeaderType headerType) {
      HeaderType = headerType;
    }
  }
}
