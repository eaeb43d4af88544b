/*
 * Connects two Phone clients to the gateway whose port GatewayFixture provides, inside the shared
 * Android app. A channel set by one phone must show on both. A transmit by one must be heard by
 * the other through the mic and speaker files, and the other's own request must be refused while
 * it lasts. The heard audio is judged by counting zero crossings, because GSM coding changes the
 * samples but should keep a 440 Hz tone near 440 Hz.
 */
using System;
using System.IO;
using System.Linq;
using DrabeLio.Core.Client.Managers;
using TurboVUi;
using Xunit;

namespace TurboVUi.Tests
{
    [Collection("Android app")]
    public class CallTests : IClassFixture<GatewayFixture>
    {
        private readonly AndroidAppFixture app;
        private readonly GatewayFixture gateway;

        public CallTests(AndroidAppFixture app, GatewayFixture gateway)
        {
            this.app = app;
            this.gateway = gateway;
        }

        [Fact]
        public void ChannelSetByOnePhoneIsEchoedToBoth()
        {
            using (var a = new Phone(gateway.Port, "ann", "ann123"))
            using (var b = new Phone(gateway.Port, "bob", "bob123"))
            {
                // Each phone, including the one that asked, waits for the channel name to change,
                // so the test passes only once the change has come back to both.
                a.Controller.Channels.SetChannel(2, 1);

                Assert.True(Wait.Until(() => a.Controller.Channels.CurrentZoneChannel.Channel.name == "Operations"));
                Assert.True(Wait.Until(() => b.Controller.Channels.CurrentZoneChannel.Channel.name == "Operations"));
                a.Controller.Channels.SetChannel(1, 1);
                Assert.True(Wait.Until(() => b.Controller.Channels.CurrentZoneChannel.Channel.name == "Dispatch"));
            }
        }

        [Fact]
        public void TransmitIsGrantedHeardByTheOtherPhoneAndASecondTransmitIsRefused()
        {
            string mic = Path.Combine(app.Home, "call-mic.pcm"), speaker = Path.Combine(app.Home, "call-speaker.pcm");
            // One second of 440 Hz at 11025 samples per second and amplitude 8000, written as
            // 22050 bytes.
            short[] tone = Enumerable.Range(0, 11025).Select(i => (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 11025.0))).ToArray();
            File.WriteAllBytes(mic, tone.SelectMany(BitConverter.GetBytes).ToArray());
            Environment.SetEnvironmentVariable("TURBOVUI_MIC", mic);
            Environment.SetEnvironmentVariable("TURBOVUI_SPEAKER", speaker);
            try
            {
                using (var a = new Phone(gateway.Port, "ann", "ann123"))
                using (var b = new Phone(gateway.Port, "bob", "bob123"))
                {
                    a.Controller.Settings.AudioCodec = AudioFormatCompression.GSM;
                    // Set from the event handlers and polled by the waits below.
                    bool aRefused = false, bRefused = false, bHeardAnn = false, bIdleAgain = false;
                    a.Controller.Calls.RequestToTransmitRejected += m => aRefused = true;
                    b.Controller.Calls.RequestToTransmitRejected += m => bRefused = true;
                    b.Controller.Calls.CallStatusChanged += (m, from, to, status) =>
                    {
                        if (status == CallStatus.Receiving && from.name == "ann") bHeardAnn = true;
                        if (status == CallStatus.Idle && bHeardAnn) bIdleAgain = true;
                    };

                    a.Controller.Calls.RequestToTransmit(User.CreateUnknownId());
                    // Either a reporting Transmitting or audio already reaching the speaker file
                    // counts as a granted transmit.
                    Assert.True(Wait.Until(() => a.Controller.Calls.CallStatus == CallStatus.Transmitting || File.Exists(speaker)));
                    // b asks while a holds the channel, so its request must be refused.
                    b.Controller.Calls.RequestToTransmit(User.CreateUnknownId());
                    Assert.True(Wait.Until(() => bRefused));
                    // 8000 bytes, or 4000 samples (about 0.36 s), must have reached the speaker
                    // before a releases.
                    Assert.True(Wait.Until(() => File.Exists(speaker) && new FileInfo(speaker).Length >= 8000));
                    Assert.False(aRefused);
                    // A second press while talking is refused on the phone; the release still ends the call.
                    a.Controller.Calls.RequestToTransmit(User.CreateUnknownId());
                    // Checked with no wait, so the refusal must be raised during the call to
                    // RequestToTransmit.
                    Assert.True(aRefused);
                    a.Controller.Calls.StopTransmitting();

                    Assert.True(Wait.Until(() => bHeardAnn && bIdleAgain));
                    byte[] heard = File.ReadAllBytes(speaker);
                    short[] samples = Enumerable.Range(0, heard.Length / 2).Select(i => BitConverter.ToInt16(heard, i * 2)).ToArray();
                    // A sine crosses zero twice per cycle, so one second of 440 Hz gives about 880
                    // crossings, and 880 / 2 / (11025 / 11025.0) = 440; the range allows roughly
                    // 9% either way.
                    int crossings = Enumerable.Range(1, samples.Length - 1).Count(i => (samples[i - 1] < 0) != (samples[i] < 0));
                    double frequency = crossings / 2.0 / (samples.Length / 11025.0);
                    Assert.InRange(frequency, 400, 480);
                }
            }
            finally
            {
                // Cleared so these paths do not reach later tests in the same process.
                Environment.SetEnvironmentVariable("TURBOVUI_MIC", null);
                Environment.SetEnvironmentVariable("TURBOVUI_SPEAKER", null);
            }
        }
    }
}
