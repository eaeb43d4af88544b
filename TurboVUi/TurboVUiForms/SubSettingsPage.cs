/*
 * Builds a scrollable settings screen in code and wires each control directly to the shared
 * client's preferences and audio settings. buildUI creates the sections in order, and platform
 * checks decide which switches exist. Switches and sliders get binding paths that match the nested
 * view model's property names, while Toggled and ValueChanged handlers write each change to
 * ClientPreferences as it happens. Each gain slider shows its millibel value in dB and is locked
 * at 0 while the matching automatic gain control is on. The hardware PTT switch is left unbound;
 * its handler is attached only in buildUIAfterBindings, and the toggledDisabled flag keeps changes
 * made by code from counting as user toggles.
 */
using System;
using TurboVUiAppController;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace TurboVUiForms
{
    /// <summary>
    /// Controls are kept in fields so that handlers and update methods can reach them after buildUI
    /// returns.
    /// </summary>
    class SubSettingsPage : UIContentPage
    {
        /// <summary>
        /// Holds one value per setting, with names that match the binding paths used in buildUI.
        /// Every setter raises PropertyChanged even when the value did not change, so bound
        /// controls refresh on each assignment.
        /// </summary>
        public class AboutSettingsViewModel : INotifyPropertyChanged
        {
            bool useNoiseReductionforVoice;
            public event PropertyChangedEventHandler PropertyChanged;
            public bool UseNoiseReductionforVoice
            {
                get { return useNoiseReductionforVoice; }
                set { useNoiseReductionforVoice = value; OnChange("UseNoiseReductionforVoice"); }
            }

            bool useMicrophoneAutomaticGainControl;
            public bool UseMicrophoneAutomaticGainControl
            {
                get { return useMicrophoneAutomaticGainControl; }
                set { useMicrophoneAutomaticGainControl = value; OnChange("UseMicrophoneAutomaticGainControl"); }
            }

            bool useAutomaticGainControl;
            public bool UseAutomaticGainControl
            {
                get { return useAutomaticGainControl; }
                set { useAutomaticGainControl = value; OnChange("UseAutomaticGainControl"); }
            }

            /// <summary>
            /// Gains are kept as whole millibels but exposed as double so they can bind to
            /// Slider.Value. The setter truncates toward zero, so 12.7 becomes 12 and -12.7 becomes
            /// -12.
            /// </summary>
            int recordGainmB;
            public double RecordGainmB
            {
                get { return recordGainmB; }
                set { recordGainmB = (int)value; OnChange("RecordGainmB"); }
            }

            int playbackGainmB;
            public double PlaybackGainmB
            {
                get { return playbackGainmB; }
                set { playbackGainmB = (int)value; OnChange("PlaybackGainmB"); }
            }

            bool defaultToSpeaker;
            public bool DefaultToSpeaker
            {
                get { return defaultToSpeaker; }
                set { defaultToSpeaker = value; OnChange("DefaultToSpeaker"); }
            }

            bool useDataCompression;
            public bool UseDataCompression
            {
                get { return useDataCompression; }
                set { useDataCompression = value; OnChange("UseDataCompression");}
            }

            bool useVolumeButtonForPtt;
            public bool UseVolumeButtonForPtt
            {
                get { return useVolumeButtonForPtt; }
                set { useVolumeButtonForPtt = value; OnChange("UseVolumeButtonForPtt"); }
            }

            bool maintainRadioConnectionOnAppClose;
            public bool MaintainRadioConnectionOnAppClose
            {
                get { return maintainRadioConnectionOnAppClose; }
                set { maintainRadioConnectionOnAppClose = value; OnChange("MaintainRadioConnectionOnAppClose"); }
            }

            bool interruptPhoneConversations;
            public bool InterruptPhoneConversations
            {
                get { return interruptPhoneConversations; }
                set { interruptPhoneConversations = value; OnChange("InterruptPhoneConversations"); }
            }

            int hardwarePttButtonId;
            public int HardwarePttButtonId
            {
                get { return hardwarePttButtonId; }
                set { hardwarePttButtonId = value; OnChange("HardwarePttButtonId"); }
            }

            /// <summary>
            /// With no subscribers the event is null and nothing is raised.
            /// </summary>
            void OnChange(string prop)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(prop));
                }
            }

            /// <summary>
            /// The constructor assigns the fields directly rather than going through the
            /// properties, so building the model raises no PropertyChanged.
            /// </summary>
            public AboutSettingsViewModel(bool useNoiseReductionforVoice, bool UseMicrophoneAutomaticGainControl, bool UseAutomaticGainControl, int recordGainmB, int playbackGainmB, bool DefaultToSpeaker, bool UseDataCompression, bool useVolumeButtonForPtt, bool maintainRadioConnectionOnAppClose, bool interruptPhoneConversations, int hardwarePttButtonId)
            {
                this.useNoiseReductionforVoice = useNoiseReductionforVoice;
                this.useMicrophoneAutomaticGainControl = UseMicrophoneAutomaticGainControl;
                this.useAutomaticGainControl =UseAutomaticGainControl;
                this.recordGainmB = recordGainmB;
                this.playbackGainmB = playbackGainmB;
                this.defaultToSpeaker = DefaultToSpeaker;
                this.useDataCompression = UseDataCompression;
                this.useVolumeButtonForPtt = useVolumeButtonForPtt;
                this.maintainRadioConnectionOnAppClose = maintainRadioConnectionOnAppClose;
                this.interruptPhoneConversations = interruptPhoneConversations;
                this.hardwarePttButtonId = hardwarePttButtonId;
            }
        }

        /// <summary>
        /// The shared client supplies the platform name; the other settings are read and written
        /// through TurboVUIClient.Instance.
        /// </summary>
        TurboVUIClient client;
        /// <summary>
        /// Switch fields for platform-specific sections stay null when their section is not built,
        /// for example chkDefaultToSpeaker on Android and chkUseNoiseReductionforVoice elsewhere.
        /// Any new code that touches them must repeat the same platform check.
        /// </summary>
        Switch chkUseHardwarePtt;
        Switch chkUseNoiseReductionforVoice;
        Switch chkUseMicAutomaticGainControl;
        Switch chkUseAutomaticGainControl;
        Switch chkUseDataCompression;
        Switch chkDefaultToSpeaker;
        Switch chkMaintainRadioConnectionOnAppClose;
        Switch chkInterruptPhoneConversations;
        Label lblPlaybackGain;
        Slider recordGain;
        Label lblRecordGain;
        Slider playbackGain;
        Label lblHardwarePttText;
        Slider HardwarePttId;
        /// <summary>
        /// toggledDisabled is raised while code itself changes chkUseHardwarePtt, so the Toggled
        /// that the change fires is ignored. isInitialToggle keeps the noise reduction switch's
        /// first Toggled, raised by its binding, out of analytics.
        /// </summary>
        bool toggledDisabled = false;
        bool isInitialToggle = true;

        /// <summary>
        /// The constructor sets no BindingContext, so the binding paths resolve only once one is
        /// assigned to the page.
        /// </summary>
        public SubSettingsPage(TurboVUIClient appController)
        {
            Title = "Settings";
            this.Icon = (FileImageSource)"info.png";
            client = appController;
            buildUI();
        }

        void buildUI()
        {
            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(10, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            ////begin PTT Options
            if (TurboVUIClient.Instance.AltPttSources.SupportsHardwarePttButton)
            {
                // The PTT section is built only when hardware PTT is supported. Otherwise
                // chkUseHardwarePtt, lblHardwarePttText and HardwarePttId stay null, and
                // buildUIAfterBindings skips them.
                CreateWhiteSpace(layout, 30);
                CreateHeading("PTT Options", layout);

                // No binding path is passed, so this switch is driven only by the code here and by
                // its handler.
                chkUseHardwarePtt = CreateCheckBox(layout, "Use Hardware PTT Button", null);
                int hardwareButtonId = TurboVUIClient.Instance.ClientPreferences.HardwarePttButtonId;
                // Copies the stored id into AltPttSources so that getPttButtonText and the Toggled
                // handler, which both read AltPttSources, start from the saved button.
                TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId = hardwareButtonId;
                // Any id above 0 counts as a configured button; 0 or a negative id means none.
                if (hardwareButtonId > 0)
                {
                    chkUseHardwarePtt.IsToggled = true;
                }
                else
                {
                    chkUseHardwarePtt.IsToggled = false;
                }

                lblHardwarePttText = new Label()
                {
                    Text = "",
                    FontSize = 12,
                    TextColor = Color.Gray
                };

                // This hidden slider only carries the button id. Slider clamps its value to
                // 0..186, so an id of 200 would be held as 186.
                HardwarePttId = new Slider()
                {
                    Minimum = 0,
                    Maximum = 186,
                    IsVisible = false
                };
                HardwarePttId.Value = hardwareButtonId;
                HardwarePttId.SetBinding(Slider.ValueProperty, "HardwarePttButtonId");

                // Must run after lblHardwarePttText and HardwarePttId exist, because it writes to
                // both.
                getPttButtonText();

                layout.Children.Add(lblHardwarePttText);
                layout.Children.Add(HardwarePttId);
            }
            ////end PTT Options


            ////begin Microphone
            CreateHeading("Microphone", layout);

            // The platform is matched by exact string, so noise reduction is offered only when
            // DevicePlatform is "Android".
            if (client.DeviceNativeCall.DevicePlatform == "Android")
            {
                chkUseNoiseReductionforVoice = CreateCheckBox(layout, "Use noise reduction for voice", "UseNoiseReductionforVoice");

                isInitialToggle = true;
                // The preference is written on every Toggled, including the first, which only
                // stores the bound value again; only the analytics call skips it.
                chkUseNoiseReductionforVoice.Toggled += (sender, e) =>
                {
                    //Ignore first toggle since it is bound
                    if (isInitialToggle == false)
                    {
                        Analytics.TrackEvent("Use Noise Reduction Toggle");
                    }
                    isInitialToggle = false;
                    TurboVUIClient.Instance.ClientPreferences.UseNoiseReductionforVoice = chkUseNoiseReductionforVoice.IsToggled;
                };

            }
            chkUseMicAutomaticGainControl = CreateCheckBox(layout, "Use microphone automatic gain control", "UseMicrophoneAutomaticGainControl");
            // Turning AGC on runs UpdateRecordGainUI, which zeroes and disables the gain slider.
            // That zeroing raises ValueChanged, so the stored RecordGainmB also becomes 0.
            chkUseMicAutomaticGainControl.Toggled += (sender, e) =>
            {
                TurboVUIClient.Instance.ClientPreferences.UseMicAutomaticGainControl = chkUseMicAutomaticGainControl.IsToggled;
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateRecordGainUI();
                });
            };

            CreateWhiteSpace(layout, 10);
            lblRecordGain = new Label
            {
                TextColor = Color.FromRgb(0.25, 0.25, 0.25),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The range is -300 to 2000 mB, shown as -3.0 to 20.0 dB.
            recordGain = CreateSlider(lblRecordGain, layout, -300, 2000, "RecordGainmB");
            // Setting Value starts the slider from the saved preference; a value outside the range
            // is clamped.
            recordGain.Value = TurboVUIClient.Instance.ClientPreferences.RecordGainmB;
            if (client.DeviceNativeCall.DevicePlatform == "Android")
            {
                recordGain.BackgroundColor = Color.FromRgb(0.95, 0.95, 0.95);
            }

            recordGain.ValueChanged += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateRecordGainUI();
                });
                // The cast truncates, so a slider value of 1234.9 is stored as 1234 mB.
                TurboVUIClient.Instance.ClientPreferences.RecordGainmB = (int)recordGain.Value;
            };

            // Can run only after both the AGC switch and the slider exist, since it reads the
            // switch and writes to the slider and its label.
            UpdateRecordGainUI();
            ////end Microphone

            ////begin Speaker
            CreateWhiteSpace(layout, 30);
            CreateHeading("Speaker", layout);

            // Speaker phone is offered only on platforms other than Android.
            if (client.DeviceNativeCall.DevicePlatform != "Android")
            {
                chkDefaultToSpeaker = CreateCheckBox(layout, "Use Speaker Phone", "DefaultToSpeaker");
                chkDefaultToSpeaker.Toggled += (sender, e) =>
                {
                    TurboVUIClient.Instance.ClientPreferences.DefaultToSpeaker = chkDefaultToSpeaker.IsToggled;
                };
            }

            chkUseAutomaticGainControl = CreateCheckBox(layout, "Use playback automatic gain control", "UseAutomaticGainControl");
            // Mirrors the microphone AGC handler: turning it on zeroes the playback slider, which
            // then stores 0 in PlaybackGainmB through ValueChanged.
            chkUseAutomaticGainControl.Toggled += (sender, e) =>
            {
                TurboVUIClient.Instance.ClientPreferences.UseAutomaticGainControl = chkUseAutomaticGainControl.IsToggled;
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdatePlaybackGainUI();
                });
            };

            CreateWhiteSpace(layout, 10);
            lblPlaybackGain = new Label
            {
                TextColor = Color.FromRgb(0.25, 0.25, 0.25),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            // The range is -3000 to 2000 mB, that is -30.0 to 20.0 dB, which reaches further down
            // than the microphone slider.
            playbackGain = CreateSlider(lblPlaybackGain, layout, -3000, 2000, "PlaybackGainmB");
            playbackGain.Value = TurboVUIClient.Instance.ClientPreferences.PlaybackGainmB;
            if (client.DeviceNativeCall.DevicePlatform == "Android")
            {
                playbackGain.BackgroundColor = Color.FromRgb(0.95, 0.95, 0.95);
            }

            playbackGain.ValueChanged += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdatePlaybackGainUI();
                });
                TurboVUIClient.Instance.ClientPreferences.PlaybackGainmB = (int)playbackGain.Value;
            };

            // Sets the initial playback label text and enabled state from the AGC switch and
            // slider value.
            UpdatePlaybackGainUI();
            ////end Speaker

            ////begin Compression
            CreateWhiteSpace(layout, 30);
            CreateHeading("Compression", layout);

            chkUseDataCompression = CreateCheckBox(layout, "Use Data Compression", "UseDataCompression");
            // The preference and the live codec change together. On selects GSM, off selects
            // uncompressed PCM.
            chkUseDataCompression.Toggled += (sender, e) =>
            {
                TurboVUIClient.Instance.ClientPreferences.UseDataCompression = chkUseDataCompression.IsToggled;
                if (chkUseDataCompression.IsToggled == true)
                {
                    TurboVUIClient.Instance.ClientController.Settings.AudioCodec = TurboVUi.AudioFormatCompression.GSM;
                }
                else
                {
                    TurboVUIClient.Instance.ClientController.Settings.AudioCodec = TurboVUi.AudioFormatCompression.INTERNAL_PCM;
                }
            };

            Label lblDataCompression = new Label
            {
                Text = "Data compression will improve network connectivity issues while reducing the audio quality.",
                FontSize = 12,
                TextColor = Color.Gray
            };
            layout.Children.Add(lblDataCompression);
            ////end Compression
            if (client.DeviceNativeCall.DevicePlatform == "Android")
            {
                // The connection and call interrupt options are built only on Android, and each
                // switch writes its preference on every Toggled.
                CreateWhiteSpace(layout, 30);
                CreateHeading("Radio Connection", layout);
                chkMaintainRadioConnectionOnAppClose = CreateCheckBox(layout, "Maintain Connection On App Close", "MaintainRadioConnectionOnAppClose");
                chkMaintainRadioConnectionOnAppClose.Toggled += (sender, e) =>
                {
                    TurboVUIClient.Instance.ClientPreferences.MaintainRadioConnectionOnAppClose = chkMaintainRadioConnectionOnAppClose.IsToggled;
                };

                Label lblMaintainRadioConnectionOnAppClose = new Label
                {
                    Text = "When RadioPro Talk is closed, radio connectivity will continue unless this feature is turned off.",
                    FontSize = 12,
                    TextColor = Color.Gray
                };
                layout.Children.Add(lblMaintainRadioConnectionOnAppClose);

                CreateWhiteSpace(layout, 30);
                CreateHeading("Call Interrupt", layout);
                chkInterruptPhoneConversations = CreateCheckBox(layout, "Interrupt Phone Conversations", "InterruptPhoneConversations");
                chkInterruptPhoneConversations.Toggled += (sender, e) =>
                {
                    TurboVUIClient.Instance.ClientPreferences.InterruptPhoneConversations = chkInterruptPhoneConversations.IsToggled;
                };

                Label lblInterruptPhoneConversations = new Label
                {
                    Text = "Radio will interrupt phone.",
                    FontSize = 12,
                    TextColor = Color.Gray
                };
                layout.Children.Add(lblInterruptPhoneConversations);

            }

            // The layout is wrapped in a ScrollView so sections below the screen height can still
            // be reached.
            ScrollView scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = layout
            };

            Content = scrollView;
        }

        /// <summary>
        /// Meant to run once the page's bindings are in place. Removing the handler before adding
        /// it keeps ChkUseHardwarePtt_Toggled attached only once, even if this method runs again,
        /// so one toggle never starts two configurations.
        /// </summary>
        public void buildUIAfterBindings()
        {
            // The binding has raised its Toggled by now, if it raised one; the next one is the user's.
            isInitialToggle = false;
            if (TurboVUIClient.Instance.AltPttSources.SupportsHardwarePttButton)
            {
                chkUseHardwarePtt.Toggled -= ChkUseHardwarePtt_Toggled;
                chkUseHardwarePtt.Toggled += ChkUseHardwarePtt_Toggled;
            }
        }

        /// <summary>
        /// The label text and the hidden slider both come from AltPttSources rather than
        /// ClientPreferences, so they reflect the id the PTT source currently holds.
        /// </summary>
        void getPttButtonText()
        {
            string pttButtonText = "";
            int hardwareButtonId = TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId;

            if (hardwareButtonId > 0)
            {
                pttButtonText = TurboVUIClient.Instance.AltPttSources.HardwarePttButtonName;
                HardwarePttId.Value = hardwareButtonId;
            }
            else
            {
                pttButtonText = "PTT Hardware Button not set.";
                HardwarePttId.Value = 0;
            }

            lblHardwarePttText.Text = pttButtonText;
        }

        /// <summary>
        /// When the user flips the switch and a button is set, the button is cleared at once.
        /// Otherwise native button configuration starts, and the result arrives through
        /// OnConfigHardwarePttButtonComplete. Setting IsToggled here raises Toggled again
        /// synchronously; toggledDisabled makes that nested call do nothing.
        /// </summary>
        void ChkUseHardwarePtt_Toggled(object sender, ToggledEventArgs e)
        {
            if (!toggledDisabled)
            {
                toggledDisabled = true;

                if (TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId > 0)
                {
                    TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId = 0;
                    chkUseHardwarePtt.IsToggled = false;
                    getPttButtonText();
                }
                else
                {
                    // Subscribed just before configuration starts. The completion handler
                    // unsubscribes itself, so each toggle-on gets one completion call, and until
                    // it arrives the switch stays on.
                    TurboVUIClient.Instance.DeviceNativeCall.OnConfigHardwarePttButtonComplete += DeviceNativeCall_OnConfigHardwarePttButtonComplete;
                    TurboVUIClient.Instance.DeviceNativeCall.configHardwarePttButton();
                }

                // Reset as soon as the call returns, whether configuration has finished or is
                // still pending.
                toggledDisabled = false;

            }
        }

        /// <summary>
        /// Runs once per configuration. It saves the id that the native side put in AltPttSources
        /// to ClientPreferences, refreshes the label and sets the switch to match, with
        /// toggledDisabled raised so these changes are not treated as user toggles.
        /// </summary>
        async void DeviceNativeCall_OnConfigHardwarePttButtonComplete()
        {
            TurboVUIClient.Instance.DeviceNativeCall.OnConfigHardwarePttButtonComplete -= DeviceNativeCall_OnConfigHardwarePttButtonComplete;
            int hardwareButtonId = TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId;
            toggledDisabled = true;

            TurboVUIClient.Instance.ClientPreferences.HardwarePttButtonId = hardwareButtonId;

            getPttButtonText();

            // A result of 0 or below means no button was chosen, so the switch is turned back off.
            if (hardwareButtonId > 0)
            {
                chkUseHardwarePtt.IsToggled = true;
                // When accessibility is off, the alert is awaited before the system settings open.
                // toggledDisabled stays true until then, so switch changes made during the alert
                // are ignored.
                if (TurboVUIClient.Instance.DeviceNativeCall.isAccessibilityEnabled == false)
                {
                    await DisplayAlert("Accessibility Settings", "Please turn ON RadioPro Talk Accessibility to allow push-to-talk while the app is in the background.", "OK");
                    TurboVUIClient.Instance.DeviceNativeCall.openAccessibilitySettings();
                }

            }
            else
            {
                chkUseHardwarePtt.IsToggled = false;
            }

            toggledDisabled = false;
        }

        /// <summary>
        /// With microphone AGC on, the slider is forced to 0 and disabled. With it off, the slider
        /// is re-enabled at the value it holds, which is 0 if AGC had been on.
        /// </summary>
        void UpdateRecordGainUI()
        {
            if (chkUseMicAutomaticGainControl.IsToggled == true)
            {
                recordGain.Value = 0;
                recordGain.IsEnabled = false;
            }
            else
            {
                recordGain.IsEnabled = true;
            }

            // Shows one decimal place by truncation. 1234 mB gives 123.4, cast to 123, then
            // divided to 12.3 dB; -305 gives -30.5, cast toward zero to -30, and is shown as -3
            // dB.
            lblRecordGain.Text = $"Microphone Gain: {(Int32)(recordGain.Value / 10 ) / 10f} dB";
        }

        void UpdatePlaybackGainUI()
        {
            if (chkUseAutomaticGainControl.IsToggled == true)
            {
                playbackGain.Value = 0;
                playbackGain.IsEnabled = false;
            }
            else
            {
                playbackGain.IsEnabled = true;
            }

            // Uses the same truncation as the microphone label, so -2999 mB becomes -299.9, then
            // -299, and is shown as -29.9 dB.
            lblPlaybackGain.Text = $"Playback Gain: {(Int32)(playbackGain.Value / 10) / 10f} dB";
        }

        void CreateHeading(string header, StackLayout layout)
        {
            Label lblLanguage = new Label
            {
                Text = header,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Gray
            };
            // The int overload of FromRgb takes 0 to 255 per channel, unlike the 0 to 1 doubles
            // used elsewhere on this page, which gives a light grey band.
            StackLayout childLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 0, 10),
                Children = { lblLanguage },
                BackgroundColor = Color.FromRgb(233, 233, 233)
            };
            layout.Children.Add(childLayout);
            // Each heading is followed by a 10-unit gap.
            CreateWhiteSpace(layout, 10);
        }

        void CreateWhiteSpace(StackLayout layout, int height)
        {
            // A transparent spacer; setting both height requests keeps the stack from shrinking it
            // below the requested height.
            BoxView box = new BoxView
            {
                HeightRequest = height,
                MinimumHeightRequest = height,
                BackgroundColor = Color.Transparent
            };
            layout.Children.Add(box);
        }

        /// <summary>
        /// Builds a switch with a tappable caption and returns the switch so callers can attach
        /// Toggled handlers. A null or empty binding leaves the switch unbound.
        /// </summary>
        Switch CreateCheckBox(StackLayout mainLayout, string text, string binding)
        {
            Switch chkBox = new Switch
            {
                IsToggled = false,
                Opacity = 1,
            };

            if (!string.IsNullOrEmpty(binding))
            {
                chkBox.SetBinding(Switch.IsToggledProperty, binding);
            }

            Label label = new Label
            {
                Text = text,
                TextColor = Color.FromRgb(0.25, 0.25, 0.25),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Tapping the caption flips the switch, which raises Toggled just as a tap on the
            // switch itself would.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                chkBox.IsToggled = chkBox.IsToggled == true ? false : true;
            };
            label.GestureRecognizers.Add(tapGestureRecognizer);

            StackLayout stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 0, 5, 0)
            };
            stackLayout.Children.Add(chkBox);
            stackLayout.Children.Add(label);
            mainLayout.Children.Add(stackLayout);
            return chkBox;
        }

        Slider CreateSlider(Label valueLabel, StackLayout mainLayout, double minValue, double maxValue, string binding)
        {
            // Minimum is assigned while Maximum is still the default 1, so a minValue of 1 or
            // above would be rejected. Every range used here starts below 0.
            Slider slider = new Slider
            {
                Minimum = minValue,
                Maximum = maxValue,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The binding path names a view model property that holds millibels, such as
            // RecordGainmB.
            slider.SetBinding(Slider.ValueProperty, binding);

            StackLayout sublayout = new StackLayout();
            sublayout.Children.Add(valueLabel);
            sublayout.Children.Add(slider);

            mainLayout.Children.Add(sublayout);
            return slider;
        }
    }
}
