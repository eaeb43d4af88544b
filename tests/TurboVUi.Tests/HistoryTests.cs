/*
 * Runs calls and texts between two logged-in phones on the in-process gateway and checks what the
 * receiving phone keeps. It covers the recent-history list after a fresh login, a paged per-user
 * history query, replay of a kept call with pause and resume, and a position sent by the app's own
 * client. Audio goes in and out through files named by the TURBOVUI_MIC and TURBOVUI_SPEAKER
 * environment variables. Talk clears the microphone variable, and each test clears the speaker
 * variable in its finally block. Talk drives one call end to end and returns the receiver's stored
 * stream id for it.
 */
using System;
using System.IO;
using System.Linq;
using DrabeLio.Core.Client.Managers;
using TurboVUi;
using TurboVUiAppController;
using Xunit;

namespace TurboVUi.Tests
{
    /// <summary>
    /// Shares the "Android app" collection with the other app tests, so xUnit does not run them in
    /// parallel over the shared app fixture and the process-wide environment variables.
    /// </summary>
    [Collection("Android app")]
    public class HistoryTests : IClassFixture<GatewayFixture>
    {
        private readonly AndroidAppFixture app;
        private readonly GatewayFixture gateway;

        public HistoryTests(AndroidAppFixture app, GatewayFixture gateway)
        {
            this.app = app;
            this.gateway = gateway;
        }

        /// <summary>
        /// ann talks for a moment on the channel; bob hears it. Returns the call's stream id.
        /// </summary>
        private AudioID Talk(Phone ann, Phone bob, string speaker)
        {
            string mic = Path.Combine(app.Home, "history-mic.pcm");
            // One second of tone: 11025 samples of a 300 Hz sine at amplitude 7000, each written
            // as a 16-bit sample, so the file is 22050 bytes long.
            File.WriteAllBytes(mic, Enumerable.Range(0, 11025).SelectMany(i => BitConverter.GetBytes((short)(7000 * Math.Sin(2 * Math.PI * 300 * i / 11025.0)))).ToArray());
            Environment.SetEnvironmentVariable("TURBOVUI_MIC", mic);
            Environment.SetEnvironmentVariable("TURBOVUI_SPEAKER", speaker);
            bool idle = false;
            // The flag only ever turns on, so a later status change cannot hide that the call
            // reached Idle.
            bob.Controller.Calls.CallStatusChanged += (m, from, to, status) => idle |= status == CallStatus.Idle;
            ann.Controller.Calls.RequestToTransmit(User.CreateUnknownId());
            // 20000 bytes is about 0.9 s of the 11025 Hz 16-bit mono audio the phones use, so most
            // of the tone must be heard before the talker stops.
            Assert.True(Wait.Until(() => File.Exists(speaker) && new FileInfo(speaker).Length >= 20000));
            ann.Controller.Calls.StopTransmitting();
            // Waiting for Idle on the receiver ensures the call has ended before its id is looked
            // up.
            Assert.True(Wait.Until(() => idle));
            // Only the microphone is cleared here. The speaker file stays set because callers keep
            // measuring it after Talk returns, and they clear it themselves.
            Environment.SetEnvironmentVariable("TURBOVUI_MIC", null);
            // Finds the receiver's last call from the talker, then the stored audio for that call
            // id.
            return bob.Controller.AudioHistoryPlayer.GetAudioByCallId(bob.Controller.AudioHistoryPlayer.GetLastCallId(bob.Subscriber("ann")));
        }

        [Fact]
        public void RecentHistoryAfterLoginAndPagedQueryHoldTheCallsAndTexts()
        {
            string speaker = Path.Combine(app.Home, "history-speaker.pcm");
            try
            {
                using (var ann = new Phone(gateway.Port, "ann", "ann123"))
                {
                    using (var bob = new Phone(gateway.Port, "bob", "bob123"))
                    {
                        ann.Controller.Texts.SendText("Back at base", ann.Subscriber("bob"));
                        Assert.NotNull(Talk(ann, bob, speaker));
                    }
                    // A fresh login of the same receiver, so the history checked below is what the
                    // gateway sends and not what the first session saw live.
                    using (var bob = new Phone(gateway.Port, "bob", "bob123"))
                    {
                        // ann's newest event, the call after her text, is her recent history.
                        Assert.True(Wait.Until(() => bob.Controller.History.GetRecentHistory().Any(e => e.user.name == "ann")));
                        // Single also proves there is one recent entry for that user. It is the
                        // call because the call came after the text.
                        Assert.IsAssignableFrom<GWAudioHistoryEvent>(bob.Controller.History.GetRecentHistory().Single(e => e.user.name == "ann"));

                        var fetcher = bob.Controller.History.GetHistoryFetcherForUser(bob.Subscriber("ann"));
                        var page = fetcher.Next(TimeSpan.FromSeconds(3)).ToList();
                        Assert.NotEmpty(page.OfType<GWAudioHistoryEventV2>());
                        Assert.Equal("Back at base", Assert.Single(page.OfType<GWTextHistoryEvent>()).text);
                        // The first page already held both events, so a second fetch returns
                        // nothing and the fetcher reports no more pages.
                        Assert.Empty(fetcher.Next(TimeSpan.FromSeconds(3)));
                        Assert.False(fetcher.HasNext);
                        fetcher.Stop();
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TURBOVUI_SPEAKER", null);
            }
        }

        [Fact]
        public void ReplayOfAKeptCallPlaysItAgainAndPausesAndResumes()
        {
            string speaker = Path.Combine(app.Home, "replay-speaker.pcm");
            try
            {
                using (var ann = new Phone(gateway.Port, "ann", "ann123"))
                using (var bob = new Phone(gateway.Port, "bob", "bob123"))
                {
                    AudioID call = Talk(ann, bob, speaker);
                    // The number of bytes heard during the live call, which replay must grow past.
                    long heardLive = new FileInfo(speaker).Length;
                    var player = bob.Controller.AudioHistoryPlayer;

                    player.Play(call);
                    // Replay writes to the same speaker file, so growth past the live length shows
                    // that the call is playing again.
                    Assert.True(Wait.Until(() => new FileInfo(speaker).Length > heardLive));
                    player.TogglePause();
                    Assert.True(player.Paused);
                    player.TogglePause();
                    Assert.False(player.Paused);
                    // Measured after resuming, so the next wait proves playback continues and does
                    // not count bytes written before the pause.
                    long beforeResume = new FileInfo(speaker).Length;
                    Assert.True(Wait.Until(() => new FileInfo(speaker).Length > beforeResume));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TURBOVUI_SPEAKER", null);
            }
        }

        [Fact]
        public void TheAppSendsItsPositionAfterLoginAndTheOtherPhoneSeesIt()
        {
            // The app's client takes its position from this variable. The test checks the first
            // two values as latitude and longitude.
            Environment.SetEnvironmentVariable("TURBOVUI_POSITION", "51.5,-0.12,3");
            TurboVUIClient client = TurboVUIClient.Instance;
            try
            {
                using (var bob = new Phone(gateway.Port, "bob", "bob123"))
                {
                    Assert.True(client.Connect("127.0.0.1", gateway.Port, "ann", "ann123", TimeSpan.FromSeconds(5), 3, true));
                    // Longitude is expected to be -0.12, hence the plus in Math.Abs(s.longitude +
                    // 0.12).
                    Assert.True(Wait.Until(() => bob.Controller.Statuses.GetAllSubscriberStatus().Any(s => s.user.name == "ann" && Math.Abs(s.latitude - 51.5) < 0.001 && Math.Abs(s.longitude + 0.12) < 0.001)));
                }
            }
            finally
            {
                client.Disconnect();
                Environment.SetEnvironmentVariable("TURBOVUI_POSITION", null);
            }
        }
    }
}
