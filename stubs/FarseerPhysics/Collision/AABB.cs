// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    /// <summary>An axis-aligned bounding box.</summary>
    public struct AABB
    {
        /// <summary>The corner with the smallest coordinates.</summary>
        public Vector2 LowerBound;

        /// <summary>The corner with the largest coordinates.</summary>
        public Vector2 UpperBound;

        /// <summary>Creates a box from its two corners.</summary>
        public AABB(Vector2 lowerBound, Vector2 upperBound)
        {
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }

        /// <summary>True when the two boxes overlap or touch.</summary>
        public static bool TestOverlap(ref AABB a, ref AABB b)
        {
            return a.LowerBound.X <= b.UpperBound.X && b.LowerBound.X <= a.UpperBound.X
                && a.LowerBound.Y <= b.UpperBound.Y && b.LowerBound.Y <= a.UpperBound.Y;
        }
    }
}
