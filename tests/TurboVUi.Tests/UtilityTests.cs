/*
 * Tests ExpirableDictionary expiry, PairHash pair replacement and audio normalization.
 */
using System;
using System.Threading;
using Shared;
using Xunit;

namespace TurboVUi.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ClearedItemsDoNotExpireTheItemAddedAgainUnderTheirKey()
        {
            var items = new ExpirableDictionary<string, int>();
            items.AddItem("ann", 1, TimeSpan.FromMilliseconds(100));
            items.Clear();
            // The first entry's 100 ms expiry passes during the one-second sleep; value 2 must
            // survive it after Clear.
            items.AddItem("ann", 2, TimeSpan.FromSeconds(30));
            Thread.Sleep(1000);
            Assert.Equal(2, items.GetValue("ann"));
        }

        [Fact]
        public void PairHashForgetsTheOldPairWhenAKeyOrValueIsAddedAgain()
        {
            var pairs = new PairHash<string, Version>();
            pairs.Add("ann", new Version(1, 0));
            pairs.Add("ann", new Version(2, 0));
            // Re-adding "ann" removes the ann and 1.0 pair both ways; adding bob with 2.0 then
            // removes ann.
            Assert.Null(pairs.Get(new Version(1, 0)));
            pairs.Add("bob", new Version(2, 0));
            Assert.Null(pairs.Get("ann"));
            Assert.Equal("bob", pairs.Get(new Version(2, 0)));
        }

        [Fact]
        public void NormalizingAConstantSignalCentresItToSilence()
        {
            // Two samples of 0.25 come out as zeros, so a constant level is removed.
            Assert.Equal(new float[] { 0, 0 }, ValneTia.Audio.AudioUtil.NormalizeAudio(new float[] { 0.25f, 0.25f }));
        }
    }
}
