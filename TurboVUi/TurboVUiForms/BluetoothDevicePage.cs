using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ValneTia.Bluetooth;
using TurboVUiAppController;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace TurboVUiForms
{
    /// <summary>
    /// This screen represents a Bluetooth device.
    /// It will show information about the device and, if the PTT has been recognized
    /// this device can be selected to be the one used for PTT.
    /// </summary>
    internal class BluetoothDevicePage : UIContentPage
    {
        // a reference to the current Bluetooth Device
        private IBluetoothDevice bluetoothDevice;

        // A button to access the Bluetooth Settings on the phone
        private Button btnBluetoothSettings;

        // labels to show the connection status of the device
        private Label lblBonded;
        private Label lblConnected;
        private Label lblPTTConnected;

        // A switch to set this device to be used for PTT
        private Switch chkUseThisDevice;

        // label for explanations on using this device
        private Label lblInstructions;

        // boxview showing the separation of the page
        private BoxView bar1;

        // These are two flags that are set AFTER a "pttDown" and "pttUp" message have been detected.
        // The user can then set up this device as the PTT device.
        private bool _foundPttUp = false;
        private bool _foundPttDown = false;

        // These are items for recording last known and verified PTT status information.
        // Once a Ptt-Up and Ptt-Down have been recorded, the verified flags will be set true.
        //      The 'last' flags are set when a specific PTT event is detected.
        //      The 'verified' flags are set when a specific PTT flags occurs.
        private bool lastBTMessageVendorSpecificHeadsetEvent;
        private string lastPttProfileUuid = "";
        private bool lastPttRfCommIsServer;
        private string lastBluetoothBLEServiceUuid = "";
        private string lastBluetoothBLEDeviceName = "";
        private bool lastUseBluetoothBLE;

        private bool verifiedPttIsVendorSpecificHeadsetEvent;
        private string verifiedPttProfileUuid = "";
        private bool verifiedPttRfCommIsServer;
        private bool verifiedUseBluetoothBLE;
        private string verifiedBluetoothBLEServiceUuid = "";
        private string verifiedBluetoothBLEDeviceName = "";

        // a list of labels that display debugging information.
        private List<Label> labelList = new List<Label>();


        /// <summary>
        /// 
        /// </summary>
        /// <param name="btDevice">the device being sent</param>
        public BluetoothDevicePage(IBluetoothDevice btDevice)
        {
            // ensure that the active device is used if it is still selected
            if (TurboVUIClient.Instance.BluetoothManager.ActiveDevice != null
                    && btDevice != null
                    && btDevice.Address == TurboVUIClient.Instance.BluetoothManager.ActiveDevice.Address)
            {
                // The manager's active device instance is preferred over the one passed in, so
                // that its PTT state and events are the ones this page shows and records.
                bluetoothDevice = TurboVUIClient.Instance.BluetoothManager.ActiveDevice;
            }

            // if that fails, use the device sent from BluetoothSettingsPage
            if (bluetoothDevice == null) bluetoothDevice = btDevice;

            // analytics
            Dictionary<string, string> propertyList = new Dictionary<string, string>();
            if (bluetoothDevice != null)
            {
                if (bluetoothDevice.PttProcessor != null)
                {
                    // Turning on event recording lets the processor build its command debug
                    // history, which OnDisappearing appends to the manager's history.
                    bluetoothDevice.PttProcessor.RecordPttEvents = true;
                }

                String classList = "";
                if (bluetoothDevice.ServiceClassList != null)
                {
                    foreach (String s in bluetoothDevice.ServiceClassList)
                    {
                        // The names are joined with commas and no trailing separator, e.g.
                        // "A,B,C". An empty or null list gives an empty string.
                        if (classList != "") classList += ",";
                        classList += BluetoothServiceProtocol.getNameFromUuid(s);
                    }
                }
                propertyList.Add("Name", bluetoothDevice.Name);
                // Only the first 8 characters of the address are reported, e.g.
                // "AA:BB:CC:DD:EE:FF" gives "AA:BB:CC", the first three bytes. An address shorter
                // than 8 characters throws here.
                propertyList.Add("MAC_First_3_Bytes", bluetoothDevice.Address.Substring(0, 8));
                propertyList.Add("ServiceClassList", classList);
            }
            Analytics.TrackEvent("Bluetooth Device Page", propertyList);

            // set the Bluetooth settings command button
            btnBluetoothSettings = new Button()
            {
                Text = "Bluetooth Settings",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromRgb(0xf4, 0xf8, 0xf8),
                TextColor = Color.Black,
                BorderColor = Color.FromRgb(124, 123, 124),
                BorderWidth = 1
            };

            btnBluetoothSettings.Clicked += btnBluetoothSettings_Clicked;

            // Top Row Grid 
            // To display the buttons, we will use a grid with 3 columns in one row
            // in the first column is the Bluetooth settings button.
            // the other columns are empty
            Grid grid = new Grid()
            {
                ColumnDefinitions =
                    {
                        // column 0
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
                        // column 1
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
                        // column 2
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)}
                    },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                },
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Label Layout & Check Box
            StackLayout layout = new StackLayout
            { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            // This create a check box with text
            chkUseThisDevice = CreateCheckBox(layout, "Use this device", "UseThisDeviceForBluetooth");

            // Below the check box, add a line and some information
            bar1 = new BoxView
            {
                HeightRequest = 2,
                MinimumHeightRequest = 2,
                BackgroundColor = Color.FromRgb(0.5, 0.5, 0.5)
            };
            layout.Children.Add(bar1);

            lblInstructions = new Label()
            {
                Text = "Instructions:\n • Pair your bluetooth device.\n • Press the PTT button.\n • Select \"Use This Device\"",
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromRgb(0.5, 0.5, 0.5),
                FontAttributes = FontAttributes.Italic
            };
            // This and the later uses of bluetoothDevice assume it is not null, although the
            // analytics block above checks for null.
            if(bluetoothDevice.IsBle == true)
            {
                lblInstructions.Text = "Instructions:\n • Press the PTT button.\n • Select \"Use This Device\"";
            }

            layout.Children.Add(lblInstructions);

            // Below an insturction, add a line.
            BoxView bar2 = new BoxView
            {
                HeightRequest = 2,
                MinimumHeightRequest = 2,
                BackgroundColor = Color.FromRgb(0.5, 0.5, 0.5)
            };
            layout.Children.Add(bar2);


            // Initialize the 'Use This Device' checkbox
            // -- The selection of this device will trigger the recognition of the device as the current PTT
            // -- Until the PTT has been recognized, the check box will not be enabled
            // -- When this device is the PTT device, the box shoudl be checked.
            if (TurboVUIClient.Instance.ClientPreferences.UseBluetoothPtt == true
                    && TurboVUIClient.Instance.ClientPreferences.BluetoothPttUuid == bluetoothDevice.Address)
            {
                // the UUID in this devart is the UUID used as the PTT
                chkUseThisDevice.IsEnabled = true;
                // The switch is toggled before its Toggled handler is attached, so restoring the
                // saved state here does not write the preferences again.
                chkUseThisDevice.IsToggled = true;
                lblInstructions.IsVisible = false;
                bar1.IsVisible = false;

                // The saved PTT settings become the verified values. Without this, toggling the
                // switch off and on again before any new press would save empty profile and BLE
                // settings.
                verifiedPttIsVendorSpecificHeadsetEvent = TurboVUIClient.Instance.ClientPreferences.BluetoothVendorSpecificHeadset;
                verifiedPttProfileUuid = TurboVUIClient.Instance.ClientPreferences.BluetoothPttProfileUuid;
                verifiedPttRfCommIsServer = TurboVUIClient.Instance.ClientPreferences.BluetoothConnectAsServer;
                verifiedUseBluetoothBLE = TurboVUIClient.Instance.ClientPreferences.UseBluetoothBLE;
                verifiedBluetoothBLEServiceUuid = TurboVUIClient.Instance.ClientPreferences.BluetoothBLEServiceUuid;
                verifiedBluetoothBLEDeviceName = TurboVUIClient.Instance.ClientPreferences.BluetoothBLEDeviceName;
            }
            else
            {
                chkUseThisDevice.IsEnabled = false;
                chkUseThisDevice.IsToggled = false;
                lblInstructions.IsVisible = true;
                bar1.IsVisible = true;

                // Verified settings start empty until a full PTT press (down and up) is seen on
                // this page.
                verifiedPttIsVendorSpecificHeadsetEvent = false;
                verifiedPttProfileUuid = "";
                verifiedPttRfCommIsServer = false;
                verifiedUseBluetoothBLE = false;
                verifiedBluetoothBLEServiceUuid = "";
                verifiedBluetoothBLEDeviceName = "";
            }

            // When this check box is changed, the PTT device selection will be triggered.
            chkUseThisDevice.Toggled += chkUseThisDeviceToggled;

            // enable if a PTT device classic protocol is recognized.
            bool canBePTT = true;

            // The page title is the device's name
            Title = bluetoothDevice.Name;

            // show the device address
            AddInfo(layout, "Device Address", bluetoothDevice.Address);

            // show if it is LE or classic device. If neither the device is an unknown BLE device
            if (bluetoothDevice.IsClassicDeviceType == true & bluetoothDevice.IsLowEnergyDeviceType == true)
            {
                AddInfo(layout, "Device Type", "Low Energy & Classic");
            }
            else if (bluetoothDevice.IsClassicDeviceType == true & bluetoothDevice.IsLowEnergyDeviceType == false)
            {
                AddInfo(layout, "Device Type", "Classic");
            }
            else if (bluetoothDevice.IsClassicDeviceType == false & bluetoothDevice.IsLowEnergyDeviceType == true)
            {
                AddInfo(layout, "Device Type", "Low Energy");
            }
            else if (bluetoothDevice.IsBle == true)
            {
                AddInfo(layout, "Device Type", "Bluetooth Low Energy");
                // A BLE device that reports neither classic nor low energy type hides the feature
                // list. Its PTT can still be recognized through its BLE connection.
                canBePTT = false;
            }
            else
            {
                AddInfo(layout, "Device Type", "Unknown");
                canBePTT = false;
            }

            // show supported features.
            List<String> services = new List<String>();
            // Like the analytics block above, a null ServiceClassList lists no features.
            foreach (String s in bluetoothDevice.ServiceClassList ?? new List<String>())
            {
                services.Add(GetNameFromServiceUuid(s));
            }
            if (canBePTT == true)
            {
                AddInfoMultiple(layout, "Supported Features", services);
            }

            // show bond and connection status and whether the device has been detected as a PTT.
            AddConnectionStatus(layout);

            // update the current connection status
            DisplayConnectionInfo();

            // if the device is a LE Device or paired & connected classic, the test can be started
            if (bluetoothDevice.IsBle == true || (bluetoothDevice.IsBonded == true && bluetoothDevice.IsConnected == true))
            {
                // The connection test is only started for a BLE device, or for a classic device
                // that is both paired and connected. DeviceConnected starts it later for a classic
                // device that connects while the page is open.
                bluetoothDevice.StartConnectionTest();
            }

            // Arrange the buttons in the top row.
            grid.Children.Add(btnBluetoothSettings, 0, 0);

            // Display the top row with the Bluetooth settings button and the rest
            layout.Children.Add(grid);

            // Padding and spacing of the layout
            layout.Padding = new Thickness(10, 10);
            layout.Spacing = 5;

            // The layout always needs to be in a context when moving between forms
            // In this case, the KeyboardContext just moves the contents above the keyboard.
            Content = new KeyboardContent(layout);

            // Layout for debugging labels.
            _foundPttUp = false;
            _foundPttDown = false;

            // Ten message labels make a scrolling log. popMessage shifts text down by one, so only
            // the last ten messages are kept.
            for (int i = 0; i < 10; i++)
            {
                Label label = new Label
                {
                    TextColor = Color.Black
                };
                labelList.Add(label);
                layout.Children.Add(label);
            }

            // for a LE device, record the device name and hide the pairing status
            if (bluetoothDevice.IsBle == true)
            {
                // A BLE device is marked as BLE before any connection event arrives, so a PTT
                // press seen before DeviceBleConnected still yields a BLE setting with the device
                // name. The service UUID stays empty until that event.
                lastUseBluetoothBLE = true;
                lastBluetoothBLEDeviceName = bluetoothDevice.Name;
                lblBonded.IsVisible = false;
            }

        }

        /// <summary>
        /// This method is called when the 'use this device' check box is changed.
        /// 
        /// If it is selected, then this device will be turned on and used for PTT.
        /// If it is de-selected, then this device will no longer be used for PTT.
        /// </summary>
        /// <param name="sender">The checkbox</param>
        /// <param name="e">selected or not</param>
        public void chkUseThisDeviceToggled(object sender, ToggledEventArgs e)
        {

            TurboVUIClient api = TurboVUIClient.Instance;

            bool selectThisDevice;
            string btUUIDToSet;
            string btPttProfileUuidSet;
            string btBLEDeviceNameSet;
            bool btPttRfCommIsServerSet;
            bool tempEvSpecSet;
            bool btUseBLESet;
            string btBLEUuidSet;

            // The switch's own state is read rather than e.Value, so a tap on the label and a tap
            // on the switch follow the same path.
            if (chkUseThisDevice.IsToggled == true)
            {
                selectThisDevice = true;
                // Selecting saves only the verified values, which come from a full down-and-up
                // press or from the preferences already saved for this device, never the last
                // values from an unfinished press.
                tempEvSpecSet = verifiedPttIsVendorSpecificHeadsetEvent;
                btUUIDToSet = bluetoothDevice.Address;
                btPttProfileUuidSet = verifiedPttProfileUuid;
                btPttRfCommIsServerSet = verifiedPttRfCommIsServer;
                btUseBLESet = verifiedUseBluetoothBLE;
                btBLEUuidSet = verifiedBluetoothBLEServiceUuid;
                btBLEDeviceNameSet = verifiedBluetoothBLEDeviceName;

                Device.BeginInvokeOnMainThread(() => {
                    lblInstructions.IsVisible = false;
                    bar1.IsVisible = false;
                });
            }
            else
            {
                selectThisDevice = false;
                tempEvSpecSet = false;
                // Deselecting clears every Bluetooth PTT field, so no stale profile or BLE
                // settings stay behind for another device.
                btUUIDToSet = "";
                btPttProfileUuidSet = "";
                btPttRfCommIsServerSet = false;
                btUseBLESet = false;
                btBLEUuidSet = "";
                btBLEDeviceNameSet = "";

                Device.BeginInvokeOnMainThread(() => {
                    lblInstructions.IsVisible = true;
                    bar1.IsVisible = true;
                });
            }

            // get the user preferences
            ClientData clientData = api.ReadClientData();

            // if the checkbox has changed state 
            // but ONLY those settings need to be written back.
            if (clientData.UserPreferences.UseBluetoothPtt != selectThisDevice
                    || clientData.UserPreferences.BluetoothPttUuid != btUUIDToSet
                    || clientData.UserPreferences.BluetoothPttProfileUuid != btPttProfileUuidSet
                    || clientData.UserPreferences.BluetoothBLEDeviceName != btBLEDeviceNameSet
                    || clientData.UserPreferences.BluetoothConnectAsServer != btPttRfCommIsServerSet
                    || clientData.UserPreferences.BluetoothVendorSpecificHeadset != tempEvSpecSet
                    || clientData.UserPreferences.UseBluetoothBLE != btUseBLESet
                    || clientData.UserPreferences.BluetoothBLEServiceUuid != btBLEUuidSet
                    || clientData.UserPreferences.BluetoothBLEDeviceName != btBLEDeviceNameSet)
            {
                // The arguments are positional and must follow the constructor's parameter order.
                // All fields except the Bluetooth PTT ones are copied unchanged from the stored
                // preferences.
                UserPreferencesData newPreferences = new UserPreferencesData(
                    // (bool vibrateOnRxCall, 
                    clientData.UserPreferences.VibrateOnRxCall,
                    // bool vibrateOnRxText, 
                    clientData.UserPreferences.VibrateOnRxText,
                    // bool closeConnectionOnAppEnterBackground,
                    clientData.UserPreferences.CloseConnectionOnAppEnterBackground,
                    // bool useNoiseReductionforVoice, 
                    clientData.UserPreferences.UseNoiseReductionforVoice,
                    // bool useMicAutomaticGainControl, 
                    clientData.UserPreferences.UseMicAutomaticGainControl,
                    // bool useAutomaticGainControl,
                    clientData.UserPreferences.UseAutomaticGainControl,
                    // bool useBluetoothPtt, 
                    selectThisDevice,
                    // string btPttUuid,
                    btUUIDToSet,
                    // string btPttProfileUuid,
                    btPttProfileUuidSet,
                    // bool btConnectAsServer,
                    btPttRfCommIsServerSet,
                    // bool vendorSpecificPttEvent,
                    tempEvSpecSet,
                    // bool useBluetoothBLE,
                    btUseBLESet,
                    // string btBLEServiceUuid,
                    btBLEUuidSet,
                    // string btBLEDeviceName
                    btBLEDeviceNameSet,
                    // int recordGainmB
                    clientData.UserPreferences.RecordGainmB,
                    // int playbackGainmB
                    clientData.UserPreferences.PlaybackGainmB,

                    // bool defaultToSpeaker,
                    clientData.UserPreferences.DefaultToSpeaker,

                    // bool allowBluetoothHandsfree,
                    clientData.UserPreferences.AllowBluetoothHandsfree,

                    // bool allowHighQualityBluetooth,
                    clientData.UserPreferences.AllowHighQualityBluetooth,

                    // bool useDataCompression
                    clientData.UserPreferences.UseDataCompression,

                    // bool useVolumeButtonForPtt,
                    clientData.UserPreferences.UseVolumeButtonForPtt,

                    // bool useBluetoothForAudio,
                    clientData.UserPreferences.UseBluetoothForAudio,

                    // bool maintainRadioConnectionOnAppClose,
                    clientData.UserPreferences.MaintainRadioConnectionOnAppClose,

                    clientData.UserPreferences.BluetoothAudioConnect_UserHasBeenAsked,

                    // bool interruptPhoneConversations
                    clientData.UserPreferences.InterruptPhoneConversations,

                    // int hardwarePttButtonId
                    clientData.UserPreferences.HardwarePttButtonId,

                   // bool legacyGatewayConnectionAccepted
                   clientData.UserPreferences.LegacyGatewayConnectionAccepted
                );
                // The stored gateways are carried over so that writing the preferences does not
                // drop them.
                ClientData clientDataNew = new ClientData(clientData.Gateways, newPreferences);

                // write the client data
                api.WriteClientData(clientDataNew);

                // analytics
                Dictionary<string, string> propertyList = new Dictionary<string, string>();
                if(selectThisDevice==false)
                {
                    propertyList.Add("Settings", "No Bluetooth Ptt");
                }
                else
                {
                    // The analytics label follows the same priority as the saved settings: BLE
                    // first, then a vendor-specific headset, then an RfComm profile.
                    if(btUseBLESet==true)
                    {
                        propertyList.Add("Settings", "Bluetooth Low Energy - BLEServiceUuid:'" + btBLEUuidSet + "'");
                        propertyList.Add("BLEServiceUuid", btBLEUuidSet);
                    }
                    else if(tempEvSpecSet==true)
                    {
                        propertyList.Add("Settings", "Bluetooth Specific Headset - BTPttUuid:'" + btUUIDToSet + "'");
                        propertyList.Add("BTPttUuid", btUUIDToSet);
                    }
                    else
                    {
                        propertyList.Add("Settings", "Bluetooth Ptt - BTPttUuid:'" + btUUIDToSet + "',BTConnectAsServer:" + (btPttRfCommIsServerSet ? "T" : "F"));
                        propertyList.Add("BTPttUuid", btUUIDToSet);
                        propertyList.Add("BluetoothConnectAsServer", btPttRfCommIsServerSet ? "T" : "F");
                    }
                }
                Analytics.TrackEvent("Bluetooth Ptt Change", propertyList);
            }

            // Do this for immediate feedback.
            TurboVUIClient.Instance.ClientPreferences.UseBluetoothPtt = selectThisDevice; 
            TurboVUIClient.Instance.ClientPreferences.BluetoothPttUuid = btUUIDToSet;
            TurboVUIClient.Instance.ClientPreferences.BluetoothPttProfileUuid = btPttProfileUuidSet;
            TurboVUIClient.Instance.ClientPreferences.BluetoothConnectAsServer = btPttRfCommIsServerSet;
            TurboVUIClient.Instance.ClientPreferences.BluetoothVendorSpecificHeadset = tempEvSpecSet;
            TurboVUIClient.Instance.ClientPreferences.UseBluetoothBLE = btUseBLESet;
            TurboVUIClient.Instance.ClientPreferences.BluetoothBLEServiceUuid = btBLEUuidSet;
            TurboVUIClient.Instance.ClientPreferences.BluetoothBLEDeviceName = btBLEDeviceNameSet;
        }


        /// <summary>
        /// update the screen display with new information
        /// </summary>
        public void DisplayConnectionInfo()
        {
            if (bluetoothDevice.IsConnected == true)
            {
                // All label changes are posted to the main thread, because this method is also
                // called from device event handlers that may run on other threads.
                Device.BeginInvokeOnMainThread(() => {
                    lblConnected.BackgroundColor = Color.Green;
                    lblConnected.TextColor = Color.White;
                    lblConnected.Text = "Connected,";
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    lblConnected.BackgroundColor = Color.Transparent;
                    lblConnected.TextColor = Color.FromRgb(0.5, 0.5, 0.5);
                    lblConnected.Text = "Disconnected,";
                });
            }

            if (bluetoothDevice.IsBonded == true)
            {
                Device.BeginInvokeOnMainThread(() => {
                    lblBonded.BackgroundColor = Color.Blue;
                    lblBonded.TextColor = Color.White;
                    lblBonded.Text = "Paired,";
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    lblBonded.BackgroundColor = Color.Transparent;
                    lblBonded.TextColor = Color.FromRgb(0.5, 0.5, 0.5);
                    lblBonded.Text = "Not Paired,";

                });
            }

            // Preferences and PTT flags are read when this block runs on the main thread, not when
            // it was queued, so a later event is reflected in it.
            Device.BeginInvokeOnMainThread(() => {

                // Enable the checkbox to set this device to be the PTT device.
                // when the device has been recognized as a PTT or it has already been
                // recognized earlier as a PPT then the checkbox will be enabled.
                // otherwise, it won't be enabled.
                if ((TurboVUIClient.Instance.ClientPreferences.UseBluetoothPtt == true
                        && TurboVUIClient.Instance.ClientPreferences.BluetoothPttUuid == bluetoothDevice.Address) 
                        || (_foundPttUp == true && _foundPttDown == true))
                {
                    chkUseThisDevice.IsEnabled = true;
                }
                else
                {
                    // Only the disabled state changes the instructions. The enabled state leaves
                    // their visibility to the toggle handler and the constructor.
                    chkUseThisDevice.IsEnabled = false;
                    lblInstructions.IsVisible = true;
                    bar1.IsVisible = true;
                }

                // When both Ptt Up and Ptt Down have been recognized
               // "PTT Recognized" with a purple background if found.
               if (_foundPttUp == true && _foundPttDown == true)
                {
                    lblPTTConnected.BackgroundColor = Color.Purple; ;
                    lblPTTConnected.Text = "PTT Recognized";
                    lblPTTConnected.TextColor = Color.White;
                }
                else
                {
                    lblPTTConnected.BackgroundColor = Color.Transparent;
                    lblPTTConnected.Text = "PTT Not Recognized";
                    lblPTTConnected.TextColor = Color.FromRgb(0.5, 0.5, 0.5);
                }
            });
        }

        /// <summary>
        /// This method is called when any device in the Bluetooth stack has its
        /// 'IsActive' property changed.  This will trigger a change of the display.
        /// 
        /// Note: The active device property should only change from the active
        /// device to a non-active device.  The system SHOULD NOT set the 'IsActive'
        /// property to 'true' for any device.  The setting of active devices is 
        /// entirely manual here.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ActiveDeviceChanged(object sender, EventArgs e)
        {
            DisplayConnectionInfo();
        }


        /// <summary>
        /// Set up the device event handlers to track the event data 
        /// sent by bluetooth devices.
        /// </summary>
        public void SetDeviceEventHandlers()
        {
            // The device may be swapped for the manager's active instance here.
            // RemoveDeviceEventHandlers then detaches from that same field, so the two stay
            // paired.
            if (bluetoothDevice != null)
            {
                // ensure that the active device is used if it is still selected
                if (TurboVUIClient.Instance.BluetoothManager.ActiveDevice != null
                        && bluetoothDevice.Address == TurboVUIClient.Instance.BluetoothManager.ActiveDevice.Address)
                {
                    bluetoothDevice = TurboVUIClient.Instance.BluetoothManager.ActiveDevice;
                }

                bluetoothDevice.OnDeviceRfCommConnected += DeviceRfCommConnected;
                bluetoothDevice.OnDeviceRfCommDisconnected += DeviceRfCommDisconnected;
                bluetoothDevice.OnDeviceBleConnected += DeviceBleConnected;
                bluetoothDevice.OnDeviceConnected += DeviceConnected;
                bluetoothDevice.OnDeviceDisconnected += DeviceDisconnected;
                bluetoothDevice.OnDeviceSentATCommand += DeviceSentATCommand;

                bluetoothDevice.OnPTTDown += PTTDown;
                bluetoothDevice.OnPTTUp += PTTUp;

            }
        }


        /// <summary>
        /// Remove device event handlers
        /// </summary>
        public void RemoveDeviceEventHandlers()
        {
            if (bluetoothDevice != null)
            {
                bluetoothDevice.OnDeviceRfCommConnected -= DeviceRfCommConnected;
                bluetoothDevice.OnDeviceRfCommDisconnected -= DeviceRfCommDisconnected;
                bluetoothDevice.OnDeviceBleConnected -= DeviceBleConnected;
                bluetoothDevice.OnDeviceConnected -= DeviceConnected;
                bluetoothDevice.OnDeviceDisconnected -= DeviceDisconnected;
                bluetoothDevice.OnDeviceSentATCommand -= DeviceSentATCommand;

                bluetoothDevice.OnPTTDown -= PTTDown;
                bluetoothDevice.OnPTTUp -= PTTUp;
            }
        }

        /// <summary>
        /// This method is called when a PttDown event is detected.
        /// This device is then tracked and 'CheckPttStatus' is called.
        /// 
        /// When both Ptt up and Ptt Down has been detected, the
        /// device can be the selected PTT device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="s"></param>
        public void PTTDown(object sender, string s)
        {
            // Only the first down event triggers verification. Later presses only refresh the
            // display, so the verified settings stay fixed after the first full press, until a
            // disconnect resets the flags.
            if (_foundPttDown == false)
            {
                // record that the PTT down was found
                _foundPttDown = true;

                // Set the connection verified if both the Ptt Up and ptt Down have beeen detected.
                CheckPttStatus();
            }

            // Display the corresponding screen updates
            DisplayConnectionInfo();
        }

        /// <summary>
        /// This method is called when a PttUp event is detected.
        /// This device is then tracked and 'CheckPttStatus' is called.
        /// 
        /// When both Ptt up and Ptt Down has been detected, the
        /// device can be the selected PTT device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="s"></param>
        public void PTTUp(object sender, string s)
        {
            // Up and down may arrive in either order. Verification runs on whichever event
            // completes the pair.
            if (_foundPttUp == false)
            {
                // record that the PTT up was found
                _foundPttUp = true;

                // Set the connection verified if both the Ptt Up and ptt Down have beeen detected.
                CheckPttStatus();
            }

            // Display the corresponding screen updates
            DisplayConnectionInfo();
        }

        /// <summary>
        /// This method is called when 'PttUp' and 'PtTDown' conditions are
        /// received AFTER the last PTT message is received for Vendor
        /// Specific headsets or otherwise.
        /// </summary>
        private void CheckPttStatus()
        {
            // The verified settings are copied from the last connection event only once both
            // directions are found. A connection event after that does not change them.
            if (_foundPttUp == true && _foundPttDown == true)
            {
                // For a vendor-specific headset only the flag is kept, and every profile and BLE
                // field is cleared so the saved settings cannot mix two kinds of PTT.
                if (lastBTMessageVendorSpecificHeadsetEvent)
                {
                    // this is a vendor specific event
                    verifiedPttIsVendorSpecificHeadsetEvent = true;       // this one is a vendor specific PTT.
                    verifiedPttProfileUuid = "";
                    verifiedPttRfCommIsServer = false;
                    verifiedUseBluetoothBLE = false;
                    verifiedBluetoothBLEServiceUuid = "";
                    verifiedBluetoothBLEDeviceName = "";
                }
                else
                {
                    // this is a neutral headset
                    verifiedPttIsVendorSpecificHeadsetEvent = false;       // this one is not a vendor specific PTT.
                    verifiedPttProfileUuid = lastPttProfileUuid;
                    verifiedPttRfCommIsServer = lastPttRfCommIsServer;
                    verifiedUseBluetoothBLE = lastUseBluetoothBLE;
                    verifiedBluetoothBLEServiceUuid = lastBluetoothBLEServiceUuid;
                    verifiedBluetoothBLEDeviceName = lastBluetoothBLEDeviceName;
                }
            }
        }

        /// <summary>
        /// An RfComm device has been paired with
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="rfCommConnectionEventArgs"></param>
        private void DeviceRfCommConnected(Object sender, RfCommConnectionEventArgs rfCommConnectionEventArgs)
        {
            // An RfComm connection replaces the BLE and vendor-specific data from earlier events,
            // so the last connection kind alone decides what a later press verifies.
            lastBTMessageVendorSpecificHeadsetEvent = false;
            lastPttProfileUuid = rfCommConnectionEventArgs.Uuid;
            lastPttRfCommIsServer = rfCommConnectionEventArgs.IsServer;

            lastBluetoothBLEServiceUuid = ""; ;
            lastBluetoothBLEDeviceName = "";
            lastUseBluetoothBLE = false;

            // Refresh the display with the newly attached device as the PTT device.
            DisplayConnectionInfo();
        }

        /// <summary>
        /// An RfComm device has been dis-paired with
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="rfCommConnectionEventArgs"></param>
        private void DeviceRfCommDisconnected(Object sender, RfCommConnectionEventArgs rfCommConnectionEventArgs)
        {
            String serverOrClient = rfCommConnectionEventArgs.IsServer ? "Server" : "Client";
            String profileDescription = BluetoothServiceProtocol.getNameFromUuid(rfCommConnectionEventArgs.Uuid);
            popMessage($"Bluetooth {serverOrClient} Disconnected from {profileDescription} RFComm Profile.");
            DisplayConnectionInfo();
        }

        private void DeviceBleConnected(Object sender, BleConnectionEventArgs eventArgs)
        {
            String bleServiceDescription = VendorSpecificBleServiceUuids.GetNameFromBleServiceUuid(eventArgs.BleServiceUuid);
            popMessage($"Device: {bleServiceDescription}");

            // A BLE connection clears the RfComm data, mirroring DeviceRfCommConnected.
            lastBTMessageVendorSpecificHeadsetEvent = false;
            lastPttProfileUuid = "";
            lastPttRfCommIsServer = false;

            lastBluetoothBLEServiceUuid = eventArgs.BleServiceUuid;
            lastBluetoothBLEDeviceName = eventArgs.BleDeviceName;
            lastUseBluetoothBLE = true;

            // Refresh the display with the newly attached device as the PTT device.
            DisplayConnectionInfo();
        }

        /// <summary>
        /// This method is called when any kind of device is connected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DeviceConnected(object sender, string e)
        {
            // A classic device is tested only once it is both paired and connected, the same rule
            // used in the constructor.
            if (bluetoothDevice.IsBonded == true && bluetoothDevice.IsConnected == true)
            {
                bluetoothDevice.StartConnectionTest();
            }
            DisplayConnectionInfo();
        }

        /// <summary>
        /// this method is called when a device is disconnected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DeviceDisconnected(object sender, string e)
        {
            // reset PTT up/down found
            _foundPttUp = false;
            // A disconnect clears the found flags, so a full press has to be seen again on the new
            // connection before the switch can be enabled.
            _foundPttDown = false;
            DisplayConnectionInfo();
        }


        /// <summary>
        /// This method is called when an AT command is sent so that it can be displayed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="s"></param>
        public void DeviceSentATCommand(object sender, string s)
        {
            popMessage(s);

        }

        /// <summary>
        /// This method is called for device event messages that simply display the message.
        /// 
        /// The message is displayed in aggregated lables.
        /// </summary>
        /// <param name="s">incoming message</param>
        public void popMessage(String s)
        {
            Device.BeginInvokeOnMainThread(() => {
                // The loop walks from the last label back to the first, so each label copies its
                // neighbour's text before that text is overwritten. The newest message ends up in
                // label 0.
                for (int i = labelList.Count - 1; i >= 0; i--)
                {
                    if (i == 0)
                    {
                        labelList[0].Text = s;
                    }
                    else
                    {
                        labelList[i].Text = labelList[i - 1].Text;
                    }
                }
            });
        }

        /// <summary>
        /// This method returns the friendly name from a service UUID.
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private string GetNameFromServiceUuid(string uuid)
        {
            string s = BluetoothServiceProtocol.getNameFromUuid(uuid);
            // Only a standard base UUID is shortened. For example
            // "0000110b-0000-1000-8000-00805f9b34fb" becomes "0000110b" and then "0x110b". Any
            // other name passes through unchanged.
            if (s.Contains(BluetoothServiceProtocol.BASE_UUID))
            {
                s = s.Replace(BluetoothServiceProtocol.BASE_UUID, "");
                if (s.Contains("0000"))
                {
                    // Replace changes every "0000" in the remaining text, not only the leading
                    // one.
                    s = s.Replace("0000", "0x");
                }
            }
            return s;
        }


        /// <summary>
        /// Add information to the display with a header text and subtext
        /// </summary>
        /// <param name="layout">stack layout to use for adding headers and subtext</param>
        /// <param name="headerText">header text</param>
        /// <param name="subtext">subtext to display</param>
        /// <returns>returns the subtext label that can be changed later</returns>
        private Label AddInfo(StackLayout layout, string headerText, string subtext)
        {
            Label header = new Label
            {
                Text = headerText,
                TextColor = Color.FromRgb(0.25, 0.25, 0.25)
            };

            Label subTextLabel = new Label
            {
                Text = subtext,
                TextColor = Color.FromRgb(0.5, 0.5, 0.5),
            };


            StackLayout headerStack = new StackLayout
            {
                Children =
                {
                   header
                },
                Padding = new Thickness(10, 0, 10, 0)
            };

            StackLayout subtextStack = new StackLayout
            {
                Children =
                {
                    subTextLabel
                },
                Padding = new Thickness(25, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            layout.Children.Add(headerStack);
            layout.Children.Add(subtextStack);

            return subTextLabel;
        }


        /// <summary>
        /// This method adds connection status information to the display.
        /// 
        /// Bonded:  This device has been paired with in the past.
        /// Connected:  This device is currently connected to the phone.
        /// PTT:  This device has had a PTT button push recognized (first Down, then Up). 
        /// </summary>
        /// <param name="layout"></param>
        private void AddConnectionStatus(StackLayout layout)
        {

            Label header = new Label
            {
                Text = "Connection Status",
                TextColor = Color.FromRgb(0.25, 0.25, 0.25)
            };

            lblBonded = new Label
            {
                Text = "Not Bonded,",
                TextColor = Color.FromRgb(0.5, 0.5, 0.5),
            };

            lblConnected = new Label
            {
                Text = "HSP Not Connected,",
                TextColor = Color.FromRgb(0.5, 0.5, 0.5),
            };

            lblPTTConnected = new Label
            {
                Text = "PTT Not Connected,",
                TextColor = Color.FromRgb(0.5, 0.5, 0.5),
            };

            StackLayout headerStack = new StackLayout
            {
                Children =
                {
                   header
                },
                Padding = new Thickness(10, 0, 10, 0)
            };

            StackLayout subtextStack = new StackLayout
            {
                Children =
                {
                    lblBonded,
                    lblConnected,
                    lblPTTConnected
                },
                Padding = new Thickness(25, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            layout.Children.Add(headerStack);
            layout.Children.Add(subtextStack);

        }


        /// <summary>
        /// Add a list of services / features that this device supports.
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="headerText"></param>
        /// <param name="subtexts"></param>
        private void AddInfoMultiple(StackLayout layout, string headerText, List<string> subtexts)
        {

            Label header = new Label
            {
                Text = headerText,
                TextColor = Color.FromRgb(0.25, 0.25, 0.25)
            };

            StackLayout headerStack = new StackLayout
            {
                Children =
                {
                   header
                },
                Padding = new Thickness(10, 0, 10, 0)
            };


            StackLayout subtextStack = new StackLayout
            {
                Padding = new Thickness(25, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            layout.Children.Add(headerStack);

            // Features are placed three to a row. For example 7 features give rows of 3, 3 and 1.
            int x = 0;
            foreach (string subtext in subtexts)
            {
                x++;
                if (x > 3)
                {
                    // insert a stacklayout and add a new layout
                    x = 1;

                    // A full row is added to the page only when a fourth item arrives. The last
                    // row, even if empty, is added after the loop.
                    layout.Children.Add(subtextStack);

                    subtextStack = new StackLayout
                    {
                        Padding = new Thickness(25, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Orientation = StackOrientation.Horizontal
                    };
                }

                Label subTextLabel = new Label
                {
                    Text = subtext,
                    TextColor = Color.FromRgb(0.5, 0.5, 0.5),
                };
                subtextStack.Children.Add(subTextLabel);
            }
            layout.Children.Add(subtextStack);

        }

        private void btnBluetoothSettings_Clicked(object sender, EventArgs e)
        {
            try
            {
                TurboVUIClient.Instance.BluetoothManager.OpenBluetoothSettings();
            }
            catch (Exception ex)
            {
                // Analytics
                Crashes.TrackError(ex);
                // Failures to open the system settings are reported to App Center and otherwise
                // ignored, so the page stays open.
                return;
            }
        }



        private Switch CreateCheckBox(StackLayout mainLayout, string text, string binding)
        {
            Switch chkBox = new Switch
            {
                IsToggled = false,
                Opacity = 1,
            };

            // The binding takes its value from the page's binding context. The constructor then
            // sets IsToggled directly.
            chkBox.SetBinding(Switch.IsToggledProperty, binding);

            Label label = new Label
            {
                Text = text,
                TextColor = Color.FromRgb(0.25, 0.25, 0.25),
                HorizontalOptions=LayoutOptions.FillAndExpand,
                VerticalOptions=LayoutOptions.Center
            };
            var tapForColorGestureRecognizer = new TapGestureRecognizer();
            tapForColorGestureRecognizer.Tapped += (s, e) => {
                // Tapping the label flips the switch, which raises the same Toggled event as
                // tapping the switch itself.
                chkBox.IsToggled = !chkBox.IsToggled;
            };
            label.GestureRecognizers.Add(tapForColorGestureRecognizer);


            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(5, 0, 5, 0)
            };

            layout.Children.Add(chkBox);
            layout.Children.Add(label);

            mainLayout.Children.Add(layout);

            return chkBox;
        }

        /// <summary>
        /// When the screen appears, the events from the Bluetooth stack 
        /// need to be set so that we can track this device.
        /// </summary>
        protected override void OnAppearing()
        {
            // Set a event handler to track when the active device has been changed
            // in this or other pages.
            TurboVUIClient.Instance.BluetoothManager.OnActiveDeviceChanged += ActiveDeviceChanged;

            // set the above.
            SetDeviceEventHandlers();
        }


        /// <summary>
        /// When the screen disappears, all of the event handlers need to be cleared.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (bluetoothDevice != null)
            {
                // The connection test is stopped before the handlers are removed, on every exit
                // from the page.
                bluetoothDevice.StopConnectionTest();

                if (bluetoothDevice.PttProcessor != null)
                {
                    // The device's command history is appended, not assigned, so the manager keeps
                    // history from earlier visits to this page.
                    TurboVUIClient.Instance.BluetoothManager.PttProcessorCommandDebugHistory =
                        TurboVUIClient.Instance.BluetoothManager.PttProcessorCommandDebugHistory +
                        bluetoothDevice.PttProcessor.CommandDebugHistory;
                }
            }
            TurboVUIClient.Instance.BluetoothManager.OnActiveDeviceChanged -= ActiveDeviceChanged;
            RemoveDeviceEventHandlers();

            base.OnDisappearing();
        }
    }
}
