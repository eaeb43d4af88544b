// Stand-in for Android.Content of Mono.Android (Context, Intent, receivers, package info): the members
// the app calls; the system side is AndroidHost.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string PowerService = "power";
        public const string WifiService = "wifi";
        public const string VibratorService = "vibrator";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";
        public const string ConnectivityService = "connectivity";
        protected Context() { }
        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.Current.GetSystemService(name);
        /// <summary>
        /// Always returns null here, while Android returns the last sticky broadcast that matches
        /// the filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => AndroidHost.Current.RegisterReceiver(this, receiver, filter);
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => AndroidHost.Current.UnregisterReceiver(receiver);
        public virtual void StartActivity(Intent intent) => AndroidHost.Current.StartActivity(this, intent);
        public virtual ComponentName StartService(Intent service) => AndroidHost.Current.StartService(service);
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => AndroidHost.Current.BindService(service, conn, flags);
        public virtual string PackageName => AndroidHost.Current.PackageName;
        public virtual Android.Content.PM.PackageManager PackageManager => AndroidHost.Current.PackageManager;
        public virtual Android.Content.Res.Resources Resources => AndroidHost.Current.Resources;
        public virtual ContentResolver ContentResolver => AndroidHost.Current.ContentResolver;
        public virtual Context ApplicationContext => AndroidHost.Current.Application;
    }
    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }
    public sealed class ContentResolver : Java.Lang.Object { }
    [Flags] public enum Bind { AutoCreate = 1, DebugUnbind = 2, NotForeground = 4, AboveClient = 8, AllowOomManagement = 16, WaivePriority = 32, Important = 64, AdjustWithActivity = 128 }
    [Flags] public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000, NoHistory = 0x40000000 }
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The packageContext is ignored here; Android takes the component's package from it.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Type ComponentType { get; }   // host side: the class named by Intent(Context, Type)
        /// <summary>
        /// Built anew from the stored extras on each read. With no extras it gives an empty Bundle
        /// where Android gives null, and string[] extras are left out, which Android keeps.
        /// </summary>
        public Bundle Extras
        {
            get
            {
                var b = new Bundle();
                foreach (var kv in extras)
                {
                    if (kv.Value is int i) b.PutInt(kv.Key, i);
                    else if (kv.Value is string s) b.PutString(kv.Key, s);
                    else if (kv.Value is Java.Lang.Object o) b.PutParcelable(kv.Key, o);
                }
                return b;
            }
        }
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;
        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { extras[name] = value; return this; }   // host side (Parcelable)
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        /// <summary>
        /// The title is ignored here; Android adds it to the chooser intent as its title extra.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", target);
        public override string ToString() => "Intent{" + (Action ?? ComponentType?.Name) + (Data != null ? " " + Data : "")
            + string.Concat(System.Linq.Enumerable.Select(extras, kv => " " + kv.Key.Substring(kv.Key.LastIndexOf('.') + 1) + "=" + (kv.Value is string[] list ? string.Join(";", list) : kv.Value))) + "}";
    }
    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter() { }
        public void AddAction(string action) => Actions.Add(action);
        public bool HasAction(string action) => Actions.Contains(action);
    }
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }
    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }
    public interface IDialogInterface : IJavaObject { void Cancel(); void Dismiss(); }
    public interface IDialogInterfaceOnKeyListener : IJavaObject
    {
        bool OnKey(IDialogInterface dialog, [GeneratedEnum] Android.Views.Keycode keyCode, Android.Views.KeyEvent e);
    }
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}
namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    [Flags] public enum PackageInfoFlags { Activities = 1, MetaData = 128 }
    public class PackageInfo : Java.Lang.Object { public string PackageName { get; set; } public string VersionName { get; set; } }
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The flags are ignored, and any package name gets an answer carrying the host's
        /// VersionName; Android throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { PackageName = packageName, VersionName = AndroidHost.Current.VersionName };
    }
}
namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object { }
}
