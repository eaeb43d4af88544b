/*
 * Hosts the settings tabs: an optional gateway list, the app settings tab and the about tab, all
 * built on one TurboVUIClient. Each time the page appears it builds a fresh settings view model
 * from the stored preferences, binds it to the settings tab and reloads the gateway tab. Each
 * property change on that view model is compared with the stored preferences, and when anything
 * differs a complete UserPreferencesData is written, combining the edited values with the stored
 * values of every other field. A flag set by such a write makes the page send one analytics event
 * with all the settings when it disappears.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TurboVUiAppController;
using System.ComponentModel;
using ValneTia.Common.HelperObjects;
using DrabeLio.Core.ApplicationModels.Objects;
using Microsoft.AppCenter.Analytics;

namespace TurboVUiForms
{
    public class SettingsPage : UITabbedPage
    {
        readonly TurboVUIClient client;
        ClientData clientData;
        GatewaySettingsPage gatewaySettingsPage;
        AboutPage aboutPage;

        SubSettingsPage subSettingsPage;

        /// <summary>
        /// Set by a write in Aboutsettings_PropertyChanged and cleared in OnAppearing, so analytics
        /// are sent only for visits that changed something.
        /// </summary>
        bool settingsHaveChanged = false;

        /// <summary>
        /// Settings page constructor
        /// </summary>
        /// <param name="appController"></param>
        public SettingsPage(TurboVUIClient appController, bool showGatewayEdit)
            : base()
        {
            UIConstants.StylePage(this);

            this.Title = "Settings";

            client = appController;
            clientData = client.ReadClientData();
            
            // The gateway tab is always built, but it is added as a child only when
            // showGatewayEdit is true.
            gatewaySettingsPage = new GatewaySettingsPage(appController);
            aboutPage = new AboutPage(appController);

            subSettingsPage = new SubSettingsPage(appController);

            if (showGatewayEdit)
            {
                this.Children.Add(gatewaySettingsPage);
            }

            this.Children.Add(subSettingsPage);
            this.Children.Add(aboutPage);

            // Keeps this page's title matching the selected tab, and records the gateway tab in
            // App.CurrentPage when it is chosen.
            CurrentPageChanged += delegate
            {
                if (CurrentPage == gatewaySettingsPage)
                    App.CurrentPage = App.AppPage.EditGatewaysPage;

                this.Title = CurrentPage.Title;
            };
            // Copied from CurrentPage only after the children have been added.
            Title = CurrentPage.Title;
            Disappearing += SettingsPage_Disappearing;

            Appearing += delegate
            {
                ClientData _clientData = client.ReadClientData();
                // A new view model on each appearance makes the settings tab start from what is
                // stored, not from an earlier visit's values.
                var settings = new SubSettingsPage.AboutSettingsViewModel(
                    _clientData.UserPreferences.UseNoiseReductionforVoice,
                    _clientData.UserPreferences.UseMicAutomaticGainControl,
                    _clientData.UserPreferences.UseAutomaticGainControl,
                    _clientData.UserPreferences.RecordGainmB,
                    _clientData.UserPreferences.PlaybackGainmB,
                    _clientData.UserPreferences.DefaultToSpeaker,
                    _clientData.UserPreferences.UseDataCompression,
                    _clientData.UserPreferences.UseVolumeButtonForPtt,
                    _clientData.UserPreferences.MaintainRadioConnectionOnAppClose,
                    _clientData.UserPreferences.InterruptPhoneConversations,
                    _clientData.UserPreferences.HardwarePttButtonId);

                // Subscribed per view model; the handler reads subSettingsPage.BindingContext
                // rather than the sender.
                settings.PropertyChanged += Aboutsettings_PropertyChanged;

                subSettingsPage.BindingContext = settings;

                // Runs after the new BindingContext has been assigned.
                subSettingsPage.buildUIAfterBindings();
                gatewaySettingsPage.LoadClientData(_clientData);

                // App.CurrentPage records whether the settings were opened with gateway editing or
                // without it.
                if (showGatewayEdit)
                    App.CurrentPage = App.AppPage.AppInfoFromConnection;
                else
                    App.CurrentPage = App.AppPage.AppInfoFromLive;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            settingsHaveChanged = false;  // reset whenever we see the page
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (settingsHaveChanged)
            {
                // Gains are held in millibels and logged in dB by dividing by 100, so RecordGainmB
                // 600 logs as "6dB" and -250 as "-2.5dB"; an automatic gain setting logs "Auto"
                // instead.
                var vm = (SubSettingsPage.AboutSettingsViewModel)subSettingsPage.BindingContext;
                // at least 1 setting has been modified.  Let's log all settings

                Dictionary<string, string> settings = new Dictionary<string, string>();
                // The event carries one combined entry plus one entry per setting, with the same
                // values in both.
                settings.Add("Settings",string.Format("NoiseReduction:{0},MicGain:{1},SpeakerGain:{2},DefaultToSpeaker:{3},UseCompression:{4},UseVolumeButtonForPtt:{5},MaintainRadioConnectionOnAppClose:{6},InterruptPhoneConversations:{7},HardwarePttButtonId:{8}",
                    vm.UseNoiseReductionforVoice ? "Y" : "N", vm.UseMicrophoneAutomaticGainControl ? "Auto" : ((double)vm.RecordGainmB / 100).ToString() + "dB", vm.UseAutomaticGainControl ? "Auto" : ((double)vm.PlaybackGainmB / 100).ToString() + "dB", vm.DefaultToSpeaker ? "Y" : "N", vm.UseDataCompression ? "Y" : "N", vm.UseVolumeButtonForPtt ? "Y" : "N", vm.MaintainRadioConnectionOnAppClose ? "Y" : "N", vm.InterruptPhoneConversations ? "Y" : "N", vm.HardwarePttButtonId));
                settings.Add("NoiseReduction", vm.UseNoiseReductionforVoice ? "Y" : "N");
                settings.Add("MicGain", vm.UseMicrophoneAutomaticGainControl ? "Auto" : ((double)vm.RecordGainmB / 100).ToString() + "dB");
                settings.Add("SpeakerGain", vm.UseAutomaticGainControl ? "Auto" : ((double)vm.PlaybackGainmB / 100).ToString() + "dB");
                settings.Add("DefaultToSpeaker", vm.DefaultToSpeaker ? "Y" : "N");
                settings.Add("UseCompression", vm.UseDataCompression ? "Y" : "N");
                settings.Add("UseVolumeButtonForPtt", vm.UseVolumeButtonForPtt ? "Y" : "N");
                settings.Add("MaintainRadioConnectionOnAppClose", vm.MaintainRadioConnectionOnAppClose ? "Y" : "N");
                settings.Add("InterruptPhoneConversations", vm.InterruptPhoneConversations ? "Y" : "N");
                settings.Add("HardwarePttButtonId", vm.HardwarePttButtonId.ToString());

                Analytics.TrackEvent("Settings Page", settings);
            }
        }

        void Aboutsettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The bound view model is read as a whole so every field can be compared in one pass.
            var settings = (SubSettingsPage.AboutSettingsViewModel)subSettingsPage.BindingContext;

            if (settings != null)
            {

                // Stored data is read fresh on every change; a notification whose values all match
                // what is stored writes nothing.
                ClientData _clientData = client.ReadClientData();
                // Gains are cast to int here and in the write below, matching the stored
                // preference fields they are compared with.
                if (_clientData.UserPreferences.UseNoiseReductionforVoice != settings.UseNoiseReductionforVoice ||
                    _clientData.UserPreferences.RecordGainmB != (int)settings.RecordGainmB ||
                    _clientData.UserPreferences.PlaybackGainmB != (int)settings.PlaybackGainmB ||
                    _clientData.UserPreferences.UseMicAutomaticGainControl != settings.UseMicrophoneAutomaticGainControl ||
                    _clientData.UserPreferences.UseAutomaticGainControl != settings.UseAutomaticGainControl ||
                    _clientData.UserPreferences.DefaultToSpeaker != settings.DefaultToSpeaker ||
                    _clientData.UserPreferences.UseDataCompression != settings.UseDataCompression ||
                    _clientData.UserPreferences.UseVolumeButtonForPtt != settings.UseVolumeButtonForPtt ||
                    _clientData.UserPreferences.MaintainRadioConnectionOnAppClose != settings.MaintainRadioConnectionOnAppClose ||
                    _clientData.UserPreferences.InterruptPhoneConversations != settings.InterruptPhoneConversations ||
                    _clientData.UserPreferences.HardwarePttButtonId != settings.HardwarePttButtonId)
                {
                    // Positional constructor: vibration, Bluetooth and other fields not on this
                    // tab are copied from the stored preferences, so only this tab's settings
                    // change; the argument order must match UserPreferencesData.
                    UserPreferencesData preferences = new UserPreferencesData(_clientData.UserPreferences.VibrateOnRxCall,
                        _clientData.UserPreferences.VibrateOnRxText, _clientData.UserPreferences.CloseConnectionOnAppEnterBackground,
                        settings.UseNoiseReductionforVoice,
                        settings.UseMicrophoneAutomaticGainControl,
                        settings.UseAutomaticGainControl,
                        _clientData.UserPreferences.UseBluetoothPtt,
                        _clientData.UserPreferences.BluetoothPttUuid,
                        _clientData.UserPreferences.BluetoothPttProfileUuid,
                        _clientData.UserPreferences.BluetoothConnectAsServer,
                        _clientData.UserPreferences.BluetoothVendorSpecificHeadset,
                        _clientData.UserPreferences.UseBluetoothBLE,
                        _clientData.UserPreferences.BluetoothBLEServiceUuid,
                        _clientData.UserPreferences.BluetoothBLEDeviceName,
                        (int)settings.RecordGainmB,
                        (int)settings.PlaybackGainmB,
                        settings.DefaultToSpeaker,
                        _clientData.UserPreferences.AllowBluetoothHandsfree,
                        _clientData.UserPreferences.AllowHighQualityBluetooth,
                        settings.UseDataCompression,
                        settings.UseVolumeButtonForPtt,
                        _clientData.UserPreferences.UseBluetoothForAudio,
                        settings.MaintainRadioConnectionOnAppClose,
                        _clientData.UserPreferences.BluetoothAudioConnect_UserHasBeenAsked,
                        settings.InterruptPhoneConversations,
                        settings.HardwarePttButtonId,
                        _clientData.UserPreferences.LegacyGatewayConnectionAccepted);

                    // Gateways are written back as they were read, so this write replaces only the
                    // preferences.
                    ClientData data = new ClientData(_clientData.Gateways, preferences);
                    client.WriteClientData(data);
                    // Cleared again in OnAppearing and read in OnDisappearing.
                    settingsHaveChanged = true;  // at least 1 setting has changed.
                }
            }
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Switching tabs by assigning CurrentPage also runs the CurrentPageChanged handler set up
        /// in the constructor.
        /// </summary>
        public void SelectEditGatewayPage()
        {
            CurrentPage = gatewaySettingsPage;
        }

        public void SelectAppInfoPage()
        {
            CurrentPage = aboutPage;
        }

        public void SelectAppSettingsPage()
        {
            CurrentPage = subSettingsPage;
        }

        /// <summary>
        /// With no ":" or more than one, the default port is used; a non-numeric port after a
        /// single ":" throws from int.Parse.
        /// </summary>
        int parsePortFromAddress(string address)
        {
            // For example "myhost:4000" splits into two parts and gives 4000.
            string[] parts = address.Split(':');
            if (parts.Length == 2)
                return int.Parse(parts[1]);

            return TurboVUIClient.DefaultPort;
        }

        string parseIpFromAddress(string address)
        {
            // Everything before the first ':' is returned, so "myhost:4000" gives "myhost" and a
            // string with no ':' comes back whole.
            string[] parts = address.Split(':');
            return parts[0];
        }

        void SettingsPage_Disappearing(object sender, EventArgs e)
        {
        }
    }
}
