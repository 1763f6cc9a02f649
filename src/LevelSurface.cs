/*
 * Plain level data for a surface: color, width, texture name and a vertex array.
 */
using Microsoft.Xna.Framework;

namespace Bubbles
{
    public struct LevelSurface
    {
        public Color Color;
        public float Width;
        public string Texture;
        public Vector2[] Vertices;
    }
}
