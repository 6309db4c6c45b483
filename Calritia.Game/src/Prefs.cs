using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Calritia.Game
{
    /// <summary>
    /// Saved between runs — best score per city and mode, the night/day
    /// look, volumes, and the language chosen on the first screen.
    ///
    /// PlayerPrefs when saving; otherwise kept in memory for this run only.
    /// </summary>
    public static class Prefs
    {
        public static bool Saving = true;
        private static readonly Dictionary<string, int> memory = new Dictionary<string, int>();
        private static readonly Dictionary<string, string> words = new Dictionary<string, string>();

        private static int Get(string key, int fallback)
        {
            if (Saving) return PlayerPrefs.GetInt(key, fallback);
            return memory.TryGetValue(key, out int v) ? v : fallback;
        }

        private static void Set(string key, int value)
        {
            if (!Saving) { memory[key] = value; return; }
            PlayerPrefs.SetInt(key, value);
            PlayerPrefs.Save();
        }

        public static string Word(string key)
        {
            if (Saving) return PlayerPrefs.GetString(key, "");
            return words.TryGetValue(key, out string v) ? v : "";
        }

        public static void Word(string key, string value)
        {
            if (!Saving) { words[key] = value; return; }
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }

        /// <summary>0 is Uzbek. Until the player chooses, a system that does
        /// not speak Uzbek starts on 1; without saving, on 0.</summary>
        public static int Language
        {
            // The system language only seeds the first value; once anything is stored, the stored
            // value wins.
            get => Get("calritia.lang", Saving && CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != "uz" ? 1 : 0);
            set => Set("calritia.lang", value);
        }
        public static bool Night
        {
            get => Get("calritia.look.night", 0) == 1;
            set => Set("calritia.look.night", value ? 1 : 0);
        }
        public static int Music { get => Get("calritia.vol.music", 6); set => Set("calritia.vol.music", Mathf.Clamp(value, 0, 10)); }
        public static int Sounds { get => Get("calritia.vol.sounds", 8); set => Set("calritia.vol.sounds", Mathf.Clamp(value, 0, 10)); }
        /// <summary>Whether fullscreen was chosen.</summary>
        public static bool Fullscreen
        {
            get => Get("calritia.fullscreen", 0) == 1;
            set => Set("calritia.fullscreen", value ? 1 : 0);
        }

        /// <summary>Which city was open — kept only when saving.</summary>
        public static string City
        {
            get => Saving ? PlayerPrefs.GetString("calritia.city", "") : "";
            set { if (Saving) { PlayerPrefs.SetString("calritia.city", value); PlayerPrefs.Save(); } }
        }

        public static Mode Mode
        {
            // A stored value outside the three modes is clamped into range instead of becoming an
            // undefined Mode.
            get => (Mode)Mathf.Clamp(Get("calritia.mode", 0), 0, 2);
            set => Set("calritia.mode", (int)value);
        }

        /// <summary>
        /// Calm has no best: it always reads 0, and Report never writes one for it.
        /// </summary>
        public static int Best(string city, Mode mode) => mode == Mode.Calm ? 0 : Get(BestKey(city, mode), 0);

        /// <summary>The best for a city across the timed modes.</summary>
        public static int Top(string city) => Get("calritia.top." + city, 0);

        /// <summary>Keeps a round's number if it is a best there, and reports
        /// whether it was.</summary>
        public static bool Report(string city, Mode mode, int delivered)
        {
            if (mode == Mode.Calm) return false;
            // Top is raised before the per-mode check, so a round can set the city's top without
            // beating its own mode's best, and the other way round.
            if (delivered > Top(city)) Set("calritia.top." + city, delivered);
            if (delivered <= Best(city, mode)) return false;
            Set(BestKey(city, mode), delivered);
            return true;
        }

        private static string BestKey(string city, Mode mode)
        {
            // Daily bests take the day in the key, so each day starts from 0; a saved key is never
            // cleaned up and stays behind.
            return "calritia.best." + city + (mode == Mode.Daily ? ".d" + DailySeed() : "");
        }

        /// <summary>Same number all day for everyone, however their clocks are
        /// set — a Tashkent date, so a city's day changes at one moment.</summary>
        public static int DailySeed()
        {
            // UTC+5, Tashkent time.
            DateTime tashkent = DateTime.UtcNow.AddHours(5);
            // For example 2024-03-07 becomes 20240307; AddHours(5) moves the day change to 19:00
            // UTC.
            return tashkent.Year * 10000 + tashkent.Month * 100 + tashkent.Day;
        }
    }
    /// <summary>One row on a board. Public fields, because Unity's JSON
    /// reader fills in only what it can see.</summary>
    [Serializable] public class BoardRow { public int rank, score, weeks; public string name; }
    /// <summary>
    /// Parsing can leave top null, and Read puts an empty array back in its place; rank 0 or less
    /// means the player is not on the board.
    /// </summary>
    [Serializable] public class Board { public int total; public BoardRow me; public bool HasMe => me != null && me.rank > 0; public BoardRow[] top = new BoardRow[0]; }
    [Serializable] public class Placing { public int best, rank, total; public bool improved; }
}
