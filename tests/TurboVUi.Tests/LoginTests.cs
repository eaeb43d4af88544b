/*
 * Logs the app's singleton client in to the in-process gateway and checks what the session learns:
 * the gateway name, two zones, the current channel and the current user. It then checks that
 * Disconnect returns the session to Disconnected. A wrong password must throw and leave the client
 * not logged in.
 */
using System;
using System.Linq;
using DrabeLio.Core.Client.Managers;
using TurboVUiAppController;
using Xunit;

namespace TurboVUi.Tests
{
    [Collection("Android app")]
    public class LoginTests : IClassFixture<GatewayFixture>
    {
        private readonly GatewayFixture gateway;

        public LoginTests(AndroidAppFixture app, GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void GoodLoginReceivesTheGatewayNameZonesAndChannelAndDisconnectEndsIt()
        {
            TurboVUIClient client = TurboVUIClient.Instance;
            try
            {
                Assert.True(client.Connect("127.0.0.1", gateway.Port, "ann", "ann123", TimeSpan.FromSeconds(5), 3, false));

                var controller = client.ClientController;
                Assert.Equal(ClientConnectionStatus.LoggedIn, controller.Session.ConnectionStatus);
                Assert.Equal("Depot Gateway", controller.Session.GatewayName);
                // Zones and the channel arrive after Connect returns, so they are polled rather
                // than read once.
                Assert.True(Wait.Until(() => controller.Channels.Zones.Count == 2 && controller.Channels.CurrentZoneChannel.Channel.name == "Dispatch"));
                Assert.Equal(new[] { "North", "South" }, controller.Channels.Zones.Select(z => z.name));
                Assert.Equal("ann", controller.Session.CurrentUser.name);
            }
            finally
            {
                client.Disconnect();
            }
            // Checked after the finally block, so the state is read only after Disconnect has run.
            Assert.Equal(ClientConnectionStatus.Disconnected, client.ClientController.Session.ConnectionStatus);
        }

        [Fact]
        public void WrongPasswordIsRejectedAndLeavesTheClientLoggedOut()
        {
            TurboVUIClient client = TurboVUIClient.Instance;
            // xUnit's Assert.Throws matches the exact type, so the failure must be thrown as a
            // plain Exception and not as a subclass.
            var error = Assert.Throws<Exception>(() => client.Connect("127.0.0.1", gateway.Port, "ann", "wrong", TimeSpan.FromSeconds(3), 3, false));

            Assert.Equal("Incorrect username or password", error.Message);
            Assert.NotEqual(ClientConnectionStatus.LoggedIn, client.ClientController.Session.ConnectionStatus);
        }
    }
}
