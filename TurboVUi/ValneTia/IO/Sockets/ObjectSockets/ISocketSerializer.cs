/*
 * Packet serializer for sockets; beyond serialize and deserialize it can be cleared.
 */
using ValneTia.IO.Serialization;

namespace ValneTia.IO.Sockets.ObjectSockets
{
    public delegate void MessageReceivedHandler<TPacketType>(IObjectSocketConnection<TPacketType> connection, TPacketType packet);

    public interface ISocketSerializer<T>
    {
        byte[] Serialize(T obj);
        T[] Deserialize(byte[] data);
        void Clear();
    }
}
