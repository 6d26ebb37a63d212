using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlanTests
    {
        [Fact]
        public void DrawResidentialZone()
        {
            using var s = new Session().City();
            s.Zone(1, (400, 400), (600, 400), (600, 600));
            s.Do("objects");
            Assert.Equal(1, Session.Layer(560, 450));
            Assert.Equal(0, Session.Layer(300, 300));
        }
    }
}
