/*
 * Runs the app side of a gateway client. A lazily created singleton wires platform services into a
 * ClientController, which is built over a CT_ProtocolV3 socket connection, and then reacts to its
 * session, text and call events. Connect blocks its caller until three ManualResetEvents
 * (connection, login and gateway name) are set by session handlers or by Disconnect, or until the
 * timeout passes. It then turns the login reply into true, false or an exception. Successful
 * logins start location tracking and stamp the matching saved gateway. Radio version and gateway
 * name changes update that gateway through EditGateway, which rewrites the XML client data under
 * EditLock, while Bluetooth PTT presses feed a debounce object and app sounds.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ValneTia;
using ValneTia.Common;
using ValneTia.IO.Sockets;
using ValneTia.Networking;
using ValneTia.ObjectMapping.ImmutableObjects;
using DrabeLio.Core.Client;
using DrabeLio.Core.Client.Managers;
using DrabeLio.Core.Serialization;
using DrabeLio.Core.Serialization.TurboVUi_V2;
using DrabeLio.Core.ApplicationModels.Objects;
using TurboVUi;
using System.Xml.Serialization;
using DrabeLio.Core.IO.ProtocolSockets;
using ValneTia.Common.HelperObjects;
using DrabeLio.Core.IO.MessageDispatcher;
using ValneTia.Bluetooth;
using ValneTia.Logging;

namespace TurboVUiAppController
{
    public delegate void ConnectionAttempt(AsyncSocket socket, bool connected, string address, int port);
    public delegate void Connected(TurboVUIClient client, bool isConnected, string address, int port);

    public class TurboVUIClient
    {
        /// <summary>
        /// User settings with defaults; only DefaultToSpeaker, AllowBluetoothHandsfree,
        /// UseDataCompression, MaintainRadioConnectionOnAppClose and InterruptPhoneConversations
        /// start true, the strings start empty and the rest start false or 0. The client creates a
        /// fresh instance and does not load it from storage here.
        /// </summary>
        public class Preferences
        {
            public Preferences()
            {
            }

            public bool DefaultToSpeaker { get; set; } = true;
            public bool VibrateOnRxText { get; set; }
            public bool VibrateOnRxCall { get; set; }
            public bool AllowBluetoothHandsfree { get; set; } = true;
            public bool CloseOnAppEnterBackground { get; set; }
            public bool UseNoiseReductionforVoice { get; set; }
            public bool UseDataCompression { get; set; } = true;
            public bool UseMicAutomaticGainControl { get; set; }
            public bool UseAutomaticGainControl { get; set; }
            public bool UseBluetoothPtt { get; set; } = false;
            public string BluetoothPttUuid { get; set; } = "";
            public string BluetoothPttProfileUuid { get; set; } = "";
            public bool BluetoothConnectAsServer { get; set; } = false;
            public bool BluetoothVendorSpecificHeadset { get; set; }
            public bool UseBluetoothBLE { get; set; } = false;
            public string BluetoothBLEServiceUuid { get; set; } = "";
            public string BluetoothBLEDeviceName { get; set; } = "";
            public int RecordGainmB { get; set; }
            public int PlaybackGainmB { get; set; }
            public bool AllowHighQualityBluetooth { get; set; }
            public bool UseVolumeButtonForPtt { get; set; }

            public bool UseBluetoothForAudio { get; set; }

            public bool BluetoothAudioConnect_UserHasBeenAsked { get; set; }
            public int HardwarePttButtonId { get; set; }
            public bool MaintainRadioConnectionOnAppClose { get; set; } = true;
            public bool InterruptPhoneConversations { get; set; } = true;
            public bool LegacyGatewayConnectionAccepted { get; set; } = false;

        }

        /// <summary>
        /// Captures the dependencies once so that Instance can build the singleton later; each
        /// CreateClient call builds a separate client from the same objects.
        /// </summary>
        public class TurboVUIClientFactory
        {
            IAudioRecorderFactory recorderFactory;
            IAudioPlayerFactory playerFactory;
            IFactory<ISocket> socketFactory;
            IKeyValueStorageFactory dataStorage;
            IAppSounds appSounds;
            IDeviceNativeCalls deviceInfo;
            IMobileKeyboard mobileKeyboard;
            ILocationManager locationManager;
            ValneTia.Bluetooth.IBluetoothManager bluetoothManager;
            IAltPttSources altPttSources;

            public TurboVUIClientFactory(IAudioRecorderFactory recorderFactory, IAudioPlayerFactory playerFactory, IFactory<ISocket> socketFactory, IKeyValueStorageFactory dataStorage, IAppSounds appSounds, IDeviceNativeCalls deviceInfo, IMobileKeyboard mobileKeyboard, ILocationManager locationManager, ValneTia.Bluetooth.IBluetoothManager bluetoothManager, ValneTia.IAltPttSources altPttSources)
            {
                // Only dataStorage is checked here; the other required dependencies are checked
                // when CreateClient runs the client constructor.
                if (dataStorage == null)
                    throw new ArgumentNullException("dataStorage");

                this.recorderFactory = recorderFactory;
                this.playerFactory = playerFactory;
                this.socketFactory = socketFactory;
                this.dataStorage = dataStorage;
                this.appSounds = appSounds;
                this.deviceInfo = deviceInfo;
                this.mobileKeyboard = mobileKeyboard;
                this.locationManager = locationManager;
                this.bluetoothManager = bluetoothManager;
                this.altPttSources = altPttSources;
            }

            public TurboVUIClient CreateClient()
            {
                return new TurboVUIClient(recorderFactory, playerFactory, socketFactory, dataStorage,
                    appSounds, deviceInfo, mobileKeyboard, locationManager, bluetoothManager, altPttSources);
            }
        }

        /// <summary>
        /// Guards lazy creation so that concurrent first reads of Instance build at most one
        /// client.
        /// </summary>
        private static object singletonCreationLock = new object();
        private static TurboVUIClient singleton = null;
        public const Int32 DefaultPort = 48222;
        /// <summary>
        /// Storage path for the serialized ClientData; the generated device id is kept separately
        /// under "Mac".
        /// </summary>
        private const String ClientDataFilePath = "ClientData";
        public static TurboVUIClientFactory AppControllerFactory;

        /// <summary>
        /// All text notifications share ID 11, so a single CancelLocalNotification in Connect
        /// clears them.
        /// </summary>
        public const int NotificationID_Connection = 10;
        public const int NotificationID_TextReceived = 11;
        public const double LOCATION_MIN_DISTANCE = 1001d;
        public const int LOCATION_UPDATE_INTERVAL = 30000;

        /// <summary>
        /// Returns null while AppControllerFactory is unset and tries again on the next read; once
        /// a client exists, it is cached and later factory changes are ignored.
        /// </summary>
        public static TurboVUIClient Instance
        {
            get
            {
                lock (singletonCreationLock)
                {
                    if (singleton == null)
                    {
                        if (AppControllerFactory != null)
                        {
                            singleton = AppControllerFactory.CreateClient();
                        }
                    }
                }

                return singleton;
            }
        }

        public TurboVUIClient.Preferences ClientPreferences { get; set; }

        /// <summary>
        /// Set by every Connect call; the login handler reads it to decide whether to start
        /// location tracking.
        /// </summary>
        private bool bStartLocationTracking = true;
        /// <summary>
        /// The three events Connect waits on. Session handlers set them on Connected, on a final
        /// login reply and on a gateway name change, and Disconnect sets all three to release a
        /// waiting Connect.
        /// </summary>
        private ManualResetEvent connectionStatusEvent = new ManualResetEvent(false);
        private ManualResetEvent loginStatusEvent = new ManualResetEvent(false);
        private ManualResetEvent gatewayNameEvent = new ManualResetEvent(false);
        /// <summary>
        /// Serializes reads and writes of the stored client data, including the read-modify-write
        /// in EditGateway.
        /// </summary>
        public readonly object EditLock = new object();
        /// <summary>
        /// True from Disconnect until Connect clears it after resetting the events; after the wait,
        /// Connect returns false instead of throwing if a Disconnect came in meanwhile.
        /// </summary>
        private bool userDisconnects = false;
        private int maxConnectAttempts = 0;
        private bool isBackground = false;
        /// <summary>
        /// Counts text notifications since the last connect to a different host; on Android it
        /// switches the notification to a summary once it passes 1.
        /// </summary>
        public int TextReceiptCount { get; set; } = 0;

        /// <summary>
        /// Checks required dependencies, builds the protocol connection and controller, then
        /// subscribes to session, text and call events. Because the handlers run on controller
        /// threads, every field they read is assigned before or during this constructor.
        /// </summary>
        private TurboVUIClient(IAudioRecorderFactory recorderFactory, IAudioPlayerFactory playerFactory, IFactory<ISocket> socketFactory, IKeyValueStorageFactory dataStorage, IAppSounds appSounds, IDeviceNativeCalls nativeCalls, IMobileKeyboard mobileKeyboard, ILocationManager locationManager, ValneTia.Bluetooth.IBluetoothManager bluetoothManager, ValneTia.IAltPttSources altPttSources)
        {
            if (dataStorage == null)
                throw new ArgumentNullException("dataStorage");

            if (recorderFactory == null)
                throw new ArgumentNullException("recorderFactory");

            if (socketFactory == null)
                throw new ArgumentNullException("socketFactory");

            if (appSounds == null)
            {
                throw new ArgumentNullException("appSounds");
            }

            if (nativeCalls == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }

            MobileKeyboard = mobileKeyboard;
            LocationManager = locationManager;
            ClientPreferences = new Preferences();

            // The socket comes from the factory and is wrapped by the protocol client that
            // ClientController drives.
            ISocket socket = socketFactory.CreateInstance();
            CT_ProtocolV3 protocol = new CT_ProtocolV3();
            ICT_ProtocolClient connection = new CT_ProtocolClient(socket, protocol);

            AppSounds = appSounds;
            this.DeviceNativeCall = nativeCalls;
            // DataStorage and DeviceNativeCall must be assigned before ClientSettings is built,
            // because GetMAC reads and writes storage and the builder reads the device name and
            // platform.
            DataStorage = new XmlDataStorage(dataStorage);

            ClientSettings clientSettings = new ClientSettings(
                    new DrabeLio.Core.ApplicationModels.Objects.ComputerSettings.Builder
                    {
                        ComputerName = DeviceNativeCall.DevicePersonalName,
                        ComputerUser = DeviceNativeCall.DevicePlatform,
                        MacAddress = GetMAC()
                    }.Build(),
                    8,
                    0,
                    0);


            ClientController = new ClientController(connection, playerFactory, recorderFactory, clientSettings);
            // ConnectionLoginStatusChanged gets two handlers: this one records the login on the
            // saved gateway, and the one below drives location tracking and the login wait.
            ClientController.Session.GatewayRadioVersionChanged += clientSession_GatewayRadioVersionChanged;
            ClientController.Session.GatewayNameChanged += clientSession_GatewayNameChange;
            ClientController.Session.ConnectionLoginStatusChanged += clientSession_GatewayLoginChange;
            ClientController.Texts.TextMessageReceived += ClientController_Texts_TextMessageReceived;
            ClientController.Texts.TextMessageSent += ClientController_Texts_TextMessageSent;
            ClientController.Calls.BeforeTransmitting += Calls_BeforeTransmitting;
            ClientController.Calls.AfterStopTransmitting += Calls_AfterStopTransmitting;

            ClientTextHistory = new ClientTextHistory(ClientController, ClientController.History);
            ClientAudioHistory = new ClientAudioHistory(ClientController);

            this.ClientController.Session.ConnectionLoginStatusChanged += connectionLoginStatusChanged;
            this.ClientController.Session.ConnectionStatusChanged += Session_ConnectionStatusChanged;
            // Registers OnBeginCall for incoming AudioStreamBeginMsg so that calls that start in
            // the background vibrate the device.
            this.ClientController.Connection.RegisterObject<AudioStreamBeginMsg>(OnBeginCall);
            this.ClientController.Statuses.UnavailableInterval = 1;

            // The setter subscribes to device-change events at once, so a manager passed here is
            // used immediately.
            BluetoothManager = bluetoothManager;
            AltPttSources = altPttSources;
        }

        /// <summary>
        /// Notifies only when the sender is not the logged-in user, so the client's own sends raise
        /// no notification.
        /// </summary>
        private void ClientController_Texts_TextMessageSent(OnSendTextMsg msg)
        {
            if(ClientController.Session.CurrentUser.id != msg.fromUser.id)
            {
                notifyOfTextMessage(msg.fromUser.ToDisplayString(), msg.text);
            }
        }

        private void ClientController_Texts_TextMessageReceived(TurboVUi.ReceiveTextMsg msg)
        {
            notifyOfTextMessage(msg.user.ToDisplayString(), msg.text);
        }

        /// <summary>
        /// Increments the count first and then picks the text. On Android, the first message shows
        /// sender and text, and the third message shows "3 new text messages received."; other
        /// platforms always show sender and text.
        /// </summary>
        private void notifyOfTextMessage(string fromUser, string message)
        {
            TextReceiptCount++;

            if (DeviceNativeCall.DevicePlatform == "Android")
            {
                if(TextReceiptCount > 1)
                {
                    DeviceNativeCall.LocalNotification(NotificationID_TextReceived, String.Format("{0} new text messages received.", TextReceiptCount));
                }
                else
                {
                    DeviceNativeCall.LocalNotification(NotificationID_TextReceived, String.Format("Text message received from {0}: {1}", fromUser, message));
                }
            }
            else
            {
                DeviceNativeCall.LocalNotification(NotificationID_TextReceived, String.Format("Text message received from {0}: {1}", fromUser, message));
            }
        }

        /// <summary>
        /// Reuses the stored id when one exists; read failures are logged and treated as empty.
        /// Otherwise it draws six random bytes, formats each as two hex digits and joins them with
        /// colons (for example 0A, 1B, FF, 00, 7C, 33 gives "0A:1B:FF:00:7C:33"). It then saves the
        /// result, so later launches send the same value.
        /// </summary>
        private String GetMAC()
        {
            string mac = "";
            try
            {
                mac = DataStorage.Read<string>("Mac");
            }
            catch (Exception e)
            {
                ValneTia.Logging.Logger.Debug("TurboVUIClient.GetMAC() Exception: " + e.Message);
            }
            if (String.IsNullOrEmpty(mac))
            {
                byte[] macAsBytes = new byte[6];
                Random rnd = new Random();
                rnd.NextBytes(macAsBytes);
                mac = string.Join(":", macAsBytes.Select(z => z.ToString("X2")).ToArray());
                DataStorage.Write(mac, "Mac");
            }

            return mac;
        }

        public ClientTextHistory ClientTextHistory { get; private set; }
        public ClientAudioHistory ClientAudioHistory { get; private set; }

        private void OnBeginCall(object obj, MessageReceivedArgs<AudioStreamBeginMsg> args)
        {
            if (this.isBackground)
            {
                this.DeviceNativeCall.VibrateDevice();
            }
        }

        public bool IsBackground { get { return isBackground; } }

        /// <summary>
        /// The order is: update statuses, set the flag read by OnBeginCall, drop cached text
        /// history, switch iOS to Server mode, and raise the native background event last.
        /// </summary>
        public void OnAppBackground(bool is_iOS)
        {
            ClientController.Statuses.AppToBackground();
            isBackground = true;
            ClientTextHistory.Clear();
            if (is_iOS)
            {
                ClientController.Session.ClientMode = TurboVUi.ClientMode.Server;
            }
            DeviceNativeCall.InvokeOnAppBackground();
        }


        /// <summary>
        /// Mirrors OnAppBackground but does not restore the cleared text history; iOS returns to
        /// Client mode.
        /// </summary>
        public void OnAppForeground(bool is_iOS)
        {
            ClientController.Statuses.AppToForeground();
            isBackground = false;
            if (is_iOS)
            {
                ClientController.Session.ClientMode = TurboVUi.ClientMode.Client;
            }
            DeviceNativeCall.InvokeOnAppForeground();
        }

        /// <summary>
        /// Exceptions from stopping tracking or disconnecting are only logged, so the events are
        /// always set and any Connect blocked in WaitAll returns at once.
        /// </summary>
        public void Disconnect()
        {
            userDisconnects = true;
            try
            {
                stopLocationTracking();
                ClientController.Disconnect();
            }
            catch (Exception e)
            {
                ValneTia.Logging.Logger.Debug("TurboVUIClient.Disconnect() Exception: " + e.Message);
            }

            connectionStatusEvent.Set();
            loginStatusEvent.Set();
            gatewayNameEvent.Set();
        }

        /// <summary>
        /// Runs Connect on the thread pool with location tracking off. The callback runs on that
        /// thread with (true, null) on login, with (false, null) when Connect returns false (name
        /// resolution failed or the user disconnected), and with (false, e) when Connect throws.
        /// </summary>
        public void ConnectAsync(String addr, int port, String user, String pass, TimeSpan timeout, Int32 maxConnectAttempts, Action<Boolean, Exception> callback)
        {
            Task.Run(() =>
            {
                try
                {
                    Boolean value = Connect(addr, port, user, pass, timeout, maxConnectAttempts, false);
                    callback(value, null);
                }
                catch (Exception e)
                {
                    ValneTia.Logging.Logger.Debug("TurboVUIClient.ConnectAsync() Exception: " + e.Message);
                    callback(false, e);
                }
            });
        }

        /// <summary>
        /// Endpoint of the latest Connect; a different endpoint on the next Connect resets the text
        /// notification count.
        /// </summary>
        public DrabeLioEndpoint ConnectHost { get; private set; } = null;

        /// <summary>
        /// The host name given to Connect, when it was resolved through DNS; null when an IP was
        /// given. It is used as the lookup key for saved gateways.
        /// </summary>
        public string ConnectHostDNSName { get; private set; } = null;

        /// <summary>
        /// Rejects a timeout under one second or fewer than one attempt before doing anything else.
        /// The call blocks for up to the timeout and either returns a bool or throws with a message
        /// chosen by the login reply.
        /// </summary>
        public bool Connect(String addr, int port, String user, String pass, TimeSpan timeout, Int32 maxConnectAttempts, bool startTracking = true)
        {
            bStartLocationTracking = startTracking;

            if (timeout.TotalSeconds < 1)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            if (maxConnectAttempts < 1)
            {
                throw new ArgumentOutOfRangeException("maxConnectAttempts");
            }

            this.maxConnectAttempts = maxConnectAttempts;
            // Tears down any current session first; this also sets userDisconnects, which is
            // cleared again below before connecting.
            Disconnect();

            String address = addr;
            ConnectHostDNSName = null;
            // An IP string is used as given. A host name is resolved by the device, and a null
            // result aborts with false. A string that parses as neither is passed on unchanged.
            if(!IPDNSHelper.CanParseToIp(addr))
            {
                if(IPDNSHelper.CanParseToDNS(addr))
                {
                    address = DeviceNativeCall.GetIPFromDNS(addr);
                    if (address == null)
                        return false;
                    ConnectHostDNSName = addr;
                }
            }

            DrabeLioEndpoint hst = new DrabeLioEndpoint.Builder
            {
                Endpoint = new ValneTia.Networking.IPEndPoint(address, port),
            }.Build();

            // Comparing with the previous host clears the unread count and the pending text
            // notification only when switching to a different gateway.
            if (!hst.IsEqualTo(this.ConnectHost))
            {
                TextReceiptCount = 0;
                DeviceNativeCall.CancelLocalNotification(NotificationID_TextReceived);
            }

            this.ConnectHost = hst;
            // The events are reset only after the Disconnect above has set them, so the wait below
            // sees only signals from this attempt.
            connectionStatusEvent.Reset();
            loginStatusEvent.Reset();
            gatewayNameEvent.Reset();
            userDisconnects = false;

            ClientController.Connect(hst,
            LICENSE_TYPE.LICENSE_TYPE_NETWORK_NO_CAPTURE, user, pass);

            // The result of WaitAll is ignored; the session statuses read next decide the outcome
            // whether the wait completed or timed out.
            WaitHandle.WaitAll(new WaitHandle[] { connectionStatusEvent, loginStatusEvent, gatewayNameEvent }, timeout);

            ClientConnectionStatus connectionStatus = ClientController.Session.ConnectionStatus;
            LOGIN_REPLY status = ClientController.Session.LoginStatus;

            // Success needs both an approving login reply and a LoggedIn connection status.
            if ((status == LOGIN_REPLY.LOGIN_REPLY_APPROVED ||
                status == LOGIN_REPLY.LOGIN_REPLY_ALREADY_LOGGED_IN)
                && connectionStatus == ClientConnectionStatus.LoggedIn)
            {
                return true;
            }
            else
            {
                // A Disconnect during the wait, for example from the user, returns false instead
                // of throwing.
                if (userDisconnects)
                    return false;

                // A failed attempt is torn down before throwing, so no half-open session is left
                // behind.
                Disconnect();

                if (status == LOGIN_REPLY.LOGIN_REPLY_INCORRECT_USERNAME_PASSWORD)
                {
                    // A version override below 8 on the connection manager counts as
                    // user-specified; if the cast fails, it counts as false. For example, a
                    // gateway at major 7 with no override gives the "Version 7" message, while the
                    // same gateway with override value 7 gives the plain message.
                    bool userSpecifiedMajorVersion = false;
                    try
                    {
                        var mgr = (ClientConnectionManager)TurboVUIClient.Instance.ClientController.Connection;
                        userSpecifiedMajorVersion = (mgr.ClientMajorVersionOverride && mgr.ClientMajorVersionOverrideValue < 8);
                    }
                    catch(Exception e)
                    {
                        userSpecifiedMajorVersion = false;
                    }

                    if (ClientController.Connection.GatewayVersion.major < 8 && !userSpecifiedMajorVersion)
                    {
                        throw new Exception("Version 7 Incorrect username or password");
                    }
                    else
                    {
                        throw new Exception("Incorrect username or password");
                    }
                }
                else if (status == LOGIN_REPLY.LOGIN_REPLY_INCORRECT_VERSION)
                {
                    throw new Exception("Incorrect version");
                }
                else if (status == LOGIN_REPLY.LOGIN_REPLY_CONNECTION_FAILED)
                {
                    throw new Exception("Could not connect to gateway");
                }
                else if (status == LOGIN_REPLY.LOGIN_REPLY_NO_RESPONSE)
                {
                    throw new Exception("Could not get a response from the gateway");
                }
                else
                {
                    throw new Exception("Unknown connection problem");
                }
            }
        }

        /// <summary>
        /// Sends locations only when mobile mapping and client-to-client are both enabled; iOS
        /// starts updates even without them. On iOS without sending, updates run at Best precision
        /// with no handler, so nothing is transmitted.
        /// </summary>
        private void startLocationTracking()
        {
            bool sendLocations = ClientController.Session.MobileMappingEnabled && ClientController.Session.ClientToClientEnabled;
            bool keepScreenOn = DeviceNativeCall.DevicePlatform == "IOS";
            if (sendLocations || keepScreenOn)
            {
                // On Android this point is reached only when sendLocations is true, because
                // keepScreenOn is false there; it always uses BestForNavigation.
                if (DeviceNativeCall.DevicePlatform == "Android")
                {
                    LocationManager.LocationUpdated += HandleLocationChanged;
                    LocationManager.StartLocationUpdates(LocationPrecision.BestForNavigation);
                    return;
                }

                // For platforms other than Android that send, TX_Only mapping mode selects
                // BestForNavigation and other modes select Best.
                LocationPrecision locationPrecision = ClientController.Session.MobileMappingMode == TurboVUi.MobileMappingMode.TX_Only ? LocationPrecision.BestForNavigation : LocationPrecision.Best;

                if (!sendLocations)
                {
                    locationPrecision = LocationPrecision.Best;
                }
                else
                {
                    LocationManager.LocationUpdated += HandleLocationChanged;
                }

                LocationManager.StartLocationUpdates(locationPrecision);
            }
        }

        /// <summary>
        /// Does nothing when no location manager was supplied or tracking is not active.
        /// </summary>
        private void stopLocationTracking()
        {
            if (LocationManager != null && LocationManager.IsLocationTrackingActive())
            {
                LocationManager.LocationUpdated -= HandleLocationChanged;
                LocationManager.StopLocationUpdates();
            }
        }

        void HandleLocationChanged(object sender, LocationUpdateEventArgs e)
        {
            sendMobileGpsInfo(e.Latitude, e.Longitude, e.Speed);
        }

        /// <summary>
        /// Positions are dropped unless the session is LoggedIn; the doubles are narrowed to float
        /// for the message.
        /// </summary>
        private void sendMobileGpsInfo(Double lat, Double lon, Double speed)
        {
            if (ClientController.Session.ConnectionStatus == ClientConnectionStatus.LoggedIn)
            {
                UpdateMobileGpsInfoMsg msg = new UpdateMobileGpsInfoMsg
                {
                    Status = MobileGpsStatus.Enabled,
                    Lat = (float)lat,
                    Lon = (float)lon,
                    Speed = (float)speed,
                };
                ClientController.Connection.Send(msg);
            }
        }

        void attemptCountUpdate(object sender, int attemptCount)
        {
            int attempt = attemptCount;
            int maxAttempts = this.maxConnectAttempts;
        }

        /// <summary>
        /// Only Connected signals the connect wait; the other states leave it untouched.
        /// </summary>
        void Session_ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            switch (status)
            {
                case ClientConnectionStatus.Connecting:
                {
                    break;
                }
                case ClientConnectionStatus.Connected:
                {
                    connectionStatusEvent.Set();
                    break;
                }
                case ClientConnectionStatus.Disconnected:
                {
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// An approving reply starts tracking if the latest Connect asked for it; any other reply
        /// stops tracking.
        /// </summary>
        void connectionLoginStatusChanged(object sender, LOGIN_REPLY loginStatus)
        {
            switch (loginStatus)
            {
                case LOGIN_REPLY.LOGIN_REPLY_APPROVED:
                case LOGIN_REPLY.LOGIN_REPLY_ALREADY_LOGGED_IN:
                    if (bStartLocationTracking)
                    {
                        startLocationTracking();
                    }
                    break;
                default:
                    stopLocationTracking();
                    break;
            }

            // CONNECTION_FAILED and NO_RESPONSE leave the login event unset, so Connect keeps
            // waiting for a later reply or the timeout; every other reply releases the wait.
            switch(loginStatus)
            {
                case LOGIN_REPLY.LOGIN_REPLY_CONNECTION_FAILED:
                case LOGIN_REPLY.LOGIN_REPLY_NO_RESPONSE:
                    break;
                default:
                    loginStatusEvent.Set();
                    break;
            }
        }

        void clientSession_GatewayLoginChange(object sender, LOGIN_REPLY loginStatus)
        {
            // Only a login that succeeded stamps the saved gateway.
            if (loginStatus != LOGIN_REPLY.LOGIN_REPLY_APPROVED && loginStatus != LOGIN_REPLY.LOGIN_REPLY_ALREADY_LOGGED_IN) return;
            // The action always returns true, so the data is rewritten whenever a saved gateway
            // matches; the timestamp is local time.
            EditGateway(this.getEditableAddress()??"", ClientController.Session.GatewayHost.Endpoint.Port, (gw) =>
            {
                gw.LastConnected = DateTime.Now;
                gw.GWVersion = ClientController.Session.GatewayVersion.ToString();
                return true;
            });
        }

        /// <summary>
        /// Prefers the DNS name Connect was given, so gateways saved by name still match, and falls
        /// back to the session endpoint's address; returns null if neither exists.
        /// </summary>
        string getEditableAddress()
        {
            string address = getAddressFromHostDns();
            if (address == null)
            {
                address = getAddressFromGatewayHostEndpoint();
            }
            return address;
        }

        private string getAddressFromHostDns()
        {
            string address = null;
            if (this.ConnectHostDNSName != null)
            {
                address = IPDNSHelper.GetDNSOnly(this.ConnectHostDNSName);
            }
            return address;
        }

        private string getAddressFromGatewayHostEndpoint()
        {
            string address = null;
            if (ClientController.Session.GatewayHost != null)
            {
                if (ClientController.Session.GatewayHost.Endpoint != null)
                {
                    address = ClientController.Session.GatewayHost.Endpoint.Address;
                }
            }

            return address;
        }

        /// <summary>
        /// Removes NUL characters, which XML text cannot hold, before the value is serialized into
        /// client data.
        /// </summary>
        static String RemoveInvalidXmlChars(String text)
        {
            text = text.Replace("\0", "");
            return text;
        }

        /// <summary>
        /// Prefers the version's DisplayString over ToString, then trims and strips NUL characters
        /// before comparing with the saved value.
        /// </summary>
        void clientSession_GatewayRadioVersionChanged(object sender, FirmwareVersion radioVersion)
        {
            if(radioVersion == null)
            {
                throw new Exception("Null radio version");
            }

            String newRadioVersion = "";
            if (radioVersion != null)
            {
                newRadioVersion = radioVersion.ToString() ?? "";
                if(String.IsNullOrEmpty(radioVersion.DisplayString) == false)
                {
                    newRadioVersion = radioVersion.DisplayString;
                }
            }

            newRadioVersion = RemoveInvalidXmlChars(newRadioVersion.Trim());

            string address = this.getEditableAddress();
            if (address == null) address = "";
            // Falls back to DefaultPort if the session host or endpoint cannot be read.
            int port = TurboVUIClient.DefaultPort;
            try
            {
                port = ClientController.Session.GatewayHost.Endpoint.Port;
            }
            catch (Exception e)
            {
                port = TurboVUIClient.DefaultPort;
            }
            // Returning false when the value is unchanged skips the storage write.
            EditGateway( address ?? "", port, (gw) =>
            {
                if (gw == null)
                    return false;
                if (gw.RadioVersion != newRadioVersion)
                {
                    gw.RadioVersion = newRadioVersion;
                    return true;
                }
                else
                    return false;
            });
        }

        /// <summary>
        /// Updates the saved alias when it is missing or different, and only then signals the name
        /// wait.
        /// </summary>
        void clientSession_GatewayNameChange(object sender, String gwName)
        {
            EditGateway(this.getEditableAddress()??"", ClientController.Session.GatewayHost.Endpoint.Port, (gw) =>
            {
                if(gw.Alias == null || gw.Alias != gwName)
                {
                    gw.Alias = gwName;
                    return true;
                }
                else
                {
                    return false;
                }
            });
            // Set after the edit, so a Connect that returns true has already tried to save the new
            // alias.
            gatewayNameEvent.Set();
        }

        /// <summary>
        /// Matches the first saved gateway whose IP string and port both equal the given values,
        /// and writes back only if the action returns true. With no match, nothing is written.
        /// ReadClientData and WriteClientData take EditLock again on the same thread, which Monitor
        /// allows, so the whole edit is one locked step; errors are logged and swallowed.
        /// </summary>
        private void EditGateway(String address, Int32 port, Func<Gateway, bool> action)
        {
            ClientData data;

            lock (EditLock)
            {
                try
                {
                    data = ReadClientData();
                    Gateway gateway = data.Gateways.Where(g => { return (g.IP == address && g.Port == port); }).FirstOrDefault();
                    if (gateway != null && action(gateway))
                    {
                        WriteClientData(data);
                    }
                }
                catch (Exception e)
                {
                    ValneTia.Logging.Logger.Debug("TurboVUIClient.EditGateway() Exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Never returns null: a failed or empty read is logged and replaced by the default gateway
        /// list, which is not saved until something writes it.
        /// </summary>
        public ClientData ReadClientData()
        {
            lock (EditLock)
            {
                ClientData data = null;
                try
                {
                    data = DataStorage.Read<ClientData>(ClientDataFilePath);
                }
                catch (Exception e)
                {
                    ValneTia.Logging.Logger.Debug("TurboVUIClient.ReadClientData() Exception: " + e.Message);
                }

                if (data == null)
                {
                    data = CreateDefaultClientSettings();
                }

                return data;
            }
        }

        /// <summary>
        /// Write failures are only logged, so callers cannot tell whether the data was saved.
        /// </summary>
        public void WriteClientData(ClientData data)
        {
            lock (EditLock)
            {
                try
                {
                    DataStorage.Write(data, ClientDataFilePath);
                }
                catch (Exception e)
                {
                    ValneTia.Logging.Logger.Debug("TurboVUIClient.WriteClientData() Exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Builds four preset gateways on DefaultPort with empty extra fields and DateTime.MinValue
        /// as the last-connected time.
        /// </summary>
        private ClientData CreateDefaultClientSettings()
        {
            Gateway demoDigital = new Gateway("MOTOTRBO Digital", "203.0.113.146", TurboVUIClient.DefaultPort, "demo", "demo", "", "", DateTime.MinValue);
            Gateway demoIP = new Gateway("MOTOTRBO Connect+", "203.0.113.148", TurboVUIClient.DefaultPort, "demo", "demo", "", "", DateTime.MinValue);
            Gateway demoAnalog = new Gateway("Mototrbo Analog", "203.0.113.147", TurboVUIClient.DefaultPort, "demo", "demo", "", "", DateTime.MinValue);
            Gateway demoKenwood = new Gateway("Kenwood", "203.0.113.149", TurboVUIClient.DefaultPort, "demo", "demo", "", "", DateTime.MinValue);

            return new ClientData(new Gateway[] { demoDigital, demoAnalog, demoIP, demoKenwood }, new UserPreferencesData());
        }

        public ValneTia.ILocationManager LocationManager { get; private set; }

        private ValneTia.Bluetooth.IBluetoothManager _bluetoothManager = null;
        public ValneTia.Bluetooth.IBluetoothManager BluetoothManager
        {
            get
            {
                return _bluetoothManager;
            }
            // Detaches from the previous manager's change events before attaching to the new one,
            // then hooks the PTT events of whichever device is active now.
            set
            {
                if(_bluetoothManager != null)
                {
                    _bluetoothManager.OnBeforeActiveDeviceChanged -= BeforeActiveDeviceChanged;
                    _bluetoothManager.OnActiveDeviceChanged -= ActiveDeviceChanged;
                }
                
                _bluetoothManager = value;
                _bluetoothManager.OnBeforeActiveDeviceChanged += BeforeActiveDeviceChanged;
                _bluetoothManager.OnActiveDeviceChanged += ActiveDeviceChanged;

                SetBluetoothEventHandlers();
            }
        }

        private IAltPttSources _altPttSources = null;
        public IAltPttSources AltPttSources
        {
            get
            {
                return _altPttSources;
            }
            set
            {
                _altPttSources = value;
            }
        }

        /// <summary>
        /// Removing the handlers before the switch and adding them after it keeps PTTDown and PTTUp
        /// subscribed only on the current active device.
        /// </summary>
        private void BeforeActiveDeviceChanged(object sender, EventArgs e)
        {
            RemoveBluetoothEventHandlers();
        }
        private void ActiveDeviceChanged(object sender, EventArgs e)
        {
            SetBluetoothEventHandlers();
        }
        private void SetBluetoothEventHandlers()
        {
            if( _bluetoothManager.ActiveDevice != null)
            {
                _bluetoothManager.ActiveDevice.OnPTTDown += PTTDown;
                _bluetoothManager.ActiveDevice.OnPTTUp += PTTUp;
            }
        }

        private void RemoveBluetoothEventHandlers()
        {
            if (_bluetoothManager.ActiveDevice != null)
            {
                _bluetoothManager.ActiveDevice.OnPTTDown -= PTTDown;
                _bluetoothManager.ActiveDevice.OnPTTUp -= PTTUp;
            }
        }


        public IDeviceNativeCalls DeviceNativeCall { get; private set; }

        public IMobileKeyboard MobileKeyboard { get; private set; }

        public IAppSounds AppSounds { get; private set; }
        /// <summary>
        /// Set from outside; while null, PTT presses change only the pttDown flag.
        /// </summary>
        public ValneTia.Common.Debounce debounce;
        public PermissionHelper PermissionHelper { get; } = new PermissionHelper();
        public AudioDisplayAvailability ShowAudioDisplay { get; set; }
        /// <summary>
        /// Suppresses repeated down events until the next PTTUp.
        /// </summary>
        bool pttDown = false;
        IDataStorage DataStorage { get; set; }
        /// <summary>
        /// Only the first down of a press sets debounce to true and plays the pre-success sound;
        /// the transmit-success sound comes later from Calls_BeforeTransmitting.
        /// </summary>
        public void PTTDown(object sender, string e)
        {
            if (!pttDown)
            {
                pttDown = true;
                if(debounce != null)
                {
                    debounce.SetValue(true);
                    AppSounds.PlayPTTPreSuccess();
                } 
            }
        }

        void Calls_BeforeTransmitting(IClientCallManager manager)
        {
            AppSounds.PlayPTTSuccess();
        }

        /// <summary>
        /// Always clears the flag, even without a prior down, so the next press is accepted.
        /// </summary>
        public void PTTUp(object sender, string e)
        {
            pttDown = false;
            if (debounce != null) {
                debounce.SetValue(false);
            }
        }

        void Calls_AfterStopTransmitting(IClientCallManager manager)
        {
            AppSounds.PlayRecordingDone();
        }

        public DrabeLio.Core.Client.ClientController ClientController { get; private set; }

    }
}
