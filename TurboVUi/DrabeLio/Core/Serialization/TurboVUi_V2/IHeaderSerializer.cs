/*
 * Serializer for CT_RawPacketHeader that also reports the header's byte size.
 */
using ValneTia.IO.Serialization;

namespace DrabeLio.Core.Serialization.TurboVUi_V2
{
    public interface IHeaderSerializer : ISerializer<CT_RawPacketHeader>
    {
        int GetHeaderSize();
    }
}
