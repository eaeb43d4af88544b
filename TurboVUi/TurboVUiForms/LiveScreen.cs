/*
 * Drives a push-to-talk live page: it builds a grid with a text-message and map button row, a
 * radio display, a subscriber list and a PTT button, then listens to the shared client for call,
 * channel, display and connection events. Client callbacks can arrive off the UI thread, so each
 * one that touches views hands the work to Device.BeginInvokeOnMainThread. Pressing and releasing
 * PTT feed the singleton's debounce, and its OnChange handler starts or stops transmitting on a
 * background task, aimed at the selected subscriber. A subscriber context menu reads audio history
 * in the background, asks for storage permission, shows an action sheet and dispatches replay,
 * radio check, call alert or live map. Dispose detaches what the constructor and
 * updateUIFromClient attached.
 */
using System;
using System.Collections.Generic;
using DrabeLio.Core.Client;
using DrabeLio.Core.Client.Managers;
using ValneTia.Common;
using ValneTia.XamarinFormsUI;
using TurboVUi;
using TurboVUiAppController;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;

using Xamarin.Forms;


using static TurboVUiAppController.TurboVUIClient;

namespace TurboVUiForms
{
    public class LiveScreen : UIContentPage
    {
        /// <summary>
        /// Colour palette for the PTT button; Inactive is applied at idle, on disconnect and at
        /// build time, and TX is applied just before transmitting.
        /// </summary>
        private PTTColors pttColors;

        /// <summary>
        /// Plain colour blocks that fill grid cells; they carry no behaviour and only give rows 0,
        /// 1, 3 and 7 their look and the backing colour of row 2.
        /// </summary>
        private BoxView aboveBox;
        private BoxView belowBox;
        private BoxView seperatorBox;

        private BoxView attachmentBox;

        // row 2 col 3
        private BoxView MappingBox;

        // row 2 col 0 to 2
        private BoxView TextMessageBox;

        // row 7
        private BoxView BlankAreaBox;


        private ImageButton btnMapping;
        private ImageButton btnTextMessaging;
        private TouchableButton btnPTT;

        /// <summary>
        /// Shows the channel name, the caller or called party, and a reconnecting flag; tapping it
        /// opens channel selection.
        /// </summary>
        private RadioDisplayPanel radioDisplay;
        private HintTextField txtSearch;

        /// <summary>
        /// Refreshed from the session on every connection status change, and lowered to the
        /// permission result the first time that check runs; it gates the map button and the
        /// "Locate On Map" menu entry.
        /// </summary>
        private bool bEnableMapping = false;
        private bool bEnableAttachments = false;

        /// <summary>
        /// Bound to subscriberList; its SelectedItem is the target of each PTT request and the row
        /// scrolled into view when PTT goes down.
        /// </summary>
        private BetterListView<SubscriberItemModel> lstViewSubscribers;

        public ConnectionItemModel ConnectionItem { get; private set; }

        private TurboVUIClient client;
        private SubscriberList subscriberList;


        /// <summary>
        /// These strings are both the action sheet button texts and the switch labels in
        /// OnItemContextMenuClicked, so changing one changes which case a tap reaches.
        /// </summary>
        private const string ContextMessage = "Message";
        private const string ContextCancel = "Close";
        private const string ContextRadioCheck = "Radio Check";
        private const string ContextCallAlert = "Call Alert";
        private const string ContextReplay = "Replay";
        private const string ContextUserLocation = "Locate On Map";
        private const string ContextNoOption = "No Actions Available";

        /// <summary>
        /// Image files for the text-message button: txtImg after texts are viewed, txtPendImg after
        /// a new text arrives.
        /// </summary>
        private const string txtImg = "textmessage.png";
        private const string txtPendImg = "textmessage_pend.png";
        private const string mapImg = "globe.png";
        private const string cameraImg = "camera_icon.png";

        /// <summary>
        /// Order matters: layoutScreen creates btnPTT and btnTextMessaging, which
        /// registerUIListeners and the MessagingCenter handlers use, so calling either registration
        /// first would dereference null fields.
        /// </summary>
        public LiveScreen(TurboVUIClient client, ConnectionItemModel connectionItem)
        {
            this.client = client;
            ConnectionItem = connectionItem;

            // The list is created before layoutScreen so it can be set as the ListView's
            // ItemsSource there.
            subscriberList = new SubscriberList(client);
            subscriberList.OnContextMenuOpen += OnItemContextMenuClicked;

            pttColors = new PTTColors();

            Appearing += liveScreen_Appearing;
            Disappearing += page_Disappearing;

            // Instance comes from the static import of TurboVUIClient, so the debounce is shared
            // on the singleton; building a page replaces any earlier debounce, and only this
            // page's handler is attached to the new one.
            Instance.debounce = new Debounce(300, 300);
            Instance.debounce.OnChange += debounce_OnChange;

            layoutScreen();
            registerUIListeners();
            registerMCSubscriptions();
            registerClientListeners();

            // Copies the saved hardware PTT button id into the alternate PTT sources so a physical
            // button can drive transmission as well as the on-screen one.
            int btnId = Instance.ClientPreferences.HardwarePttButtonId;
            Instance.AltPttSources.HardwarePttButtonId = btnId;
        }

        private void registerMCSubscriptions()
        {
            // Unsubscribing first means a repeated call leaves one handler per message rather than
            // stacking them.
            unregisterMCSubscriptions();

            // On "text viewed" the icon returns to the normal image, the receipt counter is reset
            // to zero and the local notification is cancelled, all on the main thread.
            MessagingCenter.Subscribe<object>(this, AppConstants.XMC_TextViewed, sender =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btnTextMessaging.Source = ImageSource.FromFile(txtImg);
                    client.TextReceiptCount = 0;
                    client.DeviceNativeCall.CancelLocalNotification(11);
                });
            });

            // A new text only swaps the icon to the pending image; the counter is left as it is.
            MessagingCenter.Subscribe<object>(this, AppConstants.XMC_TextReceived, sender =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btnTextMessaging.Source = ImageSource.FromFile(txtPendImg);
                });
            });

        }

        private void unregisterMCSubscriptions()
        {
            MessagingCenter.Unsubscribe<object>(this, AppConstants.XMC_TextViewed);
            MessagingCenter.Unsubscribe<object>(this, AppConstants.XMC_TextReceived);
        }

        /// <summary>
        /// Also called directly with null arguments by MoveToChannelScreen and
        /// MoveToSettingsScreen, which works because neither argument is read.
        /// </summary>
        void page_Disappearing(object sender, EventArgs e)
        {
            radioDisplay.ClearDisplay();
        }

        /// <summary>
        /// Raised by the session, possibly off the UI thread, so the title change is marshalled to
        /// the main thread.
        /// </summary>
        void session_GatewayNameChanged(object sender, string gwName)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Title = gwName;
            });
        }

        /// <summary>
        /// Run on every Appearing: sets the title from the current gateway name, then brings the
        /// channel and call status displays up to date.
        /// </summary>
        void updateUIFromClient()
        {
            Title = Instance.ClientController.Session.GatewayName;

            // Removed first, so each return to this page keeps one title update.
            client.ClientController.Session.GatewayNameChanged -= session_GatewayNameChanged;
            client.ClientController.Session.GatewayNameChanged += session_GatewayNameChanged;

            updateChannelDisplay();
            updateCallStatusDisplay();
        }

        /// <summary>
        /// Colours the PTT button for transmit only while the app is in the foreground; the colours
        /// go back to Inactive when the call status turns Idle or the session reports a disconnect.
        /// </summary>
        void beforeTransmitting(IClientCallManager manager)
        {
                if (!Instance.IsBackground)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetColors(pttColors.TX);
                    });
                }
        }

        /// <summary>
        /// These handlers only play audio cues for call manager events; none of them touches views.
        /// </summary>
        void recorderFail(IClientCallManager manager)
        {
            client.AppSounds.PlayPTTRecordUnavailable();
        }

        void audioGo(IClientCallManager manager)
        {
            client.AppSounds.PlayAudioGo();
        }

        void audioStop(IClientCallManager manager)
        {
            client.AppSounds.PlayAudioStop();
        }

        void transmitRejected(IClientCallManager manager)
        {
            client.AppSounds.PlayPTTFailed();
        }

        /// <summary>
        /// Both channel events redraw the same channel label, so a zone change and a channel change
        /// have the same effect here.
        /// </summary>
        void onZoneChannelUpdate(IClientChannelManager manager)
        {
            updateChannelDisplay();
        }

        void onChannelChanged(IClientChannelManager manager)
        {
            updateChannelDisplay();
        }

        void onDisplayChanged(ClientDisplayManager sender)
        {
            updateCallStatusDisplay();
        }

        /// <summary>
        /// Reads the display state inside the main-thread callback, so it shows the state at the
        /// time that callback runs. Receiving shows the right-hand user, Transmitting shows both
        /// ends with their group flags, and Idle clears the display; any other status leaves the
        /// display unchanged.
        /// </summary>
        void updateCallStatusDisplay()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ClientDisplayManager display = client.ClientController.Display;

                if (display.CallStatus == CallStatus.Receiving)
                {
                    radioDisplay.ReceivingFrom(display.RightUserName);
                }
                else if (display.CallStatus == CallStatus.Transmitting)
                {
                    radioDisplay.TransmittingTo(display.LeftUserName, display.LeftUserIsGroup,
                        display.RightUserName, display.RightUserIsGroup);
                }
                else if (display.CallStatus == CallStatus.Idle)
                {
                    radioDisplay.ClearDisplay();
                }
            });
        }

        /// <summary>
        /// Only the Idle status is handled here; the transmit colour is set in beforeTransmitting,
        /// so this is the step that returns the button to its idle look.
        /// </summary>
        void onCallStatusChanged(IClientCallManager manager, User fromUser, User toUser, CallStatus status)
        {
            if (status == CallStatus.Idle)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetColors(pttColors.Inactive);
                });
            }
        }


        /// <summary>
        /// Detaches the client listeners, the title and Connection status handlers and the message
        /// subscriptions, and disposes the subscriber list.
        /// </summary>
        public override void Dispose()
        {
            unregisterClientListeners();
            unregisterMCSubscriptions();
            subscriberList.Dispose();
        }

        void unregisterClientListeners()
        {
            // The local variable named client is the ClientController and shadows the
            // TurboVUIClient field, so this.client is used to reach it.
            ClientController client = this.client.ClientController;
            client.Calls.BeforeTransmitting -= beforeTransmitting;
            client.Calls.CreateRecorderFail -= recorderFail;
            client.Calls.AudioGo -= audioGo;
            client.Calls.AudioStop -= audioStop;
            client.Calls.RequestToTransmitRejected -= transmitRejected;
            client.Session.ConnectionStatusChanged -= clientSession_ConnectionStatusChanged;
            client.Channels.ZoneChannelUpdate -= onZoneChannelUpdate;
            client.Channels.ChannelChanged -= onChannelChanged;
            client.Display.DisplayChanged -= onDisplayChanged;
            client.Calls.CallStatusChanged -= onCallStatusChanged;
            // Removes the title handler that updateUIFromClient attaches on each appearance.
            client.Session.GatewayNameChanged -= session_GatewayNameChanged;
            // This handler is detached from the singleton's controller, the one
            // registerClientListeners attached it to, and not through this.client.
            TurboVUIClient.Instance.ClientController.Connection.ConnectionStatusChanged -= Connection_ConnectionStatusChanged;
        }

        /// <summary>
        /// Makes the mapping permission query run at most once per page instance.
        /// </summary>
        bool _hasDoneMappingPermission = false;

        /// <summary>
        /// Each += here must have a matching -= in unregisterClientListeners; otherwise a disposed
        /// page would keep receiving events and keep its views alive.
        /// </summary>
        void registerClientListeners()
        {
            ClientController client = this.client.ClientController;
            client.Calls.BeforeTransmitting += beforeTransmitting;
            client.Calls.CreateRecorderFail += recorderFail;
            client.Calls.AudioGo += audioGo;
            client.Calls.AudioStop += audioStop;
            client.Calls.RequestToTransmitRejected += transmitRejected;
            client.Session.ConnectionStatusChanged += clientSession_ConnectionStatusChanged;
            client.Channels.ZoneChannelUpdate += onZoneChannelUpdate;
            client.Channels.ChannelChanged += onChannelChanged;
            client.Display.DisplayChanged += onDisplayChanged;
            client.Calls.CallStatusChanged += onCallStatusChanged;
            TurboVUIClient.Instance.ClientController.Connection.ConnectionStatusChanged += Connection_ConnectionStatusChanged;
        }


        /// <summary>
        /// Only Connecting counts as reconnecting. The view is updated only when that state differs
        /// from what radioDisplay shows: for example, Connecting while IsReconnecting is false
        /// triggers an update, while Connected while it is already false does nothing.
        /// </summary>
        void Connection_ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            bEnableMapping = TurboVUIClient.Instance.ClientController.Session.MobileMappingEnabled;
            bEnableAttachments = false;

            bool isReconnecting = false;

            if (status == ClientConnectionStatus.Connecting)
            {
                isReconnecting = true;
            }
            else
            {
                isReconnecting = false;
            }

            if (isReconnecting != radioDisplay.IsReconnecting)
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    // The platform permission call runs on the main thread and only when the
                    // session allows mapping; its result replaces bEnableMapping.
                    if (bEnableMapping && !_hasDoneMappingPermission)
                    {
                        bEnableMapping = TurboVUIClient.Instance.DeviceNativeCall.GetPermissions(2, false);
                        _hasDoneMappingPermission = true;
                    }

                    radioDisplay.IsReconnecting = isReconnecting;
                });
            }
        }

        /// <summary>
        /// Shows the current channel name while the radio is connected, and the "Radio
        /// Disconnected" text otherwise.
        /// </summary>
        void updateChannelDisplay()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ZoneChannel zoneChannel = client.ClientController.Channels.CurrentZoneChannel;
                radioDisplay.ChannelName = client.ClientController.Session.RadioConnected ? zoneChannel.Channel.name : RADIO_DISCONNECTED_TEXT;
            });
        }



        void textMessage_Click()
        {
            Analytics.TrackEvent("All Text Messages Clicked");
            PushAsync(new UserTextPreviewScreen(client));
        }

        /// <summary>
        /// With mapping off, an alert is shown instead of the screen; the alert is marshalled
        /// because this can be reached from a press handler.
        /// </summary>
        void map_Click()
        {
            if (bEnableMapping)
            {
                Analytics.TrackEvent("Globe Clicked");
                PushAsync(new MappingScreen(client, 0, 0));
            }
            else
            {
                AlertOnMainThread("GPS Mapping", "The gateway license does not support GPS mapping.  Please contact your 2-way radio dealer.", "Cancel");
            }
        }

        /// <summary>
        /// DisplayAlert is not awaited, so the caller carries on without waiting for the user to
        /// dismiss it.
        /// </summary>
        private void AlertOnMainThread(string title, string msg, string cancel)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(title, msg, cancel);
            });
        }


        void channel_Click()
        {
            Analytics.TrackEvent("Select Channel Clicked");
            PushAsync(CreateChannelsScreen());
        }

        /// <summary>
        /// Public so other code can get a fresh channel page; each call builds a new
        /// ChannelSelectionPage.
        /// </summary>
        public ChannelSelectionPage CreateChannelsScreen()
        {
            return new ChannelSelectionPage(client);
        }

        /// <summary>
        /// Touch down plays the pre-success sound at once, while the transmit request waits for the
        /// debounce to report the change; touch up only clears the debounce value.
        /// </summary>
        private void registerUIListeners()
        {
            btnPTT.TouchUp += (TouchableButton button2) =>
            {
                Instance.debounce.SetValue(false);
            };

            btnPTT.TouchDown += (TouchableButton button2) =>
            {
                Instance.debounce.SetValue(true);
                client.AppSounds.PlayPTTPreSuccess();
            };
        }

        /// <summary>
        /// Builds every view and the 8-row, 4-column grid; views added later to the same cell are
        /// drawn above earlier ones, so each button is added after its coloured box.
        /// </summary>
        private void layoutScreen()
        {
            seperatorBox = new BoxView()
            {
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            aboveBox = new BoxView()
            {
                BackgroundColor = Color.FromRgb(90, 200, 250),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            attachmentBox = new BoxView()
            {
                BackgroundColor = Color.FromRgb(90, 200, 250),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            MappingBox = new BoxView()
            {
                BackgroundColor = Color.FromRgb(90, 200, 250),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            TextMessageBox = new BoxView()
            {
                BackgroundColor = Color.FromRgb(90, 200, 250),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            belowBox = new BoxView()
            {
                BackgroundColor = Color.FromRgb(90, 200, 250),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            BlankAreaBox = new BoxView()
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };



            btnMapping = new ImageButton();
            btnMapping.Source = ImageSource.FromFile(mapImg);
            btnMapping.Pressed += (sender, e) =>
            {
                map_Click();
            };

            btnTextMessaging = new ImageButton();
            btnTextMessaging.Source = ImageSource.FromFile(txtImg);
            btnTextMessaging.Pressed += (sender, e) =>
            {
                textMessage_Click();
            };


            radioDisplay = new RadioDisplayPanel();
            // A single tap anywhere on the radio display opens the channel selection page.
            radioDisplay.RadioDisplayView.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Command(() => channel_Click()),
                    NumberOfTapsRequired = 1,
                });


            txtSearch = new HintTextField { HorizontalOptions = LayoutOptions.FillAndExpand, HintText = "Search Subscribers" };


            lstViewSubscribers = new BetterListView<SubscriberItemModel>()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = UIConstants.ListViewSeparatorColor,
                ItemTemplate = new DataTemplate(() => { return new SubscriberItemView(); }),
                ItemsSource = subscriberList,
                BackgroundColor = Color.White
            };

            // Tapping a row only scrolls it to the centre; the scroll is not awaited.
            lstViewSubscribers.ItemTapped += (sender, args) =>
            {
                lstViewSubscribers.ScrollToAsync((SubscriberItemModel)args.Item, ScrollToPosition.Center, true);
            };



            this.btnPTT = new TouchableButton
            {
                Text = "Push to Talk",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                BackgroundColor = Color.FromRgb(244, 248, 248),
                BorderColor = Color.FromRgb(124, 123, 124),
                BorderWidth = 1,
            };
            // Overrides the colours in the initializer with the Inactive palette, and since
            // SetColors sets BorderWidth to 0, the 1 set above does not stay.
            SetColors(pttColors.Inactive);


            Grid grid = new Grid();
            grid.Padding = new Thickness(0, 0);
            grid.HorizontalOptions = LayoutOptions.FillAndExpand;
            grid.VerticalOptions = LayoutOptions.Fill;



            // 0  : BoxView (seperatorBox) - FillAndExpand 4 wide
            // 1  : Seperator - aboveBox; 3 tall; light blue
            // 2  : Mapping/Text Message - textMessageBox & Mapping
            // 3  : below BoxView, belowBox, 4 wide
            // 4  : Radio Display, auto height
            // 5  : listview is going to take up the rest of the space
            // 6  : PTT Button
            // 7  : BlankArea

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Absolute) });
            // Auto lets the radio display take its own height; the fixed rows above it add up to 1
            // + 3 + 30 + 3 = 37 units.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });// Radio Display
            // Row 5 is the only Star row, so it takes all height left after the fixed and Auto
            // rows; its weight of 4 matters only against other Star rows, and there are none.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });// the listview takes up the rest of the display
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75, GridUnitType.Absolute) });// the PTT takes up some of the bottom
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });// Blank Area

            // Four equal Star columns, so row 2 splits into three quarters for the text area and
            // one quarter for the map button.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            grid.BackgroundColor = Color.White;
            grid.RowSpacing = 0;
            grid.ColumnSpacing = 0;


            // filler
            BoxView filler = new BoxView();
            filler.HeightRequest = 5;
            filler.MinimumWidthRequest = 5;
            filler.BackgroundColor = Color.Transparent;

            // Asset: PTTButton
            StackLayout stack = new StackLayout();
            stack.Children.Add(filler);
            stack.Children.Add(btnPTT);
            stack.Orientation = StackOrientation.Vertical;
            stack.HorizontalOptions = LayoutOptions.FillAndExpand;
            stack.VerticalOptions = LayoutOptions.FillAndExpand;

            //  Row 0  ---  seperator
            Grid.SetRow(seperatorBox, 0);
            Grid.SetColumn(seperatorBox, 0);
            Grid.SetColumnSpan(seperatorBox, 4);
            grid.Children.Add(seperatorBox);

            //  Row 1  ---  aboveBox
            Grid.SetRow(aboveBox, 1);
            Grid.SetColumn(aboveBox, 0);
            Grid.SetColumnSpan(aboveBox, 4);
            grid.Children.Add(aboveBox);


            // Row 2 -- TextMessageBox, MappingBox
            //  3 columns wide - text message
            Grid.SetRow(TextMessageBox, 2);
            Grid.SetColumn(TextMessageBox, 0);
            Grid.SetColumnSpan(TextMessageBox, 3);
            grid.Children.Add(TextMessageBox);

            // The text button sits in column 2 only, so the first two columns of row 2 show just
            // the coloured box.
            Grid.SetRow(btnTextMessaging, 2);
            Grid.SetColumn(btnTextMessaging, 2);
            Grid.SetColumnSpan(btnTextMessaging, 1);
            grid.Children.Add(btnTextMessaging);


            // Row 2 -- TextMessageBox, MappingBox
            // 1 column wide - mapping
            Grid.SetRow(MappingBox, 2);
            Grid.SetColumn(MappingBox, 3);
            Grid.SetColumnSpan(MappingBox, 1);
            grid.Children.Add(MappingBox);

            Grid.SetRow(btnMapping, 2);
            Grid.SetColumn(btnMapping, 3);
            Grid.SetColumnSpan(btnMapping, 1);
            grid.Children.Add(btnMapping);

            //  Row 3  ---  seperator
            Grid.SetRow(belowBox, 3);
            Grid.SetColumn(belowBox, 0);
            Grid.SetColumnSpan(belowBox, 4);
            grid.Children.Add(belowBox);


            //  Row 4  ---  RadioDisplay
            Grid.SetRow(radioDisplay.RadioDisplayView, 4);
            Grid.SetColumn(radioDisplay.RadioDisplayView, 0);
            Grid.SetColumnSpan(radioDisplay.RadioDisplayView, 4);
            grid.Children.Add(radioDisplay.RadioDisplayView);


            //  Rows 5  ---  ListView
            Grid.SetRow(lstViewSubscribers, 5);
            Grid.SetColumn(lstViewSubscribers, 0);
            Grid.SetColumnSpan(lstViewSubscribers, 4);
            grid.Children.Add(lstViewSubscribers);


            //  Row 6  ---  PTT button
            Grid.SetRow(btnPTT, 6);
            Grid.SetColumn(btnPTT, 0);
            Grid.SetColumnSpan(btnPTT, 4);
            grid.Children.Add(btnPTT);


            // Blank area
            Grid.SetRow(BlankAreaBox, 7);
            Grid.SetColumn(BlankAreaBox, 0);
            Grid.SetColumnSpan(BlankAreaBox, 4);
            grid.Children.Add(BlankAreaBox);


            // Setting Content last attaches the finished grid to the page.
            this.Content = grid;
        }

        /// <summary>
        /// A Connecting or Disconnected status resets the PTT button to its inactive colours on the
        /// main thread.
        /// </summary>
        void clientSession_ConnectionStatusChanged(object sender, ClientConnectionStatus status)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (status == ClientConnectionStatus.Connecting ||
                    status == ClientConnectionStatus.Disconnected ||
                    status == ClientConnectionStatus.Disconnected)
                {
                    ClearDisplay_ClientDisconnected(status);
                }
            });
        }

        private const string RADIO_DISCONNECTED_TEXT = "Radio Disconnected";

        /// <summary>
        /// The status argument is not read; every call does the same colour reset.
        /// </summary>
        void ClearDisplay_ClientDisconnected(ClientConnectionStatus status)
        {
            SetColors(pttColors.Inactive);
        }

        /// <summary>
        /// True from the start of building a context menu until the action sheet returns.
        /// </summary>
        private bool inContextMenu = false;



        /// <summary>
        /// Refreshes from the client on each appearance, because events may have been missed while
        /// another page was on top, and records this page as the app's current page.
        /// </summary>
        void liveScreen_Appearing(object sender1, EventArgs e2)
        {
            updateUIFromClient();
            App.CurrentPage = App.AppPage.LivePage;
        }

        /// <summary>
        /// Clears the radio display the same way a normal disappearance does, then pushes a new
        /// channel page.
        /// </summary>
        public void MoveToChannelScreen()
        {
            page_Disappearing(null, null);
            PushAsync(CreateChannelsScreen());
        }

        public void MoveToSettingsScreen()
        {
            page_Disappearing(null, null);

            SettingsPage settingsPage = new SettingsPage(client, false);
            PushAsync(settingsPage);
        }

        /// <summary>
        /// Case-insensitive substring test; an empty or null search text matches every value.
        /// </summary>
        bool meetsSearchCriteria(string value)
        {
            string search = txtSearch.Text;
            if (string.IsNullOrEmpty(search) || value.ToLower().Contains(search.ToLower()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Declared async void because it is an event handler, so its exceptions are not returned
        /// to the list that raised it. The history lists are filled on a worker thread, then the
        /// method resumes to build and show the menu.
        /// </summary>
        async void OnItemContextMenuClicked(ListViewItemModel item)
        {
            SubscriberItemModel selecteditem = (SubscriberItemModel)item;

            // create the menu
            inContextMenu = true;
            User user = selecteditem.User;

            List<GWAudioHistoryEventV2> audioItemsList = new List<GWAudioHistoryEventV2>();
            List<GWAudioHistoryEventV2> mostRecentAudioList = new List<GWAudioHistoryEventV2>();

            // From the subscriber's last 20 events and the 20 most recent overall, keeps at most 5
            // of each whose elapsed time is above 1 ms; for example, if the first 3 events have 0
            // ms, the next 5 qualifying ones are taken.
            await Task.Run(() =>
            {
                // do all this on a background thread
                List<GWAudioHistoryEventV2> audiolist = Instance.ClientAudioHistory.GetLastAudioList(user, 20);
                List<GWAudioHistoryEventV2> mostrecent = Instance.ClientAudioHistory.GetMostRecentAudioList(20);

                audioItemsList.Clear();

                foreach (GWAudioHistoryEventV2 historyItem in audiolist)
                {
                    if (audioItemsList.Count >= 5)
                    {
                        // we're done
                        break;
                    }

                    if (historyItem.event_elaps.TotalMilliseconds > 1)
                    {
                        audioItemsList.Add(historyItem);
                    }
                }


                mostRecentAudioList.Clear();

                foreach (GWAudioHistoryEventV2 recentItem in mostrecent)
                {
                    if (mostRecentAudioList.Count >= 5)
                    {
                        // we're done
                        break;
                    }

                    if (recentItem.event_elaps.TotalMilliseconds > 1)
                    {
                        mostRecentAudioList.Add(recentItem);
                    }
                }
            });

            string historyButtonTitle = ContextReplay;
            string radioCheckButtonTitle = ContextRadioCheck;
            string callAlertButtonTitle = ContextCallAlert;


            List<string> opts = new List<string>();

            AudioDisplayAvailability showDisplay = AudioDisplayAvailability.NoAudioForSubscriber;

            // historyButtonTitle holds the non-empty ContextReplay text, so this yields Available
            // and the Replay entry depends on the storage permission request.
            AudioDisplayAvailability newshowDisplay = String.IsNullOrEmpty(historyButtonTitle) ? AudioDisplayAvailability.NoAudioForSubscriber : AudioDisplayAvailability.Available;
            // The permission result is awaited, so the UI thread stays free for the prompt.
            if (newshowDisplay == AudioDisplayAvailability.Available && await TurboVUIClient.Instance.PermissionHelper.RequestAsyncPermission(TVUi_Permission.TVPERMISSION_READ_EXTERNAL_STORAGE, "This app needs permission to access storage on your device so that it can reply to the associate's voice communications"))
            {
                opts.Add(ContextReplay);
                showDisplay = AudioDisplayAvailability.Available;
            }
            else
            {
                showDisplay = AudioDisplayAvailability.NoAudioForSubscriber;
            }

            // Stores the outcome on the client: Available only when Replay was offered,
            // NoAudioForSubscriber otherwise.
            client.ShowAudioDisplay = showDisplay;


            if (!String.IsNullOrEmpty(radioCheckButtonTitle))
            {
                opts.Add(ContextRadioCheck);
            }

            // Call Alert is offered only when the subscriber's user is a radio.
            if (!String.IsNullOrEmpty(callAlertButtonTitle) && user.isRadio)
            {
                opts.Add(ContextCallAlert);
            }

            if (bEnableMapping)
            {
                opts.Add(ContextUserLocation);
            }

            // Falls back to a placeholder so the action sheet always has at least one entry;
            // picking it matches no case below.
            if (opts.Count == 0)
            {
                opts.Add(ContextNoOption);
            }

            // Returns the text of the pressed button; "Close" matches no case, so cancelling does
            // nothing further.
            var action = await DisplayActionSheet("Actions", ContextCancel, null, opts.ToArray());

            inContextMenu = false;
            if (!string.IsNullOrEmpty(action))
            {

                switch (action)
                {

                    case ContextReplay:

                        // The audio is found by the list item's CallId, and a null result is
                        // passed on so ReplayAudio can show "Audio not found".
                        string callId = selecteditem.CallId;
                        AudioID aid = client.ClientController.AudioHistoryPlayer.GetAudioByCallId(callId);

                        ReplayAudio(aid);
                        inContextMenu = false;

                        break;

                    case ContextRadioCheck:
                        RadioCheck(selecteditem);
                        break;

                    case ContextCallAlert:
                        CallAlert(selecteditem);
                        break;

                    case ContextUserLocation:
                        // TargetUser is set before the push so the map opens already focused on
                        // this subscriber.
                        LiveMapScreen mapTrackingScreen = new LiveMapScreen(client, LiveMapScreen.LiveMapApplicationMode.ShowingIndividualUserOnMap);

                        mapTrackingScreen.TargetUser = selecteditem.User;
                        PushAsync(mapTrackingScreen);

                        break;

                    default:
                        break;
                }

            }

            return;
        }



        /// <summary>
        /// Return the display text for the sender of an audio history event
        /// </summary>

        string GetUserDisplayFromAudioHistoryEvent(User menuUser, GWAudioHistoryEventV2 historyEvent, bool isReplayFromAnyone)
        {
            User user = historyEvent.user;
            string subscriberString = (!user.isGroup && !user.isClient && (user.isMototrboRadio || user.isMDC) ? "｟•｠ " : "") + (user.isBase ? "Base" : (user.IsUnknown ? "<Unknown>" : user.ToDisplayString()));

            int group = historyEvent.toGroup;

            bool isSame = false;
            // The sender is hidden (empty text) only when it is the menu's own user, when replay
            // is not from anyone, and when the menu user id is non-zero.
            if (!isReplayFromAnyone && menuUser.id != 0)
            {
                isSame = (user.id == menuUser.id);
            }

            bool isReceived = historyEvent.audio_dir == AUDIOEVENT_DIR.AUDIODIR_FROM || historyEvent.audio_dir == AUDIOEVENT_DIR.AUDIODIR_TO;

            String useraddr = "";
            if (historyEvent.audio_dir == AUDIOEVENT_DIR.AUDIODIR_INTERCOM)
            {
                useraddr = "Intercom";
            }
            else if (historyEvent.audio_dir == AUDIOEVENT_DIR.AUDIODIR_PROMISCUOUS)
            {
                useraddr = "Monitor";
            }
            else if (isReceived && user.IsUnknown)
            {
                useraddr = "∴ " + (group > 0 ? group.ToString() : "<Unknown>");
            }
            else
            {
                useraddr = isSame ? "" : subscriberString;
            }

            return useraddr;
        }



        /// <summary>
        /// Replay all the audio that we can for a particular audio item
        /// </summary>
        void ReplayAudio(AudioID aid)
        {
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (aid != null)
                        {
                            Instance.ClientController.AudioHistoryPlayer.Play(aid);
                        }
                        else
                        {
                            DisplayAlert(ContextReplay, "Audio not found", "Ok");
                        }

                    }
                    catch (Exception e)
                    {
                        // The exception is reported to App Center before the user sees a general
                        // error alert.
                        Crashes.TrackError(e);
                        DisplayAlert(ContextReplay, "An error occured while replaying audio", "Ok");
                    }
                });
            });
        }



        /// <summary>
        /// Dispatch a Radio Check request, update UI accordingly. Call from user
        /// from the Subscribers ContextMenu
        /// </summary>
        /// <param name="radioCheckItem"></param>

        void RadioCheck(SubscriberItemModel radioCheckItem)
        {
            User user = radioCheckItem.User;
            Task.Run(() =>
            {
                // do all this on a background thread

                Device.BeginInvokeOnMainThread(() =>
                {
                    radioCheckItem.IsCheckingRadio = true;
                });

                RadioCheckResult result = Instance.ClientController.Statuses.RemoteCheckRadio(user, TimeSpan.FromSeconds(10));

                Device.BeginInvokeOnMainThread(() =>
                {
                    radioCheckItem.IsCheckingRadio = false;

                    // Only the three listed results produce an alert; any other result just clears
                    // the checking flag.
                    switch (result)
                    {
                        case RadioCheckResult.Available:
                            DisplayAlert(user.ToDisplayString(), "Available", "OK");
                            break;

                        case RadioCheckResult.Unavailable:
                            DisplayAlert(user.ToDisplayString(), "Radio not found", "OK");
                            break;

                        case RadioCheckResult.Timeout:
                            DisplayAlert(user.ToDisplayString(), "Radio check timed out", "OK");
                            break;
                    }
                });

            });
        }

        /// <summary>
        /// Send a Call Alert, update UI accordingly. Call from user
        /// from the Subscribers ContextMenu
        /// </summary>
        /// <param name="callalertitem"></param>

        void CallAlert(SubscriberItemModel callalertitem)
        {
            try
            {
                User user = callalertitem.User;

                Instance.ClientController.Statuses.RemoteCallAlert(user);

                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(user.ToDisplayString(), "CallAlert sent", "OK");
                });
            }
            catch (Exception e)
            {
                if (e.Message == "The gateway connection isn't logged in.")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("", "The gateway connection isn't logged in.", "OK");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("", "Unable to send call alert due to an error.", "OK");
                    });
                    Crashes.TrackError(e);
                }
            }
        }


        /// <summary>
        /// Must be called on the main thread. The text colour is set both through the property and
        /// SetTextColor, and BorderWidth is always forced to 0.
        /// </summary>
        void SetColors(UIColor color)
        {
            btnPTT.TextColor = color.TextColor;
            btnPTT.SetTextColor(color.TextColor);

            btnPTT.BorderColor = color.BorderColor;
            btnPTT.BackgroundColor = color.MainColor;
            btnPTT.BorderWidth = 0;
        }

        /// <summary>
        /// CurrentValue is read once, so the scroll and the background task act on the same state
        /// even if the debounce changes again meanwhile.
        /// </summary>
        void debounce_OnChange()
        {
            bool state = Instance.debounce.CurrentValue;
            if (state)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lstViewSubscribers.ScrollToAsync(lstViewSubscribers.SelectedItem, ScrollToPosition.Center, true);
                });
            }

            // The transmit calls run on a worker thread, away from the UI.
            Task.Run(() =>
            {
                ClientCallManager calls = client.ClientController.Calls;

                if (state)
                {
                    SubscriberItemModel item = lstViewSubscribers.SelectedItem;
                    // With no selected subscriber the request is sent with an unknown-id user, so
                    // PTT still sends a request when nothing is selected.
                    User inUser = User.CreateUnknownId();
                    if (item != null)
                    {
                        inUser = item.User;
                    }
                    calls.RequestToTransmit(inUser);
                }
                else
                {
                    // Releasing PTT always stops transmitting, whatever was selected when it was
                    // pressed.
                    calls.StopTransmitting();
                }
            });
        }
    }
}
