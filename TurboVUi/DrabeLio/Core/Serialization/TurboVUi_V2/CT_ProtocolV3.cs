/*
 * Turns packets into bytes through TurboVUiProtocol and rebuilds packets from received bytes.
 * Received data is appended to recvStream, which persists between Deserialize calls, so decoding
 * also sees bytes left from earlier reads. Clear discards that buffer.
 */
using System;
using System.Collections.Generic;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using AsyncSocket;
using TurboVUi;

namespace DrabeLio.Core.Serialization.TurboVUi_V2 {
  public class CT_ProtocolV3 : AbstractCT_SocketSerializer {
    TurboVUiProtocol protocol = new TurboVUiProtocol();
    LinkedListStream recvStream = new LinkedListStream();

    public CT_ProtocolV3()
      : base(CT_BaseHeaderType.CompactSerializer) {

      RegisterTypes.Init();
    }

    public override void Clear() {
      recvStream.Clear();
    }

    public override bool UseProtobufSerializer {
      get {
        return protocol.UseProtobufSerializer;
      }
      set {
        protocol.UseProtobufSerializer = value;
      }
    }

    public override byte[] Serialize(Packet packet) {
      // Ping packets ignore their payload and send only a header from SocketUtil; other packets
      // pass just the payload, UniqueID and IsReply on.
      if (packet.Header.BaseType == CT_BaseHeaderType.Ping) {
        return SocketUtil.GetBytesFromPacketHeader(SocketUtil.CreatePingHeader());
      } else {
        return protocol.ToBytes(packet.Payload, packet.Header.UniqueID, packet.Header.IsReply);
      }
    }

    public override Packet[] Deserialize(byte[] data) {
      List<Packet> retVal = new List<Packet>();
      recvStream.Write(data);

      foreach (DecodedSocketObject dso in protocol.DecodePackets(recvStream)) {

        CT_BaseHeaderType formattingScheme = CT_BaseHeaderType.CompactSerializer;

        // DataFormat is a flag set. The Protobuf bit picks the Protobuf base type, else
        // CompactSerializer, and the Reply bit sets the reply flag, so a format with both bits
        // yields a Protobuf reply header.
        if ((dso.Header.DataFormat & PacketDataFormat.Protobuf) > 0)
          formattingScheme = CT_BaseHeaderType.Protobuf;

        bool isReply = (dso.Header.DataFormat & PacketDataFormat.Reply) > 0;
        PacketHeaderV2 header = new PacketHeaderV2(dso.Header.uid, formattingScheme, isReply, dso.Header.Length, dso.Header.checksum);


        Packet packet = new Packet(dso.Object, header);
        retVal.Add(packet);
      }

      return retVal.ToArray();
    }
  }
}
