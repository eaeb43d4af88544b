/*
 * Drives the app's push-to-talk sources and checks that they reach the client's PTT state: a
 * Bluetooth headset's serial commands, a configured hardware key and the on-screen touch button.
 * It also covers a serial link that fails or drops, the hardware-key setup dialog on the settings
 * page, and clearing a tapped notification. WatchPtt installs a fresh Debounce on the client
 * singleton so each test can poll CurrentValue. Tests that change shared client state put it back
 * in a finally block.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Android.Views;
using TurboVUiAppController;
using TurboVUiForms;
using ValneTia.Common;
using Xunit;

namespace TurboVUi.Tests
{
    /// <summary>
    /// There is no gateway fixture, because nothing here logs in.
    /// </summary>
    [Collection("Android app")]
    public class PttSourceTests
    {
        private readonly AndroidAppFixture app;

        public PttSourceTests(AndroidAppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The settled PTT state that PTTDown and PTTUp drive, as the live screen owns it.
        /// </summary>
        private static Debounce WatchPtt()
        {
            var debounce = new Debounce(50, 50);
            // The client's PTTDown and PTTUp drive whichever Debounce is set here. Each test puts
            // it back to null in its finally block.
            TurboVUIClient.Instance.debounce = debounce;
            return debounce;
        }

        [Fact]
        public void HeadsetPressAndReleaseOnItsSerialPortReachPttDownAndUp()
        {
            Debounce ptt = WatchPtt();
            var headset = TurboVUIClient.Instance.BluetoothManager.ActiveDevice;
            Assert.Equal("APTT Headset", headset.Name);
            try
            {
                Assert.True(headset.StartConnectionTest());
                // Appending a line to headset.txt in the app home feeds it to the headset's serial
                // link: P presses and R releases.
                File.AppendAllText(Path.Combine(app.Home, "headset.txt"), "+PTT=P\r\n");
                // Polled, because the pressed state appears only once the debounce settles.
                Assert.True(Wait.Until(() => ptt.CurrentValue));
                File.AppendAllText(Path.Combine(app.Home, "headset.txt"), "+PTT=R\r\n");
                Assert.True(Wait.Until(() => !ptt.CurrentValue));
            }
            finally
            {
                // Cleanup runs even after a failed assert, so the next test starts with no
                // connection test, no serial link and no debounce installed.
                headset.StopConnectionTest();
                ((ValneTia.Android.Bluetooth.DroidBluetoothDevice)headset).DisconnectSpp();
                TurboVUIClient.Instance.debounce = null;
            }
        }

        /// <summary>
        /// A serial port whose remote end has dropped the link, as Android reports it on a read.
        /// </summary>
        private sealed class DroppedLink : MemoryStream
        {
            /// <summary>
            /// Every read fails with the IOException that Android reports when the remote end has
            /// closed the socket.
            /// </summary>
            public override int ReadByte() => throw new IOException("bt socket closed, read return: -1");
        }

        [Fact]
        public void ASerialLinkThatFailsOrDropsEndsSoTheNextConnectStarts()
        {
            const string serialPort = ValneTia.Bluetooth.BluetoothServiceProtocol.SPP;
            var device = new Android.Bluetooth.BluetoothDevice("APTT Away", "00:11:22:33:44:66", Android.Bluetooth.BluetoothDeviceType.Classic, serialPort);
            var link = new ValneTia.Android.Bluetooth.DroidBluetoothRfcommSocket(device, serialPort);
            var messages = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Debug messages are the only sign of how each connect attempt went, so they are
            // queued for the waits below.
            link.OnDebugMessage += (sender, message) => messages.Enqueue(message);

            // Out of range: the connect fails and the attempt ends.
            Assert.True(link.ConnectRfCommSocketAsClient());
            // The first attempt must fail with a socket exception message.
            Assert.True(Wait.Until(() => messages.Any(m => m.StartsWith("RfComm socket exception"))));
            // A later connect must be accepted and start a second ConnectAsync, which shows that
            // the failed attempt ended.
            Assert.True(Wait.Until(() => link.ConnectRfCommSocketAsClient() && messages.Count(m => m.StartsWith("RfComm Client ConnectAsync")) >= 2));

            // In range, then the remote end drops the link: it is reported disconnected.
            device.RfcommPeer = () => new DroppedLink();
            bool disconnected = false;
            // Attached before the connect, so the drop cannot be reported unseen.
            link.OnRfCommDisconnected += (sender, e) => disconnected = true;
            // Retries the connect until one is accepted and the link reports connected, now that
            // the dropping peer is in range.
            Assert.True(Wait.Until(() => link.ConnectRfCommSocketAsClient() && link.IsRfCommConnected));
            Assert.True(Wait.Until(() => disconnected));
            // After the drop the link no longer reports connected, so the next connect starts
            // anew.
            Assert.False(link.IsRfCommConnected);
        }

        [Fact]
        public void TheConfiguredHardwareKeyReachesPttDownAndUpAndOtherKeysDoNot()
        {
            Debounce ptt = WatchPtt();
            // Only keycode 27 is set as the PTT key, and the finally block sets it back to 0.
            TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId = 27;
            try
            {
                // An unconfigured key is not consumed, and after 150 ms the PTT state has still
                // not changed.
                Assert.False(app.Host.PressKey((Keycode)24, KeyEventActions.Down));
                Thread.Sleep(150);
                Assert.False(ptt.CurrentValue);

                // The configured key is consumed on both down and up.
                Assert.True(app.Host.PressKey((Keycode)27, KeyEventActions.Down));
                Assert.True(Wait.Until(() => ptt.CurrentValue));
                Assert.True(app.Host.PressKey((Keycode)27, KeyEventActions.Up));
                Assert.True(Wait.Until(() => !ptt.CurrentValue));
            }
            finally
            {
                TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId = 0;
                TurboVUIClient.Instance.debounce = null;
            }
        }

        [Fact]
        public void OneTapOnTheHardwarePttSwitchOpensOneKeyDialogOnceTheSettingsPageHasAppearedAgain()
        {
            app.Do("tap settings.png");
            Assert.True(app.Until(() => app.CurrentPage is SettingsPage));
            try
            {
                // Opening the edit page and going back makes the settings page appear a second
                // time. In that case one tap must still open only one dialog.
                app.Do("tap add.png");
                Assert.True(app.Until(() => app.CurrentPage is EditGatewayPage));
                app.Do("back");
                Assert.True(app.Until(() => app.CurrentPage is SettingsPage));
                app.Do("tap Settings");
                app.Do("tap Use Hardware PTT Button");

                // Exactly one dialog is showing after the single tap.
                Assert.Equal(1, app.Host.Dialogs.Count(d => d.IsShowing));

                // A key beyond the offered keycodes, then OK, ends the configuration with no key.
                app.Do("key down 300");
                app.Do("key up 300");
                // No offered key was chosen, so OK ends the configuration and leaves the button id
                // at 0.
                app.Do("choose OK");
                Assert.False(TurboVUIClient.Instance.AltPttSources.InHardwarePttConfig);
                Assert.Equal(0, TurboVUIClient.Instance.AltPttSources.HardwarePttButtonId);
            }
            finally
            {
                while (app.Host.Dialogs.Any(d => d.IsShowing)) app.Do("choose Cancel");
                // Leaves the settings page once no dialog is still open.
                app.Do("back");
            }
        }

        [Fact]
        public void ThePttButtonReportsPressAndReleaseAndLeavesThemToTheNativeButton()
        {
            var ptt = new ValneTia.XamarinFormsUI.TouchableButton();
            int downs = 0, ups = 0;
            ptt.TouchDown += b => downs++;
            ptt.TouchUp += b => ups++;
            var renderer = (Xamarin.Forms.Platform.Android.ButtonRenderer)Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(ptt, app.Activity);

            // DispatchTouch returns false for both down and up, leaving them to the native button,
            // while the Forms button raises TouchDown and TouchUp once each.
            Assert.False(renderer.Control.DispatchTouch(new MotionEvent(MotionEventActions.Down)));
            Assert.False(renderer.Control.DispatchTouch(new MotionEvent(MotionEventActions.Up)));
            Assert.Equal(1, downs);
            Assert.Equal(1, ups);
        }

        [Fact]
        public void TappingANotificationClearsIt()
        {
            // Posts a local notification with id 11, which the host records under that id.
            TurboVUIClient.Instance.DeviceNativeCall.LocalNotification(11, "Text message received from ann: hi");
            Assert.True(app.Host.Notifications.ContainsKey(11));

            app.Host.TapNotification(11);
            // Runs the work the tap queued, because the notification is removed only by that work.
            app.Host.RunPending();

            Assert.False(app.Host.Notifications.ContainsKey(11));
        }
    }
}
