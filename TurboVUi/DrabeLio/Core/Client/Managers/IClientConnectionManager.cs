using System;
using DrabeLio.Core.ApplicationModels.Objects;
using TurboVUi;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using DrabeLio.Core.IO.MessageDispatcher;

namespace DrabeLio.Core.Client.Managers
{
    public delegate void ConnectionStatusChangedHandler(object sender, ClientConnectionStatus status);
    /// <summary>
    /// attemptCount is the same count that AttemptCount exposes.
    /// </summary>
    public delegate void ConnectionAttemptedHandler(object sender, int attemptCount);
    public delegate void ConnectionEventHandler(IConnectionManager client);
    public delegate void ConnectionLoginStatusChangedHandler(object sender, LOGIN_REPLY loginStatus);
    public delegate void ConnectionGatewayVersionUpdated(object sender, FirmwareVersion version);

    /// <summary>
    /// Connected and LoggedIn are separate states; the login outcome itself is held in LoginStatus
    /// as a LOGIN_REPLY.
    /// </summary>
    public enum ClientConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        LoggedIn
    }

    /// <summary>
    /// Responsible for setting up a connection with the gateway, and logging in the user
    /// </summary>
    public interface IConnectionManager : IDisposable
    {
        event ConnectionStatusChangedHandler ConnectionStatusChanged;
        event ConnectionAttemptedHandler ConnectionAttempted;
        event ConnectionLoginStatusChangedHandler ConnectionLoginStatusChanged;
        event ConnectionGatewayVersionUpdated ConnectionGatewayVersionUpdated;

        int AttemptCount { get; }
        ClientConnectionStatus ConnectionStatus { get; }
        LOGIN_REPLY LoginStatus { get; }
        User CurrentUser { get; }
        UserAccount CurrentUserAccount { get; }
        DrabeLioEndpoint GatewayHost { get; }
        FirmwareVersion GatewayVersion { get; }
        FirmwareVersion RadioFirmware { get; }

        bool MobileMappingEnabled { get; }
        bool ClientToClientEnabled { get; }
        bool PCClientToClientEnabled { get; }
        MobileMappingMode MobileMappingMode { get; }
        

        void Connect(DrabeLioEndpoint host, LICENSE_TYPE license, string username, string password);
        /// <summary>
        /// Same as the other overload, with an extra patchId sent at connect.
        /// </summary>
        void Connect(DrabeLioEndpoint host, LICENSE_TYPE license, ulong patchId, string username, string password);
        void Disconnect();

        bool UnregisterObject<T>(OnReceiveMessageDel<T> callback);
        void RegisterObject<T>(OnReceiveMessageDel<T> callback);
        void RegisterObject<T>(OnReceiveMessageDel<T> callback, bool isAsync);

        void Send(object packetPayload);
        /// <summary>
        /// The reply comes back as object, so callers must cast it to the expected payload type.
        /// </summary>
        object SendAndWait(object packetPayload, TimeSpan timeout);
        /// <summary>
        /// Takes a built Packet, whereas Send takes only a payload.
        /// </summary>
        void SendPacket(Packet packet);

        /// <summary>
        /// Should we disconnect if we aren't receiving pings
        /// </summary>
        bool DisconnectOnNoPing { get; set; }

        /// <summary>
        /// The user we attempted to connect with last.  This is be nulled should the connection attempt
        /// reach the getway.
        /// </summary>
        User lastConnectUser { get; set; }
    }
}
