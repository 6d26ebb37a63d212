using System;
using VirtualGreenPlanner;
using Xunit;

namespace Tests
{
    public class SunPositionTests
    {
        // Helsinki (60.17 N, 24.94 E) at solar noon on the June (10:22 UTC) and December (10:18 UTC)
        // solstices: published altitude 53.3 and 6.4 degrees, azimuth 180. SunPosition has no
        // refraction correction, so both cases stay well above the horizon; tolerance 1 degree.
        [Theory]
        [InlineData(6, 20, 22, 53.3)]
        [InlineData(12, 21, 18, 6.4)]
        public void CalculateSunPosition_MatchesPublishedPositions(int month, int day, int minute, double altitude)
        {
            SunPosition.CalculateSunPosition(new DateTime(2024, month, day, 10, minute, 0, DateTimeKind.Utc), 60.17, 24.94,
                out double azimuth, out double outAltitude);

            Assert.InRange(outAltitude * 180 / Math.PI, altitude - 1, altitude + 1);
            Assert.InRange(azimuth * 180 / Math.PI, 179, 181);
        }
    }
}
