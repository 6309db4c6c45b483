/*
 * Runs a tram network: stations open over time from the city's pool of definitions, passengers
 * appear wanting a station kind, and trams carry them along player-built lines until some station
 * stays overcrowded too long. Step drives each tick in a fixed order: day change, route rebuild if
 * the topology changed, station opening, passenger spawning, tram movement, overcrowding, then the
 * weekly upgrade offer. RebuildRoutes fills legTime and tripTime, and StepTram reads both through
 * RideAhead to decide who alights and who boards. Editing calls such as SetStops and AddTram
 * return false when refused and set topologyDirty, so routes are recomputed on the next Step.
 * While Pending holds an offer, Step returns at once until ChooseUpgrade clears it.
 */
using System;
using System.Collections.Generic;

namespace Calritia.Sim;

public sealed class GameSim
{
    public const int MaxLines = 7;
    public const int MaxTramsPerLine = 4;
    public const int MaxCarriages = 3;
    public const int TramSeats = 6;
    public const int StationCapacity = 6;
    public const int HubCapacity = 14;
    /// <summary>
    /// Seconds of accumulated overcrowding at one station before the game ends; Overcrowd grows by
    /// dt while the station is over capacity.
    /// </summary>
    public const float OvercrowdLimit = 45f;
    public const float DayLength = 18f;
    /// <summary>
    /// 7 × 18 = 126 seconds per week.
    /// </summary>
    public const float WeekLength = 7 * DayLength;
    public const float TramSpeed = 1.3f;
    /// <summary>
    /// Multiplier on the featured kind's destination weight in SpawnPassenger.
    /// </summary>
    public const float FeaturedPull = 5f;
    public const float FeaturedDayRate = 1.15f;
    public const float QuietDayRate = 0.9f;
    /// <summary>
    /// In endless mode Overcrowd is capped at 45 × 0.5 = 22.5, so it never reaches OvercrowdLimit.
    /// </summary>
    public const float CalmCrowding = 0.5f;
    /// <summary>
    /// Per-kind arrays are indexed by (int)Kind, which needs kinds numbered from 0 without gaps.
    /// </summary>
    static readonly int KindCount = Enum.GetValues(typeof(Kind)).Length;
    /// <summary>
    /// A tram may hold for spacing until its dwell reaches MaxHold + MinDwell = 5.45 s, then leaves
    /// anyway.
    /// </summary>
    const float MaxHold = 5f;
    const float SpacingShare = 0.85f;
    /// <summary>
    /// Seconds per boarding or alighting operation; a tram handles one passenger per interval.
    /// </summary>
    const float OpInterval = 0.16f;
    const float MinDwell = 0.45f;
    const float MinStationGap = 0.9f;
    /// <summary>
    /// Assumed stop time at each intermediate stop when estimating ride times.
    /// </summary>
    public const float DwellEstimate = 0.61f;
    /// <summary>
    /// Added each time a trip continues from a stop that is not of the wanted kind.
    /// </summary>
    public const float TransferPenalty = 8f;
    /// <summary>
    /// A waiting passenger boards if the ride ahead is at most this much slower than the best known
    /// trip from here.
    /// </summary>
    public const float BoardSlack = 2f;
    const float NoRoute = float.PositiveInfinity;

    /// <summary>
    /// One entry per weekday; null marks a quiet day with a lower spawn rate.
    /// </summary>
    static readonly Kind?[] WeekPlan =
    {
        Kind.Ish, Kind.Oqish, Kind.Ish, Kind.Oqish, Kind.Ziyorat, null, Kind.Bozor,
    };
    /// <summary>
    /// The double modulo keeps negative indices in range: -1 gives ((-1 % 7) + 7) % 7 = 6.
    /// </summary>
    public static Kind? FeaturedKind(int dayIndex) => WeekPlan[((dayIndex % 7) + 7) % 7];
    public Kind? FeaturedToday => FeaturedOn(Day);
    public Kind? FeaturedTomorrow => FeaturedOn(Day + 1);
    /// <summary>
    /// A planned kind counts as featured only while some open station has it; otherwise nothing is
    /// featured that day.
    /// </summary>
    Kind? FeaturedOn(int dayIndex)
    {
        var k = FeaturedKind(dayIndex);
        if (k == null) return null;
        foreach (var s in Stations) if (s.Kind == k) return k;
        return null;
    }
    /// <summary>
    /// Last day index seen by Step; it starts at 0, so the first DayStarted event comes when day 1
    /// begins.
    /// </summary>
    int today;

    public readonly CityDef City;
    public readonly List<Station> Stations = new();
    public readonly Line[] Lines = new Line[MaxLines];
    public readonly List<SimEvent> Events = new();
    public int UnlockedLines;
    public int TramsFree, CarriagesFree, Bridges, HubsFree;
    public int Delivered;
    public readonly int[] DeliveredByKind = new int[KindCount];
    public bool Endless;
    public float Time;
    public bool GameOver;
    public Station FailedStation;
    /// <summary>
    /// While non-null, Step does nothing until ChooseUpgrade picks one entry.
    /// </summary>
    public Upgrade[]? Pending;
    /// <summary>The spacing rule is on by default.</summary>
    public bool HoldForSpacing = true;

    readonly Random rng;
    readonly List<StationDef> pool = new();
    readonly float[][] tripTime;    // [kind][stationId] — estimated ride + 8s transfer, inf if unreachable
    readonly float[][] legTime = new float[MaxLines][];  // per line, leg i from stop i to next
    /// <summary>
    /// Set by every change to stops, trams or stations; Step rebuilds routes before trams use them.
    /// </summary>
    bool topologyDirty = true;
    /// <summary>
    /// The first extra station opens 14 s in; later intervals are set in Step.
    /// </summary>
    float stationTimer = 14f;
    float nextWeekAt = WeekLength;
    /// <summary>
    /// Week counts from 1; Day runs 0..6 and repeats every week.
    /// </summary>
    public int Week => (int)(Time / WeekLength) + 1;
    public int Day => (int)(Time / DayLength) % 7;

    /// <summary>
    /// Named start stations open in list order at their exact positions, and an unknown name
    /// throws; without a list, three random stations are opened.
    /// </summary>
    public GameSim(CityDef city, int seed)
    {
        City = city;
        UnlockedLines = Math.Min(MaxLines, city.Rules.Lines);
        TramsFree = city.Rules.Trams;
        Bridges = city.Rules.Bridges;
        rng = new Random(seed);
        for (int i = 0; i < MaxLines; i++) Lines[i] = new Line { Id = i };
        tripTime = new float[KindCount][];
        pool.AddRange(city.Stations);
        if (city.Start != null)
            foreach (var name in city.Start)
            {
                var def = pool.Find(d => d.Name == name);
                if (def == null) throw new ArgumentException($"Unknown start station {name}");
                Open(def, def.Kind, shift: false);
            }
        else OpenRandomStart();
    }

    public int ActiveLineCount
    {
        get { int n = 0; foreach (var l in Lines) if (l.Active) n++; return n; }
    }

    /// <summary>
    /// Recounts every line's crossings on each call.
    /// </summary>
    public int BridgesUsed
    {
        get { int n = 0; foreach (var l in Lines) n += CountBridges(l.Stops, l.Loop); return n; }
    }

    public int BridgesFree => Bridges - BridgesUsed;

    /// <summary>
    /// The fewest rivers between a stop and the nearest other stop, following
    /// the track's own steering.
    /// </summary>
    public int BridgesToReach(Station s) => BridgesToReach(s.Pos, skip: s);

    /// <summary>
    /// For each other station, both bend orders are tried and the cheaper kept; with no other
    /// station the answer is 0.
    /// </summary>
    int BridgesToReach(P2 at, Station? skip)
    {
        int best = int.MaxValue;
        foreach (var o in Stations)
            if (!ReferenceEquals(o, skip))
                best = Math.Min(best, Math.Min(
                    Crossings(o.Pos, at), Crossings(o.Pos, at, diagonalFirst: true)));
        return best == int.MaxValue ? 0 : best;
    }

    /// <summary>
    /// The first free line, if the city can take another one.
    /// </summary>
    public Line? FreeLine()
    {
        if (ActiveLineCount >= UnlockedLines) return null;
        foreach (var l in Lines) if (!l.Active) return l;
        return null;
    }

    /// <summary>Rivers the axis-first track between a and b crosses.</summary>
    public int Crossings(P2 a, P2 b) => Crossings(a, b, diagonalFirst: false);

    /// <summary>
    /// Rivers a streetcar bridges between a and b on its way along a track — the
    /// same leg BridgesUsed counts the budget from.
    /// </summary>
    public int Crossings(P2 a, P2 b, bool diagonalFirst)
    {
        // When the track bends at mid, the two straight pieces are counted separately, and the
        // second gets bentFrom: a so a river touching the bend is judged by where the track came
        // from.
        return Geo.Elbow(a, b, diagonalFirst, out var mid)
            ? StraightCrossings(a, mid) + StraightCrossings(mid, b, bentFrom: a)
            : StraightCrossings(a, b);
    }

    /// <summary>
    /// Which legs of a track steer diagonal-first.
    /// </summary>
    public static bool[] BendsFor(IReadOnlyList<Station> stops, bool loop)
    {
        var pos = new P2[stops.Count];
        for (int i = 0; i < pos.Length; i++) pos[i] = stops[i].Pos;
        return Geo.Bends(pos, loop);
    }

    /// <summary>
    /// Rivers the straight track from a to b crosses; bentFrom is where the track comes from when
    /// it bends at a.
    /// </summary>
    int StraightCrossings(P2 a, P2 b, P2? bentFrom = null)
    {
        int n = 0;
        foreach (var w in City.Water)
        {
            // A river that meets the track at one of its own bends, or runs along it for a while,
            // crosses there once if it goes on to the other side from the one it came from; so does
            // a track that bends on the river.
            int came = Geo.Side(a, b, w.Points[0]);
            for (int i = 0; i + 1 < w.Points.Length; i++)
            {
                P2 p = w.Points[i], q = w.Points[i + 1];
                int goes = Geo.Side(a, b, q);
                if (Geo.SegmentsCross(a, b, p, q)
                    || (goes != 0 && goes == -came && Geo.Inside(a, b, p))
                    || (bentFrom is P2 f && Geo.Inside(p, q, a) && Geo.Side(p, q, b) * Geo.Side(p, q, f) < 0)) n++;
                if (goes != 0) came = goes;
            }
        }
        return n;
    }

    public int CountBridges(IReadOnlyList<Station> stops, bool loop)
    {
        // The number of legs comes from the bends array, and the closing leg of a loop wraps to
        // stop 0 through the modulo.
        if (stops.Count < 2) return 0;
        var bends = BendsFor(stops,
            loop && stops.Count >= 3);
        int n = 0;
        for (int i = 0; i < bends.Length; i++)
            n += Crossings(stops[i].Pos, stops[(i + 1) % stops.Count].Pos, bends[i]);
        return n;
    }

    public bool OnAnyLine(Station s)
    {
        foreach (var l in Lines) if (l.Stops.Contains(s)) return true;
        return false;
    }

    /// <summary>
    /// An empty list is accepted because it clears the line; otherwise stops must be distinct, at
    /// least 2, or 3 for a loop, and the new layout must fit the bridge budget.
    /// </summary>
    public bool CanSetStops(Line line, IReadOnlyList<Station> stops, bool loop)
    {
        if (GameOver) return false;
        if (stops.Count == 0) return true;
        if (stops.Count < 2 || (loop && stops.Count < 3)) return false;
        for (int i = 0; i < stops.Count; i++)
            for (int j = i + 1; j < stops.Count; j++)
                if (ReferenceEquals(stops[i], stops[j])) return false;
        if (!line.Active && ActiveLineCount >= UnlockedLines) return false;
        // The line's current crossings are swapped for the proposed ones: with Bridges 3, 3 used
        // of which this line has 1, and 2 proposed, 3 − 1 + 2 = 4 > 3 is refused.
        int after = BridgesUsed - CountBridges(line.Stops, line.Loop) + CountBridges(stops, loop);
        return after <= Bridges;
    }

    public bool SetStops(Line line, IReadOnlyList<Station> stops, bool loop)
    {
        if (!CanSetStops(line, stops, loop)) return false;

        // Re-anchor each tram to its timetable phase on the new track.
        var anchors = new List<(Tram Tram, Station A, Station? B)>();
        foreach (var t in line.Trams)
            anchors.Add((t, line.Stops[t.Idx], t.AtStop ? null : line.Stops[t.Next]));

        var next = new List<Station>(stops);
        line.Stops.Clear();
        line.Stops.AddRange(next);
        // With CanSetStops passed, fewer than 3 stops on a loop can only be the empty list.
        line.Loop = loop && next.Count >= 3;
        line.Bends = line.Active ? BendsFor(line.Stops, line.Loop) : Array.Empty<bool>();
        topologyDirty = true;

        // When the new stops leave the line inactive, every tram is retired at the stop it last
        // stood at or left.
        if (!line.Active)
        {
            // A removed line's streetcars and carriages come back, as on removing one alone.
            foreach (var (t, a, _) in anchors) Retire(t, a);
            line.Trams.Clear();
            return true;
        }
        foreach (var (t, a, b) in anchors) Reanchor(t, a, b);
        // A line left without trams gets one automatically if any are free.
        if (line.Trams.Count == 0 && TramsFree > 0) AddTram(line);
        return true;
    }

    public bool AddTram(Line line)
    {
        if (GameOver || !line.Active || TramsFree <= 0
            || line.Trams.Count >= MaxTramsPerLine) return false;
        // The tram starts at the stop with the most waiting passengers, the first such stop on
        // ties.
        int start = 0;
        for (int i = 1; i < line.Stops.Count; i++)
            if (line.Stops[i].Waiting.Count > line.Stops[start].Waiting.Count) start = i;
        var t = new Tram { Line = line, Idx = start };
        FaceInward(t);
        line.Trams.Add(t);
        TramsFree--;
        topologyDirty = true;
        return true;
    }

    /// <summary>
    /// Removes the most recently added tram; its riders get off at the nearer end of its current
    /// leg, Idx below T = 0.5 and Next from there.
    /// </summary>
    public bool RemoveTram(Line line)
    {
        if (GameOver || line.Trams.Count == 0) return false;
        var t = line.Trams[^1];
        line.Trams.RemoveAt(line.Trams.Count - 1);
        Retire(t, line.Stops[t.AtStop || t.T < 0.5f ? t.Idx : t.Next]);
        topologyDirty = true;
        return true;
    }

    /// <summary>
    /// Takes the given tram off its line.
    /// </summary>
    public bool RemoveTram(Tram tram)
    {
        // Remove returning false covers a tram no longer on its line.
        if (GameOver || tram == null || !tram.Line.Trams.Remove(tram)) return false;
        var line = tram.Line;
        Retire(tram, line.Stops[tram.AtStop || tram.T < 0.5f ? tram.Idx : tram.Next]);
        topologyDirty = true;
        return true;
    }

    public bool AddCarriage(Line line)
    {
        if (GameOver || CarriagesFree <= 0) return false;
        // The carriage goes to the tram with the fewest, the earliest in the list on ties; false
        // if every tram is full.
        Tram? best = null;
        foreach (var t in line.Trams)
            if (t.Carriages < MaxCarriages && (best == null || t.Carriages < best.Carriages)) best = t;
        if (best == null) return false;
        best.Carriages++;
        CarriagesFree--;
        return true;
    }

    public bool MakeHub(Station s)
    {
        if (GameOver || HubsFree <= 0 || s.Hub) return false;
        s.Hub = true;
        HubsFree--;
        return true;
    }

    public bool ChooseUpgrade(int index)
    {
        if (Pending == null || index < 0 || index >= Pending.Length) return false;
        switch (Pending[index])
        {
            // Line unlocks stop at MaxLines; Bridges adds 2 to the budget.
            case Upgrade.Line: UnlockedLines = Math.Min(MaxLines, UnlockedLines + 1); break;
            case Upgrade.Carriage: CarriagesFree++; break;
            case Upgrade.Bridges: Bridges += 2; break;
            case Upgrade.Hub: HubsFree++; break;
        }
        // Clearing Pending lets Step run again.
        Pending = null;
        return true;
    }

    public void Step(float dt)
    {
        if (GameOver || Pending != null || dt <= 0f) return;
        Time += dt;
        if (Day != today) { today = Day; Events.Add(new SimEvent(SimEventType.DayStarted, null)); }

        if (topologyDirty) RebuildRoutes();

        stationTimer -= dt;
        if (stationTimer <= 0f)
        {
            OpenNext();
            // With 5 stations and a random draw of 0 the wait is (17 + 6.5) / Growth = 23.5 /
            // Growth, so openings slow as the city grows.
            stationTimer = (17f + 1.3f * Stations.Count + (float)rng.NextDouble() * 6f)
                           / City.Rules.Growth;
            // Rebuilt at once because the new station's Id equals the old station count, and the
            // previous tripTime arrays have no entry for it.
            RebuildRoutes();
        }

        // The mean spawn interval drops 0.007 s per second from 15 s and bottoms out at 6.5 s
        // after about 1214 s.
        float mean = Math.Max(6.5f, 15f - 0.007f * Time);
        var featured = FeaturedToday;
        // Rate is 1.15 on a featured day, 0.9 on a planned quiet day, 1 when the planned kind has
        // no station, all scaled by the city's demand.
        float rate = (featured != null ? FeaturedDayRate : (FeaturedKind(Day) == null ? QuietDayRate : 1f))
                     * City.Rules.Demand;
        foreach (var s in Stations)
        {
            s.Age += dt;
            s.SpawnTimer -= dt * rate;
            if (s.SpawnTimer <= 0f)
            {
                // Next interval is uniform between 0.65 and 1.35 times the mean; in endless mode a
                // full station still resets its timer but skips the spawn.
                s.SpawnTimer = mean * (0.65f + 0.7f * (float)rng.NextDouble());
                if (Endless && s.Waiting.Count >= s.Capacity * 2) continue;
                SpawnPassenger(s, featured);
            }
        }

        // Trams on inactive lines are not moved.
        foreach (var line in Lines)
            if (line.Active)
                foreach (var t in line.Trams) StepTram(t, dt);

        foreach (var s in Stations)
        {
            // Overcrowding decays 1.5 times faster than it builds and never goes below 0.
            if (s.Over) s.Overcrowd += dt; else s.Overcrowd = Math.Max(0f, s.Overcrowd - dt * 1.5f);
            if (Endless) s.Overcrowd = Math.Min(s.Overcrowd, OvercrowdLimit * CalmCrowding);
            else if (s.Overcrowd >= OvercrowdLimit && !GameOver)
            {
                GameOver = true;
                FailedStation = s;
                Events.Add(new SimEvent(SimEventType.GameOver, s, s.Kind));
            }
        }

        // At each week boundary one extra tram is granted and an offer is raised, which pauses the
        // following Steps.
        if (!GameOver && Time >= nextWeekAt)
        {
            nextWeekAt += WeekLength;
            TramsFree++;                       // the base city fields the new week's streetcar
            Pending = RollUpgrades();
            Events.Add(new SimEvent(SimEventType.WeekEnded, null));
        }
    }

    /// <summary>
    /// Offers two distinct upgrades drawn from three, or four while more lines can still be
    /// unlocked.
    /// </summary>
    Upgrade[] RollUpgrades()
    {
        var all = new List<Upgrade> { Upgrade.Carriage, Upgrade.Bridges, Upgrade.Hub };
        if (UnlockedLines < MaxLines) all.Add(Upgrade.Line);
        int i = rng.Next(all.Count);
        var a = all[i];
        all.RemoveAt(i);
        var b = all[rng.Next(all.Count)];
        return new[] { a, b };
    }

    Kind RollKind(StationDef def)
    {
        // Only Uy definitions are rolled: 60% stay Uy, 16% Bozor, 16% Ish, 8% Oqish.
        if (def.Kind != Kind.Uy) return def.Kind;
        double r = rng.NextDouble();
        if (r < 0.6) return Kind.Uy;
        if (r < 0.76) return Kind.Bozor;
        if (r < 0.92) return Kind.Ish;
        return Kind.Oqish;
    }

    void OpenRandomStart()
    {
        // Picks a definition within 2.8 of the centre and two others within 2.6 of it with no
        // river on the axis-first track, needing three different kinds; after 200 failed tries it
        // throws.
        var near = pool.FindAll(d => P2.Dist(d.Pos, City.Center) <= 2.8f);
        for (int attempt = 0; attempt < 200; attempt++)
        {
            var a = near[rng.Next(near.Count)];
            var others = pool.FindAll(d =>
                !ReferenceEquals(d, a) && P2.Dist(d.Pos, a.Pos) <= 2.6f && Crossings(d.Pos, a.Pos) == 0);
            if (others.Count < 2) continue;
            var b = others[rng.Next(others.Count)];
            var c = others[rng.Next(others.Count)];
            if (ReferenceEquals(b, c)) continue;
            var ka = RollKind(a);
            var kb = RollKind(b);
            var kc = RollKind(c);
            if (ka == kb || ka == kc || kb == kc) continue;
            Open(a, ka, shift: true);
            Open(b, kb, shift: true);
            Open(c, kc, shift: true);
            return;
        }
        throw new InvalidOperationException("City has no usable starting stops");
    }

    Station Open(StationDef def) => Open(def, RollKind(def));

    /// <summary>
    /// The definition leaves the pool so it cannot open twice; the station's Id is its index in
    /// Stations, which tripTime arrays rely on.
    /// </summary>
    Station Open(StationDef def, Kind kind, bool shift = true)
    {
        pool.Remove(def);
        var pos = def.Pos;
        // A plain home may shift a little, staying on its own bank, keeping clear of
        // other stops and needing no more bridges to reach.
        if (shift && def.Kind == Kind.Uy)
        {
            int need = BridgesToReach(def.Pos, skip: null);
            // Up to 8 random points within ±0.3 on each axis are tried; the first with no river
            // from the original spot, no extra bridges needed and MinStationGap from every station
            // wins, else the original position stays.
            for (int t = 0; t < 8; t++)
            {
                var p = new P2(def.Pos.X + ((float)rng.NextDouble() - 0.5f) * 0.6f,
                               def.Pos.Y + ((float)rng.NextDouble() - 0.5f) * 0.6f);
                bool ok = StraightCrossings(def.Pos, p) == 0
                          && BridgesToReach(p, skip: null) <= need;
                foreach (var s in Stations)
                    if (P2.Dist(s.Pos, p) < MinStationGap) ok = false;
                if (ok) { pos = p; break; }
            }
        }
        var station = new Station
        {
            Id = Stations.Count,
            Def = def,
            Pos = pos,
            Kind = kind,
            SpawnTimer = 3f + (float)rng.NextDouble() * 6f,
        };
        Stations.Add(station);
        topologyDirty = true;
        Events.Add(new SimEvent(SimEventType.StationOpened, station, station.Kind));
        return station;
    }

    void OpenNext()
    {
        if (pool.Count == 0) return;            // none of this city's buildings are left
        // Candidates lie within a radius growing 0.42 per station from 2.2 (6.4 at 10 stations)
        // and keep MinStationGap from every station.
        float maxDist = 2.2f + 0.42f * Stations.Count;
        var candidates = new List<StationDef>();
        foreach (var d in pool)
        {
            if (P2.Dist(d.Pos, City.Center) > maxDist) continue;
            bool spaced = true;
            foreach (var s in Stations)
                if (P2.Dist(s.Pos, d.Pos) < MinStationGap) { spaced = false; break; }
            if (spaced) candidates.Add(d);
        }
        if (candidates.Count == 0)
        {
            // If nothing qualifies, the pool entry nearest the centre is used regardless of
            // spacing.
            var near = pool[0];
            foreach (var d in pool)
                if (P2.Dist(d.Pos, City.Center) < P2.Dist(near.Pos, City.Center)) near = d;
            candidates.Add(near);
        }

        // Bridges still free after reaching every unconnected stop; if even the cheapest
        // candidate needs more, the missing bridges are granted.
        int free = BridgesFree;
        // Bridges are reserved for every station not yet on a line, and the remainder is floored
        // at 0.
        foreach (var s in Stations)
            if (!OnAnyLine(s)) free -= BridgesToReach(s);
        free = Math.Max(0, free);
        var cost = new int[candidates.Count];
        int fewest = int.MaxValue;
        for (int i = 0; i < candidates.Count; i++)
        {
            cost[i] = BridgesToReach(candidates[i].Pos, null);
            fewest = Math.Min(fewest, cost[i]);
        }
        // If even the cheapest candidate costs more than is free, the budget rises to that cost
        // and Bridges grows by the gap: free 0 and fewest 1 give budget 1, one bridge granted and
        // one BridgeGranted event.
        int budget = Math.Max(free, fewest);
        var affordable = new List<StationDef>();
        for (int i = 0; i < candidates.Count; i++)
            if (cost[i] <= budget) affordable.Add(candidates[i]);
        Bridges += budget - free;

        var st = Open(affordable[rng.Next(affordable.Count)]);
        for (int i = free; i < budget; i++) Events.Add(new SimEvent(SimEventType.BridgeGranted, st, st.Kind));
    }

    /// <summary>
    /// Destination weight per kind is the square root of how many stations of that kind exist,
    /// excluding the spawning station's own kind; the featured kind is multiplied by 5. With 4 Ish
    /// and 1 Bozor the odds are 2 : 1, or 2 : 5 when Bozor is featured. If only own-kind stations
    /// exist, no passenger appears.
    /// </summary>
    void SpawnPassenger(Station s, Kind? featured)
    {
        Span<float> w = stackalloc float[KindCount];
        float total = 0f;
        foreach (var o in Stations)
            if (o.Kind != s.Kind) w[(int)o.Kind] += 1f;
        // Common kinds are damped by a square root; the featured kind pulls harder.
        for (int k = 0; k < w.Length; k++)
        {
            w[k] = MathF.Sqrt(w[k]);
            if (featured == (Kind)k) w[k] *= FeaturedPull;
            total += w[k];
        }
        if (total <= 0f) return;
        float r = (float)rng.NextDouble() * total;
        for (int k = 0; k < w.Length; k++)
        {
            r -= w[k];
            // r starts at 0 when NextDouble returns 0; the w[k] > 0 test then skips empty kinds to
            // the first one with weight.
            if (r <= 0f && w[k] > 0f) { s.Waiting.Add(new Passenger { Dest = (Kind)k }); return; }
        }
    }

    /// <summary>
    /// A moving tram advances T by its share of the leg and snaps to the stop on arrival. A stopped
    /// tram does one operation per OpInterval, in priority order: deliver or set down one rider,
    /// board one passenger, and once nothing is left and MinDwell has passed, leave unless held for
    /// spacing.
    /// </summary>
    void StepTram(Tram t, float dt)
    {
        var line = t.Line;
        if (!t.AtStop)
        {
            // The 0.05 floor keeps a zero-length leg from dividing by zero.
            float length = Math.Max(0.05f, Geo.RouteLength(line.Stops[t.Idx].Pos, line.Stops[t.Next].Pos));
            t.T += TramSpeed * dt / length;
            if (t.T < 1f) return;
            t.Idx = t.Next;
            t.T = 0f;
            t.AtStop = true;
            t.Dwell = 0f;
            t.OpTimer = OpInterval;
            // At either end of a non-loop line the tram turns around here.
            FaceInward(t);
            return;
        }

        t.Dwell += dt;
        t.OpTimer -= dt;
        if (t.OpTimer > 0f) return;

        var at = line.Stops[t.Idx];
        for (int i = 0; i < t.Riders.Count; i++)
        {
            var rider = t.Riders[i];
            if (rider.Dest == at.Kind)
            {
                t.Riders.RemoveAt(i);
                Delivered++;
                DeliveredByKind[(int)rider.Dest]++;
                Events.Add(new SimEvent(SimEventType.Delivered, at, rider.Dest));
                t.OpTimer = OpInterval;
                return;
            }
            float ride = RideAhead(t, rider.Dest);
            // A rider gets off when nothing ahead leads to the destination, or when the best trip
            // from here plus a transfer beats staying on: ride 20 and tripTime 10 give 18 < 20, so
            // it alights.
            if (ride >= NoRoute || tripTime[(int)rider.Dest][at.Id] + TransferPenalty < ride)
            {
                t.Riders.RemoveAt(i);
                SetDown(at, rider);
                t.OpTimer = OpInterval;
                return;
            }
        }
        if (t.Riders.Count < t.Capacity)
            for (int i = 0; i < at.Waiting.Count; i++)
            {
                var p = at.Waiting[i];
                float ride = RideAhead(t, p.Dest);
                // Boards only if this tram's route is within BoardSlack of the best trip from
                // here: with best 10 it boards for a ride of 12 or less.
                if (ride < NoRoute && ride <= tripTime[(int)p.Dest][at.Id] + BoardSlack)
                {
                    at.Waiting.RemoveAt(i);
                    t.Riders.Add(p);
                    Events.Add(new SimEvent(SimEventType.Boarded, at, p.Dest));
                    t.OpTimer = OpInterval;
                    return;
                }
            }

        if (t.Dwell < MinDwell) return;
        // Holding stops once dwell reaches MaxHold + MinDwell, so a tram never waits indefinitely.
        if (HoldForSpacing && line.Trams.Count > 1 && t.Dwell < MaxHold + MinDwell && TooClose(t)) return;
        int n = line.Stops.Count;
        t.Next = line.Loop ? (t.Idx + t.Dir + n) % n : t.Idx + t.Dir;
        t.AtStop = false;
        t.T = 0f;
    }

    /// <summary>
    /// Seconds from t to a stop of <paramref name="kind"/> riding on along its own line
    /// and direction, counting an onward trip plus the transfer penalty where a stop is
    /// of another kind. Infinity when nothing lies ahead.
    /// </summary>
    float RideAhead(Tram t, Kind kind)
    {
        var line = t.Line;
        var trip = tripTime[(int)kind];
        var leg = legTime[line.Id];
        int n = line.Stops.Count;
        float best = NoRoute;
        float at = 0f;
        int j = t.Idx;
        for (int step = 1; step < n; step++)
        {
            int k = line.Loop ? (j + t.Dir + n) % n : j + t.Dir;
            if (k < 0 || k >= n) break;          // the line's direction of travel ends there
            // Leg i joins stop i to i + 1, so going forward uses the leg starting at j and going
            // backward the one starting at k.
            at += leg[t.Dir > 0 ? j : k];
            var stop = line.Stops[k];
            best = Math.Min(best, at + (stop.Kind == kind ? 0f : trip[stop.Id] + TransferPenalty));
            at += DwellEstimate;
            j = k;
        }
        return best;
    }

    // In endless mode a stop already holding twice its capacity turns riders away.
    void SetDown(Station at, Passenger p)
    {
        if (Endless && at.Waiting.Count >= at.Capacity * 2) return;
        at.Waiting.Add(p);
    }

    /// <summary>Seconds for one round trip of the line.</summary>
    public float Cycle(Line line)
    {
        float sum = 0f;
        var leg = legTime[line.Id];
        if (leg != null)
            foreach (var t in leg) sum += t;
        return line.Loop ? sum : 2f * sum;
    }

    /// <summary>Where on its line's timetable the tram is, in seconds 0..Cycle.</summary>
    public float Phase(Tram t)
    {
        var line = t.Line;
        var leg = legTime[line.Id];
        if (leg == null || leg.Length != line.SegmentCount) return 0f;
        float cycle = 0f;
        foreach (var d in leg) cycle += d;
        float at = 0f;
        for (int i = 0; i < t.Idx && i < leg.Length; i++) at += leg[i];
        if (!t.AtStop)
        {
            int n = line.Stops.Count;
            bool forward = t.Next == t.Idx + 1 || (line.Loop && t.Idx == n - 1 && t.Next == 0);
            at += forward ? leg[t.Idx] * t.T : -leg[t.Next] * t.T;
        }
        float period = line.Loop ? cycle : 2f * cycle;
        if (period <= 0f) return 0f;
        return ((line.Loop ? (t.Dir > 0 ? at : cycle - at)
                           : (t.Dir > 0 ? at : 2f * cycle - at)) % period + period) % period;
    }

    /// <summary>
    /// Whether the next tram ahead on the line is closer than this tram's share of
    /// the cycle.
    /// </summary>
    bool TooClose(Tram t)
    {
        var line = t.Line;
        float cycle = Cycle(line);
        if (cycle <= 0f) return false;
        float at = Phase(t);
        float nearestGap = float.MaxValue;
        int count = 0;
        foreach (var o in line.Trams)
        {
            if (line.Loop && o.Dir != t.Dir) continue;
            count++;
            if (ReferenceEquals(o, t)) continue;
            float gap = ((Phase(o) - at) % cycle + cycle) % cycle;
            // Two trams at the same phase: the later in the list sees the other at gap 0 and
            // holds, the earlier sees a full cycle and goes.
            if (gap < 0.001f) gap = line.Trams.IndexOf(o) < line.Trams.IndexOf(t) ? 0f : cycle;
            nearestGap = Math.Min(nearestGap, gap);
        }
        return count > 1 && nearestGap < SpacingShare * cycle / count;
    }

    /// <summary>
    /// Away from the ends, the direction is left unchanged.
    /// </summary>
    static void FaceInward(Tram t)
    {
        if (t.Line.Loop) return;
        if (t.Idx <= 0) t.Dir = 1;
        else if (t.Idx >= t.Line.Stops.Count - 1) t.Dir = -1;
    }

    /// <summary>
    /// Restores the streetcar's timetable phase after the track changes: a leg still in the
    /// list keeps its distance travelled, otherwise the streetcar waits at the nearest stop.
    /// </summary>
    void Reanchor(Tram tram, Station a, Station? b)
    {
        var line = tram.Line;
        int n = line.Stops.Count;
        int ia = line.Stops.IndexOf(a);
        int ib = b == null ? -1 : line.Stops.IndexOf(b);
        if (ia >= 0 && ib >= 0)
        {
            bool forward = ib == ia + 1 || (line.Loop && ia == n - 1 && ib == 0);
            bool backward = ib == ia - 1 || (line.Loop && ia == 0 && ib == n - 1);
            if (forward || backward)
            {
                tram.Idx = ia;
                tram.Next = ib;
                tram.Dir = forward ? 1 : -1;
                return;
            }
        }
        // If the old leg is gone, the tram goes to the stop it was nearer, b from T = 0.5, if that
        // stop remains, else to whichever of the two remains.
        int at = b != null && tram.T >= 0.5f && ib >= 0 ? ib : ia >= 0 ? ia : ib;
        if (at < 0)
        {
            // With neither stop left, the stop nearest the tram's interpolated position is chosen.
            var p = b == null ? a.Pos : P2.Lerp(a.Pos, b.Pos, tram.T);
            at = 0;
            for (int i = 1; i < n; i++)
                if (P2.Dist(line.Stops[i].Pos, p) < P2.Dist(line.Stops[at].Pos, p)) at = i;
        }
        tram.Idx = at;
        tram.Next = at;
        tram.T = 0f;
        tram.AtStop = true;
        tram.Dwell = 0f;
        tram.OpTimer = OpInterval;
        FaceInward(tram);
    }

    /// <summary>
    /// Riders whose destination matches the drop stop count as delivered; the rest are set down
    /// there. Carriages and the tram return to the free pools.
    /// </summary>
    void Retire(Tram tram, Station dropAt)
    {
        foreach (var rider in tram.Riders)
        {
            if (rider.Dest != dropAt.Kind) SetDown(dropAt, rider);
            else
            {
                Delivered++;
                DeliveredByKind[(int)rider.Dest]++;
                Events.Add(new SimEvent(SimEventType.Delivered, dropAt, rider.Dest));
            }
        }
        tram.Riders.Clear();
        CarriagesFree += tram.Carriages;
        tram.Carriages = 0;
        TramsFree++;
    }

    /// <summary>
    /// Leg times are route length divided by TramSpeed. Then for each kind a Dijkstra-style pass
    /// settles the unsettled station with the smallest time and walks each line backward from it,
    /// against the direction trams would arrive, offering every earlier stop the time to ride to it
    /// plus the settled station's own time. Stations of the kind start at 0.
    /// </summary>
    void RebuildRoutes()
    {
        topologyDirty = false;
        foreach (var line in Lines)
        {
            var leg = new float[line.SegmentCount];
            for (int i = 0; i < leg.Length; i++)
                leg[i] = Geo.RouteLength(line.Stops[i].Pos, line.Stops[(i + 1) % line.Stops.Count].Pos)
                         / TramSpeed;
            legTime[line.Id] = leg;
        }
        int n = Stations.Count;
        // Reused for every kind and reset at the start of each pass.
        var done = new bool[n];
        for (int kind = 0; kind < KindCount; kind++)
        {
            var dist = new float[n];
            for (int i = 0; i < n; i++)
            {
                dist[i] = (int)Stations[i].Kind == kind ? 0f : NoRoute;
                done[i] = false;
            }
            while (true)
            {
                int s = -1;
                for (int i = 0; i < n; i++)
                    if (!done[i] && dist[i] < NoRoute && (s < 0 || dist[i] < dist[s])) s = i;
                if (s < 0) break;
                done[s] = true;
                // The transfer penalty applies only when continuing from a stop of another kind.
                float through = dist[s] + ((int)Stations[s].Kind == kind ? 0f : TransferPenalty);
                foreach (var line in Lines)
                {
                    int pos = line.Stops.IndexOf(Stations[s]);
                    if (pos < 0) continue;
                    int c = line.Stops.Count;
                    for (int dir = -1; dir <= 1; dir += 2)
                    {
                        if (!Runs(line, dir)) continue;
                        float elapsed = 0f;
                        int j = pos;
                        for (int step = 1; step < c; step++)
                        {
                            int k = line.Loop ? (j - dir + c) % c : j - dir;   // the stop the tram left
                            if (k < 0 || k >= c) break;
                            // Dwell is added for each stop passed through, not for the leg
                            // arriving at the settled station.
                            elapsed += legTime[line.Id][dir > 0 ? k : j] + (j == pos ? 0f : DwellEstimate);
                            int v = line.Stops[k].Id;
                            dist[v] = Math.Min(dist[v], elapsed + through);
                            j = k;
                        }
                    }
                }
            }
            tripTime[kind] = dist;
        }
    }

    /// <summary>
    /// A line without trams carries nobody; a non-loop line runs both ways, a loop only in
    /// directions some tram faces.
    /// </summary>
    static bool Runs(Line line, int dir)
    {
        if (line.Trams.Count == 0) return false;
        if (!line.Loop) return true;
        foreach (var t in line.Trams) if (t.Dir == dir) return true;
        return false;
    }
}
