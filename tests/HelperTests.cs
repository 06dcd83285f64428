using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.Robotics.AW.PowerSources;
using Xunit;

namespace DRAVEVIO.Robotics.AW.Tests
{
    public class ConversionHelperTests
    {
        private readonly ConversionHelper _helper = new ConversionHelper();

        [Fact]
        public void WireSpeedConvertsToTheRegionsUnitRounded()
        {
            string unit;
            Assert.Equal(166.67f, _helper.Convert(10f, "m/min", LocaleUnits.Europe, out unit));
            Assert.Equal("mm/s", unit);
            Assert.Equal(393.7f, _helper.Convert(10f, "m/min", LocaleUnits.US, out unit), 2);
            Assert.Equal("ipm", unit);
        }
    }
}
