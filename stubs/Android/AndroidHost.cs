// Host side of the Mono.Android stand-in: plays the Android system for the project's code.
// Not an Android API. The example program drives it; the stub classes call into it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

public sealed class AndroidHost
{
    public static AndroidHost Current { get; } = new AndroidHost();

    /// <summary>The app's data folder: TURBOVUI_HOME, default ~/.turbovui.</summary>
    public static string DataFolder => Environment.GetEnvironmentVariable("TURBOVUI_HOME")
        ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".turbovui");

    // ---- device facts the code reads ----
    public int SdkInt { get; set; } = 29;
    public string Release { get; set; } = "10";
    public string DeviceModel { get; set; } = "StandIn";
    public string PackageName { get; set; } = "com.oblero.talk";
    public string VersionName { get; set; } = "1.0";
    public string LocaleTag { get; set; } = "en_US";
    public bool IgnoringBatteryOptimizations { get; set; } = true;
    public Android.Net.RestrictBackgroundStatus RestrictBackground { get; set; } = Android.Net.RestrictBackgroundStatus.Disabled;
    public Android.Telephony.CallState CallState { get; set; }
    public Dictionary<string, string> SecureSettings { get; } = new Dictionary<string, string>();
    public HashSet<string> GrantedPermissions { get; } = new HashSet<string>();
    public Func<string, bool> AnswerPermissionRequest { get; set; } = p => true;   // what the user taps
    /// <summary>
    /// The phone's Bluetooth: its bonded devices are the lines of DataFolder/bluetooth.txt,
    /// "name|address|uuid,uuid|file", all of them connected as headsets; a device's serial port
    /// (RFCOMM) delivers what its file holds and what is appended to it later. No file, no devices.
    /// </summary>
    public Android.Bluetooth.BluetoothAdapter BluetoothAdapter
    {
        get
        {
            lock (this)
            {
                if (adapter != null) return adapter;
                adapter = new Android.Bluetooth.BluetoothAdapter("StandIn Phone");
                string list = System.IO.Path.Combine(DataFolder, "bluetooth.txt");
                if (!System.IO.File.Exists(list)) return adapter;
                foreach (string line in System.IO.File.ReadAllLines(list).Where(l => l.Contains('|') && !l.StartsWith("#")))
                {
                    string[] part = line.Split('|');
                    string file = part.Length > 3 ? part[3].Trim() : null;
                    var device = new Android.Bluetooth.BluetoothDevice(part[0].Trim(), part[1].Trim(), Android.Bluetooth.BluetoothDeviceType.Classic,
                        part[2].Split(',').Select(u => u.Trim()).Where(u => u.Length > 0).ToArray());
                    if (!string.IsNullOrEmpty(file)) device.RfcommPeer = () => new FollowedFile(System.IO.Path.Combine(DataFolder, file));
                    adapter.Bonded.Add(device);
                    adapter.HeadsetProxy.Connected.Add(device);
                }
                return adapter;
            }
        }
    }
    Android.Bluetooth.BluetoothAdapter adapter;

    /// <summary>A file read as a serial port: a read waits for bytes appended later, until closed.</summary>
    sealed class FollowedFile : System.IO.Stream
    {
        readonly System.IO.FileStream file;
        volatile bool closed;
        public FollowedFile(string path) { file = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite); }
        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                while (!closed)
                {
                    int n = file.Read(buffer, offset, count);
                    if (n > 0) return n;
                    Thread.Sleep(50);
                }
            }
            catch (ObjectDisposedException) { }
            return 0;
        }
        protected override void Dispose(bool disposing) { closed = true; file.Dispose(); base.Dispose(disposing); }
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => file.Position; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
    public PackageManager PackageManager { get; } = new PackageManager();
    public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
    public ContentResolver ContentResolver { get; } = new ContentResolver();

    // ---- what the code did, for the example to look at ----
    public Application Application { get; private set; }
    public Activity Activity { get; private set; }
    public List<string> Logcat { get; } = new List<string>();
    public List<Dialog> Dialogs { get; } = new List<Dialog>();
    public Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();
    public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
    public Dictionary<Type, Service> Services { get; } = new Dictionary<Type, Service>();
    public (Service service, int id, Notification n)? Foreground { get; private set; }
    public bool ScoOn { get; private set; }
    /// <summary>The alert or action sheet shown last, until the user answers it.</summary>
    public object PendingChoice { get; set; }

    readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();
    readonly List<(Context ctx, BroadcastReceiver r, IntentFilter f)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
    readonly BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
    int startId;

    AndroidHost()
    {
        systemServices[Context.AudioService] = new Android.Media.AudioManager();
        systemServices[Context.PowerService] = new PowerManager();
        systemServices[Context.WifiService] = new Android.Net.Wifi.WifiManager();
        systemServices[Context.VibratorService] = new HostVibrator();
        systemServices[Context.NotificationService] = new NotificationManager();
        systemServices[Context.TelephonyService] = new Android.Telephony.TelephonyManager();
        systemServices[Context.ConnectivityService] = new Android.Net.ConnectivityManager();
    }

    internal Java.Lang.Object GetSystemService(string name) => systemServices.TryGetValue(name, out var s) ? s : null;
    public void Log(string tag, string msg, char level = 'I') { lock (Logcat) Logcat.Add($"{level}/{tag}: {msg}"); }
    internal string RunCommand(string cmd) { lock (Logcat) return cmd.StartsWith("logcat") ? string.Join("\n", Logcat) : ""; }

    // ---- the main (UI) thread ----
    public int MainThreadId { get; private set; } = Environment.CurrentManagedThreadId;
    public void Post(Action a) => mainQueue.Add(a);
    /// <summary>Runs queued main-thread work until the queue stays empty for idleMs.</summary>
    public void RunPending(int idleMs = 50) { while (RunNext(idleMs)) { } }
    /// <summary>Runs one piece of queued main-thread work, waiting up to waitMs for it; false when none came.</summary>
    public bool RunNext(int waitMs) { MainThreadId = Environment.CurrentManagedThreadId; if (!mainQueue.TryTake(out var a, waitMs)) return false; Run(a); return true; }
    void Run(Action a)
    {
        // As on Android's main looper, an await started here resumes on the main thread.
        SynchronizationContext.SetSynchronizationContext(mainContext);
        try { a(); } catch (Exception e) { if (!Android.Runtime.AndroidEnvironment.Raise(e)) throw; }
    }
    sealed class MainThreadContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => AndroidHost.Current.Post(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }
    readonly SynchronizationContext mainContext = new MainThreadContext();

    // ---- process / application ----
    public TApp CreateApplication<TApp>() where TApp : Application
    {
        MainThreadId = Environment.CurrentManagedThreadId;
        var ctor = typeof(TApp).GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) });
        var app = ctor != null ? (TApp)ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance<TApp>();
        Application = app;
        app.OnCreate();
        return app;
    }
    /// <summary>
    /// Only logs a warning, and the process keeps running, unlike Android, where killProcess ends
    /// it.
    /// </summary>
    internal void KillProcess(int pid) { Log("Process", "killProcess " + pid, 'W'); }

    // ---- activities ----
    public TAct LaunchActivity<TAct>(Bundle savedState = null) where TAct : Activity, new()
    {
        var a = new TAct { Intent = new Intent(Application, typeof(TAct)).SetAction(Intent.ActionMain) };
        Activity = a;
        a.PerformCreate(savedState); a.PerformStart(); a.PerformResume();
        return a;
    }
    public void Pause() { Activity.PerformPause(); Activity.PerformStop(); }
    public void NewIntent(Intent i) { Activity.PerformPause(); Activity.PerformNewIntent(i); Activity.PerformResume(); }
    public void TapNotification(int id)
    {
        if (Notifications.TryGetValue(id, out Notification n)) NewIntent(n.ContentIntent.Intent);
        else Print("No notification to tap: " + id);
    }
    /// <summary>A hardware key: to the focused dialog if one shows, else to the activity.</summary>
    public bool PressKey(Keycode code, KeyEventActions action)
    {
        var e = new KeyEvent(action, code);
        var dlg = Dialogs.LastOrDefault(d => d.IsShowing);
        if (dlg != null && dlg.DispatchKey(code, e)) return true;
        return action == KeyEventActions.Down ? Activity.OnKeyDown(code, e) : Activity.OnKeyUp(code, e);
    }
    /// <summary>
    /// Only prints the intent: no activity is created, unlike Android, which launches the one the
    /// intent names.
    /// </summary>
    internal void StartActivity(Context from, Intent intent) { Print("Activity started: " + intent); }
    internal void ShowDialog(Dialog d)
    {
        if (!Dialogs.Contains(d)) Dialogs.Add(d);
        var alert = d as AlertDialog;
        Print("Dialog: " + d.Title + (alert?.Message != null ? " - " + alert.Message : "") + (alert?.PositiveButtonText != null ? " [" + alert.PositiveButtonText + "]" : "") + (alert?.NegativeButtonText != null ? " [" + alert.NegativeButtonText + "]" : ""));
    }
    /// <summary>The name of an app resource id (a constant of a Resource class), or the id in hex.</summary>
    public static string ResourceName(int id)
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            foreach (var type in assembly.GetTypes().Where(t => t.DeclaringType?.Name == "Resource"))
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                    if (field.IsLiteral && field.FieldType == typeof(int) && (int)field.GetRawConstantValue() == id) return field.Name;
        return "0x" + id.ToString("x");
    }
    /// <summary>What the user would see (dialogs, toasts, notifications, alerts), on the console.</summary>
    public void Print(string line) { lock (Logcat) Console.WriteLine(line); }
    internal void DismissDialog(Dialog d) { }
    public Permission CheckPermission(string p) => GrantedPermissions.Contains(p) ? Permission.Granted : Permission.Denied;
    public void RequestPermissions(Activity activity, string[] permissions, int requestCode)
    {
        // Each permission is answered at once by AnswerPermissionRequest, with no dialog, and a
        // granted one joins GrantedPermissions; the result still reaches the activity later
        // through the main queue, as on Android.
        var results = permissions.Select(p => { bool ok = AnswerPermissionRequest(p); if (ok) GrantedPermissions.Add(p); return ok ? Permission.Granted : Permission.Denied; }).ToArray();
        Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
    }

    // ---- broadcasts ----
    internal Intent RegisterReceiver(Context ctx, BroadcastReceiver r, IntentFilter f) { lock (receivers) receivers.Add((ctx, r, f)); return null; }
    internal void UnregisterReceiver(BroadcastReceiver r)
    { lock (receivers) { if (receivers.RemoveAll(x => x.r == r) == 0) throw new ArgumentException("Receiver not registered: " + r); } }
    /// <summary>Delivers on the main thread, as Android does.</summary>
    public void SendBroadcast(Intent intent)
    {
        List<(Context ctx, BroadcastReceiver r, IntentFilter f)> hit;
        lock (receivers) hit = receivers.Where(x => x.f.HasAction(intent.Action)).ToList();
        // Only the filter's action is matched; Android filters also match categories and data.
        foreach (var x in hit) Post(() => x.r.OnReceive(x.ctx, intent));
    }
    internal void ScoRequested(bool on)
    {
        Log("AudioManager", on ? "startBluetoothSco" : "stopBluetoothSco");
        if (ScoOn == on) return;
        ScoOn = on;
        SendBroadcast(new Intent(Android.Media.AudioManager.ActionScoAudioStateUpdated)
            .PutExtra(Android.Media.AudioManager.ExtraScoAudioState, (int)(on ? Android.Media.ScoAudioState.Connected : Android.Media.ScoAudioState.Disconnected)));
    }

    // ---- services ----
    internal ComponentName StartService(Intent intent)
    {
        var svc = GetOrCreateService(intent.ComponentType);
        // One start-id counter serves every service, and the flags are always 0; Android counts
        // start ids per service.
        Post(() => svc.OnStartCommand(intent, 0, ++startId));
        return new ComponentName(PackageName, intent.ComponentType.FullName);
    }
    internal bool BindService(Intent intent, IServiceConnection conn, Bind flags)
    {
        var svc = GetOrCreateService(intent.ComponentType);
        var name = new ComponentName(PackageName, intent.ComponentType.FullName);
        // OnBind runs for every bind here; Android calls onBind once per intent and hands later
        // clients the same binder.
        Post(() => conn.OnServiceConnected(name, svc.OnBind(intent)));
        return true;
    }
    /// <summary>The user swipes the app out of Recents.</summary>
    public void RemoveTask() { foreach (var s in Services.Values.ToList()) s.OnTaskRemoved(Activity?.Intent); }
    Service GetOrCreateService(Type t)
    {
        lock (Services)
        {
            if (Services.TryGetValue(t, out var s)) return s;
            s = (Service)Activator.CreateInstance(t);
            Services[t] = s;
            Post(s.OnCreate);
            return s;
        }
    }
    /// <summary>
    /// The service is dropped and destroyed even while clients are bound; Android keeps a bound
    /// service alive until they unbind.
    /// </summary>
    internal void StopService(Service s) { lock (Services) Services.Remove(s.GetType()); if (Foreground?.service == s) Foreground = null; Post(s.OnDestroy); }
    internal void StartForeground(Service s, int id, Notification n) { if (id == 0) throw new ArgumentException("id 0"); Foreground = (s, id, n); Notifications[id] = n; }

    sealed class HostVibrator : Vibrator
    {
        public override bool HasVibrator => true;
        /// <summary>
        /// Only logs the duration; nothing vibrates.
        /// </summary>
        [Obsolete] public override void Vibrate(long ms) => Current.Log("Vibrator", "vibrate " + ms);
        public override void Vibrate(VibrationEffect v) => Current.Log("Vibrator", "vibrate " + v);
    }
}
