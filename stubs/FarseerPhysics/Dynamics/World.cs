// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Dynamics
{
    /// <summary>The physics scene: bodies, joints and the contacts between them.</summary>
    public class World
    {
        private const float MaxTranslation = 2f;
        private const float MaxRotation = 0.5f * MathHelper.Pi;

        private readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        private readonly List<Body> pendingRemovals = new List<Body>();
        private readonly List<Fixture> fixtures = new List<Fixture>();
        private readonly List<ManifoldPoint> points = new List<ManifoldPoint>();
        private readonly List<Contact> begins = new List<Contact>();
        private readonly List<Contact> ends = new List<Contact>();
        private readonly List<Contact> active = new List<Contact>();
        private readonly List<Joint> joints = new List<Joint>();
        private bool locked;
        private int stamp;

        /// <summary>Creates an empty world with the given gravity.</summary>
        public World(Vector2 gravity)
        {
            Gravity = gravity;
            BodyList = new List<Body>();
            JointList = new List<Joint>();
        }

        /// <summary>Acceleration applied to every dynamic body.</summary>
        public Vector2 Gravity;

        /// <summary>The bodies in the world.</summary>
        public List<Body> BodyList { get; private set; }

        /// <summary>The joints in the world.</summary>
        public List<Joint> JointList { get; private set; }

        /// <summary>
        /// Removes a body and its joints. Its touching contacts end and raise OnSeparation on
        /// both sides. Called from a contact handler during <see cref="Step"/>, the removal waits
        /// until that step's handlers have run.
        /// </summary>
        public void RemoveBody(Body body)
        {
            if (locked)
            {
                if (body != null && !pendingRemovals.Contains(body))
                {
                    pendingRemovals.Add(body);
                }
                return;
            }
            pendingRemovals.Remove(body);
            if (body == null || !BodyList.Remove(body))
            {
                return;
            }
            foreach (Joint joint in body.Joints.ToArray())
            {
                RemoveJoint(joint);
            }

            var ended = new List<Contact>();
            foreach (Contact contact in contacts.Values)
            {
                if (contact.A.Body == body || contact.B.Body == body)
                {
                    ended.Add(contact);
                }
            }
            EndContacts(ended);
        }

        /// <summary>Adds a joint; the bodies it joins stop colliding with each other.</summary>
        public void AddJoint(Joint joint)
        {
            if (joint != null && !JointList.Contains(joint))
            {
                JointList.Add(joint);
                foreach (Body body in new[] { joint.BodyA, joint.BodyB })
                {
                    if (body != null)
                    {
                        body.Joints.Add(joint);
                        body.Awake = true;
                    }
                }
            }
        }

        /// <summary>Removes a joint.</summary>
        public void RemoveJoint(Joint joint)
        {
            if (joint != null && JointList.Remove(joint))
            {
                joint.BodyA.Joints.Remove(joint);
                if (joint.BodyB != null)
                {
                    joint.BodyB.Joints.Remove(joint);
                }
            }
        }

        /// <summary>
        /// Calls <paramref name="callback"/> for each fixture whose bounding box overlaps
        /// <paramref name="aabb"/>, until it returns false.
        /// </summary>
        public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
        {
            foreach (Body body in BodyList.ToArray())
            {
                foreach (Fixture fixture in body.FixtureList.ToArray())
                {
                    fixture.Synchronize();
                    if (AABB.TestOverlap(ref fixture.Box, ref aabb) && !callback(fixture))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Advances the world by <paramref name="dt"/> seconds: finds contacts and raises their
        /// events, applies gravity, forces and damping, solves contacts and joints and moves the
        /// bodies. Long or fast steps are split into sub-steps. Forces are cleared afterwards.
        /// </summary>
        public void Step(float dt)
        {
            // A step of zero or negative length returns here without detecting contacts or raising
            // any events. Box2D-style engines such as Farseer still update contacts on a zero step
            // and skip only the solver.
            if (dt <= 0)
            {
                return;
            }
            float maxSpeed = 0;
            foreach (Body body in BodyList)
            {
                maxSpeed = body.BodyType == BodyType.Dynamic ? Math.Max(maxSpeed, body.V.Length()) : maxSpeed;
            }
            // Unlike Farseer, which solves one step per call and handles fast bodies with
            // continuous collision, this stub splits dt into equal sub-steps, each running Collide
            // and then Solve with dt / steps. For example, a dt of 2.5 times Settings.MaxSubStep
            // with slow bodies gives ceil(2.5) = 3 sub-steps, kept between 1 and
            // Settings.MaxSubSteps. The 1e-3 subtraction stops a ratio a hair above a whole number
            // from adding a sub-step.
            int steps = (int)Math.Ceiling(Math.Max(dt / Settings.MaxSubStep, maxSpeed * dt / Settings.MaxSubStepTravel) - 1e-3f);
            steps = Math.Max(1, Math.Min(Settings.MaxSubSteps, steps));

            for (int i = 0; i < steps; i++)
            {
                locked = true;
                try
                {
                    Collide();
                }
                finally
                {
                    locked = false;
                }
                while (pendingRemovals.Count > 0)
                {
                    RemoveBody(pendingRemovals[pendingRemovals.Count - 1]);
                }
                Solve(dt / steps);
            }
            foreach (Body body in BodyList)
            {
                body.Force = Vector2.Zero;
            }
        }

        private static bool ShouldCollide(Fixture a, Fixture b)
        {
            Body ba = a.Body, bb = b.Body;
            if (ba == bb || (ba.BodyType != BodyType.Dynamic && bb.BodyType != BodyType.Dynamic)
                || (a.CollisionCategories & b.CollidesWith) == 0 || (b.CollisionCategories & a.CollidesWith) == 0)
            {
                return false;
            }
            // Here any joint between the two bodies turns off their collision. Farseer does so
            // only for joints whose CollideConnected is false, which is its default; this stub has
            // no such flag.
            foreach (Joint joint in ba.Joints)
            {
                if (joint.BodyA == bb || joint.BodyB == bb)
                {
                    return false;
                }
            }
            return true;
        }

        // Sweeps the fixtures' bounding boxes along x, tests overlapping pairs exactly, updates
        // the contacts and raises separation, then collision events.
        private void Collide()
        {
            stamp++;
            fixtures.Clear();
            foreach (Body body in BodyList)
            {
                foreach (Fixture fixture in body.FixtureList)
                {
                    if (fixture.CollisionCategories != CollisionCategory.None && fixture.CollidesWith != CollisionCategory.None)
                    {
                        fixture.Synchronize();
                        fixtures.Add(fixture);
                    }
                }
            }
            fixtures.Sort((x, y) => x.Box.LowerBound.X.CompareTo(y.Box.LowerBound.X));

            begins.Clear();
            ends.Clear();
            for (int i = 0; i < fixtures.Count; i++)
            {
                Fixture fa = fixtures[i];
                for (int j = i + 1; j < fixtures.Count && fixtures[j].Box.LowerBound.X <= fa.Box.UpperBound.X; j++)
                {
                    Fixture fb = fixtures[j];
                    if (fb.Box.LowerBound.Y > fa.Box.UpperBound.Y || fa.Box.LowerBound.Y > fb.Box.UpperBound.Y || !ShouldCollide(fa, fb))
                    {
                        continue;
                    }
                    Fixture a = fa.Id < fb.Id ? fa : fb, b = fa.Id < fb.Id ? fb : fa;
                    points.Clear();
                    Narrowphase.Collide(a.WorldParts, b.WorldParts, points);
                    if (points.Count > 0)
                    {
                        long key = ((long)a.Id << 32) | (uint)b.Id;
                        Contact contact;
                        if (!contacts.TryGetValue(key, out contact))
                        {
                            contacts.Add(key, contact = new Contact(a, b, key));
                            begins.Add(contact);
                        }
                        contact.Update(points);
                        contact.Stamp = stamp;
                    }
                }
            }

            foreach (Contact contact in contacts.Values)
            {
                if (contact.Stamp != stamp)
                {
                    ends.Add(contact);
                }
            }
            EndContacts(ends);
            foreach (Contact contact in begins)
            {
                // Skip contacts ended or doomed by a removal asked for in an earlier handler.
                if (contact.Touching && !pendingRemovals.Contains(contact.A.Body) && !pendingRemovals.Contains(contact.B.Body))
                {
                    contact.ImpactSpeed = contact.ComputeImpactSpeed();
                    contact.A.Body.Awake = true;
                    contact.B.Body.Awake = true;
                    RaiseCollision(contact);
                }
            }
        }

        private void EndContacts(List<Contact> ended)
        {
            foreach (Contact contact in ended)
            {
                contacts.Remove(contact.Key);
                contact.Touching = false;
            }
            foreach (Contact contact in ended)
            {
                if (contact.Reported)
                {
                    Fixture a = contact.A, b = contact.B;
                    a.Body.OnSeparation?.Invoke(a, b);
                    a.OnSeparation?.Invoke(a, b);
                    b.Body.OnSeparation?.Invoke(b, a);
                    b.OnSeparation?.Invoke(b, a);
                }
            }
        }

        // Calls every OnCollision handler of both sides, each seeing its own fixture as
        // FixtureA; the contact stays enabled only if all return true.
        private static void RaiseCollision(Contact contact)
        {
            Fixture a = contact.A, b = contact.B;
            contact.Reported = true;
            bool enabled = Invoke(a.Body.OnCollision, a, b, contact) & Invoke(a.OnCollision, a, b, contact);
            contact.Swapped = true;
            try
            {
                enabled &= Invoke(b.Body.OnCollision, b, a, contact) & Invoke(b.OnCollision, b, a, contact);
            }
            finally
            {
                contact.Swapped = false;
            }
            contact.Enabled &= enabled;
        }

        private static bool Invoke(OnCollisionEventHandler handler, Fixture own, Fixture other, Contact contact)
        {
            bool result = true;
            if (handler != null)
            {
                foreach (OnCollisionEventHandler single in handler.GetInvocationList())
                {
                    result &= single(own, other, contact);
                }
            }
            return result;
        }

        // Sequential impulses: integrate velocities, solve joints and contacts, integrate
        // positions, then push remaining overlaps and joint errors out.
        private void Solve(float h)
        {
            foreach (Body body in BodyList)
            {
                bool moving = body.BodyType == BodyType.Dynamic && body.Awake;
                body.SolverInvMass = moving ? body.InvMass : 0;
                body.SolverInvI = moving ? body.InvI : 0;
                if (moving)
                {
                    body.V = (body.V + h * (Gravity + body.InvMass * body.Force)) / (1f + h * body.LinearDamping);
                    body.W /= 1f + h * body.AngularDamping;
                }
            }

            active.Clear();
            foreach (Contact contact in contacts.Values)
            {
                if (contact.Enabled && (contact.A.Body.SolverInvMass > 0 || contact.B.Body.SolverInvMass > 0))
                {
                    active.Add(contact);
                    contact.InitVelocityConstraints();
                }
            }
            joints.Clear();
            foreach (Joint joint in JointList)
            {
                joints.Add(joint);
                joint.InitVelocityConstraints(h);
            }
            for (int i = 0; i < Settings.VelocityIterations; i++)
            {
                joints.ForEach(joint => joint.SolveVelocityConstraints(h));
                active.ForEach(contact => contact.SolveVelocityConstraints());
            }

            foreach (Body body in BodyList)
            {
                if (body.SolverInvMass > 0)
                {
                    float translation = h * body.V.Length(), rotation = Math.Abs(h * body.W);
                    body.V *= translation > MaxTranslation ? MaxTranslation / translation : 1;
                    body.W *= rotation > MaxRotation ? MaxRotation / rotation : 1;
                    body.Center += h * body.V;
                    body.Angle += h * body.W;
                    body.SynchronizeTransform();
                }
            }

            for (int i = 0; i < Settings.PositionIterations; i++)
            {
                bool done = true;
                joints.ForEach(joint => done &= joint.SolvePositionConstraints());
                active.ForEach(contact => done &= contact.SolvePositionConstraints());
                if (done)
                {
                    break;
                }
            }
        }
    }
}
