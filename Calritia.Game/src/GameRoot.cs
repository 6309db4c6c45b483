/*
 * Runs the whole game from one Unity component that creates itself after the first scene loads.
 * Awake reads the -calritia* command-line switches, then builds the camera, map view, sound,
 * music, scores, desk (Hud) and screens (Shell), and starts a first game. Each frame, Update
 * either ticks the title or advances the GameSim in fixed 0.05 s steps and turns pointer input
 * into line drawing, tool use and tram lifting. It also runs the crowding alarm and glides the
 * camera over the city. Proof runs swap the player's pointer for scripted beats (ScriptPointer), a
 * menu walk (ShellTour), a screen-by-screen pass (UiTest), a bot (AutoPlay) or a stop specimen,
 * log "ok=" lines and quit. Drawing state (mode, draft, editLine), tool state (tool, lifted) and
 * the hud, shell and view rebuilt by Rebuild are shared by all of these paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calritia.Sim;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Calritia.Game
{
    /// <summary>Everything that happens to the whole game rather than to one of its parts:
    /// the mode of play, starting and ending a run, and whatever is being dragged.
    /// Finding out <i>which</i> thing is being dragged belongs to the MapView.</summary>
    public sealed class GameRoot : MonoBehaviour
    {
        // --- proof instruments for the -calritia* switches below; nothing here is part of
        // the game and none of it runs in a normal one.

        int tourStep;
        /// <summary>
        /// Sim time noted when the walk opens the pause sheet; the "pause-holds" step passes only
        /// if the clock still reads exactly this.
        /// </summary>
        float tourFrozen;
        /// <summary>
        /// True on frames where the walk is at its bot-played game; Update lets -calritiaSpeed
        /// apply to the shell walk only then.
        /// </summary>
        bool tourPlaying;
        /// <summary>
        /// Filled by the proof runs' replacement for Shell.OpenLink, which records the address
        /// instead of opening it; the support-link step compares it.
        /// </summary>
        string linkOpened;
        /// <summary>
        /// Set by -calritiaSpecimen; Update then hands every frame to Specimen and skips play.
        /// </summary>
        bool specimen;
        /// <summary>
        /// Set by -calritiaNoLead; Update then passes a lead of 0 to the view instead of the
        /// unspent sim clock.
        /// </summary>
        bool noLead;
        /// <summary>
        /// MotionProbe counters: frames in which the followed tram was mid-segment, and how many of
        /// those left it at the same screen spot.
        /// </summary>
        int movingFrames, stillFrames;
        /// <summary>
        /// The tram MotionProbe followed last frame; null means the next frame only sets a baseline
        /// and counts nothing.
        /// </summary>
        Tram probed;
        Vector2 probedAt;
        /// <summary>
        /// Longest unscaled frame seen in the first 6 seconds; set to -1 once logged, so the report
        /// is written once.
        /// </summary>
        float worstFrame;

        /// <summary>
        /// Unscaled time at which the current walk step began its present wait; -1 means the step
        /// has not been reached yet.
        /// </summary>
        float tourAt = -1f;

        /// <summary>Walks the main menu with the machine's own pointer, once. Each step
        /// waits for its screen to have settled before it is judged.</summary>
        void ShellTour()
        {
            // ShellTour runs every frame and replays the whole list; each Tour call takes the next
            // index, and only the one equal to tourStep acts, so the order of calls here is the
            // order of the walk.
            int step = 0;
            // The Play button is interactable only for a city that can be played, so the walk
            // reads it as the unlock state.
            bool PlayLive() => shell.PlayRect.GetComponent<Button>().interactable;

            // The first step waits 2.6 s for the welcome card to settle over the title before it
            // is pictured and judged.
            Tour(step++, 2.6f, "welcome", null,
                cond: () => onTitle && shell.WelcomeOpen && !shell.TitleOpen, shot: "s00-welcome");
            // A click on the welcome card must leave the title standing; Tour waits at least 0.45
            // s after the click before judging.
            Tour(step++, 0.1f, "title", act: () => hud.ClickAt(shell.WelcomeRect),
                cond: () => onTitle && shell.TitleOpen);
            Tour(step++, 0.9f, "title-settled", null,
                cond: () => !shell.WelcomeOpen, shot: "s01-title");

            // a run with a server lets the machine in and takes a name from it; one
            // without waits until the name could not be had
            bool online = scoresArg != null && !scoresDown;
            // When the service is expected down, this passes only once no join happened and the
            // board stays hidden; otherwise it passes at once and takes no picture.
            Tour(step++, 3f, "service-down", null,
                cond: () => !scoresDown || (!scores.Joined && !shell.BoardVisible), shot: scoresDown ? "s01b-service-down" : null);
            // A run with a reachable server waits for the join to hand back a non-empty name;
            // every other run passes straight through.
            Tour(step++, 0.5f, "joined", null, cond: () => !online || (scores.Joined && scores.Name.Length > 0));

            // Starts at 1 to skip the first city; each other city is clicked in turn and must show
            // while Play stays disabled, unless every city is unlocked.
            for (int i = 1; i < cities.Length; i++) {
                // Each lambda captures its own copy, so every step keeps its own city rather than
                // the final loop value.
                int index = i;
                Tour(step++, 0.1f, "city-" + cities[index].Id,
                    act: () => hud.ClickAt(shell.RowRect(index)),
                    cond: () => cityIndex == index && sim.City.Id == cities[index].Id
                                && (Shell.UnlockAll || (!Shell.Unlocked(cities, index) && !PlayLive())),
                    shot: "s02-city-" + cities[index].Id);
            }
            // Pressing Play on a locked city must leave the title open; with everything unlocked
            // the press really starts a game.
            Tour(step++, 0.1f, "locked-play", act: () => hud.ClickAt(shell.PlayRect), cond: () => Shell.UnlockAll || (onTitle && shell.TitleOpen));

            // With everything unlocked, the Play press above left the title, so the title is
            // reopened here, on the frames where the next step is the current one.
            if (step == tourStep && Shell.UnlockAll && !onTitle) OpenTitle();
            // The first city must be selected and playable again before the settings are walked.
            Tour(step++, 0.1f, "city-first", act: () => hud.ClickAt(shell.RowRect(0)),
                cond: () => cityIndex == 0 && PlayLive());

            Tour(step++, 0.1f, "settings", act: () => hud.ClickAt(shell.TitleSettingsRect),
                cond: () => shell.SettingsOpen, shot: "s03-settings");
            // Segment (0, 1) is the language row's second option; the step passes once L.Lang is 1
            // with settings still open.
            Tour(step++, 0.1f, "english", act: () => hud.ClickAt(shell.SegmentRect(0, 1)),
                cond: () => L.Lang == 1 && shell.SettingsOpen, shot: "s04-settings-en");
            // Segment (1, 1) is the theme row's second option, which must switch the palette to
            // night.
            Tour(step++, 0.1f, "night", act: () => hud.ClickAt(shell.SegmentRect(1, 1)),
                cond: () => Pal.IsNight && shell.SettingsOpen, shot: "s05-settings-night");
            // The done button must close settings back onto the title, now showing English at
            // night.
            Tour(step++, 0.1f, "settings-done", act: () => hud.ClickAt(shell.SettingsDoneRect),
                cond: () => !shell.SettingsOpen && shell.TitleOpen, shot: "s06-title-en-night");

            Tour(step++, 0.1f, "support-open-en", act: () => hud.ClickAt(shell.SupportPillRect),
                cond: () => shell.SupportOpen && shell.SheetOpen, shot: "s06a-support-en-night");
            // The support sheet is shut through the shell directly rather than through a click.
            Tour(step++, 0.1f, "support-shut", act: () => shell.ShowSupport(false),
                cond: () => !shell.SupportOpen && shell.TitleOpen);

            Tour(step++, 0.1f, "look-back", act: () => hud.ClickAt(shell.TitleSettingsRect),
                cond: () => shell.SettingsOpen);

            // Segment (1, 0) puts the theme back to day, and segment (0, 0) on the next step puts
            // the language back to 0.
            Tour(step++, 0.1f, "plaster", act: () => hud.ClickAt(shell.SegmentRect(1, 0)),
                cond: () => !Pal.IsNight);
            Tour(step++, 0.1f, "uzbek", act: () => hud.ClickAt(shell.SegmentRect(0, 0)),
                cond: () => L.Lang == 0);
            Tour(step++, 0.1f, "settings-close", act: () => hud.ClickAt(shell.SettingsDoneRect),
                cond: () => !shell.SettingsOpen);

            Tour(step++, 0.1f, "support-open", act: () => hud.ClickAt(shell.SupportPillRect),
                cond: () => shell.SupportOpen, shot: "s06b-support");
            // The recorded link is cleared first, so a value left from earlier cannot let this
            // step pass.
            Tour(step++, 0.1f, "support-link", act: () => { linkOpened = null; hud.ClickAt(shell.SupportLinkRect); },
                cond: () => linkOpened == "https://support.example/d" && shell.SupportOpen);
            Tour(step++, 0.1f, "support-close", act: () => hud.ClickAt(shell.SupportCloseRect),
                cond: () => !shell.SupportOpen && shell.TitleOpen);

            // Mode buttons: index 1 must pick Calm and index 0 Classic.
            Tour(step++, 0.1f, "mode-calm", act: () => hud.ClickAt(shell.ModeRect(1)),
                cond: () => gameMode == Mode.Calm, shot: "s07-title-calm");
            Tour(step++, 0.1f, "mode-classic", act: () => hud.ClickAt(shell.ModeRect(0)),
                cond: () => gameMode == Mode.Classic);
            // Play must leave the title with a fresh simulation, shown by a clock still under 5 s.
            Tour(step++, 0.1f, "play", act: () => hud.ClickAt(shell.PlayRect),
                cond: () => !onTitle && !shell.TitleOpen && sim.Time < 5f, shot: "s08-play");
            // pause freezes the simulation, and checking the clock is how that is known
            Tour(step++, 0.3f, "pause", act: () => { shell.ShowPause(true); tourFrozen = sim.Time; },
                cond: () => shell.PauseOpen, shot: "s09-pause");
            // Waits 0.3 s more; an unchanged sim clock proves the pause sheet freezes the
            // simulation.
            Tour(step++, 0.3f, "pause-holds", null, cond: () => shell.PauseOpen && sim.Time == tourFrozen);
            Tour(step++, 0.1f, "resume", act: () => hud.ClickAt(shell.ResumeRect),
                cond: () => !shell.PauseOpen);

            // This index is the bot's game: no Tour call fills it, the bot acts each frame, and
            // the walk moves on only when the game ends.
            tourPlaying = tourStep == step;
            if (tourPlaying) {
                Bot.Act(sim);
                if (sim.GameOver) tourStep++;
                return;
            }
            // Counts the bot's index on frames where it is not current, so the indices of later
            // steps stay fixed.
            step++;

            // Read every frame, so after the game-over report it tells whether the first city's
            // best now reaches the unlock score.
            bool earned = Prefs.Top(cities[0].Id) >= Cities.UnlockAt;
            // After the game the over screen must claim a new best, and must name the second city
            // as unlocked exactly when the score earned it.
            Tour(step++, 2f, "over", null, cond: () => sim.GameOver && hud.OverShown && hud.OverNewBest
                && (Shell.UnlockAll || earned == (hud.OverUnlocked == cities[1].Name)), shot: "s10-over");
            // Wait 0 and no action: this step only logs whether the unlock was earned.
            Tour(step++, 0f, "unlock-earned", null,
                cond: () => earned);
            // Online, the score must come back with a rank and a placement line; offline there
            // must be no placement line at all.
            Tour(step++, LostLook, "placed", null,
                cond: () => online ? scores.Last != null && scores.Last.rank >= 1 && hud.OverPlace != null
                                   : hud.OverPlace == null, shot: "s10b-over-placed");

            // Back on the title, the saved Classic best for the first city must equal the score
            // just made, and the second city's lock must match what was earned.
            Tour(step++, 0.1f, "to-cities", act: () => hud.ClickAt(hud.CitiesRect),
                cond: () => onTitle && shell.TitleOpen
                    && Prefs.Best(cities[0].Id, Mode.Classic) == sim.Delivered && sim.Delivered > 0
                    && Shell.Unlocked(cities, 1) == (earned || Shell.UnlockAll), shot: "s11-title-after");
            // The second city's Play button must be live exactly when it was unlocked.
            Tour(step++, 0.1f, "second-open", act: () => hud.ClickAt(shell.RowRect(1)),
                cond: () => cityIndex == 1 && PlayLive() == (earned || Shell.UnlockAll), shot: "s12-second-city");
            Tour(step++, 0.1f, "city-back", act: () => hud.ClickAt(shell.RowRect(0)),
                cond: () => cityIndex == 0);

            // the board without a service is an empty line, so a run with none does not
            // pretend it had one
            Tour(step++, 2.5f, "board", null, cond: () => online ? shell.BoardShown >= 1 : !scoresDown || !shell.BoardVisible, shot: "s13-board");

            // the name: open, take the refusal once, and then keep
            if (online) {
                Tour(step++, 0.1f, "name-open", act: () => hud.ClickAt(shell.NamePillRect),
                    cond: () => shell.NameOpen, shot: "s14-name");
                // A two-letter name is typed and saved; the sheet must stay open.
                Tour(step++, 0.1f, "name-rude", act: () => { shell.NameField.text = "ab"; hud.ClickAt(shell.NameSaveRect); },
                    cond: () => shell.NameOpen);
                // Judged 1.2 s later: the name must not have become the short one.
                Tour(step++, 1.2f, "name-refused", null, cond: () => shell.NameOpen && scores.Name != "ab", shot: "s15-name-refused");
                Tour(step++, 0.1f, "name-save", act: () => { shell.NameField.text = "Sinov Öyinçi"; hud.ClickAt(shell.NameSaveRect); },
                    cond: () => true);
                // The naming sheet must have closed and the scores service must now report the
                // typed name.
                Tour(step++, LostLook, "name-taken", null, cond: () => !shell.NameOpen && scores.Name == "Sinov Öyinçi");
                Tour(step++, 3f, "board-renamed", null, cond: () => shell.BoardShown >= 1, shot: "s16-board-renamed");
            }

            // One index past the last step: logs the finish, bumps tourStep so it happens once,
            // and quits.
            if (tourStep == step) {
                Debug.Log("SHELLTEST done ok=True");
                tourStep++;
                Application.Quit();
            }
        }

        /// <summary>One screen of the walk over: nothing while the game is at some
        /// other part of it, then its action, then for the screen to have finished
        /// sliding in before its picture - and only then the report and on.</summary>
        void Tour(int index, float wait, string name, Action act, Func<bool> cond, string shot = null)
        {
            // Steps other than the current one do nothing, which is how ShellTour can call every
            // step every frame.
            if (tourStep != index) return;
            float now = Time.unscaledTime;
            // The first frame at this step starts the clock for its opening wait.
            if (tourAt < 0) tourAt = now;
            if (now - tourAt < wait) return;
            // uiDone doubles as the record of which steps have already acted, so each action runs
            // once; step names must differ from one another.
            if (!uiDone.Contains(name)) {
                if (act != null) act();
                uiDone.Add(name);
                // Restarting the clock makes the judgement wait again, at least max(wait, 0.45) s
                // after the action.
                tourAt = now;
                return;
            }
            // Gives a sliding screen 0.45 s to come to rest before it is pictured or judged.
            if (now - tourAt < 0.45f) return;
            // HashSet.Add is false for a name already taken, so each picture is captured once;
            // with no shot folder a step goes straight to its report.
            if (shot != null && shotDir != null && shotsTaken.Add(shot)) {
                ScreenCapture.CaptureScreenshot(Path.Combine(shotDir, shot + ".png"));
                // Backdating by 0.25 s lets the capture finish before the report: with a wait of
                // 0.1 the report comes 0.2 s after the picture.
                tourAt = now - 0.25f;
                return;
            }
            // A step without a condition always logs ok=True.
            Debug.Log("SHELLTEST " + name + " ok=" + (cond == null || cond()));
            tourStep++;
            // Resets the clock, so the next step's opening wait starts on the first frame it is
            // reached.
            tourAt = -1f;
        }

        float specimenAt = -1f;

        /// <summary>-calritiaSpecimen (proof only): paints every kind of stop at once, in both
        /// themes, so each can be looked at side by side.</summary>
        void Specimen()
        {
            // First frame only: the map is cleared and rebuilt as a fixed grid of stops.
            if (specimenAt < 0) {
                specimenAt = Time.unscaledTime;
                // Removes every station and every line's stops, so only the specimen stops are
                // drawn.
                sim.Stations.Clear();
                foreach (var line in sim.Lines) line.Stops.Clear();
                // Six kinds by four rows gives 24 stops, kind k at x = k·2.2 and row r at y =
                // −r·1.6.
                for (int k = 0; k < 6; k++)
                    for (int row = 0; row < 4; row++) {
                        var def = new StationDef(((Kind)k).ToString(), k * 2.2f, -row * 1.6f, (Kind)k, 0d, 0d);
                        // Rows 1 and 3 are hubs, so each kind appears both plain and as a hub.
                        var s = new Station { Id = sim.Stations.Count, Def = def, Pos = def.Pos,
                            Kind = (Kind)k, Hub = row % 2 == 1, Age = 10f };
                        // Rows 2 and 3 get a queue: 4 riders on a plain stop, 9 on a hub, their
                        // destinations cycling through the kinds from the next one on.
                        if (row >= 2) for (int n = 0; n < (s.Hub ? 9 : 4); n++)
                            s.Waiting.Add(new Passenger { Dest = (Kind)((k + n + 1) % 6) });
                        sim.Stations.Add(s);
                        // Every specimen stop is also put in the pinned set.
                        pinned.Add(s);
                    }
                // Snaps the camera to the new stops, since off the title FrameCamera frames
                // sim.Stations.
                FrameCamera(true);
            }
            float t = Time.unscaledTime - specimenAt;
            // Drawn with nothing selected, no draft and a zero frame time.
            view.Draw(sim, null, null, 0, null, null, false, null);
            // Shot dedupes by name, so these calls repeat each frame harmlessly: picture at 1 s,
            // switch to night at 1.5 s if still day, night picture at 2.5 s, quit at 3 s.
            if (t > 1.0f) Shot("specimen-" + (Pal.IsNight ? "dark" : "light"));
            if (t > 1.5f && !Pal.IsNight) ToggleTheme(false);
            if (t > 2.5f) Shot("specimen-dark");
            if (t > 3.0f) Application.Quit();
        }

        /// <summary>Counts frames in which a tram under way did not move on screen.</summary>
        void MotionProbe(float simDt)
        {
            Tram tram = null;
            // Follows the first tram of the first active line that has one.
            foreach (var line in sim.Lines)
                if (line.Active && line.Trams.Count > 0) { tram = line.Trams[0]; break; }
            // No counting while paused, above 1× proof speed, after the loss or while a choice is
            // pending; dropping probed makes the next counted frame take a fresh baseline.
            if (tram == null || simDt <= 0 || autoSpeed > 1f || sim.GameOver || sim.Pending != null) {
                probed = null;
                return;
            }
            // The tram's position as the view draws it, so this measures screen motion rather than
            // sim progress.
            Vector2 at = view.TramPose(tram, out _);
            // Counts only frames continuing from the same tram, away from a stop and in the middle
            // half of its segment (T between 0.25 and 0.75).
            if (tram == probed && !tram.AtStop && tram.T > 0.25f && tram.T < 0.75f) {
                movingFrames++;
                // A shift under 1e-5 world units (squared 1e-10) counts as standing still.
                if ((at - probedAt).sqrMagnitude < 1e-10f) stillFrames++;
                // Every 300 counted frames a line is logged; it passes when under one frame in
                // twenty is still, so 14 of 300 passes (280 < 300) and 15 fails.
                if (movingFrames % 300 == 0)
                    Debug.Log("Calritia motion: " + stillFrames + " still of " + movingFrames + " frames under way ok=" + (stillFrames * 20 < movingFrames));
            }
            probed = tram;
            probedAt = at;
        }

        void AutoPlay()
        {
            // The shell walk does all of its own playing, bot included.
            if (shellTest) { ShellTour(); return; }
            if (uiTest) {
                // Marks when the loss began, so UiTest can press Restart 2.5 s later.
                if (sim.GameOver && overSince < 0) overSince = Time.unscaledTime;
                UiTest();
                // On the screen pass, a pending week choice is shown 0.4 s and then its first
                // option is clicked through the hud.
                if (sim.Pending != null) {
                    if (pendingSince < 0) pendingSince = Time.unscaledTime;
                    if (Time.unscaledTime - pendingSince < 0.4f) return;
                    // Removing the name lets UiStep press and log the choice again for every week,
                    // not only the first.
                    uiDone.Remove("week");
                    UiStep("week", hud.OptionRect(0), () => sim.Pending == null);
                    pendingSince = -1f;
                    return;
                }
            }
            if (sim.Pending != null) {
                if (pendingSince < 0) pendingSince = Time.unscaledTime;
                // Other auto runs let a pending choice stand LostLook (1.5 s) before the bot acts
                // with it still open.
                if (Time.unscaledTime - pendingSince < LostLook) return;
            }
            pendingSince = -1f;
            Bot.Act(sim);
            // After 300 sim seconds a screenshot run selects the first line, if active, so later
            // pictures show a selection.
            if (shotDir != null && sim.Time > 300f && selected == null)
                selected = sim.Lines[0].Active ? sim.Lines[0] : null;
        }

        /// <summary>
        /// Fixed simulation step: Update feeds real time into simClock and steps the sim in 0.05 s
        /// pieces.
        /// </summary>
        const float SimStep = 0.05f;
        /// <summary>
        /// Indexed by speed: 0 pauses, 1 is real time, 2 is double.
        /// </summary>
        static readonly float[] SpeedSteps = { 0f, 1f, 2f };
        /// <summary>
        /// speedBeforePause is what a second press on pause returns to.
        /// </summary>
        int speed = 1, speedBeforePause = 1;
        float simClock;

        /// <summary>
        /// Shared with the hud; a plain click on a stop adds it or takes it out.
        /// </summary>
        readonly HashSet<Station> pinned = new HashSet<Station>();

        Scores scores;
        /// <summary>
        /// Score service address from -calritiaScores; without one a player run uses Scores.Home
        /// and a proof run none.
        /// </summary>
        string scoresArg;
        bool scoresDown;   // -calritiaScoresDown: the service is expected down (proof only)

        /// <summary>
        /// The seed of the current game, sent with its score report.
        /// </summary>
        int gameSeed;

        GameSim sim;
        MapView view;
        Hud hud;
        Shell shell;
        Sound sound;
        Music music;
        Camera cam;
        CityDef[] cities;
        int cityIndex;
        Mode gameMode;
        bool onTitle;
        Line selected;
        /// <summary>
        /// The stop under the last press, so Release can tell a click on a stop (a pin) from a
        /// drawn line.
        /// </summary>
        Station pressStation;
        /// <summary>
        /// The pointer of the latest frame; Release checks it is still over pressStation.
        /// </summary>
        Vector2 lastPointer;
        /// <summary>
        /// Armed tool: 0 none, 1 tram (also set while carrying a lifted tram), 2 carriage, 3 hub.
        /// </summary>
        int tool;
        /// <summary>
        /// A release within 0.15 s of arming is ignored, so the press that armed a tool does not
        /// apply it at once.
        /// </summary>
        float toolArmedAt;
        /// <summary>
        /// The tram being carried; liftedFrom is where it was picked up, and liftLeft turns true
        /// once the pointer moves more than 0.35 from there.
        /// </summary>
        Tram lifted;
        Vector2 liftedFrom;
        bool liftLeft;
        string toast;
        /// <summary>
        /// Seconds the toast still shows; Update counts it down and hides the text at zero.
        /// </summary>
        float toastTimer;
        Drawing mode;
        /// <summary>
        /// The line a draft or insert will change.
        /// </summary>
        Line editLine;
        bool draftLoop;
        /// <summary>
        /// Index of the segment a stop would be inserted into; insertHover is a stop that fits
        /// there, or null.
        /// </summary>
        int insertSeg;
        Station insertHover;
        /// <summary>
        /// SmoothDamp velocities for camera position and size; a snap zeroes them.
        /// </summary>
        Vector3 camVelocity;
        float sizeVelocity;

        /// <summary>
        /// Stops of the line being drawn, ordered so the end being extended is last.
        /// </summary>
        readonly List<Station> draft = new List<Station>();
        /// <summary>
        /// The line's stops with an inserted stop, rebuilt by BuildInsert.
        /// </summary>
        readonly List<Station> preview = new List<Station>();
        /// <summary>
        /// Points the view draws loose track from, towards the pointer.
        /// </summary>
        readonly List<Vector2> loose = new List<Vector2>();
        /// <summary>
        /// Stops snapshots for undo, oldest first, capped at 30 by Edit.
        /// </summary>
        readonly List<Undo> undo = new List<Undo>();

        /// <summary>
        /// Seconds since the alarm last ticked; -1 means no alarm is running, so the next crowding
        /// ticks at once.
        /// </summary>
        float alarmSince = -1;

        int warnTicks, urgentTicks;                  // alarm proof: what actually went off
        const float SlowestBeat = 1.2f;              // the slowest the crowding alarm ticks

        float pendingSince = -1f, overSince = -1f;
        float lostAt;                                // when the last line gave way, for the unhurried look back at it
        const float LostLook = 1.5f;                 // how long that look takes, ahead of the screen

        // --- screenshot proofs (ScreenCapture needs the real GPU: run on a desktop session) ---
        readonly HashSet<string> shotsTaken = new HashSet<string>();

        // --- dock proof: every screen behind a button is found by pressing the button ---
        readonly HashSet<string> uiDone = new HashSet<string>();

        /// <summary>Everything the pointer was asked to do on the way to the next screenshot:
        /// where it is held, where it rests between acts, whether it counts as over the
        /// desk, and what the picture waits for. The proof (-calritiaDragTest) reads it.</summary>
        struct Beat
        {
            public string Name;
            /// <summary>
            /// Seconds the beat lasts before its Exit runs.
            /// </summary>
            public float Length;
            public Func<Vector2> To;         // null = stay where the pointer is
            public bool Jump;                // move straight there instead of sliding
            /// <summary>
            /// Whether the scripted button is down; Update derives press and release edges from its
            /// changes.
            /// </summary>
            public bool Held;
            /// <summary>
            /// Marks the pointer as over the desk, so presses are not taken as map presses and a
            /// lifted tram can be dropped onto the dock.
            /// </summary>
            public bool OverUi;
            public Func<bool> When;          // wait for this before starting the beat
            public Action Enter, Exit;
            public Action<float> During;     // what changes inside the beat (alarm proof)
            public string Shot;
            public Func<bool> ShotWhen;      // default: the last 15% of the beat
        }

        /// <summary>
        /// New draws a free line from a stop, Extend grows a line from one end, and Insert splits
        /// one segment with a new stop.
        /// </summary>
        enum Drawing { None, New, Extend, Insert }

        /// <summary>
        /// A line's stops and loop flag as they were before an Edit, so UndoLast can set them back.
        /// </summary>
        struct Undo
        {
            public Line Line;
            public Station[] Stops;
            public bool Loop;
        }

        readonly List<Beat> beats = new List<Beat>();
        /// <summary>
        /// Index of the running beat; −1 before the first.
        /// </summary>
        int beat = -1;

        bool dragTest;
        /// <summary>
        /// scriptWasHeld is last frame's scriptHeld, so Update sees exactly one press and one
        /// release per held stretch.
        /// </summary>
        bool scriptHeld, scriptWasHeld, scriptOverUi;
        Vector2 scriptPointer;
        /// <summary>
        /// beatFrom is where the pointer starts sliding; beatAt is the beat's start time, −1
        /// between beats; waitingSince starts the 10 s limit on a When check.
        /// </summary>
        Vector2 beatFrom;
        float beatAt, waitingSince;
        bool scriptDone;

        const int CoachAll = 1 | 2 | 4;   // one bit per coach step, all three seen
        /// <summary>
        /// PlayerPrefs key holding the coach bits across sessions on player runs.
        /// </summary>
        const string CoachKey = "calritia.coach";
        int coachDone;                    // which coach steps are already done

        bool auto;
        float autoSpeed;
        string shotDir;
        bool uiTest;
        bool shellTest;
        Station menuStop;
        /// <summary>
        /// Time of the last UiTest stage; the help, menu and dock passes each measure their settle
        /// time from it.
        /// </summary>
        float menuAt;

        // --- -calritiaUiTest: one pass over every screen behind a button -----------------
        // Every button below is the same press the cursor would make - the switch never
        // sets a screen open - and the result is read off what now stands on screen.
        bool UiStep(string name, RectTransform target, Func<bool> worked)
        {
            // Each named step presses once; later calls return true without pressing again.
            if (uiDone.Contains(name)) return true;
            bool clicked = hud.ClickAt(target);
            // worked() is read straight after the click, so the change must happen within the
            // click itself; a missed target fails without asking.
            bool ok = clicked && worked();
            uiDone.Add(name);
            Debug.Log("UITEST " + name + " clicked=" + clicked + " ok=" + ok);
            return ok;
        }

        /// <summary>
        /// Each block runs only inside its sim-time window and steps forward one stage per frame,
        /// settling on menuAt between stages: the help pass opens the page, waits 0.3 s, takes a
        /// picture, toggles the theme twice and closes it.
        /// </summary>
        void UiTest()
        {
            // the rules page, its theme switch both ways, and the button that puts it away
            if (sim.Time > 8 && sim.Time < 20 && !uiDone.Contains("help-close"))
                if (!uiDone.Contains("help-open")) { UiStep("help-open", hud.HelpRect, () => hud.HelpOpen); menuAt = Time.unscaledTime; }
                else if (Time.unscaledTime - menuAt < 0.3f) { }
                else if (shotDir != null && !shotsTaken.Contains("11-help")) Shot("11-help");
                else if (!uiDone.Contains("help-theme") || !uiDone.Contains("help-theme-back"))
                {
                    // recorded only once the theme has actually changed with the page still open
                    string step = uiDone.Contains("help-theme") ? "help-theme-back" : "help-theme";
                    // On the way back the toggled theme is pictured before the second press; each
                    // press passes only if the theme changed and the page is still open.
                    if (step == "help-theme-back" && shotDir != null && !shotsTaken.Contains("11b-help-theme")) Shot("11b-help-theme");
                    else { bool night = Pal.IsNight; UiStep(step, hud.HelpThemeRect, () => Pal.IsNight != night && hud.HelpOpen); menuAt = Time.unscaledTime; }
                }
                else UiStep("help-close", hud.HelpStartRect, () => !hud.HelpOpen);

            // the stop menu on a line long enough to have one: the last stop is taken off
            // and the menu puts itself away
            if (sim.Time > 40 && sim.Time < 60 && sim.Lines[0].Active && sim.Lines[0].Stops.Count >= 3) {
                // Only while the first line has at least three stops, so losing its last stop
                // leaves a working line.
                var line = sim.Lines[0];
                if (!uiDone.Contains("menu-open")) {
                    menuStop = line.Stops[line.Stops.Count - 1];
                    // The menu is opened directly at the stop's screen point, not through a right
                    // click.
                    OpenMenu(MapView.V(menuStop.Pos), cam.WorldToScreenPoint(MapView.V(menuStop.Pos)));
                    uiDone.Add("menu-open"); menuAt = Time.unscaledTime;
                } else if (shotDir != null && hud.MenuOpen && Time.unscaledTime - menuAt > 0.15f && shotsTaken.Add("menu"))
                    Shot("10-menu");
                else if (Time.unscaledTime - menuAt > 0.5f && hud.MenuOpen) {
                    var gone = menuStop;
                    // The last menu item of a stop is a remove-stop entry; the step passes when
                    // the stop is gone from the line and the menu has closed.
                    UiStep("menu-remove-stop", hud.MenuItemRect(hud.MenuItemCount - 1), () => !line.Stops.Contains(gone) && !hud.MenuOpen);
                }
            }

            // the dock, unlocked so it hides, and locked back again
            if (sim.Time > 62 && sim.Time < 120 && !uiDone.Contains("dock-relock"))
                if (!uiDone.Contains("dock-unlock")) { UiStep("dock-unlock", hud.LockRect, () => !hud.DockLocked); menuAt = Time.unscaledTime; }
                else if (!uiDone.Contains("dock-hides"))
                {
                    // 1.5 s after unlocking, the dock must have slid fully away (shown below
                    // 0.01).
                    if (Time.unscaledTime - menuAt > LostLook)
                    {
                        uiDone.Add("dock-hides");
                        Debug.Log("UITEST dock-hides ok=" + (hud.DockShown < 0.01f));
                        if (shotDir != null) Shot("13-dock-hidden");
                        menuAt = Time.unscaledTime;
                    }
                }
                else if (Time.unscaledTime - menuAt > 0.4f) UiStep("dock-relock", hud.GrabRect, () => hud.DockLocked);

            // the tram tool picked up through the same event path a pointer takes, and a
            // tram put down with it
            if (sim.Time > 135 && sim.Time < 160 && !uiDone.Contains("pill")) {
                // A pointer-down sent through the EventSystem to pill 1 must arm the tram tool.
                var ev = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute(hud.PillRect(1).gameObject, ev, ExecuteEvents.pointerDownHandler);
                bool armed = tool == 1;
                // A tram is taken off the first line, so the drop below has one in reserve and
                // room on the line.
                sim.RemoveTram(sim.Lines[0]);
                int before = sim.Lines[0].Trams.Count, free = sim.TramsFree;
                ApplyTool(MapView.V(sim.Lines[0].Stops[0].Pos));
                uiDone.Add("pill");
                // With a tram free the line must gain one; with none its count must stay the same.
                Debug.Log("UITEST pill armed=" + armed + " ok=" + (free > 0 ? sim.Lines[0].Trams.Count == before + 1 : sim.Lines[0].Trams.Count == before));
            }

            // the three speed buttons and the chip that selects a line, through the real controls
            if (sim.Time > 20 && sim.Time < 40) {
                // HashSet.Add is true only once, so the button count is logged once.
                if (uiDone.Add("speed-count")) Debug.Log("UITEST speed-count buttons=" + hud.SpeedCount + " ok=" + (hud.SpeedCount == SpeedSteps.Length));
                UiStep("speed-pause", hud.SpeedRect(0), () => speed == 0);
                // Pause pressed twice: SetSpeed then returns to speedBeforePause, which must be 1.
                UiStep("speed-resume", hud.SpeedRect(0), () => speed == 1);
                UiStep("speed-2", hud.SpeedRect(2), () => speed == 2);
                UiStep("speed-1", hud.SpeedRect(1), () => speed == 1);
                // The chip must select the first line; pressing it again would deselect.
                if (sim.Lines[0].Active) UiStep("chip", hud.ChipRect(0), () => selected == sim.Lines[0]);
            }

            // 2.5 s after the loss, Restart must give a fresh game (clock under 1 s); the run then
            // lists every finished step and quits.
            if (sim.GameOver && overSince >= 0 && Time.unscaledTime - overSince > 2.5f) {
                UiStep("restart", hud.RestartRect, () => !sim.GameOver && sim.Time < 1f);
                Debug.Log("UITEST done " + string.Join(",", uiDone));
                Application.Quit();
            }
        }

        void Add(Beat b) { beats.Add(b); }

        /// <summary>
        /// World position of station i; the beats use the city's stations 0, 1 and 2.
        /// </summary>
        Vector2 StopAt(int i) { return MapView.V(sim.Stations[i].Pos); }

        /// <summary>
        /// Finds the arrow drawn at a line's end: 0 is the first stop's end and 1 the last's.
        /// </summary>
        bool TipOf(Line line, int end, out Vector2 tip)
        {
            foreach (var handle in view.Handles)
                if (handle.Line == line && handle.End == end) { tip = handle.Tip; return true; }
            tip = default;
            return false;
        }

        /// <summary>
        /// The hint counts as shown when it starts with the coach text up to its first colon.
        /// </summary>
        bool CoachShows(int step) { return hud.HintShown.StartsWith(L.Coach[step].Split(':')[0]); }

        void CoachReport(string name, int step, bool shown)
        {
            bool done = (coachDone & (1 << step)) != 0;
            // Passes only if the hint was showing earlier and the step's bit is now set.
            Debug.Log("DRAGTEST coach-" + name + " shown=" + shown + " done=" + done + " ok=" + (shown & done));
        }

        // a press on a tool pill through the same EventSystem path a pointer takes
        void PressPill(int which)
        {
            // Arms a tool through the same pointer-down path as the player's pointer, not by
            // setting the tool directly.
            var ev = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(hud.PillRect(which).gameObject, ev, ExecuteEvents.pointerDownHandler);
        }

        void BuildBeats()
        {
            // The line the first draw and extend are expected to fill.
            var first = sim.Lines[0];

            // one showing for every step of the coach
            bool[] shown = new bool[L.Coach.Length];

            // Jumps unheld onto stop 0 and, on leaving, notes whether the first coach hint is
            // showing.
            Add(new Beat { Name = "idle", Length = 0.6f, To = () => StopAt(0), Jump = true,
                Exit = () => { shown[0] = CoachShows(0); } });
            // Starts held on stop 0, so the first frame is a press there; Update starts a new line
            // and Drag adds stop 1 as the pointer arrives.
            Add(new Beat { Name = "draw", Length = 0.7f, To = () => StopAt(1), Held = true });
            Add(new Beat { Name = "draw-hold", Length = 0.3f, To = () => StopAt(1), Held = true, Shot = "07-drag-first" });
            // The release commits the draft: the line must have two stops and the extend hint is
            // noted.
            Add(new Beat { Name = "draw-release", Length = 0.4f, To = () => StopAt(1),
                Exit = () => { Debug.Log("DRAGTEST draw stops=" + first.Stops.Count + " ok=" + (first.Stops.Count == 2));
                               CoachReport("draw", 0, shown[0]); shown[1] = CoachShows(1); },
                Shot = "07b-coach-extend" });

            // the same line, taken a stop on from the arrow at its far end
            Vector2 tip = default;
            // Waits until the far-end arrow exists; its tip is stored by the When check and jumped
            // to.
            Add(new Beat { Name = "to-arrow", Length = 0.3f, To = () => tip, Jump = true,
                When = () => TipOf(first, 1, out tip) });
            // Pressing on the arrow starts an extend; dragging onto stop 2 appends it.
            Add(new Beat { Name = "extend", Length = 0.7f, To = () => StopAt(2), Held = true });
            // Moving off the stop while held adds nothing, so the release there must still commit
            // three stops.
            Add(new Beat { Name = "extend-loose", Length = 0.4f, To = () => StopAt(2) + new Vector2(0.9f, -0.5f), Held = true, Shot = "08-drag-loose" });
            Add(new Beat { Name = "extend-release", Length = 0.6f, To = () => StopAt(2) + new Vector2(0.9f, -0.5f), Shot = "09-drawn",
                Exit = () => { bool proof = first.Stops.Count == 3 && first.Trams.Count == 1 && selected == first;
                               Debug.Log($"DRAGTEST stops={first.Stops.Count} trams={first.Trams.Count} selected={selected == first} ok={proof}");
                               CoachReport("extend", 1, shown[1]); } });

            // a plain click on a stop pins it without touching the line
            Add(new Beat { Name = "to-pin", Length = 0.3f, To = () => StopAt(1) });
            // A press on stop 1, a middle stop, starts either a one-stop draft or a pin; either
            // way the release leaves it pinned and the line untouched.
            Add(new Beat { Name = "pin", Length = 0.15f, To = () => StopAt(1), Held = true });
            Add(new Beat { Name = "pin-release", Length = 0.4f, To = () => StopAt(1),
                Exit = () => { bool isPinned = pinned.Contains(sim.Stations[1]);
                               Debug.Log($"PINTEST pinned={isPinned} lineStops={first.Stops.Count} ok={isPinned && first.Stops.Count == 3}");
                               shown[2] = CoachShows(2); } });

            // the tram pill, pressed through the same EventSystem path a pointer takes,
            // and the tram carried onto the line
            int freeBefore = 0;
            // Jumps below the map with the button held over the desk and presses pill 1, so
            // nothing on the map takes the press.
            Add(new Beat { Name = "pill", Length = 0.35f, To = () => StopAt(0) + new Vector2(0, -2.4f),
                Jump = true, Held = true, OverUi = true,
                Enter = () => { freeBefore = sim.TramsFree; PressPill(1); } });
            Add(new Beat { Name = "carry", Length = 0.6f, To = () => StopAt(0), Held = true, Shot = "12-carry" });
            // The release lands the tram on the first line after more than 0.15 s armed; the line
            // must have two trams, one fewer free, and no tool left.
            Add(new Beat { Name = "drop", Length = 0.5f, To = () => StopAt(0), Shot = "12b-coach-done",
                Exit = () => { bool ok = first.Trams.Count == 2 && sim.TramsFree == freeBefore - 1 && tool == 0;
                               Debug.Log($"DROPTEST trams={first.Trams.Count} free={sim.TramsFree} tool={tool} ok={ok}");
                               CoachReport("tram", 2, shown[2]);
                               // After all three steps every coach bit must be set and no hint may
                               // remain.
                               Debug.Log($"DRAGTEST coach-end hint='{hud.HintShown}' ok={coachDone == CoachAll && hud.HintShown.Length == 0}"); } });

            AddLiftBeats(first);
            AddWarnBeats();

            // the whole line deleted and brought back by undo
            int stopsBefore = 0;
            // Deletes the first line through Edit, then undoes it; the stops count must return and
            // be at least two.
            Add(new Beat { Name = "undo", Length = 0.4f,
                Enter = () => { stopsBefore = first.Stops.Count; Edit(first, new Station[0], false); },
                Exit = () => { bool gone = !first.Active;
                               UndoLast();
                               Debug.Log($"DRAGTEST undo gone={gone} stops={first.Stops.Count}/{stopsBefore} ok={gone && first.Stops.Count == stopsBefore && stopsBefore >= 2}"); } });
        }

        // the crowding alarm: a slow warning, an urgent one, silence while paused, and a
        // stop that keeps tipping over and back
        void AddWarnBeats()
        {
            Station stop = null;
            // Station 2 is the stop crowded by every alarm beat.
            int index = 2;

            // Fills the queue to Capacity + 7, sets the overcrowd clock to a share of its limit,
            // and zeroes the tick counts for the beat.
            void Crowd(float crowding)
            {
                stop = sim.Stations[index];
                while (stop.Waiting.Count <= stop.Capacity + 6) stop.Waiting.Add(new Passenger { Dest = stop.Kind });
                stop.Overcrowd = crowding * GameSim.OvercrowdLimit;
                warnTicks = urgentTicks = 0;
            }
            // Red means the stop's name is in the danger colour; Named means it is visible at all.
            bool Red() => hud.NameColor(index) == Pal.Danger;
            bool Named() => hud.NameColor(index).a > 0f;

            // At 0.62 of the limit: at least two warning ticks, no urgent ones, name shown but not
            // red; the picture waits for two ticks and 0.06 s after the last.
            Add(new Beat { Name = "warn", Length = 1.7f, Enter = () => Crowd(0.62f), Shot = "17-warn",
                ShotWhen = () => warnTicks >= 2 && alarmSince > 0.06f,
                Exit = () => Debug.Log($"DRAGTEST warn ticks={warnTicks} urgent={urgentTicks} named={Named()} red={Red()} ok={warnTicks >= 2 && urgentTicks == 0 && Named() && !Red()}") });
            // At 0.9 of the limit the ticks must be urgent only, and the name red.
            Add(new Beat { Name = "urgent", Length = 1.3f, Enter = () => Crowd(0.9f), Shot = "18-urgent",
                ShotWhen = () => urgentTicks >= 2 && alarmSince > 0.06f,
                Exit = () => Debug.Log($"DRAGTEST urgent ticks={urgentTicks} warn={warnTicks} red={Red()} ok={urgentTicks >= 2 && warnTicks == 0 && Red()}") });
            // Paused through the real button: the alarm only runs while the sim advances, so no
            // tick may come and the game must not be lost.
            Add(new Beat { Name = "warn-paused", Length = 0.8f,
                Enter = () => { ClickPause(true); warnTicks = urgentTicks = 0; },
                Exit = () => { Debug.Log($"DRAGTEST warn-paused ticks={warnTicks + urgentTicks} ok={warnTicks + urgentTicks == 0 && !sim.GameOver}");
                               ClickPause(false);
                               // Removes only the added riders, who all go to the stop's own kind,
                               // and clears the overcrowd clock.
                               stop.Waiting.RemoveAll(p => p.Dest == stop.Kind);
                               stop.Overcrowd = 0f; } });
            Add(new Beat { Name = "calm", Length = 0.3f });
            // Flicker: every 0.16 s the queue alternates between Capacity + 1 and Capacity; e.g. t
            // = 0.1 gives slot 0 (over) and t = 0.2 slot 1 (not over).
            Add(new Beat { Name = "flicker", Length = 1.6f,
                Enter = () => { Crowd(0.66f); stop.Waiting.Clear(); },
                During = t => { bool over = (int)(t / 0.16f) % 2 == 0;
                                stop.Waiting.Clear();
                                while (stop.Waiting.Count < stop.Capacity + (over ? 1 : 0)) stop.Waiting.Add(new Passenger { Dest = stop.Kind }); },
                Exit = () => { int ticks = warnTicks + urgentTicks;
                               // Tipping over and back within 1.6 s must give one or two ticks,
                               // not one per flip.
                               Debug.Log($"DRAGTEST warn-flicker ticks={ticks} ok={ticks >= 1 && ticks <= 2}");
                               stop.Waiting.Clear();
                               stop.Overcrowd = 0f; } });
        }

        /// <summary>A point that hits this tram and nothing else - no stop, no arrow.</summary>
        bool GrabPoint(Tram t, out Vector2 grab)
        {
            // Fails when the tram is null or no longer on its line.
            grab = default;
            if (t == null || !t.Line.Trams.Contains(t)) return false;
            Vector2 pos = view.TramPose(t, out Vector2 dir);
            // Tries points back along the tram: car c sits c·0.68 behind, and each of five offsets
            // moves 0.12 along the same direction; car 1 at offset −2 is 0.92 back.
            for (int car = 0; car <= t.Carriages; car++)
                for (int side = -2; side <= 2; side++) {
                    Vector2 p = pos - dir * (car * 0.68f - side * 0.12f);
                    // Accepts the first point with no stop within 0.46, no arrow, and this very
                    // tram as the tram hit.
                    if (view.HitStation(sim, p, 0.46f) == null && view.HitTram(sim, p) == t && !view.HitHandle(p, out _)) {
                        grab = p;
                        return true;
                    }
                }
            return false;
        }

        // everyone in the city, delivered, waiting or riding: a drop must not lose anyone
        int People()
        {
            // Delivered riders plus every queue and every tram's riders.
            int count = sim.Delivered;
            foreach (var s in sim.Stations) count += s.Waiting.Count;
            foreach (var line in sim.Lines)
                foreach (var t in line.Trams) count += t.Riders.Count;
            return count;
        }

        // a point on this line's track that no other line or stop claims
        Vector2 OnlyOn(Line line)
        {
            // Tries fractions 0.1 to 0.9, every segment at one fraction before the next, and takes
            // the first point whose track hit within 0.4 is this line and with no stop within 0.7.
            for (int step = 1; step < 10; step++)
                for (int seg = 0; seg < line.SegmentCount; seg++) {
                    Vector2 p = view.PointOn(line, seg, step / 10f);
                    if (view.HitSegment(sim, p, out Line hit, out int _, 0.4f) && hit == line && view.HitStation(sim, p, 0.7f) == null)
                        return p;
                }
            // Falls back to the middle of the first segment.
            return view.PointOn(line, 0, 0.5f);
        }

        // open water near the first stops, away from every line and stop
        Vector2 EmptySpot()
        {
            // Searches around the centre of stops 0 to 2, rings at 1.4 to 4.9 units, eight
            // directions from straight up in 45° steps.
            Vector2 centre = (StopAt(0) + StopAt(1) + StopAt(2)) / 3f;
            for (int ring = 2; ring < 8; ring++)
                for (int k = 0; k < 8; k++) {
                    float angle = Mathf.PI / 2 + k * Mathf.PI / 4;
                    Vector2 p = centre + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * ring * 0.7f;
                    // A spot needs no track within 0.8 and no stop within 0.9.
                    if (!view.HitSegment(sim, p, out Line _, out int _, 0.8f) && view.HitStation(sim, p, 0.9f) == null)
                        return p;
                }
            // Falls back to 3 units above the centre.
            return centre + new Vector2(0, 3f);
        }

        void ClickPause(bool paused)
        {
            // The pause button toggles, so it is pressed only when the state differs from the one
            // asked for.
            if ((speed == 0) != paused) hud.ClickAt(hud.SpeedRect(0));
        }

        // one full lift: find a tram, take it up, carry it, and let go
        void AddLift(string name, Func<Tram> pick, Func<Vector2> to, bool overUi, Action<Tram> before, Action<Tram> check, string shot)
        {
            Tram tram = null;
            Vector2 grab = default;
            // Retries every frame until a tram and a clean grab point are found; Enter pauses at
            // once, before this frame's sim step, so the tram stays under the grab point.
            Add(new Beat { Name = name + "-wait", Length = 0.15f, When = () => GrabPoint(tram = pick(), out grab), Enter = () => { ClickPause(true); before?.Invoke(tram); } });
            Add(new Beat { Name = name + "-aim", Length = 0.15f, To = () => grab, Jump = true });
            // Pressing on the tram lifts it and arms the tram tool.
            Add(new Beat { Name = name + "-lift", Length = 0.15f, To = () => grab, Jump = true, Held = true });
            // The carry moves more than 0.35 from the pickup, so the later release counts as a
            // drop, not a click.
            Add(new Beat { Name = name + "-carry", Length = 0.6f, To = to, Held = true });
            Add(new Beat { Name = name + "-hover", Length = 0.25f, To = to, Held = true, OverUi = overUi, Shot = shot });
            // The release lands the tram (or, over the desk, returns it to the dock); check judges
            // the result, then play resumes.
            Add(new Beat { Name = name + "-drop", Length = 0.35f, To = to, OverUi = overUi, Exit = () => { check(tram); ClickPause(false); } });
        }

        // one un-drag: press where the tram already is and let go where it still is -
        // only the time between the two differs
        void AddClick(string name, Func<Tram> pick, float hold)
        {
            Tram tram = null;
            Vector2 grab = default;
            int count = 0, free = 0;
            // Records the line's tram count and the free trams before the press.
            Add(new Beat { Name = name + "-wait", Length = 0.15f, When = () => GrabPoint(tram = pick(), out grab), Enter = () => { ClickPause(true); count = tram.Line.Trams.Count; free = sim.TramsFree; } });
            Add(new Beat { Name = name + "-aim", Length = 0.15f, To = () => grab, Jump = true });
            // Press and release at the same point: the pointer never leaves the pickup, so the
            // release only disarms; the quick variant releases even before the 0.15 s arming
            // guard.
            Add(new Beat { Name = name + "-press", Length = hold, To = () => grab, Jump = true, Held = true });
            Add(new Beat { Name = name + "-release", Length = 0.3f, To = () => grab,
                Exit = () => { bool proof = tool == 0 && lifted == null && tram.Line.Trams.Contains(tram) && tram.Line.Trams.Count == count && sim.TramsFree == free;
                               Debug.Log($"DROPTEST {name} held={hold}s tool={tool} stayed={tram.Line.Trams.Contains(tram)} ok={proof}");
                               ClickPause(false); } });
        }

        // a second line, a carriage onto the first, and every way a lifted tram can land
        void AddLiftBeats(Line first)
        {
            // The second line to be drawn, from stop 2 to stop 0.
            var second = sim.Lines[1];

            Add(new Beat { Name = "to-second", Length = 0.3f, To = () => StopAt(2) });
            Add(new Beat { Name = "second", Length = 0.7f, To = () => StopAt(0), Held = true });
            // The new line must have two stops and a tram.
            Add(new Beat { Name = "second-release", Length = 0.4f, To = () => StopAt(0),
                Exit = () => Debug.Log($"DRAGTEST second stops={second.Stops.Count} trams={second.Trams.Count} ok={second.Stops.Count == 2 && second.Trams.Count == 1}") });

            // One carriage is put in reserve so pill 2 has something to place; it goes onto a
            // point only the first line claims.
            Add(new Beat { Name = "carriage", Length = 0.35f, To = () => StopAt(0) + new Vector2(0, -2.4f), Jump = true, Held = true,
                OverUi = true, Enter = () => { sim.CarriagesFree = 1; PressPill(2); } });
            Add(new Beat { Name = "carriage-carry", Length = 0.5f, To = () => OnlyOn(first), Held = true });
            Add(new Beat { Name = "carriage-drop", Length = 0.4f, To = () => OnlyOn(first),
                Exit = () => { bool onFirst = first.Trams.Exists(t => t.Carriages == 1);
                               Debug.Log($"DROPTEST carriage onFirst={onFirst} ok={onFirst && sim.CarriagesFree == 0}"); } });

            int people = 0, fromCount = 0, toCount = 0, freeTrams = 0, freeCarriages = 0;
            // Takes the counts the following drop is judged against.
            void Snap(Line from, Line to)
            {
                people = People();
                fromCount = from.Trams.Count;
                toCount = to != null ? to.Trams.Count : 0;
                freeTrams = sim.TramsFree;
                freeCarriages = sim.CarriagesFree;
            }
            // nothing left in hand and nobody lost on the way
            bool Untouched() { return tool == 0 && lifted == null && People() == people; }

            // from the first line onto the second, carriage and all
            AddLift("move", () => first.Trams.Find(t => t.Carriages == 1), () => OnlyOn(second), false,
                t => Snap(first, second),
                t => { var moved = second.Trams[second.Trams.Count - 1];
                       // The moved tram arrives last on the second line with its carriage, and the
                       // reserves are unchanged, since PutDown takes the carriage back out of the
                       // reserve RemoveTram returned it to.
                       bool ok = Untouched() && first.Trams.Count == fromCount - 1 && second.Trams.Count == toCount + 1 && moved.Carriages == 1
                                 && sim.CarriagesFree == freeCarriages && sim.TramsFree == freeTrams;
                       Debug.Log($"DROPTEST move first={first.Trams.Count} second={second.Trams.Count} carriages={moved.Carriages} people={People()}/{people} ok={ok}"); },
                "14-lift-carry");

            // onto the dock: the tram and its carriage go back to the reserve, its riders back to the map
            AddLift("dock", () => second.Trams.Find(t => t.Carriages == 1), () => cam.ScreenToWorldPoint(hud.DockCentre), true,
                t => { t.Riders.Add(new Passenger { Dest = t.Line.Stops[0].Kind });
                       t.Riders.Add(new Passenger { Dest = t.Line.Stops[0].Kind });
                       Snap(second, null); },
                t => { bool ok = Untouched() && second.Trams.Count == fromCount - 1 && sim.TramsFree == freeTrams + 1
                                 && sim.CarriagesFree == freeCarriages + 1 && t.Riders.Count == 0;
                       Debug.Log($"DROPTEST dock second={second.Trams.Count} free={sim.TramsFree} carriagesFree={sim.CarriagesFree} people={People()}/{people} ok={ok}"); },
                "15-lift-dock");

            // onto open water: back to the reserve
            AddLift("empty", () => first.Trams.Count > 0 ? first.Trams[0] : null, EmptySpot, false,
                t => Snap(first, null),
                t => { bool ok = Untouched() && first.Trams.Count == fromCount - 1 && sim.TramsFree == freeTrams + 1;
                       Debug.Log($"DROPTEST empty first={first.Trams.Count} free={sim.TramsFree} people={People()}/{people} ok={ok}"); },
                "16-lift-empty");

            // onto its own line: it stays where it was
            AddLift("home", () => second.Trams.Count > 0 ? second.Trams[0] : null, () => OnlyOn(second), false,
                t => Snap(second, null),
                t => { bool ok = Untouched() && second.Trams.Count == fromCount && second.Trams.Contains(t) && sim.TramsFree == freeTrams;
                       Debug.Log($"DROPTEST home second={second.Trams.Count} stayed={second.Trams.Contains(t)} ok={ok}"); },
                null);

            AddClick("click-slow", () => second.Trams.Count > 0 ? second.Trams[0] : null, 0.3f);
            AddClick("click-quick", () => second.Trams.Count > 0 ? second.Trams[0] : null, SimStep);

            // a press on a stop with a tram standing at it: the stop wins, so it is pinned
            // and no tram is lifted
            Station busy = null;
            // Finds a tram standing at a stop that the stop's centre would also hit; busy is that
            // stop.
            Add(new Beat { Name = "stop-wait", Length = 0.15f,
                When = () => { foreach (var t in second.Trams) {
                                   busy = second.Stops[t.Idx];
                                   if (t.AtStop && view.HitTram(sim, MapView.V(busy.Pos)) == t) return true;
                               }
                               return false; },
                Enter = () => { ClickPause(true); Snap(second, null); } });
            Add(new Beat { Name = "stop-aim", Length = 0.15f, To = () => MapView.V(busy.Pos), Jump = true });
            Add(new Beat { Name = "stop-press", Length = 0.15f, To = () => MapView.V(busy.Pos), Jump = true, Held = true });
            bool pinExpected = false;
            // The press started a draft rather than a lift, so the pin flips only on release;
            // reading the pin state as this beat begins gives the flip to expect.
            Add(new Beat { Name = "stop-release", Length = 0.3f, To = () => MapView.V(busy.Pos),
                Enter = () => { pinExpected = !pinned.Contains(busy); },
                Exit = () => { bool ok = Untouched() && second.Trams.Count == fromCount && pinned.Contains(busy) == pinExpected;
                               Debug.Log($"DROPTEST stop-wins lifted={lifted != null} pinToggled={pinned.Contains(busy) == pinExpected} ok={ok}");
                               ClickPause(false); } });
        }

        /// <summary>Moves the scripted pointer through the beats, one after the other.</summary>
        void ScriptPointer()
        {
            // Once done, the pointer stays frozen.
            if (scriptDone) return;
            if (beats.Count == 0) BuildBeats();
            float now = Time.unscaledTime;
            // The beat's time is up: its Exit runs once, and −1 marks the gap before the next
            // beat.
            if (beat >= 0 && beatAt >= 0 && now - beatAt >= beats[beat].Length) {
                beats[beat].Exit?.Invoke();
                beatAt = -1f;
                waitingSince = now;
            }
            // Between beats: the next one starts when its When check passes.
            if (beat < 0 || beatAt < 0) {
                int next = beat + 1;
                if (next >= beats.Count) {
                    Debug.Log("DRAGTEST done ok=True");
                    scriptDone = true;
                    Application.Quit();
                    return;
                }
                // A When check that stays false for 10 s logs a failure and ends the run.
                if (beats[next].When != null && !beats[next].When()) {
                    if (now - waitingSince > 10f) {
                        Debug.Log("DRAGTEST wait " + beats[next].Name + " ok=False");
                        scriptDone = true;
                        Application.Quit();
                    }
                    return;
                }
                beat = next;
                beatAt = now;
                // The next beat slides from wherever the pointer stands now.
                beatFrom = scriptPointer;
                beats[beat].Enter?.Invoke();
            }
            var current = beats[beat];
            // Fraction of the beat gone: 0.35 s into a 0.7 s beat gives 0.5, the pointer halfway.
            float f = Mathf.Clamp01((now - beatAt) / current.Length);
            current.During?.Invoke(now - beatAt);
            // No target keeps the pointer where the beat began.
            Vector2 to = current.To != null ? current.To() : beatFrom;
            scriptPointer = current.Jump ? to : Vector2.Lerp(beatFrom, to, f);
            scriptHeld = current.Held;
            scriptOverUi = current.OverUi;
            // Without its own ShotWhen a beat is pictured once f reaches 0.85, the last 15 %.
            if (current.Shot != null && shotDir != null && (current.ShotWhen != null ? current.ShotWhen() : f >= 0.85f))
                Shot(current.Shot);
        }

        void NameCheck(string moment)
        {
            // Marking the moment as taken makes each check run once.
            shotsTaken.Add(moment);
            int clashes = hud.NameClashes();
            Debug.Log("NAMETEST " + moment + " clashes=" + clashes + " ok=" + (clashes == 0));
        }

        void Shot(string name)
        {
            // A name already taken is skipped, so callers may ask every frame.
            if (!shotsTaken.Add(name)) return;
            ScreenCapture.CaptureScreenshot(Path.Combine(shotDir, name + ".png"));
        }

        void Capture()
        {
            // The drag and shell runs take their own pictures.
            if (dragTest || shellTest) return;
            if (sim.Time > 6f) Shot("01-start");
            if (sim.Time > 110f) Shot("02-early");
            // The week choice is pictured once it has stood 0.6 s.
            if (sim.Pending != null && pendingSince >= 0 && Time.unscaledTime - pendingSince > 0.6f) Shot("03-week");
            if (sim.Time > 320f) Shot("04-mid");
            if (sim.Time > 320f && !shotsTaken.Contains("04-mid-names")) NameCheck("04-mid-names");
            if (sim.Time > 520f && !shotsTaken.Contains("05-late-names")) NameCheck("05-late-names");
            if (sim.Time > 520f) Shot("05-late");
            foreach (var s in sim.Stations)
                if (s.Over && MapView.Crowding(s) >= MapView.UrgentFrom && alarmSince > 0.1f) Shot("05b-warning");
            if (sim.GameOver) {
                if (overSince < 0) overSince = Time.unscaledTime;
                // The over screen is pictured 2.2 s after the loss and the run ends at 3.2 s.
                if (Time.unscaledTime - overSince > 2.2f) Shot("06-over");
                if (Time.unscaledTime - overSince > 3.2f) Application.Quit();
            }
            if (sim.Time > 2400f) {
                int overfull = 0;
                // Starts at 0, so overfull never goes negative: it is the most any stop holds
                // beyond twice its capacity.
                foreach (var s in sim.Stations) overfull = Mathf.Max(overfull, s.Waiting.Count - s.Capacity * 2);
                // A Calm run passes at 2400 s only with no loss, no alarm ticks and no stop above
                // twice its capacity; every run quits here.
                if (gameMode == Mode.Calm)
                    Debug.Log("CALMTEST over=" + sim.GameOver + " ticks=" + (warnTicks + urgentTicks) + " overfull=" + overfull
                        + " delivered=" + sim.Delivered + " ok=" + (!sim.GameOver && warnTicks + urgentTicks == 0 && overfull <= 0));
                Application.Quit();
            }
        }

        CityDef City { get { return cities[cityIndex]; } }

        // a proof run neither reads nor writes the player's settings
        bool Remember { get { return !auto && !dragTest; } }
        /// <summary>
        /// Keyboard shortcuts are ignored on proof runs.
        /// </summary>
        bool KeysLive { get { return !auto && !dragTest; } }

        /// <summary>
        /// Runs after the first scene loads and adds a GameRoot only if none exists, so the game
        /// needs nothing placed in a scene.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (FindAnyObjectByType<GameRoot>() == null) new GameObject("Calritia").AddComponent<GameRoot>();
        }

        void Awake()
        {
            QualitySettings.antiAliasing = 8;
            QualitySettings.vSyncCount = 1;
            Application.runInBackground = true;

            // The game seed defaults to the tick count; -calritiaSeed replaces it.
            int seed = Environment.TickCount;
            string cityArg = null, langArg = null, modeArg = null;
            string[] args = Environment.GetCommandLineArgs();
            // Value switches read the next argument when one exists; a value TryParse cannot read
            // sets seed or autoSpeed to 0.
            for (int i = 0; i < args.Length; i++) {
                if (args[i] == "-calritiaAuto") auto = true;
                // The shell walk counts as an auto run, so the player's settings are left alone.
                if (args[i] == "-calritiaShell") auto = shellTest = true;
                if (args[i] == "-calritiaUnlockAll") Shell.UnlockAll = true;
                if (args[i] == "-calritiaCity" && i + 1 < args.Length) cityArg = args[i + 1];
                if (args[i] == "-calritiaLang" && i + 1 < args.Length) langArg = args[i + 1];
                if (args[i] == "-calritiaMode" && i + 1 < args.Length) modeArg = args[i + 1];
                if (args[i] == "-calritiaDragTest") dragTest = true;
                if (args[i] == "-calritiaUiTest") auto = uiTest = true;
                if (args[i] == "-calritiaSeed" && i + 1 < args.Length) int.TryParse(args[i + 1], out seed);
                if (args[i] == "-calritiaNoLead") noLead = true;
                if (args[i] == "-calritiaScores" && i + 1 < args.Length) scoresArg = args[i + 1];
                if (args[i] == "-calritiaScoresDown") scoresDown = true;
                if (args[i] == "-calritiaSpecimen") auto = specimen = true;
                if (args[i] == "-calritiaSpeed" && i + 1 < args.Length) float.TryParse(args[i + 1], out autoSpeed);
                if (args[i] == "-calritiaShots" && i + 1 < args.Length) shotDir = args[i + 1];
            }
            // The screenshot folder is created before any capture.
            if (shotDir != null) Directory.CreateDirectory(shotDir);
            // a proof run records the link instead of opening it
            if (auto || dragTest) Shell.OpenLink = url => { linkOpened = url; };

            // Prefs only save on player runs.
            Prefs.Saving = Remember;
            // -calritiaLang en gives 1 and any other value 0; without it the saved language is
            // used on player runs, else 0.
            L.Lang = langArg != null ? (langArg == "en" ? 1 : 0) : Remember ? Prefs.Language : 0;
            cities = Cities.All();
            // City: the switch first, then the saved one, then the first city for the shell walk,
            // else a fixed id.
            string wanted = cityArg ?? (Remember ? Prefs.City : shellTest ? cities[0].Id : "samarqand");
            // An unknown id gives −1 from FindIndex, which Max turns into the first city.
            cityIndex = Mathf.Max(0, Array.FindIndex(cities, c => c.Id == wanted));
            // A saved city that is no longer unlocked falls back to the first.
            if (Remember && !Shell.Unlocked(cities, cityIndex)) cityIndex = 0;
            gameMode = modeArg == "calm" ? Mode.Calm : modeArg == "daily" ? Mode.Daily : Remember ? Prefs.Mode : Mode.Classic;

            var watch = System.Diagnostics.Stopwatch.StartNew();
            Debug.Log("Calritia window: " + Screen.width + "x" + Screen.height + " on a " + Display.main.systemWidth + "x"
                + Display.main.systemHeight + " display, full screen " + Screen.fullScreen);
            // The window is refitted when it is full screen without the setting, or shorter than
            // half the display or taller than it.
            if (Remember && Prefs.Fullscreen) SetFullscreen(true);
            else if (Remember && (Screen.fullScreen || Screen.height < Display.main.systemHeight * 0.5f || Screen.height > Display.main.systemHeight))
                FitWindow();

            // -calritiaTheme overrides the saved theme: one particular value gives day and any
            // other night.
            Pal.Apply(Prefs.Night, null);
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "-calritiaTheme" && i + 1 < args.Length) Pal.Apply(args[i + 1] != "ganch", null);

            // Orthographic camera at z = −10; the palette is applied again for the city and the
            // background set again from it.
            var camObject = new GameObject("Camera");
            cam = camObject.AddComponent<Camera>();
            cam.orthographic = true;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Pal.Night;
            cam.allowMSAA = true;
            cam.transform.position = new Vector3(0, 0, -10);
            camObject.AddComponent<AudioListener>();
            Pal.Apply(Pal.IsNight, City.Id);
            cam.backgroundColor = Pal.Night;

            // Art is built before the map view that draws with it.
            Art.Build();
            long artMs = watch.ElapsedMilliseconds;
            view = new MapView(transform, City);
            sound = new Sound(gameObject);
            long soundMs = watch.ElapsedMilliseconds;
            music = new Music(gameObject);
            long musicMs = watch.ElapsedMilliseconds;
            ApplyVolume();
            scores = new Scores(this, scoresArg ?? (Remember ? Scores.Home : null));
            // Hud and shell must exist before NewGame, which resets hud fields.
            BuildHud();
            BuildShell();
            NewGame(seed, true);
            Debug.Log("Calritia start: art " + artMs + " ms, sounds " + (soundMs - artMs) + " ms, music " + (musicMs - soundMs)
                + " ms, screens " + (watch.ElapsedMilliseconds - musicMs) + " ms, " + watch.ElapsedMilliseconds + " ms in all");

            // Auto runs start with every coach step done and the drag test with none, so it sees
            // all three hints; the player's progress comes from prefs.
            coachDone = auto ? CoachAll : dragTest ? 0 : PlayerPrefs.GetInt(CoachKey, 0);
            // Player runs and the shell walk open on the title with the welcome card over it.
            if (Remember || shellTest) {
                OpenTitle();
                shell.ShowTitle(false, Entrance.None);
                shell.ShowWelcome();
            }
        }

        void BuildShell()
        {
            shell = new Shell(cities, cityIndex, gameMode, scores) {
                OnRename = (wanted, answer) => scores.Rename(wanted, answer),
                OnCity = PickCity,
                OnMode = picked => { gameMode = picked; Prefs.Mode = picked; shell.Select(cityIndex, gameMode); },
                OnPlay = StartPlay,
                OnResume = () => shell.ShowPause(false),
                OnRestart = () => { shell.ShowPause(false); NewGame(NewSeed(), true); },
                OnHelp = () => { shell.ShowPause(false); hud.ShowHelp(); },
                OnTitle = OpenTitle,
                OnQuit = Application.Quit,
                OnLook = () => ToggleTheme(false),
                OnLanguage = SetLanguage,
                OnVolume = ApplyVolume,
                OnFullscreen = SetFullscreen,
            };
        }

        // the daily mode plays the same city for everyone on the same day
        int NewSeed()
        {
            // Outside Daily mode every game gets a fresh seed.
            if (gameMode != Mode.Daily) return Environment.TickCount;
            // Daily seed times 31 plus the city index: day seed 100 on city 2 gives 3102, so each
            // city has its own daily game.
            return Prefs.DailySeed() * 31 + cityIndex;
        }

        void OpenTitle()
        {
            // Leaving play drops any draft, selection, tool and open menu or help before the title
            // shows.
            onTitle = true;
            mode = Drawing.None;
            selected = null;
            Disarm();
            hud.CloseMenu();
            hud.CloseHelp();
            hud.SetVisible(false);
            shell.ShowPause(false);
            shell.ShowTitle(true, Entrance.All);
            view.ClearFx();
            FrameCamera(true);
        }

        void PickCity(int index)
        {
            // Picking the shown city again does nothing.
            if (index == cityIndex) return;
            cityIndex = index;
            // A locked city is shown and previewed but not saved as the player's choice.
            if (Shell.Unlocked(cities, index)) Prefs.City = City.Id;
            Pal.Apply(Pal.IsNight, City.Id);
            // A new game for the picked city feeds the preview, and a rebuild redraws map and
            // screens in the city's palette.
            NewGame(NewSeed(), true);
            Rebuild(Entrance.City);
            FrameCamera(true);
        }

        void StartPlay()
        {
            // A locked city cannot be started.
            if (!Shell.Unlocked(cities, cityIndex)) return;
            onTitle = false;
            // Not snapped, so the camera glides from the title framing to the game's.
            NewGame(NewSeed(), false);
            shell.ShowTitle(false, Entrance.None);
            hud.SetVisible(true);
            // The rules page is shown once, on a player's first game.
            if (Remember && PlayerPrefs.GetInt("calritia.helpSeen", 0) == 0) {
                PlayerPrefs.SetInt("calritia.helpSeen", 1);
                hud.ShowHelp();
            }
        }

        void SetLanguage(int language)
        {
            // The same language again does nothing; otherwise every screen is rebuilt in it.
            if (language == L.Lang) return;
            L.Lang = language;
            Prefs.Language = language;
            Rebuild(Entrance.None);
        }

        void ApplyVolume()
        {
            // Saved steps become fractions: a setting of 7 plays at 0.7.
            sound.Volume = Prefs.Sounds / 10f;
            music.Volume = Prefs.Music / 10f;
        }

        void SetFullscreen(bool on)
        {
            Prefs.Fullscreen = on;
            if (on) {
                // Full screen uses the display's own resolution.
                Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
                return;
            }
            FitWindow();
        }

        static void FitWindow()
        {
            // 80 % of the display height at a 1.6 ratio, capped at 92 % of its width: a 1920×1080
            // display gives 1382×864, while a 1280×1024 one caps at 1178×736.
            int height = Mathf.RoundToInt(Display.main.systemHeight * 0.8f);
            int width = Mathf.RoundToInt(height * 1.6f);
            if (width > Display.main.systemWidth * 0.92f) {
                width = Mathf.RoundToInt(Display.main.systemWidth * 0.92f);
                height = Mathf.RoundToInt(width / 1.6f);
            }
            Screen.SetResolution(width, height, FullScreenMode.Windowed);
        }

        void OnApplicationFocus(bool focused)
        {
            // On player runs only, losing focus during play opens the pause sheet.
            if (focused || !Remember || onTitle || sim == null || shell == null) return;
            // Not when play is already stopped by a loss, a choice, a sheet or the rules page.
            if (sim.GameOver || sim.Pending != null || shell.SheetOpen || hud.HelpOpen) return;
            shell.ShowPause(true);
        }

        void BuildHud()
        {
            hud = new Hud(City) {
                Pinned = pinned,
                Map = view,
                Remember = Remember,
                OnSpeed = SetSpeed,
                OnRestart = () => NewGame(NewSeed(), true),
                OnCities = OpenTitle,
                OnUpgrade = i => sim.ChooseUpgrade(i),
                OnLineChip = line => { selected = selected == line ? null : line; },
                OnTheme = () => ToggleTheme(true),
                OnTool = picked => {
                    // Any pill pressed while a tram is carried sends that tram to the reserve
                    // instead.
                    if (lifted != null) { ReturnLifted(); return; }
                    // Pressing the armed pill again disarms it.
                    tool = tool == picked ? 0 : picked;
                    toolArmedAt = Time.unscaledTime;
                },
            };
            // On proof runs the dock is locked only for the screen pass.
            if (!Remember) hud.DockLocked = uiTest;
        }

        void ToggleTheme(bool fromHelp)
        {
            // The new theme is saved and every screen rebuilt; coming from the rules page, the
            // page is shown again.
            Pal.Apply(!Pal.IsNight, null);
            Prefs.Night = Pal.IsNight;
            Rebuild(Entrance.None);
            if (fromHelp) hud.ShowHelp();
        }

        /// <summary>Builds map, desk and screens again - for a new theme, language or city -
        /// with the same screens standing open as before.</summary>
        void Rebuild(Entrance entrance = Entrance.None)
        {
            // Notes which screens stand open so the rebuilt ones open the same way.
            bool title = shell.TitleOpen, paused = shell.PauseOpen, settings = shell.SettingsOpen, settingsFromPause = shell.SettingsFromPause;
            cam.backgroundColor = Pal.Night;
            // Map objects live under this transform, so they are destroyed and built again.
            for (int i = transform.childCount - 1; i >= 0; i--) Destroy(transform.GetChild(i).gameObject);
            // The dock's slide position is kept, so the rebuilt desk shows it where it was.
            float dock = hud.DockShown;
            hud.Dispose();
            shell.Dispose();
            view = new MapView(transform, City);
            BuildHud();
            hud.Resume(sim, dock);
            BuildShell();
            shell.ShowTitle(title, entrance);
            hud.SetVisible(!title);
            if (paused) shell.ShowPause(true);
            if (settings) shell.ShowSettings(true, settingsFromPause);
        }

        void NewGame(int seed, bool snap = true)
        {
            // Calm mode runs an endless simulation.
            sim = new GameSim(City, seed) { Endless = gameMode == Mode.Calm };
            gameSeed = seed;
            hud.OverPlace = null;
            simClock = 0;
            selected = null;
            // Clears tool, pins, undo, menu, drawing, effects and alarm, so nothing refers to the
            // old game's lines or stops.
            Disarm();
            pinned.Clear();
            undo.Clear();
            hud.CloseMenu();
            hud.OverNewBest = false;
            hud.OverUnlocked = null;
            mode = Drawing.None;
            view.ClearFx();
            alarmSince = -1f;
            pendingSince = overSince = -1f;
            // snap jumps the camera; without it the camera glides.
            FrameCamera(snap);
        }

        // pause pressed again goes back to the speed from before it
        void SetSpeed(int index)
        {
            // Pressing pause while paused goes back: from 2×, pause gives 0, and pause again gives
            // 2.
            if (index == 0 && speed == 0) index = speedBeforePause;
            if (index != 0) speedBeforePause = index;
            speed = index;
        }

        void Update()
        {
            // Capped at 0.1 s, so a half-second stall advances the game 0.1 s times the speed.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);

            // Tracks the worst frame after frame 2 and within 6 s of start, then logs it once.
            if (worstFrame >= 0 && Time.frameCount > 2 && Time.realtimeSinceStartup < 6f)
                worstFrame = Mathf.Max(worstFrame, Time.unscaledDeltaTime);
            else if (worstFrame > 0) {
                Debug.Log("Calritia first frames: worst " + (worstFrame * 1000f).ToString("0") + " ms, " + Time.frameCount
                    + " frames in " + Time.realtimeSinceStartup.ToString("0.0") + " s");
                worstFrame = -1f;
            }

            // Music follows the game only while it runs and no sheet or help stands open.
            music.Tick(dt, onTitle ? null : sim, speed > 0 && !shell.SheetOpen && !hud.HelpOpen);
            if (onTitle) { TitleUpdate(); return; }

            if (!shell.SheetOpen && KeysLive) {
                if (Input.GetKeyDown(KeyCode.Space)) SetSpeed(0);
                if (Input.GetKeyDown(KeyCode.Alpha1)) SetSpeed(1);
                if (Input.GetKeyDown(KeyCode.Alpha2)) SetSpeed(2);
                if (Input.GetKeyDown(KeyCode.T)) ToggleTheme(false);
                if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                    && Input.GetKeyDown(KeyCode.Z))
                    UndoLast();
            }
            // Escape closes the nearest layer first: settings, then pause, then any draft, tool,
            // selection, menu or help, and only then opens the pause sheet.
            if (KeysLive && Input.GetKeyDown(KeyCode.Escape)) {
                if (shell.SettingsOpen) shell.ShowSettings(false, false);
                else if (shell.PauseOpen) shell.ShowPause(false);
                else if (mode != Drawing.None || tool != 0 || selected != null || hud.MenuOpen || hud.HelpOpen) {
                    mode = Drawing.None;
                    selected = null;
                    Disarm();
                    hud.CloseMenu();
                    hud.CloseHelp();
                } else if (!sim.GameOver && sim.Pending == null) shell.ShowPause(true);
            }

            // The specimen replaces play entirely.
            if (specimen) { Specimen(); return; }
            if (auto) AutoPlay();
            if (dragTest) ScriptPointer();

            // Help or any sheet open stops the simulation outright, whatever the speed buttons
            // say; a proof run with -calritiaSpeed overrides the chosen speed, but the shell walk
            // only does so while its bot is playing.
            float simDt = hud.HelpOpen || shell.SheetOpen ? 0f
                : dt * (auto && autoSpeed > 0 && (!shellTest || tourPlaying) ? autoSpeed : SpeedSteps[speed]);
            // Double speed at 16 ms frames adds 0.032 s a frame; the second frame reaches 0.064,
            // one step runs and 0.014 carries over.
            simClock += simDt;
            while (simClock >= SimStep) {
                sim.Step(SimStep);
                simClock -= SimStep;
            }

            // Sim events are sounded and drawn once, then cleared below.
            foreach (var e in sim.Events) {
                sound.Play(e);
                if (e.Type == SimEventType.StationOpened)
                    view.Pulses.Add(Pulse.Ring(MapView.V(e.Station.Pos), Pal.Cream, 0.36f, 0.07f, 0.5f, 0.6f));
                if (e.Type == SimEventType.GameOver) {
                    lostAt = Time.unscaledTime;
                    // Read before the report, so an unlock made by this very score is noticed.
                    bool wasLocked = cityIndex + 1 < cities.Length && !Shell.Unlocked(cities, cityIndex + 1);
                    hud.OverNewBest = Prefs.Report(City.Id, gameMode, sim.Delivered);
                    scores.Report(City.Id, gameMode, sim.Delivered, sim.Week, sim.Time, sim.Stations.Count, sim.ActiveLineCount, gameSeed);
                    hud.OverUnlocked = wasLocked && Shell.Unlocked(cities, cityIndex + 1) ? cities[cityIndex + 1].Name : null;
                }
                // A loss or a week's end drops any draft, tool and menu.
                if (e.Type == SimEventType.GameOver || e.Type == SimEventType.WeekEnded) {
                    mode = Drawing.None;
                    Disarm();
                    hud.CloseMenu();
                }
            }
            sim.Events.Clear();
            // The alarm runs only while the simulation moves and play is possible.
            Alarm(dt, simDt > 0 && !sim.GameOver && sim.Pending == null);

            // the pointer, as this run has it: the script's on a proof run, the machine's otherwise
            Vector2 pointer = dragTest ? scriptPointer : (Vector2)cam.ScreenToWorldPoint(Input.mousePosition);
            // An auto run puts its screen pointer far off-screen, so nothing on the desk reacts to
            // it.
            Vector2 screen = dragTest ? (Vector2)cam.WorldToScreenPoint(scriptPointer) : auto ? new Vector2(-9999, 9999) : (Vector2)Input.mousePosition;
            bool overUi = dragTest ? scriptOverUi : hud.PointerOverUi;
            bool held = dragTest ? scriptHeld : Input.GetMouseButton(0);
            // The script's press and release are the edges of scriptHeld; a press over the desk
            // does not count.
            bool released = dragTest ? !scriptHeld && scriptWasHeld : Input.GetMouseButtonUp(0);
            bool pressed = (dragTest ? scriptHeld && !scriptWasHeld : Input.GetMouseButtonDown(0)) && !overUi;
            scriptWasHeld = scriptHeld;
            lastPointer = pointer;
            bool playable = !sim.GameOver && sim.Pending == null;

            // a tram let go where it was picked up was only clicked
            if (lifted != null && !liftLeft && Vector2.Distance(pointer, liftedFrom) > 0.35f) liftLeft = true;
            if (lifted != null && released && !liftLeft) Disarm();

            if (!overUi) {
                bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                // A right click, or Ctrl with a press, opens the menu instead of pressing; the
                // drag test never does this.
                if (!dragTest && (Input.GetMouseButtonDown(1) || (pressed && ctrl))) {
                    pressed = false;
                    Disarm();
                    if (playable) OpenMenu(pointer, Input.mousePosition);
                }
                // An armed tool applies on release after 0.15 s armed; a carried tram released
                // over the dock goes to the reserve.
                if (playable && tool != 0 && released && Time.unscaledTime - toolArmedAt > 0.15f) ApplyTool(pointer);
            } else if (playable && lifted != null && released && hud.OverDock(screen) && Time.unscaledTime - toolArmedAt > 0.15f)
                ReturnLifted();

            if (playable && pressed) Press(pointer);
            if (mode != Drawing.None) {
                // A loss or a choice cuts a draft off without committing it.
                if (!playable) mode = Drawing.None;
                else if (held) Drag(pointer);
                else Release();
            }
            // Drops references to a line that became inactive or a tram taken off its line.
            if (selected != null && !selected.Active) selected = null;
            if (lifted != null && !lifted.Line.Trams.Contains(lifted)) Disarm();

            // what the armed tool would land on, and whether it fits there
            Line target = null;
            Station hubAt = null;
            bool fits = false, toDepot = false;
            // A carried tram fits over the dock or over another line with room; it goes to the
            // depot over the dock or over nothing that is not its own line.
            if (tool != 0 && playable && lifted != null) {
                bool overDock = hud.OverDock(screen);
                bool home = false;
                if (!overUi) target = LiftTarget(lifted, pointer, out home);
                fits = overDock || (target != null && target.Trams.Count < GameSim.MaxTramsPerLine);
                toDepot = overDock || (!overUi && target == null && !home);
            } else if (tool != 0 && playable && !overUi) {
                // The hub tool fits a stop that is not yet a hub while hubs remain.
                if (tool == 3) {
                    hubAt = view.HitStation(sim, pointer, 0.46f);
                    fits = hubAt != null && !hubAt.Hub && sim.HubsFree > 0;
                } else {
                    target = LineAt(pointer);
                    // The tram tool needs a free tram and room on the line; the carriage tool a
                    // free carriage and a tram below the carriage cap.
                    fits = target != null && (tool == 1 ? sim.TramsFree > 0 && target.Trams.Count < GameSim.MaxTramsPerLine
                                                        : sim.CarriagesFree > 0 && target.Trams.Exists(t => t.Carriages < GameSim.MaxCarriages));
                }
            }

            Line drafting = DrawDraft(pointer, held);
            // The unspent sim clock (0 to 0.05 s) lets drawing run ahead of the last step; frozen
            // play gets no lead.
            view.Lead = noLead || sim.GameOver || sim.Pending != null ? 0f : simClock;
            view.Draw(sim, selected, drafting, dt, target, hubAt, fits, lifted);
            if (auto) MotionProbe(simDt);
            toastTimer -= dt;
            int coach = CoachStep(playable);
            FrameCamera(false);
            // Once a rank has come back for the lost game, its place is written on the over
            // screen.
            if (sim.GameOver && scores.Last != null && scores.Last.rank > 0)
                hud.OverPlace = L.PlaceOf(scores.Last.rank, scores.Last.total);

            var frame = new HudFrame {
                Selected = selected,
                Speed = speed,
                Tool = tool,
                Fits = fits,
                MapBusy = mode != Drawing.None,
                OverReady = sim.GameOver && Time.unscaledTime - lostAt >= LostLook,
                Lifted = lifted != null,
                ToDepot = toDepot,
                Toast = toastTimer > 0 ? toast : null,
                Coach = coach >= 0 ? L.Coach[coach] : null,
                CallDock = coach == 2,
                Pointer = screen,
                Arrows = view.Handles,
            };
            hud.Refresh(sim, cam, in frame, dt);
            if (shotDir != null) Capture();
        }

        /// <summary>The crowding alarm: the fuller the worst stop, the faster it ticks,
        /// and every crowded stop beats with it.</summary>
        void Alarm(float dt, bool running)
        {
            if (!running) return;
            // Paused time does not count towards the next tick.
            if (alarmSince >= 0) alarmSince += dt;
            float worst = 0;
            foreach (var s in sim.Stations)
                if (s.Over) worst = Mathf.Max(worst, MapView.Crowding(s));
            if (worst < MapView.WarnFrom) {
                // Below the warning level the alarm idles, resetting only after a full slowest
                // beat, so brief dips do not restart it early.
                if (alarmSince > SlowestBeat) alarmSince = -1f;
                return;
            }
            bool urgent = worst >= MapView.UrgentFrom;
            // Urgent ticks run from 0.6 s down to 0.36 s as crowding nears 1, warnings from 1.2 s
            // to 0.7 s; urgent crowding halfway between UrgentFrom and 1 ticks every 0.48 s.
            float period = urgent ? Mathf.Lerp(0.6f, 0.36f, Mathf.InverseLerp(MapView.UrgentFrom, 1f, worst))
                                  : Mathf.Lerp(SlowestBeat, 0.7f, Mathf.InverseLerp(MapView.WarnFrom, MapView.UrgentFrom, worst));
            // An idle alarm (−1) ticks at once.
            if (alarmSince >= 0 && alarmSince < period) return;
            alarmSince = 0;
            sound.Warn(urgent);
            if (urgent) urgentTicks++;
            else warnTicks++;
            // Every over stop at warning level beats with the tick.
            foreach (var s in sim.Stations) {
                float crowding = MapView.Crowding(s);
                if (s.Over && crowding >= MapView.WarnFrom) view.Beat(s, crowding >= MapView.UrgentFrom);
            }
        }

        void Toast(string text)
        {
            toast = text;
            // The message shows for 2.2 s.
            toastTimer = 2.2f;
        }

        void CoachDid(int step)
        {
            // Step 2 is bit 4; an already set bit changes nothing.
            int bit = 1 << step;
            if ((coachDone & bit) != 0) return;
            coachDone |= bit;
            if (Remember) PlayerPrefs.SetInt(CoachKey, coachDone);
        }

        // the first coach step not yet done, if it can be done right now
        int CoachStep(bool playable)
        {
            // No hint during a loss, a choice or the rules page.
            if (!playable || hud.HelpOpen) return -1;
            for (int step = 0; step < L.Coach.Length; step++) {
                if ((coachDone & (1 << step)) != 0) continue;
                // Hints go strictly in order: a step that cannot be done yet hides every later one
                // too.
                if (step == 1 && view.Handles.Count == 0) return -1;
                if (step == 2 && (sim.TramsFree == 0 || sim.ActiveLineCount == 0)) return -1;
                return step;
            }
            return -1;
        }

        void BeginExtend(Line line, int end)
        {
            mode = Drawing.Extend;
            editLine = line;
            selected = line;
            draft.Clear();
            draft.AddRange(line.Stops);
            // Reversed for the first end, so new stops are always appended: stops A, B, C from end
            // 0 become C, B, A.
            if (end == 0) draft.Reverse();
            draftLoop = false;
        }

        void Press(Vector2 pointer)
        {
            // An armed tool is applied on press as well as on release.
            if (tool != 0) { ApplyTool(pointer); return; }
            pressStation = null;
            // An arrow press comes before a stop press, so an arrow over a stop extends.
            if (view.HitHandle(pointer, out Handle handle)) {
                BeginExtend(handle.Line, handle.End);
                return;
            }
            Station station = view.HitStation(sim, pointer, 0.46f);
            pressStation = station;
            if (station != null) {
                // While a line is free, a stop press starts a new line.
                Line free = sim.FreeLine();
                if (free != null) {
                    mode = Drawing.New;
                    editLine = free;
                    draft.Clear();
                    draft.Add(station);
                    draftLoop = false;
                    return;
                }
                // Otherwise a stop at the end of an open line extends it, and any other stop is
                // pinned.
                foreach (var line in sim.Lines) {
                    if (!line.Active || line.Loop) continue;
                    if (line.Stops[0] == station) { BeginExtend(line, 0); return; }
                    if (line.Stops[line.Stops.Count - 1] == station) { BeginExtend(line, 1); return; }
                }
                TogglePin(station);
                return;
            }
            Tram tram = view.HitTram(sim, pointer);
            if (tram != null) {
                // Pressing a tram lifts it and arms the tram tool, so its release goes through
                // ApplyTool.
                lifted = tram;
                liftedFrom = pointer;
                liftLeft = false;
                tool = 1;
                toolArmedAt = Time.unscaledTime;
                return;
            }
            // Track within 0.2 starts an insert on that segment; a press on nothing clears the
            // selection.
            if (view.HitSegment(sim, pointer, out Line hit, out int seg, 0.2f)) {
                mode = Drawing.Insert;
                editLine = hit;
                selected = hit;
                insertSeg = seg;
                insertHover = null;
                return;
            }
            selected = null;
        }

        void Disarm()
        {
            tool = 0;
            lifted = null;
        }

        void ApplyTool(Vector2 pointer)
        {
            // Copied first, since Disarm clears both.
            int used = tool;
            Tram carried = lifted;
            Disarm();
            if (carried != null) {
                Line target = LiftTarget(carried, pointer, out bool home);
                // Over its own line the tram stays; with no target it goes to the reserve.
                if (!home) PutDown(carried, target);
                return;
            }
            if (used == 3) {
                Station station = view.HitStation(sim, pointer, 0.46f);
                // A hub that cannot be made shows a toast.
                if (station != null && !sim.MakeHub(station)) Toast(L.NoHub);
                return;
            }
            Line line = LineAt(pointer);
            if (line == null) return;
            selected = line;
            if (used == 1) {
                // Placing a tram completes the third coach step.
                if (sim.AddTram(line)) CoachDid(2);
                else Toast(L.NoTramFit);
            }
            if (used == 2 && !sim.AddCarriage(line)) Toast(L.NoCarriageFit);
        }

        // the line under the pointer: its track, or else a stop on it - the selected line first
        Line LineAt(Vector2 pointer)
        {
            // Track within 0.4 wins; on a stop the selected line comes first, then the
            // lowest-numbered line through it.
            if (view.HitSegment(sim, pointer, out Line hit, out int _, 0.4f)) return hit;
            Station station = view.HitStation(sim, pointer, 0.46f);
            if (station == null) return null;
            if (selected != null && selected.Stops.Contains(station)) return selected;
            foreach (var line in sim.Lines)
                if (line.Stops.Contains(station)) return line;
            return null;
        }

        /// <summary>Which other line a lifted tram would land on here; <paramref name="home"/>
        /// says it is still over its own line.</summary>
        Line LiftTarget(Tram tram, Vector2 pointer, out bool home)
        {
            home = false;
            Station station = view.HitStation(sim, pointer, 0.46f);
            if (station != null) {
                // Over a stop, another line through it wins, the selected one first; a stop shared
                // with the tram's own line still targets the other line.
                if (selected != null && selected != tram.Line && selected.Stops.Contains(station)) return selected;
                foreach (var line in sim.Lines)
                    if (line != tram.Line && line.Stops.Contains(station)) return line;
            }
            if (view.HitSegment(sim, pointer, out Line hit, out int _, 0.4f)) {
                // Over track, its own line is home and gives no target.
                home = hit == tram.Line;
                return home ? null : hit;
            }
            // Over a stop only its own line serves, it is home; over nothing it is neither.
            home = station != null && tram.Line.Stops.Contains(station);
            return null;
        }

        void ReturnLifted()
        {
            Tram carried = lifted;
            Disarm();
            if (carried != null) PutDown(carried, null);
        }

        // takes the tram off its line and, with a target, puts it on that one with its carriages
        void PutDown(Tram tram, Line target)
        {
            // A full target keeps the tram where it was.
            if (target != null && target.Trams.Count >= GameSim.MaxTramsPerLine) { Toast(L.LineFull); return; }
            int carriages = tram.Carriages;
            // Without a target the removal alone returns the tram to the reserve.
            if (!sim.RemoveTram(tram) || target == null || !sim.AddTram(target)) return;
            Tram placed = target.Trams[target.Trams.Count - 1];
            // Carriages follow only as far as the reserve holds them: a tram with 1 carriage and 1
            // free carries it over.
            int moved = Mathf.Min(carriages, sim.CarriagesFree);
            placed.Carriages += moved;
            sim.CarriagesFree -= moved;
            selected = target;
        }

        void OpenMenu(Vector2 pointer, Vector2 screen)
        {
            var items = new List<MenuItem>();
            // Stop menu: a hub entry and one remove entry per line through the stop.
            Station station = view.HitStation(sim, pointer, 0.46f);
            if (station != null) {
                items.Add(new MenuItem {
                    Label = L.MenuHub + "  ·  " + sim.HubsFree,
                    Enabled = sim.HubsFree > 0 && !station.Hub,
                    Act = () => sim.MakeHub(station),
                });
                foreach (var line in sim.Lines)
                    if (line.Stops.Contains(station))
                        items.Add(new MenuItem {
                            Label = L.MenuRemoveStop,
                            Dot = Pal.Lines[line.Id],
                            Enabled = true,
                            Danger = true,
                            Act = () => RemoveStop(line, station),
                        });
            } else if (view.HitSegment(sim, pointer, out Line line, out int _, 0.3f)) {
                selected = line;
                bool roomForCarriage = line.Trams.Exists(t => t.Carriages < GameSim.MaxCarriages);
                items.Add(new MenuItem {
                    Label = L.MenuAddTram + "  ·  " + sim.TramsFree,
                    Dot = Pal.Lines[line.Id],
                    Enabled = sim.TramsFree > 0 && line.Trams.Count < GameSim.MaxTramsPerLine,
                    Act = () => sim.AddTram(line),
                });
                items.Add(new MenuItem {
                    Label = L.MenuAddCarriage + "  ·  " + sim.CarriagesFree,
                    Dot = Pal.Lines[line.Id],
                    Enabled = sim.CarriagesFree > 0 && roomForCarriage,
                    Act = () => sim.AddCarriage(line),
                });
                items.Add(new MenuItem {
                    Label = L.MenuRemoveTram,
                    Dot = Pal.Lines[line.Id],
                    Enabled = line.Trams.Count > 0,
                    Act = () => sim.RemoveTram(line),
                });
                items.Add(new MenuItem {
                    Label = L.MenuDeleteLine,
                    Dot = Pal.Lines[line.Id],
                    Enabled = true,
                    Danger = true,
                    Act = () => Edit(line, new Station[0], false),
                });
            } else return;
            hud.ShowMenu(screen, items);
        }

        // every change of a line's stops goes through here, so it can be undone
        bool Edit(Line line, IReadOnlyList<Station> stops, bool loop)
        {
            // Snapshot taken before the change; a rejected change leaves no undo entry.
            var before = new Undo { Line = line, Stops = line.Stops.ToArray(), Loop = line.Loop };
            if (!sim.SetStops(line, stops, loop)) return false;
            undo.Add(before);
            // Keeps at most 30 undos, dropping the oldest.
            if (undo.Count > 30) undo.RemoveAt(0);
            return true;
        }

        void UndoLast()
        {
            // No undo during a loss or a pending choice.
            if (undo.Count == 0 || sim.GameOver || sim.Pending != null) return;
            var last = undo[undo.Count - 1];
            undo.RemoveAt(undo.Count - 1);
            mode = Drawing.None;
            Disarm();
            // The entry is used up whether or not its stops can be set back.
            if (sim.SetStops(last.Line, last.Stops, last.Loop)) {
                selected = last.Line.Active ? last.Line : null;
                Toast(L.Undone);
                return;
            }
            Toast(L.NoBridge);
        }

        // a line left with one stop is no line at all
        void RemoveStop(Line line, Station station)
        {
            var stops = new List<Station>(line.Stops);
            // Removes the first match; fewer than two left deletes the line.
            stops.Remove(station);
            if (stops.Count < 2) stops.Clear();
            // A loop stays a loop only with three stops or more: removing B from loop A, B, C
            // leaves the open line A, C.
            if (!Edit(line, stops, line.Loop && stops.Count >= 3)) Toast(L.NoBridge);
        }

        void Drag(Vector2 pointer)
        {
            Station station = view.HitStation(sim, pointer, 0.46f);
            // Insert keeps a stop only if the line with it could be set; otherwise it toasts.
            if (mode == Drawing.Insert) {
                insertHover = null;
                if (station == null || editLine.Stops.Contains(station)) return;
                BuildInsert(station);
                if (sim.CanSetStops(editLine, preview, editLine.Loop)) insertHover = station;
                else Toast(L.NoBridge);
                return;
            }
            if (station == null) return;
            int count = draft.Count;
            if (draftLoop) {
                // back over the last stop opens the loop again
                if (station == draft[count - 1]) draftLoop = false;
                return;
            }
            if (station == draft[count - 1]) return;
            // Going back over the previous stop takes the last one off.
            if (count >= 2 && station == draft[count - 2]) {
                draft.RemoveAt(count - 1);
                return;
            }
            // Returning to the first stop with three or more closes a loop, if allowed.
            if (count >= 3 && station == draft[0]) {
                if (sim.CanSetStops(editLine, draft, true)) draftLoop = true;
                else Toast(L.NoBridge);
                return;
            }
            if (draft.Contains(station)) return;
            draft.Add(station);
            // Each new stop is checked at once and dropped with a toast when the line could not be
            // set.
            if (!sim.CanSetStops(editLine, draft, false)) {
                draft.RemoveAt(draft.Count - 1);
                Toast(L.NoBridge);
            }
        }

        /// <summary>The line's full stop list with this stop at that position - what the
        /// line would be once the stop is dropped there, however the drop goes about it.</summary>
        void BuildInsert(Station station)
        {
            preview.Clear();
            preview.AddRange(editLine.Stops);
            // Stops A, B, C with insertSeg 1 give A, B, X, C; a loop's closing segment (index 2)
            // gives A, B, C, X.
            preview.Insert(insertSeg + 1, station);
        }

        void TogglePin(Station station)
        {
            if (!pinned.Remove(station)) pinned.Add(station);
        }

        void Release()
        {
            // pressed on a stop and let go on it without drawing anything: a pin, not a line
            if (((mode == Drawing.New && draft.Count == 1) || (mode == Drawing.Extend && draft.Count == editLine.Stops.Count))
                && pressStation != null && view.HitStation(sim, lastPointer, 0.46f) == pressStation) {
                TogglePin(pressStation);
                mode = Drawing.None;
                return;
            }
            if (mode == Drawing.Insert) {
                if (insertHover != null) {
                    BuildInsert(insertHover);
                    Edit(editLine, preview, editLine.Loop);
                }
            } else if (draft.Count >= 2) {
                int before = editLine.Stops.Count;
                if (Edit(editLine, draft, draftLoop)) {
                    selected = editLine;
                    if (mode == Drawing.New) CoachDid(0);
                    if (mode == Drawing.Extend && editLine.Stops.Count > before) CoachDid(1);
                    // A committed line without trams gets a toast.
                    if (editLine.Trams.Count == 0) Toast(L.NoTram);
                }
            } else if (mode == Drawing.Extend) {
                Edit(editLine, new Station[0], false);
                selected = null;
            }
            mode = Drawing.None;
        }

        // draws the line being drawn; returns the line the draft stands in for, if any
        Line DrawDraft(Vector2 pointer, bool held)
        {
            loose.Clear();
            if (mode == Drawing.New || mode == Drawing.Extend) {
                // An open draft trails loose track from its last stop to the pointer.
                if (!draftLoop) loose.Add(MapView.V(draft[draft.Count - 1].Pos));
                view.DrawDraft(draft, draftLoop, Pal.Lines[editLine.Id], loose, pointer);
                return mode == Drawing.Extend ? editLine : null;
            }
            if (mode == Drawing.Insert) {
                if (insertHover != null) {
                    BuildInsert(insertHover);
                    view.DrawDraft(preview, editLine.Loop, Pal.Lines[editLine.Id], null, pointer);
                    return editLine;
                }
                // Without a fitting stop, while held, loose track runs from both ends of the
                // segment to the pointer; the modulo wraps a loop's closing segment.
                if (!held || insertSeg >= editLine.SegmentCount) return null;
                loose.Add(MapView.V(editLine.Stops[insertSeg].Pos));
                loose.Add(MapView.V(editLine.Stops[(insertSeg + 1) % editLine.Stops.Count].Pos));
                view.DrawDraft(null, false, Pal.Lines[editLine.Id], loose, pointer);
                return null;
            }
            view.ClearDraft();
            return null;
        }

        void TitleKeys()
        {
            // Escape closes the top sheet first: naming, then support, then settings.
            if (Input.GetKeyDown(KeyCode.Escape) && shell.NameOpen) { shell.ShowNaming(false); return; }
            if (Input.GetKeyDown(KeyCode.Escape) && shell.SupportOpen) { shell.ShowSupport(false); return; }
            if (Input.GetKeyDown(KeyCode.Escape) && shell.SettingsOpen) { shell.ShowSettings(false, false); return; }
            if (shell.SheetOpen) return;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) StartPlay();
            // Arrows step through cities, clamped at both ends.
            if (Input.GetKeyDown(KeyCode.DownArrow)) PickCity(Mathf.Min(cityIndex + 1, cities.Length - 1));
            if (Input.GetKeyDown(KeyCode.UpArrow)) PickCity(Mathf.Max(cityIndex - 1, 0));
        }

        void TitleUpdate()
        {
            shell.Tick();
            if (shell.WelcomeOpen) {
                // Any key closes the welcome card; title keys work only after it is gone.
                if (KeysLive && Input.anyKeyDown) shell.CloseWelcome();
            } else if (KeysLive) TitleKeys();
            if (auto) AutoPlay();
            view.DrawPreview(City);
            FrameCamera(false);
            if (shotDir != null) Capture();
        }

        /// <summary>Keeps the whole city in view: on the title the map sits to the right of
        /// the page, and just after a loss the camera leans in on the stop that gave way.</summary>
        void FrameCamera(bool snap)
        {
            // Bounds start inverted, so the first stop sets them.
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = -min;
            float leftShare = 0f;
            if (onTitle) {
                // The title frames the city's stop definitions with a 1.2 margin and leaves 40 %
                // of the width for the page.
                foreach (var def in City.Stations) {
                    Vector2 p = MapView.V(def.Pos);
                    min = Vector2.Min(min, p);
                    max = Vector2.Max(max, p);
                }
                min -= new Vector2(1.2f, 1.2f);
                max += new Vector2(1.2f, 1.2f);
                leftShare = 0.4f;
            } else {
                foreach (var s in sim.Stations) {
                    Vector2 p = MapView.V(s.Pos);
                    min = Vector2.Min(min, p);
                    max = Vector2.Max(max, p);
                }
                // Play frames the live stations with more room below (3.1) and to the right (2.4).
                min -= new Vector2(1.5f, 3.1f);
                max += new Vector2(2.4f, 2.1f);
            }
            Vector2 centre = (min + max) * 0.5f;
            bool lookBack = !onTitle && sim.GameOver && !snap && Time.unscaledTime - lostAt < LostLook;
            // Just after a loss the centre leans 70 % towards the failed stop.
            if (lookBack) centre = Vector2.Lerp(centre, MapView.V(sim.FailedStation.Pos), 0.7f);
            // Half the height or the width scaled to the usable share, at least 3.6: 20×10 bounds
            // at 16:9 on the title give 10 / (1.78 · 0.6) = 9.4.
            float size = Mathf.Max(3.6f, Mathf.Max((max.y - min.y) * 0.5f, (max.x - min.x) * 0.5f / (cam.aspect * (1f - leftShare))));
            if (lookBack) size = Mathf.Max(3.6f, size * 0.62f);
            // The camera moves left by the page's share, so the city sits to the right: 0.4 · 1.78
            // · 9.4 ≈ 6.7 units.
            Vector3 target = new Vector3(centre.x - leftShare * cam.aspect * size, centre.y, -10f);
            if (snap) {
                cam.transform.position = target;
                cam.orthographicSize = size;
                camVelocity = Vector3.zero;
                sizeVelocity = 0f;
                return;
            }
            float step = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            // The look back settles in 0.5 s; normal framing takes 0.9 s.
            float smooth = lookBack ? 0.5f : 0.9f;
            cam.transform.position = Vector3.SmoothDamp(cam.transform.position, target, ref camVelocity, smooth, 100f, step);
            cam.orthographicSize = Mathf.SmoothDamp(cam.orthographicSize, size, ref sizeVelocity, smooth, 100f, step);
        }
    }
}
