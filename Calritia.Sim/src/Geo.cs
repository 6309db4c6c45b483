namespace Calritia.Sim;

using System;
using System.Collections.Generic;

/// <summary>Segment-crossing heuristics + station-elbow routing.</summary>
public static class Geo
{
    /// <summary>Do segments AB and CD properly cross (intersect strictly inside both)?</summary>
    public static bool SegmentsCross(P2 a, P2 b, P2 c, P2 d)
    {
        // normalize the endpoint order of each segment (Before() is a lexicographic X-then-Y comparator)
        if (Before(b, a)) { (a, b) = (b, a); }
        if (Before(d, c)) { (c, d) = (d, c); }
        // Each pair of cross products has opposite signs only when the other segment's endpoints
        // lie strictly on opposite sides; a zero (touching or collinear) is no crossing.
        float d1 = Cross(b - a, c - a), d2 = Cross(b - a, d - a), d3 = Cross(d - c, a - c), d4 = Cross(d - c, b - c);
        return d1 * d2 < 0 && d3 * d4 < 0;
    }
    /// <summary>
    /// Which side of line AB p lies on: 1 or -1, whichever end is given first, or 0 on the line.
    /// It takes the same products as SegmentsCross, so the two agree on what touches.
    /// </summary>
    public static int Side(P2 a, P2 b, P2 p)
    {
        if (Before(b, a)) { (a, b) = (b, a); }
        return MathF.Sign(Cross(b - a, p - a));
    }
    /// <summary>Does p lie on segment AB strictly between its ends?</summary>
    public static bool Inside(P2 a, P2 b, P2 p) => Side(a, b, p) == 0 && Dot(p - a, b - a) > 0 && Dot(p - b, a - b) > 0;
    static float Cross(P2 a, P2 b) => a.X * b.Y - a.Y * b.X;
    static bool Before(P2 p, P2 q) => p.X < q.X || (p.X == q.X && p.Y < q.Y);

    /// <summary>
    /// Single-elbow route between two stops: axis-then-diagonal when `diagonalFirst` is false,
    /// diagonal-then-axis when it's true. Returns false for near-axis pairs (min(|dx|,|dy|) within ε of 0)
    /// and near-diagonal pairs (|dx|≈|dy|, i.e. within ε of 45°); the caller then uses a plain straight line.
    /// </summary>
    public static bool Elbow(P2 a, P2 b, bool diagonalFirst, out P2 bend)
    {
        float dx = b.X - a.X, dy = b.Y - a.Y;
        float ax = MathF.Abs(dx), ay = MathF.Abs(dy);
        bend = default;
        // Rejects legs shorter than 0.12 on either axis, or within 0.12 of 45°, where a bend would
        // leave a stub. E.g. dx=3, dy=3.05 fails; dx=3, dy=1 passes.
        if (MathF.Min(ax, ay) < 0.12f || MathF.Abs(ax - ay) < 0.12f) { return false; }
        float run = MathF.Min(ax, ay);
        // The diagonal piece spans the shorter axis fully. E.g. dx=3, dy=1 gives seg=(1,1),
        // leaving a straight run of 2.
        P2 seg = new P2(MathF.Sign(dx) * run, MathF.Sign(dy) * run);
        // Diagonal-first puts the bend after the diagonal from a; axis-first puts it that far back
        // from b.
        bend = diagonalFirst ? a + seg : b - seg;
        return true;
    }

    /// <summary>Total drawn length of the single-elbow route between two stops (length of the bent path, NOT the
    /// straight-line distance).</summary>
    public static float RouteLength(P2 a, P2 b) =>
        Elbow(a, b, false, out P2 bend) ? P2.Dist(a, bend) + P2.Dist(bend, b) : P2.Dist(a, b);

    /// <summary>
    /// Bend direction for each drawn leg of a route, in build order (leg 0 is built first). <c>true</c>
    /// means diagonal-first; <c>false</c> means axis-first. Walks the route carrying the direction in which the
    /// previous leg arrives and picks diagonal-first when its first segment continues that direction more
    /// closely. A leg whose elbow is degenerate (near-axis/diagonal) keeps axis-first.
    /// <paramref name="loop"/> includes the wrap-around closing leg; an open line drops it.
    /// </summary>
    public static bool[] Bends(IReadOnlyList<P2> stops, bool loop)
    {
        int n = stops.Count;
        // Fewer than two stops gives no legs; a loop adds the closing leg from the last stop back
        // to stop 0.
        int legs = n < 2 ? 0 : (loop ? n : n - 1);
        bool[] result = new bool[legs];
        bool havePrev = false;
        P2 prevDir = default;
        for (int i = 0; i < legs; i++)
        {
            P2 a = stops[i], b = stops[(i + 1) % n];
            bool diag = false;                         // default keeps `false` (axis-first) on a degenerate leg
            // The first leg has no arrival direction, so it stays axis-first.
            if (havePrev && Elbow(a, b, diagonalFirst: false, out _) && Elbow(a, b, diagonalFirst: true, out _))
            {
                // compare how well each option's first segment lines up with the previous leg's arrival direction
                diag = Dot(prevDir, Unit(Elbow(a, b, true, out P2 d) ? d - a : b - a)) >
                       Dot(prevDir, Unit(Elbow(a, b, false, out P2 c) ? c - a : b - a)) + 1e-4f;
            }
            result[i] = diag;
            // carry the direction in which this leg arrives at b (its last segment) for the next leg's comparison
            P2 lastSeg = Elbow(a, b, diag, out P2 e) ? b - e : b - a;
            prevDir = Unit(lastSeg);
            havePrev = true;
        }
        return result;
    }
    static float Dot(P2 a, P2 b) => a.X * b.X + a.Y * b.Y;
    /// <summary>
    /// A near-zero vector is returned unscaled to avoid dividing by zero.
    /// </summary>
    static P2 Unit(P2 v) { float l = v.Length; return l < 1e-6f ? v : v * (1f / l); }
}
