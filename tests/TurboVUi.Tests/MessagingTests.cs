/*
 * Puts two phones on the in-process gateway and checks messages between them. A text comes back to
 * its sender as sent and reaches the addressee. The second phone appears among the subscribers and
 * is removed once it disconnects. A radio check reports one radio available and the other
 * unavailable. An emergency raised on one phone reaches the other. Handlers are attached before
 * each action and their results polled with Wait.Until, since events can arrive after the call
 * returns.
 */
using System.Linq;
using DrabeLio.Core.Client.Managers;
using TurboVUi;
using Xunit;

namespace TurboVUi.Tests
{
    [Collection("Android app")]
    public class MessagingTests : IClassFixture<GatewayFixture>
    {
        private readonly GatewayFixture gateway;

        public MessagingTests(AndroidAppFixture app, GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void TextIsEchoedToTheSenderAndDeliveredToTheAddressee()
        {
            using (var a = new Phone(gateway.Port, "ann", "ann123"))
            using (var b = new Phone(gateway.Port, "bob", "bob123"))
            {
                OnSendTextMsg echoed = null;
                ReceiveTextMsg received = null;
                // Both handlers are attached before SendText, so neither event can be missed.
                a.Controller.Texts.TextMessageSent += m => echoed = m;
                b.Controller.Texts.TextMessageReceived += m => received = m;

                a.Controller.Texts.SendText("Gate 3 is open", a.Subscriber("bob"));

                // The echo and the delivery can come in either order, and the wait ends only once
                // both have arrived.
                Assert.True(Wait.Until(() => echoed != null && received != null));
                Assert.Equal("Gate 3 is open", received.text);
                Assert.Equal("ann", received.user.name);
                Assert.Equal("bob", echoed.toUser.name);
            }
        }

        [Fact]
        public void AnotherPhoneIsAddedToTheSubscribersAndRemovedWhenItLeaves()
        {
            using (var a = new Phone(gateway.Port, "ann", "ann123"))
            {
                bool removed = false;
                // Attached before the second phone exists, so its later removal is the one
                // observed.
                a.Controller.Statuses.SubscriberStatusRemoved += (m, s) => removed |= s.user.name == "bob";
                using (var b = new Phone(gateway.Port, "bob", "bob123"))
                {
                    Assert.NotNull(a.Subscriber("bob"));
                    // Only radio entries are compared, sorted by name, because the list also holds
                    // the logged-in phones.
                    Assert.Equal(new[] { "Truck 1", "Truck 2" }, a.Controller.Statuses.GetAllSubscriberStatus().Where(s => s.user.isMototrboRadio).Select(s => s.user.name).OrderBy(n => n));
                }
                // The second phone was disposed at the end of the inner using, which disconnects
                // it.
                Assert.True(Wait.Until(() => removed));
            }
        }

        [Fact]
        public void RadioCheckReportsAvailableAndUnavailableRadios()
        {
            using (var a = new Phone(gateway.Port, "ann", "ann123"))
            {
                // Each check waits up to 5 s for an answer.
                Assert.Equal(RadioCheckResult.Available, a.Controller.Statuses.RemoteCheckRadio(a.Subscriber("Truck 1"), System.TimeSpan.FromSeconds(5)));
                Assert.Equal(RadioCheckResult.Unavailable, a.Controller.Statuses.RemoteCheckRadio(a.Subscriber("Truck 2"), System.TimeSpan.FromSeconds(5)));
            }
        }

        [Fact]
        public void EmergencyOfOnePhoneReachesTheOther()
        {
            using (var a = new Phone(gateway.Port, "ann", "ann123"))
            using (var b = new Phone(gateway.Port, "bob", "bob123"))
            {
                User from = null;
                b.Controller.Emergency.EmergencyReceived += user => from = user;

                a.Controller.Emergency.EmergencyState = true;

                // The state reads back true at once on the sending phone, before the other phone
                // has received anything.
                Assert.True(a.Controller.Emergency.EmergencyState);
                Assert.True(Wait.Until(() => from != null));
                Assert.Equal("ann", from.name);
            }
        }
    }
}
