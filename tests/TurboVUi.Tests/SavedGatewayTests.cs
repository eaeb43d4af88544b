/*
 * Drives the app's settings screens and checks what ends up in stored client data, read back with
 * the app's XML storage. A gateway added on the edit page is saved with its alias, address, user
 * and version, and removed after confirmation. Toggling compression and setting microphone gain
 * are saved once the settings page is left, and the audio codec follows the compression switch at
 * once.
 */
using System.Linq;
using Droid;
using TurboVUi;
using TurboVUiAppController;
using TurboVUiForms;
using Xunit;

namespace TurboVUi.Tests
{
    [Collection("Android app")]
    public class SavedGatewayTests : IClassFixture<GatewayFixture>
    {
        private readonly AndroidAppFixture app;
        private readonly GatewayFixture gateway;

        public SavedGatewayTests(AndroidAppFixture app, GatewayFixture gateway)
        {
            this.app = app;
            this.gateway = gateway;
        }

        /// <summary>
        /// Reads a fresh copy on each call, so each call shows what is stored at that moment.
        /// </summary>
        private static ClientData Saved()
        {
            return new XmlDataStorage(new DroidKeyValueStorageFactory()).Read<ClientData>("ClientData");
        }

        [Fact]
        public void GatewayAddedOnTheEditPageIsSavedWithItsAliasAndRemovedAgain()
        {
            app.Do("tap settings.png");
            Assert.True(app.Until(() => app.CurrentPage is SettingsPage));
            try
            {
                app.Do("tap add.png");
                Assert.True(app.Until(() => app.CurrentPage is EditGatewayPage));
                // The port goes into the same field as the address, after a colon.
                app.Do("type IP Address or DNS Name=127.0.0.1:" + gateway.Port);
                app.Do("type Username=ann");
                app.Do("type Password=ann123");
                app.Do("tap Save");

                // Both the return to the settings page and the stored entry are polled, because
                // either can lag behind the tap.
                Assert.True(app.Until(() => app.CurrentPage is SettingsPage && Saved().Gateways.Any(g => g.Port == gateway.Port)));
                Gateway saved = Saved().Gateways.Single(g => g.Port == gateway.Port);
                // The alias and version come from the gateway itself; neither was typed on the
                // page.
                Assert.Equal(new[] { "Depot Gateway", "127.0.0.1", "ann", "8.1.0" }, new[] { saved.Alias, saved.IP, saved.Username, saved.GWVersion });

                app.Do("tap Depot Gateway");
                Assert.True(app.Until(() => app.CurrentPage is EditGatewayPage));
                app.Do("tap Remove");
                // Remove first asks for confirmation, and the entry stays until Yes is chosen.
                Assert.True(app.Until(() => app.Host.PendingChoice != null));
                app.Do("choose Yes");
                Assert.True(app.Until(() => !Saved().Gateways.Any(g => g.Port == gateway.Port)));
            }
            finally
            {
                app.Do("back");
                // Returns toward the connection page for the next test. The result is not
                // asserted, so an earlier failure is the one reported.
                app.Until(() => app.CurrentPage is ConnectionPage);
            }
        }

        [Fact]
        public void SettingsChangedOnTheSettingsTabAreSavedAndTheCodecFollowsCompression()
        {
            app.Do("tap settings.png");
            Assert.True(app.Until(() => app.CurrentPage is SettingsPage));
            // The starting value is kept so the expectations hold whichever way the switch starts.
            bool compressed = TurboVUIClient.Instance.ClientPreferences.UseDataCompression;
            try
            {
                app.Do("tap Settings");
                app.Do("tap Use Data Compression");
                app.Do("slide Microphone Gain=600");
                // The codec follows the flipped setting at once: GSM when compression turns on,
                // INTERNAL_PCM when it turns off.
                Assert.Equal(compressed ? AudioFormatCompression.INTERNAL_PCM : AudioFormatCompression.GSM, TurboVUIClient.Instance.ClientController.Settings.AudioCodec);
            }
            finally
            {
                app.Do("back");
            }
            // The preferences are checked only after leaving the page, when they have been saved.
            Assert.True(app.Until(() => Saved().UserPreferences.RecordGainmB == 600 && Saved().UserPreferences.UseDataCompression == !compressed));
        }
    }
}
