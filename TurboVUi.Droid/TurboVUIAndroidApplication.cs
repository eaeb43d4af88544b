/*
 * Sets up the Android process for the shared client: OnCreate gives the storage its context,
 * registers the Android audio, socket, storage, sound, Bluetooth and location implementations in
 * the client factory, and installs the logger. KeepAppAwake keeps the app running. It either
 * starts and binds FGService on a background task or holds a partial wake lock. Service1 is
 * available only once that binding completes.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;



using Xamarin.Forms.Internals;
using DrabeLio.Core.Client;
using DrabeLio.Core.Client.Managers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Threading;
using Android.OS;
using TurboVUiAppController;
using TurboVUiForms.Android.Services;
using static TurboVUiAppController.TurboVUIClient;

namespace Droid {
	[Application(Debuggable = false)]
	public class TurboVUIAndroidApplication : global::Android.App.Application {

		public ServiceConnection<FGService> service1Connection;
		/// <summary>
		/// Null until KeepAppAwake has created the connection and the binding has supplied a
		/// binder, so callers must check for null.
		/// </summary>
		public FGService Service1 {
			get {
				if (service1Connection == null)
					return null;
				if (service1Connection.Binder == null)
					return null;
				return service1Connection.Binder.Service;
			}
		}
		/// <summary>
		/// The empty delegate lets Invoke run even with no subscribers.
		/// </summary>
		public event EventHandler<TurboVUiForms.Android.Services.ServiceConnectedEventArgs<FGService>> Service1Connected = delegate { };
		public TurboVUIAndroidApplication(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
		{
			TurboVUiForms.App.CurrentPage = TurboVUiForms.App.AppPage.MainPage;
			new ValneTia.XamarinFormsUI.Droid.HintTextFieldDroid.Init();
			new ValneTia.XamarinFormsUI.Droid.Init();
		}

		public override void OnCreate()
		{
			base.OnCreate();
			// Before anything can build the client, which reads the storage (the Bluetooth SCO
			// timer may do so from its own thread).
			PerpetualEngine.Storage.SimpleStorage.SetContext(this);

			// The recorder and player factories share this one format object.
			var pcmFormat = new ValneTia.Audio.PCMFormat(11025, 16, 1);

			// This must be set in OnCreate, before anything builds the client. No keyboard is
			// supplied.
			TurboVUIClient.AppControllerFactory = new TurboVUIClientFactory(
				// audioRecorderFactory
				new DroidAudioRecorderFactory(pcmFormat, TimeSpan.FromSeconds(0.2)),

				// audioPlayerFactory
				new DroidAudioPlayerFactory(pcmFormat, TimeSpan.FromSeconds(0.2)),

				// socketFactory
				new DroidSocketFactory(),

				// persistentStorageFactory
				new DroidKeyValueStorageFactory(),

				// appSounds
				new DroidAppSounds(this),

				// nativeCalls
				new AndroidNativeCalls(this),

				// keyboard
				null,

				// locationManager
				new CrossPlatformLocationManager(),

				//bluetoothManager
				new ValneTia.Android.Bluetooth.DroidBluetoothManager(),
				
				//AltPttSources
				new ValneTia.Android.DroidAltPttSources()
				);

			ValneTia.Logging.Logger.SetLogger(new LogcatLogger());

		}

		/// <summary>
		/// Chooses the foreground-service path over the wake-lock path.
		/// </summary>
		bool useService = true;

		public void KeepAppAwake()
		{ 
			if (useService) 
			{
				// Runs off the calling thread and starts the service 200 ms later.
				new Task(() => {

					Thread.Sleep(200);

					Application.Context.StartService(new Intent(Application.Context, typeof(FGService)));
					service1Connection = new ServiceConnection<FGService>(null);
					// Once bound, the service receives a binder to itself and Service1Connected
					// subscribers are notified.
					service1Connection.ServiceConnected += (sender, e) => {
						var service1 = service1Connection.Binder.Service;
						// pass references between bound services
						Service1.RegisterClientBinder(new ServiceBinder<FGService>(service1));
						Service1Connected.Invoke(this, e);
					};
					// If the binding is lost, the client is disconnected if it is still connected,
					// and then the whole process is killed.
					service1Connection.ServiceDisconnected += (sender, e) => {
						if (TurboVUIClient.Instance.ClientController.Connection.ConnectionStatus != ClientConnectionStatus.Disconnected)
							TurboVUIClient.Instance.Disconnect();
						Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
					};
					Intent i = new Intent(Application.Context, typeof(FGService));
					// default(Bind) passes no bind flags.
					Application.Context.BindService(i, service1Connection, default(Bind));

				}).Start();
			}
			else 
			{
				_powerManager = (PowerManager)GetSystemService(Context.PowerService);
				_wakeLock = _powerManager.NewWakeLock(WakeLockFlags.Partial, "RadioProTalk_Lock");
				_wakeLock.Acquire();            
			}
		}
		/// <summary>
		/// These are set only on the wake-lock path.
		/// </summary>
		PowerManager _powerManager = null;
		PowerManager.WakeLock _wakeLock = null;

	}
}
