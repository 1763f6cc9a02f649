// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Dynamics
{
    /// <summary>How a body moves.</summary>
    public enum BodyType
    {
        /// <summary>Never moves by itself; the default.</summary>
        Static,
        /// <summary>Moved by gravity, forces, impulses, contacts and joints.</summary>
        Dynamic,
    }

    /// <summary>A rigid body: a position, a rotation and the fixtures attached to it.</summary>
    public class Body
    {
        // Xf maps body to world coordinates; Version changes whenever it does. The solver works
        // on the centre of mass (Center, LocalCenter in body coordinates), Angle, the velocities
        // V and W, and SolverInvMass/SolverInvI (zero while static or asleep).
        internal Transform Xf = new Transform(Vector2.Zero, 0);
        internal int Version;
        internal Vector2 LocalCenter;
        internal Vector2 Center;
        internal float Angle;
        internal Vector2 V;
        internal float W;
        internal Vector2 Force;
        internal float InvMass;
        internal float InvI;
        internal float SolverInvMass;
        internal float SolverInvI;
        internal readonly List<Joint> Joints = new List<Joint>();

        private BodyType bodyType = BodyType.Static;
        private bool awake = true;
        private float mass;

        /// <summary>Creates a static body at the origin in <paramref name="world"/>.</summary>
        public Body(World world)
        {
            FixtureList = new List<Fixture>();
            world.BodyList.Add(this);
        }

        /// <summary>The fixtures attached to this body.</summary>
        public List<Fixture> FixtureList { get; private set; }

        /// <summary>Any object the game wants to find from this body.</summary>
        public object UserData;

        /// <summary>Damping of the linear velocity, per second.</summary>
        public float LinearDamping;

        /// <summary>Damping of the angular velocity, per second.</summary>
        public float AngularDamping;

        /// <summary>
        /// Raised when one of this body's fixtures begins touching another fixture; see
        /// <see cref="OnCollisionEventHandler"/>.
        /// </summary>
        public OnCollisionEventHandler OnCollision;

        /// <summary>Raised when one of this body's fixtures stops touching another fixture.</summary>
        public OnSeparationEventHandler OnSeparation;

        /// <summary>The body origin in world coordinates; setting it moves the body at once.</summary>
        public Vector2 Position
        {
            get { return Xf.P; }
            set
            {
                Xf.P = value;
                Center = Xf.Apply(LocalCenter);
                Version++;
            }
        }

        /// <summary>The rotation in radians; setting it turns the body about its origin.</summary>
        public float Rotation
        {
            get { return Angle; }
            set
            {
                Angle = value;
                Xf = new Transform(Xf.P, value);
                Center = Xf.Apply(LocalCenter);
                Version++;
            }
        }

        /// <summary>Velocity of the centre of mass.</summary>
        public Vector2 LinearVelocity
        {
            get { return V; }
            set
            {
                if (bodyType == BodyType.Dynamic)
                {
                    V = value;
                    awake = true;
                }
            }
        }

        /// <summary>Angular velocity in radians per second.</summary>
        public float AngularVelocity
        {
            get { return W; }
        }

        /// <summary>Static or dynamic; changing it recomputes the mass.</summary>
        public BodyType BodyType
        {
            get { return bodyType; }
            set
            {
                bodyType = value;
                V = value == BodyType.Static ? Vector2.Zero : V;
                W = value == BodyType.Static ? 0 : W;
                awake = true;
                ResetMassData();
            }
        }

        /// <summary>
        /// Mass from the fixtures' areas and densities. A dynamic body whose fixtures have no
        /// area (edges only) gets mass 1 and does not rotate.
        /// </summary>
        public float Mass
        {
            get { return mass; }
        }

        /// <summary>
        /// False while asleep: the body then holds still until a force, an impulse, a new
        /// contact or setting this to true wakes it. Bodies never fall asleep by themselves.
        /// </summary>
        public bool Awake
        {
            get { return awake; }
            set
            {
                awake = value;
                V = value ? V : Vector2.Zero;
                W = value ? W : 0;
            }
        }

        /// <summary>Attaches a shape with the given density and recomputes the mass.</summary>
        public Fixture CreateFixture(Shape shape, float density)
        {
            var fixture = new Fixture(this, shape, density);
            FixtureList.Add(fixture);
            ResetMassData();
            return fixture;
        }

        /// <summary>Applies a force at the centre of mass during the next step.</summary>
        public void ApplyForce(Vector2 force)
        {
            ApplyForce(ref force);
        }

        /// <summary>Applies a force at the centre of mass during the next step.</summary>
        public void ApplyForce(ref Vector2 force)
        {
            if (bodyType == BodyType.Dynamic)
            {
                Force += force;
                awake = true;
            }
        }

        /// <summary>Changes the velocity at once by impulse / mass.</summary>
        public void ApplyLinearImpulse(Vector2 impulse)
        {
            ApplyLinearImpulse(ref impulse);
        }

        /// <summary>Changes the velocity at once by impulse / mass.</summary>
        public void ApplyLinearImpulse(ref Vector2 impulse)
        {
            if (bodyType == BodyType.Dynamic)
            {
                V += InvMass * impulse;
                awake = true;
            }
        }

        /// <summary>
        /// Recomputes mass, centre of mass and inertia from the fixtures; call it after resizing
        /// a fixture's shape.
        /// </summary>
        public void ResetMassData()
        {
            mass = 0;
            float inertia = 0;
            Vector2 weighted = Vector2.Zero;
            foreach (Fixture fixture in FixtureList)
            {
                float m, i;
                Vector2 c;
                fixture.Shape.ComputeMass(fixture.Density, out m, out c, out i);
                mass += m;
                weighted += m * c;
                inertia += i;
            }

            LocalCenter = mass > 0 ? weighted / mass : Vector2.Zero;
            inertia -= mass * LocalCenter.LengthSquared();
            bool dynamic = bodyType == BodyType.Dynamic;
            mass = dynamic && mass <= 0 ? 1 : mass;
            InvMass = dynamic ? 1f / mass : 0;
            InvI = dynamic && inertia > 0 ? 1f / inertia : 0;
            Center = Xf.Apply(LocalCenter);
            Version++;
        }

        // Rebuilds the transform after the solver moved the centre of mass or the angle.
        internal void SynchronizeTransform()
        {
            Xf = new Transform(Vector2.Zero, Angle);
            Xf.P = Center - Xf.Rotate(LocalCenter);
            Version++;
        }

        // Velocity impulse at offset r from the centre of mass, with the solver's masses.
        internal void ApplySolverImpulse(Vector2 impulse, Vector2 r)
        {
            V += SolverInvMass * impulse;
            W += SolverInvI * MathUtils.Cross(r, impulse);
        }

        // Moves the body as a position impulse at offset r would.
        internal void ApplyPositionImpulse(Vector2 impulse, Vector2 r)
        {
            if (SolverInvMass != 0 || SolverInvI != 0)
            {
                Center += SolverInvMass * impulse;
                Angle += SolverInvI * MathUtils.Cross(r, impulse);
                SynchronizeTransform();
            }
        }
    }
}
