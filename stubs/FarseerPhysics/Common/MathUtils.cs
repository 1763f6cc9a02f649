// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    // A body's position and rotation, mapping body-local points to world points.
    internal struct Transform
    {
        public Vector2 P;
        public float C;
        public float S;

        public Transform(Vector2 position, float angle)
        {
            P = position;
            C = (float)Math.Cos(angle);
            S = (float)Math.Sin(angle);
        }

        public Vector2 Apply(Vector2 v)
        {
            return Rotate(v) + P;
        }

        public Vector2 Rotate(Vector2 v)
        {
            return new Vector2(C * v.X - S * v.Y, S * v.X + C * v.Y);
        }

        public Vector2 ApplyInverse(Vector2 v)
        {
            float x = v.X - P.X, y = v.Y - P.Y;
            return new Vector2(C * x + S * y, -S * x + C * y);
        }
    }

    internal static class MathUtils
    {
        // z of the 3D cross product.
        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        // Angular speed w crossed with offset r: the velocity of the offset point.
        public static Vector2 Cross(float w, Vector2 r)
        {
            return new Vector2(-w * r.Y, w * r.X);
        }

        public static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 e = b - a;
            float len2 = e.LengthSquared();
            return len2 <= 1e-12f ? a : a + e * MathHelper.Clamp(Vector2.Dot(p - a, e) / len2, 0f, 1f);
        }
    }
}
