using System;
using System.IO;
using Droid;
using Xamarin.Forms;
using Xunit;

namespace TurboVUi.Tests
{
    /// <summary>
    /// One app per test process, started as stubs/AndroidHost starts it, with its data folder, mic
    /// and speaker files in a fresh temp folder. The Android stand-in and Forms are process-wide,
    /// so every test that runs the app is in this collection.
    /// </summary>
    public sealed class AndroidAppFixture : IDisposable
    {
        public AndroidAppFixture()
        {
            Home = Path.Combine(Path.GetTempPath(), "turbovui-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("TURBOVUI_HOME", Home);
            // A bonded PTT headset, connected, whose serial port is the file headset.txt.
            File.WriteAllText(Path.Combine(Home, "bluetooth.txt"), "APTT Headset|00:11:22:33:44:55|00001108-0000-1000-8000-00805f9b34fb,00001101-0000-1000-8000-00805f9b34fb|headset.txt\n");
            File.WriteAllText(Path.Combine(Home, "headset.txt"), "");
            Host = AndroidHost.Current;
            Host.CreateApplication<TurboVUIAndroidApplication>();
            Activity = Host.LaunchActivity<MainActivity>();
            Host.RunPending();
        }

        public string Home { get; private set; }
        public AndroidHost Host { get; private set; }
        public MainActivity Activity { get; private set; }

        public Page CurrentPage
        {
            get { return (Application.Current.MainPage as NavigationPage)?.CurrentPage ?? Application.Current.MainPage; }
        }

        /// <summary>
        /// Something the user does, as stubs/AndroidHost takes it from its input, on the main thread.
        /// </summary>
        public void Do(string command)
        {
            bool done = false;
            Host.Post(() => { TurboVUiAndroidHost.Commands.Run(command, CurrentPage); done = true; });
            Until(() => done);
            Until(() => false, 300);
        }

        /// <summary>
        /// Runs the main thread until the condition holds (true) or the time is up (false).
        /// </summary>
        public bool Until(Func<bool> condition, int timeoutMs = 8000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > timeoutMs) return false;
                Host.RunNext(20);
            }
            return true;
        }

        public void Dispose()
        {
            Host.Pause();
            Host.RunPending();
        }
    }

    [CollectionDefinition("Android app")]
    public class AndroidAppCollection : ICollectionFixture<AndroidAppFixture> { }
}
