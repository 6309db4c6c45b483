/*
 * Runs in-process checks on the game's parts: stored preferences and bests, the palette, the two
 * languages' text, mesh building, the icon atlas, motion curves, and the map view's sampling,
 * hit-testing and queue layout. All share static state (Prefs, L, Pal, Art) through the "game
 * state" collection. For that reason the constructor turns saving off before each test, and the
 * language tests set L.Lang back to 0. Map gives the map-view tests a simulation whose stations
 * are only the ones passed in, paired with a fresh view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calritia.Game;
using Calritia.Sim;
using UnityEngine;
using Xunit;

namespace Calritia.Tests
{
    /// <summary>The game's own parts, in this process; they share static state, so one class.</summary>
    [Collection("game state")]
    public class GameTests
    {
        public GameTests() => Prefs.Saving = false;

        /// <summary>
        /// Packs a colour's red, green and blue bytes into one 0xRRGGBB integer and drops alpha, so
        /// (255, 0, 0) becomes 0xFF0000 and colours compare against hex literals.
        /// </summary>
        static int Rgb(Color32 c) => c.r << 16 | c.g << 8 | c.b;

        /// <summary>
        /// A bare station whose position and definition share the given point, named "S" plus its
        /// id, of kind Uy.
        /// </summary>
        static Station At(int id, float x, float y) =>
            new Station { Id = id, Pos = new P2(x, y), Def = new StationDef("S" + id, x, y, Kind.Uy) };

        [Fact]
        public void ReportKeepsEachModesBestAndTheCitysTop()
        {
            const string city = "test-report";
            // Calm rounds are not recorded: this report returns false and leaves both Calm's best
            // and the city's top at 0.
            Assert.False(Prefs.Report(city, Mode.Calm, 500));
            Assert.Equal(0, Prefs.Top(city));
            // Report returns true only when the mode's best rises, so repeating 100 gives false
            // while 200 gives true.
            Assert.True(Prefs.Report(city, Mode.Classic, 100));
            Assert.False(Prefs.Report(city, Mode.Classic, 100));
            Assert.True(Prefs.Report(city, Mode.Daily, 300));
            Assert.True(Prefs.Report(city, Mode.Classic, 200));
            Assert.Equal(200, Prefs.Best(city, Mode.Classic));
            Assert.Equal(300, Prefs.Best(city, Mode.Daily));
            Assert.Equal(0, Prefs.Best(city, Mode.Calm));
            // Top is the highest best across modes, 300 from Daily rather than Classic's 200.
            Assert.Equal(300, Prefs.Top(city));
            // With saving off the top is never written to PlayerPrefs, so the lookup falls back to
            // its -1 default.
            Assert.Equal(-1, PlayerPrefs.GetInt("calritia.top." + city, -1));
        }

        [Fact]
        public void UnsavedPrefsStayInMemoryAndInRange()
        {
            // While unsaved, the city set here reads back empty and the language stays 0.
            Prefs.City = "qoqon";
            Assert.Equal("", Prefs.City);
            Assert.Equal(0, Prefs.Language);
            // Out-of-range values are held in range: Music 15 reads back as 10, Sounds -2 as 0,
            // and the undefined Mode 7 as Daily. A word set with saving off is still kept in
            // memory.
            Prefs.Music = 15;
            Prefs.Sounds = -2;
            Prefs.Mode = (Mode)7;
            Prefs.Word("calritia.test.word", "kept");
            Assert.Equal((10, 0, Mode.Daily, "kept"), (Prefs.Music, Prefs.Sounds, Prefs.Mode, Prefs.Word("calritia.test.word")));
        }

        [Theory]
        [InlineData("qoqon", false, 0xF4EFDF, 0xD92B5A, 0xD98500)]
        [InlineData("qoqon", true, 0x13201C, 0xFF4F79, 0xFFB23E)]
        [InlineData("xiva", false, 0xF3EADC, 0xD98500, 0x0C9E92)]
        [InlineData("atlantis", true, 0x12162A, 0x25D0C0, 0xFF8A5B)]
        public void PaletteFollowsCityAndNight(string city, bool night, int ground, int line0, int line6)
        {
            // The opposite look is applied first with the city, then the wanted look without one.
            // This shows the city is kept from the earlier call and that only the night switch
            // changes the colours.
            Pal.Apply(!night, city);
            Pal.Apply(night);
            Assert.Equal(city, Pal.City);
            Assert.Equal((ground, line0, line6), (Rgb(Pal.Night), Rgb(Pal.Lines[0]), Rgb(Pal.Lines[6])));
            // Danger depends only on night, not on the city.
            Assert.Equal(night ? 0xFF5A5F : 0xD92D3F, Rgb(Pal.Danger));
            // The tile colour is pure white by day and anything else at night.
            Assert.Equal(night, Rgb(Pal.Tile) != 0xFFFFFF);
            // Alpha holds its factor in range: -1 gives alpha 0 and 1.2 gives 255.
            Assert.Equal((0, 255), (Pal.Alpha(Pal.Cream, -1f).a, Pal.Alpha(Pal.Cream, 1.2f).a));
        }

        [Theory]
        [InlineData(0, "Uy", "Yangi yönaliş", "Duşanba")]
        [InlineData(1, "Home", "New route", "Monday")]
        [InlineData(5, "Home", "New route", "Monday")]
        public void LanguageSwitchesEveryName(int lang, string home, string route, string monday)
        {
            // Language 5 is expected to read like 1, the English names.
            L.Lang = lang;
            Assert.Equal((home, route, monday), (L.KindName(Kind.Uy), L.UpgradeTitle(Upgrade.Line), L.Days[0]));
            // Every kind name, upgrade title and upgrade text must be distinct within the chosen
            // language, or the counts after Distinct would shrink.
            Assert.Equal(Enum.GetValues<Kind>().Length, Enum.GetValues<Kind>().Select(L.KindName).Distinct().Count());
            foreach (var name in new Func<Upgrade, string>[] { L.UpgradeTitle, L.UpgradeText })
                Assert.Equal(Enum.GetValues<Upgrade>().Length, Enum.GetValues<Upgrade>().Select(name).Distinct().Count());
            // Six inputs give five different messages: the four named reasons each have their own,
            // while "other" and null share one.
            var problems = new[] { "short", "long", "chars", "rude", "other", null }.Select(L.NameProblem).ToArray();
            Assert.Equal(5, problems.Distinct().Count());
            Assert.Equal(problems[4], problems[5]);
            L.Lang = 0;
        }

        [Fact]
        public void ListsReadSideBySideKeepTheirLengthInBothLanguages()
        {
            // Each list is read through a delegate, so it is fetched again after L.Lang changes
            // rather than captured once.
            Func<string[]>[] lists = { () => L.Days, () => L.Coach, () => L.Help, () => L.ToolTips, () => L.Modes,
                                       () => L.ModeText, () => L.Looks, () => L.OnOff, () => L.Rush };
            var lengths = new List<int>[] { new List<int>(), new List<int>() };
            for (int lang = 0; lang < 2; lang++)
            {
                L.Lang = lang;
                foreach (var list in lists) lengths[lang].Add(list().Length);
            }
            L.Lang = 0;
            Assert.Equal(lengths[0], lengths[1]);
            // Expected lengths in the same order as lists, for example 7 for Days and 3 for Coach.
            Assert.Equal(new[] { 7, 3, 4, 5, 3, 3, 2, 2, 2 }, lengths[0]);
        }

        [Fact]
        public void LayerBuildsOneMeshFromItsShapes()
        {
            var parent = new GameObject("Parent").transform;
            // The layer adds a child at index 0 that carries the mesh filter and renderer, with
            // the given sorting order 7.
            var layer = new Layer(parent, "Shapes", null, 7);
            var mesh = parent.GetChild(0).GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(7, parent.GetChild(0).GetComponent<MeshRenderer>().sortingOrder);
            var red = Pal.Hex(0xFF0000);
            layer.Convex(new[] { Vector2.zero, new Vector2(1f, 0f), Vector2.one, new Vector2(0f, 1f) }, red);
            // A two-point convex shape adds its 2 vertices (indices 4 and 5) but no triangles, and
            // a one-point stroke adds nothing at all.
            layer.Convex(new[] { Vector2.zero, Vector2.one }, red);
            layer.Stroke(new[] { Vector2.zero }, 1f, red);
            // An uncapped two-point stroke adds 4 vertices (6 to 9), and the sprite after it adds
            // 4 more (10 to 13).
            layer.Stroke(new[] { Vector2.zero, new Vector2(2f, 0f) }, 1f, red, false, false);
            layer.Sprite(Vector2.zero, 2f, new Rect(0.25f, 0f, 0.5f, 1f), red);
            layer.Apply();
            // The tally is quad 4, degenerate convex 2, stroke 4 and sprite 4, which is 14
            // vertices. The triangle list skips 4 and 5 and covers the other quads with two
            // triangles each.
            Assert.Equal(4 + 2 + 4 + 4, mesh.vertices.Length);
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 6, 8, 9, 6, 9, 7, 10, 11, 12, 10, 12, 13 }, mesh.triangles);
            // The stroke's first vertex sits half the width of 1 (so 0.5) to the side of its
            // start, above a line heading along +x.
            Assert.Equal(new Vector3(0f, 0.5f, 0f), mesh.vertices[6]);
            // Vertex 12 is the sprite's top-right corner, so it takes the rect's right edge (0.25
            // + 0.5 = 0.75) and its top (1).
            Assert.Equal(new Vector2(0.75f, 1f), mesh.uv[12]);
            Assert.All(mesh.colors32, c => Assert.Equal(0xFF0000, Rgb(c)));
            // Clear empties the layer, and the next Apply refills the same mesh object.
            layer.Clear();
            layer.Arc(Vector2.zero, 1f, 0.2f, 0f, 0.5f, red);
            layer.Stroke(new[] { Vector2.zero, Vector2.one }, 1f, red);
            layer.Apply();
            // The expected counts break down as follows. The arc gives 33 pairs of points (66
            // vertices) and 64 triangles. The stroke, now with its default flags, gives 4 vertices
            // and 2 triangles, plus two groups of 13 vertices and 11 triangles each.
            Assert.Equal(33 * 2 + 4 + 2 * 13, mesh.vertices.Length);
            Assert.Equal((32 * 2 + 2 + 2 * 11) * 3, mesh.triangles.Length);
        }

        [Fact]
        public void ArtHasAnIconPerKindAndSignWhereTheMapLooks()
        {
            Art.Build();
            var atlas = Art.Atlas;
            // A second Build keeps the same atlas object instead of making a new one.
            Art.Build();
            Assert.Same(atlas, Art.Atlas);
            // Icons are laid out in one row, 128 pixels each: the kinds first, then the signs, in
            // enum order.
            var icons = Enum.GetValues<Kind>().Select(Art.Icon).Concat(Enum.GetValues<Art.Sign>().Select(Art.Icon)).ToList();
            Assert.Equal(icons.Count * 128, atlas.width);
            for (int i = 0; i < icons.Count; i++)
            {
                Assert.Same(atlas, icons[i].texture);
                Assert.Equal(new Rect(i * 128, 0, 128, 128), icons[i].rect);
            }
            foreach (var kind in Enum.GetValues<Kind>())
                Assert.Equal(Art.Icon(kind).rect.x / atlas.width, Art.IconUv(kind).x, 5);
            Assert.Same(Art.Round(6), Art.Round(6));
            // Round with the same argument returns the same cached sprite, 52 pixels wide with
            // 25-pixel borders on every side.
            Assert.Equal((52, new Vector4(25, 25, 25, 25)), (Art.Round(6).texture.width, Art.Round(6).border));
        }

        /// <summary>
        /// Step moves toward 1 when on and toward 0 when off by dt / duration, clamped. For example
        /// 0.5 on with 0.25 / 0.5 reaches 1, 0.9 + 0.5 stops at 1, 0.5 off drops to 0.25, and 0.1 -
        /// 0.5 stops at 0.
        /// </summary>
        [Theory]
        [InlineData(0.5f, true, 0.5f, 0.25f, 1f)]
        [InlineData(0.9f, true, 1f, 0.5f, 1f)]
        [InlineData(0.5f, false, 1f, 0.25f, 0.25f)]
        [InlineData(0.1f, false, 1f, 0.5f, 0f)]
        public void StepMovesTowardItsEndAndStops(float from, bool on, float duration, float dt, float to) =>
            Assert.Equal(to, Motion.Step(from, on, duration, dt), 4);

        [Fact]
        public void EaseHoldsItsEndsAndOnlyRises()
        {
            // Ease holds t outside [0, 1] at its end values, never falls across 0.05 steps, and is
            // front-loaded, passing 0.8 by the halfway point.
            Assert.Equal((0f, 0f, 1f, 1f), (Motion.Ease(-1f), Motion.Ease(0f), Motion.Ease(1f), Motion.Ease(2f)));
            for (float t = 0.05f; t <= 1f; t += 0.05f) Assert.True(Motion.Ease(t) >= Motion.Ease(t - 0.05f));
            Assert.True(Motion.Ease(0.5f) > 0.8f);
        }

        [Fact]
        public void StraightSegmentIsEvenAndKeepsItsSideBothWays()
        {
            var a = At(0, 0, 0);
            var b = At(1, 4, 0);
            var there = new List<Vector2>();
            var back = new List<Vector2>();
            // The same segment is sampled in both directions with offset 0.1. Both runs land at y
            // = +0.1, so the side does not flip with direction.
            MapView.SampleSegment(new[] { a, b }, false, 0, false, 0.1f, there);
            MapView.SampleSegment(new[] { b, a }, false, 0, false, 0.1f, back);
            // Samples + 1 points are produced, spaced evenly in x from 0 to 4.
            Assert.Equal(MapView.Samples + 1, there.Count);
            for (int k = 0; k <= MapView.Samples; k++)
            {
                Assert.Equal(4f * k / MapView.Samples, there[k].x, 3);
                Assert.Equal(0.1f, there[k].y, 3);
                Assert.Equal(0.1f, back[k].y, 3);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ElbowSegmentTakesTheChosenBend(bool diagonalFirst)
        {
            var path = new List<Vector2>();
            // The elbow goes from (0, 0) to (3, 1); the end sample must reach (3, 1) within 1e-4.
            MapView.SampleSegment(new[] { At(0, 0, 0), At(1, 3, 1) }, false, 0, diagonalFirst, 0f, path);
            Assert.Equal(Vector2.zero, path[0]);
            Assert.True(Vector2.Distance(new Vector2(3f, 1f), path[MapView.Samples]) < 1e-4f);
            // A quarter of the way along: still on the first leg, flat or diagonal.
            var quarter = path[MapView.Samples / 4];
            // Diagonal-first starts along y = x and axis-first along y = 0; either way the quarter
            // point has x between 0.5 and 1.
            Assert.InRange(quarter.x, 0.5f, 1f);
            Assert.Equal(diagonalFirst ? quarter.x : 0f, quarter.y, 3);
        }

        [Theory]
        [InlineData(-5f, 0f)]
        [InlineData(22.5f, 0.5f)]
        [InlineData(90f, 1f)]
        public void CrowdingIsTheShareOfTheLimit(float overcrowd, float crowding) =>
            Assert.Equal(crowding, MapView.Crowding(new Station { Overcrowd = overcrowd }), 4);

        static (GameSim, MapView) Map(params Station[] stations)
        {
            var sim = new GameSim(Cities.All()[0], 1);
            // The first city's simulation is kept for its lines, but its stations are replaced so
            // hits can only find the given ones.
            sim.Stations.Clear();
            sim.Stations.AddRange(stations);
            return (sim, new MapView(new GameObject("Map").transform, sim.City));
        }

        [Theory]
        [InlineData(0.3f, 0f, 0)]
        [InlineData(0.6f, 0f, 1)]
        [InlineData(0.5f, 0f, -1)]
        public void HitStationTakesTheNearestInside(float x, float y, int expected)
        {
            // With stations at (0, 0) and (1, 0), a point 0.3 or 0.4 from a station hits it, while
            // the midpoint 0.5 from both hits neither.
            var (sim, view) = Map(At(0, 0, 0), At(1, 1, 0));
            Assert.Equal(expected, view.HitStation(sim, new Vector2(x, y))?.Id ?? -1);
        }

        [Theory]
        [InlineData(-0.09f, 0)]
        [InlineData(0.09f, 1)]
        [InlineData(0.35f, -1)]
        public void HitSegmentFindsTheLineDrawnThere(float y, int expected)
        {
            var (sim, view) = Map(At(0, 0, 0), At(1, 3, 0), At(2, 3, 3));
            foreach (var line in sim.Lines.Take(2))
            {
                line.Stops.AddRange(sim.Stations.Take(line.Id + 2));
                line.Bends = new bool[line.Id + 1];
            }
            view.Draw(sim, null, null, 0f);
            Assert.Equal(expected >= 0, view.HitSegment(sim, new Vector2(1.5f, y), out var hit, out int seg));
            Assert.Equal((expected, expected >= 0 ? 0 : -1), (hit?.Id ?? -1, seg));
            Assert.True(view.HitSegment(sim, new Vector2(3.1f, 2f), out hit, out seg));
            Assert.Equal((1, 1), (hit.Id, seg));
        }

        [Fact]
        public void QueueRectGrowsByRowsAndMakesWayForAnArrow()
        {
            var stop = At(0, 0, 0);
            var (_, view) = Map(stop);
            // A station with no one waiting has no queue rect.
            Assert.Equal(Rect.zero, view.QueueRect(stop));
            for (int n = 0; n < 7; n++) stop.Waiting.Add(new Passenger());
            var rect = view.QueueRect(stop);
            // Seven waiting passengers give a rect starting 0.34 right of the station, 1.415 wide
            // and 0.49 high.
            Assert.Equal(new[] { 0.34f, -0.25f, 1.415f, 0.49f }, new[] { rect.x, rect.y, rect.width, rect.height }.Select(v => MathF.Round(v, 4)));
            view.Handles.Add(new Handle { Tip = new Vector2(0.5f, 0f) });
            // A handle whose tip is at (0.5, 0) pushes the queue further right, to x = 0.76.
            Assert.Equal(0.76f, view.QueueRect(stop).x, 4);
        }
    }
}
