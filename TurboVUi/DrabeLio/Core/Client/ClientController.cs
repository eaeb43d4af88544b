/*
 * Builds one client from a socket client, two audio factories and settings by creating a shared
 * connection manager and a set of feature managers around it, then exposes those managers as
 * properties. Construction order matters because later managers take earlier ones as arguments:
 * the audio manager comes before the call manager and the history player, the time manager before
 * the status and history managers, and the channel and call managers before the display manager.
 * Connect and Disconnect check disposal and arguments, then forward to the connection. Dispose
 * tears down the call, session and connection managers in that order. ClientControllerStartArgs
 * bundles the same login values and adds a shortcut for patch logins.
 */
using System;

using DrabeLio.Core.ApplicationModels.Objects;
using DrabeLio.Core.ApplicationModels.PacketStructure;
using DrabeLio.Core.IO.MessageDispatcher;
using DrabeLio.Core.IO.ProtocolSockets;

using DrabeLio.Core.Client.Managers;

using ValneTia.Logging;
using ValneTia.Tasks;

namespace DrabeLio.Core.Client
{
    public class ClientController : IDisposable
    {
        /// <summary>
        /// Sent as the patch id by the license-type Connect overload, so that login goes out with
        /// patch id 0.
        /// </summary>
        private const ulong NoPatchId = 0;

        private bool isDisposed;
        
        public ClientController(ICT_ProtocolClient socketClient, IAudioPlayerFactory audioPlayerFactory, IAudioRecorderFactory audioRecorderFactory, ClientSettings settings)
        {
            if (socketClient == null)
                throw new ArgumentNullException("socketClient");

            if (audioPlayerFactory == null)
                throw new ArgumentNullException("audioPlayerFactory");

            if (audioRecorderFactory == null)
                throw new ArgumentNullException("audioRecorderFactory");

            if (settings == null)
                throw new ArgumentNullException("settings");

            Settings = settings;

            AudioManager = new AudioManager(Settings, audioPlayerFactory, audioRecorderFactory);

            // Every manager built below receives this same connection instance, so they all share
            // one socket and one login state.
            Connection = new ClientConnectionManager(socketClient, Settings);
            
            Session = new ClientSessionManager(Connection);
            
            TimeManager = new TimeManager(Connection);
            
            Calls = new ClientCallManager(Connection, settings, AudioManager);
            
            Texts = new ClientTextManager(Connection);
            
            Channels = new ClientChannelManager(Connection);
            
            Emergency = new ClientEmergencyManager(Connection);
            
            Statuses = new ClientSubscriberStatusManager(Connection, TimeManager);
            
            RawDisplay = new ClientRawDisplayManager(Connection);

            History = new HistoryEventManager(Connection, TimeManager);

            AudioHistoryPlayer = new AudioHistoryPlayer(Connection, settings, AudioManager);

            Display = new ClientDisplayManager(Connection, Channels, Calls);


        }

        /// <summary>
        /// Only the call, session and connection managers are disposed, and the connection goes
        /// last, after the managers that were built on it. isDisposed is set outside the check, so
        /// repeated calls do nothing further.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    Calls.Dispose();

                    Session.Dispose();

                    Connection.Dispose();
                }
            }

            isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
     
        /// <summary>
        /// Connect, Disconnect and Dispose read this property, so reassigning it changes what they
        /// act on. The managers were handed the instance that existed at construction.
        /// </summary>
        public IConnectionManager Connection { get; set; }
        public ClientSessionManager Session { get; private set; }
        public ClientSettings Settings { get; private set; }

        public ClientCallManager Calls { get; private set; }
        public ClientTextManager Texts { get; private set; }
        public ClientChannelManager Channels { get; private set; }
        public ClientEmergencyManager Emergency { get; private set; }
        public ClientSubscriberStatusManager Statuses { get; private set; }
        public ClientRawDisplayManager RawDisplay { get; private set; }
        public AudioManager AudioManager { get; set; }
        public ITimeSource TimeManager { get; private set; }
        public ClientDisplayManager Display { get; private set; }
        public HistoryEventManager History { get; private set; }
        public AudioHistoryPlayer AudioHistoryPlayer { get; private set; }

        #region Connection

        /// <summary>
        /// Patch login always uses the client license type together with the given patch id.
        /// </summary>
        public void Connect(DrabeLioEndpoint host, ulong patchId, string username, string password)
        {
            Connect(host, TurboVUi.LICENSE_TYPE.CLIENT_LICENSE, patchId, username, password);
            
        }

        /// <summary>
        /// License login passes NoPatchId, so the patch id sent is 0.
        /// </summary>
        public void Connect(DrabeLioEndpoint host, TurboVUi.LICENSE_TYPE licenseType, string username, string password)
        {
            Connect(host, licenseType, NoPatchId, username, password);
        }

        /// <summary>
        /// Rejects use after Dispose and a null host, username or password before anything reaches
        /// the connection. An empty password passes.
        /// </summary>
        private void Connect(DrabeLioEndpoint host, TurboVUi.LICENSE_TYPE licenseType, ulong patchId, string username, string password)
        {
            if (isDisposed)
                throw new ObjectDisposedException("RadioGatewayClientContext");

            if (host == null)
                throw new ArgumentNullException("host");

            if (username == null)
                throw new ArgumentNullException("username");

            if (password == null)
                throw new ArgumentNullException("password");

            Connection.Connect(host, licenseType, patchId, username, password);
        }

        public void Disconnect()
        {
            if (isDisposed)
                throw new ObjectDisposedException("RadioGatewayClientContext");

            Connection.Disconnect();
        }

        #endregion
    }

    public class ClientControllerStartArgs
    {
        /// <summary>
        /// The chained constructor runs first and sets LoginPatchId to 0, with username "Patch", an
        /// empty password and the client license. This body then overwrites LoginPatchId with
        /// patchId.
        /// </summary>
        public ClientControllerStartArgs(DrabeLioEndpoint host, ulong patchId)
            : this(TurboVUi.LICENSE_TYPE.CLIENT_LICENSE, host, "Patch", "")
        {
            LoginPatchId = patchId;
        }

        public ClientControllerStartArgs(TurboVUi.LICENSE_TYPE licenseType, DrabeLioEndpoint host, string username, string password)
        {
            if (host == null)
                throw new ArgumentNullException("host");

            if (username == null)
                throw new ArgumentNullException("username");

            if (password == null)
                throw new ArgumentNullException("password");

            LoginPatchId = 0;

            this.LicenseType = licenseType;
            this.Host = host;
            this.Username = username;
            this.Password = password;
        }

        public TurboVUi.LICENSE_TYPE LicenseType { get; private set; }

        public DrabeLioEndpoint Host { get; private set; }
        
        public string Username { get; private set; }
        
        public string Password { get; private set; }

        public ulong LoginPatchId { get; private set; }
    }
}
