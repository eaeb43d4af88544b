/*
 * Maps a serializer's runtime type to the header type written into outgoing packets. The table is
 * filled once by the static constructor and holds one entry, CT_ProtocolV3 to CompactSerializer.
 */
using System;
using System.Collections.Generic;
using DrabeLio.Core.Serialization;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using DrabeLio.Core.Serialization.TurboVUi_V2;

namespace DrabeLio.Core.IO.ProtocolSockets
{
    public class ProtocolSerializerToHeaderValueIndex
    {
        private static readonly Dictionary<Type, CT_BaseHeaderType> index;

        static ProtocolSerializerToHeaderValueIndex()
        {
            index = new Dictionary<Type, CT_BaseHeaderType>();
            index.Add(typeof(CT_ProtocolV3), CT_BaseHeaderType.CompactSerializer);
        }

        /// <summary>
        /// Matches the exact type only, so a subclass of a listed serializer is not found. Any miss
        /// throws instead of returning null.
        /// </summary>
        public static CT_BaseHeaderType GetHeaderValueForSerializer(Type serializerType)
        {
            CT_BaseHeaderType? result;
            if (index.ContainsKey(serializerType))
                result = index[serializerType];
            else
                throw new Exception("The header type for the serializer provided couldn't be automatically detected. Please manuall create the packet or add the serializer to the header type index.");

            return result.Value;
        }

    }
}
