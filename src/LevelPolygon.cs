/*
 * Plain level data for a polygon: vertices with a bounding rectangle from the Nine library, a
 * collision toggle, two texture names, and friction and restitution values.
 */
using Microsoft.Xna.Framework;
using Nine;

namespace Bubbles
{
    public struct LevelPolygon
    {
        public bool CollisionEnabled;
        public string Texture;
        public string SurfaceTexture;
        public float Friction;
        public float Restitution;
        public Vector2[] Vertices;
        public BoundingRectangle Bounds;
    }
}
