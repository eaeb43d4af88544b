using System;
using System.Linq;
using System.Net.NetworkInformation;

/// <summary>
/// Class for managing the data transfers and status events on a session with 
/// the Dispatch Gateway. Acts as middleware between message rx/tx to simplify
/// application logic.
/// </summary>
namespace DrabeLio.Core.Client.Managers
{
    using TurboVUi;
    using DrabeLio.Core.ApplicationModels.Objects;
    using DrabeLio.Core.IO.MessageDispatcher;

    
    /// <summary>
    /// Primary client-side method for sending and receiving messages.
    /// </summary>
    public class ClientSessionManager : IDisposable
    {
        private bool isDisposed = false;

        #region Constructors...

        /// <summary>
        /// Creates a new instance of the client-side Gateway session processor. Registers
        /// itself with the associated connection so it can access the MessageReceivedQueue.
        /// </summary>
        public ClientSessionManager(IConnectionManager connection)
        {
            // The connection must not be null, because it is dereferenced straight away to
            // subscribe to events.
            this.Connection = connection;
            this.GatewayName = "";
            // Name and radio version start as an empty string and an empty FirmwareVersion, so
            // neither property is null before the gateway reports.
            this.RadioVersion = new FirmwareVersion();

            // Register for connection event notifications.
            this.Connection.ConnectionAttempted += new ConnectionAttemptedHandler(connection_ConnectionAttempted);
            this.Connection.ConnectionStatusChanged += new ConnectionStatusChangedHandler(Connection_ConnectionStatusChanged);
            this.Connection.ConnectionLoginStatusChanged += new ConnectionLoginStatusChangedHandler(Connection_ConnectionLoginStatusChanged);

            this.RegisterObjectReceivedCallbacks();
        }

        /// <summary>
        /// Gateway session processor instance destructor.
        /// </summary>
        ~ClientSessionManager()
        {
            Dispose(false);
        }
        #endregion Constructors...



        #region Event definitions...

        /// <summary>
        /// Even that is fired each time a connection is attempted.
        /// </summary>
        public event ConnectionAttemptedHandler ConnectionAttempted;

        /// <summary>
        /// Event that is fired each time there is a status change that is meaningful to the clients
        /// </summary>
        public event ConnectionStatusChangedHandler ConnectionStatusChanged;

        /// <summary>
        /// Event that is fired each time there is a change in the Login status because it is outside
        /// of the scope of the general status/error messages.
        /// </summary>
        public event ConnectionLoginStatusChangedHandler ConnectionLoginStatusChanged;

        /// <summary>
        /// Event that's fired when there's a change to the gateway name configuration setting.
        /// </summary>
        public event GatewayNameChanged GatewayNameChanged;

        /// <summary>
        /// Event that's fired when there's a change to the Gateway's radio firmware value
        /// </summary>
        public event GatewayRadioVersionChanged GatewayRadioVersionChanged;

        /// <summary>
        /// Event that's fired when a connection change has come from the gateway. Provides
        /// a value specifying the report state of the radio connection.
        /// </summary>
        public event RadioConnectedChangedHandler RadioConnectedChanged;
        #endregion Event definitions...

        #region Private method definitions...

        /// <summary>
        /// Method for registering object received callers with the message dispacher
        /// contained in the current connection.
        /// </summary>
        private void RegisterObjectReceivedCallbacks()
        {
            // Register all the rx methods..
            Connection.RegisterObject<RadioStateChangeMsg>(RECV_RadioStateChangeMsg, false);
            Connection.RegisterObject<GatewayNameMsg>(RECV_GatewayNameMsg, false);
            Connection.RegisterObject<RadioFirmwareVersMsg>(RECV_RadioFirmwareVersionMsg, false);
        }

        private void UnregisterObjectRxCallbacks()
        {
            // Unregister all the rx methods..
            Connection.UnregisterObject<RadioStateChangeMsg>(RECV_RadioStateChangeMsg);
            Connection.UnregisterObject<GatewayNameMsg>(RECV_GatewayNameMsg);
            Connection.UnregisterObject<RadioFirmwareVersMsg>(RECV_RadioFirmwareVersionMsg);
        }

        /// <summary>
        /// Re-raises the attempt with this manager as the sender in place of the connection.
        /// </summary>
        private void connection_ConnectionAttempted(object sender, Int32 attemptCount)
        {
            if (this.ConnectionAttempted != null)
                this.ConnectionAttempted(this, attemptCount);
        }

        private void Connection_ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            // Simple state machine to determine what needs to be sent.
            if (status == ClientConnectionStatus.LoggedIn)
            {
                // The mode is resent on every transition to LoggedIn, so each login carries the
                // current ClientMode. If it was never assigned, that is the enum's default value.
                this.SendClientMode();
            }

            //Generate event to notify clients
            if (status == ClientConnectionStatus.Connecting)
				this.RadioConnected = true;

            // Subscribers are notified after the mode send and the RadioConnected update, so they
            // observe both.
            if (this.ConnectionStatusChanged != null)
                this.ConnectionStatusChanged(this, status);
        }

        private void Connection_ConnectionLoginStatusChanged(object sender, LOGIN_REPLY loginStatus)
        {
            //Generate event to notify clients
            if (this.ConnectionLoginStatusChanged != null)
            {
                this.ConnectionLoginStatusChanged(this, loginStatus);
            }
        }
        #endregion

        #region Event recievers...

        /// <summary>
        /// Callback to handle all inbound GatewayRadioFirmwarVersionMsg messages and the result of GetVersion() requests.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="message"></param>
        private void RECV_RadioFirmwareVersionMsg(Object connection, MessageReceivedArgs<RadioFirmwareVersMsg> args)
        {
            // A null argument, payload or version drops the message silently, and no event is
            // raised.
            if (args != null && args.Payload != null)
            {
                FirmwareVersion fwv = args.Payload.version;
                if(fwv != null)
                { 
                    this.RadioVersion = fwv;
                    // Done
                    if (this.GatewayRadioVersionChanged != null)
                    {
                        this.GatewayRadioVersionChanged(this, fwv);
                    }
                }
            }
        }

        /// <summary>
        /// Callback to handle all inbound GatewayNameMsg messages and the result of GetGateway() requests.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="message"></param>
        private void RECV_GatewayNameMsg(Object connection, MessageReceivedArgs<GatewayNameMsg> args)
        {
            var gatewayName = args.Payload;
            // A null name is stored as an empty string, keeping GatewayName non-null as the
            // constructor set it.
            this.GatewayName = gatewayName.name ?? "";
            
            // Done
            if(this.GatewayNameChanged != null)
            {
                this.GatewayNameChanged(this, this.GatewayName);
            }
        }

        /// <summary>
        /// Callback to handle a RadioStateChangeMsg message from the Gateway.
        /// </summary>
        /// <param name="connection">The connection associaiated with the message.</param>
        /// <param name="message">The Radio State Change message from the Gateway.</param>
        private void RECV_RadioStateChangeMsg(Object connection, MessageReceivedArgs<RadioStateChangeMsg> args)
        {
            var rscMsg = args.Payload;

            // The property is set before the event, so handlers that read RadioConnected see the
            // new value.
            RadioConnected = rscMsg.connected;

            // Report this to client apps
            if (RadioConnectedChanged != null)
                RadioConnectedChanged(this, rscMsg.connected);
        }
        #endregion Event recievers...

        /// <summary>
        /// Unsubscribing happens only on an explicit Dispose(), not from the finalizer, where the
        /// connection may already have been finalized. After the first call the flag makes later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    //Disconnect Events..
                    Connection.ConnectionAttempted -= new ConnectionAttemptedHandler(connection_ConnectionAttempted);
                    // Removing a newly built delegate works because delegates compare equal by
                    // target and method.
                    Connection.ConnectionStatusChanged -= new ConnectionStatusChangedHandler(Connection_ConnectionStatusChanged);
                    Connection.ConnectionLoginStatusChanged -= new ConnectionLoginStatusChangedHandler(Connection_ConnectionLoginStatusChanged);
                    UnregisterObjectRxCallbacks();
                }                
            }
            isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer's Dispose(false) call is not needed.
            GC.SuppressFinalize(this);
        }

        #region Private member variables + Properties...
        private IConnectionManager Connection;
        #endregion Private member variables...

        #region Public Properties...

        /// <summary>
        /// ClientMode controls the Gateway thread assigned to this connection. This sets
        /// the Gateway into Display Prior or Event Prior mode. For details, see the 
        /// Turbo V API documentation.
        /// </summary>
        public TurboVUi.ClientMode ClientMode
        {
            get { return this.clientMode; }
            set
            {
                this.clientMode = value;
                // Dispatch mode turns on disconnect-on-missing-ping and any other mode turns it
                // off. This is set before the send, so it holds even when sending fails, since
                // SendClientMode catches its own exceptions.
                this.Connection.DisconnectOnNoPing = (value == ClientMode.ClientModeDispatch);
                // Every assignment sends the mode, even when the value is unchanged.
                SendClientMode();
            }
        }
        TurboVUi.ClientMode clientMode;

        private void SendClientMode()
        {
            try
            {
                var clientModeMsg = new TurboVUi.SetClientModeMsg(this.ClientMode);
                this.Connection.Send(clientModeMsg);
            }
            catch (Exception e)
            {
                // Matching is on the lower-cased exception text, so any other wording falls to the
                // logged branch. The two listed texts cover a connection that closes between the
                // status change and the send.
                switch (e.Message.ToLower())
                {
                    case "socket closed.":
                    case "the gateway connection isn't logged in.":
                        // Don't worry about this, it can happen if something else closes the
                        // connection before the callback method is finished.
                        break;
                    default:
                        ValneTia.Logging.Logger.Exception(e);
                        break;
                }
                // This debug line is written for every failure, including the ones the switch
                // ignores.
                ValneTia.Logging.Logger.Debug("ClientSessionManager.SendClientMode() Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Property that specifies what status the Radio connection is in. Is updated each time
        /// </summary>
        public Boolean RadioConnected { get; private set; }

        public DrabeLioEndpoint GatewayHost { get { return this.Connection.GatewayHost; } }
        public String GatewayName { get; private set; }

        public FirmwareVersion RadioVersion { get; private set; }

        public FirmwareVersion GatewayVersion { get { return this.Connection.GatewayVersion; } }

        public User CurrentUser { get { return this.Connection.CurrentUser; } }
        public UserAccount CurrentUserAccount { get { return this.Connection.CurrentUserAccount; } }

        public Int32 AttemptCount { get { return this.Connection.AttemptCount; } }
        public ClientConnectionStatus ConnectionStatus { get { return this.Connection.ConnectionStatus; } }
        public LOGIN_REPLY LoginStatus { get { return this.Connection.LoginStatus; } }

        public FirmwareVersion RadioFirmware
        {
            get { return this.Connection.RadioFirmware; }
        }

        public Boolean MobileMappingEnabled
        {
            get
            {
                return this.Connection.MobileMappingEnabled;
            }
        }

        public Boolean ClientToClientEnabled
        {
            get
            {
                return this.Connection.ClientToClientEnabled;
            }
        }

        public Boolean PCClientToClientEnabled
        {
            get
            {
                return this.Connection.PCClientToClientEnabled;
            }
        }

        public MobileMappingMode MobileMappingMode
        {
            get
            {
                return this.Connection.MobileMappingMode;
            }
        }
        #endregion Public Properties...
    }
}
