/*
 * Returns the text the player reads, in Uzbek or English, chosen by the static Lang field at the
 * moment each member is read. Most single strings go through the private S helper, which receives
 * both translations and returns one. List members build a fresh array on every read, and callers
 * index them by position, so both language versions of each array keep the same length and order.
 * Members with parameters splice numbers or names into a sentence whose word order differs per
 * language. Nothing is cached, so a change to Lang shows on the next read.
 */
using Calritia.Sim;

namespace Calritia.Game
{
    // Everything the player reads lives here, in both languages, rather than in
    // two places where one of them would be forgotten.
    public static class L
    {
        /// <summary>
        /// Only a value of 0 picks Uzbek; every check compares against 0, so any other value gives
        /// English. The same value indexes LangNames, which makes 0 and 1 the meaningful settings.
        /// </summary>
        public static int Lang; // 0 uz, 1 en

        /// <summary>
        /// Identical in both languages, so it is a constant and does not go through S.
        /// </summary>
        public const string Credits = "© 2026 Alex Example  ·  contact@studio.example";

        /// <summary>
        /// Both strings are already built when S runs; it only picks one of them by Lang.
        /// </summary>
        private static string S(string uz, string en) => Lang == 0 ? uz : en;

        /// <summary>
        /// A new array on each read, Monday at index 0 through Sunday at 6; a caller holding an
        /// array from an earlier read keeps that language.
        /// </summary>
        public static string[] Days => Lang == 0
            ? new[] { "Duşanba", "Seşanba", "Çorşanba", "Payşanba", "Juma", "Şanba", "Yakşanba" }
            : new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        public static string KindName(Kind k)
        {
            // Any Kind value not matched by the cases above falls to the default and is shown with
            // the shrine name.
            switch (k)
            {
                case Kind.Uy: return S("Uy", "Home");
                case Kind.Bozor: return S("Bozor", "Market");
                case Kind.Ish: return S("Iş", "Work");
                case Kind.Oqish: return S("Öqiş", "Study");
                case Kind.Shifo: return S("Şifo", "Clinic");
                default: return S("Ziyorat", "Shrine");
            }
        }

        public static string UpgradeTitle(Upgrade u)
        {
            // Every Upgrade value other than the three matched ones gets the big-stop title, the
            // same default UpgradeText uses, so titles and descriptions stay paired.
            switch (u)
            {
                case Upgrade.Line: return S("Yangi yönaliş", "New route");
                case Upgrade.Carriage: return S("Vagon", "Carriage");
                case Upgrade.Bridges: return S("2 ta köprik", "2 bridges");
                default: return S("Katta calritia", "Big stop");
            }
        }

        public static string UpgradeText(Upgrade u)
        {
            switch (u)
            {
                // The embedded line break splits each description into two lines, placed
                // separately for each language.
                case Upgrade.Line: return S("Yana bitta yönaliş\nçiziş mumkin", "Draw one more\nroute");
                case Upgrade.Carriage: return S("Tramvayga ulanadi,\n6 ta qöşimça örin", "Couples to a tram,\n6 more seats");
                case Upgrade.Bridges: return S("Yönalişni suv\nustidan ötkazadi", "Carry a route\nover water");
                default: return S("Calritia siğimi\n6 dan 14 ga oşadi", "A stop holds 14\ninstead of 6");
            }
        }

        /// <summary>
        /// Word order differs: for n = 3 the English result is "Week 3", while the Uzbek puts the
        /// number first with a suffix.
        /// </summary>
        public static string Week(int n) => Lang == 0 ? n + "-hafta" : "Week " + n;
        public static string WeekBegins(int n) =>
            Lang == 0 ? n + "-hafta boşlandi" : "Week " + n + " begins";
        public static string WeekSub => S("Depoga yangi tramvay keldi. Yana bittasini tanlang:",
            "A new tram is in the depot. Choose one more:");
        public static string Delivered => S("yölovçi yetkazildi", "riders delivered");

        public static string OverTitle => S("Calritia tölib ketdi", "A stop overflowed");

        /// <summary>
        /// The stop name ends the English sentence and starts the Uzbek one, which is why the text
        /// is built by concatenation per language.
        /// </summary>
        public static string OverBody(string stop)
        {
            return Lang == 0
                ? stop + " bekatida odamlar juda uzoq kutdi"
                : "People waited too long at " + stop;
        }

        public static string Again => S("Qayta boşlaş", "Play again");
        public static string ToCities => S("Şaharlar", "Cities");

        /// <summary>
        /// Three hints indexed by position: drawing a route, extending it, and placing a tram; both
        /// arrays have three entries, so an index valid in one language is valid in the other.
        /// </summary>
        public static string[] Coach => Lang == 0
            ? new[]
            {
                "Bekatdan bekatga torting: yönaliş çiziladi",
                "Strelkani boşqa bekatga torting: yönaliş uzayadi",
                "Pastdagi paneldan tramvayni yönalişga torting",
            }
            : new[]
            {
                "Drag from stop to stop: a route is drawn",
                "Drag the arrow to another stop: the route grows",
                "Drag a tram from the panel below onto a route",
            };

        public static string NoTramFit =>
            S("Depoda tramvay yöq yoki yönaliş töla", "No tram in the depot, or the route is full");
        public static string NoCarriageFit =>
            S("Vagon yöq yoki tramvaylar töla", "No carriage, or the trams are full");
        public static string NoHub => S("Katta calritia zaxirada yöq", "No big stop in reserve");

        /// <summary>
        /// Index 0 is today and 1 is tomorrow, in both languages.
        /// </summary>
        public static string[] Rush => Lang == 0 ? new[] { "Bugun", "Ertaga" } : new[] { "Today", "Tomorrow" };
        public static string QuietDay => S("tinç", "quiet");
        public static string PlainDay => S("odatiy", "ordinary");

        public static string LineFull => S("Bu yönaliş töla", "This route is full");
        public static string MenuHub => S("Katta calritia qiliş", "Make it a big stop");
        public static string MenuRemoveStop => S("Yönalişdan çiqariş", "Take off the route");
        public static string MenuDeleteLine => S("Yönalişni öçiriş", "Delete the route");
        public static string MenuAddTram => S("+ Tramvay", "+ Tram");
        public static string MenuAddCarriage => S("+ Vagon", "+ Carriage");
        public static string MenuRemoveTram => S("− Tramvay", "− Tram");

        /// <summary>
        /// Index 0 is an empty string in both languages, so that position shows no tip; indexes 1
        /// to 4 cover the tram, carriage, big stop and bridge.
        /// </summary>
        public static string[] ToolTips => Lang == 0
            ? new[]
            {
                "",
                "Tramvay: yönalişga torting",
                "Vagon: yönalişga torting",
                "Katta calritia: bekatga torting",
                "Köprik: yönaliş suvdan ötganda özi sarflanadi",
            }
            : new[]
            {
                "",
                "Tram: drag onto a route",
                "Carriage: drag onto a route",
                "Big stop: drag onto a stop",
                "Bridge: spent by itself when a route crosses water",
            };

        public static string LockTip => S("Qulf: panel yaşirinmaydi",
            "Lock: the panel stays in view");

        public static string HelpTitle => S("Qanday öynaladi", "How to play");
        /// <summary>
        /// Four help lines in the same order in both languages: moving a tram, adding a stop to a
        /// route, the right-click menu, and undo.
        /// </summary>
        public static string[] Help => Lang == 0
            ? new[]
            {
                "Tramvayni xaritadan torting: boşqa yönalişga yoki depoga",
                "Yönaliş bölagini bekatga torting: oraliq calritia qöşiladi",
                "Öng tugma: tramvay, vagon, katta calritia, öçiriş",
                "Ctrl+Z: oxirgi özgariş qaytariladi",
            }
            : new[]
            {
                "Drag a tram off the map: to another route or the depot",
                "Drag part of a route onto a stop: the stop joins it",
                "Right-click: tram, carriage, big stop, delete",
                "Ctrl+Z: the last change is taken back",
            };

        public static string Undone => S("Qaytarildi", "Undone");
        public static string Start => S("Davom ettiriş", "Continue");

        public static string NoBridge => S("Köprik yetarli emas", "Not enough bridges");
        public static string NoTram => S("Depoda tramvay yöq, bu yönaliş hozirça böş",
            "No tram in the depot, so this route stands empty");

        public static string Tagline => S("Tramvay tarmoğini çizing", "Draw the tram network");
        public static string Play => S("Öyinni boşlang", "Start the game");
        public static string Best => S("Rekord", "Best");
        public static string NotPlayed => S("Hali öynalmagan", "Not played yet");

        /// <summary>
        /// For need = 500 the English reads "Deliver 500 riders in " followed by the city, while
        /// the Uzbek puts the city first.
        /// </summary>
        public static string Locked(string city, int need)
        {
            return Lang == 0
                ? city + "da " + need + " yölovçi yetkazing"
                : "Deliver " + need + " riders in " + city;
        }

        /// <summary>
        /// Modes and ModeText line up by index (0 classic, 1 calm, 2 daily), so a mode's name and
        /// its description come from the same position.
        /// </summary>
        public static string[] Modes => Lang == 0
            ? new[] { "Klassik", "Tinç", "Kunlik" } : new[] { "Classic", "Calm", "Daily" };
        public static string[] ModeText => Lang == 0
            ? new[]
            {
                "Calritia tölib ketsa, öyin tugaydi",
                "Bekatlar tölmaydi: bemalol quring",
                "Bugungi öyin hammada bir xil boşlanadi",
            }
            : new[]
            {
                "The game ends when a stop overflows",
                "Stops never overflow: build at ease",
                "Today's game starts the same for everyone",
            };

        public static string PressAny => S("Boşlaş uçun bosing", "Press any key to begin");

        public static string Leaders => S("Peşqadamlar", "Leaders");
        public static string BoardEmpty => S("Hali heç kim öynamagan. Birinçi böling",
            "Nobody has played yet. Be the first");
        public static string BoardWaiting => S("Yuklanmoqda…", "Loading…");

        /// <summary>
        /// For rank = 7 the English result is "World rank 7"; PlaceOf is the form that also shows
        /// the player count.
        /// </summary>
        public static string Place(int rank, int total) =>
            Lang == 0 ? "Jahonda " + rank + "-örin" : "World rank " + rank;
        /// <summary>
        /// For rank = 3 and total = 120 the English result is "World rank 3 of 120".
        /// </summary>
        public static string PlaceOf(int rank, int total) =>
            Lang == 0 ? "Jahonda " + rank + "-örin, " + total + " öyinçi içida"
                      : "World rank " + rank + " of " + total;

        public static string YourName => S("Ismingiz", "Your name");
        public static string NameHint => S("Peşqadamlar röyxatida şu ism körinadi",
            "This is the name the leaderboards show");
        public static string Save => S("Saqlaş", "Save");
        public static string Cancel => S("Bekor qiliş", "Cancel");

        public static string NameProblem(string why)
        {
            // The reason keys must match the caller's strings exactly; any other value, including
            // null, falls to the default and reads as a lost connection.
            switch (why)
            {
                // The limits 3 and 20 appear only as words in this text, so the messages here need
                // editing if the name rules change.
                case "short": return S("Ism kamida 3 ta belgidan iborat bölsin",
                    "A name needs at least 3 characters");
                case "long": return S("Ism 20 ta belgidan oşmasin",
                    "A name can have at most 20 characters");
                case "chars": return S("Faqat harf, raqam, böş joy va tire",
                    "Letters, digits, spaces and dashes only");
                case "rude": return S("Boşqa ism tanlang", "Please choose another name");
                default: return S("Aloqa yöq. Keyinroq urinib köring",
                    "No connection. Try again later");
            }
        }

        public static string Settings => S("Sozlamalar", "Settings");
        public static string PhotoCredits => S(
            "Jizzax rasmi: Dilshod Nazarov surati asosida, CC BY 3.0",
            "Jizzax picture: after a photo by Dilshod Nazarov, CC BY 3.0");
        public static string Quit => S("Çiqiş", "Quit");
        public static string Support => S("Qöllab-quvvatlaş", "Support");
        public static string SupportHeading => S("Bekatni qöllab-quvvatlang", "Support Calritia");
        /// <summary>
        /// Each language is two literals joined with +, and the trailing space in the first piece
        /// keeps the words of the sentence apart.
        /// </summary>
        public static string SupportText => S(
            "Öyin yoqqan bölsa, uni taps.uz orqali qöllab-quvvatlaşingiz mumkin. " +
            "Kodni telefon kamerasi bilan skanerlang yoki havolani oçing.",
            "If you enjoy the game, you can support it through taps.uz. Scan the " +
            "code with your phone's camera, or open the link.");
        public static string OpenLink => S("Havolani oçiş", "Open the link");
        public static string Close => S("Yopiş", "Close");
        public static string Paused => S("Pauza", "Paused");
        public static string Resume => S("Davom etiş", "Resume");
        public static string Restart => S("Qayta boşlaş", "Restart");

        public static string HowTo => S("Qanday öynaladi", "How to play");
        public static string Language => S("Til", "Language");
        public static string Look => S("Köriniş", "Look");
        /// <summary>
        /// Index 0 is light and 1 is dark.
        /// </summary>
        public static string[] Looks => Lang == 0 ? new[] { "Yoruğ", "Qoronğu" } : new[] { "Light", "Dark" };
        public static string Music => S("Musiqa", "Music");
        public static string Sounds => S("Tovuşlar", "Sounds");
        public static string Fullscreen => S("Töliq ekran", "Full screen");
        /// <summary>
        /// Index 0 is off and 1 is on, so a flag turned into 0 or 1 picks the matching word.
        /// </summary>
        public static string[] OnOff => Lang == 0 ? new[] { "Öçiq", "Yoniq" } : new[] { "Off", "On" };
        public static string Done => S("Tayyor", "Done");

        public static string NewBest => S("Yangi rekord", "New best");
        /// <summary>
        /// The city name is appended after a colon in both languages.
        /// </summary>
        public static string Unlocked(string city) =>
            Lang == 0 ? "Yangi şahar oçildi: " + city : "New city open: " + city;
        public static string StatWeeks => S("hafta", "weeks");
        public static string StatStops => S("calritia", "stops");
        public static string StatRoutes => S("yönaliş", "routes");

        public static string EndGame => S("Öyinni tugatiş", "End the game");
        public static string CalmOver => S("Öyin tugadi", "Game ended");

        /// <summary>
        /// Not routed through Lang: these names stay the same in either language, and each one's
        /// index is the Lang value that selects it.
        /// </summary>
        public static readonly string[] LangNames = { "Özbekça", "English" };
    }
}
