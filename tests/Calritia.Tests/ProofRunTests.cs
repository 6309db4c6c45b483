/*
 * Launches the example game as a separate dotnet process with proof switches and checks the lines
 * it prints. Each Run subclass fixes a time-out in seconds and a switch list. xUnit builds each
 * one once as a class fixture, so the whole run is over before that class's tests read its lines,
 * and Dispose removes the temporary folder. Ended checks that the run closed by itself, while Step
 * and AllOk check lines of the form "WORD name ... ok=True". Every test class joins the "proof
 * runs" collection, so only one run goes at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calritia.Sim;
using Xunit;

namespace Calritia.Tests
{
    /// <summary>The example started once with the given switches (DIR: a fresh folder) and waited
    /// for; a run still going at the time-out is stopped and counts as not ended.</summary>
    public abstract class Run : IDisposable
    {
        /// <summary>
        /// Filled from the output and error handlers, which can fire on other threads, hence the
        /// lock in Keep.
        /// </summary>
        readonly List<string> lines = new List<string>();
        /// <summary>
        /// A unique folder name under the temp path; it exists only if the game makes it, which is
        /// why Dispose checks first.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "calritia-" + Guid.NewGuid().ToString("N"));
        readonly bool ended;
        /// <summary>
        /// Stays -1 when the run was killed at the time-out, so Ended's exit-code check also fails
        /// then.
        /// </summary>
        readonly int code = -1;

        protected Run(int seconds, params string[] switches)
        {
            // Both streams must be redirected for BeginOutputReadLine and BeginErrorReadLine to
            // work.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            // The "DIR" placeholder is replaced by this run's own folder path.
            foreach (var s in switches) start.ArgumentList.Add(s == "DIR" ? dir : s);
            using var game = Process.Start(start);
            game.OutputDataReceived += (_, e) => Keep(e.Data);
            game.ErrorDataReceived += (_, e) => Keep(e.Data);
            game.BeginOutputReadLine();
            game.BeginErrorReadLine();
            // WaitForExit takes milliseconds, so seconds is scaled by 1000.
            ended = game.WaitForExit(seconds * 1000);
            // Kill(true) also ends any child processes of the game.
            if (!ended) game.Kill(true);
            // The parameterless wait also lets the redirected output drain, so the last lines
            // reach Keep before the tests read them.
            game.WaitForExit();
            if (ended) code = game.ExitCode;
        }

        void Keep(string line)
        {
            // A null line marks the end of a stream and is not kept.
            if (line != null) lock (lines) lines.Add(line);
        }

        public void Dispose()
        {
            // Deletes recursively, including any files the run wrote there.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        /// <summary>Ended by itself, exit code 0, no exception printed, and the closing line.</summary>
        public void Ended(string last)
        {
            // On failure the message carries the last 20 lines printed.
            Assert.True(ended, "the run did not end by itself:\n" + string.Join("\n", lines.TakeLast(20)));
            Assert.Equal(0, code);
            Assert.DoesNotContain(lines, l => l.Contains("Exception"));
            Assert.Contains(lines, l => l.StartsWith(last));
        }

        /// <summary>The step's lines ("WORD name", the name cut at '='): at least one, all ok=True.</summary>
        public void Step(string word, string name)
        {
            // A line matches when its first word is the given word and its second word, cut at
            // '=', equals name. For example, "UITEST speed-1=2 ok=True" matches name speed-1.
            var mine = lines.Where(l => l.StartsWith(word + " ") && l.Split(' ')[1].Split('=')[0] == name).ToList();
            Assert.NotEmpty(mine);
            Assert.All(mine, l => Assert.EndsWith(" ok=True", l));
        }

        /// <summary>Every result these words print is ok=True.</summary>
        public void AllOk(params string[] words) =>
            Assert.All(lines.Where(l => words.Contains(l.Split(' ')[0]) && l.Contains(" ok=")), l => Assert.EndsWith(" ok=True", l));
    }

    /// <summary>
    /// The specimen run has 60 seconds and writes shots into the fresh folder.
    /// </summary>
    public sealed class SpecimenRun : Run { public SpecimenRun() : base(60, "-calritiaSpecimen", "-calritiaShots", "DIR") { } }
    public sealed class UiRun : Run { public UiRun() : base(480, "-calritiaUiTest", "-calritiaSpeed", "8", "-calritiaSeed", "1") { } }
    public sealed class DragRun : Run { public DragRun() : base(180, "-calritiaDragTest", "-calritiaSeed", "1") { } }
    public sealed class ShellRun : Run { public ShellRun() : base(420, "-calritiaShell", "-calritiaSpeed", "20") { } }
    public sealed class OpenShellRun : Run { public OpenShellRun() : base(420, "-calritiaShell", "-calritiaSpeed", "20", "-calritiaUnlockAll") { } }
    public sealed class AutoRun : Run { public AutoRun() : base(300, "-calritiaAuto", "-calritiaShots", "DIR", "-calritiaSpeed", "20", "-calritiaSeed", "1") { } }

    /// <summary>The runs are paced by the clock, so they go one at a time.</summary>
    [CollectionDefinition("proof runs")]
    public class ProofRuns { }

    [Collection("proof runs")]
    public class StartTests : IClassFixture<SpecimenRun>
    {
        readonly Run run;
        /// <summary>
        /// xUnit passes in the one shared SpecimenRun built for this class.
        /// </summary>
        public StartTests(SpecimenRun run) => this.run = run;

        [Fact]
        public void SpecimenEndsByItself() => run.Ended("Calritia start");
    }

    [Collection("proof runs")]
    public class DeskUiTests : IClassFixture<UiRun>
    {
        readonly Run run;
        public DeskUiTests(UiRun run) => this.run = run;

        [Fact]
        public void EndsDoneWithEveryLineOk()
        {
            // Ended checks the closing line first, so a killed or failed run is reported before
            // any single step.
            run.Ended("UITEST done");
            run.AllOk("UITEST");
        }

        [Theory]
        [InlineData("speed-count")]
        [InlineData("speed-pause")]
        [InlineData("speed-resume")]
        [InlineData("speed-2")]
        [InlineData("speed-1")]
        [InlineData("chip")]
        [InlineData("pill")]
        [InlineData("dock-unlock")]
        [InlineData("dock-hides")]
        [InlineData("dock-relock")]
        [InlineData("menu-remove-stop")]
        [InlineData("week")]
        [InlineData("restart")]
        [InlineData("help-open")]
        [InlineData("help-theme")]
        [InlineData("help-theme-back")]
        [InlineData("help-close")]
        public void Control(string name) => run.Step("UITEST", name);
    }

    [Collection("proof runs")]
    public class DeskDragTests : IClassFixture<DragRun>
    {
        readonly Run run;
        public DeskDragTests(DragRun run) => this.run = run;

        [Fact]
        public void EndsDoneWithEveryLineOk()
        {
            // The closing line itself must report ok=True here.
            run.Ended("DRAGTEST done ok=True");
            run.AllOk("DRAGTEST", "DROPTEST", "PINTEST");
        }

        [Theory]
        [InlineData("DRAGTEST", "draw")]
        [InlineData("DRAGTEST", "stops")]
        [InlineData("DRAGTEST", "second")]
        [InlineData("PINTEST", "pinned")]
        [InlineData("DROPTEST", "trams")]
        [InlineData("DROPTEST", "carriage")]
        [InlineData("DROPTEST", "move")]
        [InlineData("DROPTEST", "dock")]
        [InlineData("DROPTEST", "empty")]
        [InlineData("DROPTEST", "home")]
        [InlineData("DROPTEST", "click-slow")]
        [InlineData("DROPTEST", "click-quick")]
        [InlineData("DROPTEST", "stop-wins")]
        [InlineData("DRAGTEST", "coach-draw")]
        [InlineData("DRAGTEST", "coach-extend")]
        [InlineData("DRAGTEST", "coach-tram")]
        [InlineData("DRAGTEST", "coach-end")]
        [InlineData("DRAGTEST", "warn")]
        [InlineData("DRAGTEST", "urgent")]
        [InlineData("DRAGTEST", "warn-paused")]
        [InlineData("DRAGTEST", "warn-flicker")]
        [InlineData("DRAGTEST", "undo")]
        public void Beat(string word, string name) => run.Step(word, name);
    }

    /// <summary>The title walked through, with the cities locked as on a first start or all open.</summary>
    public abstract class TitleTests
    {
        readonly Run run;
        protected TitleTests(Run run) => this.run = run;

        [Fact]
        public void EndsDoneWithEveryLineOk()
        {
            run.Ended("SHELLTEST done ok=True");
            run.AllOk("SHELLTEST");
        }

        [Fact]
        public void EveryCityRowPicksItsCity()
        {
            // Every city but the first is checked; the first has its own city-first step below.
            foreach (var city in Cities.All().Skip(1)) run.Step("SHELLTEST", "city-" + city.Id);
        }

        [Theory]
        [InlineData("welcome")]
        [InlineData("title")]
        [InlineData("locked-play")]
        [InlineData("city-first")]
        [InlineData("mode-calm")]
        [InlineData("mode-classic")]
        [InlineData("play")]
        [InlineData("settings")]
        [InlineData("english")]
        [InlineData("uzbek")]
        [InlineData("night")]
        [InlineData("plaster")]
        [InlineData("settings-done")]
        [InlineData("support-open")]
        [InlineData("support-link")]
        [InlineData("support-close")]
        [InlineData("pause")]
        [InlineData("pause-holds")]
        [InlineData("resume")]
        [InlineData("over")]
        [InlineData("to-cities")]
        [InlineData("second-open")]
        [InlineData("board")]
        public void Step(string name) => run.Step("SHELLTEST", name);
    }

    [Collection("proof runs")]
    public class TitleLockedTests : TitleTests, IClassFixture<ShellRun>
    {
        /// <summary>
        /// Runs the title with cities locked, as on a first start.
        /// </summary>
        public TitleLockedTests(ShellRun run) : base(run) { }
    }

    [Collection("proof runs")]
    public class TitleUnlockedTests : TitleTests, IClassFixture<OpenShellRun>
    {
        /// <summary>
        /// Same steps with -calritiaUnlockAll, so every city is open.
        /// </summary>
        public TitleUnlockedTests(OpenShellRun run) : base(run) { }
    }

    [Collection("proof runs")]
    public class NameTests : IClassFixture<AutoRun>
    {
        readonly Run run;
        public NameTests(AutoRun run) => this.run = run;

        [Fact]
        public void ShownNamesNeverClash()
        {
            // Checks the run ended with a NAMETEST line, then that every NAMETEST result is ok.
            run.Ended("NAMETEST");
            run.AllOk("NAMETEST");
        }
    }
}
