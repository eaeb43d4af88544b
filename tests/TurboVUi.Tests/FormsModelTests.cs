/*
 * Checks how a gateway version string maps to its major version: the leading number, 8 when the
 * string is empty or null, and a throw for non-numeric text.
 */
using System;
using TurboVUiForms;
using Xunit;

namespace TurboVUi.Tests
{
    public class FormsModelTests
    {
        /// <summary>
        /// "8.1.2" gives 8 from its first dot-separated part, and "7" with no dot gives 7.
        /// </summary>
        [Theory]
        [InlineData("8.1.2", 8)]
        [InlineData("7", 7)]
        [InlineData("", 8)]
        [InlineData(null, 8)]
        public void GatewayMajorVersionIsTheLeadingNumberOrEightWhenNeverLearned(string version, int major)
        {
            Assert.Equal(major, GatewayItemModel.GetGatewayMajorVersionFromString(version));
        }

        [Fact]
        public void GatewayMajorVersionOfGarbageThrows()
        {
            Assert.Throws<FormatException>(() => GatewayItemModel.GetGatewayMajorVersionFromString("abc"));
        }
    }
}
