/*
 * Acts as the app's launcher activity. On creation it starts App Center, reports and rethrows
 * unhandled exceptions, asks for battery and background-data exemptions, keeps the app awake,
 * requests mic and location permissions, and loads the Forms app. Key events are mapped to
 * push-to-talk down and up for a configured hardware key, and a dialog learns that key's code
 * while InHardwarePttConfig keeps key presses away from push-to-talk. Permission results can lead
 * to a retry dialog or, once the user declines for good, to clearing the bCheck flags. Connection
 * status drives a local notification, and pause and resume report background and foreground to the
 * client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Threading.Timer;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using DrabeLio.Core.Client;
using DrabeLio.Core.Client.Managers;

using PerpetualEngine.Storage;

using TurboVUiAppController;

using TurboVUiForms;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Droid
{
	/// <summary>
	/// Because the launch mode is SingleTop, relaunching the activity while it is on top delivers
	/// the intent to OnNewIntent instead of creating a new instance.
	/// </summary>
	[Activity(Label = "Talk",
		MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
	[IntentFilter(new[] {Intent.ActionMain}, Categories = new[] {Intent.CategoryDefault, Intent.CategoryLauncher})]

	public class MainActivity : FormsApplicationActivity, ActivityCompat.IOnRequestPermissionsResultCallback, IDialogInterfaceOnKeyListener
	{
		#region Initialization related data/objects
		// This flag and bCheckLocPermission are cleared once the user declines a permission for
		// good; after that GetPermissions still reports the permission as missing but stops
		// requesting it.
		private bool bCheckMicPermission = true;
		private bool bCheckLocPermission = true;
		private bool bCheckCameraPermission = true;
		private bool bCheckStoragePermission = true;
		// Stays null until the end of OnCreate.
		public static MainActivity Instance = null;
		private AlertDialog hardwarePttConfigAlert = null;
		// A new source is made for each dialog; setHardwarePtt completes it with true only when a
		// nonzero key code was saved.
		private TaskCompletionSource<bool> hardwarePttConfigTaskCompletion;
		private Spinner numberSpinner;
		// Static, so the PowerManager fetched once is reused by later instances.
		private static PowerManager pm = null;
		// Counter used by the background timer; taken modulo 6, it picks one of six notification
		// ids.
		private static int BACKGROUND_NOTIFICATION_ITERATION = 1;
		// Built in order from 0 upward, so an entry's index equals its key code, and IndexOf turns
		// a key code straight into a spinner position.
		private List<string> pttKeycodeValues;
		private NavigationPage page;
		// One id for every connection notice, so cancelling with it clears whichever notice was
		// posted last.
		private const int notificationId = TurboVUIClient.NotificationID_Connection;
		// Guards every use of backgroundTimer, which OnCreate creates only when this is true.
		private bool bUseTimer;
		private Timer backgroundTimer;
		// Period in milliseconds, 30 s, at which OnPause restarts the background timer.
		private const int BACKGROUNDTIMER_INTERVAL = 30000;
		// Base id for background notices; with the modulo-6 counter the ids run from 500 to 505.
		private const int BACKGROUNDTIMER_NOTIFICATION = 500;

		// Returns a task that completes when OK or Cancel is pressed: true if a nonzero key code
		// was saved, false otherwise.
		internal Task<bool> ShowHardwarePttConfigDialog()
		{
			// Turn PTT button recognition OFF (get it out of our way for the config process)
			TurboVUIClient.Instance.AltPttSources.InHardwarePttConfig = true;
			hardwarePttConfigTaskCompletion = new TaskCompletionSource<bool>();
			pttKeycodeValues = new List<string>();

			// Offers keycodes 0 to 288; a key outside this range gives IndexOf of -1 when it is
			// pressed, and OK then saves no key.
			for (int i = 0; i <= 288; i++)
			{
				pttKeycodeValues.Add(i.ToString());
			}

			var arrList = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, pttKeycodeValues);
			arrList.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

			// Add the spinner into the view of the alert
			var builder = new AlertDialog.Builder(this);
			// Only OK or Cancel ends configuration, so a tap outside must not close the dialog.
			builder.SetCancelable(false);
			// OK saves the key code now selected in the spinner; Cancel clears the hardware button
			// to 0.
			builder.SetPositiveButton("OK", HardwarePttSettingsOkAction);
			builder.SetNegativeButton("Cancel", HardwarePttSettingsCancelAction);
			hardwarePttConfigAlert = builder.Create();
			hardwarePttConfigAlert.SetTitle("Hardware PTT");
			hardwarePttConfigAlert.SetMessage("Press the PTT button.");
			// Key presses sent to the dialog go to OnKey, which moves the spinner the same way
			// OnKeyDown and OnKeyUp do.
			hardwarePttConfigAlert.SetOnKeyListener(this);


			numberSpinner = new Spinner(this);
			numberSpinner.Adapter = arrList;
			numberSpinner.SetGravity(GravityFlags.CenterHorizontal);
			// Index 0, so the dialog starts on key code 0, which OK treats as no button.
			numberSpinner.SetSelection(pttKeycodeValues.IndexOf("0"));
			numberSpinner.SetPadding(10, 0, 10, 0);

			var linearLayout = new LinearLayout(this);
			linearLayout.SetGravity(GravityFlags.CenterHorizontal);
			linearLayout.AddView(numberSpinner);
			hardwarePttConfigAlert.SetView(linearLayout);
			hardwarePttConfigAlert.Show();

			// Completed from setHardwarePtt, which runs on the OK or Cancel path.
			return hardwarePttConfigTaskCompletion.Task;
		}

		private void HardwarePttSettingsOkAction(object sender, DialogClickEventArgs e)
		{
			// Acts only while configuration is still on, so a button callback after setHardwarePtt
			// has already run does nothing.
			if (TurboVUIClient.Instance.AltPttSources.InHardwarePttConfig)
			{
				int ptt = 0;

				if (numberSpinner != null)
				{
					// No selection (position -1) gives null, TryParse then fails, and 0 is used.
					// For example, pressing a key with code 24 selects position 24, and OK then
					// saves 24.
					string pttNumber = numberSpinner.SelectedItemPosition >= 0 ? pttKeycodeValues[numberSpinner.SelectedItemPosition] : null;

					if(!int.TryParse(pttNumber, out ptt))
					{
						ptt = 0;
					}
				}

				setHardwarePtt(ptt);
			}
		}

		private void HardwarePttSettingsCancelAction(object sender, DialogClickEventArgs e)
		{
			if (TurboVUIClient.Instance.AltPttSources.InHardwarePttConfig)
			{
				setHardwarePtt(0);
			}
		}

		// Saves a positive code as the hardware PTT button, or clears the button for 0 or a
		// negative code. It then leaves configuration mode, completes the task and closes the
		// dialog.
		private void setHardwarePtt(int newKeyCode)
		{
			bool changed = false;

			if (newKeyCode > 0)
			{
				TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId = newKeyCode;
				changed = true;
			}
			else
			{
				TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId = 0;
			}

			// Set PTT Recognition to Normal
			TurboVUIClient.Instance.AltPttSources.InHardwarePttConfig = false;

			if (hardwarePttConfigTaskCompletion != null)
			{
				// SetResult may complete a task only once; the InHardwarePttConfig checks in both
				// button handlers keep a second call from getting here.
				hardwarePttConfigTaskCompletion.SetResult(changed);
			}

			if (hardwarePttConfigAlert != null)
			{
				// Dismiss hard PTT dialog.
				hardwarePttConfigAlert.Cancel();
			}
		}

		// Order matters: App Center starts first, so crash tracking covers the rest of startup;
		// SimpleStorage gets its context and Forms.Init runs before LoadApplication builds the
		// Forms app; the instance is published last.
		protected override void OnCreate(Bundle bundle)
		{
			AppCenter.Start("<APP_CENTER_APP_SECRET>", typeof(Analytics), typeof(Crashes));

			InitCalendarCrashFix();
			base.OnCreate(bundle);

			SimpleStorage.SetContext(ApplicationContext);

			// Unhandled exceptions from both the .NET domain and the Android runtime go to
			// HandleException, which reports them and then rethrows.
			AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
			{
				if (e.ExceptionObject is Exception)
					HandleException(e.ExceptionObject as Exception);
			};
			AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) =>
			{
				HandleException(e.Exception);
			};

			CheckBatteryOptimization();
			TurboVUIAndroidApplication app = (TurboVUIAndroidApplication)Application;
			Console.WriteLine("Starting foreground service.");
			app.KeepAppAwake();
			// 3 sets bit 1 (microphone) and bit 2 (location), so both are checked and any missing
			// ones are requested.
			GetPermissions(3, true);
			Forms.Init(this, bundle);

			// Created with infinite due time and period, so it stays idle until OnPause starts it.
			if (bUseTimer)
			{
				backgroundTimer = new Timer(runbackgroundTimerFunction,
					null,
					Timeout.Infinite,
					Timeout.Infinite);
			}
			
			LoadApplication(new FormsApp());

			// Do API init stuff (xam)
			TurboVUIClient.Instance.BluetoothManager.Init(this);
			// Subscribed after LoadApplication, so status changes from then on update the
			// connection notification.
			TurboVUIClient.Instance.ClientController.Session.ConnectionStatusChanged += OnConnectionStatusChanged;
			Instance = this;
		}

		// On Android 6 and later, opens the system prompt that exempts this package from battery
		// optimization if it is not already exempt. On Android 7 and later, if background data is
		// restricted, it asks the user and, on YES, opens that app's data-restriction settings.
		public void CheckBatteryOptimization()
		{
			string packageName = PackageName;
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				// Battery optimization
				if (pm == null)
					pm = (PowerManager)GetSystemService(PowerService);
				if (!pm.IsIgnoringBatteryOptimizations(packageName))
				{
					Intent intent = new Intent();
					intent.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
					// The package URI tells the settings screen which app the request is for.
					intent.SetData(Android.Net.Uri.Parse("package:" + packageName));
					StartActivity(intent);
				}
			}

			if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
			{
				// Background data
				Android.Net.ConnectivityManager cm = (Android.Net.ConnectivityManager)GetSystemService(ConnectivityService);
				if (cm.RestrictBackgroundStatus == Android.Net.RestrictBackgroundStatus.Enabled)
				{
					// Background data is blocked, intent appropriately.
					AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetTitle("Background Data Usage");
					builder.SetMessage("Background data is blocked, and mobile data usage may be restricted for ObleRo Talk.\n\n  Please enable the following:\n  * Allow background data usage.\n  * Allow unrestricted data usage.\n\nOpen settings now?");
					builder.SetPositiveButton("YES", delegate (object senderAlert, DialogClickEventArgs args)
					{
						Intent intent = new Intent();
						intent.SetAction(Android.Provider.Settings.ActionIgnoreBackgroundDataRestrictionsSettings);
						intent.SetData(Android.Net.Uri.Parse("package:" + packageName));
						StartActivity(intent);
					});
					builder.SetNegativeButton("NO", delegate (object senderAlert, DialogClickEventArgs args)
					{
						// do nothing
					});
					AlertDialog dialog = builder.Create();
					dialog.Show();
				}
			}
		}

		// While configuring, every key release only moves the spinner and is consumed. Otherwise a
		// release of the configured key ends push-to-talk, and any other key goes to the base
		// class. For example, with HardwarePttButtonId 24, releasing key 24 calls PTTUp.
		public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			// Configuration of hardware PTT.
			if (TurboVUIClient.Instance.AltPttSources.InHardwarePttConfig)
			{
				if (numberSpinner != null)
				{
					// Key codes above 288 are not in the list, so IndexOf returns -1 for them.
					numberSpinner.SetSelection(pttKeycodeValues.IndexOf(((int)keyCode).ToString()));
				}

				return true;
			}

			// Use of hardware PTT.
			if ((TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId != 0) //There is a hardware set in TurboVUIClient
				&& ((int)keyCode == TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId)) // The button pressed is the PTT of the Hardware
			{
				TurboVUIClient.Instance.PTTUp(this ,"OnKeyUp()");
				return true;
			}
			return base.OnKeyUp(keyCode, e);
		}

		// Mirrors OnKeyUp: pressing the configured key starts push-to-talk with PTTDown, and the
		// matching release in OnKeyUp ends it.
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			// Configuration & use of hardware PTT.
			if (TurboVUIClient.Instance.AltPttSources.InHardwarePttConfig)
			{
				if (numberSpinner != null)
				{
					numberSpinner.SetSelection(pttKeycodeValues.IndexOf(((int)keyCode).ToString()));
				}

				return true;
			}

			if ((TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId != 0) //There is a hardware set in TurboVUIClient
				&& ((int)keyCode == TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId)) // The button pressed is the PTT of the Hardware
			{
				TurboVUIClient.Instance.PTTDown(this, "OnKeyDown()");
				return true;
			}
			return base.OnKeyDown(keyCode, e);
		}

		// Listener for keys sent to the configuration dialog; returning false outside
		// configuration lets the dialog handle the key as usual.
		public bool OnKey(IDialogInterface dialog, [GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			// Used for getting keycode from Samsung A70 device.
			if (TurboVUIClient.Instance.AltPttSources.InHardwarePttConfig)
			{
				if (numberSpinner != null)
				{
					numberSpinner.SetSelection(pttKeycodeValues.IndexOf(((int)keyCode).ToString()));
				}

				return true;
			}

			return false;
		}
		#endregion

		#region checkPermissions & methods related to it

		// requestCode is a bit mask: bit 1 asks about the microphone and bit 2 about location. The
		// method returns true only if every asked-about permission is granted. Missing ones are
		// requested only while their bCheck flag is set, only when AskForMissingPermissions is
		// true, and only on Android 6 or later. Example: with code 3, mic granted and location
		// missing, it returns false and requests both location permissions with code 3.
		public bool GetPermissions(int requestCode, bool AskForMissingPermissions)
		{
			var permissionsNeeded = new List<string>();
			bool ret = true;

			if ((requestCode & 1) == 1 && ContextCompat.CheckSelfPermission(this, Manifest.Permission.RecordAudio) != Permission.Granted)
			{
				ret = false;
				if (bCheckMicPermission)
				{
					permissionsNeeded.Add(Manifest.Permission.RecordAudio);
				}
			}

			if ((requestCode & 2) == 2)
			{
				// Both location permissions must be granted; if either one is missing, both are
				// requested together.
				bool coarseLoc = ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) == Permission.Granted;
				bool fineLoc = ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) == Permission.Granted;
				if (!coarseLoc || !fineLoc)
				{
					ret = false;
					if (bCheckLocPermission)
					{
						permissionsNeeded.Add(Manifest.Permission.AccessCoarseLocation);
						permissionsNeeded.Add(Manifest.Permission.AccessFineLocation);
					}
				}
			}

			if (permissionsNeeded.Count > 0)
			{
				if (AskForMissingPermissions && Build.VERSION.SdkInt >= BuildVersionCodes.M)
				{
					// The same mask comes back in OnRequestPermissionsResult, which uses it to
					// tell which groups were asked for.
					ActivityCompat.RequestPermissions(this, permissionsNeeded.ToArray(), requestCode);
				}
			}
			return ret;
		}

		// Walks the permission names and results as parallel arrays. A denied permission that may
		// still be asked for again gets a retry dialog; a permission denied for good clears its
		// bCheck flag, so GetPermissions stops requesting it.
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			bool bLocationPermissionResult = false;
			bool bMicPermissionResult = false;
			Console.WriteLine("OnRequestPermissionsResult: requestCode = " + requestCode.ToString());
			for(int iLoop=0;iLoop<permissions.Length;iLoop++)
			{
				var permission = permissions[iLoop];
				var result = grantResults[iLoop];
				if (permission == Manifest.Permission.RecordAudio && (requestCode & 1) == 1)       //Permission Mic - Granted or Denied Dialog window
				{
					if (result == Permission.Granted)
					{
						Console.WriteLine("Microphone Permission granted");
					}
					else
					{
						// True when the user denied the permission but Android still allows asking
						// again.
						if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.RecordAudio))
						{
							// Used for the text shown, not an error
							showPermissionRetryAlertDialog(1, "ObleRo Talk needs the 'Record Audio' permission so that the app can transmit audio when the Push-To-Talk button is pressed. " +
								"Are you sure you want to deny this permission?",
								new EventHandler<DialogClickEventArgs>((sender, args) =>
								{
									bCheckMicPermission = false;
									showAlertDialog("ObleRo Talk Permissions", "You have chosen to not enable the Microphone for this application. In order to use the Push-To-Talk button "
										+ "in the future, you must enable the microphone for the 'Talk' application in the Android Application Manager.");
								}));
						}
						else
						{
							// Used when the user hard-denies or when hard-denied & user taps allow.
							bCheckMicPermission = false;
						}
					}
				}
				if (permission == Manifest.Permission.AccessCoarseLocation || permission == Manifest.Permission.AccessFineLocation)        //Permission location - Granted or not Granted
				{
					if ((requestCode & 2) == 2 && !bLocationPermissionResult) // Stops the message, because both dialogs are the same.
					{
						// Only the first location entry in the results is used, so the two
						// location permissions produce one dialog, not two.
						bLocationPermissionResult = true;

						if (result == Permission.Granted)
						{
							Console.WriteLine("Location permission granted.");
						}
						else if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.AccessCoarseLocation) || ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.AccessFineLocation))
						{
							showPermissionRetryAlertDialog(2, "ObleRo Talk needs the 'Location' permission so that the app can transmit GPS information to the gateway. " +
								"Are you sure you want to deny this permission?",
								new EventHandler<DialogClickEventArgs>((sender, args) =>
								{
									bCheckLocPermission = false;
									showAlertDialog("ObleRo Talk Permissions", "You have chosen to not enable the location permission for this application. In order transmit GPS information to the gateway, " +
										"you must enable the Location permission for the 'Talk' application in the Android Application Manager.");
								}));
						}
						else
						{
							bCheckLocPermission = false;
						}
					}
				}
			}
		}

		// Not cancelable, so the user must choose. "I'M SURE" runs the handler, which clears the
		// flag and explains how to enable the permission later; "RE-TRY" calls GetPermissions
		// again with the same bits, which can lead back here.
		private void showPermissionRetryAlertDialog(int requestCode, String retryMessage, EventHandler<DialogClickEventArgs> handler)
		{
			var alertbuilder = new AlertDialog.Builder(this);
			alertbuilder.SetTitle("ObleRo Talk Permissions");
			alertbuilder.SetMessage(retryMessage);
			alertbuilder.SetCancelable(false);
			alertbuilder.SetPositiveButton("I'M SURE", handler);
			alertbuilder.SetNegativeButton("RE-TRY", delegate (object sender, DialogClickEventArgs args)
			{
				//Get permissions again!
				GetPermissions(requestCode, true);
			});
			AlertDialog dialog = alertbuilder.Create();
			dialog.Show();
		}
		private void showAlertDialog(String title, String message)
		{
			var alertbuilder = new AlertDialog.Builder(this);
			alertbuilder.SetTitle(title);
			alertbuilder.SetMessage(message);
			alertbuilder.SetCancelable(false);
			// The dialog passed as sender is dismissed and then disposed.
			alertbuilder.SetPositiveButton("Close", (sender, args)=>{
				AlertDialog dialog = sender as AlertDialog; 
				dialog.Dismiss(); 
				dialog.Dispose();
			});
			AlertDialog alert =	alertbuilder.Create();
			alert.Show();
		}

		#endregion

		#region Functions to display/close background running process indicator

		// LoggedIn and Connecting each post a notice under the shared id; any other status cancels
		// it.
		private void OnConnectionStatusChanged(object sender, ClientConnectionStatus status)
		{
			if (status == ClientConnectionStatus.LoggedIn)
			{
				// Notify user that connection is good to go.
				TurboVUIClient.Instance.DeviceNativeCall.LocalNotification(notificationId, "Connected!");
			}
			else if(status == ClientConnectionStatus.Connecting)
			{
				TurboVUIClient.Instance.DeviceNativeCall.LocalNotification(notificationId, "Connecting...");
			}
			else
			{
				TurboVUIClient.Instance.DeviceNativeCall.CancelLocalNotification(notificationId);
			}
		}
		#endregion

		#region Error message propagation via App Center

		// Reports the exception to App Center, then rethrows it, so the app still goes down after
		// the report.
		private void HandleException(Exception ex)
		{
			Crashes.TrackError(ex);
			throw ex;
		}
		#endregion

		#region Calendar exception related handling

		// For the th_TH and ar_SA device locales, constructs the matching .NET calendar once,
		// before base.OnCreate. Any exception is reported to App Center instead of stopping the
		// launch.
		private static void InitCalendarCrashFix()
		{
			try
			{
				string locale = Java.Util.Locale.Default.ToString();

				if (locale == "th_TH")
				{
					new ThaiBuddhistCalendar();
				}

				if (locale == "ar_SA")
				{
					new UmAlQuraCalendar();
				}
			}
			catch (System.Exception e)
			{
				Crashes.TrackError(e);
			}
		}
		#endregion

		#region Background/Foreground handling

		// Starts the background timer when it is in use. If the preference asks for it and the
		// user is on the CallSign, Preferences or Mapping page, it disconnects and pops back to
		// the root page; PopToRootAsync is skipped when page is null. It always tells the client
		// the app went to the background.
		protected override void OnPause()  //onMinimize
		{
			if (bUseTimer)
			{
				// First tick after 30 s, then every 30 s until OnResume stops it.
				backgroundTimer.Change(BACKGROUNDTIMER_INTERVAL, BACKGROUNDTIMER_INTERVAL);
			}

			TurboVUIClient client = TurboVUIClient.Instance;

			if (client.ClientPreferences.CloseOnAppEnterBackground)
			{
				if( (App.CurrentPage == App.AppPage.CallSign) 
					|| (App.CurrentPage == App.AppPage.Preferences)
					|| (App.CurrentPage == App.AppPage.Mapping) 
					)
				{
					TurboVUIClient.Instance.ClientController.Disconnect();
					page?.PopToRootAsync();
				}
			}

			TurboVUIClient.Instance.OnAppBackground(false);
			base.OnPause();
		}

		// Runs on a timer thread each period. For example, with the counter at 1 it posts id 501,
		// and by the counter at 6 it is back to id 500, so at most six ids are used.
		private void runbackgroundTimerFunction(Object state)
		{
			TurboVUIClient.Instance.DeviceNativeCall.LocalNotification((BACKGROUNDTIMER_NOTIFICATION + ((BACKGROUND_NOTIFICATION_ITERATION % 6))), System.DateTime.Now.TimeOfDay.ToString() + " Background thread active!");
			BACKGROUND_NOTIFICATION_ITERATION++;
		}

		protected override void OnResume() //on Maximize
		{
			// Errors while resuming are reported rather than allowed to crash the app; base.OnResume
			// runs whatever OnAppForeground does.
			try
			{
				if (bUseTimer)
				{
					// Configure the stop.
					backgroundTimer.Change(Timeout.Infinite, Timeout.Infinite); // Infinite = Don't Repeat.
				}

				TurboVUIClient.Instance.OnAppForeground(false);
			}
			catch(Exception ex)
			{
				Crashes.TrackError(ex);
			}
			// Outside the try, so it still runs when the foreground step throws.
			base.OnResume();
		}

		// Under SingleTop, an intent that reopens the running activity arrives here. A "notifyid"
		// extra cancels that notification; when the extra is absent it defaults to -1, and nothing
		// is cancelled.
		protected override void OnNewIntent(Intent intent)
		{
			int notifyid = intent.GetIntExtra("notifyid", -1);
			if (notifyid >= 0)
			{
				TurboVUIClient.Instance.DeviceNativeCall.CancelLocalNotification(notifyid);
			}
		}
		#endregion
	}
}
