/*
 * Four base header kinds that packet headers carry and encode as DataFormat bits.
 */
namespace DrabeLio.Core.ApplicationModels.PacketStructure
{
    public enum CT_BaseHeaderType
    {
        Version1,
        CompactSerializer,
        Ping,
        Protobuf
    }
}
