using DrabeLio.Core.ApplicationModels.Objects;
using DrabeLio.Core.IO.MessageDispatcher;
using System;
using System.Threading;
using ValneTia.Logging;
using TurboVUi;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using ValneTia.IO.Sockets.ObjectSockets;
using DrabeLio.Core.IO.ProtocolSockets;
using System.IO;
using System.Linq;

namespace DrabeLio.Core.Client.Managers
{
    /// <summary>
    /// Manages the code for a client connection to a radio gateway server.
    /// </summary>
    public class ClientConnectionManager : IConnectionManager, IDisposable
    {
        #region Events
        /// <summary>
        /// Fires when the gateway's connection status changes, such as moving from a 
        /// connecting state to a logged in state.
        /// </summary>
        public event ConnectionStatusChangedHandler ConnectionStatusChanged;

        /// <summary>
        /// Fires when a connection has an attempt to connect to the gateway for the first time, or 
        /// any subsequent retries after the initial attempt.
        /// </summary>
        public event ConnectionAttemptedHandler ConnectionAttempted;

        /// <summary>
        /// Fires when the inbound login status changes.
        /// </summary>
        public event ConnectionLoginStatusChangedHandler ConnectionLoginStatusChanged;

        /// <summary>
        /// Fires when the gateway's firmware version changes.
        /// </summary>
        public event ConnectionGatewayVersionUpdated ConnectionGatewayVersionUpdated;
        #endregion


        #region MultiThread Access Locking Variables
        /// <summary>
        /// Each lock guards one piece of state only, and none is held while another is taken.
        /// </summary>
        private readonly object timerLock = new object();
        private readonly object connectionStatusLock = new object();
        private readonly object loginStatusLock = new object();

        /// <summary>
        /// When true, Login sends ClientMajorVersionOverrideValue instead of the configured major
        /// version. The minor version still comes from settings.
        /// </summary>
        public bool ClientMajorVersionOverride { get; set; } = false;

        public int ClientMajorVersionOverrideValue { get; set; } = 8;
        #endregion

        #region Information Variables
        /// <summary>
        /// Cleared only by the public Disconnect() and set again by Connect. Socket_OnClose reads
        /// it to decide whether a dropped socket goes back to Connecting.
        /// </summary>
        private bool shouldAutoReconnect = true;
        /// <summary>
        /// Sent with every login request and replaced by the user from every login reply.
        /// </summary>
        public User lastConnectUser { get; set; } = new User();
        #endregion



        /// <summary>
        /// Creates a new gateway connection.
        /// </summary>
        /// <param name="socketClient">Protocol socket client.</param>
        /// <param name="settings">Client settings.</param>
        public ClientConnectionManager(ICT_ProtocolClient socketClient, ClientSettings settings)
        {
            if (socketClient == null)
                throw new ArgumentNullException("socketClient");
            if (settings == null)
                throw new ArgumentNullException("settings");


            this.client = socketClient;
            // Connect attempts and socket closes drive the whole status sequence: Connecting,
            // Connected, LoggedIn, Disconnected.
            this.client.OnConnectAttempt += Socket_OnConnectAttempt;
            this.client.OnDisconnect += Socket_OnClose;

            this.clientSettings = settings;

            // Listen for registration on the reader.
            RegisterObjectReceivedCallbacks();
        }

        public bool DisconnectOnNoPing { get { return client.DisconnectOnNoPing; } set { client.DisconnectOnNoPing = value; } }

        #region Private Methods

        private void RegisterObjectReceivedCallbacks()
        {
            // Any object we can receive.
            client.RegisterObject<ServerConnectMsg>(RECV_ServerConnectMsg);
            client.RegisterObject<LoginReply>(RECV_LoginReply);
        }

        /// <summary>
        /// Occurs when the socket connected to the end point.
        /// </summary>
        /// <param name="socket"></param>
        void Socket_OnConnectAttempt(IObjectSocketClient<Packet> socket)
        {
            // Only a connected socket moves the status on and sends the login.
            if (socket.Connected)
            {
                // startArgs is assigned by Connect before the timer starts, so it is set by the
                // time any attempt reports.
                GatewayHost = startArgs.Host;

                // Set before Login, so status listeners see Connected ahead of the LoggedIn that
                // the login reply sets.
                ConnectionStatus = ClientConnectionStatus.Connected;

                // Send the login request.
                Login();
            }
        }

        void Socket_OnClose(IObjectSocketClient<Packet> socket)
        {
            Logger.Debug("ClientConnectionManager: Socket_OnClose, shouldAutoReconnect=" + shouldAutoReconnect.ToString());
            // An unexpected close returns to Connecting and retries, unless the public
            // Disconnect() was called first.
            Disconnect(shouldAutoReconnect);
        }

        /// <summary>
        /// Cleans up the object.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Disconnect(false) stops the timer and reports Disconnected before the socket
                    // is disposed.
                    Disconnect(false);
                    client.Dispose();

                    // Dispose of the timer if required
                    if (this.reconnectTimer != null)
                        this.reconnectTimer.Dispose();

                    // Unregister receive events.
                    client.OnConnectAttempt -= Socket_OnConnectAttempt;
                    client.OnDisconnect -= Socket_OnClose;
                }
            }
            isDisposed = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Immediately flushes the connection from memory.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Connects to the gateway.
        /// </summary>
        /// <param name="host">Machine name or IP address.</param>
        public void Connect(DrabeLioEndpoint host, LICENSE_TYPE license, string username, string password)
        {
            Connect(host, license, 0, username, password);
        }

        /// <summary>
        /// Connects to the gateway.
        /// </summary>
        /// <param name="host">Machine name or IP address.</param>
        public void Connect(DrabeLioEndpoint host, LICENSE_TYPE license, ulong patchId, string username, string password)
        {
            if (isDisposed)
                throw new ObjectDisposedException("RadioGatewayConnection");

            // Any session in progress is torn down without auto-reconnect first, so its close
            // cannot start a retry of its own.
            if (ConnectionStatus != ClientConnectionStatus.Disconnected)
                Disconnect(false);

            shouldAutoReconnect = true;
            startArgs = new ClientConnectionManagerArgs(host, license, patchId, username, password);

            // The first tick increments before connecting, so the first attempt is reported as 2.
            // For example, 1 becomes 2 on the tick at 0 ms, and 3 on the tick at 5000 ms.
            attemptCount = 1;
            // Must be set before the timer starts, because ticks do nothing unless the status is
            // Connecting.
            ConnectionStatus = ClientConnectionStatus.Connecting;

            // Make sure we haven't already created a timer.
            lock (timerLock)
            {
                if (reconnectTimer != null)
                    reconnectTimer.Dispose();

                // A due time of 0 makes the first attempt immediate. After that, a tick every 5000
                // ms retries while the status stays Connecting.
                reconnectTimer = new Timer(ReconnectTimerTick, null, 0, 5000);
            }
        }

        /// <summary>
        /// Sends a login message.
        /// </summary>
        private void Login()
        {
            if (isDisposed)
                throw new ObjectDisposedException("RadioGatewayConnection");

            // Create a login message.
            var username = clientSettings.ComputerInfo.ComputerUser;
            var computerName = clientSettings.ComputerInfo.ComputerName;
            var macAddresses = clientSettings.ComputerInfo.IpAddresses.ToArray();
            var ipAddresses = clientSettings.ComputerInfo.MacAddress;
            //Send client version, if client version support was added
            var clientmajorVersion = this.clientSettings.ClientVersion.major;
            var clientminorVersion = this.clientSettings.ClientVersion.minor;
            if (ClientMajorVersionOverride)
                clientmajorVersion = ClientMajorVersionOverrideValue;

                // patchId is 0 when the short Connect overload was used.
                var loginRequest = new LoginRequest(startArgs.License, startArgs.Username, startArgs.Password, username, computerName, macAddresses, ipAddresses, clientmajorVersion, clientminorVersion) { receiveAudioCompression = this.clientSettings.AudioCodec, patchId = startArgs.LoginPatchId };
            loginRequest.lastUserLogin = this.lastConnectUser;
            loginRequest.clientProtocolVersion = ProtocolVersion.PROTOCOL_VERSION_PB;
            // The login always goes out with the default serializer. RECV_LoginReply switches to
            // protobuf only if the server's reply names that protocol.
            client.UseProtobufSerializer = false;
            client.Send(loginRequest);
        }

        /// <summary>
        /// If we're currently in a connecting state, tries to connect to the gateway.
        /// </summary>
        /// <param name="parameter"></param>
        private void ReconnectTimerTick(object parameter)
        {
            // Read once, so a status change during the tick cannot split the check from the
            // attempt.
            var currentConnectionStatus = this.ConnectionStatus;

            // Only attempt to reconnect if we're in a connecting state.
            if (currentConnectionStatus == ClientConnectionStatus.Connecting)
            {
                // Increase the counter.
                Interlocked.Increment(ref attemptCount);

                try
                {
                    Logger.Debug("ReconnectTimerTick() reconnect attempt :" + attemptCount.ToString());
                    // Reset on every attempt, because a previous session's login reply may have
                    // turned protobuf on.
                    client.UseProtobufSerializer = false;    
                    client.Connect(startArgs.Host.Endpoint, TimeSpan.FromSeconds(5));
                }
                catch (IOException ex)
                {
                    // Compared case-insensitively. "socket closed", with or without the period, is
                    // not logged as an exception but still reaches the debug log below.
                    switch (ex.Message.ToLower())
                    {
                        case "socket closed.":
                        case "socket closed":
                            // Swallow for this case.
                            break;
                        default:
                            Logger.Exception(ex);
                            break;
                    }
                    Logger.Debug("ReconnectTimerTick() connection failure :" + ex?.ToString());

                }
                catch (Exception e)
                {
                    ValneTia.Logging.Logger.Exception(e);
                    ValneTia.Logging.Logger.Debug(String.Format("ClientConnectionManager.ReconnectTimerTick() Exception:{0}", e.Message));
                }

                // Fires after every attempt, whether it succeeded or failed, with the already
                // incremented count.
                if (ConnectionAttempted != null)
                    ConnectionAttempted(this, AttemptCount);
            }
        }

        /// <summary>
        /// Immediately disconnects the connection with no timer involvement.
        /// </summary>
        public void Disconnect()
        {
            // Stops auto-reconnect on later socket closes until the next Connect.
            shouldAutoReconnect = false;
            Disconnect(false);
        }

        private void Disconnect(bool allowAutoReconnect)
        {

            var currentConnectionStatus = this.ConnectionStatus;

            // A connection that is already Disconnected is left alone, so repeated calls fire no
            // further status events.
            if (currentConnectionStatus != ClientConnectionStatus.Disconnected)
            {
                client.Disconnect();

                // If were logged in ( or client already logged in error) lets clear it so we get ready for next connection login status, event triggered
                if (LoginStatus == LOGIN_REPLY.KEY_USER_LOGIN || LoginStatus == LOGIN_REPLY.KEY_USER_LOGIN_LOGGED_IN)
                {
                    lock (loginStatusLock)
                    {
                        LoginStatus = LOGIN_REPLY.NONE;
                    }
                    CurrentUser = null;
                    CurrentUserAccount = null;
                }               
                
                // If we disconnected due to an error... fire an attempt to reconnect.
                // Set the counter to 1 on producers thread.
                if (allowAutoReconnect)
                {
                    // The timer keeps running. Setting Connecting makes the next tick, within 5000
                    // ms, retry, and that attempt is reported as 2.
                    attemptCount = 1;
                    ConnectionStatus = ClientConnectionStatus.Connecting;
                }
                else // Otherwise, chill on reconnecting
                {
                    lock (this.timerLock)
                    {
                        // The timer stays allocated but never fires until Connect replaces it.
                        reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    ConnectionStatus = ClientConnectionStatus.Disconnected;
                    // We're longer connected to the gateway?
                    GatewayHost = null;
                }
            }

        }


        /// <summary>
        /// Checks to see if we can send something and throws exceptions if there was a problem.
        /// </summary>
        private void VerifyCanSend()
        {
            if (this.isDisposed)
                throw new ObjectDisposedException("RadioGatewayConnection");

            var status = this.ConnectionStatus;

            // Connected is not enough. Before the login reply arrives, only the login request,
            // which goes straight to the socket client, can be sent.
            if (status != ClientConnectionStatus.LoggedIn)
                throw new InvalidOperationException("The gateway connection isn't logged in.");
        }

        /// <summary>
        /// Sends a packet to the gateway.
        /// </summary>
        /// <param name="packetPayload"></param>
        public void Send(Object packetPayload)
        {
            VerifyCanSend();
            client.Send(packetPayload);
        }

        /// <summary>
        /// Sends a packet to the gateway.
        /// </summary>
        /// <param name="packet"></param>
        public void SendPacket(Packet packet)
        {
            VerifyCanSend();
            client.Send(packet);
        }


        /// <summary>
        /// Sends an object and waits for a reply.
        /// </summary>
        /// <param name="packetPayload">Object.</param>
        /// <param name="timeout">Timeout.</param>
        /// <returns>The object it gets back. If it "times out", the timeout value is returned.</returns>
        public object SendAndWait(object packetPayload, TimeSpan timeout)
        {
            VerifyCanSend();

            return client.SendAndWait(packetPayload, timeout);
        }


        /// <summary>
        /// Attempts to unregister a previously registered object receiver.
        /// </summary>
        /// <typeparam name="T">Type of the object handler.</typeparam>
        /// <param name="callback">Method call handler.</param>
        /// <returns>True if the state changed, false if it didn't unregister.</returns>
        public bool UnregisterObject<T>(OnReceiveMessageDel<T> callback)
        {
            if (this.isDisposed)
                throw new ObjectDisposedException("RadioGatewayConnection");

            return client.UnregisterObject(callback);
        }

        /// <summary>
        /// Attempts to register an object receiver.
        /// </summary>
        /// <typeparam name="T">Type of the object handler.</typeparam>
        /// <param name="callback">Method call handler.</param>
        public void RegisterObject<T>(OnReceiveMessageDel<T> callback)
        {
            if (this.isDisposed)
                throw new ObjectDisposedException("RadioGatewayConnection");

            client.RegisterObject(callback);
        }

        /// <summary>
        /// Attempts to register an object receiver.
        /// </summary>
        /// <typeparam name="T">Type of the object handler.</typeparam>
        /// <param name="callback">Method call handler.</param>
        public void RegisterObject<T>(OnReceiveMessageDel<T> callback, bool isAsync)
        {
            if (this.isDisposed)
                throw new ObjectDisposedException("RadioGatewayConnection");

            client.RegisterObject(callback, isAsync);
        }
        #endregion


        #region Object Received Callbacks
        /// <summary>
        /// Processes server connect messages.
        /// </summary>
        private void RECV_ServerConnectMsg(object connection, MessageReceivedArgs<ServerConnectMsg> args)
        {
        }

        /// <summary>
        /// Process login replies.
        /// </summary>
        /// <param name="args"></param>
        private void RECV_LoginReply(object connection, MessageReceivedArgs<LoginReply> args)
        {
            var msg = args.Payload;
            GatewayVersion = new FirmwareVersion(msg.serverMajorVersion, msg.serverMinorVersion, msg.serverBuildVersion);
            // This choice holds for the rest of the session. The next connect attempt resets it.
            client.UseProtobufSerializer = msg.serverProtocolVersion == ProtocolVersion.PROTOCOL_VERSION_PB;
            CurrentUser = msg.user;
            CurrentUserAccount = msg.account;
            lastConnectUser = msg.user;
           
            MobileMappingEnabled = msg.mobileMappingEnabled;
            ClientToClientEnabled = msg.clientToClientEnabled;
            // Server major version 8 always gives false. Version 9 or above follows
            // clientToClientEnabled.
            PCClientToClientEnabled = msg.clientToClientEnabled && msg.serverMajorVersion > 8; //version 8 doesnt support; and version 9 only when explicitly allowed to
            MobileMappingMode = msg.MobileMappingMode;

            lock (loginStatusLock)
            {
                LoginStatus = msg.response;
            }

            // Any reply other than the two success codes disconnects without auto-reconnect, so a
            // rejected login is not retried every 5 seconds.
            if (msg.response != LOGIN_REPLY.KEY_USER_LOGIN && msg.response != LOGIN_REPLY.KEY_USER_LOGIN_LOGGED_IN)
            {
                this.Disconnect(false);
            }
            else
            {
                ConnectionStatus = ClientConnectionStatus.LoggedIn;
            }
        }

        #endregion

        #region Public Properties

        public DrabeLioEndpoint GatewayHost { get; private set; }

        private FirmwareVersion gwVersion;
        public FirmwareVersion GatewayVersion
        {
            get { return gwVersion; }
            private set
            {
                var oldVersion = gwVersion;
                gwVersion = value;
                // Fires only on a real change. The same reference, or an Equals match, fires
                // nothing; a change to or from null always fires.
                if (ReferenceEquals(oldVersion, gwVersion))
                    return;   // No update necessary
                else if (value == null)
                    FireGwVersionChange(); // Changed from non-null to NULL
                else if (oldVersion == null)
                    FireGwVersionChange(); // New version that wasn't previously NULL
                else
                {
                    if (!oldVersion.Equals(value))
                        FireGwVersionChange();
                }
            }
        }

        //event helper
        private void FireGwVersionChange()
        {
            if (ConnectionGatewayVersionUpdated != null)
                this.ConnectionGatewayVersionUpdated(this, this.GatewayVersion);
        }

        public User CurrentUser { get; private set; }

        public UserAccount CurrentUserAccount { get; private set; }

        public bool MobileMappingEnabled { get; private set; }
        public bool ClientToClientEnabled { get; private set; }
        public bool PCClientToClientEnabled { get; private set; }

        public MobileMappingMode MobileMappingMode { get; private set; }

        #region Status Properties
        public int AttemptCount { get { return attemptCount; } }

        private int attemptCount;
        /// <summary>
        /// ConnectionStatusChanged fires on every assignment, even an unchanged one, and passes the
        /// status as re-read after the lock is released.
        /// </summary>
        public ClientConnectionStatus ConnectionStatus
        {
            get
            {
                lock (connectionStatusLock)
                    return connectionStatus;
            }
            private set
            {
                lock (connectionStatusLock)
                    connectionStatus = value;

                // Fire on status change.
                if (ConnectionStatusChanged != null)
                    ConnectionStatusChanged(this, this.ConnectionStatus);
            }
        }
        private ClientConnectionStatus connectionStatus;


        public TurboVUi.LOGIN_REPLY LoginStatus
        {
            get
            {
                return loginStatus;
            }
            // Fires on every assignment, even an unchanged one. Reads are not locked, unlike
            // ConnectionStatus.
            private set
            {
                loginStatus = value;

                // Fire on status change.
                if (ConnectionLoginStatusChanged != null)
                    ConnectionLoginStatusChanged(this, this.loginStatus);
            }
        }
        private TurboVUi.LOGIN_REPLY loginStatus;


        public FirmwareVersion RadioFirmware
        {
            get
            {
                return radioFirmware;
            }
            private set
            {
                radioFirmware = value;
            }
        }


        private FirmwareVersion radioFirmware;


        #endregion

        #region Internal Variables

        private bool isDisposed;

        /// <summary>
        /// Specifies the connect arguments.
        /// </summary>
        private ClientConnectionManagerArgs startArgs;

        /// <summary>
        /// Starts connection reitries to the end point.
        /// </summary>
        private Timer reconnectTimer;



        private ICT_ProtocolClient client;

        private readonly ClientSettings clientSettings;
        #endregion
        #endregion
    }


    /// <summary>
    /// Holds the Connect arguments that are reused for each retry and each login. The four-argument
    /// form uses patch ID 0.
    /// </summary>
    public class ClientConnectionManagerArgs
    {
        public ClientConnectionManagerArgs(DrabeLioEndpoint host, LICENSE_TYPE license, string username, string password) : this(host, license, 0, username, password) { }

        public ClientConnectionManagerArgs(DrabeLioEndpoint host, LICENSE_TYPE license, ulong patchId, string username, string password)
        {

            this.Host = host;
            this.License = license;
            this.LoginPatchId = patchId;
            this.Username = username;
            this.Password = password;
        }

        public DrabeLioEndpoint Host { get; private set; }

        public LICENSE_TYPE License { get; private set; }

        public ulong LoginPatchId { get; private set; }

        public string Username { get; private set; }

        public string Password { get; private set; }
    }
}
