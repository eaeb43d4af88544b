/*
 * Implements the app controller's device interface on Android by wrapping platform services
 * reached through one stored Context: device identity, IP and subnet lookup, vibration, URL and
 * mail intents, local notifications, cell-call state, logcat capture and network diagnostics. Most
 * members ask a system service and return text or a flag, and many catch exceptions, log them and
 * return a fallback instead of throwing. The diagnostics path runs a fixed series of socket and
 * DNS tests, several of them on AsyncTask subclasses that a blocking poll loop waits on, and joins
 * their reports into one string. The two app-state events fire only when the host calls
 * InvokeOnAppBackground or InvokeOnAppForeground.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Xamarin.Forms;
using Android.Bluetooth;
using Android.Telephony;
using Android.App;
using System.Threading;

using ValneTia;
using ValneTia.Logging;

using TurboVUiAppController;
using TurboVUiForms.Android;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;



namespace Droid
{
	public class AndroidNativeCalls : IDeviceNativeCalls
	{
		/// <summary>
		/// Kept from the constructor and used for system-service lookups, activity starts and
		/// resources; CellCallInProgress uses the application context instead.
		/// </summary>
		Context context;

		/// <summary>
		/// Returned by DevicePlatform and also used as the fallback device name when no Bluetooth
		/// name can be read.
		/// </summary>
		const string DEVICE_PLATFORM = "Android";


        /// <summary>
        /// Both events start with an empty handler, so InvokeOnAppBackground and
        /// InvokeOnAppForeground can raise them without a null check even when nothing has
        /// subscribed.
        /// </summary>
        public event Action OnAppBackground = () => { };
        public event Action OnAppForeground = () => { };

        public AndroidNativeCalls(Context context)
		{
			this.context = context;
		}

        /// <summary>
        /// Combines the device model with the OS release string in the form "model, release:
        /// version".
        /// </summary>
        public string DeviceVersion
        {
            get
            {
                string release = Build.VERSION.Release;
                return Build.Model + ", release: " + release;
            }
        }


        public string DevicePlatform
        {
            get
            {
                return DEVICE_PLATFORM;
            }
        }

        /// <summary>
        /// Uses the Bluetooth adapter's name as the user-visible device name; a device without an
        /// adapter, or any exception while reading it, yields the platform string instead.
        /// </summary>
        public string DevicePersonalName
        {
            get
            {
                try
                {
                    var defaultAdapter = BluetoothAdapter.DefaultAdapter;

                    if (defaultAdapter != null)
                    {
                        return defaultAdapter.Name;
                    }
                    else
                    {
                        return DEVICE_PLATFORM;
                    }
                }
                catch (System.Exception ex)
                {
                    // The failure goes to crash tracking and the debug log, but the caller still
                    // receives a usable name.
                    Crashes.TrackError(ex);
                    Logger.Debug("AndroidNativeCalls.DevicePersonalName() Exception:" + ex.Message);

                    return DEVICE_PLATFORM;
                }
            }
        }

        private string GetIPAddressIPv4Only()
        {
            String ipAddressString = "";
            var wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);
            var connectionInfo = wifiManager.ConnectionInfo;
            var wifiInfo = wifiManager.DhcpInfo;

            int? ipAddress = null;
            if (connectionInfo != null)
            {
                ipAddress = connectionInfo.IpAddress;
            }
            else
            {
                if (wifiInfo != null)
                {
                    ipAddress = wifiInfo.IpAddress;
                }
            }

            if (ipAddress != null)
            {
                ipAddressString = intToIp((int)ipAddress);
            }

            return ipAddressString;
        }


        /// <summary>
        /// Collects every non-loopback, non-link-local address from all Java network interfaces,
        /// IPv4 and IPv6 alike, joined by newlines; two qualifying addresses A and B give "A" +
        /// NewLine + "B". Only when that yields nothing does it fall back to the Wi-Fi IPv4 lookup.
        /// Every address seen, skipped ones included, and any exception are gathered in sb and
        /// written to the debug log once at the end; the method returns an empty string rather than
        /// throwing.
        /// </summary>
        public string GetIPAddress()
        {
            string returnIPAddress = "";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GetIPAddress()");

            try
            {
                var interfaces = Java.Net.NetworkInterface.NetworkInterfaces;
                while (interfaces.HasMoreElements)
                {
                    Java.Net.NetworkInterface net = (Java.Net.NetworkInterface)interfaces.NextElement();
                    Java.Util.IEnumeration enumerateAddress = net.InetAddresses;
                    while (enumerateAddress.HasMoreElements)
                    {
                        Java.Net.InetAddress inetAddress = (Java.Net.InetAddress)enumerateAddress.NextElement();
                        sb.AppendLine(" [" + net.Name + "] " + inetAddress.HostAddress.ToString());
                        // Loopback and link-local addresses are logged above but left out of the
                        // result.
                        if (!inetAddress.IsLoopbackAddress && !inetAddress.IsLinkLocalAddress)
                        {
                            // The separator goes only between entries, so a single address has no
                            // trailing newline.
                            if (returnIPAddress.Length > 0)
                            {
                                returnIPAddress += System.Environment.NewLine;
                            }
                            returnIPAddress += inetAddress.HostAddress;
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failure partway through keeps the addresses already collected; the fallback
                // below runs only if none were.
                sb.AppendLine(" GetIPAddress() NetworkInterface.NetworkInterfaces Exception: " + ex.Message);
            }

            if (returnIPAddress.Length == 0)
            {
                try
                {
                    returnIPAddress = GetIPAddressIPv4Only();
                    sb.AppendLine(" IPAddressIPv4Only: " + returnIPAddress);
                }
                catch (System.Exception ex)
                {
                    // Clears any partial value so a failed fallback still returns an empty string.
                    returnIPAddress = "";
                    sb.AppendLine(" GetIPAddress() IPAddressIPv4Only Exception: " + ex.Message);
                }
            }



            Logger.Debug(sb.ToString());

            return returnIPAddress;
        }


        /// <summary>
        /// Formats the Wi-Fi DHCP netmask in the same byte order as the IP address, or returns an
        /// empty string when no DHCP info is available.
        /// </summary>
        public String GetSubnetMask()
        {
            var wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);
            var wifiInfo = wifiManager.DhcpInfo;

            int? subnetMask = null;
            if (wifiInfo != null)
            {
                subnetMask = wifiInfo.Netmask;
            }

            if (subnetMask != null)
            {
                return intToIp((int)subnetMask);
            }

            return "";
        }

        String intToIp(int i)
        {
            return ((i & 0xFF).ToString() + "." + ((i >> 8) & 0xFF).ToString() + "." + ((i >> 16) & 0xFF).ToString() + "." + ((i >> 24) & 0xFF).ToString());
        }

		/// <summary>
		/// Vibrates for 300 ms when the device has a vibrator; API 26 and later use a one-shot
		/// VibrationEffect at default amplitude, older versions the deprecated millisecond
		/// overload. Failures are tracked and logged, not thrown.
		/// </summary>
		public void VibrateDevice()
		{
            try
            {
                Vibrator v = (Vibrator)context.GetSystemService(Context.VibratorService);
                if (v.HasVibrator)
                {
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                    {
                        v.Vibrate(VibrationEffect.CreateOneShot(300, VibrationEffect.DefaultAmplitude));
                    }
                    else
                    {
                        OBSOLETE_Vibrate(v);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                Logger.Debug("AndroidNativeCalls.VibrateDevice() Exception:" + ex.Message);
            }
        }

    /// <summary>
    /// Reached only on versions before API 26, where VibrationEffect is not available.
    /// </summary>
    private void OBSOLETE_Vibrate(Vibrator v)
    {
            v.Vibrate(300);
    }


        /// <summary>
        /// Opens the URL with whatever app handles ACTION_VIEW for it; NewTask lets the start
        /// succeed when the stored context is not an Activity.
        /// </summary>
        public void OpenURL(string url)
        {
            var uri = Android.Net.Uri.Parse(url);
            var intent = new Intent(Intent.ActionView, uri);
            intent.AddFlags(ActivityFlags.NewTask);

            context.StartActivity(intent);
        }

        public void SetVolume(double volume)
        {
        }

        public double GetVolume()
        {
            double vol = 0;

            return vol;
        }

        /// <summary>
        /// Builds a send intent with one recipient, subject and body and shows it through a chooser
        /// with an empty title so the user picks the mail app. The chooser also gets NewTask
        /// because it is the intent actually started from the stored context.
        /// </summary>
        public void OpenMailClient(string subject, string mailBody, string destinationEmailAddress)
        {
            var emailIntent = new Intent(Android.Content.Intent.ActionSend);
            emailIntent.SetType("plain/text");
            emailIntent.PutExtra(Intent.ExtraEmail, new String[]{destinationEmailAddress});
            emailIntent.PutExtra(Intent.ExtraSubject, subject);
            emailIntent.PutExtra(Intent.ExtraText, mailBody);
            emailIntent.AddFlags(ActivityFlags.NewTask);


            Intent intent = Intent.CreateChooser(emailIntent, "");
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }

        public void InvokeOnAppBackground()
        {
            OnAppBackground();
        }

        public void InvokeOnAppForeground()
        {
            OnAppForeground();
        }

        /// <summary>
        /// Posts the notification under this id; posting the same id again replaces it and
        /// CancelLocalNotification removes it. The text-message id gets its own alerting channel
        /// and expanded text, while every other id goes to one quiet general channel. API 26 and
        /// later need a channel; older versions go through OBSOLETE_NotificationBuilder.
        /// </summary>
        public void LocalNotification(int id, string msg)
        {
            const int textMessagesNotificationId = TurboVUIClient.NotificationID_TextReceived;

            System.Console.WriteLine("Android Local Notification:" + id.ToString() + " - " + msg);

            // Tapping the notification opens MainActivity with the id in the "notifyid" extra.
            var intent = new Intent(context, typeof(MainActivity));
            intent.PutExtra("notifyid", id);
            // Every call uses request code 0 and the same target intent, so CancelCurrent replaces
            // the previous pending intent and the extra carries the id of the latest call.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.CancelCurrent);

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                string NOTIFICATION_CHANNEL_ID = "";
                NotificationChannel channel;
                // Text messages: the channel is built at Low and raised to High before
                // registration, shown in full on the lock screen, with lights, vibration and the
                // default notification sound.
                if (id == textMessagesNotificationId)
                {
                    NOTIFICATION_CHANNEL_ID = "ObleRoChannel_TextNotifications";
                    channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "ObleRo Text Notifications", NotificationImportance.Low);
                    channel.LockscreenVisibility = NotificationVisibility.Public;
                    channel.Importance = NotificationImportance.High;
                    channel.EnableLights(true);
                    channel.EnableVibration(true);

                    AudioAttributes.Builder attrBuilder = new AudioAttributes.Builder();
                    attrBuilder.SetUsage(AudioUsageKind.Notification);

                    var attributes = attrBuilder.Build();
                    channel.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification), attributes);
                }
                else
                {
                    // All other ids share this silent channel: low importance, private on the lock
                    // screen, and no lights, vibration or sound.
                    NOTIFICATION_CHANNEL_ID = "ObleRoChannel_GeneralNotifications";

                    channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "ObleRo General Notifications", NotificationImportance.Low);
                    channel.LockscreenVisibility = NotificationVisibility.Private;
                    channel.Importance = NotificationImportance.Low;
                    channel.EnableLights(false);
                    channel.EnableVibration(false);
                    channel.SetSound(null, null);
                }

                // Ongoing notifications cannot be swiped away by the user, so each stays until
                // CancelLocalNotification is called with its id or a new post replaces it.
                Notification.Builder builder = new Notification.Builder(context, NOTIFICATION_CHANNEL_ID)
                .SetContentIntent(pendingIntent)
                .SetContentTitle("ObleRo Talk")
                .SetContentText(msg)
                .SetOngoing(true)
                .SetSmallIcon(Resource.Drawable.notifyicon)
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.ObleRoIcon))
                .SetShowWhen(true);

                // Only text messages get the expanded style, so a long message can be read in
                // full.
                if (id == textMessagesNotificationId)
                {
                    builder.SetStyle(new Notification.BigTextStyle().BigText(msg));
                }

                Notification notification = builder.Build();
                var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
                // The channel must be registered before Notify; the same channel id is registered
                // again on each call.
                notificationManager.CreateNotificationChannel(channel);

                notificationManager.Notify(id, notification);
            }
            else
            {
                Notification.Builder builder = OBSOLETE_NotificationBuilder(pendingIntent, msg, id);
                if (id == textMessagesNotificationId)
                {
                    builder.SetStyle(new Notification.BigTextStyle().BigText(msg));
                }

                Notification notification = builder.Build();
                var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
                notificationManager.Notify(id, notification);
            }
        }

        /// <summary>
        /// Builds the pre-API 26 notification without a channel; the text-message id gets the
        /// default sound and vibration in place of channel settings. The caller adds the expanded
        /// style and posts it.
        /// </summary>
        public Notification.Builder OBSOLETE_NotificationBuilder(PendingIntent pendingIntent, string msg, int id)
        {
            const int textMessagesNotificationId = TurboVUIClient.NotificationID_TextReceived;

            Notification.Builder builder = new Notification.Builder(context)
            .SetContentIntent(pendingIntent)
            .SetContentTitle("ObleRo Talk")
            .SetContentText(msg)
            .SetOngoing(true)
            .SetSmallIcon(Resource.Drawable.ObleRoIcon);

            if (id == textMessagesNotificationId)
            {
                builder.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate);
            }

            return builder;
        }

        /// <summary>
        /// Removes the notification posted under this id, ongoing ones included.
        /// </summary>
        public void CancelLocalNotification(int id)
        {
            var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager.Cancel(id);
        }


        /// <summary>
        /// Reads the versionName of this app's own package from the package manager.
        /// </summary>
        public string ApplicationVersion
        {
            get
            {
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        /// <summary>
        /// Cached result and time of the last real query for CellCallInProgress; starting at
        /// DateTime.MinValue makes the first read query at once.
        /// </summary>
        bool cellCallInProgress;
        DateTime lastCallInProgressCheck = DateTime.MinValue;


        /// <summary>
        /// Returns the cached call state and asks the telephony service again only when more than
        /// five seconds have passed since the last query: a read at 0 s queries, a read at 3 s
        /// returns the cached value, and a read at 6 s queries again. Ringing and off-hook count as
        /// a call; idle, any other state, or a missing service (null from ?. matches no case) leave
        /// the reset value false.
        /// </summary>
        public bool CellCallInProgress
        {
            get
            {
                // every five seconds if checking for a call - this is to address the issue of the mobile phone hanging after the side A started a ObleRo call and then a mobile phone call
                if ((DateTime.Now - this.lastCallInProgressCheck).TotalSeconds > 5)
                {
                    cellCallInProgress = false;
                    TelephonyManager manager = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);
                    switch (manager?.CallState)
                    {
                        case CallState.Idle:
                            break;
                        case CallState.Ringing:
                            cellCallInProgress = true;
                            break;
                        case CallState.Offhook:
                            cellCallInProgress = true;
                            break;
                    }
                    this.lastCallInProgressCheck = DateTime.Now;
                }
                return cellCallInProgress;
            }

        }


        /// <summary>
        /// Lists every audio effect the platform reports, one per line as
        /// name:uuid:implementor:connect mode; no effects give an empty string.
        /// </summary>
        public string GetAudioEffects()
        {
            Android.Media.Audiofx.AudioEffect.Descriptor[] effects;
            effects = Android.Media.Audiofx.AudioEffect.QueryEffects();
            string rVal = "";
            foreach (Android.Media.Audiofx.AudioEffect.Descriptor desc in effects)
            {
                rVal += String.Format("{0}:{1}:{2}:{3}", desc.Name, desc.Uuid, desc.Implementor, desc.ConnectMode) + Environment.NewLine;
            }

            return rVal;
        }

        /// <summary>
        /// Resolves the name, logs every returned address, then returns the first IPv4 address,
        /// else the first IPv6 address, else null. A resolution failure is tracked and logged and
        /// also returns null.
        /// </summary>
        public string GetIPFromDNS(string dnsName)
        {
            try
            {
                System.Net.IPHostEntry ip = System.Net.Dns.GetHostEntry(dnsName);

                StringBuilder sb = new StringBuilder();
                if (ip.AddressList.Length > 0)
                {
                    sb.AppendLine(" GetIPFromDNS('" + dnsName + "') Results: (" + ip.AddressList.Length.ToString() + ")");
                    foreach (System.Net.IPAddress listedIp in ip.AddressList)
                    {
                        sb.AppendLine(" - " + listedIp.ToString());
                    }
                }
                else
                {
                    sb.AppendLine(" No Results for GetIPFromDNS('" + dnsName + "').");
                }
                Logger.Debug(sb.ToString());


                foreach (System.Net.IPAddress tmpIP in ip.AddressList)
                {
                    if (tmpIP.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // IPv4 wins over IPv6 whatever order the resolver returned them in.
                        return tmpIP.MapToIPv4().ToString();
                    }
                }

                foreach (System.Net.IPAddress tmpIP in ip.AddressList)
                {
                    if (tmpIP.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        return tmpIP.MapToIPv6().ToString();
                    }
                }
            }
            catch (System.Exception dnsEx)
            {
                Crashes.TrackError(dnsEx);
                Logger.Debug("GetIPFromDNS('" + dnsName + "') Exception:" + dnsEx.Message);
                Console.WriteLine("Unable to resolve IP address for DNS " + dnsName);
            }


            return null;
        }


        /// <summary>
        /// Captures the current logcat buffer with "logcat -d", which dumps and exits, and returns
        /// at most its last 100000 characters. Lines are appended without separators, so the text
        /// is one continuous string. On an exception the returned text holds the exception report,
        /// since logs is filled only after reading finishes.
        /// </summary>
        public string GetLogs()
        {
            const int kMaxLogFilesLengthSent = 100000;
            string logs = "";

            try
            {
                Java.Lang.Process process = Java.Lang.Runtime.GetRuntime().Exec("logcat -d");
                Java.IO.BufferedReader bufferedReader = new Java.IO.BufferedReader(
                new Java.IO.InputStreamReader(process.InputStream));

                StringBuilder logBuilder = new StringBuilder();
                string line = "";
                while ((line = bufferedReader.ReadLine()) != null)
                {
                    logBuilder.Append(line);
                }
                bufferedReader.Close();
                process.Destroy();
                logs = logBuilder.ToString();
                // Keeps the newest part: 150000 characters gives Substring(50000, 100000), the
                // final 100000.
                if (logs.Length > kMaxLogFilesLengthSent)
                {
                    logs = logs.Substring(logs.Length - kMaxLogFilesLengthSent, kMaxLogFilesLengthSent);
                }
            }
            catch (Exception ex)
            {
                logs = logs + "  Exception: [" + ex.ToString() + "]\n";
            }

            return logs;
        }


        /// <summary>
        /// Runs a fixed sequence of connection and lookup tests against one diagnostics host and
        /// joins their reports under labelled headers. The host comes from the
        /// TURBOVUI_DIAGNOSTICS_HOST environment variable, else a built-in default, and the IPv6
        /// variant is its IPv4-mapped form with the "::ffff:" prefix. The tests run one after
        /// another and each blocks the calling thread: Java sockets up to about 0.6 s each, .NET
        /// sockets up to 2 s each and DNS lookups up to about 1.7 s each, so the waits alone can
        /// reach about 20 seconds.
        /// </summary>
        public string getNetworkDiagnostics()
        {
            const int kDataObleRoLocationPort = TurboVUIClient.DefaultPort;
            string RVal = "";
            string ObleRoLocationHostIPv4 = Environment.GetEnvironmentVariable("TURBOVUI_DIAGNOSTICS_HOST") ?? "203.0.113.10";
            string ObleRoLocationHostIPv6 = "::ffff:" + ObleRoLocationHostIPv4;
            RVal += "--------------------------------------------------------------------" + "\n";
            RVal += "Connection Tests:" + "\n";
            RVal += "--------------------------------------------------------------------" + "\n";

            RVal += "Java Socket-IPv4-" + ObleRoLocationHostIPv4 + ":" + kDataObleRoLocationPort.ToString() + "\n";
            RVal += TestJavaSocketConnection(ObleRoLocationHostIPv4, kDataObleRoLocationPort);
            RVal += "*********************\n";

            RVal += "Java Socket-IPv6-[" + ObleRoLocationHostIPv6 + "]:" + kDataObleRoLocationPort.ToString() + "\n";
            RVal += TestJavaSocketConnection(ObleRoLocationHostIPv6, kDataObleRoLocationPort);
            RVal += "*********************\n";

            // The six .NET tests cover combinations of plain or mapped address, socket family and
            // DualMode; a combination the platform rejects shows up as exception text in the
            // report.
            RVal += ".NET Socket-Internetwork-" + ObleRoLocationHostIPv4 + ":" + kDataObleRoLocationPort.ToString() + "\n";
            RVal += TestDotNetSocketConnection(ObleRoLocationHostIPv4, kDataObleRoLocationPort, AddressFamily.InterNetwork, false);
            RVal += "*********************\n";

            RVal += ".NET Socket-InternetworkV6-Dual Stack-" + ObleRoLocationHostIPv4 + ":" + kDataObleRoLocationPort.ToString() + "\n";
            RVal += TestDotNetSocketConnection(ObleRoLocationHostIPv4, kDataObleRoLocationPort, AddressFamily.InterNetworkV6, true);
            RVal += "*********************\n";

            RVal += ".NET Socket-InternetworkV6-[" + ObleRoLocationHostIPv6 + "]:" + kDataObleRoLocationPort.ToString() + "\n";
            RVal += TestDotNetSocketConnection(ObleRoLocationHostIPv6, kDataObleRoLocationPort, AddressFamily.InterNetworkV6, false);
            RVal += "*********************\n";

            RVal += ".NET Socket-InternetworkV6-Dual Stack-[" + ObleRoLocationHostIPv6 + "]:" + kDataObleRoLocationPort.ToString() + "\n";
            RVal += TestDotNetSocketConnection(ObleRoLocationHostIPv6, kDataObleRoLocationPort, AddressFamily.InterNetworkV6, true);
            RVal += "*********************\n";


            RVal += ".NET Socket-Internetwork-Dual Stack-" + ObleRoLocationHostIPv4 + ":" + kDataObleRoLocationPort.ToString() + "\n";
            RVal += TestDotNetSocketConnection(ObleRoLocationHostIPv4, kDataObleRoLocationPort, AddressFamily.InterNetwork, true);
            RVal += "*********************\n";

            RVal += ".NET Socket-InternetworkV6-" + ObleRoLocationHostIPv4 + ":" + kDataObleRoLocationPort.ToString() + "\n";
            RVal += TestDotNetSocketConnection(ObleRoLocationHostIPv4, kDataObleRoLocationPort, AddressFamily.InterNetworkV6, false);
            RVal += "*********************\n";

            RVal += "Java Dns-Lookup-IPv4-" + ObleRoLocationHostIPv4 + "\n";
            RVal += TestJavaDnsLookup(ObleRoLocationHostIPv4);
            RVal += "*********************\n";

            RVal += "Java Dns-Lookup-IPv6-" + ObleRoLocationHostIPv6 + "\n";
            RVal += TestJavaDnsLookup(ObleRoLocationHostIPv6);
            RVal += "*********************\n";

            RVal += ".Net Dns-Lookup-IPv4-" + ObleRoLocationHostIPv4 + "\n";
            RVal += TestDotNetDnsLookup(ObleRoLocationHostIPv4);
            RVal += "*********************\n";

            RVal += ".Net Dns-Lookup-IPv6-" + ObleRoLocationHostIPv6 + "\n";
            RVal += TestDotNetDnsLookup(ObleRoLocationHostIPv6);
            RVal += "*********************\n";

            return RVal;
        }


        /// <summary>
        /// The Java socket runs on an AsyncTask, and its result is polled 6 times at 100 ms, about
        /// 600 ms in total. A task not done after that is reported as timed out and cancelled.
        /// </summary>
        string TestJavaSocketConnection(string host, int ip)
        {
            string rVal = "";

            try
            {
                TestConnectSocketTask task = new TestConnectSocketTask();
                task.host = host;
                task.ip = ip;
                task.Execute();
                int totalWait = 0;
                // The task writes result on a background thread, and this loop reads it once the
                // task reports it done.
                while (!task.done && totalWait < 6)
                {
                    totalWait++;
                    Thread.Sleep(100);
                }
                if (!task.done)
                {
                    rVal += "  - Timed out\n";
                    // Cancel(true) asks the background task to stop, and the report gets the
                    // timeout line instead of its result.
                    task.Cancel(true);
                }
                else
                {
                    rVal += task.result;
                }
                task.Dispose();
            }
            catch (Exception ex)
            {
                rVal = rVal + "  Exception: [" + ex.Message;
                if (ex.InnerException != null)
                {
                    rVal = rVal + "  Inner Exception: {" + ex.InnerException.Message + "}\n";
                }
                rVal += "]\n";
            }

            return rVal;
        }


        /// <summary>
        /// Attempts a TCP connect with the given socket family and DualMode and waits at most 2000
        /// ms. On success the report lists both endpoints and their families; a timeout or refused
        /// connect reports "Not Connected", and any exception from DualMode, parsing or connecting
        /// is written into the report instead of thrown. The ip argument is used as the endpoint's
        /// port.
        /// </summary>
        string TestDotNetSocketConnection(string host, int ip, AddressFamily addressFamily, bool dualSocket)
        {
            string rVal = "";

            try
            {
                using Socket socket = new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp);
                // DualMode must be set before connecting; it lets an IPv6 socket reach IPv4
                // addresses.
                socket.DualMode = dualSocket;

                var hostAddress = System.Net.IPAddress.Parse(host);
                var endpoint = new IPEndPoint(hostAddress, ip);
                IAsyncResult result = socket.BeginConnect(endpoint, null, null);
                // Blocks for up to 2000 ms; true means the attempt finished, not that it
                // succeeded, hence the Connected check.
                bool success = result.AsyncWaitHandle.WaitOne(2000, true);

                if (success && socket.Connected)
                {
                    rVal += "  - Connected\n";
                    rVal += "      LocalEndPoint.AddressFamily: " + socket.LocalEndPoint.AddressFamily.ToString() + " \n";
                    rVal += "      LocalEndPoint: " + socket.LocalEndPoint.ToString() + " \n";
                    rVal += "      RemoteEndPoint.AddressFamily: " + socket.RemoteEndPoint.AddressFamily.ToString() + " \n";
                    rVal += "      RemoteEndPoint: " + socket.RemoteEndPoint.ToString() + " \n";
                    // EndConnect completes the async operation after the report is written; the
                    // using declaration closes the socket when the method returns.
                    socket.EndConnect(result);
                }
                else
                {
                    rVal += "  - Not Connected\n";
                }
            }
            catch (Exception ex)
            {
                rVal = rVal + "  Exception: [" + ex.Message;
                if (ex.InnerException != null)
                {
                    rVal = rVal + "  Inner Exception: {" + ex.InnerException.Message + "}\n";
                }
                rVal += "]\n";
            }

            return rVal;
        }


        /// <summary>
        /// Runs the Java lookup on a background task, pauses 100 ms, then polls up to 16 more times
        /// at 100 ms, about 1.7 s in total, before reporting a timeout and cancelling.
        /// </summary>
        string TestJavaDnsLookup(string host)
        {
            string rVal = "";

            try
            {
                TestJavaDnsLookupTask task = new TestJavaDnsLookupTask();
                task.host = host;
                task.Execute();
                Thread.Sleep(100);
                int totalWait = 0;
                while (!task.done && totalWait < 16)
                {
                    totalWait++;
                    Thread.Sleep(100);
                }
                if (!task.done)
                {
                    rVal += "  - Timed out\n";
                    task.Cancel(true);
                }
                else
                {
                    rVal += task.result;
                }
                task.Dispose();
            }
            catch (Exception ex)
            {
                rVal = rVal + "  Exception: [" + ex.Message;
                if (ex.InnerException != null)
                {
                    rVal = rVal + "  Inner Exception: {" + ex.InnerException.Message + "}\n";
                }
                rVal += "]\n";
            }

            return rVal;
        }


        /// <summary>
        /// Same wait pattern as TestJavaDnsLookup, about 1.7 s at most, but the task resolves
        /// through System.Net.Dns and reports host name, aliases and labelled addresses.
        /// </summary>
        string TestDotNetDnsLookup(string host)
        {
            string rVal = "";
            try
            {
                TestDotNetDnsLookupTask task = new TestDotNetDnsLookupTask();
                task.host = host;
                task.Execute();
                Thread.Sleep(100);
                int totalWait = 0;
                while (!task.done && totalWait < 16)
                {
                    totalWait++;
                    Thread.Sleep(100);
                }
                if (!task.done)
                {
                    rVal += "  - Timed out\n";
                    task.Cancel(true);
                }
                else
                {
                    rVal += task.result;
                }
                task.Dispose();
            }
            catch (Exception ex)
            {
                rVal = rVal + "  Exception: [" + ex.Message;
                if (ex.InnerException != null)
                {
                    rVal = rVal + "  Inner Exception: {" + ex.InnerException.Message + "}\n";
                }
                rVal += "]\n";
            }

            return rVal;
        }


        /// <summary>
        /// Opens a Java socket to host and port on the AsyncTask's background thread and writes a
        /// text report into result. done is set only after result is final, on both the success and
        /// the exception path, which the poll loop in TestJavaSocketConnection relies on; the
        /// report travels in result, not in the return value.
        /// </summary>
        class TestConnectSocketTask : AsyncTask<string, int, string>
        {
            public string host { get; set; }
            public int ip { get; set; }
            public string result { get; set; } = "";
            public bool done { get; private set; } // set once result is complete

            Java.Net.Socket testSocket;

            protected override string RunInBackground(params string[] @params)
            {
                try
                {
                    // This constructor connects at once, so the background thread blocks here
                    // until the connection completes or fails.
                    testSocket = new Java.Net.Socket(host, ip);


                    if (testSocket == null)
                    {
                        this.result += "  - Timed Out.\n";
                    }
                    else
                    {
                        if (testSocket.IsConnected)
                        {
                            this.result += "  - Connected to HostName " + testSocket.InetAddress.HostName + "\n";
                            this.result += "  - Connected to HostAddress " + testSocket.InetAddress.HostAddress + "\n";
                        }
                        else
                        {
                            this.result += "  - Not Connected\n";
                        }
                        testSocket.Close();
                    }
                }
                catch (System.Exception ex)
                {
                    this.result = this.result + "  Exception: [" + ex.Message;
                    if (ex.InnerException != null)
                    {
                        this.result = this.result + "  Inner Exception: {" + ex.InnerException.Message + "}\n";
                    }
                    this.result += "]\n";
                }

                this.done = true;
                return "";
            }
        }


        /// <summary>
        /// Resolves host with InetAddress.GetAllByName on the background thread and writes each
        /// address and host name as a "*"-marked block into result, then sets done after success or
        /// failure.
        /// </summary>
        class TestJavaDnsLookupTask : AsyncTask<string, int, string>
        {
            public string host { get; set; }
            public string result { get; set; } = "";
            public bool done { get; private set; } // set once result is complete


            protected override string RunInBackground(params string[] @params)
            {
                try
                {
                    Java.Net.InetAddress[] list = Java.Net.InetAddress.GetAllByName(this.host);

                    foreach (Java.Net.InetAddress inetAddress in list)
                    {
                        this.result += " *\n";
                        this.result = this.result + "   Host Address:" + inetAddress.HostAddress + "\n";
                        this.result = this.result + "   Host Name:" + inetAddress.HostName + "\n";
                    }
                }
                catch (System.Exception ex)
                {
                    this.result = this.result + "  Exception: [" + ex.Message;
                    if (ex.InnerException != null)
                    {
                        this.result = this.result + "  Inner Exception: {" + ex.InnerException.Message + "}\n";
                    }
                    this.result += "]\n";
                }

                this.done = true;
                return "";
            }
        }


        /// <summary>
        /// Resolves host through System.Net.Dns on the background thread; the report holds the host
        /// name, every alias and each address labelled by family, and done is set after any
        /// outcome.
        /// </summary>
        class TestDotNetDnsLookupTask : AsyncTask<string, int, string>
        {
            public string host { get; set; }
            public string result { get; set; } = "";
            public bool done { get; private set; } // set once result is complete

            protected override string RunInBackground(params string[] @params)
            {
                try
                {
                    IPHostEntry list = Dns.GetHostEntry(this.host);
                    if (list == null)
                    {
                        this.result += "  - No Results\n";
                    }
                    else
                    {
                        this.result = this.result + "  - Host Name: " + list.HostName + "\n";

                        if (list.Aliases != null)
                        {
                            foreach (string alias in list.Aliases)
                            {
                                this.result = this.result + "  - Alias: " + alias + "\n";
                            }
                        }

                        if (list.AddressList != null)
                        {
                            foreach (IPAddress listedIP in list.AddressList)
                            {
                                // Each address is labelled IPv4, IPv6 or a generic label for any
                                // other family, then its text form is appended.
                                if (listedIP.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    this.result += "  - IPv4 Address: ";
                                }
                                else if (listedIP.AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    this.result += "  - IPv6 Address: ";
                                }
                                else
                                {
                                    this.result += "  - Address: ";
                                }

                                this.result = this.result + listedIP.ToString() + "\n";
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    this.result = this.result + "  Exception: [" + ex.Message;
                    if (ex.InnerException != null)
                    {
                        this.result = this.result + "  Inner Exception: {" + ex.InnerException.Message + "}\n";
                    }
                    this.result += "]\n";
                }
                this.done = true;
                return "";
            }
        }


        /// <summary>
        /// Raised after the hardware PTT configuration dialog finishes; it has no default handler,
        /// so it is invoked with a null check.
        /// </summary>
        public event Action OnConfigHardwarePttButtonComplete;

        /// <summary>
        /// Shows the configuration dialog on the main activity, waits for it, then raises the
        /// completion event. Being async void, it returns to the caller at the first await, so
        /// completion is signalled only through the event.
        /// </summary>
        public async void configHardwarePttButton()
        {
            await MainActivity.Instance.ShowHardwarePttConfigDialog();

            OnConfigHardwarePttButtonComplete?.Invoke();
        }

        /// <summary>
        /// Opens the system accessibility settings screen; NewTask is added on API 23 and older and
        /// on API 28 and later, not in between. Any exception is printed to the console rather than
        /// thrown.
        /// </summary>
        public void openAccessibilitySettings()
        {
            try
            {
                Intent mIntent = new Intent("android.settings.ACCESSIBILITY_SETTINGS");
                if ((Android.OS.Build.VERSION.SdkInt <= Android.OS.BuildVersionCodes.M) || Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.P)
                {
                    mIntent.AddFlags(ActivityFlags.NewTask);
                }
            
                if (mIntent != null)
                {
                    context.StartActivity(mIntent);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// True only when accessibility is on and an enabled service name contains "oblero.talk",
        /// compared case-insensitively. Any exception reads as false.
        /// </summary>
        public bool isAccessibilityEnabled
        {
            get
            {
                try
                {
                    // The secure setting reads 1 when accessibility is on; a missing setting
                    // defaults to 0.
                    int accessibilityEnabled = Android.Provider.Settings.Secure.GetInt(context.ContentResolver, Android.Provider.Settings.Secure.AccessibilityEnabled, 0);
                    if (accessibilityEnabled == 1)
                    {
                        String enabledServices = Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.EnabledAccessibilityServices);

                        if (enabledServices.ToLower().Contains("oblero.talk"))
                        {
                            return true;
                        }
                    }

                    return false;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    return false;
                }
            }
        }


        /// <summary>
        /// Delegates to MainActivity.Instance, so the main activity must exist when this is called.
        /// </summary>
        public bool GetPermissions(int requestCode, bool AskForMissingPermissions)
        {
            return MainActivity.Instance.GetPermissions(requestCode, AskForMissingPermissions);
        }


        public void SetIdleTimerDisabled(bool idleTimerDisabled)
        {
        }

    }

}
