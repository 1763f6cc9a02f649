// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Factories
{
    /// <summary>Creates bodies.</summary>
    public static class BodyFactory
    {
        /// <summary>Creates a static body without fixtures at the origin.</summary>
        public static Body CreateBody(World world)
        {
            return new Body(world);
        }

        /// <summary>Creates a static body without fixtures at <paramref name="position"/>.</summary>
        public static Body CreateBody(World world, Vector2 position)
        {
            return new Body(world) { Position = position };
        }
    }

    /// <summary>
    /// Creates a new static body at the origin with one fixture on it; set the body's type and
    /// position afterwards.
    /// </summary>
    public static class FixtureFactory
    {
        /// <summary>A circle of <paramref name="radius"/> centred on the body origin.</summary>
        public static Fixture CreateCircle(World world, float radius, float density)
        {
            return new Body(world).CreateFixture(new CircleShape(radius), density);
        }

        /// <summary>
        /// A <paramref name="width"/> by <paramref name="height"/> box centred on the body origin.
        /// </summary>
        public static Fixture CreateRectangle(World world, float width, float height, float density)
        {
            return new Body(world).CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(width / 2, height / 2)), density);
        }

        /// <summary>
        /// A polygon from an outline in body coordinates, concave or convex, in either winding.
        /// </summary>
        public static Fixture CreatePolygon(World world, Vertices vertices, float density)
        {
            return new Body(world).CreateFixture(new PolygonShape(vertices), density);
        }

        /// <summary>
        /// A two-sided segment from <paramref name="start"/> to <paramref name="end"/>.
        /// </summary>
        public static Fixture CreateEdge(World world, Vector2 start, Vector2 end)
        {
            return new Body(world).CreateFixture(new EdgeShape(start, end), 1);
        }
    }
}
