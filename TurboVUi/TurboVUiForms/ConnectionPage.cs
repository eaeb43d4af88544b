/*
 * Shows the saved gateways in a list, connects to the one the user taps, and then pushes a live
 * screen for it. Session, Bluetooth, audio and preferences all come from the shared TurboVUIClient
 * singleton. ConnectionManager wraps connect and disconnect, and sets a client major version
 * override from the gateway's version string before it calls Connect. ConnectionPage rebuilds its
 * list and the in-memory preferences from stored client data each time it appears, handles taps on
 * a background task, and posts UI work back to the main thread. A gateway below version 8 needs a
 * one-time acceptance, saved to stored preferences, before it may connect.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DrabeLio;
using DrabeLio.Core.IO.MessageDispatcher;
using TurboVUiAppController;
using Xamarin.Forms;
using DrabeLio.Core.Client.Managers;
using StackLayout = Xamarin.Forms.StackLayout;
using Label = Xamarin.Forms.Label;
using ScrollView = Xamarin.Forms.ScrollView;
using BoxView = Xamarin.Forms.BoxView;
using Logger = ValneTia.Logging.Logger;
using TurboVUi;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

namespace TurboVUiForms
{
    /// <summary>
    /// Wraps connect and disconnect on the shared client for items in the page's gateway list. Its
    /// status properties read the live session each time and cache nothing.
    /// </summary>
    public class ConnectionManager
    {
        /// <summary>
        /// The same collection instance the page binds to its list view. Here it is used only to
        /// check that an item is in the list before connecting.
        /// </summary>
        ObservableCollection<ConnectionItemModel> items;
        /// <summary>
        /// Cleared on every Disconnect and exposed through ConnectingItem and GetActiveGateway.
        /// </summary>
        ConnectionItemModel connectingItem;
        public ConnectionManager(ObservableCollection<ConnectionItemModel> gatewayListItems)
        {
            items = gatewayListItems;
        }
        public ConnectionItemModel ConnectingItem => connectingItem;

        public bool IsConnecting => TurboVUIClient.Instance.ClientController.Session.ConnectionStatus == ClientConnectionStatus.Connecting;

        /// <summary>
        /// Only LoggedIn counts as connected, so a session that is connecting reports IsConnecting
        /// and not IsConnected.
        /// </summary>
        public bool IsConnected => TurboVUIClient.Instance.ClientController.Session.ConnectionStatus == ClientConnectionStatus.LoggedIn;
        /// <summary>
        /// Any exception is reported to AppCenter Crashes and logged, not rethrown. That lets
        /// Connect and the toolbar handlers carry on after a failed disconnect.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                connectingItem = null;
                TurboVUIClient.Instance.Disconnect();
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
                Logger.Debug("ConnectionManager.Disconnect() Exception:" + e.Message);
            }

        }

        /// <summary>
        /// Throws if the item is not in the bound list, which is checked with Contains. Otherwise
        /// it returns whatever the client's Connect call returns.
        /// </summary>
        public bool Connect(ConnectionItemModel item)
        {
            // make sure this item exists in our list first

            if (!items.Contains(item))
                throw new Exception("Connection item does not exist in list.");
              
            // Drops any current session before the version override is set and a new connection is
            // opened.
            Disconnect();

            // Defaults to 8 so that a version string that fails to parse takes the no-override
            // path.
            int gatewayMajorVersion = 8;
            try
            {
                gatewayMajorVersion = GatewayItemModel.GetGatewayMajorVersionFromString(item.Gateway.GWVersion);
            }
            catch (Exception v7ex)
            {
                gatewayMajorVersion = 8;
            }
            try
            {
                // The cast expects the client's Connection to be a ClientConnectionManager. Any
                // exception in this block is swallowed, which leaves the override as it was.
                ClientConnectionManager connectMgr = (ClientConnectionManager)TurboVUIClient.Instance.ClientController.Connection;    
                // A parsed major version of 7 turns the override on with value 7. A version of 8
                // or more turns it off, so it does not carry over from an earlier legacy
                // connection.
                if(gatewayMajorVersion < 8)
                {
                    connectMgr.ClientMajorVersionOverride = true;
                    connectMgr.ClientMajorVersionOverrideValue = 7;
                }
                else
                {
                    connectMgr.ClientMajorVersionOverride = false;
                }
            }
            catch(Exception o)
            {

            }

            // Address, port and credentials all come from the tapped item's Gateway. The timeout
            // is five seconds.
            return TurboVUIClient.Instance.Connect(item.Gateway.IP, item.Gateway.Port, item.Gateway.Username, item.Gateway.Password, TimeSpan.FromSeconds(5), 3, true);
        }
        private ConnectionItemModel GetActiveGateway()
        {
            return connectingItem;
        }
    }

    /// <summary>
    /// Lists the gateways and starts connections from taps. It owns the single live screen reused
    /// for the last gateway, and it shows or hides the disconnect button from session status
    /// events.
    /// </summary>
    public class ConnectionPage : UIContentPage
    {
        readonly TurboVUIClient client;
        /// <summary>
        /// Bound to the list view and shared with connectionManager. It is emptied in
        /// OnDisappearing and refilled in OnAppearing.
        /// </summary>
        ConnectionCollection gatewayListItems = new ConnectionCollection();
        readonly BetterListView<ConnectionItemModel> listview;
        ConnectionManager connectionManager;
        /// <summary>
        /// Hidden at first. OnClientStatusChange shows it for any status other than Disconnected.
        /// </summary>
        Button disconnectButton;

        public ConnectionPage(TurboVUIClient appController)
        {
            // Subscribes to server notify messages so that they show as alerts while this page
            // exists.
            TurboVUIClient.Instance.ClientController.Connection.RegisterObject<ClientNotifyMsg>(OnClientNotifyMsg);

            connectionManager = new ConnectionManager(gatewayListItems);

            Title = "Connections";

            client = appController;
            // An empty back title for the pages pushed from here.
            NavigationPage.SetBackButtonTitle(this, "");

            // iOS gets extra top padding, but the Padding is reset to zero on every platform
            // further down.
            if (Device.RuntimePlatform == Device.iOS)
                Padding = new Thickness(10, 20, 10, 5);
            else
                Padding = new Thickness(10, 0, 10, 5);

            // Both toolbar buttons disconnect the current session before they open their page.
            ToolbarItem bluetooth = new ToolbarItem("", "bluetooth.png", btnBluetoothClicked, ToolbarItemOrder.Default, 0);
            ToolbarItems.Add(bluetooth);

            ToolbarItem settings = new ToolbarItem("", "settings.png", btnSettingsClicked, ToolbarItemOrder.Default, 0);
            ToolbarItems.Add(settings);

            BackgroundColor = Color.Blue;

            // Selection is turned off, so taps come only through ItemTapped. Each row is a
            // ConnectionItemView.
            listview = new BetterListView<ConnectionItemModel>
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                ItemsSource = gatewayListItems,
                SeparatorColor = UIConstants.ListViewSeparatorColor,
                AllowSelecting = false,
                ItemTemplate = new DataTemplate(() => new ConnectionItemView())
            };
            listview.ItemTapped += listview_ItemSelected;
            listview.BackgroundColor = Color.White;

            disconnectButton = new Button();
            disconnectButton.Text = "Disconnect";
            disconnectButton.HorizontalOptions = LayoutOptions.Fill;
            disconnectButton.VerticalOptions = LayoutOptions.Fill;
            disconnectButton.BackgroundColor = Color.FromRgb(255, 150, 150);
            disconnectButton.TextColor = Color.White;
            disconnectButton.IsVisible = false;
            disconnectButton.CornerRadius = 0;
            // Disconnects, stops Bluetooth live mode if Bluetooth PTT is on, stops all recording,
            // and lets the screen idle again on the main thread. This undoes the idle-timer
            // disable that a successful tap-connect sets.
            disconnectButton.Clicked += (sender, e) =>
            {
                appController.Disconnect();
                if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothPtt)
                {
                    TurboVUIClient.Instance.BluetoothManager.BluetoothStopLive();
                }
                TurboVUIClient.Instance.ClientController.AudioManager.StopAllRecording();
                Device.BeginInvokeOnMainThread(() =>
                {
                    TurboVUIClient.Instance.DeviceNativeCall.SetIdleTimerDisabled(false);
                });
            };

            // Status changes from the session keep the disconnect button's visibility in step.
            appController.ClientController.Session.ConnectionStatusChanged += OnClientStatusChange;

            StackLayout sv = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 0),
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                Children =
                {
                    listview,
                    disconnectButton
                }
            };

            Padding = new Thickness(0, 0, 0, 0);
            Content = sv;

            // Runs the handler once with the current status so the button starts out right. The
            // sender is null because nothing raised an event.
            OnClientStatusChange(null, TurboVUIClient.Instance.ClientController.Connection.ConnectionStatus);

            // Not awaited. It runs in the background and sets the user id once AppCenter returns
            // the install id.
            GetLastConnectUserId();
        }

        /// <summary>
        /// Builds a numeric user id from the AppCenter install id and stores it on the connection
        /// as lastConnectUser. Nothing is set if the id is null.
        /// </summary>
        private async void GetLastConnectUserId()
        {
            var id = await AppCenter.GetInstallIdAsync();
            if (id != null)
            {
                //take the first 8 bytes of InstallUUID and convert into a ulong. This is a lot easier to read and transmit than a UUID.
                var InstallUUIDBytes = id.Value.ToByteArray();
                // Reads the first 8 of the 16 Guid bytes as one ulong in the machine's byte order.
                ulong InstallUserID = BitConverter.ToUInt64(InstallUUIDBytes, 0);

                // The user is given an empty name, and only the numeric id is carried.
                TurboVUIClient.Instance.ClientController.Connection.lastConnectUser = new User(InstallUserID, "");

            }
        }

        /// <summary>
        /// Shows a non-empty server message as an alert. While an alert is open, new messages are
        /// dropped, not queued.
        /// </summary>
        private void OnClientNotifyMsg(object obj, MessageReceivedArgs<ClientNotifyMsg> args)
        {
            if(args!= null && args.Payload!=null && !string.IsNullOrEmpty(args.Payload.msg))
            {
                // The flag is read on the thread that receives the message but is set on the main
                // thread inside the posted action.
                if(_messageShowing == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _messageShowing = true;
                        // Clears the flag after the alert is dismissed so that the next message
                        // can show.
                        DisplayAlert("", args.Payload.msg, "OK").ContinueWith(task =>
                        {
                            _messageShowing = false;
                        });
                    });
                }

            }
        }

        bool _messageShowing = false;


        /// <summary>
        /// May be raised off the UI thread, so the change to visibility is posted to the main
        /// thread. Exceptions are sent to Crashes.
        /// </summary>
        void OnClientStatusChange(object sender, ClientConnectionStatus status)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Visible for Connecting as well as LoggedIn, so a pending connection can be
                    // cancelled.
                    disconnectButton.IsVisible = (status != ClientConnectionStatus.Disconnected);
                }
                catch(Exception e)
                {
                    Crashes.TrackError(e);
                }
            });

        }
        /// <summary>
        /// Compares stored gateways with list rows by position, using IP, port and alias only. The
        /// same gateways in another order count as a mismatch. A change to only the username,
        /// password or version does not. For example, 3 stored gateways against 2 rows returns true
        /// at once.
        /// </summary>
        private bool DataDoesNotMatchViewModel(ClientData data)
        {
            var dataGateways = data.Gateways.Select(s => new { ip = s.IP, port = s.Port, alias = s.Alias }).ToArray();

            if (data.Gateways.Count != gatewayListItems.Count)
                return true;
            for (int i = 0; i < dataGateways.Length; ++i)
            {
                var dataGateway = dataGateways[i];
                var viewGatewayItem = gatewayListItems[i];

                if (viewGatewayItem.Gateway.Port != dataGateway.port ||
                    viewGatewayItem.Gateway.IP != dataGateway.ip ||
                    viewGatewayItem.Gateway.Alias != dataGateway.alias)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Runs each time the page shows. It refreshes the in-memory preferences and the codec from
        /// stored data, rebuilds the list if needed, and on Android may ask once about Bluetooth
        /// audio.
        /// </summary>
        async protected override void OnAppearing()
        {
            base.OnAppearing();

            // Turns on visibility for the list collection before anything else reads it.
            // OnDisappearing turns it off again.
            gatewayListItems.SetVisibility(true);

            App.CurrentPage = App.AppPage.ConnectionPage;

            //initialize user prereferences

            ClientData clientdata = TurboVUIClient.Instance.ReadClientData();

            // Copies each stored preference into the in-memory ClientPreferences, so the stored
            // values win every time the page appears.
            TurboVUIClient.Preferences userprefs = TurboVUIClient.Instance.ClientPreferences;
            userprefs.CloseOnAppEnterBackground = clientdata.UserPreferences.CloseConnectionOnAppEnterBackground;
            userprefs.VibrateOnRxCall = clientdata.UserPreferences.VibrateOnRxCall;
            userprefs.VibrateOnRxText = clientdata.UserPreferences.VibrateOnRxText;
            userprefs.UseNoiseReductionforVoice = clientdata.UserPreferences.UseNoiseReductionforVoice;
            userprefs.UseMicAutomaticGainControl = clientdata.UserPreferences.UseMicAutomaticGainControl;
            userprefs.UseAutomaticGainControl = clientdata.UserPreferences.UseAutomaticGainControl;
            userprefs.UseBluetoothPtt = clientdata.UserPreferences.UseBluetoothPtt;
            userprefs.BluetoothPttUuid = clientdata.UserPreferences.BluetoothPttUuid;
            userprefs.BluetoothPttProfileUuid = clientdata.UserPreferences.BluetoothPttProfileUuid;
            userprefs.BluetoothConnectAsServer = clientdata.UserPreferences.BluetoothConnectAsServer;
            userprefs.BluetoothVendorSpecificHeadset = clientdata.UserPreferences.BluetoothVendorSpecificHeadset;
            userprefs.UseBluetoothBLE = clientdata.UserPreferences.UseBluetoothBLE;
            userprefs.BluetoothBLEServiceUuid = clientdata.UserPreferences.BluetoothBLEServiceUuid;
            userprefs.BluetoothBLEDeviceName = clientdata.UserPreferences.BluetoothBLEDeviceName;
            userprefs.RecordGainmB = clientdata.UserPreferences.RecordGainmB;
            userprefs.PlaybackGainmB = clientdata.UserPreferences.PlaybackGainmB;
            userprefs.DefaultToSpeaker = clientdata.UserPreferences.DefaultToSpeaker;
            userprefs.AllowBluetoothHandsfree = clientdata.UserPreferences.AllowBluetoothHandsfree;
            userprefs.AllowHighQualityBluetooth = clientdata.UserPreferences.AllowHighQualityBluetooth;
            userprefs.UseDataCompression = clientdata.UserPreferences.UseDataCompression;
            userprefs.UseVolumeButtonForPtt = clientdata.UserPreferences.UseVolumeButtonForPtt;
            userprefs.UseBluetoothForAudio = clientdata.UserPreferences.UseBluetoothForAudio;
            userprefs.MaintainRadioConnectionOnAppClose = clientdata.UserPreferences.MaintainRadioConnectionOnAppClose;
            userprefs.BluetoothAudioConnect_UserHasBeenAsked= clientdata.UserPreferences.BluetoothAudioConnect_UserHasBeenAsked;
            userprefs.InterruptPhoneConversations = clientdata.UserPreferences.InterruptPhoneConversations;
            userprefs.HardwarePttButtonId = clientdata.UserPreferences.HardwarePttButtonId;
            userprefs.LegacyGatewayConnectionAccepted = clientdata.UserPreferences.LegacyGatewayConnectionAccepted;

            // The compression preference picks the codec: GSM when on, INTERNAL_PCM when off.
            if (userprefs.UseDataCompression)
            {
                TurboVUIClient.Instance.ClientController.Settings.AudioCodec = TurboVUi.AudioFormatCompression.GSM;
            }
            else
            {
                TurboVUIClient.Instance.ClientController.Settings.AudioCodec = TurboVUi.AudioFormatCompression.INTERNAL_PCM;
            }

            // Turns taps back on. The tap handler checks listview.IsEnabled before it acts on a
            // tap.
            Device.BeginInvokeOnMainThread(() =>
            {
                listview.IsEnabled = true;
            });

            ClientData data = client.ReadClientData();

            // Because OnDisappearing empties the list, the list rebuilds whenever stored data has
            // at least one gateway. With zero stored gateways both counts are 0, so nothing
            // changes.
            if(DataDoesNotMatchViewModel(data))
            { 
                gatewayListItems.Clear();

                foreach (Gateway item in data.Gateways)
                {
                    ConnectionItemModel gli = new ConnectionItemModel(item);
                    gatewayListItems.Add(gli);
                }
            }


            // Android only. Asks once whether to use Bluetooth audio, then saves the answer and
            // marks the question as asked.
            if (TurboVUIClient.Instance.DeviceNativeCall.DevicePlatform == "Android")
            {
                if (userprefs.BluetoothAudioConnect_UserHasBeenAsked == false)
                {
                    bool usebluetooth = false;
                    try
                    {
                        // If the alert throws, usebluetooth stays false but the asked flag is
                        // still set below.
                        usebluetooth = await DisplayAlert("Use Bluetooth Audio?", "Do you want RadioPro Talk to automatically use any connected bluetooth audio.\n\n(This can be changed later in bluetooth settings)", "Yes", "No");
                    }
                    catch { }
                    TurboVUIClient appController = TurboVUIClient.Instance;
                    // Read the data objects from TurboVUIClient's properties.
                    ClientData userdata = appController.ReadClientData();
                    // Updates the in-memory preferences first, then writes the same values to
                    // storage below.
                    TurboVUIClient.Instance.ClientPreferences.BluetoothAudioConnect_UserHasBeenAsked = true;
                    TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio = usebluetooth;
                    // The arguments are positional and must follow the constructor's order.
                    // usebluetooth fills the UseBluetoothForAudio slot, and true fills the slot
                    // for BluetoothAudioConnect_UserHasBeenAsked. Every other value is copied
                    // unchanged.
                    var u = new TurboVUiAppController.UserPreferencesData(userdata.UserPreferences.VibrateOnRxCall, userdata.UserPreferences.VibrateOnRxText, userdata.UserPreferences.CloseConnectionOnAppEnterBackground
                        , userdata.UserPreferences.UseNoiseReductionforVoice, userdata.UserPreferences.UseMicAutomaticGainControl, userdata.UserPreferences.UseAutomaticGainControl
                        , userdata.UserPreferences.UseBluetoothPtt, userdata.UserPreferences.BluetoothPttUuid, userdata.UserPreferences.BluetoothPttProfileUuid, userdata.UserPreferences.BluetoothConnectAsServer, userdata.UserPreferences.BluetoothVendorSpecificHeadset, userdata.UserPreferences.UseBluetoothBLE, userdata.UserPreferences.BluetoothBLEServiceUuid, userdata.UserPreferences.BluetoothBLEDeviceName
                        , userdata.UserPreferences.RecordGainmB, userdata.UserPreferences.PlaybackGainmB, userdata.UserPreferences.DefaultToSpeaker, userdata.UserPreferences.AllowBluetoothHandsfree, userdata.UserPreferences.AllowHighQualityBluetooth
                        , userdata.UserPreferences.UseDataCompression, userdata.UserPreferences.UseVolumeButtonForPtt
                        , usebluetooth, userdata.UserPreferences.MaintainRadioConnectionOnAppClose, true, userdata.UserPreferences.InterruptPhoneConversations, userdata.UserPreferences.HardwarePttButtonId,
                        userdata.UserPreferences.LegacyGatewayConnectionAccepted);

                    //lastly modify the user preferences part of the object
                    var newdata = new ClientData(userdata.Gateways, u);

                    //and write it back
                    appController.WriteClientData(newdata);
                }
            }
        }

        /// <summary>
        /// Emptying the list means the next OnAppearing sees a count mismatch and rebuilds the rows
        /// from stored data.
        /// </summary>
        protected override void OnDisappearing()
        {
            gatewayListItems.Clear();
            base.OnDisappearing();
            gatewayListItems.SetVisibility(false);
        }


        /// <summary>
        /// Decides what a tap does. Tapping the last gateway while it is connecting cancels it.
        /// Tapping it while logged in re-shows its live screen. Any other tap starts a new
        /// connection.
        /// </summary>
        void listview_ItemSelected(object sender, ItemTappedEventArgs e)
        {

            void handle()
            {
                ConnectionItemModel item = e.Item as ConnectionItemModel;
                if (item != null && listview.IsEnabled)
                {
                    // The last gateway is matched by IP and port only.
                    bool connectingToLastGateway = lastLiveScreen != null
                        && lastLiveScreen.ConnectionItem.Gateway.IP == item.Gateway.IP
                        && lastLiveScreen.ConnectionItem.Gateway.Port == item.Gateway.Port;

                    if (connectingToLastGateway && connectionManager.IsConnecting)
                    {
                        connectionManager.Disconnect();
                    }
                    else if (connectingToLastGateway && connectionManager.IsConnected)
                    {
                        // Pushes the existing live screen again without reconnecting.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PushAsync(lastLiveScreen);
                        });
                    }
                    else
                    {
                        try
                        {
                            // The new-connection path. Any exception in it is logged and shown as
                            // an alert, and the tap is not retried.
                            LiveScreen item2 = null;

                            // Clears the alias before the new connection.
                            App.ConnectedGatewayAlias = "";
                            
                            // When this returns false, the tap does nothing more. A legacy
                            // gateway's acceptance dialog may be showing at that point.
                            if (CheckVersion7Gateway(item))
                            {
                                // Created before connecting. It disposes the previous live screen
                                // and becomes the last screen that later taps compare against.
                                item2 = CreateLiveScreen(item);

                                var connectresult = connectionManager.Connect(item);

                                // Bluetooth setup runs whatever connectresult is.
                                if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothPtt)
                                {
                                    var properties = new System.Collections.Generic.Dictionary<string, string>();
                                    if (TurboVUIClient.Instance.BluetoothManager.ActiveDevice != null)
                                    {
                                        properties.Add("Name", TurboVUIClient.Instance.BluetoothManager.ActiveDevice.Name);
                                        // Takes the first eight characters of the address. An
                                        // address shorter than that throws, which the catch below
                                        // turns into an alert.
                                        properties.Add("MAC_First_3_Bytes", TurboVUIClient.Instance.BluetoothManager.ActiveDevice.Address.Substring(0, 8));
                                    }
                                    Analytics.TrackEvent("Bluetooth Live", properties);
                                    TurboVUIClient.Instance.BluetoothManager.BluetoothGoLive();
                                }
                                else if(!TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio)
                                {
                                    TurboVUIClient.Instance.BluetoothManager.SetAudioToSpeakerPhone();
                                }
                                // On a false result the live screen has been created but is not
                                // shown, and no alert appears.
                                if (connectresult)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        TurboVUIClient.Instance.DeviceNativeCall.SetIdleTimerDisabled(true);
                                        PushAsync(item2);
                                    });
                                }
                            }

                        }
                        catch (Exception except)
                        {
                            Logger.Debug("ConnectionPage.listview_ItemSelected() connectionManager.Connect Exception:" + except.Message);
                            DisplayAlertOnUI("", except.Message, "OK");

                        }

                    }
                    // Runs after all three paths, including after an exception is caught.
                    listview.IsEnabled = true;
                }
            }
            // The whole tap handler runs off the UI thread through Task.Run, so
            // every UI call inside it (PushAsync, DisplayAlert, the idle timer) is marshalled back
            // with BeginInvokeOnMainThread. Code added to handle() must do the same.
            System.Threading.Tasks.Task.Run(handle);
        }

        /// <summary>
        /// Sends a "Gateway Versions" analytics event on every call. It then returns true for major
        /// version 8 or above, or for older gateways the user has accepted. Otherwise it shows the
        /// acceptance dialog and returns false.
        /// </summary>
        private bool CheckVersion7Gateway(ConnectionItemModel item)
        {

            // Each value keeps its "unknown" default if it is not reached before an exception. Any
            // exception here is swallowed, so the event is always sent.
            string isDemo = "false";
            string VersionString = "unknown";
            string RuntimePlatform = "unknown";
            string ApplicationVersion = "Unknown";
            string GWVersion = "unknown";
            try
            {
                // A substring test on the IP decides the isDemo property.
                if (item.Gateway.IP.Contains("203.0.113"))
                    isDemo = "true";

                VersionString = Environment.OSVersion.VersionString;
                RuntimePlatform = Device.RuntimePlatform;
                ApplicationVersion = client.DeviceNativeCall.ApplicationVersion;
                GWVersion = item.Gateway.GWVersion;
            }
            catch(Exception e8)
            {

            }
            var properties = new System.Collections.Generic.Dictionary<string, string>();
            properties.Add("isDemo", isDemo);
            properties.Add("VersionString", VersionString);
            properties.Add("RuntimePlatform", RuntimePlatform);
            properties.Add("ApplicationVersion", ApplicationVersion);
            properties.Add("GWVersion", GWVersion);

            Analytics.TrackEvent("Gateway Versions", properties);

            // Not in a try block, so a parse failure propagates to the tap handler's catch and
            // shows as an alert.
            int GWMajorVersion = GatewayItemModel.GetGatewayMajorVersionFromString(item.Gateway.GWVersion);

            if (GWMajorVersion < 8)
            {
                // we will continue to support legacy version 7 gateways, but new features will only
                // be available on version 8 and newer gateways.

                if (TurboVUIClient.Instance.ClientPreferences.LegacyGatewayConnectionAccepted == true)
                    return true;

                try
                {
                    // The dialog is posted, and the method returns false without waiting for it.
                    // So the tap that shows the dialog never connects. After ACCEPT, the next tap
                    // passes through the early return above.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        bool useLegacyGW = false;
                        try
                        {
                            // An exception from the alert counts as CANCEL.
                            useLegacyGW = await DisplayAlert("Legacy Gateway Connection", "WARNING: Your Gateway is version " + item.Gateway.GWVersion + ". Gateways prior to version 8 may not be supported in future releases. Contact your 2-way radio dealer to upgrade your RadioPro IP Gateway.", "ACCEPT", "CANCEL");
                        }
                        catch (Exception e)
                        {
                            useLegacyGW = false;
                        }

                        if (useLegacyGW)
                        {

                            TurboVUIClient appController = TurboVUIClient.Instance;
                            // Read the data objects from TurboVUIClient's properties.
                            ClientData userdata = appController.ReadClientData();

                            // Rebuilds the stored preferences with every value copied. The last
                            // argument, useLegacyGW, is always true here, which marks legacy
                            // connections as accepted.
                            var u = new TurboVUiAppController.UserPreferencesData(userdata.UserPreferences.VibrateOnRxCall, userdata.UserPreferences.VibrateOnRxText, userdata.UserPreferences.CloseConnectionOnAppEnterBackground
                                , userdata.UserPreferences.UseNoiseReductionforVoice, userdata.UserPreferences.UseMicAutomaticGainControl, userdata.UserPreferences.UseAutomaticGainControl
                                , userdata.UserPreferences.UseBluetoothPtt, userdata.UserPreferences.BluetoothPttUuid, userdata.UserPreferences.BluetoothPttProfileUuid, userdata.UserPreferences.BluetoothConnectAsServer, userdata.UserPreferences.BluetoothVendorSpecificHeadset, userdata.UserPreferences.UseBluetoothBLE, userdata.UserPreferences.BluetoothBLEServiceUuid, userdata.UserPreferences.BluetoothBLEDeviceName
                                , userdata.UserPreferences.RecordGainmB, userdata.UserPreferences.PlaybackGainmB, userdata.UserPreferences.DefaultToSpeaker, userdata.UserPreferences.AllowBluetoothHandsfree, userdata.UserPreferences.AllowHighQualityBluetooth
                                , userdata.UserPreferences.UseDataCompression, userdata.UserPreferences.UseVolumeButtonForPtt
                                , userdata.UserPreferences.UseBluetoothForAudio, userdata.UserPreferences.MaintainRadioConnectionOnAppClose, userdata.UserPreferences.BluetoothAudioConnect_UserHasBeenAsked, userdata.UserPreferences.InterruptPhoneConversations, userdata.UserPreferences.HardwarePttButtonId,
                                useLegacyGW);

                            //lastly modify the user preferences part of the object
                            var newdata = new ClientData(userdata.Gateways, u);

                            //and write it back
                            appController.WriteClientData(newdata);

                            // Also sets the in-memory flag, so the next tap returns true without
                            // reading storage.
                            TurboVUIClient.Instance.ClientPreferences.LegacyGatewayConnectionAccepted = true;
                        }
                    });
                }
                catch (Exception ef)
                {

                }
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Lets code running off the UI thread, such as the tap handler's catch, show an alert. The
        /// alert's task is not awaited.
        /// </summary>
        private void DisplayAlertOnUI(string title, string msg, string cancel)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(title, msg, cancel);
            });
        }
        /// <summary>
        /// Only one live screen is kept. The tap handler uses it to tell whether a tap is for the
        /// current gateway.
        /// </summary>
        LiveScreen lastLiveScreen = null;
        /// <summary>
        /// Disposes the previous live screen, if any, before it replaces it.
        /// </summary>
        public LiveScreen CreateLiveScreen(ConnectionItemModel item)
        {
            if (lastLiveScreen != null)
                lastLiveScreen.Dispose();
            lastLiveScreen = new LiveScreen(client, item);
            return lastLiveScreen;
        }

        /// <summary>
        /// Each get builds a new SettingsPage.
        /// </summary>
        public SettingsPage SettingsPage
        {
            get { return new SettingsPage(client, true); }
        }


        /// <summary>
        /// Disconnects first, then pushes the Bluetooth settings page on the main thread.
        /// </summary>
        void btnBluetoothClicked()
        {
            connectionManager.Disconnect();
            Device.BeginInvokeOnMainThread(() =>
            {
                PushAsync(new BluetoothSettingsPage());
            });
        }

        /// <summary>
        /// Disconnects first, then pushes a new settings page on the main thread.
        /// </summary>
        void btnSettingsClicked()
        {
            connectionManager.Disconnect();

            Device.BeginInvokeOnMainThread(() =>
            {

                PushAsync(new SettingsPage(client, true));
            });
        }

        /// <summary>
        /// An empty override, so disposing the page does no work here.
        /// </summary>
        public override void Dispose()
        {

        }
    }

}
