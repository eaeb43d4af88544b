// Stand-in for the radio gateway (a server that cannot be had here), built on the project's own
// CT_ProtocolListener, CT_ProtocolV3 and TurboVUi messages. It logs users in against its settings,
// pushes what the client never asks for (gateway name, radio state, time, zones, the channel, the
// radios, the other clients), relays between logged-in clients and keeps what it relayed. It does
// not model radios beyond a name, an id and availability. One console line per request it handles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TurboVUi;
using AsyncSocket;
using DrabeLio.Core.IO.MessageDispatcher;
using DrabeLio.Core.IO.ProtocolSockets;
using DrabeLio.Core.Serialization.TurboVUi_V2;
using ValneTia.IO.Sockets;
using ValneTia.IO.Sockets.ObjectSockets;
using DrabeLio.Core.ApplicationModels.PacketStructure;

namespace TurboVUiGateway
{
    public partial class GatewayServer : IDisposable
    {
        private static readonly FirmwareVersion RadioVersion = new FirmwareVersion(2, 1, 0);
        private readonly GatewayConfig config;
        private readonly TCPAsyncSocketServer socketServer = new TCPAsyncSocketServer();
        private readonly CT_ProtocolListener listener;
        private readonly Dictionary<object, ClientSession> sessions = new Dictionary<object, ClientSession>();
        private readonly Timer presenceTimer;
        private ushort zone, channel;

        public GatewayServer(GatewayConfig config)
        {
            this.config = config;
            zone = config.Zone;
            channel = config.Channel;
            listener = new CT_ProtocolListener(socketServer);
            listener.OnClientConnect += connection => Session(connection);
            listener.OnClientDisconnect += ClientDisconnected;
            listener.RegisterObject<LoginRequest>(OnLogin, false);
            listener.RegisterObject<SetClientModeMsg>((c, a) => Log(c, "SetClientModeMsg " + a.Payload.mode), false);
            listener.RegisterObject<QueryMostRecentHistoryMsg>(OnQueryMostRecentHistory, false);
            RegisterRelays();
            RegisterMessages();
            RegisterHistory();
            presenceTimer = new Timer(state => SendPresence(), null, TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Listens on 127.0.0.1 and returns the port (the one the system chose for 0).
        /// </summary>
        public int Start(int port)
        {
            listener.StartListening(new CT_ProtocolV3(), new ValneTia.Networking.IPEndPoint("127.0.0.1", port));
            return ((ISocketServer)socketServer).LocalEndPoint.Port;
        }

        public void Dispose()
        {
            presenceTimer.Dispose();
            listener.Dispose();
        }

        private class ClientSession
        {
            public ICT_ProtocolConnection Connection;
            public PCUserEx User;
            public bool Welcomed;
            public MobileGpsInfo Gps = new MobileGpsInfo();
            public volatile object Replay;
        }

        private ClientSession Session(object connection)
        {
            lock (sessions)
            {
                ClientSession session;
                if (!sessions.TryGetValue(connection, out session))
                    sessions[connection] = session = new ClientSession { Connection = (ICT_ProtocolConnection)connection };
                return session;
            }
        }

        private ClientSession[] LoggedIn()
        {
            lock (sessions) return sessions.Values.Where(s => s.User != null).ToArray();
        }

        private void Log(object connection, string request)
        {
            ClientSession session = Session(connection);
            Console.WriteLine((session.User != null ? session.User.name : "client") + ": " + request);
        }

        private static void Send(ClientSession session, object message)
        {
            try { session.Connection.Send(message); }
            catch (IOException) { }
        }

        private static void Reply<T>(object connection, MessageReceivedArgs<T> request, object reply)
        {
            try { ((ICT_ProtocolConnection)connection).Send(reply, request.Header.UniqueID, true); }
            catch (IOException) { }
        }

        private void OnLogin(object connection, MessageReceivedArgs<LoginRequest> args)
        {
            LoginRequest request = args.Payload;
            ConfigUser user = config.Users.FirstOrDefault(u => u.Name == request.user);
            bool passwordOk = user != null && (request.clientMajorVersion >= 8
                ? request.SHA256Password == Shared.SHA256.GetAsciiHash(user.Password)
                : request.pass == user.Password);
            var reply = new LoginReply
            {
                response = LOGIN_REPLY.LOGIN_REPLY_INCORRECT_USERNAME_PASSWORD,
                serverMajorVersion = 8,
                serverMinorVersion = 1,
                serverBuildVersion = 0,
                mobileMappingEnabled = true,
                clientToClientEnabled = true,
                GpsFromClientSupported = true
            };
            ClientSession session = Session(connection);
            if (passwordOk)
            {
                bool elsewhere = LoggedIn().Any(s => s.User.id == user.Id);
                session.User = new PCUserEx { id = user.Id, name = user.Name, isClient = true, computerUser = request.computerUser };
                reply.user = session.User;
                reply.response = elsewhere ? LOGIN_REPLY.KEY_USER_LOGIN_LOGGED_IN : LOGIN_REPLY.KEY_USER_LOGIN;
            }
            Console.WriteLine(request.user + ": LoginRequest (version " + request.clientMajorVersion + "." + request.clientMinorVersion + ") -> " + reply.response);
            Reply(connection, args, reply);
        }

        /// <summary>
        /// The client asks for the recent history once it is logged in and has reset its state, so
        /// that is when the gateway tells it the rest.
        /// </summary>
        private void OnQueryMostRecentHistory(object connection, MessageReceivedArgs<QueryMostRecentHistoryMsg> args)
        {
            ClientSession session = Session(connection);
            Log(connection, "QueryMostRecentHistoryMsg " + args.Payload.Filter);
            if (session.User == null) return;
            if (!session.Welcomed)
            {
                session.Welcomed = true;
                Welcome(session);
            }
            Reply(connection, args, MostRecentHistory(session, args.Payload.Filter));
        }

        private void Welcome(ClientSession session)
        {
            Send(session, new GatewayNameMsg { name = config.Name });
            Send(session, new RadioStateChangeMsg(true));
            Send(session, new RadioFirmwareVersMsg { version = RadioVersion });
            Send(session, new UpdateGatewayTimeMsg { dateTime = DateTime.UtcNow });
            Send(session, new ChannelZoneNameUpdateMsg { zones = config.Zones.ToArray() });
            Send(session, new ChannelZoneStateMsg(channel, zone));
            Send(session, new UserStatusChangeMsgV2
            {
                isDataCurrent = true,
                status = config.Radios.Select(r => new UserAvailabilityStructV2(r.ToUser())
                {
                    status = r.Available ? USER_AVAILABILITY_STATUS.Available : USER_AVAILABILITY_STATUS.Unavailable,
                    lastUpdated = DateTime.UtcNow
                }).ToArray()
            });
            Send(session, Presence(LoggedIn().Where(s => s.Welcomed), false));
            foreach (ClientSession other in LoggedIn().Where(s => s.Welcomed && s != session))
                Send(other, Presence(new[] { session }, true));
        }

        /// <summary>
        /// The clients online with their last positions; isCurrent false makes it the whole list.
        /// </summary>
        private static PCUserExAvailableMsg Presence(IEnumerable<ClientSession> online, bool isCurrent)
        {
            ClientSession[] list = online.ToArray();
            return new PCUserExAvailableMsg { users = list.Select(s => s.User).ToArray(), gpsInfo = list.Select(s => s.Gps).ToArray(), isCurrent = isCurrent };
        }

        /// <summary>
        /// The whole list again, well within the 31 s after which the client takes a silent client
        /// for gone.
        /// </summary>
        private void SendPresence()
        {
            ClientSession[] online = LoggedIn().Where(s => s.Welcomed).ToArray();
            foreach (ClientSession session in online)
                Send(session, Presence(online, false));
        }

        private void ClientDisconnected(IObjectSocketConnection<Packet> connection)
        {
            ClientSession session;
            lock (sessions)
            {
                if (!sessions.TryGetValue(connection, out session)) return;
                sessions.Remove(connection);
            }
            if (session.User == null) return;
            Console.WriteLine(session.User.name + ": disconnected");
            ClientLeft(session);
            foreach (ClientSession other in LoggedIn().Where(s => s.Welcomed))
                Send(other, new PCUserExUnavailableMsg { users = new[] { session.User } });
        }
    }
}
