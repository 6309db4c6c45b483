/*
 * Builds the title shell over a hidden desk, with English text and saving off, and presses its
 * sheets through hud.ClickAt. Each game callback records its name in called, so a test can check
 * that exactly the expected calls happened. Rename requests are captured in renamed and answer,
 * which lets a test play the service's reply. Find walks a transform tree depth-first for a Text
 * with the exact string and returns that label's parent as the control to press.
 */
using System.Collections.Generic;
using Calritia.Game;
using Calritia.Sim;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Calritia.Tests
{
    /// <summary>The title's sheets as GameRoot makes them, pressed through the desk's pointer.</summary>
    [Collection("game state")]
    public class ShellTests : System.IDisposable
    {
        readonly List<string> called = new List<string>();
        readonly Hud hud;
        readonly Shell shell;
        string renamed;
        System.Action<string> answer;

        public ShellTests()
        {
            Prefs.Saving = false;
            L.Lang = 1;
            Art.Build();
            var cities = Cities.All();
            hud = new Hud(cities[0]);
            // The desk is hidden, yet the tests still route their presses through its ClickAt.
            hud.SetVisible(false);
            shell = new Shell(cities, 0, Mode.Classic, new Scores(null, null)) {
                OnRename = (name, done) => { renamed = name; answer = done; },
                OnVolume = () => called.Add("volume"),
                OnFullscreen = on => called.Add("fullscreen " + on),
                OnRestart = () => called.Add("restart"),
                OnHelp = () => called.Add("help"),
                OnTitle = () => called.Add("title"),
                OnQuit = () => called.Add("quit"),
            };
        }

        public void Dispose()
        {
            hud.Dispose();
            shell.Dispose();
            Player.Frame();
        }

        internal static RectTransform Find(Transform under, string text)
        {
            var label = under.GetComponent<Text>();
            // Returns the label's parent, cast to RectTransform, because that is the pressable
            // control.
            if (label != null && label.text == text) return (RectTransform)under.parent;
            for (int i = 0; i < under.childCount; i++) {
                var found = Find(under.GetChild(i), text);
                if (found != null) return found;
            }
            return null;
        }

        [Theory]
        [InlineData(2, 3)]
        [InlineData(3, 10)]
        public void VolumeIsKeptAndApplied(int row, int option)
        {
            // Row 2 sets Music and row 3 sets Sounds; the option index becomes the stored value,
            // so row 3 option 10 gives Sounds 10, with one volume call.
            shell.ShowSettings(true, false);
            Assert.True(hud.ClickAt(shell.SegmentRect(row, option)));
            Assert.Equal(option, row == 2 ? Prefs.Music : Prefs.Sounds);
            Assert.Equal(new[] { "volume" }, called);
        }

        [Fact]
        public void FullScreenIsSwitchedBothWays()
        {
            shell.ShowSettings(true, false);
            // On row 4, option 1 switches full screen on and option 0 switches it off, in that
            // order.
            hud.ClickAt(shell.SegmentRect(4, 1));
            hud.ClickAt(shell.SegmentRect(4, 0));
            Assert.Equal(new[] { "fullscreen True", "fullscreen False" }, called);
        }

        [Theory]
        [InlineData("Restart", "restart")]
        [InlineData("How to play", "help")]
        [InlineData("Cities", "title")]
        [InlineData("Quit", "quit")]
        public void PauseButtonCallsTheGame(string label, string call)
        {
            shell.ShowPause(true);
            // The pause buttons sit under the resume button's parent and are found by their
            // English labels.
            Assert.True(hud.ClickAt(Find(shell.ResumeRect.parent, label)));
            Assert.Equal(new[] { call }, called);
        }

        [Fact]
        public void SettingsFromPauseGoBackToPause()
        {
            shell.ShowPause(true);
            // Settings opened from pause remember it, so Done returns to the pause sheet instead
            // of closing.
            hud.ClickAt(Find(shell.ResumeRect.parent, L.Settings));
            Assert.True(shell.SettingsOpen && shell.SettingsFromPause);
            hud.ClickAt(shell.SettingsDoneRect);
            Assert.True(!shell.SettingsOpen && shell.PauseOpen);
        }

        [Fact]
        public void NameIsRefusedInWordsThenKept()
        {
            shell.ShowNaming(true);
            shell.NameField.text = "ab";
            hud.ClickAt(shell.NameSaveRect);
            Assert.Equal("ab", renamed);
            // A reason keeps the naming sheet open and shows that reason's message; null closes
            // it.
            answer("short");
            Assert.True(shell.NameOpen);
            Assert.NotNull(Find(shell.NameSaveRect.parent, L.NameProblem("short")));
            answer(null);
            Assert.False(shell.NameOpen);
        }
    }
}
