/*
 * Tests GameSim by calling its public moves (SetStops, AddTram, AddCarriage, RemoveTram, MakeHub,
 * ChooseUpgrade) and Step, then checking the free-stock counters, tram positions and the Events
 * log. Town builds a four-stop city split by a river, At turns stop letters into open stations,
 * and Served puts every open stop of a named city on the first line. Play steps the sim until a
 * condition holds, answering each upgrade offer so time keeps moving. Many tests set sim fields
 * directly, such as TramsFree, Time or Overcrowd, to reach a state without playing up to it.
 */
using System;
using System.Linq;
using Calritia.Sim;
using Xunit;

namespace Calritia.Tests
{
    public class SimTests
    {
        /// <summary>
        /// A small town: A, B, C in a row west of a river, D across it. Start names the stops
        /// opened at once; the rest open over time.
        /// </summary>
        internal static GameSim Town(int bridges = 2, float demand = 1f, string start = "ABC") =>
            new GameSim(new CityDef
            {
                Id = "town", Name = "Town", Center = new P2(2, 0),
                Start = start.Select(c => c.ToString()).ToArray(),
                Stations = new[]
                {
                    new StationDef("A", 0, 0, Kind.Uy), new StationDef("B", 2, 0, Kind.Ish),
                    new StationDef("C", 4, 0, Kind.Bozor), new StationDef("D", 8, 0, Kind.Oqish),
                },
                Water = new[] { new WaterDef("River", 0.3f, new P2(6, -40), new P2(6, 40)) },
                Rules = new CityRules { Bridges = bridges, Demand = demand },
            }, 1);

        /// <summary>
        /// Each letter is matched against Def.Name in the order given, so "CAB" yields C, A, B.
        /// First throws if a stop has not opened yet, so callers must name only stops in Town's
        /// start string or ones already opened.
        /// </summary>
        internal static Station[] At(GameSim sim, string names) =>
            names.Select(n => sim.Stations.First(s => s.Def.Name == n.ToString())).ToArray();

        /// <summary>Steps as the game does, taking the first offer each week (or letting the bot play), until done.</summary>
        internal static void Play(GameSim sim, Func<bool> done, bool bot = false)
        {
            // The cap of 40000 steps of 0.05 stops a condition that never comes true, and the
            // assert below then fails the test instead of hanging it.
            for (int i = 0; i < 40000 && !done(); i++)
            {
                // An offer must be answered, because WeekEndBringsATramAndHoldsTimeForAChoice
                // shows Step does not advance Time while Pending is set.
                if (bot) Bot.Act(sim);
                else if (sim.Pending != null) sim.ChooseUpgrade(0);
                sim.Step(0.05f);
            }
            Assert.True(done());
        }

        static int Count(GameSim sim, SimEventType type) => sim.Events.Count(e => e.Type == type);

        /// <summary>
        /// Uses seed 3 and puts every station open at the start on the first line, not looped, so
        /// riders can move from the first step.
        /// </summary>
        static GameSim Served(string city)
        {
            var sim = new GameSim(Cities.ById(city), 3);
            Assert.True(sim.SetStops(sim.Lines[0], sim.Stations.ToArray(), false));
            return sim;
        }

        [Fact]
        public void EveryCityStartsWithThreeStopsOfThreeKinds()
        {
            var all = Cities.All();
            // Fourteen distinct ids, and each name must come back through ById. The eight seeds
            // check that the three opening stops always have three different kinds, whatever the
            // seed.
            Assert.Equal(14, all.Select(c => c.Id).Distinct().Count());
            foreach (var city in all)
            {
                Assert.Equal(city.Name, Cities.ById(city.Id).Name);
                for (int seed = 0; seed < 8; seed++)
                {
                    var sim = new GameSim(city, seed);
                    Assert.Equal(3, sim.Stations.Select(s => s.Kind).Distinct().Count());
                    Assert.Equal(3, Count(sim, SimEventType.StationOpened));
                }
            }
            // The lookup matches ids exactly: "toshkent" is used as an id elsewhere here, but the
            // capitalised form returns null.
            Assert.Null(Cities.ById("Toshkent"));
        }

        [Fact]
        public void LineIsDrawnExtendedLoopedAndDeleted()
        {
            var sim = new GameSim(Cities.ById("samarqand"), 5);
            var s = sim.Stations;
            var line = sim.Lines[0];
            // The first tram placed when the line is drawn comes out of this stock, which is why
            // the count is one lower below.
            int trams = sim.TramsFree;
            Assert.True(sim.SetStops(line, [s[0], s[1]], false));
            Assert.True(line.Active);
            Assert.Single(line.Trams);
            Assert.True(sim.SetStops(line, [s[0], s[1], s[2]], false));
            Assert.True(sim.SetStops(line, [s[0], s[1], s[2]], true));
            Assert.True(line.Loop);
            // A looped line of three stops has three legs, the closing leg included.
            Assert.Equal(3, line.SegmentCount);
            sim.CarriagesFree = 1;
            Assert.True(sim.AddCarriage(line));
            Assert.Equal(trams - 1, sim.TramsFree);
            // Clearing the stops returns the line's tram and its carriage to the free stock.
            Assert.True(sim.SetStops(line, [], false));
            Assert.False(line.Active);
            Assert.Empty(line.Trams);
            Assert.Equal(trams, sim.TramsFree);
            Assert.Equal(1, sim.CarriagesFree);
        }

        [Theory]
        [InlineData("A", false, "")]
        [InlineData("ABA", false, "")]
        [InlineData("AB", true, "")]
        [InlineData("CD", false, "")]        // a bridge over the river, none in the budget
        [InlineData("ABCD", true, "bridge")] // the closing leg needs a second bridge
        [InlineData("BC", false, "one line")]
        [InlineData("AB", false, "over")]
        public void LineIsRefused(string stops, bool loop, string setup)
        {
            // All four stops are open, and Lines[1] is used so that the "one line" case can lock
            // it. Rejected cases: one stop, a repeated stop, a two-stop loop, C-D with no bridge,
            // and ABCD looped with one bridge, because C-D and the closing D-A leg each cross. A
            // locked line and a finished game are refused too. CanSetStops and SetStops must
            // agree.
            var sim = Town(bridges: setup == "bridge" ? 1 : 0, start: "ABCD");
            var line = sim.Lines[1];
            if (setup == "one line") { sim.UnlockedLines = 1; sim.SetStops(sim.Lines[0], At(sim, "AB"), false); }
            if (setup == "over") sim.GameOver = true;
            Assert.False(sim.CanSetStops(line, At(sim, stops), loop));
            Assert.False(sim.SetStops(line, At(sim, stops), loop));
            Assert.False(line.Active);
        }

        [Fact]
        public void BridgesAreCountedOncePerLine()
        {
            // Only one bridge is in the budget. Extending to BCD still passes with none free,
            // because the line already holds the bridge for its C-D leg. A second line over the
            // river is refused, and redrawing the first line to ABC, which does not cross, gives
            // the bridge back.
            var sim = Town(bridges: 1, start: "ABCD");
            var line = sim.Lines[0];
            Assert.True(sim.SetStops(line, At(sim, "CD"), false));
            Assert.Equal(0, sim.BridgesFree);
            Assert.True(sim.SetStops(line, At(sim, "BCD"), false));
            Assert.False(sim.CanSetStops(sim.Lines[1], At(sim, "DC"), false));
            Assert.True(sim.SetStops(line, At(sim, "ABC"), false));
            Assert.Equal(1, sim.BridgesFree);
        }

        [Theory]
        [InlineData("toshkent", 0f, 0f, -2.35f, 0.25f, false, 1)]    // the Anhor bends on the track and goes on across it
        [InlineData("guliston", 0.05f, -4.25f, -0.5f, 4.1f, true, 1)] // the Döstlik runs along the track, then leaves on the other side
        [InlineData("guliston", 1.8f, 0.45f, 0.3f, 3.3f, true, 0)]    // and here turns back to the side it came from
        [InlineData("toshkent", 0f, 0f, 1f, -1.8f, true, 1)]         // the track bends on the Salor and goes on across it
        public void RiverMeetingTheTrackAtABendIsCrossedOnlyIfItGoesOn(string city, float ax, float ay, float bx, float by,
            bool diagonalFirst, int crossings) =>
            Assert.Equal(crossings, new GameSim(Cities.ById(city), 1).Crossings(new P2(ax, ay), new P2(bx, by), diagonalFirst));

        [Fact]
        public void RedrawnLineKeepsItsTramsInPlace()
        {
            var sim = Town();
            var line = sim.Lines[0];
            sim.SetStops(line, At(sim, "AB"), false);
            var tram = line.Trams[0];
            // Steps until the tram has left A for B, so it is moving along the leg A-B.
            Play(sim, () => !tram.AtStop);
            sim.SetStops(line, At(sim, "CAB"), false);    // the leg A-B is kept
            // In CAB, A is index 1 and B is index 2, so the tram keeps running from 1 to 2 in
            // direction 1 and stays off the stop.
            Assert.Equal((1, 2, 1, false), (tram.Idx, tram.Next, tram.Dir, tram.AtStop));
            sim.SetStops(line, At(sim, "ACB"), false);    // the leg is gone: it waits at the nearer end
            Assert.Equal((0, true), (tram.Idx, tram.AtStop));
            sim.SetStops(line, At(sim, "BC"), false);     // both gone: the stop nearest A
            // In BC, B at x=2 is nearer A at x=0 than C at x=4 is, and B is index 0.
            Assert.Equal(0, tram.Idx);
        }

        [Fact]
        public void TramsCarriagesAndHubsAreAddedAndTakenOff()
        {
            var sim = Town();
            var line = sim.Lines[0];
            sim.SetStops(line, At(sim, "ABC"), false);
            Assert.True(sim.AddTram(line));
            // Drawing the line took one tram and AddTram took another, leaving 1, so Town starts
            // with three free.
            Assert.Equal(1, sim.TramsFree);
            sim.CarriagesFree = 2;
            Assert.True(sim.AddCarriage(line));
            Assert.True(sim.AddCarriage(line));
            Assert.All(line.Trams, t => Assert.Equal(12, t.Capacity));
            var first = line.Trams[0];
            Assert.True(sim.RemoveTram(line));
            // Taking a tram off by line returns one carriage, so each of the two trams carried one
            // of the two added carriages.
            Assert.Equal((2, 1), (sim.TramsFree, sim.CarriagesFree));
            Assert.True(sim.RemoveTram(first));
            Assert.Equal((3, 2), (sim.TramsFree, sim.CarriagesFree));
            Assert.Empty(line.Trams);
            sim.HubsFree = 1;
            var a = sim.Stations[0];
            Assert.True(sim.MakeHub(a));
            // A hub raises the stop's capacity to 14 and uses up the one free hub.
            Assert.Equal((true, 14, 0), (a.Hub, a.Capacity, sim.HubsFree));
        }

        [Theory]
        [InlineData("tram on an idle line")]
        [InlineData("tram with none free")]
        [InlineData("fifth tram")]
        [InlineData("tram after game over")]
        [InlineData("take off from an empty line")]
        [InlineData("take off a tram twice")]
        [InlineData("carriage with none free")]
        [InlineData("carriage on a line without trams")]
        [InlineData("fourth carriage")]
        [InlineData("hub with none free")]
        [InlineData("hub twice")]
        public void MoveIsRefused(string move)
        {
            var sim = Town();
            var line = sim.Lines[0];
            sim.SetStops(line, At(sim, "AB"), false);
            var tram = line.Trams[0];
            sim.CarriagesFree = 1;
            sim.HubsFree = 1;
            // Starts true so that a case name with no match fails the test instead of passing
            // silently.
            bool done = true;
            switch (move)
            {
                case "tram on an idle line": done = sim.AddTram(sim.Lines[1]); break;
                case "tram with none free": sim.TramsFree = 0; done = sim.AddTram(line); break;
                // The line already has one tram, so the fourth AddTram is its fifth and is refused
                // even though trams remain free.
                case "fifth tram": sim.TramsFree = 9; for (int i = 0; i < 4; i++) done = sim.AddTram(line); break;
                case "tram after game over": sim.GameOver = true; done = sim.AddTram(line); break;
                case "take off from an empty line": done = sim.RemoveTram(sim.Lines[1]); break;
                case "take off a tram twice": sim.RemoveTram(tram); done = sim.RemoveTram(tram); break;
                case "carriage with none free": sim.CarriagesFree = 0; done = sim.AddCarriage(line); break;
                case "carriage on a line without trams": done = sim.AddCarriage(sim.Lines[1]); break;
                // With a single tram on the line, the fourth carriage is refused while one is
                // still free.
                case "fourth carriage": sim.CarriagesFree = 4; for (int i = 0; i < 4; i++) done = sim.AddCarriage(line); break;
                case "hub with none free": sim.HubsFree = 0; done = sim.MakeHub(sim.Stations[0]); break;
                case "hub twice": sim.HubsFree = 2; sim.MakeHub(sim.Stations[0]); done = sim.MakeHub(sim.Stations[0]); break;
            }
            Assert.False(done);
        }

        [Fact]
        public void TakenOffTramLeavesItsRidersAtTheStop()
        {
            var sim = Town();
            var line = sim.Lines[0];
            sim.SetStops(line, At(sim, "AB"), false);
            var tram = line.Trams[0];
            // The tram stands at A, whose kind is Uy, so the Uy rider counts as delivered and the
            // Ish rider is left waiting at A.
            tram.Riders.Add(new Passenger { Dest = Kind.Uy });
            tram.Riders.Add(new Passenger { Dest = Kind.Ish });
            Assert.True(sim.RemoveTram(tram));
            Assert.Equal(1, sim.DeliveredByKind[(int)Kind.Uy]);
            Assert.Equal(Kind.Ish, Assert.Single(sim.Stations[0].Waiting).Dest);
        }

        [Fact]
        public void RidersBoardRideAndAreDelivered()
        {
            var sim = Served("buxoro");
            Play(sim, () => sim.Time >= 60f);
            Assert.True(sim.Delivered > 0);
            Assert.Equal(sim.Delivered, sim.DeliveredByKind.Sum());
            Assert.Equal(sim.Delivered, Count(sim, SimEventType.Delivered));
            // Every delivered rider boarded at least once, and a rider who changes lines boards
            // more than once.
            Assert.True(Count(sim, SimEventType.Boarded) >= sim.Delivered);
            Assert.Equal(3, Count(sim, SimEventType.DayStarted));
        }

        [Fact]
        public void RiderChangesLinesToReachItsKind()
        {
            var sim = Town();
            sim.SetStops(sim.Lines[0], At(sim, "AB"), false);
            sim.SetStops(sim.Lines[1], At(sim, "BC"), false);
            var rider = new Passenger { Dest = Kind.Bozor };
            sim.Stations[0].Waiting.Add(rider);
            var second = sim.Lines[1].Trams[0];
            // The first Play waits until the rider is on the second line's tram, which proves the
            // change at B. The second waits until the rider is off it.
            Play(sim, () => second.Riders.Contains(rider));
            Play(sim, () => !second.Riders.Contains(rider));
            Assert.DoesNotContain(sim.Stations, s => s.Waiting.Contains(rider));
            Assert.Contains(sim.Events, e => e.Type == SimEventType.Delivered && e.Station == sim.Stations[2]);
        }

        [Fact]
        public void RiderWaitsForTheTramHeadingItsWay()
        {
            var sim = Town();
            var b = sim.Stations[1];
            var rider = new Passenger { Dest = Kind.Uy };
            b.Waiting.Add(rider);
            sim.SetStops(sim.Lines[0], At(sim, "ABC"), false);
            var tram = sim.Lines[0].Trams[0];
            // Only B has a waiting rider, so the new tram starts there, at index 1.
            Assert.Equal((1, 1), (tram.Idx, tram.Dir));    // starts where most wait, facing C
            // The tram leaves B toward C first, and the rider bound for A stays behind.
            Play(sim, () => !tram.AtStop);
            Assert.Contains(rider, b.Waiting);
            Play(sim, () => tram.Riders.Contains(rider));
            // The rider boards only once the tram has turned back toward A.
            Assert.Equal(-1, tram.Dir);
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 2)]
        public void TramsHoldToSpaceOut(bool hold, int leaving)
        {
            var sim = Town();
            var line = sim.Lines[0];
            sim.HoldForSpacing = hold;
            sim.SetStops(line, At(sim, "ABC"), false);
            sim.AddTram(line);
            // Twenty steps of 0.05 is one time unit. With holding, only one of the two trams has
            // left by then.
            for (int i = 0; i < 20; i++) sim.Step(0.05f);
            Assert.Equal(leaving, line.Trams.Count(t => !t.AtStop));
        }

        [Fact]
        public void WeekEndBringsATramAndHoldsTimeForAChoice()
        {
            var sim = Served("xiva");
            int trams = sim.TramsFree;
            Play(sim, () => sim.Pending != null);
            // The first offer comes as week 2 begins, along with one extra free tram and a single
            // WeekEnded event.
            Assert.Equal(2, sim.Week);
            Assert.Equal(trams + 1, sim.TramsFree);
            Assert.Equal(1, Count(sim, SimEventType.WeekEnded));
            Assert.NotEqual(sim.Pending[0], sim.Pending[1]);
            float time = sim.Time;
            sim.Step(1f);
            Assert.Equal(time, sim.Time);
            // Only indices 0 and 1 exist in the two-item offer, so 2 is refused and Pending stays
            // set.
            Assert.False(sim.ChooseUpgrade(2));
            Assert.True(sim.ChooseUpgrade(0));
            Assert.Null(sim.Pending);
            sim.Step(1f);
            Assert.True(sim.Time > time);
        }

        [Theory]
        [InlineData(Upgrade.Line, 1, 0, 0, 0)]
        [InlineData(Upgrade.Carriage, 0, 1, 0, 0)]
        [InlineData(Upgrade.Bridges, 0, 0, 2, 0)]
        [InlineData(Upgrade.Hub, 0, 0, 0, 1)]
        public void UpgradeTakesEffect(Upgrade upgrade, int lines, int carriages, int bridges, int hubs)
        {
            var sim = Town();
            var before = (sim.UnlockedLines, sim.CarriagesFree, sim.Bridges, sim.HubsFree);
            // The offer is set by hand, with Hub at index 0, so that choosing index 1 applies the
            // upgrade under test. The Hub case checks that exact slot.
            sim.Pending = new[] { Upgrade.Hub, upgrade };
            Assert.True(sim.ChooseUpgrade(1));
            Assert.Equal((before.UnlockedLines + lines, before.CarriagesFree + carriages,
                before.Bridges + bridges, before.HubsFree + hubs),
                (sim.UnlockedLines, sim.CarriagesFree, sim.Bridges, sim.HubsFree));
        }

        [Theory]
        [InlineData(3, true)]
        [InlineData(GameSim.MaxLines, false)]
        public void LineIsOfferedOnlyWhileMoreCanUnlock(int unlocked, bool offered)
        {
            var sim = Town();
            sim.UnlockedLines = unlocked;
            // The loop reads Pending after each step without a null check, so here every step is
            // expected to bring an offer. Picking the non-Line slot keeps UnlockedLines at its set
            // value.
            sim.Time = 40 * GameSim.WeekLength;
            bool seen = false;
            for (int week = 0; week < 30; week++)
            {
                sim.Step(0.05f);
                seen |= sim.Pending.Contains(Upgrade.Line);
                sim.ChooseUpgrade(sim.Pending[0] == Upgrade.Line ? 1 : 0);
            }
            Assert.Equal(offered, seen);
        }

        [Fact]
        public void OvercrowdingEndsAClassicRound()
        {
            // No line is ever drawn, so riders pile up until a station's overcrowding reaches the
            // limit.
            var sim = new GameSim(Cities.ById("nukus"), 2);
            Play(sim, () => sim.GameOver);
            var failed = sim.FailedStation;
            Assert.True(failed.Over && failed.Overcrowd >= GameSim.OvercrowdLimit);
            var end = Assert.Single(sim.Events, e => e.Type == SimEventType.GameOver);
            // The single GameOver event names the failed station and its kind. After that Step no
            // longer advances Time.
            Assert.Equal((failed, failed.Kind), (end.Station, end.Kind));
            float time = sim.Time;
            sim.Step(1f);
            Assert.Equal(time, sim.Time);
        }

        [Fact]
        public void EndlessRoundNeverEndsAndCapsItsCrowding()
        {
            // Endless is set before play, so the same unserved city as the classic test runs for
            // 600 time units without ending.
            var sim = new GameSim(Cities.ById("nukus"), 2) { Endless = true };
            Play(sim, () => sim.Time >= 600f);
            Assert.False(sim.GameOver);
            Assert.All(sim.Stations, s => Assert.True(s.Overcrowd <= GameSim.OvercrowdLimit * GameSim.CalmCrowding
                                                       && s.Waiting.Count <= 2 * s.Capacity));
            // At least one station sits exactly at the cap, so the cap is actually reached and not
            // just unreached.
            Assert.Contains(sim.Stations, s => s.Overcrowd == GameSim.OvercrowdLimit * GameSim.CalmCrowding);
        }

        [Theory]
        [InlineData(7, false, 11f)]   // over capacity: crowding builds
        [InlineData(6, false, 8.5f)]  // at capacity: it drains 1.5 times as fast
        [InlineData(7, true, 8.5f)]   // a hub holds 14
        public void CrowdingBuildsOnlyOverCapacity(int waiting, bool hub, float after)
        {
            // The base capacity is 6, as the at-capacity case shows. Over one time unit, crowding
            // rises by 1 above capacity and falls by 1.5 at or under it, starting from 10.
            var sim = Town();
            var a = sim.Stations[0];
            a.Hub = hub;
            a.Overcrowd = 10f;
            for (int i = 0; i < waiting; i++) a.Waiting.Add(new Passenger { Dest = Kind.Ish });
            sim.Step(1f);
            Assert.Equal(after, a.Overcrowd, 3);
        }

        [Theory]
        [InlineData(0, Kind.Ish)]
        [InlineData(1, Kind.Oqish)]
        [InlineData(4, Kind.Ziyorat)]
        [InlineData(5, null)]
        [InlineData(6, Kind.Bozor)]
        [InlineData(-1, Kind.Bozor)]
        [InlineData(9, Kind.Ish)]
        public void WeekPlanFeaturesAKindADay(int day, Kind? kind) => Assert.Equal(kind, GameSim.FeaturedKind(day));

        [Fact]
        public void PlannedKindIsFeaturedOnlyOnceItsStationIsOpen()
        {
            var sim = Town();
            // Day 0 plans Ish, and B, an Ish stop, is open.
            Assert.Equal(Kind.Ish, sim.FeaturedToday);
            Assert.Null(sim.FeaturedTomorrow);             // no Oqish stop yet
            sim.Time = 5 * GameSim.DayLength;
            // At day 5 the plan has no kind, so none is featured.
            Assert.Null(sim.FeaturedToday);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(5, false)]
        public void FeaturedDayDrawsRidersToItsKind(int day, bool featured)
        {
            // High demand and all stops open give enough riders within 10 time units. Endless
            // keeps crowding from ending the round first.
            var sim = Town(demand: 20f, start: "ABCD");
            sim.Endless = true;
            sim.Time = day * GameSim.DayLength;
            Play(sim, () => sim.Time >= day * GameSim.DayLength + 10f);
            var riders = sim.Stations.Where(s => s.Kind != Kind.Ish).SelectMany(s => s.Waiting).ToList();
            Assert.True(riders.Count > 20);
            // Only riders at non-Ish stops are counted, since a rider is not expected to head for
            // its own stop's kind. On day 0 more than half want Ish, and on day 5 they do not.
            Assert.Equal(featured, riders.Count(p => p.Dest == Kind.Ish) * 2 > riders.Count);
        }

        [Fact]
        public void StationsOpenOverTime()
        {
            var sim = Served("qarshi");
            Play(sim, () => sim.Time >= 100f);
            Assert.True(sim.Stations.Count >= 5);
            Assert.Equal(sim.Stations.Count, Count(sim, SimEventType.StationOpened));
            // Each station's Id equals its place in the list, so ids follow the order in which
            // stations open.
            Assert.All(sim.Stations, s => Assert.Equal(s.Id, sim.Stations.IndexOf(s)));
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 0)]
        public void BridgeIsGrantedWhenNoneCouldReachTheNewStation(int bridges, int granted)
        {
            // Only A, B and C start open. D opens later across the river, and with no bridge in
            // the budget one is granted, so Bridges ends at 1 either way.
            var sim = Town(bridges);
            Play(sim, () => sim.Stations.Count == 4);
            Assert.Equal("D", sim.Stations[3].Def.Name);
            Assert.Equal(1, sim.Bridges);
            Assert.Equal(granted, Count(sim, SimEventType.BridgeGranted));
        }
    }
}
