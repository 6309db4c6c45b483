/*
 * Builds the in-game desk directly, with saving off, English text and an endless round on the
 * first city. It then presses the end-game control through the desk's own pointer and checks that
 * the round ends. Once a frame marks the over-screen ready, it checks that the calm ending's text
 * is shown.
 */
using System.Collections.Generic;
using Calritia.Game;
using Calritia.Sim;
using UnityEngine;
using Xunit;

namespace Calritia.Tests
{
    /// <summary>The desk as GameRoot makes it, for what no proof run presses.</summary>
    [Collection("game state")]
    public class DeskTests
    {
        [Fact]
        public void CalmRoundEndsOnRequestAndSaysSo()
        {
            Prefs.Saving = false;
            L.Lang = 1;
            Art.Build();
            var city = Cities.All()[0];
            var map = new GameObject("Map");
            var cam = new GameObject("Camera").AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 6f;
            var sim = new GameSim(city, 1) { Endless = true };
            var hud = new Hud(city) { Pinned = new HashSet<Station>(), Map = new MapView(map.transform, city) };
            // Climbing from the help rect to its topmost ancestor gives the desk's root, so Find
            // can search every label the desk shows.
            Transform desk = hud.HelpRect;
            while (desk.parent != null) desk = desk.parent;

            var frame = new HudFrame();
            hud.Refresh(sim, cam, in frame, 0.02f);
            Assert.True(hud.ClickAt(ShellTests.Find(desk, L.EndGame)));
            Assert.True(sim.GameOver);
            // The first Refresh ran with OverReady unset; only this second pass with it set is
            // expected to show the over-screen.
            frame.OverReady = true;
            hud.Refresh(sim, cam, in frame, 0.02f);
            Assert.True(hud.OverShown);
            Assert.NotNull(ShellTests.Find(desk, L.CalmOver));

            hud.Dispose();
            Object.Destroy(map);
            Object.Destroy(cam.gameObject);
            Player.Frame();
        }
    }
}
