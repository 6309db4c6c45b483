/*
 * Plays a GameSim turn automatically. It first takes any pending upgrade by a fixed priority and
 * then links every station that is on no line. After that it spends free trams, carriages and
 * hubs. Connect builds candidate stop lists for one station: extending an open line at either end,
 * opening a free line, or, as a fallback, inserting into an existing line. It applies the cheapest
 * candidate the sim accepts within the bridge budget. Busiest ranks active lines by waiting
 * passengers per unit of capacity.
 */
using System.Collections.Generic;

namespace Calritia.Sim
{
    public static class Bot
    {
        public static void Act(GameSim sim)
        {
            if (sim.GameOver) return;
            if (sim.Pending != null)
            {
                // A Line upgrade only helps when a tram is free to run a new line and every
                // unlocked line is already active; otherwise it scores 0.
                bool lineUseful = sim.TramsFree > 0 && sim.ActiveLineCount >= sim.UnlockedLines;
                int bestIndex = 0, bestScore = -1;
                for (int i = 0; i < sim.Pending.Length; i++)
                {
                    Upgrade u = sim.Pending[i];
                    int s = u == Upgrade.Hub ? 2 : u == Upgrade.Carriage ? 3 : u == Upgrade.Line ? (lineUseful ? 4 : 0) : 1;
                    if (s > bestScore) { bestScore = s; bestIndex = i; }
                }
                sim.ChooseUpgrade(bestIndex);
            }
            foreach (Station s in sim.Stations) if (!sim.OnAnyLine(s)) Connect(sim, s);
            while (sim.TramsFree > 0)
            {
                Line l = Busiest(sim, x => x.Trams.Count < GameSim.MaxTramsPerLine);
                // Stop when no line qualifies or the sim refuses, since TramsFree would not drop
                // and the loop would never end.
                if (l == null || !sim.AddTram(l)) break;
            }
            while (sim.CarriagesFree > 0)
            {
                Line l = Busiest(sim, x => x.Trams.Exists(t => t.Carriages < GameSim.MaxCarriages));
                if (l == null || !sim.AddCarriage(l)) break;
            }
            while (sim.HubsFree > 0)
            {
                Station s = null;
                // Picks the non-hub station with the most waiting passengers; on ties the earlier
                // station in the list wins.
                foreach (Station t in sim.Stations) if (!t.Hub && (s == null || t.Waiting.Count > s.Waiting.Count)) s = t;
                if (s == null || !sim.MakeHub(s)) break;
            }
        }

        static void Connect(GameSim sim, Station target)
        {
            float bestCost = float.MaxValue;
            Line bestLine = null;
            List<Station> bestStops = null;
            // Bridges that the other unconnected stations will need are held back so this
            // connection cannot spend them.
            int reserved = 0;
            void Consider(Line line, List<Station> stops, float cost)
            {
                if (cost >= bestCost || !sim.CanSetStops(line, stops, false)) return;
                int oldBridges = sim.CountBridges(line.Stops, line.Loop), newBridges = sim.CountBridges(stops, false);
                // Rejects a candidate only if it adds bridges and the total after swapping this
                // line's old count for the new one exceeds the budget minus the reserve.
                if (newBridges > oldBridges && sim.BridgesUsed - oldBridges + newBridges > sim.Bridges - reserved) return;
                bestCost = cost; bestLine = line; bestStops = stops;
            }
            foreach (Station s in sim.Stations)
                if (s != target && !sim.OnAnyLine(s)) reserved += sim.BridgesToReach(s);
            foreach (Line l in sim.Lines)
            {
                if (!l.Active || l.Loop) continue;
                // end 0 prepends the target and end 1 appends it; the cost is the distance from
                // that end stop.
                for (int end = 0; end < 2; end++)
                {
                    List<Station> stops = new List<Station>(l.Stops);
                    Station anchor = end == 0 ? stops[0] : stops[stops.Count - 1];
                    if (end == 0) stops.Insert(0, target); else stops.Add(target);
                    Consider(l, stops, P2.Dist(anchor.Pos, target.Pos));
                }
            }
            // A fresh line is tried only when a tram is free or no line is active yet.
            Line free = sim.TramsFree > 0 || sim.ActiveLineCount == 0 ? sim.FreeLine() : null;
            if (free != null)
                foreach (Station other in sim.Stations)
                {
                    if (other == target) continue;
                    // The 1.2 penalty favours extending existing lines whenever any line is
                    // already active.
                    float cost = P2.Dist(other.Pos, target.Pos) + (sim.ActiveLineCount == 0 ? 0f : 1.2f);
                    Consider(free, new List<Station>() { other, target }, cost);
                    Consider(free, new List<Station>() { target, other }, cost);
                }
            // Mid-line insertion is tried only when no cheaper end extension or new line was
            // accepted.
            if (bestLine == null)
                foreach (Line l in sim.Lines)
                {
                    if (!l.Active || l.Loop) continue;
                    List<Station> rev = new List<Station>(l.Stops);
                    rev.Reverse();
                    foreach (List<Station> order in new List<Station>[] { l.Stops, rev })
                        for (int pos = 0; pos <= order.Count; pos++)
                        {
                            List<Station> stops = new List<Station>(order);
                            stops.Insert(pos, target);
                            Consider(l, stops, AddedLength(order, pos, target));
                        }
                }
            if (bestLine != null) sim.SetStops(bestLine, bestStops, false);
        }

        /// <summary>
        /// Extra path length from inserting the target at index at; for A(0,0), B(4,0) and a target
        /// at (2,0) inserted between them, 2+2-4 gives 0.
        /// </summary>
        static float AddedLength(List<Station> order, int at, Station target)
        {
            if (at == 0) return P2.Dist(target.Pos, order[0].Pos);
            if (at == order.Count) return P2.Dist(order[at - 1].Pos, target.Pos);
            return P2.Dist(order[at - 1].Pos, target.Pos) + P2.Dist(target.Pos, order[at].Pos) - P2.Dist(order[at - 1].Pos, order[at].Pos);
        }

        static Line Busiest(GameSim sim, System.Predicate<Line> allowed)
        {
            Line best = null;
            float score = -1f;
            foreach (Line l in sim.Lines)
            {
                if (!l.Active || !allowed(l)) continue;
                int waiting = 0, capacity = 0;
                foreach (Station st in l.Stops) waiting += st.Waiting.Count;
                foreach (Tram t in l.Trams) capacity += t.Capacity;
                // The +1 terms avoid division by zero; a line with 5 waiting and no trams scores
                // 6/1.
                float s = (waiting + 1f) / (capacity + 1f);
                if (s > score) { score = s; best = l; }
            }
            return best;
        }
    }
}
