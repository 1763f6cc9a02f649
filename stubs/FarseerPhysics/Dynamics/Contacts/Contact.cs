// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;

namespace FarseerPhysics.Dynamics.Contacts
{
    /// <summary>
    /// Two fixtures that touch, from the step they begin touching to the step they stop.
    /// </summary>
    public class Contact
    {
        private static readonly List<ManifoldPoint> scratch = new List<ManifoldPoint>();

        // A and B keep their order for the solver; Swapped flips the public view while B's
        // handlers run. Reported is set once OnCollision was raised, so OnSeparation pairs with it.
        internal readonly Fixture A;
        internal readonly Fixture B;
        internal readonly long Key;
        internal List<ManifoldPoint> Points = new List<ManifoldPoint>();
        internal bool Touching = true;
        internal bool Reported;
        internal bool Swapped;
        internal int Stamp;
        private List<ManifoldPoint> spare = new List<ManifoldPoint>();
        private Vector2 normal;
        private float friction;
        private float restitution;

        internal Contact(Fixture a, Fixture b, long key)
        {
            A = a;
            B = b;
            Key = key;
            Enabled = true;
        }

        /// <summary>
        /// In an event handler, the handler owner's fixture; otherwise the first fixture.
        /// </summary>
        public Fixture FixtureA
        {
            get { return Swapped ? B : A; }
        }

        /// <summary>In an event handler, the other fixture; otherwise the second fixture.</summary>
        public Fixture FixtureB
        {
            get { return Swapped ? A : B; }
        }

        /// <summary>
        /// False when the solver ignores the contact, because an OnCollision handler returned
        /// false or the game cleared it; it stays so until the fixtures separate.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Unit normal at the deepest point, from <see cref="FixtureA"/> to <see cref="FixtureB"/>.
        /// </summary>
        public Vector2 Normal
        {
            get { return Swapped ? -normal : normal; }
        }

        /// <summary>
        /// Speed (zero or more) at which the fixtures approached along the normal when they
        /// began touching.
        /// </summary>
        public float ImpactSpeed { get; internal set; }

        /// <summary>True until the fixtures separate or one of them leaves the world.</summary>
        public bool IsTouching()
        {
            return Touching;
        }

        // Takes the new points, carrying impulses over from old points with the same key.
        internal void Update(List<ManifoldPoint> points)
        {
            spare.Clear();
            float deepest = float.MaxValue;
            foreach (ManifoldPoint point in points)
            {
                ManifoldPoint p = point;
                foreach (ManifoldPoint old in Points)
                {
                    if (old.Key == p.Key)
                    {
                        p.NormalImpulse = old.NormalImpulse;
                        p.TangentImpulse = old.TangentImpulse;
                    }
                }
                if (p.Separation < deepest)
                {
                    deepest = p.Separation;
                    normal = p.Normal;
                }
                spare.Add(p);
            }
            List<ManifoldPoint> t = Points;
            Points = spare;
            spare = t;
        }

        internal float ComputeImpactSpeed()
        {
            float speed = 0;
            foreach (ManifoldPoint p in Points)
            {
                speed = Math.Max(speed, -Vector2.Dot(p.Normal, RelativeVelocity(p.Point - A.Body.Center, p.Point - B.Body.Center)));
            }
            return speed;
        }

        // Effective masses and bounce targets, then last step's impulses are applied again.
        internal void InitVelocityConstraints()
        {
            friction = (float)Math.Sqrt(Math.Max(0, A.Friction * B.Friction));
            restitution = Math.Max(A.Restitution, B.Restitution);
            for (int i = 0; i < Points.Count; i++)
            {
                ManifoldPoint p = Points[i];
                Vector2 n = p.Normal, t = new Vector2(n.Y, -n.X);
                p.RA = p.Point - A.Body.Center;
                p.RB = p.Point - B.Body.Center;
                p.NormalMass = EffectiveMass(p.RA, p.RB, n);
                p.TangentMass = EffectiveMass(p.RA, p.RB, t);
                float vn = Vector2.Dot(n, RelativeVelocity(p.RA, p.RB));
                p.VelocityBias = vn < -Settings.VelocityThreshold ? -restitution * vn : 0;
                Apply(p.NormalImpulse * n + p.TangentImpulse * t, p.RA, p.RB);
                Points[i] = p;
            }
        }

        // One pass of friction, then non-penetration, impulses.
        internal void SolveVelocityConstraints()
        {
            for (int i = 0; i < Points.Count; i++)
            {
                ManifoldPoint p = Points[i];
                Vector2 n = p.Normal, t = new Vector2(n.Y, -n.X);
                float vt = Vector2.Dot(t, RelativeVelocity(p.RA, p.RB));
                float maxFriction = friction * p.NormalImpulse;
                float tangent = MathHelper.Clamp(p.TangentImpulse - p.TangentMass * vt, -maxFriction, maxFriction);
                Apply((tangent - p.TangentImpulse) * t, p.RA, p.RB);
                p.TangentImpulse = tangent;

                float vn = Vector2.Dot(n, RelativeVelocity(p.RA, p.RB));
                float normalImpulse = Math.Max(p.NormalImpulse - p.NormalMass * (vn - p.VelocityBias), 0);
                Apply((normalImpulse - p.NormalImpulse) * n, p.RA, p.RB);
                p.NormalImpulse = normalImpulse;
                Points[i] = p;
            }
        }

        // Pushes the fixtures apart from their current positions; true when little overlap is left.
        internal bool SolvePositionConstraints()
        {
            Body a = A.Body, b = B.Body;
            A.Synchronize();
            B.Synchronize();
            scratch.Clear();
            Narrowphase.Collide(A.WorldParts, B.WorldParts, scratch);
            float minSeparation = 0;
            foreach (ManifoldPoint p in scratch)
            {
                minSeparation = Math.Min(minSeparation, p.Separation);
                float c = MathHelper.Clamp(Settings.Baumgarte * (p.Separation + Settings.LinearSlop), -Settings.MaxLinearCorrection, 0);
                Vector2 ra = p.Point - a.Center, rb = p.Point - b.Center;
                Vector2 impulse = -c * EffectiveMass(ra, rb, p.Normal) * p.Normal;
                a.ApplyPositionImpulse(-impulse, ra);
                b.ApplyPositionImpulse(impulse, rb);
            }
            return minSeparation >= -3 * Settings.LinearSlop;
        }

        private Vector2 RelativeVelocity(Vector2 ra, Vector2 rb)
        {
            Body a = A.Body, b = B.Body;
            return b.V + MathUtils.Cross(b.W, rb) - a.V - MathUtils.Cross(a.W, ra);
        }

        private void Apply(Vector2 impulse, Vector2 ra, Vector2 rb)
        {
            A.Body.ApplySolverImpulse(-impulse, ra);
            B.Body.ApplySolverImpulse(impulse, rb);
        }

        // Inverse of the bodies' combined inverse mass along axis at the given offsets.
        private float EffectiveMass(Vector2 ra, Vector2 rb, Vector2 axis)
        {
            Body a = A.Body, b = B.Body;
            float ca = MathUtils.Cross(ra, axis), cb = MathUtils.Cross(rb, axis);
            float k = a.SolverInvMass + b.SolverInvMass + a.SolverInvI * ca * ca + b.SolverInvI * cb * cb;
            return k > 0 ? 1f / k : 0;
        }
    }
}
