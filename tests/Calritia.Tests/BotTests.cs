/*
 * Tests Bot.Act on GameSim games. Each test builds a game, lets SimTests.Play run it with bot:
 * true until a condition holds, calls Bot.Act once more, and then checks the state it leaves. The
 * three tests cover playing a city up to week 4, choosing between two pending upgrades, and
 * linking a fourth station with no free bridge left.
 */
using System.Linq;
using Calritia.Sim;
using Xunit;

namespace Calritia.Tests
{
    public class BotTests
    {
        [Theory]
        [InlineData("toshkent")]
        [InlineData("andijon")]
        [InlineData("guliston")]
        public void BotPlaysACity(string city)
        {
            var sim = new GameSim(Cities.ById(city), 11);
            SimTests.Play(sim, () => sim.Week == 4 || sim.GameOver, bot: true);
            Bot.Act(sim);
            Assert.False(sim.GameOver);
            Assert.Null(sim.Pending);
            Assert.True(sim.Delivered > 0);
            Assert.All(sim.Stations, s => Assert.True(sim.OnAnyLine(s)));
            var lines = sim.Lines.Where(l => l.Active).ToList();
            // Spare trams pass only if every active line already has GameSim.MaxTramsPerLine; the
            // next line applies the same rule to carriages.
            Assert.True(sim.TramsFree == 0 || lines.All(l => l.Trams.Count == GameSim.MaxTramsPerLine));
            Assert.True(sim.CarriagesFree == 0 || lines.All(l => l.Trams.All(t => t.Carriages == GameSim.MaxCarriages)));
            Assert.Equal(0, sim.HubsFree);
        }

        [Theory]
        [InlineData(Upgrade.Bridges, Upgrade.Hub, false, Upgrade.Hub)]
        [InlineData(Upgrade.Hub, Upgrade.Carriage, false, Upgrade.Carriage)]
        [InlineData(Upgrade.Line, Upgrade.Bridges, false, Upgrade.Bridges)]  // lines left unused
        [InlineData(Upgrade.Carriage, Upgrade.Line, true, Upgrade.Line)]     // every unlocked line runs
        public void BotTakesTheMostUsefulUpgrade(Upgrade a, Upgrade b, bool linesFull, Upgrade chosen)
        {
            var sim = SimTests.Town();
            sim.SetStops(sim.Lines[0], SimTests.At(sim, "ABC"), false);
            if (linesFull) sim.UnlockedLines = 1;
            var before = (sim.UnlockedLines, sim.Bridges);
            sim.Pending = new[] { a, b };
            Bot.Act(sim);
            Assert.Null(sim.Pending);
            // The upgrade taken is read off in this order. (Upgrade)(-1) matches no InlineData, so
            // the test fails if no counter moved.
            var took = sim.UnlockedLines > before.UnlockedLines ? Upgrade.Line
                : sim.Bridges > before.Bridges ? Upgrade.Bridges
                : sim.Stations.Any(s => s.Hub) ? Upgrade.Hub
                : sim.Lines.Any(l => l.Trams.Any(t => t.Carriages > 0)) ? Upgrade.Carriage : (Upgrade)(-1);
            Assert.Equal(chosen, took);
        }

        [Fact]
        public void BotLinksANewStationAcrossTheRiver()
        {
            var sim = SimTests.Town(bridges: 0);
            SimTests.Play(sim, () => sim.Stations.Count == 4, bot: true);
            Bot.Act(sim);
            Assert.True(sim.OnAnyLine(sim.Stations[3]));
            Assert.Equal(0, sim.BridgesFree);
        }
    }
}
