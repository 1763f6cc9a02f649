// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Collision filter bits Cat1 to Cat31, plus None and All. Two fixtures touch only when each
    /// one's <see cref="Fixture.CollisionCategories"/> meet the other's
    /// <see cref="Fixture.CollidesWith"/>.
    /// </summary>
    [Flags]
    public enum CollisionCategory
    {
        /// <summary>No category: a fixture with this mask touches nothing.</summary>
        None = 0,
        /// <summary>Category 1, the default category of every fixture.</summary>
        Cat1 = 1 << 0,
        Cat2 = 1 << 1,
        Cat3 = 1 << 2,
        Cat4 = 1 << 3,
        Cat5 = 1 << 4,
        Cat6 = 1 << 5,
        Cat7 = 1 << 6,
        Cat8 = 1 << 7,
        Cat9 = 1 << 8,
        Cat10 = 1 << 9,
        Cat11 = 1 << 10,
        Cat12 = 1 << 11,
        Cat13 = 1 << 12,
        Cat14 = 1 << 13,
        Cat15 = 1 << 14,
        Cat16 = 1 << 15,
        Cat17 = 1 << 16,
        Cat18 = 1 << 17,
        Cat19 = 1 << 18,
        Cat20 = 1 << 19,
        Cat21 = 1 << 20,
        Cat22 = 1 << 21,
        Cat23 = 1 << 22,
        Cat24 = 1 << 23,
        Cat25 = 1 << 24,
        Cat26 = 1 << 25,
        Cat27 = 1 << 26,
        Cat28 = 1 << 27,
        Cat29 = 1 << 28,
        Cat30 = 1 << 29,
        Cat31 = 1 << 30,
        /// <summary>Every category, the default mask of every fixture.</summary>
        All = int.MaxValue,
    }

    /// <summary>
    /// Raised once when two fixtures begin touching. <paramref name="fixtureA"/> is the fixture
    /// of the body or fixture whose handler is called, <paramref name="fixtureB"/> the other one.
    /// Returning false from any handler makes the contact not collide until they separate.
    /// </summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    /// <summary>
    /// Raised once when two fixtures that began touching stop touching, including when either
    /// body is removed from the world. <paramref name="fixtureA"/> is the handler owner's fixture.
    /// </summary>
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    /// <summary>Attaches a shape to a body, with its material and collision filter.</summary>
    public class Fixture
    {
        private static int nextId;

        internal readonly int Id;
        internal readonly WorldPart[] WorldParts;
        internal readonly float Density;
        internal AABB Box;
        private int syncedVersion = -1;

        /// <summary>
        /// Creates a fixture on <paramref name="body"/>; use <see cref="Body.CreateFixture"/>.
        /// </summary>
        internal Fixture(Body body, Shape shape, float density)
        {
            Id = ++nextId;
            Body = body;
            Shape = shape;
            Density = density;
            WorldParts = new WorldPart[shape.Parts.Length];
            for (int i = 0; i < WorldParts.Length; i++)
            {
                WorldParts[i] = new WorldPart(shape.Parts[i]);
            }
        }

        /// <summary>The body this fixture belongs to.</summary>
        public Body Body { get; private set; }

        /// <summary>The collision shape, in body coordinates.</summary>
        public Shape Shape { get; private set; }

        /// <summary>Any object the game wants to find from this fixture.</summary>
        public object UserData;

        /// <summary>
        /// Bounciness from 0 (no bounce) to 1; a contact uses the larger of its two fixtures'.
        /// </summary>
        public float Restitution;

        /// <summary>
        /// Friction coefficient; a contact uses the square root of the product of its two
        /// fixtures' values.
        /// </summary>
        public float Friction = 0.2f;

        /// <summary>The categories this fixture belongs to (Cat1 by default).</summary>
        public CollisionCategory CollisionCategories = CollisionCategory.Cat1;

        /// <summary>The categories this fixture collides with (All by default).</summary>
        public CollisionCategory CollidesWith = CollisionCategory.All;

        /// <summary>
        /// Raised when this fixture begins touching another; see <see cref="OnCollisionEventHandler"/>.
        /// </summary>
        public OnCollisionEventHandler OnCollision;

        /// <summary>
        /// Raised when this fixture stops touching another; see <see cref="OnSeparationEventHandler"/>.
        /// </summary>
        public OnSeparationEventHandler OnSeparation;

        /// <summary>
        /// True when the world point lies inside this fixture's shape (edges contain no points).
        /// </summary>
        public bool TestPoint(ref Vector2 point)
        {
            return Shape.TestLocalPoint(Body.Xf.ApplyInverse(point));
        }

        /// <summary>Brings the world-space pieces and bounding box up to date with the body.</summary>
        internal void Synchronize()
        {
            if (syncedVersion == Body.Version)
            {
                return;
            }
            syncedVersion = Body.Version;
            Vector2 min = new Vector2(float.MaxValue), max = new Vector2(float.MinValue);
            for (int i = 0; i < WorldParts.Length; i++)
            {
                WorldParts[i].Update(ref Body.Xf);
                min = Vector2.Min(min, WorldParts[i].Box.LowerBound);
                max = Vector2.Max(max, WorldParts[i].Box.UpperBound);
            }
            Box = new AABB(min, max);
        }
    }
}
