// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using Microsoft.Xna.Framework;

namespace Nine
{
    /// <summary>
    /// Axis-aligned rectangle in world units. Min and Max are public fields, in that order, so
    /// MonoGame's ReflectiveReader can read it from content.
    /// </summary>
    public struct BoundingRectangle
    {
        /// <summary>The corner with the smallest X and Y.</summary>
        public Vector2 Min;

        /// <summary>The corner with the largest X and Y.</summary>
        public Vector2 Max;

        /// <summary>
        /// Tells whether the other rectangle lies fully inside this one, overlaps it, or misses
        /// it. Touching edges count as an overlap.
        /// </summary>
        public ContainmentType Contains(BoundingRectangle other)
        {
            if (other.Max.X < Min.X || other.Min.X > Max.X || other.Max.Y < Min.Y || other.Min.Y > Max.Y)
            {
                return ContainmentType.Disjoint;
            }

            if (other.Min.X >= Min.X && other.Max.X <= Max.X && other.Min.Y >= Min.Y && other.Max.Y <= Max.Y)
            {
                return ContainmentType.Contains;
            }

            return ContainmentType.Intersects;
        }
    }
}
