using System;
using System.Linq;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.IO.Sockets;
using ValneTia.IO.Serialization;
using ValneTia.Networking;
using ValneTia.IO.Sockets.ObjectSockets;

namespace DrabeLio.Core.IO.ProtocolSockets
{
    /// <summary>
    /// This interface defines the basic functions that a connection SHOULD have
    /// </summary>
    public interface ICT_ProtocolConnection : IObjectSocketConnection<Packet>
    {
        /// <summary>
        /// This is the event dispatcher that will be called when we receive a message from the connection
        /// </summary>
        event MessageReceivedHandler<Packet> MessageReceived;

        /// <summary>
        /// This is the base socket on a level lower than this connection
        /// </summary>
        ISocket Socket { get; }

        /// <summary>
        /// This is the last time we received data
        /// </summary>
        DateTime LastRx { get; }

        
        /// <summary>
        /// This is the last time we send data, this also includes ping times
        /// </summary>
        DateTime LastTx { get; }

        /// <summary>
        /// This tells us if the connection is closed or not
        /// </summary>
        bool IsClosed { get; }

        /// <summary>
        /// Duration of time that will pass without receiving anything resulting in a disconnect.
        /// Setting this value to 'null' or 'TimeSpan.Zero' will disable this feature.
        /// 
        /// Setting this to 'null' or 'TimeSpan.Zero' will disable this feature.
        /// NOTE : You will need to manually send a 'SendPing()' message if this is disabled
        /// </summary>
        TimeSpan DisconnectIfNoRecv { get; set; }


        /// <summary>
        /// Duration of time that can pass without us not transmitting
        /// this will automatically transmit a ping packet in this time
        /// frame so that the other end knows we are still connected.
        /// 
        /// NOTE : If this property is 'null' or 'TimeSpan.Zero' automatic ping wont happen
        /// </summary>
        TimeSpan TransmitPingRate { get; set; }

        /// <summary>
        /// Sends a message
        /// </summary>
        void Send(Packet packet);
        /// <summary>
        /// Payload-only overload; the header values are not given by the caller.
        /// </summary>
        void Send(object packetPayload);
        /// <summary>
        /// headerId and isReply are supplied by the caller here, matching the header's UniqueID and
        /// IsReply fields. This lets a packet reuse an existing id.
        /// </summary>
        void Send(object packetPayload, ushort headerId, bool isReply);
        /// <summary>
        /// Waits up to timeout for the reply and returns it as object, which the caller must cast.
        /// </summary>
        object SendAndWait(object packetPayload, TimeSpan timeout);
        /// <summary>
        /// Combines the explicit header id and reply flag with waiting for a reply.
        /// </summary>
        object SendAndWait(object packetPayload, ushort headerId, bool isReply,TimeSpan timeout);


        /// <summary>
        /// Sends a ping packet
        /// </summary>
        void SendPing();

        /// <summary>
        /// Opens the connection setting the stream and begin recieving data
        /// </summary>
        void Establish(ISocketSerializer<Packet> socketSerializer);

        /// <summary>
        /// Unlike Establish, this takes the target host and a connect timeout along with the
        /// serializer.
        /// </summary>
        void Connect(ISocketSerializer<Packet> socketSerializer, IPEndPoint host, TimeSpan timeout);

        /// <summary>
        /// Disconnects the connection cleaning up any streaming resources and closes the connection
        /// </summary>
        void Disconnect();
    }
}
