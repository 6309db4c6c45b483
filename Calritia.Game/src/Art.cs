/*
 * Turns each icon, written as polylines on a 24-unit grid, into a signed-distance function and
 * samples it into one shared RGBA texture, then cuts one sprite per cell. It also renders and
 * caches rounded-rectangle panel sprites. Build fills Atlas and the icon array together and does
 * nothing on later calls, so Icon must not be called before Build, because the array is null until
 * then. Cells sit left to right in a single row, all Kind glyphs first and then all Sign glyphs,
 * which is the layout IconUv and both Icon overloads index into.
 */
namespace Calritia.Game
{
    using System;
    using System.Collections.Generic;
    using Calritia.Sim;
    using UnityEngine;

    /// <summary>
    /// Builds the icon atlas that holds one glyph for each station kind and each sign, and the
    /// rounded panel sprites.
    /// </summary>
    public static class Art
    {
        /// <summary>
        /// Side of one glyph cell in pixels. The atlas is this tall and GlyphCount cells wide, and
        /// each icon sprite uses it as pixels per unit, so an icon is one unit across.
        /// </summary>
        const int Cell = 128;
        /// <summary>
        /// A cell spans 24 × 1.14 = 27.36 grid units, and over 128 pixels that gives the 0.21375
        /// units per pixel used in Coverage.
        /// </summary>
        const float Extent = 1.14f;
        /// <summary>
        /// Stroke width in grid units, so at 0.21375 units per pixel a stroke is about 14.7 pixels
        /// wide.
        /// </summary>
        const float Pen = 3.15f;

        /// <summary>
        /// Both counts are read from the enums, so a new Kind member widens the atlas and moves
        /// every sign's cell one place to the right.
        /// </summary>
        static readonly int KindCount = Enum.GetValues(typeof(Kind)).Length;
        static readonly int GlyphCount = KindCount + Enum.GetValues(typeof(Sign)).Length;
        static readonly Dictionary<int, Sprite> rounds = new Dictionary<int, Sprite>();

        public enum Sign
        {
            Tram,
            Carriage,
            Hub,
            Bridge,
            Locked,
            Unlocked,
        }

        public static Texture2D Atlas { get; private set; }

        static Sprite[] icons;

        /// <summary>
        /// Returns the normalised UV rectangle of a kind's cell: with step = 1 / GlyphCount, kind
        /// index 2 starts at u = 2 × step and spans the full height.
        /// </summary>
        public static Rect IconUv(Kind kind)
        {
            var step = 1f / GlyphCount;
            return new Rect((int)kind * step, 0f, step, 1f);
        }

        public static Sprite Icon(Kind kind) => icons[(int)kind];

        /// <summary>
        /// Sign cells follow all kind cells, so sign index i is at cell KindCount + i.
        /// </summary>
        public static Sprite Icon(Sign sign) => icons[KindCount + (int)sign];

        /// <summary>
        /// Draws every glyph once into a single atlas, one cell each. The alpha comes from the
        /// distance to the glyph's strokes, so the edges are anti-aliased.
        /// </summary>
        public static void Build()
        {
            if (Atlas != null)
            {
                return;
            }
            // Mipmaps with trilinear filtering keep the icons smooth when they are drawn smaller
            // than a cell.
            Atlas = new Texture2D(Cell * GlyphCount, Cell, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Trilinear,
                name = "CalritiaIcons",
            };
            var pixels = new Color32[Cell * GlyphCount * Cell];
            for (var glyph = 0; glyph < GlyphCount; glyph++)
            {
                // Indices below KindCount are cast to Kind, and the rest are offset back to Sign
                // from 0 upward. Shape returns a closure that Coverage calls once per pixel.
                var depth = Shape(glyph < KindCount
                    ? Strokes((Kind)glyph)
                    : Strokes((Sign)(glyph - KindCount)));
                for (var y = 0; y < Cell; y++)
                {
                    for (var x = 0; x < Cell; x++)
                    {
                        // The buffer is row-major over the whole atlas width, so one row is Cell ×
                        // GlyphCount pixels and a glyph's columns start at glyph × Cell. Colour is
                        // always white, and only alpha carries the shape.
                        pixels[y * Cell * GlyphCount + glyph * Cell + x] =
                            new Color32(255, 255, 255, Coverage(depth, x, y));
                    }
                }
            }
            Atlas.SetPixels32(pixels);
            // Regenerates the mip chain from the new pixels and then releases the CPU copy, so
            // script can no longer read or write the atlas.
            Atlas.Apply(true, true);
            icons = new Sprite[GlyphCount];
            for (var glyph = 0; glyph < GlyphCount; glyph++)
            {
                // FullRect gives each cell a plain quad instead of a traced mesh, so the
                // transparent margins are kept.
                icons[glyph] = Sprite.Create(
                    Atlas,
                    new Rect(glyph * Cell, 0f, Cell, Cell),
                    new Vector2(0.5f, 0.5f),
                    Cell,
                    0,
                    SpriteMeshType.FullRect);
            }
        }

        /// <summary>
        /// Converts the signed distance from grid units to pixels and adds 0.5, so alpha ramps
        /// across one pixel centred on the stroke edge: depth 0 gives 127, one pixel (0.21375) or
        /// more inside gives 255, and one pixel or more outside gives 0.
        /// </summary>
        static byte Coverage(Func<float, float, float> depth, int px, int py)
        {
            // The pixel centre maps to -1 to 1 and is then widened by Extent, so the cell reaches a
            // little past the 24-unit grid and strokes at the edge are not cut off.
            var x = ((px + 0.5f) / Cell * 2f - 1f) * Extent;
            var y = ((py + 0.5f) / Cell * 2f - 1f) * Extent;

            // One pixel measures 0.21375 units of the 24-unit glyph grid.
            return (byte)(Mathf.Clamp01(0.5f + depth(x, y) / 0.21375f) * 255);
        }

        /// <summary>
        /// Polylines on a 24-unit grid, closed where the first point is listed again.
        /// </summary>
        static float[][] Strokes(Kind kind)
        {
            switch (kind)
            {
                case Kind.Uy:
                    // Each inner array is one polyline of x, y pairs, and each pair of
                    // neighbouring points becomes a segment.
                    return new[]
                    {
                        new[] { 4f, 12f, 12f, 4f, 20f, 12f },
                        new[] { 6.5f, 10.5f, 6.5f, 20f, 17.5f, 20f, 17.5f, 10.5f },
                    };
                case Kind.Bozor:
                    return new[]
                    {
                        new[] { 6f, 4f, 18f, 4f, 20f, 9f, 4f, 9f, 6f, 4f },
                        new[] { 6f, 9f, 6f, 20f, 18f, 20f, 18f, 9f },
                        new[] { 6f, 15f, 18f, 15f },
                    };
                case Kind.Ish:
                    return new[]
                    {
                        new[] { 4f, 20f, 4f, 10f, 9f, 14f, 9f, 10f, 14f, 14f, 14f, 6f, 20f, 6f, 20f, 20f, 4f, 20f },
                    };
                case Kind.Oqish:
                    return new[]
                    {
                        new[] { 12f, 8f, 12f, 20f },
                        new[] { 12f, 8f, 4f, 6f, 4f, 18f, 12f, 20f, 20f, 18f, 20f, 6f, 12f, 8f },
                    };
                case Kind.Shifo:
                    return new[]
                    {
                        new[] { 12f, 5f, 12f, 19f },
                        new[] { 5f, 12f, 19f, 12f },
                    };
                default:
                    // Any Kind without its own case gets this glyph. The outline is a leg from
                    // 6,20 to 6,14 followed by four cubic Bézier arcs, each starting where the
                    // previous one ended, and then a last leg down to 18,20.
                    var dome = new List<float> { 6f, 20f, 6f, 14f };
                    Curve(dome, 6f, 14f, 4f, 12.5f, 4.5f, 9.5f, 7.5f, 8f);
                    Curve(dome, 7.5f, 8f, 10f, 6.8f, 11.5f, 5f, 12f, 2.5f);
                    Curve(dome, 12f, 2.5f, 12.5f, 5f, 14f, 6.8f, 16.5f, 8f);
                    Curve(dome, 16.5f, 8f, 19.5f, 9.5f, 20f, 12.5f, 18f, 14f);
                    dome.Add(18f);
                    dome.Add(20f);
                    return new[]
                    {
                        dome.ToArray(),
                        new[] { 6f, 14f, 18f, 14f },
                        new[] { 3.5f, 20f, 20.5f, 20f },
                    };
            }
        }

        // The signs: a tram, a carriage, a hub, a bridge, and a padlock that is closed or open.
        static float[][] Strokes(Sign sign)
        {
            switch (sign)
            {
                case Sign.Tram:
                    return new[]
                    {
                        new[] { 6f, 6f, 18f, 6f, 18f, 17f, 6f, 17f, 6f, 6f },
                        new[] { 6f, 11.5f, 18f, 11.5f },
                        new[] { 12f, 6f, 12f, 2.5f },
                        new[] { 8.5f, 2.5f, 15.5f, 2.5f },
                        new[] { 9f, 17f, 6f, 20f },
                        new[] { 15f, 17f, 18f, 20f },
                    };
                // The two legs from a point to itself have zero length, so Shape measures plain
                // distance to that point and draws a round dot one pen width across.
                case Sign.Carriage:
                    return new[]
                    {
                        new[] { 3f, 7f, 19f, 7f, 19f, 15.5f, 3f, 15.5f, 3f, 7f },
                        new[] { 19f, 11.25f, 22.5f, 11.25f },
                        new[] { 7f, 19.4f, 7f, 19.4f },
                        new[] { 15f, 19.4f, 15f, 19.4f },
                    };
                case Sign.Hub:
                    return new[] { RoundSquare(12f, 12f, 8.5f, 3.6f), Ring(12f, 12f, 3.2f) };
                case Sign.Bridge:
                    // The start point is seeded here because Curve appends only the points after t
                    // = 0.
                    var arch = new List<float> { 4f, 19f };
                    Curve(arch, 4f, 19f, 6f, 12.5f, 18f, 12.5f, 20f, 19f);
                    return new[]
                    {
                        new[] { 2f, 8.5f, 22f, 8.5f },
                        arch.ToArray(),
                        new[] { 7f, 8.5f, 7f, 13.6f },
                        new[] { 17f, 8.5f, 17f, 13.6f },
                    };
                case Sign.Locked:
                    return new[]
                    {
                        new[] { 7f, 11f, 17f, 11f, 17f, 20f, 7f, 20f, 7f, 11f },
                        new[] { 9f, 11f, 9f, 8f, 10f, 6f, 12f, 5f, 14f, 6f, 15f, 8f, 15f, 11f },
                    };
                // Same body as Locked, but the shackle stops at 15,7 instead of coming back to
                // 15,11, which leaves a gap above the body on the right.
                default:
                    return new[]
                    {
                        new[] { 7f, 11f, 17f, 11f, 17f, 20f, 7f, 20f, 7f, 11f },
                        new[] { 9f, 11f, 9f, 7f, 10f, 5f, 12f, 4f, 14f, 5f, 15f, 7f },
                    };
            }
        }

        /// <summary>
        /// Four quarter-circle arcs of radius r, with centres half − r from the middle and nine
        /// points per arc; the straight edges are the legs between one arc's end and the next arc's
        /// start. For the hub, 8.5 − 3.6 puts the arc centres 4.9 units from 12,12.
        /// </summary>
        static float[] RoundSquare(float cx, float cy, float half, float r)
        {
            var points = new List<float>();
            float[] xSign = { 1f, -1f, -1f, 1f };
            float[] ySign = { 1f, 1f, -1f, -1f };
            for (var corner = 0; corner < 4; corner++)
            {
                var ox = cx + xSign[corner] * (half - r);
                var oy = cy + ySign[corner] * (half - r);
                for (var step = 0; step <= 8; step++)
                {
                    // Corner k sweeps from k × 90° to (k + 1) × 90° in the quadrant its signs
                    // select, so the outline goes round once without crossing itself.
                    var angle = (corner * 90f + step * 90f / 8f) * Mathf.Deg2Rad;
                    points.Add(ox + Mathf.Cos(angle) * r);
                    points.Add(oy + Mathf.Sin(angle) * r);
                }
            }
            points.Add(points[0]);
            points.Add(points[1]);
            return points.ToArray();
        }

        /// <summary>
        /// Step 32 lands on 2π and repeats the first point, closing the ring with 32 legs in 66
        /// floats.
        /// </summary>
        static float[] Ring(float cx, float cy, float radius)
        {
            var points = new float[66];
            for (var step = 0; step <= 32; step++)
            {
                var angle = step / 32f * Mathf.PI * 2f;
                points[step * 2] = cx + Mathf.Cos(angle) * radius;
                points[step * 2 + 1] = cy + Mathf.Sin(angle) * radius;
            }
            return points;
        }

        /// <summary>
        /// Appends ten points at t = 0.1 to 1.0; t = 0 is skipped because the list already ends at
        /// x0, y0.
        /// </summary>
        static void Curve(
            List<float> into, float x0, float y0, float x1, float y1, float x2, float y2, float x3, float y3)
        {
            for (var step = 1; step <= 10; step++)
            {
                var t = step / 10f;
                var u = 1f - t;
                into.Add(u * u * u * x0 + 3 * u * u * t * x1 + 3 * u * t * t * x2 + t * t * t * x3);
                into.Add(u * u * u * y0 + 3 * u * u * t * y1 + 3 * u * t * t * y2 + t * t * t * y3);
            }
        }

        /// <summary>
        /// The signed distance to the glyph's strokes, positive inside a stroke of one pen width.
        /// </summary>
        static Func<float, float, float> Shape(float[][] strokes)
        {
            // Half the pen width: a point on a stroke's centre line has depth 1.575, and depth is
            // 0 exactly 1.575 units away.
            float reach = Pen / 2f;
            return (ux, uy) =>
            {
                // Maps Coverage's −1.14 to 1.14 range onto the grid around 12,12 and flips y, so
                // ux = 0, uy = 1 gives grid point 12,0 at the top.
                var px = ux * 12f + 12f;
                var py = 12f - uy * 12f;
                var best = float.MaxValue;
                foreach (var stroke in strokes)
                {
                    // The bound requires a following point, so a one-point stroke adds no segment.
                    for (var leg = 0; leg + 3 < stroke.Length; leg += 2)
                    {
                        var ax = stroke[leg];
                        var ay = stroke[leg + 1];
                        var dx = stroke[leg + 2] - ax;
                        var dy = stroke[leg + 3] - ay;
                        // Clamping t keeps the nearest point between the ends. For a zero-length
                        // leg the 1e-6 floor avoids dividing by zero, t becomes 0 and the point
                        // itself is used.
                        var t = Mathf.Clamp01(
                            ((px - ax) * dx + (py - ay) * dy) / Mathf.Max(1e-6f, dx * dx + dy * dy));
                        var rx = px - (ax + dx * t);
                        var ry = py - (ay + dy * t);
                        best = Mathf.Min(best, rx * rx + ry * ry);
                    }
                }
                // Only the smallest squared distance is square-rooted. With no segments, best
                // stays at float.MaxValue and the pixel is fully transparent.
                return reach - Mathf.Sqrt(best);
            };
        }

        /// <summary>
        /// A white rounded rectangle with the given corner radius, drawn at four times that size
        /// and nine-sliced so it stretches to any panel. Cached per radius.
        /// </summary>
        public static Sprite Round(int radius)
        {
            if (rounds.TryGetValue(radius, out var sprite))
            {
                return sprite;
            }
            var corner = radius * 4;
            // Two corners plus a 4-pixel strip, so radius 6 gives corner 24 and side 52.
            var side = corner * 2 + 4;
            var texture = new Texture2D(side, side, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };
            var pixels = new Color32[side * side];
            var mid = (side - 1) * 0.5f;
            // cx and cy measure how far a pixel lies past the centre strip, so they are 0 along
            // the middle and trace a quarter circle in each corner.
            var straight = side * 0.5f - corner;
            for (var y = 0; y < side; y++)
            {
                for (var x = 0; x < side; x++)
                {
                    var cx = Mathf.Max(0f, Mathf.Abs(x - mid) - straight);
                    var cy = Mathf.Max(0f, Mathf.Abs(y - mid) - straight);
                    // The edge sits half a pixel inside the corner radius, and alpha 0.5 − d ramps
                    // over one pixel. With side 52, x = 0 on row 25 gives cx = 25.5 − 2 = 23.5, d
                    // = 0 and alpha 127.
                    var d = Mathf.Sqrt(cx * cx + cy * cy) - (corner - 0.5f);
                    pixels[y * side + x] =
                        new Color32(255, 255, 255, (byte)(Mathf.Clamp01(0.5f - d) * 255));
                }
            }
            texture.SetPixels32(pixels);
            texture.Apply(false, true);
            // Borders of corner + 1 pixels keep each rounded corner whole when nine-sliced. With
            // corner 24 that is 25 + 25 of 52 pixels, leaving the middle 2 to stretch.
            var slice = corner + 1f;
            sprite = Sprite.Create(
                texture,
                new Rect(0, 0, side, side),
                new Vector2(0.5f, 0.5f),
                400f,
                0,
                SpriteMeshType.FullRect,
                new Vector4(slice, slice, slice, slice));
            rounds[radius] = sprite;
            return sprite;
        }
    }
}
