/*
 * Holds one expanding ring's position, colour, radius, width, growth rate, current age and
 * lifetime.
 */
using UnityEngine;

namespace Calritia.Game
{
    // Short-lived expanding rings.
    public struct Pulse
    {
        public Vector2 At;
        public Color32 Color;
        public float Radius, Width, Grow;
        public float Age, Life;

        /// <summary>
        /// Fills every field except Age, which starts at zero.
        /// </summary>
        public static Pulse Ring(Vector2 at, Color32 color, float radius, float width,
                                 float grow, float life) =>
            new Pulse { At = at, Color = color, Radius = radius, Width = width, Grow = grow, Life = life };
    }
}
