/*
 * Lets the user enter or change a gateway's address, username and password, checks the input
 * against the shared gateway list, and proves the entry by opening a real connection before
 * reporting it to the parent page. Save runs GetValidationErrors, disables the controls and calls
 * ConnectToGateway, which resolves the address and starts TurboVUIClient.ConnectAsync.
 * ConnectCallback later runs on the main thread, reads the gateway name, disconnects, and then
 * either copies the edits into OriginalGateway and raises EditedItem or stamps a version and
 * raises AddItem before popping the page. GatewayEditMode picks which branch runs, and Edit mode
 * reads OriginalGateway directly, so both are expected to be set before the page is used. A stored
 * major version below 8 shows a warning and makes the connection manager override its major
 * version.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DrabeLio.Core.Client.Managers;
using ValneTia.Common.HelperObjects;
using ValneTia.Networking;
using ValneTia.XamarinFormsUI;
using Microsoft.AppCenter.Crashes;
using TurboVUi;
using TurboVUiAppController;
using Xamarin.Forms;

namespace TurboVUiForms
{
    /// <summary>
    /// The whole layout is built in code in the constructor, and every entry and label takes its
    /// value from the BindingContext, which the save and callback paths treat as a
    /// GatewayItemModel.
    /// </summary>
    public class EditGatewayPage : UIContentPage
    {
        #region enums

        /// <summary>
        /// Edit updates an existing gateway through OriginalGateway and EditedItem, while New hands
        /// a fresh model to AddItem; the mode also decides whether the second button removes or
        /// cancels.
        /// </summary>
        public enum EditMode
        {
            Edit,
            New
        }

        #endregion



        #region fields

        private HintTextField txtAddress;
        private HintTextField txtUsername;
        private HintTextField txtPassword;

        private Button btnSave;
        private Button btnDelete;

        /// <summary>
        /// This is the parent's collection itself, kept by reference, and only DoesEntryExist reads
        /// it to reject duplicates; the page never adds to or removes from it, leaving that to the
        /// event handlers.
        /// </summary>
        private ObservableCollection<GatewayItemModel> uiGateway;

        private ActivityIndicator activityInd;

        /// <summary>
        /// Shown when GetGatewayMajorVersion is below 8; its visibility is also one of the two
        /// conditions for the version override in ConnectToGateway.
        /// </summary>
        private StackLayout gwVersionOverrideWarningLayout;

        /// <summary>
        /// Backing field for the write-only GatewayEditMode; if the setter is never called it keeps
        /// the C# default, which is Edit because Edit is the first member.
        /// </summary>
        private EditMode editMode;

        #endregion

        #region events

        #region used to notify TVC's intended parent page of some event

        /// <summary>
        /// Raised only in Edit mode and only after the user confirms removal; the handler receives
        /// the page, not a model.
        /// </summary>
        public event Action<EditGatewayPage> DeleteItem;

        /// <summary>
        /// Carries the bound model with GatewayVersion already filled in from the live connection.
        /// </summary>
        public event Action<EditGatewayPage, GatewayItemModel> AddItem;

        /// <summary>
        /// Raised after OriginalGateway has been updated in place, so the handler can read the new
        /// values from it.
        /// </summary>
        public event Action<EditGatewayPage> EditedItem;


        #endregion
        #endregion

        #region construction

        public EditGatewayPage(ObservableCollection<GatewayItemModel> uiGateway)
        {
            this.uiGateway = uiGateway;

            btnSave = new Button()
            {
                Text = "Save",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromRgb(244,248,248),
                TextColor = Color.Black,
                BorderColor = Color.FromRgb(124,123,124),
                BorderWidth = 1
            };
            btnDelete = new Button()

            {
                Text = "Remove",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromRgb(255,248,248),
                TextColor = Color.Black,
                BorderColor = Color.FromRgb(124,123,124),
                BorderWidth = 1
            };
            activityInd = new ActivityIndicator()
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start
            };
#pragma warning disable RCS1046 // Asynchronous method name should end with 'Async'.
            btnSave.Clicked += btnSave_Clicked;

            // In Edit mode this asks for confirmation and raises DeleteItem on Yes; in New mode it
            // acts as Cancel. The page is popped in both modes, even when the user answers No, and
            // any exception is reported to Crashes rather than thrown.
            btnDelete.Clicked += async (sender, e) =>
            {
                try
                {
                    if (editMode == EditMode.Edit)
                    {
                        bool resp = await DisplayAlert("", "Remove this connection?", "Yes", "No");
                        if (resp)
                        {
                            if (DeleteItem != null)
                            {
                                DeleteItem(this);
                            }
                        }
                    }
                    else
                    {
                        // adding gateway, so just close it for cancel.
                    }

                    PopAsync();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            };
#pragma warning restore RCS1046 // Asynchronous method name should end with 'Async'.

            // Three equal columns: Save on the left, the activity indicator in the middle, and
            // Remove or Cancel on the right.
            Grid gridButtons = new Grid()
            {

                ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                    },

                RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                    },

                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            gridButtons.Children.Add(btnSave, 0, 0);
            gridButtons.Children.Add(btnDelete, 2, 0);
            gridButtons.Children.Add(activityInd, 1, 0);

            // The spinner stays hidden until a save starts a connection attempt.
            activityInd.IsVisible = false;
            activityInd.IsRunning = false;

            txtAddress = new HintTextField()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HintText = "IP Address or DNS Name"
            };
            // Entry.Text binds two-way by default, so typing writes straight into the model's
            // Address, Username and Password, and ConnectToGateway reads those values from the
            // model.
            txtAddress.SetBinding(Entry.TextProperty, new Binding("Address"));

            txtUsername = new HintTextField()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HintText = "Username"
            };
            txtUsername.SetBinding(Entry.TextProperty, new Binding("Username"));

            txtPassword = new HintTextField()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HintText = "Password"
            };
            txtPassword.SetBinding(Entry.TextProperty, new Binding("Password"));

            StackLayout generalItemsLayout = new StackLayout { Orientation = StackOrientation.Vertical
                , HorizontalOptions = LayoutOptions.FillAndExpand
                , VerticalOptions = LayoutOptions.FillAndExpand
            }
            ;
            generalItemsLayout.Children.Add(txtAddress);
            generalItemsLayout.Children.Add(txtUsername);
            generalItemsLayout.Children.Add(txtPassword);

            // This is the same layout instance, so everything below is appended after the three
            // entries.
            StackLayout stack = generalItemsLayout;

            Color subtextColor = Color.FromRgb(0.5, 0.5, 0.5);

            // Each header hides itself while its bound string is null or empty, so a new gateway
            // with no Alias yet shows no "Gateway Name" header.
            Label gatewayAliasLabel = CreateHeaderLabel("Gateway Name", "Alias");
            Label gatewayVersionLabel = CreateHeaderLabel("Gateway Version", "GatewayVersion");
            Label radioVersionLabel = CreateHeaderLabel("Radio Version", "RadioVersion");

            Label lastConnectedLabel = new Label() { Text = "Last Connected", TextColor = Color.Black };
            // Hidden while LastConnected equals DateTime.MinValue; the converter throws for any
            // value that is not a DateTime.
            lastConnectedLabel.SetBinding(IsVisibleProperty, new Binding("LastConnected", BindingMode.OneWay,
                                new UndefinedDateTimeToBooleanConverter()));
            lastConnectedLabel.Font = Font.SystemFontOfSize(NamedSize.Large);

            Label lastConnectedDateTime = new Label();
            // The format gives month/day/year without leading zeros, followed by a 12-hour time
            // and an AM/PM marker.
            lastConnectedDateTime.SetBinding(Label.TextProperty,
                new Binding("LastConnected", stringFormat: "{0:M/d/yyyy h:mm tt} "));
            lastConnectedDateTime.SetBinding(IsVisibleProperty, new Binding("LastConnected", BindingMode.OneWay,
                                new UndefinedDateTimeToBooleanConverter()));
            lastConnectedDateTime.TextColor = subtextColor;

            // Uses the same 20-unit left indent as the subtext labels, so the date sits under its
            // header.
            StackLayout gwVersionLayout = new StackLayout()
            {
                Padding = new Thickness(20, 0, 0, 0),
                Children =
                {
                    lastConnectedDateTime,
                    lastConnectedDateTime,
                }
            };

            // Starts hidden; OnAppearing and the legacy-accept path in ConnectCallback are what
            // make it visible.
            gwVersionOverrideWarningLayout = new StackLayout()
            {
                BackgroundColor = Color.FromRgb(255,190,190),
                Children =
                {
                    new Label
                    {
                        TextColor = Color.Black,
                        FontSize = 18,
                        Text = "WARNING:  Gateways prior to Version 8 may not be supported in future releases. Contact your 2-way radio dealer to upgrade your RadioPro IP Gateway."
                    }
                },
                IsVisible = false
            };

            // whitespace -above, below and between sections.
            CreateWhiteSpace(stack, 20);
            // The resulting order is the entries, a gap, the buttons, a gap, the warning, and then
            // the header and value pairs.
            stack.Children.Add(gridButtons);
            CreateWhiteSpace(stack, 20);

            stack.Children.Add(gwVersionOverrideWarningLayout);
            stack.Children.Add(gatewayAliasLabel);
            stack.Children.Add(CreateSubtextLabel("Alias", subtextColor));
            stack.Children.Add(gatewayVersionLabel);
            stack.Children.Add(CreateSubtextLabel("GatewayVersion", subtextColor));
            stack.Children.Add(radioVersionLabel);

            stack.Children.Add(CreateSubtextLabel("RadioVersion", subtextColor));

            stack.Children.Add(lastConnectedLabel);
            stack.Children.Add(gwVersionLayout);
            stack.Padding = new Thickness(10, 10);
            stack.Spacing = 5;

            Content = new KeyboardContent(stack);
        }

        #endregion
        /// <summary>
        /// Appends a transparent BoxView whose requested and minimum heights both equal height, so
        /// the gap keeps its size.
        /// </summary>
        private void CreateWhiteSpace(StackLayout layout, int height)
        {
            BoxView whitespace = new BoxView()
            {
                HeightRequest = height,
                MinimumHeightRequest = height,
                BackgroundColor = Color.Transparent

            };
            layout.Children.Add(whitespace);
        }

        /// <summary>
        /// Binds a label to the given path on the BindingContext and wraps it in a layout padded 20
        /// units on the left, so the value sits indented under its header.
        /// </summary>
        private StackLayout CreateSubtextLabel(string binding, Color textColor)
        {
            Label subtextLabel = new Label();
            subtextLabel.SetBinding(Label.TextProperty, binding);
            subtextLabel.TextColor = textColor;
            StackLayout layout = new StackLayout()
            {
                Padding = new Thickness(20, 0, 0, 0),
                Children =
                {
                    subtextLabel
                }
            };
            return layout;
        }

        /// <summary>
        /// The header text is fixed, and only its visibility follows the bound property, through
        /// NonNullStringToBooleanConverter.
        /// </summary>
        private Label CreateHeaderLabel(string text, string binding)
        {
            Label label = new Label()
            {
                Text = text,
                Font = Font.SystemFontOfSize(NamedSize.Large),
                TextColor = Color.Black
            };
            label.SetBinding(IsVisibleProperty, new Binding(binding, BindingMode.OneWay,
                                new NonNullStringToBooleanConverter()));
            return label;
        }
        /// <summary>
        /// Disabling both buttons and all three entries during a connection attempt stops a second
        /// Save or an edit to the model mid-attempt. Only the failure paths turn them back on; on
        /// success the page is popped instead.
        /// </summary>
        private void setControlState(bool curstate)
        {
            btnSave.IsEnabled = curstate;
            btnDelete.IsEnabled = curstate;

            txtAddress.IsEnabled = curstate;
            txtUsername.IsEnabled = curstate;
            txtPassword.IsEnabled = curstate;
        }

        /// <summary>
        /// Empty override, so disposing the page releases nothing here.
        /// </summary>
        public override void Dispose() { }

        /// <summary>
        /// on set updates UI to correct mode.
        /// </summary>
        /// <value>The edit.</value>
        public EditMode GatewayEditMode
        {
            // Write-only property: besides the title, it relabels and restyles the second button
            // to Remove for Edit and Cancel for New, so it must be set after construction for the
            // button text to match the mode.
            set
            {
                editMode = value;
                if (editMode == EditMode.Edit)
                {
                    Title = "Edit Connection";
                    btnDelete.Text = "Remove";
                    btnDelete.TextColor = Color.Black;
                    btnDelete.BackgroundColor = Color.FromRgb(255,248,248);
                    btnDelete.BorderColor = Color.FromRgb(255,123,124);
                    btnDelete.BorderWidth = 1;

                }
                else if (editMode == EditMode.New)
                {
                    Title = "New Connection";
                    btnDelete.Text = "Cancel";
                    btnDelete.TextColor = Color.Black;
                    btnDelete.BackgroundColor = Color.FromRgb(244,248,248);
                    btnDelete.BorderColor = Color.FromRgb(124,123,124);
                    btnDelete.BorderWidth = 1;
                }
            }
        }

        /// <summary>
        /// Saves original gateway so it can be updated on tunnel establishment.
        /// </summary>
        /// <value>The original gateway.</value>
        public GatewayItemModel OriginalGateway { get; set; }

        /// <summary>
        /// Displays the alert on ui.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="cancel">Cancel.</param>
        private void DisplayAlertOnUI(string title, string msg, string accept, string cancel)
        {
            // Posts a single-button alert to the main thread, using cancel as that button's text.
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(title, msg, cancel);
            });
        }

        #region btn tap events
        /// <summary>
        /// On a validation message the page only shows it. Otherwise it disables the controls,
        /// shows the spinner and calls ConnectToGateway. A non-null return means the attempt failed
        /// before connecting, so the controls are restored here; a null return leaves the cleanup
        /// to ConnectCallback.
        /// </summary>
        private void btnSave_Clicked(object sender, EventArgs e)
        {
            string errMessage = GetValidationErrors();
            if (!string.IsNullOrWhiteSpace(errMessage))
            {
                DisplayAlert("", errMessage, "OK");
            }
            else
            {
                setControlState(false);
                GatewayItemModel model = BindingContext as GatewayItemModel;

                activityInd.IsVisible = true;
                activityInd.IsRunning = true;

                string failMessage = ConnectToGateway(model);
                if (failMessage != null)
                {
                    setControlState(true);

                    activityInd.IsVisible = false;
                    activityInd.IsRunning = false;
                    DisplayAlert("", failMessage, "OK");
                }
            }
        }


        #endregion

        #region Connection related
        /// <summary>
        /// Returns a message only when a DNS-looking address cannot be resolved; in every other
        /// case it starts ConnectAsync and returns null, with the outcome arriving later in
        /// ConnectCallback.
        /// </summary>
        private string ConnectToGateway(GatewayItemModel model)
        {
            string address = IPAddressHelper.AddressPart(model.Address.Trim());
            // When the address has no port, the default port is used.
            int port = IPAddressHelper.PortPart(model.Address.Trim(), TurboVUIClient.DefaultPort);
            // try to extract dns from address.
            if (IPDNSHelper.CanParseToIp(address) == false
                && IPDNSHelper.CanParseToDNS(address))
            {
                // Runs only for text that parses as a DNS name but not as an IP; a null lookup
                // stops the save here, and the message quotes the trimmed address the user typed.
                if (TurboVUIClient.Instance.DeviceNativeCall.GetIPFromDNS(address) == null)
                {
                    return "Gateway DNS name not found:" + model.Address.Trim();
                }
            }

            // Allow connection to version 7 and if this matches, then ask to accept as v7 gateway

            try
            {
                // Any exception inside this try block, including this cast, is caught, and the
                // connect call below still runs.
                var conMgr = ((ClientConnectionManager)TurboVUIClient.Instance.ClientController.Connection);
                int gwVersion = GetGatewayMajorVersion();
                // The override needs both a stored major version below 8 and a visible warning,
                // which happens after OnAppearing for such a gateway or after the user accepts the
                // legacy prompt.
                if (gwVersion < 8 && gwVersionOverrideWarningLayout.IsVisible)
                {
                    bool acceptedLegacyGateways = TurboVUIClient.Instance.ClientPreferences.LegacyGatewayConnectionAccepted;
                    if (!acceptedLegacyGateways)
                    {
                        // The first legacy connection is recorded for good: preferences are
                        // rebuilt from the current values with the final argument set to true,
                        // written back with the gateway list unchanged, and the in-memory
                        // preference is set too, so this block is skipped next time.
                        acceptedLegacyGateways = true;
                        TurboVUIClient instance = TurboVUIClient.Instance;
                        ClientData curClientData = instance.ReadClientData();
                        UserPreferencesData newUserPrefs = new UserPreferencesData
                        (curClientData.UserPreferences.VibrateOnRxCall,
                         curClientData.UserPreferences.VibrateOnRxText,
                         curClientData.UserPreferences.CloseConnectionOnAppEnterBackground,
                         curClientData.UserPreferences.UseNoiseReductionforVoice,
                         curClientData.UserPreferences.UseMicAutomaticGainControl,
                         curClientData.UserPreferences.UseAutomaticGainControl,
                         curClientData.UserPreferences.UseBluetoothPtt,
                         curClientData.UserPreferences.BluetoothPttUuid,
                         curClientData.UserPreferences.BluetoothPttProfileUuid,
                         curClientData.UserPreferences.BluetoothConnectAsServer,
                         curClientData.UserPreferences.BluetoothVendorSpecificHeadset,
                         curClientData.UserPreferences.UseBluetoothBLE,
                         curClientData.UserPreferences.BluetoothBLEServiceUuid,
                         curClientData.UserPreferences.BluetoothBLEDeviceName,
                         curClientData.UserPreferences.RecordGainmB,
                         curClientData.UserPreferences.PlaybackGainmB,
                         curClientData.UserPreferences.DefaultToSpeaker,
                         curClientData.UserPreferences.AllowBluetoothHandsfree,
                         curClientData.UserPreferences.AllowHighQualityBluetooth,
                         curClientData.UserPreferences.UseDataCompression,
                         curClientData.UserPreferences.UseVolumeButtonForPtt,
                         curClientData.UserPreferences.UseBluetoothForAudio,
                         curClientData.UserPreferences.MaintainRadioConnectionOnAppClose,
                         curClientData.UserPreferences.BluetoothAudioConnect_UserHasBeenAsked,
                         curClientData.UserPreferences.InterruptPhoneConversations,
                         curClientData.UserPreferences.HardwarePttButtonId,
                         acceptedLegacyGateways
                        );
                        ClientData newClientData = new ClientData(curClientData.Gateways, newUserPrefs);
                        instance.WriteClientData(newClientData);
                        TurboVUIClient.Instance.ClientPreferences.LegacyGatewayConnectionAccepted = true;
                    }

                    // Tells the connection manager to use the gateway's stored major version,
                    // gwVersion, in place of the client's own.
                    conMgr.ClientMajorVersionOverride = true;
                    conMgr.ClientMajorVersionOverrideValue = gwVersion;
                }
                else
                {
                    // Clearing the flag stops an override from an earlier legacy save on this
                    // manager from carrying into this connection.
                    conMgr.ClientMajorVersionOverride = false;
                }
            }
            catch (Exception)
            {

            }
            // The timeout is three seconds, and the page's ConnectCallback receives the success
            // flag and any exception once the attempt finishes.
            TurboVUIClient.Instance.ConnectAsync(address, port,
                                                 model.Username, model.Password,
                                                 TimeSpan.FromSeconds(3), 2, ConnectCallback);
            return null;
        }

        /// <summary>
        /// Recomputed every time the page appears; for a new gateway GetGatewayMajorVersion returns
        /// 8, so the warning stays hidden.
        /// </summary>
        protected override void OnAppearing()
        {
            gwVersionOverrideWarningLayout.IsVisible = GetGatewayMajorVersion() < 8;

            base.OnAppearing();
        }

        /// <summary>
        /// Falls back to 8 when OriginalGateway is null, so a new gateway never shows the warning
        /// or triggers the override.
        /// </summary>
        private int GetGatewayMajorVersion()
        {
            // because this is a DrabeLio object, adding a ubiquitous GatewayVersion
            // property was not ideal.   This is for an oddball, edge case too, so
            // this seemed a lot less effort than Impl
            if (OriginalGateway != null)
            {
                return GatewayItemModel.GetGatewayMajorVersionFromString(OriginalGateway.GatewayVersion);
            }
            return 8;  // assume edit for a new gateway, so assume the latest version.
        }

        /// <summary>
        /// The result is marshalled to the main thread because the handler touches controls and
        /// raises events. Success reads the gateway name, disconnects, reports the result to the
        /// parent and pops the page. Failure disconnects and either offers the legacy prompt or
        /// shows the error.
        /// </summary>
        private void ConnectCallback(bool succ, Exception ex)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (succ)
                    {
                        // The alias is read from the live session before Disconnect is called
                        // below.
                        GatewayItemModel model = BindingContext as GatewayItemModel;
                        // get alias friendly name from connection.
                        model.Alias = TurboVUIClient.Instance.ClientController.Session.GatewayName;

                        // then, disconnect
                        TurboVUIClient.Instance.Disconnect();
                        // In Edit mode five fields are copied onto OriginalGateway. GatewayVersion
                        // comes from the model as it stands and is not refreshed from the
                        // connection, unlike the New branch.
                        if (editMode == EditMode.Edit)
                        {
                            // Update Original or parent items because ControlLayout is basically const bound.
                            OriginalGateway.Address = model.Address;
                            OriginalGateway.Username = model.Username;
                            OriginalGateway.Password = model.Password;
                            OriginalGateway.Alias = model.Alias;
                            OriginalGateway.GatewayVersion = model.GatewayVersion;

                            if (EditedItem != null)
                                EditedItem(this);
                        }
                        else if (editMode == EditMode.New)
                        {
                            if (AddItem != null)
                            {
                                // Builds a dotted string; for example, major 8, minor 2 and build
                                // 15 give "8.2.15". This runs only when AddItem has a subscriber.
                                FirmwareVersion version = TurboVUIClient.Instance.ClientController.Connection.GatewayVersion;
                                model.GatewayVersion = version.major.ToString() + "." + version.minor.ToString() + "." + version.build.ToString();
                                AddItem(this, model);
                            }
                        }


                        // Both modes close the page once a connection has succeeded.
                        PopAsync();
                    }
                    else
                    {
                        // The version is read before disconnecting so the legacy prompt can quote
                        // it.
                        string gwVersion = TurboVUIClient.Instance.ClientController.Session.GatewayVersion.ToString();
                        TurboVUIClient.Instance.Disconnect();
                        // Only this exact message leads to the legacy prompt; any other failure
                        // falls through to the generic alert.
                        if (ex.Message == "Version 7 Incorrect username or password")
                        {
                            // On ACCEPT, the stored version becomes "7" and the warning is shown,
                            // so the next Save meets both conditions in ConnectToGateway. Either
                            // way the controls are re-enabled, and the user must press Save again
                            // to retry.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                string title = "Legacy Gateway Connection";
                                string message = "WARNING: Your Gateway is version " + gwVersion + ". Gateways prior to version 8 may not be supported in future releases. Contact your 2-way radio dealer to upgrade your RadioPro IP Gateway.";
                                if (await DisplayAlert(title, message, "ACCEPT", "CANCEL"))
                                {
                                    try
                                    {
                                        // GetGatewayMajorVersion parses this value. For a new
                                        // gateway OriginalGateway is null, so the assignment
                                        // throws, the catch swallows it, and the warning stays
                                        // hidden.
                                        OriginalGateway.GatewayVersion = "7";
                                        gwVersionOverrideWarningLayout.IsVisible = true;
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                setControlState(true);
                                activityInd.IsVisible = false;
                                activityInd.IsRunning = false;
                            });
                        }
                        else
                        {
                            // The three-argument call resolves to the three-argument overload,
                            // giving a single "OK" button.
                            DisplayAlertOnUI("", ex.Message, "OK");
                            // enable controls/ done
                            setControlState(true);
                            activityInd.IsVisible = false;
                            activityInd.IsRunning = false;
                        }
                    }
                }
                catch (Exception ep)
                {
                    // Errors raised in the callback are reported to App Center Crashes instead of
                    // reaching the caller.
                    Crashes.TrackError(ep);
                }
            });
        }
        #endregion

        #region Validation Methods
        /// <summary>
        /// Displaies the alert on UI.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="msg">Message.</param>
        /// <param name="cancel">Cancel.</param>
        private void DisplayAlertOnUI(string title, string msg, string cancel)
        {
            // Posts the alert to the main thread so this overload is usable from any thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(title, msg, cancel);
            });
        }


        /// <summary>
        /// Gets the validation errors and creates an error message.
        /// </summary>
        /// <returns>The validation errors.</returns>
        private string GetValidationErrors()
        {
            // check if blank, 
            if (string.IsNullOrEmpty(txtUsername.Text))
            {
                return "Missing username.";
            }

            // check if input string is legal.  no need for gateway name check.
            if (string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                return "Missing password.";
            }

            if (string.IsNullOrEmpty(txtAddress.Text))
            {
                return "Missing gateway ip address.";
            }
            string address = txtAddress.Text;

            bool isIPAddress = IPDNSHelper.CanParseToIp(address);

            bool isDNSName = IPDNSHelper.CanParseToDNS(address);

            // An address that is neither an IP nor a DNS name is rejected before the duplicate
            // check, so DoesEntryExist only sees well-formed text.
            if (isIPAddress == false && isDNSName == false)
            {
                return "Bad gateway address.";
            }

            // The duplicate check comes last because it normalizes the address and needs
            // OriginalGateway in Edit mode.
            if (DoesEntryExist() == true)
            {
                return "Gateway with this IP or name has already been added.";
            }

            return "";
        }


        /// <summary>
        /// Determines if this gateway already exists in the listing.
        /// </summary>
        /// <returns><c>true</c>, if entry exists was doesed, <c>false</c> otherwise.</returns>
        private bool DoesEntryExist()
        {
            string address = txtAddress.Text.Trim();

            // see if address is valid
            if (IPDNSHelper.CanParseToIp(address))
            {
                var builder = new DrabeLio.Core.ApplicationModels.Objects.DrabeLioEndpoint.Builder(address);
                // add port if missing. expected for both services
                address = IPAddressHelper.CombineAddressAndPort(builder.Endpoint.Address, builder.Endpoint.Port);
            }
            else if (IPDNSHelper.CanParseToDNS(address))
            {
                address = IPDNSHelper.GetDNSAndPort(address);
            }

            // try to edit original gateway to new name. match previous logic
            if (editMode == EditMode.Edit)
            {

                // this case is for editing or updating an existing gateway. 
                string originalAddress = OriginalGateway.Address;

                // Editing other fields of a gateway leaves its normalized address equal to the
                // original, and that must not count as a clash with itself.
                if (address == originalAddress)
                {
                    // then we are just editing some other property, so pass method.
                    return false;
                }
            }

            // we are either a new gateway, or oldered address does not match.
            return uiGateway.Any(s => s.Address.Equals(address));
        }

        #endregion
        #region Converters
        /// <summary>
        /// Null or an empty ToString result gives false, and anything else gives true; it only
        /// converts one way.
        /// </summary>
        private class NonNullStringToBooleanConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null)
                {
                    return false;
                }
                string s = value?.ToString() ?? "";
                return !string.IsNullOrEmpty(s);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException("cannot convert back");
            }
        }

        /// <summary>
        /// DateTime.MinValue stands for "never" and gives false. Any non-DateTime value throws, so
        /// LastConnected is expected to be a DateTime.
        /// </summary>
        private class UndefinedDateTimeToBooleanConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is DateTime)
                {
                    return (DateTime)value != DateTime.MinValue;
                }

                throw new NotImplementedException("can convert only DateTime");
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException("cannot convert back");
            }
        }
        #endregion
    }
    /// <summary>
    /// A ViewCell whose constructor creates a new ListViewItemView and makes it the cell's View.
    /// </summary>
    public class GatewayItemView : ViewCell
    {
        #region construction
        public GatewayItemView()
        {

            var view = new ListViewItemView();
            View = view;
        }
        #endregion
    }
}
