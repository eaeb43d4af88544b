/*
 * Tests two helpers outside the app. Debounce must report a held value once and ignore a value
 * taken back at once. IPDNSHelper must split a gateway address into host and port, filling in
 * 48222 when the port is absent or unusable.
 */
using System.Threading;
using ValneTia.Common;
using ValneTia.Common.HelperObjects;
using Xunit;

namespace TurboVUi.Tests
{
    public class AppControllerTests
    {
        [Fact]
        public void DebounceRaisesOnceForAHeldPressAndNotForAShortBlip()
        {
            var debounce = new Debounce(100, 100);
            int changes = 0;
            // An AutoResetEvent is consumed by each successful WaitOne, which lets the test check
            // afterwards that no further event arrived.
            var changed = new AutoResetEvent(false);
            // Interlocked because the count is raised in the handler and read on the test thread.
            debounce.OnChange += () => { Interlocked.Increment(ref changes); changed.Set(); };

            // The blip: true and then false before any wait, so 300 ms passing with no event shows
            // the short true was never reported.
            debounce.SetValue(true);
            debounce.SetValue(false);
            Assert.False(changed.WaitOne(300));
            Assert.False(debounce.CurrentValue);

            // Two trues count as one change; the second WaitOne checks that nothing follows the
            // first event.
            debounce.SetValue(true);
            debounce.SetValue(true);
            Assert.True(changed.WaitOne(5000));
            Assert.False(changed.WaitOne(300));
            Assert.Equal(1, changes);
            Assert.True(debounce.CurrentValue);

            // The release is reported as well, bringing the count to two.
            debounce.SetValue(false);
            Assert.True(changed.WaitOne(5000));
            Assert.Equal(2, changes);
            Assert.False(debounce.CurrentValue);
        }

        [Theory]
        [InlineData("192.168.1.20", true, false, "192.168.1.20", "192.168.1.20:48222")]
        [InlineData("10.0.0.1:50000", true, false, "10.0.0.1", "10.0.0.1:50000")]
        [InlineData("gateway.example.com", false, true, "gateway.example.com", "gateway.example.com:48222")]
        [InlineData("radio-gw:1234", false, true, "radio-gw", "radio-gw:1234")]
        [InlineData("1.2.3", false, false, "1.2.3", "1.2.3:48222")]
        [InlineData("300.1.1.1", false, false, "300.1.1.1", "300.1.1.1:48222")]
        [InlineData("bad host!", false, false, "bad host!", "bad host!:48222")]
        [InlineData("host:99999", false, false, "host", "host:48222")]
        [InlineData("", false, false, "", ":48222")]
        public void AddressIsAnIpOrAHostNameWithThePortOr48222(string address, bool isIp, bool isDns, string host, string hostAndPort)
        {
            Assert.Equal(isIp, IPDNSHelper.CanParseToIp(address));
            Assert.Equal(isDns, IPDNSHelper.CanParseToDNS(address));
            Assert.Equal(host, IPDNSHelper.GetDNSOnly(address));
            Assert.Equal(hostAndPort, IPDNSHelper.GetDNSAndPort(address));
        }
    }
}
