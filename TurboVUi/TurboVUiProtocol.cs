using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AsyncSocket;
using CustomSerializer;
using DrabeLio.Core.Serialization.TurboVUi_V2;

namespace TurboVUi
{
    /// <summary>
    /// The payload classes that may travel, by the name written on the wire (their full name). Only
    /// these are ever created from received data.
    /// </summary>
    public static class RegisterTypes
    {
        private static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>(StringComparer.Ordinal);

        /// <summary>
        /// Registers the public classes of namespace TurboVUi once; later calls do nothing.
        /// </summary>
        public static void Init()
        {
            lock (typesByName)
            {
                if (typesByName.Count > 0) return;
                foreach (Type type in typeof(RegisterTypes).Assembly.GetTypes())
                {
                    if (type.Namespace == "TurboVUi" && type.IsClass && type.IsPublic && !type.IsAbstract && !typeof(Attribute).IsAssignableFrom(type))
                        typesByName[type.FullName] = type;
                }
            }
        }

        public static Type Resolve(string wireName)
        {
            lock (typesByName)
            {
                Type type;
                return wireName != null && typesByName.TryGetValue(wireName, out type) ? type : null;
            }
        }
    }

    /// <summary>
    /// A frame is the 11-byte header (CT_HeaderSerializer) and the payload: the type's wire name
    /// (Int32 length and UTF-8) and the compact body (FieldSerializer). The header carries the
    /// payload length and its CRC-32.
    /// </summary>
    public class TurboVUiProtocol
    {
        /// <summary>
        /// Asked for by a gateway that speaks protobuf. No protobuf encoder is part of the client, so
        /// frames stay compact and say so in their format bits.
        /// </summary>
        public bool UseProtobufSerializer { get; set; }

        public byte[] ToBytes(object payload, ushort uid, bool isReply)
        {
            if (payload == null) throw new ArgumentNullException("payload");
            Type type = payload.GetType();
            if (RegisterTypes.Resolve(type.FullName) != type) throw new ArgumentException("Type not registered: " + type.FullName);

            byte[] body;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, new UTF8Encoding(false)))
            {
                FieldSerializer.WriteString(writer, type.FullName);
                writer.Write(FieldSerializer.Serialize(payload));
                writer.Flush();
                body = stream.ToArray();
            }
            if (body.Length > ushort.MaxValue) throw new InvalidOperationException(type.FullName + " is longer than 65535 bytes");

            var header = new CT_RawPacketHeader
            {
                MagicNumber = CT_RawPacketHeader.MAGIC_NUMBER,
                DataFormat = isReply ? PacketDataFormat.CompactSerialized | PacketDataFormat.Reply : PacketDataFormat.CompactSerialized,
                uid = uid,
                checksum = SocketUtil.Crc32(body, 0, body.Length),
                Length = (ushort)body.Length
            };
            byte[] frame = new byte[CT_RawPacketHeader.HeaderByteSize + body.Length];
            SocketUtil.GetBytesFromPacketHeader(header).CopyTo(frame, 0);
            body.CopyTo(frame, CT_RawPacketHeader.HeaderByteSize);
            return frame;
        }

        /// <summary>
        /// Takes every complete frame out of the stream and leaves a partial one for the next call.
        /// A byte that does not start a header is skipped; pings are consumed; a frame with a bad
        /// checksum, an unknown type or a format this client does not read is dropped.
        /// </summary>
        public List<DecodedSocketObject> DecodePackets(LinkedListStream stream)
        {
            var result = new List<DecodedSocketObject>();
            int headerSize = CT_RawPacketHeader.HeaderByteSize;
            byte[] headerBytes = new byte[headerSize];
            while (stream.Length >= headerSize)
            {
                stream.Peek(headerBytes);
                CT_RawPacketHeader header = SocketUtil.GetPacketHeaderFromBytes(headerBytes);
                if (header.MagicNumber != CT_RawPacketHeader.MAGIC_NUMBER)
                {
                    stream.Read(new byte[1]);
                    continue;
                }
                if (stream.Length < headerSize + header.Length) break;
                stream.Read(headerBytes);
                byte[] body = new byte[header.Length];
                stream.Read(body);

                const PacketDataFormat unread = PacketDataFormat.NetSerialized | PacketDataFormat.Compressed | PacketDataFormat.ENCRYPTED | PacketDataFormat.Protobuf;
                if ((header.DataFormat & PacketDataFormat.Ping) != 0) continue;
                if ((header.DataFormat & unread) != 0 || SocketUtil.Crc32(body, 0, body.Length) != header.checksum)
                {
                    ValneTia.Logging.Logger.Error("TurboVUiProtocol: frame " + header.uid + " dropped (format " + header.DataFormat + " or checksum)");
                    continue;
                }
                try
                {
                    using (var reader = new BinaryReader(new MemoryStream(body, false), new UTF8Encoding(false)))
                    {
                        string name = FieldSerializer.ReadString(reader);
                        Type type = RegisterTypes.Resolve(name);
                        if (type == null) throw new InvalidDataException("unknown type " + name);
                        int offset = (int)reader.BaseStream.Position;
                        result.Add(new DecodedSocketObject(header, FieldSerializer.Deserialize(type, body, offset, body.Length - offset)));
                    }
                }
                catch (Exception ex)
                {
                    ValneTia.Logging.Logger.Error("TurboVUiProtocol: frame " + header.uid + " dropped: " + ex.Message);
                }
            }
            return result;
        }
    }
}
