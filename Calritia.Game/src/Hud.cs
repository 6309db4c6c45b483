/*
 * Builds and drives the in-round overlay UI on one screen-space canvas. The constructor lays out
 * every control once and wires each button to a public Action field, which the owner must assign
 * before the player can press it. Each frame, Refresh reads a GameSim and a HudFrame to update the
 * labels, line chips, sliding dock, tooltips, toast, coach hint, weekly upgrade sheet and end
 * panel, then calls Names to place station labels. The sim and camera stored by Refresh are shared
 * with the chip callbacks, EndRound, Names, NameClashes and the world-to-screen helpers. ClickAt
 * and PointerOverUi run EventSystem raycasts so input code can press or hit-test controls as the
 * pointer would.
 */
namespace Calritia.Game
{
    using System;
    using System.Collections.Generic;
    using Calritia.Sim;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// The desk over the map during a round: top bar, line chips, the dock of tools, station
    /// names, toast and coach hint, the week's choice, the over panel, help and the menu.
    /// </summary>
    public sealed class Hud
    {
        /// <summary>
        /// Cached built-in font; it is loaded on the first read of Font and reused after that.
        /// </summary>
        static Font font;

        /// <summary>
        /// Loads the legacy runtime font only while the cache is empty, then keeps it, so every
        /// label shares one Font instance.
        /// </summary>
        internal static Font Font =>
            font != null ? font : font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        /// <summary>
        /// Builds an overlay canvas drawn at the given sorting order, where higher orders draw on
        /// top. It scales with the screen against a 1280×800 reference, weighting width and height
        /// equally. The GraphicRaycaster lets its controls receive pointer events and show up in
        /// EventSystem raycasts.
        /// </summary>
        internal static Canvas MakeCanvas(string name, int order)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = order;
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1280f, 800f);
            scaler.matchWidthOrHeight = 0.5f;
            go.AddComponent<GraphicRaycaster>();
            return canvas;
        }

        /// <summary>
        /// Creates a bare RectTransform under the parent. SetParent with false keeps the local
        /// layout values as set. anchorMin and anchorMax share one point, so the size is exactly
        /// sizeDelta and the position is the offset from that anchor to the pivot.
        /// </summary>
        internal static RectTransform Box(Transform parent, string name, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = anchor;
            rect.pivot = pivot;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        /// <summary>
        /// A Box with an Image. A positive radius gives a rounded sprite from Art.Round, drawn
        /// sliced so the corners keep their size when the panel is resized. A radius of 0 leaves a
        /// plain rectangle.
        /// </summary>
        internal static Image Panel(Transform parent, string name, Color32 color, int radius, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size)
        {
            var image = Box(parent, name, anchor, pivot, position, size).gameObject.AddComponent<Image>();
            if (radius > 0)
            {
                image.sprite = Art.Round(radius);
                image.type = Image.Type.Sliced;
            }
            image.color = color;
            return image;
        }

        /// <summary>
        /// Labels never take raycasts, so text laid over a key or pill passes presses through to
        /// the Button or Grip beneath it. The text wraps at the box width but may spill past the
        /// box height.
        /// </summary>
        internal static Text Label(Transform parent, string text, int size, Color32 color, TextAnchor align, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 boxSize, bool bold = false)
        {
            var label = Box(parent, "Text", anchor, pivot, position, boxSize).gameObject.AddComponent<Text>();
            label.font = Font;
            label.text = text;
            label.fontSize = size;
            label.color = color;
            label.alignment = align;
            label.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            label.raycastTarget = false;
            label.horizontalOverflow = HorizontalWrapMode.Wrap;
            label.verticalOverflow = VerticalWrapMode.Overflow;
            return label;
        }

        /// <summary>
        /// Adds a Button to the panel's own GameObject; the panel's Image is what receives the
        /// click, and act is called at click time.
        /// </summary>
        internal static Button Press(Image panel, Action act)
        {
            var button = panel.gameObject.AddComponent<Button>();
            button.onClick.AddListener(() => act());
            return button;
        }

        /// <summary>Stretches the rect over the whole of its parent.</summary>
        internal static RectTransform Fill(RectTransform rect)
        {
            // Zero offsets and full-span anchors make the edges match the parent's exactly at any
            // parent size.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.anchoredPosition = rect.sizeDelta = Vector2.zero;
            return rect;
        }

        /// <summary>A sheet: a dimmed backdrop over everything, holding a card that appears.</summary>
        internal static GameObject Sheet(Transform parent, string name, Color32 dim, Vector2 size, out RectTransform card)
        {
            // The backdrop Image stretches over the whole parent and keeps its default raycast
            // target, so while the sheet is open it swallows presses meant for anything under it.
            // The sheet starts inactive; callers show and hide it with SetActive on the returned
            // object.
            var back = Panel(parent, name, dim, 0, Mid, Mid, Vector2.zero, Vector2.zero);
            Fill(back.rectTransform);
            card = Panel(back.transform, "Card", Pal.Sheet, 16, Mid, Mid, Vector2.zero, size).rectTransform;
            Appear.On(back.gameObject, card);
            back.gameObject.SetActive(false);
            return back.gameObject;
        }

        /// <summary>
        /// PlayerPrefs key for the dock lock; it is read and written only after Remember has been
        /// set to true.
        /// </summary>
        const string LockKey = "calritia.dockLocked";
        static Color32 Dim => Pal.Alpha(Pal.Night, 0.6f);
        /// <summary>
        /// DockW and DockH fix the dock size, the hover zone that calls the dock up, and how far it
        /// slides. The tool cells end at 10 + 3×88 + 66 = 340, the lock ends at 348 + 38 = 386, and
        /// the 10-unit right margin brings the total to 396.
        /// </summary>
        const float DockW = 396f, DockH = 64f;
        static readonly Vector2 Mid = new Vector2(0.5f, 0.5f), Top = new Vector2(0.5f, 1f), Bottom = new Vector2(0.5f, 0f),
            TopLeft = new Vector2(0f, 1f), TopRight = new Vector2(1f, 1f), Left = new Vector2(0f, 0.5f), Right = new Vector2(1f, 0.5f);

        /// <summary>
        /// Stations whose names are placed even when they are not crowded.
        /// </summary>
        public HashSet<Station> Pinned;
        public MapView Map;
        public Action<int> OnSpeed, OnUpgrade, OnTool;
        public Action OnRestart, OnCities, OnTheme;
        public Action<Line> OnLineChip;
        public bool OverNewBest;
        /// <summary>
        /// Extra lines for the end panel; null leaves a line out.
        /// </summary>
        public string OverUnlocked, OverPlace;

        readonly CityDef city;
        readonly Canvas canvas;
        readonly RectTransform root, names, chipRow, dock, grab, lockKey, helpKey, helpTheme, helpStart, restart, cities;
        readonly Text info, rush, delivered, toastText, coachText, tipText, overTitle, overBody, overCount, overStats, overNotes, weekTitle;
        /// <summary>
        /// pills is indexed by tool number 1 to 3, and icons by tool number minus one.
        /// </summary>
        readonly Image[] speeds = new Image[3], chips = new Image[GameSim.MaxLines], pills = new Image[4], icons = new Image[4];
        /// <summary>
        /// counts is indexed by tool number 1 to 4, matching the free array built in Refresh.
        /// </summary>
        readonly Text[] speedTexts = new Text[3], counts = new Text[5];
        readonly Image dockBack, lockIcon, toast, coach, tip, endGame;
        readonly CanvasGroup dockGroup, toastGroup, coachGroup;
        readonly GameObject help, week, over, menu;
        readonly RectTransform weekCard, menuCard;
        readonly Enter[] enters;
        /// <summary>
        /// options and rows hold the upgrade tiles and menu rows, which are destroyed and rebuilt
        /// whenever their content changes.
        /// </summary>
        readonly List<RectTransform> options = new List<RectTransform>(), rows = new List<RectTransform>();
        /// <summary>
        /// nameTags and nameSpots run parallel to sim.Stations by index. nameSpots keeps the spot
        /// each name used last frame.
        /// </summary>
        readonly List<Image> nameTags = new List<Image>();
        readonly List<int> nameSpots = new List<int>();
        /// <summary>
        /// Eight spots around a tile. For each axis, 0 means centred, +1 means right or above, and
        /// −1 means left or below (screen y grows upward). The order is below, above, right, left,
        /// then the four diagonals.
        /// </summary>
        static readonly int[] SpotX = { 0, 0, 1, -1, 1, 1, -1, -1 }, SpotY = { -1, 1, 0, 0, -1, 1, -1, 1 };
        /// <summary>
        /// Scratch buffer of which name tags were placed this frame; it is reallocated only when
        /// the tag count changes.
        /// </summary>
        bool[] shown = new bool[0];
        /// <summary>
        /// blocked holds the screen-pixel rects of station tiles and queues, and placed holds the
        /// names already positioned this frame.
        /// </summary>
        readonly List<Rect> blocked = new List<Rect>(), placed = new List<Rect>();
        readonly List<Station> order = new List<Station>();
        readonly List<RaycastResult> hits = new List<RaycastResult>();
        readonly Vector3[] corners = new Vector3[4];
        GameSim sim;
        Camera cam;
        Upgrade[] shownPending;
        /// <summary>
        /// The dock starts locked, meaning it is always in view until the player unlocks it or
        /// Remember loads a saved choice.
        /// </summary>
        bool remember, locked = true;
        /// <summary>
        /// dockShown starts at 1 so the dock opens fully in view rather than sliding in.
        /// </summary>
        float dockShown = 1f, toastShown, coachShown;
        string hint = "";

        public Hud(CityDef city)
        {
            this.city = city;
            // Without an EventSystem neither button clicks nor the raycasts in ClickAt and
            // PointerOverUi would work, so one is made if none exists.
            if (EventSystem.current == null) new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            canvas = MakeCanvas("Desk", 10);
            root = (RectTransform)canvas.transform;
            // The Names box is a zero-size point at the canvas's bottom-left. Name tags under it
            // are positioned by screen pixels divided by the canvas scale.
            names = Box(root, "Names", Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);

            // The toast and coach are created before everything else, so as earlier siblings they
            // draw beneath the bar, dock and sheets.
            toast = Tag("Toast", Top, new Vector2(0f, -64f), Pal.PanelHi, Pal.Cream, out toastText, out toastGroup);
            coach = Tag("Coach", Bottom, Vector2.zero, Pal.Cream, Pal.Night, out coachText, out coachGroup);

            var bar = Panel(root, "Bar", Pal.Panel, 12, TopLeft, TopLeft, new Vector2(16f, -16f), new Vector2(380f, 62f));
            info = Label(bar.transform, "", 15, Pal.Cream, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(14f, -10f), new Vector2(270f, 22f), true);
            rush = Label(bar.transform, "", 12, Pal.Dim, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(14f, -35f), new Vector2(270f, 18f));
            delivered = Label(bar.transform, "", 22, Pal.Cream, TextAnchor.UpperRight, TopRight, TopRight, new Vector2(-14f, -6f), new Vector2(100f, 28f), true);
            Label(bar.transform, L.Delivered, 11, Pal.Dim, TextAnchor.UpperRight, TopRight, TopRight, new Vector2(-14f, -37f), new Vector2(110f, 16f));

            var keys = Box(root, "Keys", TopRight, TopRight, new Vector2(-16f, -16f), new Vector2(180f, 40f));
            // The keys are right-aligned in the Keys box. Help sits at x 0, and the speed keys for
            // i = 2, 1, 0 sit at −48, −92 and −136.
            helpKey = Key(keys, "?", TopRight, Vector2.zero, new Vector2(40f, 40f), Pal.PanelHi, Pal.Cream, ShowHelp, 18).rectTransform;
            string[] marks = { "II", "1×", "2×" };
            for (var i = 0; i < 3; i++)
            {
                // The loop variable is copied so each lambda keeps its own index instead of
                // sharing the final value of i.
                var index = i;
                speeds[i] = Key(keys, marks[i], TopRight, new Vector2(-48f - (2 - i) * 44f, 0f), new Vector2(40f, 40f), Pal.PanelHi, Pal.Cream, () => OnSpeed(index), 15);
                // Child 0 is the label Key created, whose colour Refresh swaps along with the
                // key's.
                speedTexts[i] = speeds[i].transform.GetChild(0).GetComponent<Text>();
            }
            endGame = Key(root, L.EndGame, TopRight, new Vector2(-16f, -64f), new Vector2(184f, 34f), Pal.Panel, Pal.Danger, EndRound, 13);

            chipRow = Box(root, "Chips", Top, Top, new Vector2(0f, -26f), new Vector2(GameSim.MaxLines * 34f, 30f));
            for (var i = 0; i < chips.Length; i++)
            {
                var index = i;
                chips[i] = Panel(chipRow, "Chip", Pal.Lines[i], 13, Mid, Mid, Vector2.zero, new Vector2(26f, 26f));
                // The chip looks up sim.Lines at press time, so it always reports the line of the
                // current sim.
                Press(chips[i], () => OnLineChip(sim.Lines[index]));
            }

            dockBack = Panel(root, "Dock", Pal.Panel, 16, Bottom, Bottom, new Vector2(0f, 12f), new Vector2(DockW, DockH));
            dock = dockBack.rectTransform;
            dockGroup = dock.gameObject.AddComponent<CanvasGroup>();
            Art.Sign[] signs = { Art.Sign.Tram, Art.Sign.Carriage, Art.Sign.Hub, Art.Sign.Bridge };
            // Tools 1 to 3 get raised pills with a Grip, so a press begins dragging the tool out.
            // Tool 4 uses the bridge sign, is narrower and darker, and has no press handler, so it
            // only shows its count.
            for (var i = 1; i <= 4; i++)
            {
                var index = i;
                var cell = Panel(dock, "Tool", i < 4 ? Pal.PanelHi : Pal.Panel, 12, Left, Left, new Vector2(10f + (i - 1) * 88f, 0f), new Vector2(i < 4 ? 80f : 66f, 48f));
                icons[i - 1] = Icon(cell.transform, signs[i - 1], new Vector2(10f, 0f), 26f, Left);
                counts[i] = Label(cell.transform, "", 17, Pal.Cream, TextAnchor.MiddleRight, Right, Right, new Vector2(-10f, 0f), new Vector2(36f, 24f), true);
                if (i < 4)
                {
                    pills[i] = cell;
                    // Grip reacts on pointer down rather than on click, so the drag can begin
                    // before release.
                    cell.gameObject.AddComponent<Grip>().Down = () => OnTool(index);
                }
            }
            var lockPanel = Panel(dock, "Lock", Pal.PanelHi, 12, Left, Left, new Vector2(348f, 0f), new Vector2(38f, 48f));
            lockKey = lockPanel.rectTransform;
            lockIcon = Icon(lockKey, Art.Sign.Locked, Vector2.zero, 22f, Mid);
            // Toggling goes through DockLocked so the new state is saved whenever Remember is on.
            Press(lockPanel, () => DockLocked = !locked);
            // Anchored at the dock's top-left with a bottom pivot, the tip's x is the distance
            // from the dock's left edge to the tip's centre, and it floats 8 units above the dock.
            tip = Panel(dock, "Tip", Pal.Cream, 8, TopLeft, Bottom, new Vector2(0f, 8f), new Vector2(200f, 28f));
            tip.raycastTarget = false;
            tipText = Label(tip.transform, "", 12, Pal.Night, TextAnchor.MiddleCenter, Mid, Mid, Vector2.zero, new Vector2(200f, 20f));

            // The grab handle appears only while the dock is unlocked and mostly hidden (see
            // Refresh). Pressing it locks the dock, which brings the dock back into view.
            var grabPanel = Panel(root, "Grab", Pal.Faint, 8, Bottom, Bottom, new Vector2(0f, 6f), new Vector2(84f, 18f));
            grab = grabPanel.rectTransform;
            Icon(grab, Art.Sign.Unlocked, Vector2.zero, 14f, Mid);
            Press(grabPanel, () => DockLocked = true);

            // The bar, keys and chip row play their Enter animations staggered by 0.08 seconds
            // whenever SetVisible turns the canvas on.
            enters = new[] { Enter.On(bar, 0f), Enter.On(keys, 0.08f), Enter.On(chipRow, 0.16f) };

            week = Sheet(root, "Week", Dim, new Vector2(600f, 300f), out weekCard);
            weekTitle = Label(weekCard, "", 22, Pal.Ink, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -26f), new Vector2(560f, 30f), true);
            Label(weekCard, L.WeekSub, 14, Pal.InkDim, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -62f), new Vector2(560f, 22f));

            over = Sheet(root, "Over", Dim, new Vector2(460f, 420f), out var overCard);
            overTitle = Label(overCard, "", 24, Pal.InkDanger, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -28f), new Vector2(420f, 32f), true);
            overBody = Label(overCard, "", 14, Pal.InkDim, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -66f), new Vector2(400f, 40f));
            overCount = Label(overCard, "", 44, Pal.Ink, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -108f), new Vector2(400f, 54f), true);
            Label(overCard, L.Delivered, 13, Pal.InkDim, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -162f), new Vector2(400f, 18f));
            overStats = Label(overCard, "", 14, Pal.Ink, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -194f), new Vector2(420f, 20f));
            overNotes = Label(overCard, "", 14, Pal.Amber, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -226f), new Vector2(420f, 70f), true);
            restart = Key(overCard, L.Again, Bottom, new Vector2(-106f, 24f), new Vector2(200f, 44f), Pal.Ink, Pal.Sheet, () => OnRestart(), 15).rectTransform;
            cities = Key(overCard, L.ToCities, Bottom, new Vector2(106f, 24f), new Vector2(200f, 44f), Pal.SheetTile, Pal.Ink, () => OnCities(), 15).rectTransform;

            var lines = L.Help;
            // The help card grows 30 units per help line; for example, 6 lines give 240 + 180 =
            // 420.
            help = Sheet(root, "Help", Dim, new Vector2(580f, 240f + lines.Length * 30f), out var helpCard);
            Label(helpCard, L.HelpTitle, 22, Pal.Ink, TextAnchor.UpperLeft, TopLeft, TopLeft, new Vector2(32f, -28f), new Vector2(500f, 30f), true);
            for (var i = 0; i < lines.Length; i++)
            {
                // Dot colours cycle through the line palette, so the help can have more lines than
                // there are line colours.
                Panel(helpCard, "Dot", Pal.Lines[i % Pal.Lines.Length], 4, TopLeft, Mid, new Vector2(38f, -86f - i * 30f), new Vector2(8f, 8f));
                Label(helpCard, lines[i], 14, Pal.Ink, TextAnchor.MiddleLeft, TopLeft, Left, new Vector2(54f, -86f - i * 30f), new Vector2(500f, 24f));
            }
            // The theme row sits 44 units below the centre of the last help line. With 6 lines,
            // the last line is at −236 and the theme row at −280.
            var themeY = -100f - lines.Length * 30f;
            Label(helpCard, L.Look, 14, Pal.InkDim, TextAnchor.MiddleLeft, TopLeft, Left, new Vector2(32f, themeY), new Vector2(200f, 24f));
            var theme = Panel(helpCard, "Theme", Pal.SheetTile, 10, TopRight, Right, new Vector2(-32f, themeY), new Vector2(212f, 38f));
            helpTheme = theme.rectTransform;
            for (var i = 0; i < 2; i++)
            {
                // Segment 1 is highlighted when the night palette is in use, otherwise segment 0,
                // so the lit half shows the current look. A press anywhere on the control calls
                // OnTheme.
                var lit = (i == 1) == Pal.IsNight;
                var seg = Panel(helpTheme, "Look", lit ? Pal.Ink : Pal.SheetTile, 8, Left, Left, new Vector2(4f + i * 102f, 0f), new Vector2(102f, 30f));
                Label(seg.transform, L.Looks[i], 13, lit ? Pal.Sheet : Pal.Ink, TextAnchor.MiddleCenter, Mid, Mid, Vector2.zero, new Vector2(100f, 20f), lit);
            }
            Press(theme, () => OnTheme());
            helpStart = Key(helpCard, L.Start, Bottom, new Vector2(0f, 24f), new Vector2(220f, 44f), Pal.Ink, Pal.Sheet, CloseHelp, 15).rectTransform;

            // While the menu is open, a full-screen transparent catcher closes it on any press
            // outside the card. The card has a top-left pivot and is anchored at the bottom-left,
            // so ShowMenu can place it in canvas units from the screen's bottom-left.
            menu = Fill(Box(root, "Menu", Mid, Mid, Vector2.zero, Vector2.zero)).gameObject;
            var catcher = Panel(menu.transform, "Catch", new Color32(0, 0, 0, 0), 0, Mid, Mid, Vector2.zero, Vector2.zero);
            Fill(catcher.rectTransform);
            Press(catcher, CloseMenu);
            menuCard = Panel(menu.transform, "Card", Pal.PanelHi, 10, Vector2.zero, TopLeft, Vector2.zero, new Vector2(250f, 40f)).rectTransform;
            Appear.On(menu, menuCard);
            menu.SetActive(false);
        }

        /// <summary>
        /// Write-only. Setting true loads the saved lock state, defaulting to locked, and makes
        /// later DockLocked changes persist. Setting false stops saving but keeps the current
        /// state.
        /// </summary>
        public bool Remember
        {
            set
            {
                remember = value;
                if (value) locked = PlayerPrefs.GetInt(LockKey, 1) == 1;
            }
        }

        public bool DockLocked
        {
            get => locked;
            set
            {
                locked = value;
                if (remember) PlayerPrefs.SetInt(LockKey, value ? 1 : 0);
            }
        }

        public float DockShown => dockShown;
        public Vector2 DockCentre => Centre(dock);
        /// <summary>
        /// The dock counts only once it is more than halfway in view, matching when it starts
        /// blocking raycasts. A null camera suits the overlay canvas.
        /// </summary>
        public bool OverDock(Vector2 screen) => dockShown > 0.5f && RectTransformUtility.RectangleContainsScreenPoint(dock, screen, null);
        public string HintShown => hint;
        public bool HelpOpen => help.activeSelf;
        public bool MenuOpen => menu.activeSelf;
        public bool OverShown => over.activeSelf;
        public int MenuItemCount => rows.Count;
        public int SpeedCount => speeds.Length;
        public RectTransform HelpRect => helpKey;
        public RectTransform HelpThemeRect => helpTheme;
        public RectTransform HelpStartRect => helpStart;
        public RectTransform LockRect => lockKey;
        public RectTransform GrabRect => grab;
        public RectTransform RestartRect => restart;
        public RectTransform CitiesRect => cities;
        public RectTransform SpeedRect(int i) => speeds[i].rectTransform;
        public RectTransform ChipRect(int i) => chips[i].rectTransform;
        public RectTransform PillRect(int i) => pills[i].rectTransform;
        public RectTransform OptionRect(int i) => options[i];
        public RectTransform MenuItemRect(int i) => rows[i];

        /// <summary>
        /// True only when the canvas is active and at least one raycast hit is under this HUD's
        /// root, so hits on other canvases do not count.
        /// </summary>
        public bool PointerOverUi
        {
            get
            {
                if (!canvas.gameObject.activeInHierarchy || !Raycast(Input.mousePosition)) return false;
                foreach (var hit in hits)
                    if (hit.gameObject.transform.IsChildOf(root)) return true;
                return false;
            }
        }

        /// <summary>
        /// Presses a control as a pointer would: at its centre, on whatever the raycast finds on
        /// top there. True when that is the control or a part of it.
        /// </summary>
        public bool ClickAt(RectTransform target)
        {
            // Events go to hits[0], the topmost result of RaycastAll. ExecuteHierarchy walks up
            // from it to the first handler, so pressing a key's label reaches the key's Button.
            // The press is delivered even when something else covers the target, such as an open
            // sheet or the menu catcher, but then the result is false.
            var at = Centre(target);
            if (!Raycast(at)) return false;
            var top = hits[0].gameObject;
            var inside = top.transform.IsChildOf(target);
            var data = new PointerEventData(EventSystem.current) { position = at };
            ExecuteEvents.ExecuteHierarchy(top, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(top, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(top, data, ExecuteEvents.pointerClickHandler);
            return inside;
        }

        public void SetVisible(bool on)
        {
            // Enter animations play only on a hidden-to-shown change, not on repeated calls with
            // true.
            var was = canvas.gameObject.activeSelf;
            canvas.gameObject.SetActive(on);
            if (on && !was)
                foreach (var part in enters) part.Play();
        }

        /// <summary>
        /// Destroys the canvas and every control under it. The EventSystem made in the constructor
        /// is not under the canvas and stays.
        /// </summary>
        public void Dispose() => UnityEngine.Object.Destroy(canvas.gameObject);

        /// <summary>
        /// Restores a round's sim and dock slide state without redrawing. The camera is set only by
        /// Refresh.
        /// </summary>
        public void Resume(GameSim sim, float dock)
        {
            this.sim = sim;
            dockShown = dock;
        }

        public void ShowHelp() => help.SetActive(true);

        public void CloseHelp() => help.SetActive(false);

        public void CloseMenu() => menu.SetActive(false);

        public void ShowMenu(Vector2 screen, List<MenuItem> items)
        {
            // Old rows are destroyed and the list is cleared first. rows then holds only the new
            // items, so MenuItemCount and MenuItemRect match them at once.
            foreach (var row in rows) UnityEngine.Object.Destroy(row.gameObject);
            rows.Clear();
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Rows stack 34 units apart, starting 6 units below the card's top edge.
                var row = Panel(menuCard, "Row", new Color32(0, 0, 0, 0), 8, TopLeft, TopLeft, new Vector2(6f, -6f - i * 34f), new Vector2(238f, 34f));
                if (item.Dot.HasValue) Panel(row.transform, "Dot", item.Dot.Value, 5, Left, Mid, new Vector2(16f, 0f), new Vector2(10f, 10f)).raycastTarget = false;
                var text = Label(row.transform, item.Label, 14,
                    !item.Enabled ? Pal.Faint : item.Danger ? Pal.Danger : Pal.Cream,
                    TextAnchor.MiddleLeft, Left, Left, new Vector2(32f, 0f), new Vector2(200f, 24f));
                // A disabled item keeps a non-interactable Button and faint text. An enabled press
                // runs the item's action if it has one, then closes the menu.
                Press(row, () =>
                {
                    item.Act?.Invoke();
                    CloseMenu();
                }).interactable = item.Enabled;
                Hover.On(row, text.rectTransform);
                rows.Add(row.rectTransform);
            }
            // Screen pixels are divided by the canvas scale to get canvas units. The card opens 10
            // units right of and below the pointer, clamped to keep 8 units clear of every edge.
            var scale = Scale;
            var size = new Vector2(250f, items.Count * 34f + 12f);
            menuCard.sizeDelta = size;
            // Example with scale 1 on a 1280×800 screen, 3 items and a click at (1200, 50): the
            // size is 250×114, x = clamp(1210, 8, 1022) = 1022, y = clamp(40, 122, 792) = 122, so
            // the card's bottom rests 8 units above the screen edge.
            menuCard.anchoredPosition = new Vector2(
                Mathf.Clamp(screen.x / scale + 10f, 8f, Screen.width / scale - size.x - 8f),
                Mathf.Clamp(screen.y / scale - 10f, size.y + 8f, Screen.height / scale - 8f));
            menu.SetActive(true);
        }

        public Color NameColor(int stationIndex)
        {
            // Returns the default colour (all zero) for a station with no tag yet or whose name is
            // hidden.
            if (stationIndex >= nameTags.Count || !nameTags[stationIndex].gameObject.activeSelf) return default;
            return nameTags[stationIndex].transform.GetChild(0).GetComponent<Text>().color;
        }

        /// <summary>
        /// Counts shown names whose current rects overlap a tile, a queue or another shown name. It
        /// uses the exact rects, not the 1-pixel-widened ones used in placement. It needs the
        /// camera stored by an earlier Refresh.
        /// </summary>
        public int NameClashes()
        {
            if (sim == null) return 0;
            Obstacles();
            var clashes = 0;
            for (var i = 0; i < nameTags.Count; i++)
            {
                if (!nameTags[i].gameObject.activeSelf) continue;
                var mine = ScreenRect(nameTags[i].rectTransform);
                var hit = blocked.Exists(r => r.Overlaps(mine));
                for (var j = 0; j < nameTags.Count && !hit; j++)
                    hit = j != i && nameTags[j].gameObject.activeSelf && ScreenRect(nameTags[j].rectTransform).Overlaps(mine);
                if (hit) clashes++;
            }
            return clashes;
        }

        public void Refresh(GameSim sim, Camera cam, in HudFrame frame, float dt)
        {
            this.sim = sim;
            this.cam = cam;
            var scale = Scale;

            // The week and day come straight from the sim. sim.Day indexes L.Days, and the rush
            // line shows today and tomorrow.
            info.text = city.Name + "  ·  " + L.Week(sim.Week) + "  ·  " + L.Days[sim.Day];
            rush.text = L.Rush[0] + ": " + Featured(sim.Day, sim.FeaturedToday) + "   ·   " + L.Rush[1] + ": " + Featured(sim.Day + 1, sim.FeaturedTomorrow);
            delivered.text = sim.Delivered.ToString();
            for (var i = 0; i < speeds.Length; i++)
            {
                // The selected speed key is drawn inverted: a cream key with dark text.
                speeds[i].color = frame.Speed == i ? Pal.Cream : Pal.PanelHi;
                speedTexts[i].color = frame.Speed == i ? Pal.Night : Pal.Cream;
            }
            // The end-round key is shown only in endless rounds that are still running.
            endGame.gameObject.SetActive(sim.Endless && !sim.GameOver);

            // Only unlocked lines get chips, and the visible chips are centred. With 3 chips the
            // offsets are (i − 1) × 34, giving −34, 0 and 34.
            var shownChips = Mathf.Min(sim.UnlockedLines, chips.Length);
            for (var i = 0; i < chips.Length; i++)
            {
                var line = sim.Lines[i];
                chips[i].gameObject.SetActive(i < shownChips);
                chips[i].rectTransform.anchoredPosition = new Vector2((i - (shownChips - 1) * 0.5f) * 34f, 0f);
                // Inactive lines show a 30% faded chip that cannot be pressed, and the selected
                // line's chip is drawn 1.25 times larger.
                chips[i].color = Pal.Alpha(Pal.Lines[i], line.Active ? 1f : 0.3f);
                chips[i].rectTransform.localScale = Vector3.one * (frame.Selected == line ? 1.25f : 1f);
                chips[i].GetComponent<Button>().interactable = line.Active;
            }

            // The dock: in view when locked, when the pointer comes near it, while a tram is
            // carried and while the coach points at it.
            var near = !frame.MapBusy && Mathf.Abs(frame.Pointer.x - Screen.width * 0.5f) < (DockW * 0.5f + 60f) * scale
                && frame.Pointer.y < (DockH + 90f) * scale;
            // Worked example for the hover zone: at scale 1 on a 1280-wide screen, the pointer
            // counts as near for x from 382 to 898 and y below 154.
            dockShown = Motion.Step(dockShown, locked || near || frame.Lifted || frame.CallDock, 0.3f, dt);
            // The dock slides from y −76 (its 64-unit height plus 12, fully below the screen) up
            // to y 12 by the eased shown value.
            var dockY = Mathf.Lerp(-DockH - 12f, 12f, Motion.Ease(dockShown));
            dock.anchoredPosition = new Vector2(0f, dockY);
            // A dock that is mostly hidden stops blocking raycasts, so presses over its slot reach
            // the map.
            dockGroup.blocksRaycasts = dockShown > 0.5f;
            // The dock takes an amber tint while ToDepot is set.
            dockBack.color = frame.ToDepot ? Pal.Mix(Pal.Panel, Pal.Amber, 0.45f) : Pal.Panel;
            grab.gameObject.SetActive(!locked && dockShown < 0.5f);
            lockIcon.sprite = Art.Icon(locked ? Art.Sign.Locked : Art.Sign.Unlocked);
            // Slot 0 is a placeholder, so free is indexed by tool number like counts.
            int[] free = { 0, sim.TramsFree, sim.CarriagesFree, sim.HubsFree, sim.BridgesFree };
            var tipAt = -1;
            for (var i = 1; i <= 4; i++)
            {
                var lit = frame.Tool == i;
                // A selected tool is drawn dark on a cream pill. A tool with none free is drawn
                // faint.
                Color ink = lit ? Pal.Night : free[i] > 0 ? Pal.Cream : Pal.Faint;
                counts[i].text = free[i].ToString();
                counts[i].color = icons[i - 1].color = ink;
                if (i < 4) pills[i].color = lit ? Pal.Cream : Pal.PanelHi;
                // The count's parent is the tool cell, so the tip targets whichever cell the
                // pointer is over, and only while the dock is more than halfway shown.
                if (dockShown > 0.5f && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)counts[i].transform.parent, frame.Pointer, null)) tipAt = i;
            }
            var overLock = dockShown > 0.5f && RectTransformUtility.RectangleContainsScreenPoint(lockKey, frame.Pointer, null);
            tip.gameObject.SetActive(tipAt > 0 || overLock);
            if (tipAt > 0 || overLock)
            {
                tipText.text = overLock ? L.LockTip : L.ToolTips[tipAt];
                // The tip is centred on its cell: 10 + (tool − 1) × 88 plus half the cell width,
                // 40 or 33. Tool 2 gives 10 + 88 + 40 = 138. The lock gives 348 + 19 = 367.
                var x = overLock ? 367f : 10f + (tipAt - 1) * 88f + (tipAt < 4 ? 40f : 33f);
                // The pill is sized to the text each time, because tips differ in length.
                tip.rectTransform.sizeDelta = new Vector2(tipText.preferredWidth + 24f, 28f);
                tipText.rectTransform.sizeDelta = new Vector2(tipText.preferredWidth + 8f, 20f);
                tip.rectTransform.anchoredPosition = new Vector2(x, 8f);
            }

            // Text is replaced only when a new message arrives, so a toast fading out keeps its
            // last words.
            if (frame.Toast != null) toastText.text = frame.Toast;
            toastShown = Fade(toast, toastText, toastGroup, toastShown, frame.Toast != null, dt);
            if (frame.Coach != null) coachText.text = frame.Coach;
            coachShown = Fade(coach, coachText, coachGroup, coachShown, frame.Coach != null, dt);
            // The coach hint rides 46 units above the dock's top edge, following it as it slides.
            coach.rectTransform.anchoredPosition = new Vector2(0f, dockY + DockH + 46f);
            hint = frame.Coach ?? "";

            // The week sheet shows while an upgrade choice is pending and the round is not over.
            week.SetActive(sim.Pending != null && !sim.GameOver);
            // Tiles are rebuilt only when the pending array is a different reference from the one
            // last shown.
            if (sim.Pending != shownPending) Options(sim.Pending);

            // The end panel waits for both GameOver and the frame's OverReady, and its text is
            // filled only while it is shown.
            over.SetActive(frame.OverReady && sim.GameOver);
            if (over.activeSelf)
            {
                overTitle.text = sim.Endless ? L.CalmOver : L.OverTitle;
                overTitle.color = sim.Endless ? Pal.Ink : Pal.InkDanger;
                // The failure line is left empty in endless rounds or when no failed station is
                // set.
                overBody.text = sim.Endless || sim.FailedStation == null ? "" : L.OverBody(sim.FailedStation.Def.Name);
                overCount.text = sim.Delivered.ToString();
                overStats.text = sim.Week + " " + L.StatWeeks + "   ·   " + sim.Stations.Count + " " + L.StatStops + "   ·   " + sim.ActiveLineCount + " " + L.StatRoutes;
                var notes = new List<string>();
                if (OverNewBest) notes.Add(L.NewBest);
                if (OverUnlocked != null) notes.Add(L.Unlocked(OverUnlocked));
                if (OverPlace != null) notes.Add(OverPlace);
                overNotes.text = string.Join("\n", notes);
            }

            // Names runs last, using the camera stored at the top of this call.
            Names(scale);
        }

        /// <summary>
        /// Each name shown goes beside its tile at the first spot, of eight, that touches no
        /// other name, tile or queue; the spot it had last frame is tried first, so names hold
        /// still. A name with no free spot is hidden.
        /// </summary>
        void Names(float scale)
        {
            // Obstacles are rebuilt each frame because the camera and queues move.
            Obstacles();
            placed.Clear();
            order.Clear();
            // Only pinned stations and those at or above the warning crowding level get names.
            // Sorting most crowded first gives them first pick of the free spots.
            foreach (var s in sim.Stations)
                if (Pinned != null && Pinned.Contains(s) || MapView.Crowding(s) >= MapView.WarnFrom) order.Add(s);
            order.Sort((a, b) => MapView.Crowding(b).CompareTo(MapView.Crowding(a)));
            // The tag pool grows to match the station count and never shrinks. A new tag starts at
            // spot 0.
            while (nameTags.Count < sim.Stations.Count)
            {
                var tag = Panel(names, "Name", Pal.Alpha(Pal.Night, 0.8f), 6, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
                tag.raycastTarget = false;
                Label(tag.transform, "", 13, Pal.Cream, TextAnchor.MiddleCenter, Mid, Mid, Vector2.zero, Vector2.zero, true).horizontalOverflow = HorizontalWrapMode.Overflow;
                nameTags.Add(tag);
                nameSpots.Add(0);
            }
            if (shown.Length != nameTags.Count) shown = new bool[nameTags.Count];
            Array.Clear(shown, 0, shown.Length);
            foreach (var s in order)
            {
                // Tags are matched to stations by their index in sim.Stations.
                var index = sim.Stations.IndexOf(s);
                var tag = nameTags[index];
                var text = tag.transform.GetChild(0).GetComponent<Text>();
                text.text = s.Def.Name;
                var crowding = MapView.Crowding(s);
                // Name colour steps from cream to amber at WarnFrom and to danger at UrgentFrom.
                text.color = crowding >= MapView.UrgentFrom ? Pal.Danger : crowding >= MapView.WarnFrom ? Pal.Amber : Pal.Cream;
                var size = new Vector2(text.preferredWidth + 12f, 20f);
                var tile = Tile(s);
                // Placement works in screen pixels, so the canvas-unit size is multiplied by the
                // scale. At scale 2 with text 60 wide, the size is 72×20 and the name is 144×40
                // pixels on screen.
                var w = size.x * scale;
                var h = size.y * scale;
                for (var k = -1; k < 8; k++)
                {
                    // k = −1 retries last frame's spot before the eight in order; a spot may be
                    // tested twice.
                    var spot = k < 0 ? nameSpots[index] : k;
                    // Names sit 3 pixels off the tile's edge. Example: with the tile's xMax at 500
                    // and centre y at 300, spot 2 (right) with h 40 gives x 503 and y 280.
                    var x = SpotX[spot] == 0 ? tile.center.x - w * 0.5f : SpotX[spot] > 0 ? tile.xMax + 3f : tile.xMin - 3f - w;
                    var y = SpotY[spot] == 0 ? tile.center.y - h * 0.5f : SpotY[spot] > 0 ? tile.yMax + 3f : tile.yMin - 3f - h;
                    var rect = new Rect(x, y, w, h);
                    // Overlap is tested on a rect grown by 1 pixel on each side, so touching names
                    // still count as clashing; only the exact rect is recorded.
                    var wide = new Rect(x - 1f, y - 1f, w + 2f, h + 2f);
                    if (blocked.Exists(r => r.Overlaps(wide)) || placed.Exists(r => r.Overlaps(wide))) continue;
                    placed.Add(rect);
                    nameSpots[index] = spot;
                    // Pixels are divided back to canvas units under the bottom-left Names box. The
                    // example above lands at (251.5, 140).
                    tag.rectTransform.anchoredPosition = new Vector2(x, y) / scale;
                    tag.rectTransform.sizeDelta = size;
                    text.rectTransform.sizeDelta = size;
                    shown[index] = true;
                    break;
                }
            }
            // A name that found no spot stays hidden. SetActive is called only on a change.
            for (var i = 0; i < nameTags.Count; i++)
                if (nameTags[i].gameObject.activeSelf != shown[i]) nameTags[i].gameObject.SetActive(shown[i]);
        }

        void Obstacles()
        {
            // Each station contributes its tile. Its queue is added too, but only when the queue
            // rect has positive width.
            blocked.Clear();
            foreach (var s in sim.Stations)
            {
                blocked.Add(Tile(s));
                var q = Map.QueueRect(s);
                if (q.width > 0f) blocked.Add(WorldRect(new Vector2(q.xMin, q.yMin), new Vector2(q.xMax, q.yMax)));
            }
        }

        /// <summary>
        /// A square spanning Footprint on each side of the station's MapView.V position, converted
        /// to screen pixels.
        /// </summary>
        Rect Tile(Station s)
        {
            var f = new Vector2(MapView.Footprint(s), MapView.Footprint(s));
            return WorldRect(MapView.V(s.Pos) - f, MapView.V(s.Pos) + f);
        }

        /// <summary>
        /// Both corners are projected, then min and abs rebuild the rect, so it stays valid even if
        /// the projection flips an axis.
        /// </summary>
        Rect WorldRect(Vector2 min, Vector2 max)
        {
            Vector2 a = cam.WorldToScreenPoint(min), b = cam.WorldToScreenPoint(max);
            return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
        }

        /// <summary>
        /// Corner 0 is the bottom-left and corner 2 the top-right. For an overlay canvas these
        /// world corners are screen pixels.
        /// </summary>
        Rect ScreenRect(RectTransform rect)
        {
            rect.GetWorldCorners(corners);
            return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        }

        Vector2 Centre(RectTransform rect) => ScreenRect(rect).center;

        /// <summary>
        /// The canvas scale set by the CanvasScaler. It falls back to 1 while the scale is still 0,
        /// to avoid dividing by zero.
        /// </summary>
        float Scale => root.localScale.x > 0f ? root.localScale.x : 1f;

        /// <summary>
        /// Fills the shared hits list, which ClickAt and PointerOverUi then read. It is false when
        /// there is no EventSystem or nothing is hit.
        /// </summary>
        bool Raycast(Vector2 at)
        {
            hits.Clear();
            if (EventSystem.current == null) return false;
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = at }, hits);
            return hits.Count > 0;
        }

        /// <summary>
        /// A quiet day when GameSim names no featured kind for that day, a plain day when one
        /// exists but open is null, otherwise the open kind's name.
        /// </summary>
        static string Featured(int day, Kind? open) =>
            GameSim.FeaturedKind(day) == null ? L.QuietDay : open == null ? L.PlainDay : L.KindName(open.Value);

        /// <summary>A calm round has no overflow to end it, so the desk ends it on request.</summary>
        void EndRound()
        {
            // Does nothing without a round or once it is over. Otherwise, setting GameOver lets
            // the next Refresh show the end panel once the frame reports OverReady.
            if (sim == null || sim.GameOver) return;
            sim.GameOver = true;
        }

        void Options(Upgrade[] pending)
        {
            // The reference is recorded even when pending is null, so Refresh stops rebuilding
            // once the sheet is emptied.
            shownPending = pending;
            foreach (var option in options) UnityEngine.Object.Destroy(option.gameObject);
            options.Clear();
            if (pending == null) return;
            weekTitle.text = L.WeekBegins(sim.Week);
            for (var i = 0; i < pending.Length; i++)
            {
                var index = i;
                var u = pending[i];
                // Tiles are 186 units apart and centred; 3 options sit at −186, 0 and 186.
                // OnUpgrade receives the option's index, not the upgrade.
                var tile = Panel(weekCard, "Option", Pal.SheetTile, 12, Top, Top, new Vector2((i - (pending.Length - 1) * 0.5f) * 186f, -100f), new Vector2(170f, 170f));
                // Carriage, Bridges and Hub get their own signs; any other upgrade shows the tram
                // sign.
                Icon(tile.transform, u == Upgrade.Carriage ? Art.Sign.Carriage : u == Upgrade.Bridges ? Art.Sign.Bridge : u == Upgrade.Hub ? Art.Sign.Hub : Art.Sign.Tram,
                    new Vector2(0f, -20f), 36f, Top).color = Pal.Ink;
                Label(tile.transform, L.UpgradeTitle(u), 15, Pal.Ink, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -66f), new Vector2(156f, 22f), true);
                Label(tile.transform, L.UpgradeText(u), 12, Pal.InkDim, TextAnchor.UpperCenter, Top, Top, new Vector2(0f, -94f), new Vector2(156f, 60f));
                Press(tile, () => OnUpgrade(index));
                options.Add(tile.rectTransform);
            }
        }

        static Image Key(Transform parent, string text, Vector2 anchor, Vector2 position, Vector2 size, Color32 back, Color32 ink, Action act, int fontSize)
        {
            // The key's GameObject is named after its text, and the label spans the whole key.
            var key = Panel(parent, text, back, 10, anchor, anchor, position, size);
            Label(key.transform, text, fontSize, ink, TextAnchor.MiddleCenter, Mid, Mid, Vector2.zero, size, true);
            Press(key, act);
            return key;
        }

        static Image Icon(Transform parent, Art.Sign sign, Vector2 position, float size, Vector2 anchor)
        {
            // Pivot equals anchor, so the position is measured from that same point. The icon
            // never takes raycasts and defaults to cream.
            var icon = Box(parent, "Icon", anchor, anchor, position, new Vector2(size, size)).gameObject.AddComponent<Image>();
            icon.sprite = Art.Icon(sign);
            icon.preserveAspect = true;
            icon.raycastTarget = false;
            icon.color = Pal.Cream;
            return icon;
        }

        Image Tag(string name, Vector2 anchor, Vector2 position, Color32 back, Color32 ink, out Text text, out CanvasGroup group)
        {
            // Toast and coach pills never take raycasts, and their CanvasGroup does not block
            // either, so they cannot intercept presses. They start hidden until Fade shows them.
            var tag = Panel(root, name, back, 12, anchor, anchor, position, new Vector2(200f, 36f));
            tag.raycastTarget = false;
            text = Label(tag.transform, "", 14, ink, TextAnchor.MiddleCenter, Mid, Mid, Vector2.zero, new Vector2(200f, 22f));
            group = tag.gameObject.AddComponent<CanvasGroup>();
            group.blocksRaycasts = false;
            tag.gameObject.SetActive(false);
            return tag;
        }

        /// <summary>Fades a toast or hint in or out and fits its pill to the text.</summary>
        static float Fade(Image tag, Text text, CanvasGroup group, float shown, bool on, float dt)
        {
            // The pill is active only while shown is above 0. Its alpha follows the eased value,
            // and its width follows the text up to 640 units, plus 28 for padding.
            shown = Motion.Step(shown, on, Motion.Tap, dt);
            tag.gameObject.SetActive(shown > 0f);
            group.alpha = Motion.Ease(shown);
            var width = Mathf.Min(text.preferredWidth + 8f, 640f);
            text.rectTransform.sizeDelta = new Vector2(width, 22f);
            tag.rectTransform.sizeDelta = new Vector2(width + 28f, 36f);
            return shown;
        }

        /// <summary>Takes the press on a tool pill, so the tool can be dragged out onto the map.</summary>
        sealed class Grip : MonoBehaviour, IPointerDownHandler
        {
            public Action Down;

            /// <summary>
            /// Fires on press, not on release, calling Down with no check for null.
            /// </summary>
            public void OnPointerDown(PointerEventData data) => Down();
        }
    }
}
