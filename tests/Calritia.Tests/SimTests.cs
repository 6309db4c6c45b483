using Calritia.Sim;
using Xunit;

namespace Calritia.Tests
{
    public class SimTests
    {
        [Fact]
        public void RoundStartsWithThreeStops()
        {
            var sim = new GameSim(Cities.All()[0], 1);
            Assert.Equal(3, sim.Stations.Count);
        }
    }
}
