using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Calritia.Game
{
    /// <summary>
    /// Builds one mesh from many shapes per frame: call Clear, add shapes, then Apply. All shapes
    /// share one material and sorting order, so draw order inside a layer is the order shapes are
    /// added.
    /// </summary>
    public sealed class Layer
    {
        private readonly Mesh mesh = new Mesh();
        private readonly List<Vector3> verts = new List<Vector3>();
        private readonly List<Color32> colors = new List<Color32>();
        private readonly List<Vector2> uvs = new List<Vector2>();
        private readonly List<int> tris = new List<int>();
        /// <summary>
        /// Shared by every Layer; Disc, RoundRect and Cap fill it and Convex reads it at once, so
        /// it must never be held across calls or used from two threads.
        /// </summary>
        private static readonly List<Vector2> scratch = new List<Vector2>();

        public Layer(Transform parent, string name, Material material, int order)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = material;
            mr.sortingOrder = order;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // 32-bit indices so a layer can pass 65,535 vertices; a busy map of strokes and discs
            // would overflow 16-bit indices.
            mesh.indexFormat = IndexFormat.UInt32;
            // Hints to Unity that the mesh is rewritten often.
            mesh.MarkDynamic();
        }

        public void Clear()
        {
            // The lists of vertices, colours and uvs stay the same length; only Vert adds to them,
            // which keeps them in step.
            verts.Clear(); colors.Clear(); uvs.Clear(); tris.Clear();
        }

        public void Apply()
        {
            // Clearing first stops SetTriangles from checking new indices against last frame's
            // vertex count.
            mesh.Clear();
            mesh.SetVertices(verts);
            mesh.SetColors(colors);
            mesh.SetUVs(0, uvs);
            // Bounds are not recalculated here; the next line sets them.
            mesh.SetTriangles(tris, 0, false);
            // Fixed bounds spare a pass over every vertex; shapes outside 1000 by 1000 units
            // around the layer origin may be culled.
            mesh.bounds = new Bounds(Vector3.zero, new Vector3(1000, 1000, 10));
        }

        private int Vert(Vector2 p, Color32 c, Vector2 uv = default)
        {
            verts.Add(p); colors.Add(c); uvs.Add(uv);
            return verts.Count - 1;
        }

        // A convex polygon as a fan.
        public void Convex(IList<Vector2> points, Color32 c)
        {
            // Index of the first vertex this shape adds; every fan triangle starts from it. Fewer
            // than 3 points add vertices but no triangles.
            int root = verts.Count;
            for (int i = 0; i < points.Count; i++) Vert(points[i], c);
            for (int i = 1; i + 1 < points.Count; i++)
            {
                tris.Add(root); tris.Add(root + i); tris.Add(root + i + 1);
            }
        }

        public void Disc(Vector2 center, float radius, Color32 c, int segments = 36)
        {
            scratch.Clear();
            for (int i = 0; i < segments; i++)
            {
                // With the default 36 segments each step is 10 degrees; the polygon lies just
                // inside the true circle.
                float a = i * Mathf.PI * 2f / segments;
                scratch.Add(center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius);
            }
            Convex(scratch, c);
        }

        public void RoundRect(Vector2 center, Vector2 half, float radius, float angle,
                              Color32 c)
        {
            // Each corner is built on its own, so a large radius cannot fold the
            // shape inside out.
            radius = Mathf.Min(radius, Mathf.Min(half.x, half.y));
            float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
            scratch.Clear();
            for (int corner = 0; corner < 4; corner++)
            {
                // Corners run top-right, top-left, bottom-left, bottom-right, counter-clockwise,
                // matching the quarter arcs from angle corner*90 degrees.
                float sx = corner == 0 || corner == 3 ? 1f : -1f;
                float sy = corner < 2 ? 1f : -1f;
                Vector2 inner = new Vector2(sx * (half.x - radius), sy * (half.y - radius));
                // Nine points per quarter, ends included, so 36 points in all; corner joins repeat
                // a point when radius is the full half-size.
                for (int i = 0; i <= 8; i++)
                {
                    float a = (corner + i / 8f) * Mathf.PI * .5f;
                    Vector2 p = inner + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius;
                    // Rotates about the shape's own centre before moving it to center.
                    p = new Vector2(p.x * cos - p.y * sin, p.x * sin + p.y * cos);
                    scratch.Add(center + p);
                }
            }
            Convex(scratch, c);
        }

        // A ring "width" thick, centred on the radius. `from` and `to` are fractions
        // of a full turn measured clockwise from up, so 0->1 is a whole circle.
        public void Arc(Vector2 center, float radius, float width, float from, float to,
                        Color32 c)
        {
            // One segment per 1/64 of a turn, at least 2: a half turn (0 to 0.5) gives 32
            // segments.
            int segs = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(to - from) * 64f));
            float inner = radius - width * .5f, outer = radius + width * .5f;
            int prevIn = -1, prevOut = -1;
            for (int i = 0; i <= segs; i++)
            {
                float a = Mathf.Lerp(from, to, i / (float)segs);
                // Turns "fraction clockwise from up" into a standard angle: 0 gives 90 degrees
                // (up), 0.25 gives 0 degrees (right).
                float ang = Mathf.PI * .5f - a * Mathf.PI * 2f;
                Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                int curIn = Vert(center + dir * inner, c);
                int curOut = Vert(center + dir * outer, c);
                if (prevIn >= 0)
                {
                    tris.Add(prevIn); tris.Add(prevOut); tris.Add(curOut);
                    tris.Add(prevIn); tris.Add(curOut);  tris.Add(curIn);
                }
                prevIn = curIn; prevOut = curOut;
            }
        }

        // A polyline as a ribbon with mitred joints. The mitre is limited so a sharp
        // bend does not throw the corner far out; the ends get round caps.
        public void Stroke(IList<Vector2> points, float width, Color32 c,
                           bool capStart = true, bool capEnd = true)
        {
            int n = points.Count;
            if (n < 2) return;
            float half = width * .5f;
            int prevA = -1, prevB = -1;
            for (int i = 0; i < n; i++)
            {
                // The first point has no incoming segment, so it borrows the outgoing one; the
                // last point borrows the incoming one.
                Vector2 dirIn = i > 0 ? (points[i] - points[i - 1]).normalized
                                      : (points[1] - points[0]).normalized;
                Vector2 dirOut = i < n - 1
                    ? (points[i + 1] - points[i]).normalized
                    : dirIn;
                // Miter direction: the bisector of the two segments.
                Vector2 miter = (dirIn + dirOut).normalized;
                // A full reversal makes the two directions cancel; the outgoing direction is used
                // instead.
                if (miter == Vector2.zero) miter = dirOut;
                Vector2 normal = new Vector2(-miter.y, miter.x);
                // Widens the joint by 1/cos of half the bend so both edges stay width apart; the
                // 0.4 floor caps it at 2.5 times, which is the mitre limit. A 90 degree bend gives
                // 1 / cos 45 degrees, about 1.41.
                float stretch = 1f / Mathf.Max(.4f, Vector2.Dot(normal,
                    new Vector2(-dirOut.y, dirOut.x)));
                // Each point adds one vertex per side; consecutive pairs form a quad of two
                // triangles.
                int a = Vert(points[i] + normal * half * stretch, c);
                int b = Vert(points[i] - normal * half * stretch, c);
                if (prevA >= 0)
                {
                    tris.Add(prevA); tris.Add(a); tris.Add(b);
                    tris.Add(prevA); tris.Add(b); tris.Add(prevB);
                }
                prevA = a; prevB = b;
            }
            // Caps reuse the end segment's direction; a zero-length end segment has no direction.
            if (capStart) Cap(points[0], (points[0] - points[1]).normalized, half, c);
            if (capEnd) Cap(points[n - 1], (points[n - 1] - points[n - 2]).normalized, half, c);
        }

        private void Cap(Vector2 at, Vector2 outward, float radius, Color32 c)
        {
            // Starts a quarter turn back from outward so the 13 points sweep a half disc covering
            // the ribbon's end.
            float start = Mathf.Atan2(outward.y, outward.x) - Mathf.PI * .5f;
            scratch.Clear();
            for (int i = 0; i <= 12; i++)
            {
                float a = start + i * Mathf.PI / 12f;
                scratch.Add(at + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius);
            }
            Convex(scratch, c);
        }

        // A textured square quad; `uv` is the rectangle of the texture it shows.
        public void Sprite(Vector2 center, float size, Rect uv, Color32 c)
        {
            float h = size * .5f;
            int a = Vert(center + new Vector2(-h, -h), c, new Vector2(uv.xMin, uv.yMin));
            // Corners go bottom-left, top-left, top-right, bottom-right.
            int b = Vert(center + new Vector2(-h,  h), c, new Vector2(uv.xMin, uv.yMax));
            int d = Vert(center + new Vector2( h,  h), c, new Vector2(uv.xMax, uv.yMax));
            int e = Vert(center + new Vector2( h, -h), c, new Vector2(uv.xMax, uv.yMin));
            tris.Add(a); tris.Add(b); tris.Add(d); tris.Add(a); tris.Add(d); tris.Add(e);
        }
    }
}
