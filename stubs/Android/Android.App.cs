// Stand-in for Android.App of Mono.Android (Application, Activity, Service, dialogs, notifications):
// the members the app calls; lifecycle methods do nothing, dialogs and notifications are printed.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    // ---- manifest attributes (read by the Android build, inert here) ----
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute { public bool Debuggable { get; set; } public string Label { get; set; } public string Icon { get; set; } public string Theme { get; set; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; } public bool MainLauncher { get; set; } public string Icon { get; set; } public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } public LaunchMode LaunchMode { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { public string Label { get; set; } public string Permission { get; set; } public bool Enabled { get; set; } public string Name { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute { public IntentFilterAttribute(string[] actions) { Actions = actions; } public string[] Actions { get; } public string[] Categories { get; set; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute { public MetaDataAttribute(string name) { Name = name; } public string Name { get; } public string Resource { get; set; } public string Value { get; set; } }

    public class Application : ContextWrapper
    {
        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public static Context Context => AndroidHost.Current.Application;
        public virtual void OnCreate() { }
    }

    public class Activity : ContextThemeWrapper
    {
        public Activity() { }
        public Application Application => AndroidHost.Current.Application;
        public Intent Intent { get; set; }
        // lifecycle, called by the host in Android's order
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        // host entry points (the real framework calls the protected methods itself)
        internal void PerformCreate(Bundle b) => OnCreate(b);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent i) => OnNewIntent(i);
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        public virtual void OnCreate() { }
        [return: GeneratedEnum]
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnTaskRemoved(Intent rootIntent) { }
        public virtual void OnDestroy() { }
        public void StopSelf() => AndroidHost.Current.StopService(this);
        public void StartForeground(int id, Notification notification) => AndroidHost.Current.StartForeground(this, id, notification);
    }

    // ---- dialogs ----
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        protected Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public string Title { get; private set; }
        public bool IsShowing { get; private set; }
        internal IDialogInterfaceOnKeyListener KeyListener;
        public void SetTitle(string title) => Title = title;
        public void SetOnKeyListener(IDialogInterfaceOnKeyListener onKeyListener) => KeyListener = onKeyListener;
        public void Show() { IsShowing = true; AndroidHost.Current.ShowDialog(this); }
        /// <summary>
        /// Here this only dismisses; Android's Dialog.cancel also notifies a cancel listener, which
        /// this stub does not support.
        /// </summary>
        public void Cancel() => Dismiss();
        public void Dismiss() { IsShowing = false; AndroidHost.Current.DismissDialog(this); }
        // host side: a key pressed while the dialog has focus
        public bool DispatchKey(Keycode code, KeyEvent e) => KeyListener != null && KeyListener.OnKey(this, code, e);
    }
    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context) { }
        public string Message { get; private set; }
        public Android.Views.View View { get; private set; }
        /// <summary>
        /// Cancelable is stored but nothing reads it, so Back never closes the dialog here, unlike
        /// a cancelable Android dialog.
        /// </summary>
        internal EventHandler<DialogClickEventArgs> Positive, Negative; internal string PositiveText, NegativeText; internal bool Cancelable = true;
        public void SetMessage(string message) => Message = message;
        public void SetView(Android.Views.View view) => View = view;
        // host side: the user taps a button (-1 positive, -2 negative as in DialogInterface.BUTTON_*)
        public void Click(int which) { var h = which == -1 ? Positive : Negative; Dismiss(); h?.Invoke(this, new DialogClickEventArgs(which)); }
        public string PositiveButtonText => PositiveText;
        public string NegativeButtonText => NegativeText;
        public class Builder : Java.Lang.Object
        {
            readonly Context ctx; string title, message, pos, neg; EventHandler<DialogClickEventArgs> ph, nh; bool cancelable = true;
            public Builder(Context context) { ctx = context; }
            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { pos = text; ph = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { neg = text; nh = handler; return this; }
            public AlertDialog Create() { var d = new AlertDialog(ctx) { Positive = ph, Negative = nh, PositiveText = pos, NegativeText = neg, Cancelable = cancelable }; d.SetTitle(title); d.SetMessage(message); return d; }
        }
    }

    // ---- notifications ----
    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }
    [Flags] public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }
    [Flags] public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000, Mutable = 0x2000000 }
    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent i) { Intent = i; }
        public Intent Intent { get; }   // host side: what a tap on the notification delivers
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Android 12 (API 31) rejects a PendingIntent without Immutable or Mutable.
            if (AndroidHost.Current.SdkInt >= 31 && (flags & (PendingIntentFlags.Immutable | PendingIntentFlags.Mutable)) == 0)
                throw new ArgumentException("Targeting S+ (version 31 and above) requires that one of FLAG_IMMUTABLE or FLAG_MUTABLE be specified when creating a PendingIntent.");
            // requestCode and every flag except the Immutable/Mutable check are ignored, and each
            // call returns a new object; Android reuses a matching PendingIntent and applies
            // UpdateCurrent, CancelCurrent, NoCreate and OneShot.
            return new PendingIntent(intent);
        }
    }
    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; } public string Name { get; }
        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool Lights { get; private set; } public bool Vibration { get; private set; }
        public Android.Net.Uri Sound { get; private set; }
        public void EnableLights(bool lights) => Lights = lights;
        public void EnableVibration(bool vibration) => Vibration = vibration;
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
    }
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; } public string Title { get; private set; } public string Text { get; private set; }
        public bool Ongoing { get; private set; } public PendingIntent ContentIntent { get; private set; } public int SmallIcon { get; private set; }
        public abstract class Style : Java.Lang.Object { }
        public class BigTextStyle : Style { public string Text { get; private set; } public BigTextStyle BigText(string cs) { Text = cs; return this; } }
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            [Obsolete("deprecated in API 26")] public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            /// <summary>
            /// These setters and SetDefaults discard their argument, so the built Notification
            /// keeps no large icon, timestamp, auto-cancel or style, unlike Android.
            /// </summary>
            public Builder SetLargeIcon(Android.Graphics.Bitmap b) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetStyle(Style style) => this;
            [Obsolete] public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Notification Build() => n;
        }
    }
    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Context context) => (NotificationManager)AndroidHost.Current.GetSystemService(Context.NotificationService);
        public void CreateNotificationChannel(NotificationChannel channel) => AndroidHost.Current.Channels[channel.Id] = channel;
        public void Notify(int id, Notification notification) { AndroidHost.Current.Notifications[id] = notification; AndroidHost.Current.Print("Notification " + id + ": " + notification.Text); }
        public void Cancel(int id) { if (AndroidHost.Current.Notifications.Remove(id)) AndroidHost.Current.Print("Notification " + id + " cleared"); }
    }
}
