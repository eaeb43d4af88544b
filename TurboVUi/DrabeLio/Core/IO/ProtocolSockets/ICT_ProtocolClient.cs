using System;
using ValneTia.IO.Sockets.ObjectSockets;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.Networking;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.IO.ProtocolSockets
{
    /// <summary>
    /// This class is the actual communicator with the dispatch console.
    /// </summary>
    public interface ICT_ProtocolClient : IDisposable
    {
        event OnSocketConnectDel<Packet> OnConnectAttempt;
        event OnSocketDisconnectDel<Packet> OnDisconnect;

        /// <summary>
        /// timeout bounds the connect attempt itself.
        /// </summary>
        void Connect(IPEndPoint host, TimeSpan timeout);
        void Disconnect();
        bool UnregisterObject<T>(OnReceiveMessageDel<T> callback);
        void RegisterObject<T>(OnReceiveMessageDel<T> callback);
        void RegisterObject<T>(OnReceiveMessageDel<T> callback, bool callAsync);
        /// <summary>
        /// This overload takes a built packet; the one below takes only a payload.
        /// </summary>
        void Send(Packet packet);
        void Send(object packetPayload);
        /// <summary>
        /// The reply is returned as object, so the caller casts it.
        /// </summary>
        object SendAndWait(object packetPayload, TimeSpan timeout);

        /// <summary>
        /// Determines if the connection should disconnect if no 
        /// ping packets are received after a certain amount of time
        /// </summary>
        bool DisconnectOnNoPing { get; set; }


        bool UseProtobufSerializer { get; set; }
    }
}
