/*
 * Draws a transit map game's state with Unity, through layered Layer objects, and answers pointer
 * hit tests against what was drawn. Each Draw call first turns every line's stops into evenly
 * resampled polylines, offsetting lines that share a station pair side by side. It then strokes
 * lines and end handles, draws stations with their crowding arcs and rider queues, places trams
 * along those polylines and ages ring pulses. The cached paths and Handles persist between frames,
 * so PointOn, TramPose and the Hit methods answer against the most recent Draw. Motion supplies
 * the easing and stepping used by these animations.
 */
using System.Collections.Generic;
using Calritia.Sim;
using UnityEngine;

namespace Calritia.Game
{
    public sealed class MapView
    {
        /// <summary>Samples per segment.</summary>
        public const int Samples = 40;

        /// <summary>
        /// Upper bound on an elbow's rounding radius; SampleSegment shrinks it to half the shorter
        /// leg on short segments.
        /// </summary>
        private const float CornerRadius = 0.38f;
        public const float LineWidth = 0.15f;
        /// <summary>
        /// Half-size of an ordinary station tile and of a hub: the disc radius or square
        /// half-extent used by Mark, and the base for Half.
        /// </summary>
        private const float TileHalf = 0.26f, HubHalf = 0.31f;
        /// <summary>
        /// Outline thickness carved inside the tile, for ordinary tiles and hubs; DrawStation
        /// scales it by the pop-in factor.
        /// </summary>
        private const float Outline = 0.062f, HubOutline = 0.078f;
        /// <summary>
        /// Hub corner radius as a fraction of its half-size, e.g. 0.31 × 0.42 ≈ 0.13.
        /// </summary>
        private const float HubCorner = 0.42f;
        private const float Gap = 0.045f;   // night separation around a station mark
        private const float SharedGap = 0.2f;   // perpendicular gap between coincident lines' center-lines
        private const float CarSpacing = 0.68f;       // one car plus its coupler
        /// <summary>
        /// Half-extents of one car body, length along the heading then width; HitTram pads both by
        /// 0.1.
        /// </summary>
        private static readonly Vector2 CarHalf = new Vector2(0.31f, 0.155f);

        /// <summary>
        /// Draw clears and refills every layer except two: background, built once in the
        /// constructor, and draft, which only DrawDraft, ClearDraft and DrawPreview touch.
        /// </summary>
        private readonly Layer background, lines, draft;
        private readonly Layer tiles, tileIcons;
        private readonly Layer trams, tramIcons, riders, fx;
        public const float WarnFrom = 0.6f;
        public const float UrgentFrom = 0.85f;

        /// <summary>Seconds the drawn trams run ahead of the sim.</summary>
        public float Lead;

        /// <summary>Riders per queue row.</summary>
        private const int QueueRow = 6;

        /// <summary>Spacing between queued riders.</summary>
        private const float QueueStep = 0.235f;

        public static Vector2 V(P2 p) => new Vector2(p.X, p.Y);
        /// <summary>
        /// Hubs use the larger half-size; this is the unscaled size, before DrawStation applies
        /// pop-in.
        /// </summary>
        public static float Half(Station s) => s.Hub ? HubHalf : TileHalf;
        /// <summary>
        /// Radius of a station's crowding arc and of its beat ring, one line width outside the tile
        /// edge.
        /// </summary>
        private static float HaloRadius(Station s) => Half(s) + LineWidth;
        /// <summary>
        /// Share of the overcrowding limit reached, clamped to 0..1: half the limit gives 0.5, and
        /// anything past the limit gives 1.
        /// </summary>
        public static float Crowding(Station s) => Mathf.Clamp01(s.Overcrowd / GameSim.OvercrowdLimit);

        /// <summary>
        /// Sampled polylines indexed by line Id, then segment index, each holding Samples + 1
        /// points; line Ids must stay below GameSim.MaxLines.
        /// </summary>
        private readonly List<Vector2>[][] paths = new List<Vector2>[GameSim.MaxLines][];
        /// <summary>
        /// Maps a PairKey to the Ids of the lines whose segments join that station pair, in
        /// sim.Lines order; a line's position in this list sets its sideways offset.
        /// </summary>
        private readonly Dictionary<int, List<int>> shared = new Dictionary<int, List<int>>();
        private readonly List<Vector2> scratch = new List<Vector2>();
        /// <summary>
        /// End-of-line arrows placed during the last Draw; HitHandle and QueueStart read them.
        /// </summary>
        public readonly List<Handle> Handles = new List<Handle>();
        public readonly List<Pulse> Pulses = new List<Pulse>();
        /// <summary>
        /// Seconds since each station's last Beat; DrawStation advances and removes entries.
        /// </summary>
        private readonly Dictionary<Station, float> beats = new Dictionary<Station, float>();

        /// <summary>
        /// Order-independent key for an unordered station pair: ids 7 and 3 both give 3 × 1000 + 7
        /// = 3007. Keys stay distinct only while ids are below 1000.
        /// </summary>
        private static int PairKey(Station a, Station b) =>
            a.Id < b.Id ? a.Id * 1000 + b.Id : b.Id * 1000 + a.Id;

        /// <summary>
        /// Rebuilds every line's segment polylines from the current sim, reusing lists already
        /// allocated.
        /// </summary>
        private void BuildPaths(GameSim sim)
        {
            // First pass groups segments by station pair, so the second pass can spread lines
            // running between the same two stations.
            shared.Clear();
            foreach (var l in sim.Lines)
                for (int s = 0; s < l.SegmentCount; s++)
                {
                    // The modulo lets a segment starting at the last stop wrap back to stop 0, as
                    // a loop's closing segment does.
                    var k = PairKey(l.Stops[s], l.Stops[(s + 1) % l.Stops.Count]);
                    if (!shared.TryGetValue(k, out var v)) shared[k] = v = new List<int>();
                    v.Add(l.Id);
                }
            foreach (var l in sim.Lines)
            {
                int n = l.SegmentCount;
                // A changed segment count reallocates this line's array; otherwise the existing
                // lists are cleared and refilled below.
                if (paths[l.Id].Length != n) paths[l.Id] = new List<Vector2>[n];
                for (int s = 0; s < n; s++)
                {
                    var dst = paths[l.Id][s] ?? (paths[l.Id][s] = new List<Vector2>(Samples + 1));
                    dst.Clear();
                    var group = shared[PairKey(l.Stops[s], l.Stops[(s + 1) % l.Stops.Count])];
                    // Offsets are centred on zero in SharedGap steps: three lines on a pair get
                    // -0.2, 0 and 0.2, two get -0.1 and 0.1, and a lone line gets 0.
                    var lateral = (group.IndexOf(l.Id) - (group.Count - 1) / 2f) * SharedGap;
                    // dst was cleared above, so after this call it holds exactly Samples + 1
                    // points.
                    SampleSegment(l.Stops, l.Loop, s, l.Bends[s], lateral, dst);
                }
            }
        }

        // Scratch for SampleSegment only.
        private static readonly List<Vector2> shape = new List<Vector2>();

        /// <summary>
        /// One segment between consecutive stops: its elbow rounded, offset sideways by
        /// lateral and resampled into Samples + 1 points evenly spaced along its length.
        /// </summary>
        public static void SampleSegment(IReadOnlyList<Station> stops, bool loop, int seg,
            bool diagonalFirst, float lateral, List<Vector2> into)
        {
            // into is only appended to, Samples + 1 points per call, so callers clear it first.
            var from = stops[seg];
            var to = stops[(seg + 1) % stops.Count];
            Vector2 a = V(from.Pos), b = V(to.Pos);
            // Flipping the sign when running from the higher id measures the offset in one fixed
            // frame per pair, so a line keeps the same side of a shared corridor whichever way its
            // stops run.
            if (from.Id > to.Id) lateral = -lateral;

            shape.Clear();
            // When Geo.Elbow reports a bend, the path is two straight legs meeting at that point,
            // rounded at the corner.
            if (Geo.Elbow(from.Pos, to.Pos, diagonalFirst, out var bend))
            {
                var corner = V(bend);
                var d1 = (corner - a).normalized;
                var d2 = (b - corner).normalized;
                var n1 = new Vector2(-d1.y, d1.x);
                var n2 = new Vector2(-d2.y, d2.x);
                // m bisects the two leg normals; moving the corner along it by lateral / dot(m,
                // n1) puts it lateral away from both offset legs, so they still meet.
                var m = (n1 + n2).normalized;
                a += n1 * lateral;
                b += n2 * lateral;
                corner += m * (lateral / Vector2.Dot(m, n1));
                // Capping the radius at half the shorter leg keeps the rounded section from
                // running past either leg's end.
                var radius = Mathf.Min(CornerRadius, Mathf.Min((corner - a).magnitude,
                                                               (b - corner).magnitude) * 0.5f);
                var inC = corner - d1 * radius;
                var outC = corner + d2 * radius;
                shape.Add(a);
                // Samples / 5 + 1 = 9 points of a quadratic Bezier from inC to outC with the
                // corner as control point, tangent to both legs.
                for (int j = 0; j <= Samples / 5; j++)
                {
                    float t = j / (float)(Samples / 5);
                    float u = 1 - t;
                    shape.Add(inC * (u * u) + corner * (2 * u * t) + outC * (t * t));
                }
                shape.Add(b);
            }
            else
            {
                var d = (b - a).normalized;
                var n = new Vector2(-d.y, d.x);
                shape.Add(a + n * lateral);
                shape.Add(b + n * lateral);
            }

            // Resamples by arc length: output k lies at fraction k / Samples of the shape's total
            // length, so spacing is even although curve points are dense and legs long. A straight
            // segment of length 4 gives a point every 0.1.
            float total = 0f;
            for (int j = 0; j + 1 < shape.Count; j++) total += Vector2.Distance(shape[j], shape[j + 1]);
            int i = 0;
            float acc = 0f;
            for (int k = 0; k <= Samples; k++)
            {
                float target = total * k / Samples;
                // i only moves forward across outputs and stops at the last piece, so shape[i + 1]
                // stays valid even when rounding leaves target slightly past total.
                while (i + 2 < shape.Count)
                {
                    float lenI = Vector2.Distance(shape[i], shape[i + 1]);
                    if (acc + lenI >= target) break;
                    acc += lenI; i++;
                }
                float len = Vector2.Distance(shape[i], shape[i + 1]);
                // A zero-length piece between coincident points takes its start instead of
                // dividing by zero.
                float t = len < 1e-5f ? 0f : Mathf.Clamp01((target - acc) / len);
                into.Add(Vector2.Lerp(shape[i], shape[i + 1], t));
            }
        }

        public Vector2 PointOn(Line line, int seg, float t) => PathPoint(line, seg, t, out _);

        /// <summary>
        /// Maps t onto the Samples pieces and interpolates within one: t = 0.5 gives f = 20 and
        /// returns path[20]; t = 1 gives i = 39 with fraction 1, returning path[40] without reading
        /// past the end.
        /// </summary>
        private Vector2 PathPoint(Line line, int seg, float t, out Vector2 tangent)
        {
            var path = paths[line.Id][seg];
            float f = Mathf.Clamp01(t) * Samples;
            int i = Mathf.Min(Samples - 1, (int)f);
            tangent = (path[i + 1] - path[i]).normalized;
            return Vector2.Lerp(path[i], path[i + 1], f - i);
        }

        public Vector2 TramPose(Tram tram, out Vector2 heading)
        {
            var line = tram.Line;
            int count = line.Stops.Count;
            int from = tram.Idx;
            // While moving, the sim's Next is the target; at a stop the next stop comes from Dir,
            // wrapping on a loop and clamped at an open line's ends.
            int to = !tram.AtStop ? tram.Next
                : line.Loop ? (from + tram.Dir + count) % count
                : Mathf.Clamp(from + tram.Dir, 0, count - 1);
            // At an open line's end the clamp returns the stop itself, so a neighbour is chosen to
            // have a segment to sample; at a stop eased is 0, which still places the tram on its
            // own stop.
            if (to == from) to = from > 0 ? from - 1 : 1;
            float progress = tram.T;
            // Lead extrapolates progress by the distance covered in Lead seconds at TramSpeed,
            // over the route length between the two stops (at least 0.05), never past 1.
            if (!tram.AtStop && Lead > 0f)
                progress = Mathf.Min(1f, progress + GameSim.TramSpeed * Lead /
                    Mathf.Max(0.05f, Geo.RouteLength(line.Stops[from].Pos, line.Stops[to].Pos)));
            // SmoothStep eases speed out of and into each stop: progress 0.25 becomes about 0.16.
            float eased = tram.AtStop ? 0f : Mathf.SmoothStep(0f, 1f, progress);
            // Paths are stored only in stop order, so a tram running backwards samples the segment
            // from to to from at 1 - eased and reverses the tangent; going from stop 3 to 2 at
            // eased 0.16 samples segment 2 at 0.84.
            bool forward = line.Loop ? to == (from + 1) % count : to == from + 1;
            var at = PathPoint(line, forward ? from : to, forward ? eased : 1f - eased, out var tangent);
            heading = forward ? tangent : -tangent;
            return at;
        }

        /// <summary>
        /// Returns the station nearest world strictly within radius, or null.
        /// </summary>
        public Station HitStation(GameSim sim, Vector2 world, float radius = 0.46f)
        {
            Station best = null;
            float bestDist = radius;
            foreach (var s in sim.Stations)
            {
                float d = Vector2.Distance(V(s.Pos), world);
                if (d < bestDist) { bestDist = d; best = s; }
            }
            return best;
        }

        /// <summary>
        /// Nearest handle tip within 0.3 of world; hit keeps the default value when none is found.
        /// </summary>
        public bool HitHandle(Vector2 world, out Handle hit)
        {
            hit = default(Handle);
            float bestDist = 0.3f;
            bool found = false;
            foreach (var h in Handles)
            {
                float d = Vector2.Distance(h.Tip, world);
                if (d < bestDist) { bestDist = d; hit = h; found = true; }
            }
            return found;
        }

        /// <summary>
        /// Finds the segment whose sampled polyline passes nearest world, within radius; only
        /// segment indices present both in the cache and in the line are tested, so a line edited
        /// since the last Draw is checked against its cached geometry.
        /// </summary>
        public bool HitSegment(GameSim sim, Vector2 world, out Line line, out int seg, float radius = 0.2f)
        {
            line = null;
            seg = -1;
            float bestDist = radius;
            foreach (var l in sim.Lines)
                for (int s = 0; s < paths[l.Id].Length && s < l.SegmentCount; s++)
                {
                    var path = paths[l.Id][s];
                    for (int k = 0; k + 1 < path.Count; k++)
                    {
                        float d = DistanceToSegment(world, path[k], path[k + 1]);
                        if (d < bestDist) { bestDist = d; line = l; seg = s; }
                    }
                }
            return line != null;
        }

        /// <summary>
        /// Among cars whose padded box contains world, returns the tram owning the car centre
        /// nearest it, or null.
        /// </summary>
        public Tram HitTram(GameSim sim, Vector2 world)
        {
            Tram best = null;
            float bestDist = float.MaxValue;
            foreach (var l in sim.Lines)
            {
                // Lines whose cached paths don't match their current segment count are skipped,
                // since TramPose would sample stale or missing segments.
                if (!l.Active || paths[l.Id].Length != l.SegmentCount) continue;
                foreach (var tram in l.Trams)
                {
                    var pos = TramPose(tram, out var dir);
                    var side = new Vector2(-dir.y, dir.x);
                    // Cars run from 0 to Carriages, so a tram with two carriages has three boxes,
                    // each CarSpacing further back along the heading.
                    for (int car = 0; car <= tram.Carriages; car++)
                    {
                        var d = world - (pos - dir * (car * CarSpacing));
                        // Projecting the offset onto the heading and side axes makes this an
                        // oriented-box test, padded by 0.1 each way.
                        if (Mathf.Abs(Vector2.Dot(d, dir)) > CarHalf.x + 0.1f) continue;
                        if (Mathf.Abs(Vector2.Dot(d, side)) > CarHalf.y + 0.1f) continue;
                        if (d.magnitude < bestDist) { bestDist = d.magnitude; best = tram; }
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// The projection is clamped to the ends, and the 1e-6 floor keeps a zero-length segment
        /// from dividing by zero.
        /// </summary>
        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(1e-6f, ab.sqrMagnitude));
            return Vector2.Distance(p, a + ab * t);
        }

        public MapView(Transform parent, CityDef city)
        {
            var flat = new Material(Resources.Load<Shader>("CalritiaColor"));
            var tex = new Material(Resources.Load<Shader>("CalritiaTex")) { mainTexture = Art.Atlas };
            // Empty arrays rather than nulls, so BuildPaths' length comparison works the first
            // time a line is seen.
            for (int i = 0; i < paths.Length; i++) paths[i] = new List<Vector2>[0];
            background = new Layer(parent, "Background", flat, 0);
            lines = new Layer(parent, "Lines", flat, 10);
            draft = new Layer(parent, "Draft", flat, 12);
            tiles = new Layer(parent, "Tiles", flat, 20);
            tileIcons = new Layer(parent, "TileIcons", tex, 21);
            trams = new Layer(parent, "Trams", flat, 30);
            tramIcons = new Layer(parent, "TramIcons", tex, 31);
            // The rider queue draws above the tram layers, so a waiting rider is never
            // occluded by a tram.
            riders = new Layer(parent, "Riders", tex, 40);
            fx = new Layer(parent, "Fx", flat, 50);
            // The background is built only here; later frames never clear it.
            DrawBackground(city);
        }

        private void DrawBackground(CityDef city)
        {
            background.Clear();
            foreach (var w in city.Water)
            {
                scratch.Clear();
                // Each water course is a polyline with rounded corners, stroked at its own width.
                RoundCorners(w.Points, scratch);
                background.Stroke(scratch, w.Width, Pal.Water, true, true);
            }
            background.Apply();
        }

        /// <summary>
        /// Replaces each interior vertex by a 9-point quadratic Bezier from r before it to r after
        /// it, with r at 0.45 of the shorter adjacent edge capped at 0.608, so two corners sharing
        /// an edge use at most 0.9 of it and never overlap; the end points are kept.
        /// </summary>
        private static void RoundCorners(P2[] points, List<Vector2> into)
        {
            into.Add(V(points[0]));
            for (int i = 1; i + 1 < points.Length; i++)
            {
                var p0 = V(points[i - 1]);
                var p1 = V(points[i]);
                var p2 = V(points[i + 1]);
                float r = Mathf.Min(0.608f, Mathf.Min((p1 - p0).magnitude,
                                                      (p2 - p1).magnitude) * 0.45f);
                var a = p1 - (p1 - p0).normalized * r;
                var b = p1 + (p2 - p1).normalized * r;
                for (int k = 0; k <= 8; k++)
                {
                    float t = k / 8f;
                    float u = 1 - t;
                    into.Add(a * (u * u) + p1 * (2 * u * t) + b * (t * t));
                }
            }
            into.Add(V(points[points.Length - 1]));
        }

        /// <summary>Starts a beat on the station's crowding arc and an expanding ring.</summary>
        public void Beat(Station s, bool urgent)
        {
            // Resets the station's beat even if one is running, restarting the arc swell.
            beats[s] = 0f;
            // The ring starts on the crowding arc's radius; an urgent beat uses the larger values
            // 0.42 and Motion.Pop in place of 0.3 and 0.6.
            Pulses.Add(Pulse.Ring(V(s.Pos), Pal.Danger, HaloRadius(s), 0.075f,
                urgent ? 0.42f : 0.3f, urgent ? Motion.Pop : 0.6f));
        }

        public void ClearFx()
        {
            Pulses.Clear();
            beats.Clear();
        }

        /// <summary>
        /// Rebuilds paths and redraws all but the background and draft for one frame, with dt
        /// advancing beats and pulses; hidden is left out of halos and line strokes, and fits
        /// brightens the hot halo and the hotStop ring.
        /// </summary>
        public void Draw(GameSim sim, Line selected, Line hidden, float dt, Line hot = null,
            Station hotStop = null, bool fits = false, Tram lifted = null)
        {
            BuildPaths(sim);
            lines.Clear();
            tiles.Clear();
            tileIcons.Clear();
            trams.Clear();
            tramIcons.Clear();
            riders.Clear();
            fx.Clear();
            Handles.Clear();

            // Halo under the selected or hovered line.
            foreach (var l in sim.Lines)
            {
                if (!l.Active || l == hidden) continue;
                if (l != selected && l != hot) continue;
                var colour = Pal.Lines[l.Id];
                // A line both selected and hot gets the hot style: 3.4 line widths at alpha 0.38
                // when fits, else 0.16, against 2.6 widths at 0.22 for selected.
                bool isHot = l == hot;
                foreach (var path in paths[l.Id])
                    lines.Stroke(path, LineWidth * (isHot ? 3.4f : 2.6f),
                        Pal.Alpha(colour, isHot ? (fits ? 0.38f : 0.16f) : 0.22f), true, true);
            }
            // Main strokes follow the halos on the same layer, so they draw over them.
            foreach (var l in sim.Lines)
            {
                if (!l.Active || l == hidden) continue;
                var colour = Pal.Lines[l.Id];
                foreach (var path in paths[l.Id])
                    lines.Stroke(path, LineWidth, colour, true, true);
                // Only open lines get end handles, one per end.
                if (!l.Loop)
                {
                    AddHandle(l, 0, colour);
                    AddHandle(l, 1, colour);
                }
            }
            // Stations are drawn after every handle exists, because QueueStart moves a rider queue
            // away from handle tips in this frame's Handles.
            foreach (var s in sim.Stations) DrawStation(s, dt);
            if (hotStop != null)
                fx.Arc(V(hotStop.Pos), Half(hotStop) + 0.17f, 0.07f, 0f, 1f, fits ? Pal.Amber : Pal.Faint);
            foreach (var l in sim.Lines)
            {
                // Trams skip only inactive lines; the lifted tram is drawn as an outline.
                if (!l.Active) continue;
                foreach (var tram in l.Trams)
                    DrawTram(tram, Pal.Lines[l.Id], tram == lifted);
            }
            // Iterating backwards lets RemoveAt drop an expired pulse without skipping the next
            // one.
            for (int i = Pulses.Count - 1; i >= 0; i--)
            {
                var pulse = Pulses[i];
                pulse.Age += dt;
                if (pulse.Age >= pulse.Life)
                {
                    Pulses.RemoveAt(i);
                    continue;
                }
                // Writing the pulse back keeps its new Age for the next frame.
                Pulses[i] = pulse;
                // The ring eases outward by Grow while its width shrinks toward 0.01 and its alpha
                // fades from 0.75 to 0.
                float e = Motion.Ease(pulse.Age / pulse.Life);
                fx.Arc(pulse.At, pulse.Radius + pulse.Grow * e, pulse.Width * (1 - e) + 0.01f, 0f, 1f,
                    Pal.Alpha(pulse.Color, 0.75f * (1 - e)));
            }

            lines.Apply();
            tiles.Apply();
            tileIcons.Apply();
            trams.Apply();
            tramIcons.Apply();
            riders.Apply();
            fx.Apply();
        }

        /// <summary>
        /// Shows a city's stations before play: every layer but the background is cleared, the
        /// draft included, and each station becomes a plain small tile with its kind icon, fainter
        /// for the default Kind.
        /// </summary>
        public void DrawPreview(CityDef city)
        {
            lines.Clear();
            draft.Clear();
            tiles.Clear();
            tileIcons.Clear();
            trams.Clear();
            tramIcons.Clear();
            riders.Clear();
            fx.Clear();
            Handles.Clear();
            foreach (var s in city.Stations)
            {
                var p = V(s.Pos);
                var ink = s.Kind == default(Kind) ? Pal.Faint : Pal.Dim;
                Mark(p, TileHalf, Outline, false, ink, Pal.Tile);
                tileIcons.Sprite(p, Glyph(TileHalf, Outline, false), Art.IconUv(s.Kind), ink);
            }
            lines.Apply();
            draft.Apply();
            tiles.Apply();
            tileIcons.Apply();
            trams.Apply();
            tramIcons.Apply();
            riders.Apply();
            fx.Apply();
        }

        /// <summary>
        /// End 0 anchors at the start of segment 0, end 1 at the end of the last segment,
        /// Stops.Count - 2, and the arrow points outward along the path's final direction.
        /// </summary>
        private void AddHandle(Line line, int end, Color32 c)
        {
            int count = line.Stops.Count;
            var path = end == 0 ? paths[line.Id][0] : paths[line.Id][count - 2];
            var root = end == 0 ? path[0] : path[Samples];
            var dir = end == 0 ? (path[0] - path[1]).normalized : (path[Samples] - path[Samples - 1]).normalized;
            // Turn the handle away from handles already placed, up to six tries.
            for (int attempt = 0; attempt < 6; attempt++)
            {
                var probe = root + dir * 0.56f;
                bool taken = false;
                foreach (var h in Handles)
                    if (Vector2.Distance(h.Tip, probe) < 0.3f) { taken = true; break; }
                // Each rejected probe turns the arrow 40° counterclockwise; if all six are taken,
                // the direction after the sixth turn, 240° from the start, is used unchecked.
                if (!taken) break;
                float turn = 40f * Mathf.Deg2Rad;
                dir = new Vector2(dir.x * Mathf.Cos(turn) - dir.y * Mathf.Sin(turn),
                                  dir.x * Mathf.Sin(turn) + dir.y * Mathf.Cos(turn));
            }
            var tip = root + dir * 0.56f;
            scratch.Clear();
            scratch.Add(root);
            scratch.Add(tip);
            lines.Stroke(scratch, 0.075f, c, false, true);
            // Two barbs 0.13 long at ±135° from the arrow's direction form the arrowhead at the
            // tip.
            for (int side = -1; side <= 1; side += 2)
            {
                float angle = side * 135f * Mathf.Deg2Rad;
                var barb = new Vector2(dir.x * Mathf.Cos(angle) - dir.y * Mathf.Sin(angle),
                                       dir.x * Mathf.Sin(angle) + dir.y * Mathf.Cos(angle));
                scratch.Clear();
                scratch.Add(tip);
                scratch.Add(tip + barb * 0.13f);
                lines.Stroke(scratch, 0.075f, c, true, true);
            }
            // Recorded so later handles this frame avoid it, and so HitHandle and QueueStart can
            // find it.
            Handles.Add(new Handle { Line = line, End = end, Tip = tip });
        }

        /// <summary>
        /// Three stacked shapes: a night-coloured margin Gap wider than the tile, the ink outline,
        /// then the face inset by outline; small tiles are 48-sided discs, big ones rounded
        /// squares.
        /// </summary>
        private void Mark(Vector2 at, float half, float outline, bool big, Color32 ink, Color32 face)
        {
            if (!big)
            {
                tiles.Disc(at, half + Gap, Pal.Night, 48);
                tiles.Disc(at, half, ink, 48);
                tiles.Disc(at, half - outline, face, 48);
                return;
            }
            float corner = half * HubCorner;
            tiles.RoundRect(at, Vector2.one * (half + Gap), corner + Gap, 0f, Pal.Night);
            tiles.RoundRect(at, Vector2.one * half, corner, 0f, ink);
            // Flooring the inner corner at 0.01 keeps a thick outline from making it zero or
            // negative.
            tiles.RoundRect(at, Vector2.one * (half - outline), Mathf.Max(0.01f, corner - outline), 0f, face);
        }

        /// <summary>
        /// Icon size from the face's inner size: an ordinary tile gets (0.26 - 0.062) × 1.62 ≈
        /// 0.32.
        /// </summary>
        private static float Glyph(float half, float outline, bool big) =>
            (half - outline) * (big ? 1.5f : 1.62f);

        /// <summary>
        /// X offset from the station centre of the first queued rider, 0.2 past the tile edge.
        /// </summary>
        private float QueueStart(Station s)
        {
            float start = Half(s) + 0.2f;
            foreach (var h in Handles)
            {
                var d = h.Tip - V(s.Pos);
                // Shift the queue right past a handle that points into it.
                if (d.x > 0.3f && Mathf.Abs(d.y) < 0.3f && d.magnitude < 0.8f)
                    return start + 0.42f;
            }
            return start;
        }

        /// <summary>
        /// World rectangle around the drawn rider icons, or Rect.zero when none wait; with 8 riders
        /// it has 2 rows, width 5 × 0.235 + 0.24 = 1.415 and height 0.25 + 0.24 = 0.49.
        /// </summary>
        public Rect QueueRect(Station s)
        {
            int count = s.Waiting.Count;
            if (count == 0) return Rect.zero;
            var p = V(s.Pos);
            // Left and top reach half an icon (0.12) past the first icon's centre, which
            // DrawStation places at y offset 0.12; the rect then grows downward, matching rows
            // drawn 0.25 lower each.
            float left = p.x + QueueStart(s) - 0.12f;
            float top = p.y + 0.24f;
            int rows = (count - 1) / QueueRow + 1;
            float width = (Mathf.Min(count, QueueRow) - 1) * QueueStep + 0.24f;
            float height = (rows - 1) * 0.25f + 0.24f;
            return new Rect(left, top - height, width, height);
        }

        /// <summary>
        /// Radius a station occupies including its night margin.
        /// </summary>
        public static float Footprint(Station s) => Half(s) + Gap;

        /// <summary>
        /// Scale for a new station over its first 0.45 s: a runs from -1 to 0, so the result rises
        /// from 0, overshoots to about 1.05 near a = -0.36, and settles at 1.
        /// </summary>
        private static float PopIn(float age)
        {
            float a = Mathf.Clamp01(age / 0.45f) - 1f;
            return 1f + 2.2f * a * a * a + 1.2f * a * a;
        }

        private void DrawStation(Station s, float dt)
        {
            var p = V(s.Pos);
            float pop = PopIn(s.Age);
            float half = Half(s) * pop;
            float crowd = Crowding(s);

            float beatAge = 0f;
            if (beats.TryGetValue(s, out var age))
            {
                // beatAge falls from 1 toward 0 along Motion.Ease as the beat ages.
                age += dt;
                // A beat lasts Motion.Pop. When it expires it is removed, so beatAge
                // returns to 0.
                if (age >= Motion.Pop)
                    beats.Remove(s);
                else
                {
                    beats[s] = age;
                    beatAge = 1 - Motion.Ease(age / Motion.Pop);
                }
            }

            // Crowding arc around the tile: a faint full ring and the filled share.
            if (s.Overcrowd > 0f)
            {
                // A fresh beat widens the arc to 1.9 times its width, easing back.
                float r = half + LineWidth, w = 0.075f * (1 + 0.9f * beatAge);
                tiles.Arc(p, r, w, 0, 1, Pal.Alpha(Pal.Danger, 0.2f));
                // The filled share follows Crowding, so a station at half the limit fills half the
                // ring.
                tiles.Arc(p, r, w, 0, crowd, Pal.Danger);
            }

            // The face shifts toward the danger colour as crowding rises, up to a 0.55 mix at the
            // limit.
            var face = Pal.Mix(Pal.Tile, Pal.Danger, 0.55f * crowd);
            float outline = (s.Hub ? HubOutline : Outline) * pop;
            Mark(p, half, outline, s.Hub, Pal.TileGlyph, face);
            tileIcons.Sprite(p, Glyph(half, outline, s.Hub), Art.IconUv(s.Kind), Pal.TileGlyph);

            float start = QueueStart(s);
            for (int n = 0; n < s.Waiting.Count; n++)
            {
                // Riders fill rows of QueueRow left to right, each row 0.25 below the last: rider
                // 7 is column 1 of row 1, at x = start + 0.235 and y = 0.12 - 0.25.
                var o = new Vector2(start + n % QueueRow * QueueStep, 0.12f - n / QueueRow * 0.25f);
                // Riders over capacity are drawn in the danger colour.
                var colour = n >= s.Capacity ? Pal.Danger : Pal.Cream;
                riders.Sprite(p + o, 0.24f, Art.IconUv(s.Waiting[n].Dest), colour);
            }
        }

        private void DrawTram(Tram tram, Color32 c, bool faint)
        {
            var pos = TramPose(tram, out var dir);
            float angle = Mathf.Atan2(dir.y, dir.x);
            var side = new Vector2(-dir.y, dir.x);
            var half = CarHalf;
            // Car 0 sits at the tram's pose; each further car is CarSpacing behind it along the
            // heading.
            for (int car = 0; car <= tram.Carriages; car++)
            {
                var at = pos - dir * (car * CarSpacing);
                // A lifted tram is a translucent outline with a night-coloured interior and no
                // riders.
                if (faint)
                {
                    trams.RoundRect(at, half, 0.075f, angle, Pal.Alpha(c, 0.7f));
                    trams.RoundRect(at, half - new Vector2(Gap, Gap), 0.04f, angle, Pal.Night);
                    continue;
                }
                trams.RoundRect(at, half + new Vector2(0.04f, 0.04f), 0.11f, angle, Pal.Night);
                trams.RoundRect(at, half, 0.075f, angle, c);
                // Riders fill the lead car first, TramSeats per car, and the loop stops at the
                // first seat with no rider.
                for (int seat = 0; seat < GameSim.TramSeats; seat++)
                {
                    int r = car * GameSim.TramSeats + seat;
                    if (r >= tram.Riders.Count) break;
                    // Seats sit in rows of three along the heading at -0.185, 0 and 0.185, the
                    // first three on one side of the centre line and later ones on the other.
                    var o = dir * ((seat % 3 - 1) * 0.185f) + side * ((seat / 3 == 0 ? 1 : -1) * 0.072f);
                    tramIcons.Sprite(at + o, 0.125f, Art.IconUv(tram.Riders[r].Dest), Pal.Night);
                }
            }
        }

        /// <summary>Draws the line being built and loose edges to the pointer.</summary>
        public void DrawDraft(IReadOnlyList<Station> stops, bool loop, Color32 c,
            IReadOnlyList<Vector2> looseFrom, Vector2 pointer)
        {
            // Each call rebuilds the draft layer from scratch.
            draft.Clear();
            // Bends as the sim will commit them.
            if (stops != null)
            {
                // BendsFor gives the elbows the line will have once built; draft segments take no
                // sideways offset.
                var committed = GameSim.BendsFor(stops, loop);
                for (int i = 0; i < committed.Length; i++)
                {
                    scratch.Clear();
                    SampleSegment(stops, loop, i, committed[i], 0, scratch);
                    draft.Stroke(scratch, LineWidth, c, true, true);
                }
            }
            if (looseFrom != null)
                foreach (var f in looseFrom)
                {
                    // A loose edge shorter than 0.02 is skipped, as it would have no direction.
                    if (Vector2.Distance(f, pointer) < 0.02f) continue;
                    scratch.Clear();
                    scratch.Add(f);
                    scratch.Add(pointer);
                    draft.Stroke(scratch, LineWidth, Pal.Alpha(c, 0.55f), true, true);
                }
            draft.Apply();
        }
        public void ClearDraft() { draft.Clear(); draft.Apply(); }

        /// <summary>
        /// The station's own position, not the offset point where the line's drawing passes.
        /// </summary>
        public Vector2 StopPoint(Line line, int index) => V(line.Stops[index].Pos);
    }

    public static class Motion
    {
        // Animation durations in seconds.
        public const float Tap = 0.18f, Pop = 0.32f, Draw = 0.6f;

        /// <summary>
        /// Moves progress toward 1 while on and toward 0 otherwise, covering the whole range in
        /// duration seconds: with duration 0.18 and dt 0.018 each call moves 0.1.
        /// </summary>
        public static float Step(float progress, bool on, float duration, float dt) =>
            Mathf.Clamp01(progress + (on ? dt : -dt) / duration);

        /// <summary>Bezier timing (0.2, 0.8, 0.2, 1) as a function of time.</summary>
        public static float Ease(float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            // Bisects the x polynomial for the s where x(s) = t, 14 halvings giving s within
            // 1/16384, then returns y at that s; for t = 0.5, s is about 0.725 and the result
            // about 0.95, so most motion happens early.
            float lo = 0f, hi = 1f, s = t;
            for (int k = 0; k < 14; k++)
            {
                s = (lo + hi) * 0.5f;
                if (Bezier(s, 0.2f, 0.2f) < t) lo = s; else hi = s;
            }
            return Bezier(s, 0.8f, 1f);
        }

        /// <summary>
        /// One coordinate of a cubic Bezier whose ends are 0 and 1, with control values p1 and p2.
        /// </summary>
        private static float Bezier(float s, float p1, float p2)
        {
            float u = 1 - s;
            return 3 * u * u * s * p1 + 3 * u * s * s * p2 + s * s * s;
        }
    }
}
