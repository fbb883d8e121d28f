using System;
using Keysight.ModularInstruments.M9xxxSupport;
using Xunit;

namespace M9xxxSupport.Tests
{
    public class ChannelPlanTests
    {
        [Fact]
        public void Gsm1800UplinkChannel512Is1710_2MHz()
        {
            Assert.Equal(1710200000.0, ChannelPlan.Frequency(Band.Gsm1800, Direction.Uplink, 512));
        }
    }
}
