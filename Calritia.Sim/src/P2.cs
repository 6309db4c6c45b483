/*
 * Immutable 2D point and vector with addition, subtraction, scaling, length, distance and linear
 * interpolation, used for station positions and track geometry.
 */
using System;

namespace Calritia.Sim;

public readonly struct P2
{
    public readonly float X, Y;
    public P2(float x, float y) { X = x; Y = y; }
    public static P2 operator +(P2 a, P2 b) => new(a.X + b.X, a.Y + b.Y);
    public static P2 operator -(P2 a, P2 b) => new(a.X - b.X, a.Y - b.Y);
    public static P2 operator *(P2 a, float k) => new(a.X * k, a.Y * k);
    public float Length => MathF.Sqrt(X * X + Y * Y);
    public static float Dist(P2 a, P2 b) => (a - b).Length;
    /// <summary>
    /// t = 0 gives a and t = 1 gives b; values outside 0..1 extrapolate.
    /// </summary>
    public static P2 Lerp(P2 a, P2 b, float t) => new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
}
