// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    /// <summary>A list of points: a polygon outline or an edge.</summary>
    public class Vertices : List<Vector2>
    {
        /// <summary>Creates an empty list.</summary>
        public Vertices()
        {
        }

        /// <summary>Creates a list holding a copy of the given points.</summary>
        public Vertices(IEnumerable<Vector2> vertices) : base(vertices)
        {
        }
    }

    /// <summary>Builds simple outlines.</summary>
    public static class PolygonTools
    {
        /// <summary>
        /// Returns the two points of an edge; a PolygonShape built from them is a two-sided
        /// segment.
        /// </summary>
        public static Vertices CreateEdge(Vector2 start, Vector2 end)
        {
            return new Vertices { start, end };
        }

        /// <summary>Returns a rectangle outline centred on the origin.</summary>
        internal static Vertices CreateRectangle(float halfWidth, float halfHeight)
        {
            return new Vertices
            {
                new Vector2(-halfWidth, -halfHeight),
                new Vector2(halfWidth, -halfHeight),
                new Vector2(halfWidth, halfHeight),
                new Vector2(-halfWidth, halfHeight),
            };
        }
    }
}
