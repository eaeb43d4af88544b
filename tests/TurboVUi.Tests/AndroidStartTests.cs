/*
 * Checks the running Android app through the shared AndroidAppFixture. It confirms that the app
 * opens on the connection page with the client instance created. It confirms that client data
 * written by one XmlDataStorage over the Droid key-value storage is read back equal by a fresh one
 * and lands as a JSON file under the app's home folder. It also confirms that audio the recorder
 * reads from the mic file, passed to the player, reaches the speaker file byte for byte.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Droid;
using TurboVUiAppController;
using TurboVUiForms;
using ValneTia.Android;
using ValneTia.Audio;
using Xunit;

namespace TurboVUi.Tests
{
    /// <summary>
    /// Joining the "Android app" collection gives these tests the one shared app and runs them one
    /// at a time with the other tests of that collection.
    /// </summary>
    [Collection("Android app")]
    public class AndroidStartTests
    {
        private readonly AndroidAppFixture app;

        public AndroidStartTests(AndroidAppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void TheAppStartsOnTheConnectionPageListingTheGateways()
        {
            var page = Assert.IsType<ConnectionPage>(app.CurrentPage);
            Assert.NotNull(TurboVUIClient.Instance);
            Assert.Equal(App.AppPage.ConnectionPage, App.CurrentPage);
        }

        [Fact]
        public void ClientDataWrittenThroughTheAppStorageIsReadBackEqualByANewStorage()
        {
            var gateway = new Gateway("Depot", "127.0.0.1", 48222, "ann", "secret", "8.1.2", "2.0.1", new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc));
            var preferences = new UserPreferencesData { RecordGainmB = 300, UseDataCompression = false, HardwarePttButtonId = 27 };
            new XmlDataStorage(new DroidKeyValueStorageFactory()).Write(new ClientData(new[] { gateway }, preferences), "ClientDataTest");

            // A second storage instance, so the data must come back from what was stored rather
            // than from anything the writing instance kept.
            ClientData back = new XmlDataStorage(new DroidKeyValueStorageFactory()).Read<ClientData>("ClientDataTest");

            Assert.Equal(preferences, back.UserPreferences);
            Gateway read = Assert.Single(back.Gateways);
            // The gateway is compared field by field as arrays, so the check rests on the stored
            // values rather than on how Gateway objects compare.
            Assert.Equal(new object[] { gateway.Alias, gateway.IP, gateway.Port, gateway.Username, gateway.Password, gateway.GWVersion, gateway.RadioVersion, gateway.LastConnected },
                new object[] { read.Alias, read.IP, read.Port, read.Username, read.Password, read.GWVersion, read.RadioVersion, read.LastConnected });
            // The key passed to Write becomes the file name shared_prefs/ClientDataTest.json under
            // the fixture's home folder.
            Assert.True(File.Exists(Path.Combine(app.Home, "shared_prefs", "ClientDataTest.json")));
        }

        [Fact]
        public void RecorderReadsTheMicFileAndPlayerWritesItToTheSpeakerFile()
        {
            string mic = Path.Combine(app.Home, "mic.pcm"), speaker = Path.Combine(app.Home, "speaker.pcm");
            // 4410 samples of 16-bit PCM at amplitude 6000 give 8820 bytes, 0.4 s at 11025 Hz; i /
            // 5.0 radians per sample makes a period of about 31.4 samples, roughly 351 Hz.
            byte[] tone = Enumerable.Range(0, 4410).SelectMany(i => BitConverter.GetBytes((short)(6000 * Math.Sin(i / 5.0)))).ToArray();
            File.WriteAllBytes(mic, tone);
            Environment.SetEnvironmentVariable("TURBOVUI_MIC", mic);
            Environment.SetEnvironmentVariable("TURBOVUI_SPEAKER", speaker);
            try
            {
                var format = new PCMFormat(11025, 16, 1);
                // The tone is 8820 bytes, and the test expects exactly the first two recorded
                // buffers to rebuild it, so each buffer must carry 4410 bytes.
                var player = new DroidAudioPlayer(format, 4410, 0, false);
                player.Start();
                var recorder = new DroidAudioRecorder(format, 4410, false, 0, false);
                int buffers = 0;
                var done = new ManualResetEventSlim();
                // Only the first two buffers reach the player and any later ones are dropped, so
                // the speaker file can equal the tone exactly.
                recorder.AudioDataRecordedEvent += (r, data) =>
                {
                    if (buffers < 2) player.Write(data);
                    if (++buffers == 2) done.Set();
                };
                recorder.Start();
                Assert.True(recorder.HasBeenStarted);
                Assert.True(done.Wait(5000));
                recorder.Stop();
                player.Stop();
                // The player must have finished writing before the speaker file is read back and
                // compared.
                Assert.True(player.isDone);

                Assert.Equal(tone, File.ReadAllBytes(speaker));
            }
            finally
            {
                // Cleared so the mic and speaker paths of this test do not carry over into later
                // tests in the same process.
                Environment.SetEnvironmentVariable("TURBOVUI_MIC", null);
                Environment.SetEnvironmentVariable("TURBOVUI_SPEAKER", null);
            }
        }
    }
}
