/*
 * Plain level data for a rectangle: color, static and collision flags, integer hardness, texture
 * name, width, height, rotation and position.
 */
using Microsoft.Xna.Framework;

namespace Bubbles
{
    public struct LevelRectangle
    {        
        public Color Color;
        public bool IsStatic;
        public bool CollisonEnabled;
        public int Hardness;
        public string Texture;
        public float Width;
        public float Height;
        public float Rotation;
        public Vector2 Position;
    }
}
