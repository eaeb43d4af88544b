/*
 * An Android accessibility service that keeps the app alive in the foreground and turns a
 * configured hardware key into push-to-talk presses on the shared client instance. The OS drives
 * it through callbacks: OnServiceConnected creates a binder, OnStartCommand takes a partial wake
 * lock and posts the foreground notification, and OnTaskRemoved either keeps it running or calls
 * StopBackgroundService to release the lock and stop. Separately, StartUpdating runs a loop that
 * raises Updated with random letters while the shared updating flag stays set. The generic
 * ServiceBinder and ServiceConnection classes let a bound client get the service object and hear
 * connect and disconnect events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Views;
using Android.Views.Accessibility;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;

using ValneTia.Logging;

using DrabeLio.Core.Client.Managers;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace TurboVUiForms.Android.Services
{
    // You can specify additional application information in this attribute
    [Service(Label = "RadioPro Talk", Permission = "android.permission.BIND_ACCESSIBILITY_SERVICE", Enabled = true)]
    [MetaData("android.accessibilityservice", Resource = "@xml/config_accessibility_service")]
    [IntentFilter(new string[] { "android.accessibilityservice.AccessibilityService" })]
    public class FGService : global::Android.AccessibilityServices.AccessibilityService, IBinderDeathRecipient
    {
        #region Constructors
        // The constructor only logs; real setup happens in OnCreate, OnServiceConnected and
        // OnStartCommand.
        public FGService()
        {
            System.Console.WriteLine("******* FGService Constructor");
        }

        ~FGService()
        {
            System.Console.WriteLine("******* FGService Destructor");
        }
        #endregion


        #region Data Members

        // Set by StartUpdating and cleared by StopUpdating; the background loop reads it on each
        // pass and exits once it is false.
        protected bool updating;
        protected bool pinging;

        // Both are filled in OnStartCommand; the wake lock stays held until StopBackgroundService
        // releases it.
        private PowerManager _powerManager;
        private PowerManager.WakeLock _wakeLock;

        // curBinder is created in OnServiceConnected and cleared in OnUnbind; remoteBinder is only
        // stored by RegisterClientBinder.
        private ServiceBinder<FGService> curBinder;
        private ServiceBinder<FGService> remoteBinder;

        readonly string logTag = "FGService";
        // Seeded from the current millisecond (0 to 999), so there are at most 1000 distinct
        // letter sequences; only the update loop draws from it.
        Random random = new Random(DateTime.Now.Millisecond);

        public override void OnCreate()
        {
            System.Console.WriteLine("******* FGService.OnCreate()");

            base.OnCreate();
            Log.Debug(logTag, "OnCreate called in FGService");
        }

        #endregion

        #region Events

        // Starting with an empty delegate means raising Updated with no subscribers does not throw
        // a null reference.
        public event EventHandler<UpdatingEventArgs> Updated = delegate { };

        #endregion

        #region Overrides

        // The accessibility framework calls this once the user has enabled the service and the
        // system has connected to it.
        protected override void OnServiceConnected()
        {
            System.Console.WriteLine("******* FGService.OnServiceConnected()");

            base.OnServiceConnected();

            // Create a new service binder
            curBinder = new ServiceBinder<FGService>(this);
        }

        public override bool OnUnbind(Intent intent)
        {
            System.Console.WriteLine("******* FGService.OnUnbind()");

            curBinder = null; // No longer bound
            return base.OnUnbind(intent);
        }
        #endregion

        // Each start reacquires the wake lock and reposts the notification under the same id.
        // Returning Sticky asks the system to recreate the service after it kills it, which calls
        // this method again, possibly with a null intent. The intent is not read here.
        public override StartCommandResult OnStartCommand(global::Android.Content.Intent intent, StartCommandFlags flags, int startId)
        {
            System.Console.WriteLine("******* FGService.OnStartCommand()");

            var msg = string.Format("OnStartCommand, flag={0}, startId = {1}", flags.ToString(), startId);
            Log.Debug(logTag, msg);

            base.OnStartCommand(intent, flags, startId);

            Log.Debug(logTag, logTag + " FGService Started");

            Log.Debug(logTag, logTag + " getting powermanager");
            _powerManager = (PowerManager)this.GetSystemService(global::Android.Content.Context.PowerService);
            Log.Debug(logTag, logTag + " got powermanager");
            // A partial wake lock keeps the CPU running while the screen is off. It is held until
            // StopBackgroundService releases it; a repeated start releases the one it replaces.
            if (_wakeLock != null && _wakeLock.IsHeld) _wakeLock.Release();
            _wakeLock = _powerManager.NewWakeLock(WakeLockFlags.Partial, "FGService_Lock");
            Log.Debug(logTag, logTag + " Got wakelock");
            _wakeLock.Acquire();
            Log.Debug(logTag, logTag + " Aquired wake lock");

            
            Intent notificationIntent = new Intent(this, typeof(Droid.MainActivity));

            // Tapping the notification opens MainActivity. Marking the intent immutable satisfies
            // newer Android versions, which require every pending intent to state whether it is
            // mutable.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.Immutable);


            string channelId = "RadioProChannel_ForegroundService";

            // Android 8 (API 26) and later require a notification channel. Creating a channel
            // whose id already exists leaves it unchanged, so repeated starts are harmless.
            if (Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
            {
                // Low importance posts without sound. Vibration and lights are also off, and
                // Private visibility hides the content on a secure lock screen.
                var chan = new NotificationChannel(channelId, "Foreground Service Notification", NotificationImportance.Low);
                chan.LockscreenVisibility = NotificationVisibility.Private;
                chan.EnableVibration(false);
                chan.EnableLights(false);

                NotificationManager notificationManager = NotificationManager.FromContext(this);
                notificationManager.CreateNotificationChannel(chan);

                var notification = new Notification.Builder(this, channelId)
                    .SetSmallIcon(Resource.Drawable.ic_land_radiopro_icon_notificationbar_722)
                    .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_tray_radiopro_icon_128))       //  Icon used in Notification Dropdown!
                    .SetContentTitle("RadioPro Talk")
                    .SetContentText("RadioPro Talk running")
                    .SetContentIntent(pendingIntent)
                    .SetAutoCancel(true)
                    .SetShowWhen(true)
                        .Build();

                // Both branches use the same nonzero notification id, so a repeated start replaces
                // the notification instead of adding another.
                StartForeground(64, notification);
                Log.Debug(logTag, logTag + " StartForeground >= BuildVersionCodes.O");
            }
            else
            {
				var notification = OBSOLETE_Notification(pendingIntent);

                StartForeground(64, notification);

                Log.Debug(logTag, logTag + " StartForeground");
            }
            

            return StartCommandResult.Sticky;
        }


		// Used below API 26. It builds a notification without a channel and with the same title
		// and tap target, but uses the larger tray icon as its small icon.
		public Notification OBSOLETE_Notification(PendingIntent pendingIntent)
		{
            System.Console.WriteLine("******* FGService.OBSOLETE_Notification()");

            Notification notification = new Notification.Builder(this)
				.SetContentTitle("RadioPro Talk")
				.SetContentText("RadioPro Talk Running")
				.SetContentIntent(pendingIntent)
				.SetSmallIcon(Resource.Drawable.ic_tray_radiopro_icon_128)
				.Build();
     
			return notification;
		}


        // This function will be called when the app is removed from the Recent Apps (Swipe up to stop position)
        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);

            // The service survives a swipe only if the radio is logged in and the user chose to
            // keep the connection on app close. Any other combination stops it.
            bool allowKill = true;
            if ((TurboVUiAppController.TurboVUIClient.Instance.ClientController.Connection.ConnectionStatus == ClientConnectionStatus.LoggedIn &&
                TurboVUiAppController.TurboVUIClient.Instance.ClientPreferences.MaintainRadioConnectionOnAppClose == true))
            {
                allowKill = false;
                // The toast names the gateway of the current session, so the user knows which
                // connection is still open after closing the app.
                Toast.MakeText(this, "RadioPro Talk is still Connected.\n\nConnected to '" + TurboVUiAppController.TurboVUIClient.Instance.ClientController.Session.GatewayName + "'.", ToastLength.Long).Show();
            }

            if(allowKill)
                StopBackgroundService();
        }

        // after the background process completes the task, you have to stop the service:
        private void StopBackgroundService()
        {
            System.Console.WriteLine("******* FGService.StopBackgroundService()");

            // If releasing or disposing the lock throws, the catch reports it to App Center and
            // logs it, and StopSelf is skipped for that call.
            try
            {
                if (_wakeLock != null && _wakeLock.IsHeld)
                {
                    Log.Debug(logTag, "Releasing wakelock");
                    _wakeLock.Release();
                    _wakeLock.Dispose();
                    Log.Debug(logTag, "Released wakelock");
                    // Clearing the field lets a later OnStartCommand create a fresh lock instead
                    // of touching a disposed one.
                    _wakeLock = null;
                }
                this.StopSelf();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Logger.Debug("FGService.OnTaskRemoved() Exception:" + e.Message);
            }
        }

        // Only keeps a reference to the client's binder; nothing else is registered here.
        public void RegisterClientBinder(ServiceBinder<FGService> binder)
        {
            System.Console.WriteLine("******* FGService.RegisterClientBinder()");

            Log.Debug(logTag, logTag + " Registering LinkToDeath for client binder " + binder);
            remoteBinder = binder;
        }


        // Returns at once. A background task waits 30000 ms (30 s) and then stops the service,
        // whatever state it is in by then.
        private void setupForTheKill()
        {
            System.Console.WriteLine("******* FGService.setupForTheKill()");

            new Task(() =>
            {
                Thread.Sleep(30000);

                Log.Debug(logTag, logTag + " stopping service ");
                StopSelf();
            }).Start();

            Log.Debug(logTag, logTag + " setup for the kill");
        }

        // Idempotent: while a loop is running, further calls only log and return, so only one loop
        // runs.
        public void StartUpdating()
        {
            System.Console.WriteLine("******* FGService.StartUpdating()");

            Log.Debug(logTag, logTag + " StartUpdating called");

            if (updating)
            {
                Log.Debug(logTag, logTag + "  Already Updating");
                return;
            }

            // The flag is set before the task starts, so a second call finds it set.
            updating = true;
            new Task(() =>
            {
                // The loop posts one letter every 5000 ms (5 s) until StopUpdating clears the
                // flag. The current sleep finishes first, so one more event can follow the stop.

                while (updating)
                {
                    // Next(0, 26) yields 0 to 25, so c ranges over 'a' to 'z'; for example num = 3
                    // gives 'd'.
                    int num = random.Next(0, 26);
                    char c = (char)('a' + num);

                    Log.Debug(logTag, logTag + "Current val = " + c);

                    // Handlers run on the task's thread, not on the caller's or UI thread, so any
                    // UI work in them must be moved to the main thread.
                    Updated(this, new UpdatingEventArgs { Message = c.ToString() });
                    Thread.Sleep(5000);
                }
            }).Start();
        }

        public void StopUpdating()
        {
            System.Console.WriteLine("******* FGService.StopUpdating()");

            updating = false;
        }

        // Called for a binder this recipient has been linked to when that binder's process dies;
        // the service then stops itself.
        void IBinderDeathRecipient.BinderDied()
        {
            System.Console.WriteLine("******* FGService.BinderDied()");

            Log.Debug(logTag, logTag + "Binder died!!!. Stopping Service");
            StopSelf();
        }

        //--------------------------------------------------------
        // Triggered when non-accessibility key is received by the device
        //--------------------------------------------------------
        protected override bool OnKeyEvent(KeyEvent e)
        {
            // Check if we are in the process of configuring hardware button as our PTT control
            if (TurboVUiAppController.TurboVUIClient.Instance.AltPttSources.InHardwarePttConfig)
                return true;

            // Check if we are capturing a PTT button press
            if ((TurboVUiAppController.TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId > 0) && (int)e.KeyCode > 0 && (int)e.KeyCode == TurboVUiAppController.TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId)
            {
                // Reached only when a positive button id is configured and equals the key code.
                // Down maps to PTTDown and Up to PTTUp, and returning true consumes the event so
                // other apps do not receive it. Any other action on that key falls through to the
                // base handler.
                if (e.Action == KeyEventActions.Down)
                {
                    TurboVUiAppController.TurboVUIClient.Instance.PTTDown(this, "OnKeyEvent(KeyEventActions.Down)");
                    return true;
                }
                else if (e.Action == KeyEventActions.Up)
                {
                    TurboVUiAppController.TurboVUIClient.Instance.PTTUp(this, "OnKeyEvent(KeyEventActions.Up)");
                    return true;
                }
            }

            // Pass the key event on to the system
            return base.OnKeyEvent(e);
        }

        // Accessibility events are ignored; the service subclasses AccessibilityService only to
        // receive key events.
        public override void OnAccessibilityEvent(AccessibilityEvent e)
        {
            //  This is present to comply with the baseclass and interface
        }

        public override void OnInterrupt()
        {
            //  This is present to comply with the baseclass and interface
        }
    }


    //--------------------------------------------------------
    // ServiceBinder class
    //--------------------------------------------------------
    public class ServiceBinder<T> : Binder where T : Service
    {
        /// <summary>
        /// The service instance handed to clients that bind in the same process; IsBound is set and
        /// cleared by ServiceConnection.
        /// </summary>
        protected T service;

        public T Service
        {
            get { return service; }
        }

        public bool IsBound { get; set; }

        public ServiceBinder(T service)
        {
            this.service = service;
        }
    }


    //--------------------------------------------------------
    // ServiceConnectedEventArgs class
    //--------------------------------------------------------
    public class ServiceConnectedEventArgs<T> : EventArgs where T : Service
    {
        public ServiceBinder<T> Binder { get; set; }
    }


    //--------------------------------------------------------
    // ServiceConnection class
    //--------------------------------------------------------
    public class ServiceConnection<T> : Java.Lang.Object, IServiceConnection where T : Service
    {
        protected ServiceBinder<T> binder;

        public ServiceBinder<T> Binder
        {
            get { return binder; }
            set { binder = value; }
        }

        public event EventHandler<ServiceConnectedEventArgs<T>> ServiceConnected = delegate { };
        public event EventHandler<ServiceConnectedEventArgs<T>> ServiceDisconnected = delegate { };

        /// <summary>
        /// A null binder leaves the field null until OnServiceConnected supplies one.
        /// </summary>
        public ServiceConnection(ServiceBinder<T> binder)
        {
            if (binder != null)
            {
                this.binder = binder;
            }
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // The cast succeeds only for a ServiceBinder<T> living in this process; any other
            // IBinder gives null, and then nothing is stored and no event is raised.
            var serviceBinder = service as ServiceBinder<T>;
            if (serviceBinder != null)
            {
                this.binder = serviceBinder;
                this.binder.IsBound = true;

                Log.Debug("ServiceConnection", "OnServiceConnected Called");

                // Raise Service Connected event
                ServiceConnected(this, new ServiceConnectedEventArgs<T> { Binder = serviceBinder });
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            try
            {
                // If no binder was ever set, this throws; the catch reports and logs it, and
                // ServiceDisconnected is not raised. Otherwise subscribers get event args whose
                // Binder is null.
                this.binder.IsBound = false;
                Log.Debug("ServiceConnection", "Unbinding from service!! " + name.ClassName);

                // Raise Service Disconnected event
                ServiceDisconnected(this, new ServiceConnectedEventArgs<T> { Binder = null });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Logger.Debug("ServiceConnection_T.OnServiceDisconnected() Exception:" + ex.Message);
            }

        }

    }

    /// <summary>
    /// Carries the single-letter string that the update loop produces on each pass.
    /// </summary>
    public class UpdatingEventArgs : EventArgs
    {
        public string Message;
    }

}
