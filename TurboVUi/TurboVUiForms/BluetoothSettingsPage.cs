/*
 * Builds a Bluetooth settings screen hosted as the single tab of a tabbed container, with a list
 * row model that picks a device icon from bonded state and two profile flags. The inner page shows
 * platform-specific preference switches above a device list that starts with the bonded devices.
 * While the page is visible it subscribes to BLE discovery and active-device events and runs a BLE
 * search, then stops the search and unsubscribes on disappearing. Toggling a switch runs
 * saveSettings, which rewrites stored preferences and logs an analytics event only when a value
 * differs. Tapping a device pushes a detail page for it.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using TurboVUiAppController;

using ValneTia.Bluetooth;

namespace TurboVUiForms
{
	/// <summary>
	/// Row data for one device: the icon depends on three flags (bonded, serial port profile,
	/// headset profile), giving eight images.
	/// </summary>
	internal class BluetoothItemModel : ListViewItemModel
	{
		public IBluetoothDevice BluetoothDevice { get; set; }
		/// <summary>
		/// Placeholder row using the not-bonded, no-profile icon.
		/// </summary>
		public BluetoothItemModel()
		{
			ImageSource = "bt_nc.png";
            Title = "no title";
            Detail = "no detail";
        }
		/// <summary>
		/// The four branches in each half cover every combination of the two profile flags, so
		/// ImageSource is always set; e.g. bonded with serial port profile but no headset gives
		/// "bt_c_spp.png". bluetoothDevice is dereferenced at once, so it must not be null.
		/// </summary>
		public BluetoothItemModel(IBluetoothDevice bluetoothDevice)
		{
			if (bluetoothDevice.IsBonded)
			{
				if (bluetoothDevice.HasSerialPortProfile && bluetoothDevice.HasHeadsetProfile)
				{
					ImageSource = "bt_c_hsp_spp.png";
				}
				else if (bluetoothDevice.HasSerialPortProfile && !bluetoothDevice.HasHeadsetProfile)
				{
					ImageSource = "bt_c_spp.png";
				}
				else if (!bluetoothDevice.HasSerialPortProfile && bluetoothDevice.HasHeadsetProfile)
				{
					ImageSource = "bt_c_hsp.png";
				}
				else if (!bluetoothDevice.HasSerialPortProfile && !bluetoothDevice.HasHeadsetProfile)
				{
					ImageSource = "bt_c.png";
				}
			}
			else
			{
				if (bluetoothDevice.HasSerialPortProfile && bluetoothDevice.HasHeadsetProfile)
				{
					ImageSource = "bt_nc_hsp_spp.png";
				}
				else if (bluetoothDevice.HasSerialPortProfile && !bluetoothDevice.HasHeadsetProfile)
				{
					ImageSource = "bt_nc_spp.png";
				}
				else if (!bluetoothDevice.HasSerialPortProfile && bluetoothDevice.HasHeadsetProfile)
				{
					ImageSource = "bt_nc_hsp.png";
				}
				else if (!bluetoothDevice.HasSerialPortProfile && !bluetoothDevice.HasHeadsetProfile)
				{
					ImageSource = "bt_nc.png";
				}
			}
			// Kept so the tap handler can open this device's detail page.
			BluetoothDevice = bluetoothDevice;
			Title = bluetoothDevice.Title;
			Detail = bluetoothDevice.Detail;
		}
	}
	/// <summary>
	/// Row cell for the device list; each cell the template creates gets its own ListViewItemView.
	/// </summary>
	internal class BluetoothItemView : ViewCell
	{
		public BluetoothItemView()
		{
			ListViewItemView view = new ListViewItemView();
			View = view;
		}
	}
	/// <summary>
	/// Bluetooth settings page.
	/// </summary>
	internal class BluetoothSettingsPage : UITabbedPage
	{
		BTSettingsPage btSettingsPage;

        public BluetoothSettingsPage()
		{
			UIConstants.StylePage(this);
			Title = "Settings";

			btSettingsPage = new BTSettingsPage();

            Children.Add(btSettingsPage);

			// Copied after the child is built, so the container shows "Bluetooth" rather than the
			// "Settings" set above.
			Title = btSettingsPage.Title;

			Disappearing += BluetoothSettingsPage_Disappearing;

			Appearing += (sender, e) =>
			{
			};

			CurrentPage = btSettingsPage;
		}
		public override void Dispose()
		{
		}

		#region Event Handlers

		void BluetoothSettingsPage_Disappearing(object sender, EventArgs e)
		{
		}

		#endregion Event Handlers
	}
	/// <summary>
	/// BT settings page.
	/// </summary>
	internal class BTSettingsPage : UIContentPage 
	{
		/// <summary>
		/// On Android only chkUseBluetoothForAudio and lblMayRequireAppRestart are created;
		/// elsewhere only the other two switches and lblInstructions, so the rest stay null.
		/// </summary>
		Switch chkAllowBluetoothHandsfree;
		Switch chkAllowHighQualityBluetooth;
		Switch chkUseBluetoothForAudio;
		Label lblInstructions;
		Label lblMayRequireAppRestart;

        BetterListView<BluetoothItemModel> bluetoothListView;

        /// <summary>
        /// Cleared as the constructor's last step.
        /// </summary>
        bool isInitializing = true;									// Don't do app setting saves for initial UI component value changes.

		List<string> FoundUuidList = new List<string>();

		/// <summary>
		/// Held across both the duplicate scan and the add, and around Clear, so those steps do not
		/// interleave.
		/// </summary>
		object bluetoothListViewLockObject = new object();			// presumed only one thread should mod the bluetoothListView at a time

		public BTSettingsPage()
		{
			Title = "Bluetooth";
			Icon = "bluetooth.png";

			// Toolbar button that opens the platform Bluetooth settings through
			// bluetoothSettingsCallback.
			this.ToolbarItems.Add(new ToolbarItem("", "bluetooth_settings.png", bluetoothSettingsCallback, 0));

            TurboVUiAppController.TurboVUIClient tVUi = TurboVUiAppController.TurboVUIClient.Instance;

			StackLayout vStackOptions = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};

            if (TurboVUiAppController.TurboVUIClient.Instance.DeviceNativeCall.DevicePlatform == "Android")
            {
                // The binding path is the preference's property name, here "UseBluetoothForAudio".
                chkUseBluetoothForAudio = CreateCheckBox(vStackOptions, "Use Bluetooth For Audio", nameof(tVUi.ClientPreferences.UseBluetoothForAudio));
                chkUseBluetoothForAudio.Toggled += chkUseBluetoothForAudioToggled;                                                                                    // iOS handles using bluetooth or internal speaking based on currently connected devices
                // Toggled is wired before the initial value is set, so this assignment raises the
                // handler, which isInitializing then suppresses.
                chkUseBluetoothForAudio.IsToggled = TurboVUiAppController.TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio;

                // Stays hidden until the user first toggles the audio switch.
                lblMayRequireAppRestart = new Label() { Text = "Setting changes may require app restart.", FontSize = 12, TextColor = Color.Gray, IsVisible = false };
                vStackOptions.Children.Add(lblMayRequireAppRestart);

                // Two-unit gray divider under the options.
                BoxView box = new BoxView();
                box.HeightRequest = 2;
                box.MinimumHeightRequest = 2;
                box.BackgroundColor = Color.FromRgb(0.5, 0.5, 0.5);
                vStackOptions.Children.Add(box);
            }
            else
            { 
                chkAllowBluetoothHandsfree = CreateCheckBox(vStackOptions, "Allow Bluetooth Handsfree", nameof(tVUi.ClientPreferences.AllowBluetoothHandsfree));
                chkAllowBluetoothHandsfree.Toggled += chkAllowBluetoothHandsfreeToggled;
                chkAllowBluetoothHandsfree.IsToggled = TurboVUiAppController.TurboVUIClient.Instance.ClientPreferences.AllowBluetoothHandsfree;

                chkAllowHighQualityBluetooth = CreateCheckBox(vStackOptions, "Allow High Quality Bluetooth", nameof(tVUi.ClientPreferences.AllowHighQualityBluetooth));
                chkAllowHighQualityBluetooth.Toggled += chkAllowHighQualityBluetoothToggled;
                chkAllowHighQualityBluetooth.IsToggled = TurboVUiAppController.TurboVUIClient.Instance.ClientPreferences.AllowHighQualityBluetooth;

                BoxView box = new BoxView();
                box.HeightRequest = 2;
                box.MinimumHeightRequest = 2;
                box.BackgroundColor = Color.FromRgb(0.5, 0.5, 0.5);
                vStackOptions.Children.Add(box);

                lblInstructions = new Label() { Text = " Bluetooth Ptt Instructions:\n • Pair the Aina Ptt device.\n • Press the Ptt button.\n • Tap your APTT###### device.", LineBreakMode = LineBreakMode.WordWrap, TextColor = Color.FromRgb(0.5, 0.5, 0.5), FontAttributes = FontAttributes.Italic };
                vStackOptions.Children.Add(lblInstructions);

                box = new BoxView();
                box.HeightRequest = 2;
                box.MinimumHeightRequest = 2;
                box.BackgroundColor = Color.FromRgb(0.5, 0.5, 0.5);
                vStackOptions.Children.Add(box);
            }

			// Device list whose rows are BluetoothItemView cells.
			this.bluetoothListView = new BetterListView<BluetoothItemModel>()
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.Fill,
				SeparatorColor = UIConstants.ListViewSeparatorColor,
				ItemTemplate = new DataTemplate(() =>
				{
					return new BluetoothItemView();
				})
			};
			this.bluetoothListView.ItemTapped += bluetoothDeviceTapped;

			// The ScrollView takes the remaining height below the options.
			ScrollView btListScrollView = new ScrollView()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = bluetoothListView
			};

			// Vertical despite its name: options on top, device list below.
			StackLayout hStack = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			hStack.Children.Add(vStackOptions);
			hStack.Children.Add(btListScrollView);

			Content = hStack;

			Appearing += (sender, e) =>
			{
				this.bluetoothListView.IsEnabled = true;
				App.CurrentPage = App.AppPage.EditBluetoothPage;     // since we now allow bluetooth device selection on this settings page
			};

			// Initial fill uses bonded devices only; BLE results arrive later through
			// BleDeviceFound while the page is visible.
			var devicesList = TurboVUiAppController.TurboVUIClient.Instance.BluetoothManager.BondedDeviceList();

			AddBluetoothDevicesToList(devicesList, false);

			isInitializing = false;
		}

		/// <summary>
		/// Rebuilds from the bonded list, so BLE-found devices that are not bonded drop out until
		/// discovered again.
		/// </summary>
		void BluetoothManager_OnActiveDeviceChanged(object sender, EventArgs e)
		{
			tryClearBluetoothDeviceList();
			var devicesList = TurboVUiAppController.TurboVUIClient.Instance.BluetoothManager.BondedDeviceList();
			AddBluetoothDevicesToList(devicesList, false);

		}

		#region Event Handlers

		/// <summary>
		/// saveSettings reads the switch states itself; the in-memory preference is updated
		/// afterwards.
		/// </summary>
		public void chkAllowBluetoothHandsfreeToggled(object sender, ToggledEventArgs e)
		{
			if (!isInitializing)
			{
				saveSettings();
				TurboVUiAppController.TurboVUIClient.Instance.ClientPreferences.AllowBluetoothHandsfree = chkAllowBluetoothHandsfree.IsToggled;
			}
		}
		public void chkAllowHighQualityBluetoothToggled(object sender, ToggledEventArgs e)
		{
			if (!isInitializing)
			{
				saveSettings();
				TurboVUiAppController.TurboVUIClient.Instance.ClientPreferences.AllowHighQualityBluetooth = chkAllowHighQualityBluetooth.IsToggled;
			}
		}
		public void chkUseBluetoothForAudioToggled(object sender, ToggledEventArgs e)
		{
			if (!isInitializing)                                                                                                // not initializing
			{
				saveSettings();
				TurboVUiAppController.TurboVUIClient.Instance.ClientPreferences.UseBluetoothForAudio = chkUseBluetoothForAudio.IsToggled;
				lblMayRequireAppRestart.IsVisible = true;
			}
		}

		/// <summary>
		/// Reads the stored client data, computes three values from the switches and writes back
		/// only if any differ. On Android handsfree and high quality are written as false;
		/// elsewhere UseBluetoothForAudio is written as true. E.g. off Android with stored
		/// handsfree false, turning handsfree on makes allowHandsFree true, the comparison fails
		/// and a write happens.
		/// </summary>
		private void saveSettings()
		{
			var appController = TurboVUiAppController.TurboVUIClient.Instance;
			var settings = appController.ReadClientData();

			var userPrefs = settings.UserPreferences;

			bool allowHandsFree = false;
			bool allowHighQuality = false;

			// Stays true off Android, so a stored false there counts as a difference and is
			// overwritten by the next write.
			bool useBluetooth = true;

			if (TurboVUiAppController.TurboVUIClient.Instance.DeviceNativeCall.DevicePlatform == "Android")
			{
				useBluetooth = chkUseBluetoothForAudio.IsToggled;
			}
			else
			{
				allowHandsFree = chkAllowBluetoothHandsfree.IsToggled;
				allowHighQuality = chkAllowHighQualityBluetooth.IsToggled;
			}

			// No change means no write and no analytics event.
			if (userPrefs.AllowBluetoothHandsfree != allowHandsFree || userPrefs.AllowHighQualityBluetooth != allowHighQuality || userPrefs.UseBluetoothForAudio != useBluetooth)
			{
				// Every other field is copied positionally into a new instance, so argument order
				// must match the constructor's parameter order.
				userPrefs = new UserPreferencesData(
					userPrefs.VibrateOnRxCall,
					userPrefs.VibrateOnRxText,
					userPrefs.CloseConnectionOnAppEnterBackground,
					userPrefs.UseNoiseReductionforVoice,
					userPrefs.UseMicAutomaticGainControl,
					userPrefs.UseAutomaticGainControl,
					userPrefs.UseBluetoothPtt,
					userPrefs.BluetoothPttUuid,
					userPrefs.BluetoothPttProfileUuid,
					userPrefs.BluetoothConnectAsServer,
					userPrefs.BluetoothVendorSpecificHeadset,
					userPrefs.UseBluetoothBLE,
					userPrefs.BluetoothBLEServiceUuid,
					userPrefs.BluetoothBLEDeviceName,
					userPrefs.RecordGainmB,
					userPrefs.PlaybackGainmB,
					userPrefs.DefaultToSpeaker,
					allowHandsFree,
					allowHighQuality,
					userPrefs.UseDataCompression,
					userPrefs.UseVolumeButtonForPtt,
					useBluetooth,
					userPrefs.MaintainRadioConnectionOnAppClose,
					userPrefs.BluetoothAudioConnect_UserHasBeenAsked,
					userPrefs.InterruptPhoneConversations,
					userPrefs.HardwarePttButtonId,
					userPrefs.LegacyGatewayConnectionAccepted
				);
				// Gateways are kept as read; only the preferences are replaced.
				TurboVUiAppController.ClientData cSettings2 = new TurboVUiAppController.ClientData(settings.Gateways, userPrefs);
				appController.WriteClientData(cSettings2);

				Dictionary<string, string> parms = new Dictionary<string, string>();
				// Only the handsfree and high-quality flags are reported, as "T" or "F", both
				// combined and separately; the audio setting is not sent.
				parms.Add("Settings", string.Format("BTHandsFree:{0},BTHighQuality:{1}", allowHandsFree ? "T" : "F", allowHighQuality ? "T" : "F"));
				parms.Add("BTHandsFree", allowHandsFree ? "T" : "F");
				parms.Add("BTHighQuality", allowHighQuality ? "T" : "F");
				Analytics.TrackEvent("Bluetooth Settings Changed", parms);
			}
		}


		/// <summary>
		/// Each discovered device is queued to the main thread and then goes through the duplicate
		/// check.
		/// </summary>
		void BleDeviceFound(object sender, IBluetoothDevice btDevice)
		{
			// must invoke on main thread
			Device.BeginInvokeOnMainThread(() =>
			{
				tryAddBluetoothDeviceToList(btDevice);
			});
		}

		#endregion Event Handlers

		#region IDisposable implementation

		public override void Dispose()
		{
		}

		#endregion IDisposable implementation
		public void bluetoothSettingsCallback()
		{
			TurboVUiAppController.TurboVUIClient.Instance.BluetoothManager.OpenBluetoothSettings();
		}

		/// <summary>
		/// Subscribes before starting the search so no early results are missed; OnDisappearing
		/// undoes both.
		/// </summary>
		protected override void OnAppearing()
		{
			TurboVUiAppController.TurboVUIClient.Instance.BluetoothManager.OnBleDeviceFound += BleDeviceFound;
			TurboVUiAppController.TurboVUIClient.Instance.BluetoothManager.OnActiveDeviceChanged += BluetoothManager_OnActiveDeviceChanged;
			TurboVUiAppController.TurboVUIClient.Instance.BluetoothManager.BeginBleSearch();

	    	base.OnAppearing();
		}

		/// <summary>
		/// Stops the search and unsubscribes, so repeated appear and disappear cycles do not stack
		/// handlers.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			TurboVUiAppController.TurboVUIClient.Instance.BluetoothManager.EndBleSearch();
			TurboVUiAppController.TurboVUIClient.Instance.BluetoothManager.OnBleDeviceFound -= BleDeviceFound;
			TurboVUiAppController.TurboVUIClient.Instance.BluetoothManager.OnActiveDeviceChanged -= BluetoothManager_OnActiveDeviceChanged;
		}

		/// <summary>
		/// A null list adds nothing. With unbondedOnly true, only devices neither bonded nor
		/// bonding are added.
		/// </summary>
		private void AddBluetoothDevicesToList(List<IBluetoothDevice> deviceList, bool unbondedOnly)
		{
			if (deviceList != null)
			{
				foreach (var d in deviceList)
				{
					if (!unbondedOnly || (unbondedOnly && !d.IsBonded && !d.IsBonding))
					{
						tryAddBluetoothDeviceToList(d);
					}
				}
			}

		}

		/// <summary>
		/// Builds a switch plus a tappable label in a padded horizontal row, appends it to
		/// mainLayout and returns the switch for the caller to wire up.
		/// </summary>
		private Switch CreateCheckBox(StackLayout mainLayout, string text, string binding)
		{
			Switch chkBox = new Switch() { IsToggled = false, Opacity = 1.0 };
			chkBox.SetBinding(Switch.IsToggledProperty, binding);

			Label label = new Label()
			{
				Text = text,
				TextColor = Color.FromRgb(0.25, 0.25, 0.25),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			TapGestureRecognizer tgr = new TapGestureRecognizer();
			// Tapping the label flips the switch, which raises Toggled just as a direct toggle
			// does.
			tgr.Tapped += (s, e) =>
			{
				chkBox.IsToggled = !chkBox.IsToggled;
			};
			label.GestureRecognizers.Add(tgr);

			StackLayout innerLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5, 0, 5, 0)
			};
			innerLayout.Children.Add(chkBox);
			innerLayout.Children.Add(label);

			mainLayout.Children.Add(innerLayout);

			return chkBox;
		}

		/// <summary>
		/// Duplicates are judged by matching Title and Detail, so two devices sharing both appear
		/// once. Exceptions are reported to crash tracking and not rethrown.
		/// </summary>
		private void tryAddBluetoothDeviceToList(IBluetoothDevice bluetoothDevice)
		{
			try
			{
				lock (bluetoothListViewLockObject)
				{
					bool add = true;
					// Scans the whole list with no early exit.
					foreach (var item in bluetoothListView.ItemsSource)
					{
						if (item.Title == bluetoothDevice.Title && item.Detail == bluetoothDevice.Detail)	
						{
							add = false;
						}
					}

					if (add)			// if list does not already contain this item, add it.
					{
						this.bluetoothListView.ItemsSource.Add(new BluetoothItemModel(bluetoothDevice));
					}
				}
			}
			catch(Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		private void tryClearBluetoothDeviceList()
		{
			try
			{
				lock (bluetoothListViewLockObject)
				{
					this.bluetoothListView.ItemsSource.Clear();
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}



		/// <summary>
		/// The cast assumes every tapped item is a BluetoothItemModel.
		/// </summary>
		private void bluetoothDeviceTapped(object sender, ItemTappedEventArgs e)
		{
			BluetoothItemModel item = e.Item as BluetoothItemModel;

			PushAsync(new BluetoothDevicePage(item.BluetoothDevice));
		}

	}
}
