/*
 * Plain level data for a circle: color, radius and position.
 */
using Microsoft.Xna.Framework;

namespace Bubbles
{
    public struct LevelCircle
    {
        public Color Color;
        public float Radius;
        public Vector2 Position;
    }
}
