// Stand-in for Android.Bluetooth and Android.Media of Mono.Android: the adapter, devices and serial
// sockets the Bluetooth code calls (devices from AndroidHost.BluetoothAdapter), the audio manager,
// sound pool (a played sound is printed) and audio effects list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Bluetooth
{
    public enum ProfileType { Headset = 1, A2dp = 2, Health = 3, Gatt = 7, GattServer = 8 }
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }
    public enum BluetoothDeviceType { Unknown = 0, Classic = 1, Le = 2, Dual = 3 }
    // Names as the project uses them; current .NET for Android names them TypeRead..TypeAction.
    public enum AtCommand { Read = 0, Test = 1, Set = 2, Basic = 3, Action = 4 }

    public interface IBluetoothProfile : IJavaObject { IList<BluetoothDevice> ConnectedDevices { get; } }
    public interface IBluetoothProfileServiceListener : IJavaObject
    {
        void OnServiceConnected([GeneratedEnum] ProfileType profile, IBluetoothProfile proxy);
        void OnServiceDisconnected([GeneratedEnum] ProfileType profile);
    }
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionConnectionStateChanged = "android.bluetooth.adapter.action.CONNECTION_STATE_CHANGED";
        public static BluetoothAdapter DefaultAdapter => AndroidHost.Current.BluetoothAdapter;
        // host side
        public BluetoothAdapter(string name) { Name = name; }
        public string Name { get; }
        public List<BluetoothDevice> Bonded { get; } = new List<BluetoothDevice>();
        public BluetoothHeadset HeadsetProxy { get; } = new BluetoothHeadset();
        public ICollection<BluetoothDevice> BondedDevices => Bonded;
        public bool GetProfileProxy(Context context, IBluetoothProfileServiceListener listener, [GeneratedEnum] ProfileType profile)
        {
            // Only Headset gets a proxy here; Android also serves A2dp and other profiles, for
            // which this stub returns false and never calls the listener.
            if (profile != ProfileType.Headset) return false;
            AndroidHost.Current.Post(() => listener.OnServiceConnected(profile, HeadsetProxy));   // arrives asynchronously
            return true;
        }
    }
    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
        public const string ActionAclDisconnectRequested = "android.bluetooth.device.action.ACL_DISCONNECT_REQUESTED";
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        // host side
        public BluetoothDevice(string name, string address, BluetoothDeviceType type, params string[] uuids)
        { Name = name; Address = address; Type = type; Uuids = Array.ConvertAll(uuids, u => new ParcelUuid(Java.Util.UUID.FromString(u))); }
        ParcelUuid[] Uuids;
        public Func<Stream> RfcommPeer { get; set; }   // bytes the headset sends on its serial port
        public string Name { get; }
        public string Address { get; }
        public Bond BondState { get; set; } = Bond.Bonded;
        public BluetoothDeviceType Type { get; }
        public ParcelUuid[] GetUuids() => Uuids;
        /// <summary>
        /// The service UUID is ignored; every socket reads from the device's RfcommPeer, whatever
        /// service is asked for.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
    }
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device; Stream input;
        internal BluetoothSocket(BluetoothDevice d) { device = d; }
        public Task ConnectAsync() => Task.Run(() => { input = device.RfcommPeer?.Invoke() ?? throw new Java.IO.IOException("read failed, socket might closed or timeout"); IsConnected = true; });
        public bool IsConnected { get; private set; }
        public Stream InputStream => input;
        public void Close() { IsConnected = false; input?.Dispose(); }
    }
    public sealed class BluetoothHeadset : Java.Lang.Object, IBluetoothProfile
    {
        public List<BluetoothDevice> Connected { get; } = new List<BluetoothDevice>();   // host side
        public IList<BluetoothDevice> ConnectedDevices => Connected;
    }
}
namespace Java.IO { public class IOException : Exception { public IOException(string m) : base(m) { } } }

namespace Android.Media
{
    public enum ScoAudioState { Error = -1, Disconnected = 0, Connected = 1, Connecting = 2 }
    public enum Mode { Invalid = -2, Current = -1, Normal = 0, Ringtone = 1, InCall = 2, InCommunication = 3 }
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }
    [Flags] public enum VolumeNotificationFlags { ShowUi = 1, AllowRingerModes = 2, PlaySound = 4, RemoveSoundAndVibrate = 8, Vibrate = 16 }
    public enum AudioUsageKind { Unknown = 0, Media = 1, VoiceCommunication = 2, Alarm = 4, Notification = 5 }
    [Flags] public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

    public class AudioManager : Java.Lang.Object
    {
        public const string ActionScoAudioStateUpdated = "android.media.ACTION_SCO_AUDIO_STATE_UPDATED";
        public const string ExtraScoAudioState = "android.media.extra.SCO_AUDIO_STATE";
        public bool BluetoothScoOn { get; set; }
        public bool SpeakerphoneOn { get; set; }
        public Mode Mode { get; set; }
        readonly Dictionary<Stream, int> vol = new Dictionary<Stream, int>();
        [Obsolete] public void StartBluetoothSco() => AndroidHost.Current.ScoRequested(true);
        [Obsolete] public void StopBluetoothSco() => AndroidHost.Current.ScoRequested(false);
        /// <summary>
        /// A fixed 15 for every stream; on Android the maximum depends on the stream and the
        /// device.
        /// </summary>
        public int GetStreamMaxVolume(Stream streamType) => 15;
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags) => vol[streamType] = index;
    }
    public sealed class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object { public Builder SetUsage(AudioUsageKind usage) => this; public AudioAttributes Build() => new AudioAttributes(); }
    }
    public static class RingtoneManager { public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound"); }
    public class SoundPool : Java.Lang.Object
    {
        readonly System.Collections.Generic.List<int> loaded = new System.Collections.Generic.List<int>();
        [Obsolete] public SoundPool(int maxStreams, Stream streamType, int srcQuality) { }
        SoundPool() { }
        public int Load(Context context, int resId, int priority) { lock (loaded) { loaded.Add(resId); return loaded.Count; } }
        /// <summary>The speaker plays the sound: printed with its resource name.</summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            int resId;
            lock (loaded) resId = soundID >= 1 && soundID <= loaded.Count ? loaded[soundID - 1] : 0;
            AndroidHost.Current.Print("Sound: " + AndroidHost.ResourceName(resId));
            // Returns the sound ID even when it was never loaded; Android returns a separate
            // stream ID, or 0 when playing fails.
            return soundID;
        }
        public class Builder : Java.Lang.Object { public Builder SetMaxStreams(int maxStreams) => this; public SoundPool Build() => new SoundPool(); }
    }
    public class MediaPlayer : Java.Lang.Object
    {
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer();
        /// <summary>
        /// A fixed 60 ms; Android reports the actual length of the resource.
        /// </summary>
        public int Duration => 60;
    }
}
namespace Android.Media.Audiofx
{
    public class AudioEffect : Java.Lang.Object
    {
        /// <summary>
        /// Always empty here; Android lists the audio effects the device offers.
        /// </summary>
        public static Descriptor[] QueryEffects() => new Descriptor[0];
        public int SetEnabled(bool enabled) => 0;
        public class Descriptor : Java.Lang.Object
        {
            public string Name { get; set; } public Java.Util.UUID Uuid { get; set; } public Java.Util.UUID Type { get; set; }
            public string Implementor { get; set; } public string ConnectMode { get; set; }
        }
    }
}
