/*
 * Builds one canvas holding the game's outer screens and keeps them in step with the chosen city,
 * the chosen mode, the saved preferences and the online scores. The constructor creates every part
 * up front. The welcome and title start hidden, and each later Show method only toggles a part on
 * or off and repaints it. Buttons mostly hand the player's choice to the public Action fields,
 * which the owner must assign before the first press; only the sheet-opening buttons are handled
 * here. Shell does not change the selection by itself: the owner answers OnCity or OnMode by
 * calling Select, which repaints through Mark. The owner also calls Tick repeatedly so the
 * leaderboard is rebuilt whenever Scores.Version moves.
 */
using System;
using System.Collections.Generic;
using Calritia.Sim;
using UnityEngine;
using UnityEngine.UI;

namespace Calritia.Game
{
    /// <summary>The screens around a round: the welcome, the title with its cities, modes and
    /// board, and the sheets for settings, support, the player's name and pause.</summary>
    public sealed class Shell
    {
        /// <summary>
        /// When true, Unlocked reports every city open, so Mark hides every lock and never disables
        /// the play button.
        /// </summary>
        public static bool UnlockAll;
        /// <summary>
        /// Defaults to Application.OpenURL, but any code may replace it; the support sheet's link
        /// button calls whatever the field holds at the moment of the press.
        /// </summary>
        public static Action<string> OpenLink = Application.OpenURL;

        /// <summary>The first city is always open; each next one once the city before it has
        /// reached Cities.UnlockAt.</summary>
        public static bool Unlocked(CityDef[] cities, int index) =>
            UnlockAll || index == 0 || Prefs.Top(cities[index - 1].Id) >= Cities.UnlockAt;

        /// <summary>
        /// Gets the typed name and a reply callback; Save passes Named, so the owner must answer
        /// with null to close the sheet, or with a reason string to show under the field.
        /// </summary>
        public Action<string, Action<string>> OnRename;
        /// <summary>
        /// OnCity receives the pressed row's index and OnLanguage the picked option's index;
        /// neither moves the highlight here, since the title repaints only when Select is called
        /// and the language row repaints from L.Lang.
        /// </summary>
        public Action<int> OnCity, OnLanguage;
        /// <summary>
        /// The i-th mode knob sends (Mode)i, so the knob order follows the enum's numeric values.
        /// </summary>
        public Action<Mode> OnMode;
        /// <summary>
        /// Each button lambda invokes its field directly, so a field left null throws
        /// NullReferenceException when its button is pressed.
        /// </summary>
        public Action OnPlay, OnResume, OnRestart, OnHelp, OnTitle, OnQuit, OnLook, OnVolume;
        /// <summary>
        /// Gets true when index 1 of L.OnOff is picked.
        /// </summary>
        public Action<bool> OnFullscreen;

        /// <summary>
        /// Normalised anchor points: top centre, top-left corner and centre.
        /// </summary>
        static readonly Vector2 Top = new Vector2(0.5f, 1f), TopLeft = new Vector2(0f, 1f), Mid = new Vector2(0.5f, 0.5f);

        readonly CityDef[] cities;
        readonly Scores scores;
        readonly Canvas canvas;
        /// <summary>
        /// Each screen is a GameObject shown or hidden with SetActive; the *Open properties below
        /// read activeSelf.
        /// </summary>
        readonly GameObject welcome, title, board, pause, settings, support, naming;
        /// <summary>
        /// Exactly three mode knobs; a knob's index doubles as the Mode value it selects.
        /// </summary>
        readonly Image[] rows, locks, modes = new Image[3];
        readonly Text[] names, bests;
        /// <summary>
        /// One array per settings row, sized by Choice to that row's options. MarkSettings indexes
        /// these rows in the order language, look, music, sounds, fullscreen, so the Choice rows
        /// must keep that order.
        /// </summary>
        readonly Image[][] segments = new Image[5][];
        readonly Image play, namePill;
        readonly Text modeText, problem;
        /// <summary>
        /// The three welcome labels' entrances, replayed by each ShowWelcome.
        /// </summary>
        readonly Enter[] hello;
        /// <summary>
        /// all holds every title part's entrance; byCity holds only the parts registered with
        /// dependsOnCity (the play button and the board), which ShowTitle replays for any entrance
        /// other than All and None.
        /// </summary>
        readonly List<Enter> all = new List<Enter>(), byCity = new List<Enter>();
        /// <summary>
        /// Container for the drawn leaderboard lines; BuildBoard destroys it and makes a new one on
        /// each rebuild.
        /// </summary>
        RectTransform boardRows;
        /// <summary>
        /// version is the Scores.Version the board was last built from, and Tick compares against
        /// it.
        /// </summary>
        int city, version;
        Mode mode;

        public bool WelcomeOpen => welcome.activeSelf;
        public bool TitleOpen => title.activeSelf;
        public bool PauseOpen => pause.activeSelf;
        public bool SettingsOpen => settings.activeSelf;
        public bool SupportOpen => support.activeSelf;
        public bool NameOpen => naming.activeSelf;
        /// <summary>
        /// Only the four overlay sheets count here, not the welcome or the title.
        /// </summary>
        public bool SheetOpen => PauseOpen || SettingsOpen || SupportOpen || NameOpen;
        /// <summary>
        /// True only while settings is open and was opened from pause; the Done button reads it to
        /// reopen pause.
        /// </summary>
        public bool SettingsFromPause { get; private set; }
        /// <summary>
        /// Number of top-list lines drawn by the last build; 0 when the board is hidden, still
        /// waiting or empty.
        /// </summary>
        public int BoardShown { get; private set; }
        /// <summary>
        /// Hidden when scores are off, in Calm mode, or when scores reports this city and mode as
        /// unreachable.
        /// </summary>
        public bool BoardVisible => scores.On && mode != Mode.Calm && !scores.Unreachable(cities[city].Id, mode);

        public RectTransform WelcomeRect { get; }
        public RectTransform PlayRect => play.rectTransform;
        public RectTransform TitleSettingsRect { get; }
        public RectTransform SupportPillRect { get; }
        /// <summary>
        /// Null when scores.On was false at construction, because the name pill is then never made.
        /// </summary>
        public RectTransform NamePillRect => namePill == null ? null : namePill.rectTransform;
        public RectTransform SettingsDoneRect { get; }
        public RectTransform SupportLinkRect { get; }
        public RectTransform SupportCloseRect { get; }
        public RectTransform NameSaveRect { get; }
        public RectTransform ResumeRect { get; }
        public InputField NameField { get; }
        public RectTransform RowRect(int i) => rows[i].rectTransform;
        public RectTransform ModeRect(int i) => modes[i].rectTransform;
        public RectTransform SegmentRect(int row, int option) => segments[row][option].rectTransform;

        public Shell(CityDef[] cities, int city, Mode mode, Scores scores)
        {
            this.cities = cities;
            this.city = city;
            this.mode = mode;
            this.scores = scores;
            canvas = Hud.MakeCanvas("Shell", 20);
            Transform root = canvas.transform;

            // the title: a page on the left, the map to its right, the pills in the corner
            title = Hud.Fill(Hud.Box(root, "Title", Mid, Mid, Vector2.zero, Vector2.zero)).gameObject;
            // Through the constructor the page keeps its anchorMax at the top-left given here, and
            // the next line moves anchorMin to the bottom-left, so the page spans the full height
            // at the left edge. The offsets then make it a 480-wide column, from x 20 to 500, with
            // 20 margins top and bottom.
            var page = Hud.Panel(title.transform, "Page", Pal.Alpha(Pal.Panel, 0.96f), 18, TopLeft, TopLeft, Vector2.zero, Vector2.zero).rectTransform;
            page.anchorMin = Vector2.zero;
            page.offsetMin = new Vector2(20, 20);
            page.offsetMax = new Vector2(500, -20);
            // The Part delays stagger the title's entrance: name at 0, tagline at 0.05, rows from
            // 0.08, play at 0.1, modes at 0.15, board at 0.16 and pills at 0.2.
            Part(Hud.Label(page, "Calritia", 40, Pal.Cream, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(24, -18), new Vector2(400, 50), true), 0f, false);
            Part(Hud.Label(page, L.Tagline, 15, Pal.Dim, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(26, -68), new Vector2(400, 22)), 0.05f, false);

            rows = new Image[cities.Length];
            locks = new Image[cities.Length];
            names = new Text[cities.Length];
            bests = new Text[cities.Length];
            for (int i = 0; i < cities.Length; i++) {
                // The for variable is a single captured variable, so without this copy every row's
                // lambda would see its final value, cities.Length.
                int index = i;
                // Rows are 34 high on a 36 step, so row 2 sits at y -180.
                var row = rows[i] = Hud.Panel(page, cities[i].Id, Pal.PanelHi, 8, TopLeft, TopLeft, new Vector2(16, -108 - i * 36), new Vector2(232, 34));
                Hud.Press(row, () => OnCity(index));
                names[i] = Hud.Label(row.transform, cities[i].Name, 16, Pal.Cream, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(10, -2), new Vector2(190, 20), true);
                bests[i] = Hud.Label(row.transform, "", 11, Pal.Dim, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(10, -19), new Vector2(218, 14));
                // The lock icon is pinned at the row's top-right corner, 8 in and 4 down.
                locks[i] = Hud.Panel(row.transform, "Locked", Pal.Dim, 0, Vector2.one, Vector2.one, new Vector2(-8, -4), new Vector2(14, 14));
                locks[i].sprite = Art.Icon(Art.Sign.Locked);
                locks[i].preserveAspect = true;
                // Keeps the icon out of pointer raycasts, so it does not catch presses in place of
                // the row beneath it.
                locks[i].raycastTarget = false;
                Hover.On(row, names[i].rectTransform);
                // The delay grows by 0.025 per row, so row 3 enters at 0.155.
                Part(row, 0.08f + i * 0.025f, false);
            }

            var modeBox = Hud.Box(page, "Modes", TopLeft, TopLeft, new Vector2(264, -108), new Vector2(200, 80));
            for (int i = 0; i < modes.Length; i++) {
                int picked = i;
                // Knobs 64 wide on a 68 step; the third starts at x 136 and ends at 200, the box's
                // width.
                modes[i] = Knob(modeBox, L.Modes[i], TopLeft, new Vector2(i * 68, 0), new Vector2(64, 32), 8, 13, () => OnMode((Mode)picked));
            }
            modeText = Hud.Label(modeBox, "", 12, Pal.Dim, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(2, -40), new Vector2(198, 40));
            Part(modeBox, 0.15f, false);
            play = Knob(page, L.Play, TopLeft, new Vector2(264, -190), new Vector2(200, 48), 12, 18, () => OnPlay());
            Part(play, 0.1f, true);

            var boardBox = Hud.Box(page, "Board", TopLeft, TopLeft, new Vector2(264, -262), new Vector2(200, 330));
            board = boardBox.gameObject;
            Hud.Label(boardBox, L.Leaders, 14, Pal.Cream, TextAnchor.UpperLeft, TopLeft, TopLeft, Vector2.zero, new Vector2(200, 20), true);
            Part(boardBox, 0.16f, true);

            // pills laid from the right edge leftwards, each as wide as its words
            float edge = -20f;
            // A local function that shares edge: each pill is placed at the current edge, sized to
            // its words by Fit, and then edge moves left by its width plus 10. With a 90-wide
            // first pill the second goes at -120, so Fit must run before edge is moved.
            Image Pill(string text, Action act)
            {
                var pill = Knob(title.transform, text, Vector2.one, new Vector2(edge, -20), new Vector2(0, 34), 17, 14, act);
                Paint(pill, Pal.Panel, Pal.Cream);
                Fit(pill);
                edge -= pill.rectTransform.sizeDelta.x + 10;
                Part(pill, 0.2f, false);
                return pill;
            }
            TitleSettingsRect = Pill(L.Settings, () => ShowSettings(true, false)).rectTransform;
            SupportPillRect = Pill(L.Support, () => ShowSupport(true)).rectTransform;
            // Decided once: if scores.On becomes true later, no name pill appears.
            if (scores.On) namePill = Pill(scores.Name, () => ShowNaming(true));

            var hi = Hud.Panel(root, "Welcome", Pal.Night, 0, Mid, Mid, Vector2.zero, Vector2.zero);
            WelcomeRect = Hud.Fill(hi.rectTransform);
            welcome = hi.gameObject;
            // A press anywhere on the welcome closes it and opens the title with the full
            // entrance.
            Hud.Press(hi, CloseWelcome);
            hello = new[] {
                Enter.On(Hud.Label(welcome.transform, "Calritia", 72, Pal.Cream, TextAnchor.MiddleCenter, Mid, Mid, new Vector2(0, 60), new Vector2(900, 100), true), 0.1f, 60f),
                Enter.On(Hud.Label(welcome.transform, L.Tagline, 22, Pal.Dim, TextAnchor.MiddleCenter, Mid, Mid, new Vector2(0, -10), new Vector2(900, 30)), 0.35f, 60f),
                Enter.On(Hud.Label(welcome.transform, L.PressAny, 16, Pal.Dim, TextAnchor.MiddleCenter, Mid, Mid, new Vector2(0, -150), new Vector2(900, 24)), 0.9f, 60f),
            };
            // Both start hidden; the owner opens the first screen with ShowWelcome or ShowTitle.
            welcome.SetActive(false);
            title.SetActive(false);

            // the sheets; settings comes after pause so that it opens over it
            pause = Sheet("Pause", 340, 400, out var card);
            Say(card, L.Paused, 24, Pal.Ink, -22, 32, true);
            // The pause buttons are 44 high and placed 52 apart, from -74 down to -334.
            ResumeRect = Do(card, L.Resume, -74, true, () => OnResume()).rectTransform;
            Do(card, L.Restart, -126, false, () => OnRestart());
            Do(card, L.HowTo, -178, false, () => OnHelp());
            // Pause is not closed here, so it stays beneath settings; fromPause lets Done bring it
            // back.
            Do(card, L.Settings, -230, false, () => ShowSettings(true, true));
            Do(card, L.ToCities, -282, false, () => OnTitle());
            Do(card, L.Quit, -334, false, () => OnQuit());

            settings = Sheet("Settings", 460, 420, out card);
            Say(card, L.Settings, 22, Pal.Ink, -22, 30, true);
            // Eleven volume steps labelled 0 to 10; the picked index is stored directly as the
            // level.
            var steps = new string[11];
            for (int i = 0; i < steps.Length; i++) steps[i] = i.ToString();
            // MarkSettings repaints this row from L.Lang right after the pick, so OnLanguage must
            // update it at once for the highlight to follow.
            Choice(card, 0, L.Language, L.LangNames, -72, i => OnLanguage(i));
            // OnLook takes no argument and is called only when the picked look differs from
            // Pal.IsNight, so pressing the look already shown does nothing. MarkSettings then
            // reads Pal.IsNight, so OnLook has to have flipped it by the time it returns.
            Choice(card, 1, L.Look, L.Looks, -118, i => { if ((i == 1) != Pal.IsNight) OnLook(); });
            Choice(card, 2, L.Music, steps, -164, i => { Prefs.Music = i; OnVolume(); });
            Choice(card, 3, L.Sounds, steps, -210, i => { Prefs.Sounds = i; OnVolume(); });
            // As with language, the highlight is repainted from Prefs.Fullscreen, so OnFullscreen
            // must set it.
            Choice(card, 4, L.Fullscreen, L.OnOff, -256, i => OnFullscreen(i == 1));
            Say(card, L.Credits, 11, Pal.InkDim, -306, 20);
            SettingsDoneRect = Do(card, L.Done, -350, true, () => {
                // Read first, because ShowSettings(false, …) resets SettingsFromPause to false.
                bool back = SettingsFromPause;
                ShowSettings(false, false);
                if (back) ShowPause(true);
            }).rectTransform;

            support = Sheet("Support", 440, 450, out card);
            Say(card, L.SupportHeading, 22, Pal.Ink, -22, 30, true);
            Say(card, L.SupportText, 14, Pal.InkDim, -62, 80);
            // where the code to scan stands
            Hud.Panel(card, "Code", Pal.SheetTile, 10, Top, Top, new Vector2(0, -152), new Vector2(160, 160));
            // Goes through OpenLink, so a replaced handler takes effect here too.
            SupportLinkRect = Do(card, L.OpenLink, -330, true, () => OpenLink("https://support.example/d")).rectTransform;
            SupportCloseRect = Do(card, L.Close, -382, false, () => ShowSupport(false)).rectTransform;

            naming = Sheet("Name", 420, 250, out card);
            Say(card, L.YourName, 22, Pal.Ink, -22, 30, true);
            Say(card, L.NameHint, 13, Pal.InkDim, -58, 20);
            var field = Hud.Panel(card, "Field", Pal.SheetTile, 10, Top, Top, new Vector2(0, -88), new Vector2(372, 46));
            // The input field is added to the tile at run time and given the label below as its
            // text display.
            NameField = field.gameObject.AddComponent<InputField>();
            NameField.textComponent = Hud.Label(field.transform, "", 18, Pal.Ink, TextAnchor.MiddleLeft, Mid, Mid, Vector2.zero, new Vector2(344, 46));
            // Typing stops at 20 characters.
            NameField.characterLimit = 20;
            // Stays empty until Named shows a reason.
            problem = Say(card, "", 13, Pal.InkDanger, -142, 20);
            // Save and Cancel are each 182 wide, centred at x -95 and +95, which leaves an 8 gap
            // between them.
            NameSaveRect = Do(card, L.Save, -182, true, () => OnRename(NameField.text, Named), -95, 182).rectTransform;
            Do(card, L.Cancel, -182, false, () => ShowNaming(false), 95, 182);

            // Paints the title from the prefs. MarkSettings must come after every Choice, because
            // it indexes the segments those calls fill.
            Mark();
            MarkSettings();
        }

        /// <summary>
        /// Replays the welcome entrances every time it opens.
        /// </summary>
        public void ShowWelcome()
        {
            welcome.SetActive(true);
            foreach (var e in hello) e.Play();
        }

        public void CloseWelcome()
        {
            welcome.SetActive(false);
            ShowTitle(true, Entrance.All);
        }

        /// <summary>
        /// Closing only hides the title and replays nothing; opening repaints the title, then plays
        /// all parts, the city-dependent parts, or none, as entrance says.
        /// </summary>
        public void ShowTitle(bool open, Entrance entrance)
        {
            title.SetActive(open);
            if (!open) return;
            // a round may have set a best or opened a city since the title was made
            Mark();
            if (entrance != Entrance.None)
                foreach (var e in entrance == Entrance.All ? all : byCity) e.Play();
        }

        /// <summary>
        /// Fires no callbacks; it only records the selection and repaints the rows, modes, play
        /// button and board.
        /// </summary>
        public void Select(int cityIndex, Mode mode)
        {
            city = cityIndex;
            this.mode = mode;
            Mark();
        }

        public void ShowPause(bool open) => pause.SetActive(open);

        /// <summary>
        /// Closing always clears SettingsFromPause, whatever fromPause says.
        /// </summary>
        public void ShowSettings(bool open, bool fromPause)
        {
            SettingsFromPause = open && fromPause;
            settings.SetActive(open);
        }

        public void ShowSupport(bool open) => support.SetActive(open);

        /// <summary>
        /// Opening refills the field with the current name and clears any old problem, dropping
        /// unsaved edits.
        /// </summary>
        public void ShowNaming(bool open)
        {
            if (open) {
                NameField.text = scores.Name;
                problem.text = "";
            }
            naming.SetActive(open);
        }

        /// <summary>
        /// Calls scores.Get for the current city and mode, but rebuilds only when Scores.Version
        /// has moved since the last build. The name pill is refitted at the same time; being the
        /// leftmost pill and pinned at its right, it grows leftwards without moving the other
        /// pills.
        /// </summary>
        public void Tick()
        {
            scores.Get(cities[city].Id, mode);
            if (scores.Version == version) return;
            BuildBoard();
            if (namePill == null) return;
            Ink(namePill).text = scores.Name;
            Fit(namePill);
        }

        /// <summary>
        /// Destroying the canvas also destroys every screen and sheet built on it.
        /// </summary>
        public void Dispose() => UnityEngine.Object.Destroy(canvas.gameObject);

        /// <summary>
        /// A null reason means the name was accepted; any other value is shown through
        /// L.NameProblem and the sheet stays open.
        /// </summary>
        void Named(string reason)
        {
            if (reason == null) ShowNaming(false);
            else problem.text = L.NameProblem(reason);
        }

        /// <summary>
        /// Every part joins the full entrance; dependsOnCity parts also join the city-only replay.
        /// </summary>
        void Part(Component part, float delay, bool dependsOnCity)
        {
            var e = Enter.On(part, delay);
            all.Add(e);
            if (dependsOnCity) byCity.Add(e);
        }

        /// <summary>Shows the chosen city and mode: rows, bests, locks, the play button and
        /// the board.</summary>
        void Mark()
        {
            for (int i = 0; i < rows.Length; i++) {
                // Unlock state is recomputed on each repaint, so a best set in a round opens the
                // next city here.
                bool open = Unlocked(cities, i);
                int best = Prefs.Best(cities[i].Id, mode);
                // Only the selected row gets its panel colour (alpha 1); the others are fully
                // transparent.
                rows[i].color = Pal.Alpha(Pal.PanelHi, i == city ? 1f : 0f);
                names[i].color = open ? Pal.Cream : Pal.Dim;
                locks[i].gameObject.SetActive(!open);
                // cities[i - 1] is safe because row 0 is always unlocked. A locked row names the
                // previous city and the threshold; an open row with a best of 0 or less shows
                // L.NotPlayed.
                bests[i].text = !open ? L.Locked(cities[i - 1].Name, Cities.UnlockAt)
                    : best > 0 ? L.Best + ": " + best : L.NotPlayed;
            }
            for (int i = 0; i < modes.Length; i++) {
                bool on = i == (int)mode;
                Paint(modes[i], on ? Pal.Cream : Pal.PanelHi, on ? Pal.Night : Pal.Cream);
            }
            modeText.text = L.ModeText[(int)mode];
            // When the selected city is locked, the play button stops taking presses and is
            // painted faint.
            bool live = Unlocked(cities, city);
            play.GetComponent<Button>().interactable = live;
            Paint(play, live ? Pal.Cream : Pal.Faint, live ? Pal.Night : Pal.Dim);
            BuildBoard();
        }

        void BuildBoard()
        {
            // Recorded before the visibility check, so a hidden board still stops Tick from
            // rebuilding until the version moves again.
            version = scores.Version;
            if (boardRows != null) UnityEngine.Object.Destroy(boardRows.gameObject);
            boardRows = Hud.Box(board.transform, "Rows", TopLeft, TopLeft, new Vector2(0, -28), new Vector2(200, 300));
            BoardShown = 0;
            board.SetActive(BoardVisible);
            if (!BoardVisible) return;
            // A null board shows L.BoardWaiting and an empty top list shows L.BoardEmpty; in both
            // cases BoardShown stays 0.
            var b = scores.Get(cities[city].Id, mode);
            float y = 0f;
            if (b == null || b.top.Length == 0)
                Hud.Label(boardRows, b == null ? L.BoardWaiting : L.BoardEmpty, 12, Pal.Dim, TextAnchor.UpperLeft, TopLeft, TopLeft, Vector2.zero, new Vector2(200, 34));
            else foreach (var r in b.top) {
                Hud.Label(boardRows, r.rank + ".", 13, Pal.Dim, TextAnchor.UpperRight, TopLeft, TopLeft, new Vector2(0, y), new Vector2(24, 18));
                Hud.Label(boardRows, r.name, 13, Pal.Cream, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(32, y), new Vector2(122, 18));
                Hud.Label(boardRows, r.score.ToString(), 13, Pal.Cream, TextAnchor.UpperRight, TopLeft, TopLeft, new Vector2(154, y), new Vector2(46, 18), true);
                // Lines are 22 apart, so after 10 lines y is -220 and the player's own place line
                // is drawn at -228.
                y -= 22f;
                BoardShown++;
            }
            if (b != null && b.HasMe)
                Hud.Label(boardRows, L.Place(b.me.rank, b.total), 13, Pal.Cream, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(0, y - 8), new Vector2(200, 18), true);
        }

        void MarkSettings()
        {
            // Each entry is the option index to highlight for its row; the look row is 1 at night,
            // the fullscreen row 1 when on.
            int[] chosen = { L.Lang, Pal.IsNight ? 1 : 0, Prefs.Music, Prefs.Sounds, Prefs.Fullscreen ? 1 : 0 };
            for (int row = 0; row < segments.Length; row++)
                for (int k = 0; k < segments[row].Length; k++)
                    Paint(segments[row][k], k == chosen[row] ? Pal.Ink : Pal.SheetTile, k == chosen[row] ? Pal.Sheet : Pal.Ink);
        }

        /// <summary>A settings row: its name on the left, its options side by side.</summary>
        void Choice(RectTransform card, int row, string label, string[] options, float y, Action<int> pick)
        {
            Hud.Label(card, label, 15, Pal.Ink, TextAnchor.MiddleLeft, Top, TopLeft, new Vector2(-206, y), new Vector2(140, 32));
            segments[row] = new Image[options.Length];
            // The options share 262 of width with 3 gaps between them: 2 options get 129.5 each,
            // and 11 steps get (262 - 30) / 11, about 21.1.
            float w = (262f - (options.Length - 1) * 3f) / options.Length;
            for (int k = 0; k < options.Length; k++) {
                int option = k;
                // Centre x positions place the first option's left edge at -56 from the card's
                // middle and the last one's right edge at 206, to the right of the label that
                // starts at -206.
                segments[row][k] = Knob(card, options[k], Top, new Vector2(-56 + w / 2 + k * (w + 3f), y), new Vector2(w, 32), 8, 13, () => {
                    pick(option);
                    // Repainted after the pick, so the highlight shows whatever the callback
                    // stored.
                    MarkSettings();
                });
            }
        }

        /// <summary>
        /// Every sheet gets a backdrop of Ink at 45% alpha.
        /// </summary>
        GameObject Sheet(string name, float w, float h, out RectTransform card) =>
            Hud.Sheet(canvas.transform, name, Pal.Alpha(Pal.Ink, 0.45f), new Vector2(w, h), out card);

        /// <summary>
        /// Text spans the card's width less 48, leaving 24 on each side.
        /// </summary>
        static Text Say(RectTransform card, string text, int size, Color32 color, float y, float h, bool bold = false) =>
            Hud.Label(card, text, size, color, TextAnchor.UpperCenter, Top, Top, new Vector2(0, y), new Vector2(card.sizeDelta.x - 48, h), bold);

        /// <summary>
        /// A w of 0 means the full card width less 48; main buttons are drawn inverted, with a dark
        /// back and light words.
        /// </summary>
        static Image Do(RectTransform card, string text, float y, bool main, Action act, float x = 0f, float w = 0f)
        {
            var knob = Knob(card, text, Top, new Vector2(x, y), new Vector2(w > 0 ? w : card.sizeDelta.x - 48, 44), 10, 15, act);
            Paint(knob, main ? Pal.Ink : Pal.SheetTile, main ? Pal.Sheet : Pal.Ink);
            return knob;
        }

        /// <summary>A rounded button with its words across it, pinned at its anchor by the same
        /// point of itself.</summary>
        static Image Knob(Transform parent, string text, Vector2 anchor, Vector2 position, Vector2 size, int radius, int font, Action act)
        {
            var knob = Hud.Panel(parent, text, Pal.PanelHi, radius, anchor, anchor, position, size);
            Hud.Fill(Hud.Label(knob.transform, text, font, Pal.Cream, TextAnchor.MiddleCenter, Mid, Mid, Vector2.zero, Vector2.zero).rectTransform);
            Hud.Press(knob, act);
            return knob;
        }

        /// <summary>
        /// Relies on the label being the knob's first child, as Knob creates it.
        /// </summary>
        static Text Ink(Image knob) => knob.transform.GetChild(0).GetComponent<Text>();

        static void Paint(Image knob, Color32 back, Color32 ink)
        {
            knob.color = back;
            Ink(knob).color = ink;
        }

        /// <summary>
        /// The width becomes the words' preferred width plus 32, 16 on each side; the height is
        /// kept.
        /// </summary>
        static void Fit(Image pill) => pill.rectTransform.sizeDelta = new Vector2(Ink(pill).preferredWidth + 32, pill.rectTransform.sizeDelta.y);
    }
}
