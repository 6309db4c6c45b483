/*
 * Keeps the palette as mutable static colours that Apply recomputes from one Theme. Ground, water
 * and ink come straight from the day or night fields, and the panel, faint, dim and water-text
 * colours are blends between them at fixed fractions. The static constructor applies the plain day
 * theme, so the fields already hold colours before any call. Callers must read them again after
 * each Apply. IsNight and City record the last choice.
 */
namespace Calritia.Game
{
    using System.Collections.Generic;
    using Calritia.Sim;
    using UnityEngine;

    /// <summary>
    /// The game's colours. Each city has its own day and night theme for the ground, the water
    /// and the ink, and the remaining colours are mixed from those. Cities that are not listed
    /// use the plain theme.
    /// </summary>
    public static class Pal
    {
        public static bool IsNight { get; private set; }

        public static Color32 Night;
        public static Color32 Water;
        public static Color32 WaterText;
        public static Color32 Cream;
        public static Color32 Dim;
        public static Color32 Faint;
        public static Color32 Panel;
        public static Color32 PanelHi;
        public static Color32 Danger;
        public static Color32 Amber;
        public static Color32 Tile;
        public static Color32 TileGlyph;
        public static Color32[] Lines;

        /// <summary>
        /// Colours are stored as 0xRRGGBB ints and turned into Color32 by Hex. First is the
        /// rotation offset into the line lists.
        /// </summary>
        public struct Theme
        {
            public int Ground;
            public int Water;
            public int Ink;
            public int NightGround;
            public int NightWater;
            public int NightInk;
            public int First;

            public Theme(
                int ground, int water, int ink, int nightGround, int nightWater, int nightInk, int first)
            {
                Ground = ground;
                Water = water;
                Ink = ink;
                NightGround = nightGround;
                NightWater = nightWater;
                NightInk = nightInk;
                First = first;
            }
        }

        // The sheet colours stay the same whatever the city's theme is.
        public static readonly Color32 Sheet = Hex(0xFFFFFF);
        public static readonly Color32 SheetTile = Hex(0xEEF0F3);
        public static readonly Color32 Ink = Hex(0x000000);
        public static readonly Color32 InkDim = Hex(0x666A73);
        public static readonly Color32 InkDanger = Hex(0xD92D3F);

        public static string City { get; private set; }

        /// <summary>
        /// Used when no city has been set or the city is not a key of Themes.
        /// </summary>
        static readonly Theme Plain = new Theme(
            0xF4F5F7, 0xC5DAEC, 0x141933, 0x12162A, 0x1C3157, 0xF3EDE2, 0);

        /// <summary>
        /// Keys are looked up with the default string comparer, so a city name must match exactly,
        /// including case.
        /// </summary>
        public static readonly Dictionary<string, Theme> Themes = new Dictionary<string, Theme>
        {
            { "toshkent",  new Theme(0xF1EFE6, 0xB4CDE3, 0x1F2A3A, 0x101826, 0x26405E, 0xF1EFE6, 0) },
            { "qoqon",     new Theme(0xF4EFDF, 0xA8DCCF, 0x2B2118, 0x13201C, 0x1D4A42, 0xF4EFDF, 2) },
            { "samarqand", new Theme(0xEEF1EA, 0x9DD5D0, 0x14302F, 0x0B1D1E, 0x145052, 0xEEF1EA, 5) },
            { "buxoro",    new Theme(0xF5EBDA, 0xB7D6E3, 0x3A2214, 0x1C130D, 0x2A4A5A, 0xF5EBDA, 6) },
            { "namangan",  new Theme(0xF1F2E1, 0xB5DCC4, 0x27301A, 0x141A0F, 0x22513A, 0xF1F2E1, 2) },
            { "andijon",   new Theme(0xEEF0E6, 0xB0D6E8, 0x1D2E2A, 0x0F1A18, 0x1D4558, 0xEEF0E6, 3) },
            { "fargona",   new Theme(0xEFF2EE, 0xADCBEB, 0x222B45, 0x121528, 0x283F78, 0xEFF2EE, 4) },
            { "xiva",      new Theme(0xF3EADC, 0x8FD0CC, 0x3C2416, 0x1E1610, 0x14524E, 0xF3EADC, 1) },
            { "nukus",     new Theme(0xF4EEEC, 0xB3CCE6, 0x3A2026, 0x1E1216, 0x2A4366, 0xF4EEEC, 5) },
            { "qarshi",    new Theme(0xECEFE2, 0x9FCFC0, 0x2F2418, 0x111A15, 0x1B4E43, 0xECEFE2, 3) },
            { "termiz",    new Theme(0xF5EDE2, 0xA4C8E0, 0x3E1C12, 0x230F0A, 0x1A4A5E, 0xF5EDE2, 6) },
            { "navoiy",    new Theme(0xF3ECDA, 0xA9D4C2, 0x33281A, 0x16130C, 0x1E4C3E, 0xF3ECDA, 4) },
            { "jizzax",    new Theme(0xEFF0EC, 0xA7C6D6, 0x1E2C33, 0x101A1F, 0x21465A, 0xEFF0EC, 0) },
            { "guliston",  new Theme(0xF2EDE6, 0xADD9BE, 0x3A2318, 0x1A130F, 0x1C4E36, 0xF2EDE6, 1) },
        };

        // Line colours start at the theme's first colour and walk the seven in a fixed order
        // from there.
        static readonly int[] DayLines = { 0x0C9E92, 0xD98500, 0xD92B5A, 0x58992A, 0x7450E0, 0x1F7FE0, 0xE8622F };
        /// <summary>
        /// Kept in the same order as DayLines, and both use the same rotation, so Lines[i] is the
        /// same slot by day and by night.
        /// </summary>
        static readonly int[] NightLines = { 0x25D0C0, 0xFFB23E, 0xFF4F79, 0x8FD14F, 0x9D7BFF, 0x4FA8FF, 0xFF8A5B };

        static Pal() => Apply(false);

        /// <summary>
        /// Re-colours the palette for day or night, switching to the given city's theme when a
        /// city is passed and keeping the current one otherwise.
        /// </summary>
        public static void Apply(bool night, string city = null)
        {
            IsNight = night;
            // A null city keeps the previous one, so switching between day and night needs only
            // the flag. An unknown name is still stored and falls back to Plain below.
            if (city != null)
            {
                City = city;
            }
            var t = City != null && Themes.TryGetValue(City, out var found) ? found : Plain;
            Night = Hex(night ? t.NightGround : t.Ground);
            Water = Hex(night ? t.NightWater : t.Water);
            Cream = Hex(night ? t.NightInk : t.Ink);
            // Mix moves each channel from ground toward ink by the fraction: with the plain day
            // theme, red 244 toward 20 at 0.055 gives about 244 − 12.3 ≈ 231.7.
            Panel = Mix(Night, Cream, night ? 0.07f : 0.055f);
            PanelHi = Mix(Night, Cream, night ? 0.14f : 0.11f);
            Faint = Mix(Night, Cream, night ? 0.3f : 0.22f);
            Dim = Mix(Night, Cream, night ? 0.6f : 0.68f);
            WaterText = Mix(Water, Cream, night ? 0.3f : 0.38f);
            Danger = Hex(night ? 0xFF5A5F : 0xD92D3F);
            Amber = Hex(night ? 0xFFB23E : 0xD98500);
            Tile = night ? Mix(Night, Cream, 0.1f) : Hex(0xFFFFFF);
            TileGlyph = Cream;
            var lines = night ? NightLines : DayLines;
            // A new array is made on each call, so a reference kept from an earlier call still
            // holds the old colours.
            Lines = new Color32[lines.Length];
            for (var i = 0; i < lines.Length; i++)
            {
                // Rotates by First: with First 2, Lines[0] is the third entry, and Lines[5] wraps
                // to (5 + 2) % 7 = 0, the first.
                Lines[i] = Hex(lines[(i + t.First) % lines.Length]);
            }
        }

        /// <summary>
        /// Each byte cast keeps only the low 8 bits of its shift, which splits 0xRRGGBB into
        /// channels. Alpha defaults to opaque.
        /// </summary>
        public static Color32 Hex(int rgb, byte a = 255) => new Color32(
            (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, a);

        /// <summary>
        /// Alpha is a 0 to 1 fraction that is rounded and then clamped, so 1.2 gives 255 instead of
        /// wrapping, and −0.1 gives 0.
        /// </summary>
        public static Color32 Alpha(Color32 c, float a) => new Color32(
            c.r, c.g, c.b, (byte)Mathf.Clamp(Mathf.RoundToInt(a * 255), 0, 255));

        public static Color32 Mix(Color32 a, Color32 b, float t) => Color32.Lerp(a, b, t);
    }
}
