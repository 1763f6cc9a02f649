// Part of a small stand-in for Farseer Physics, written from this game's calls only.
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// A constraint on a body, tying it to another body or to a fixed world point. Bodies joined
    /// by a joint do not collide with each other.
    /// </summary>
    public abstract class Joint
    {
        /// <summary>
        /// Creates a joint on <paramref name="bodyA"/> and <paramref name="bodyB"/> (null for a
        /// joint to a world point).
        /// </summary>
        protected Joint(Body bodyA, Body bodyB)
        {
            if (bodyA == null)
            {
                throw new ArgumentNullException("bodyA");
            }
            BodyA = bodyA;
            BodyB = bodyB;
        }

        /// <summary>The first body.</summary>
        public Body BodyA { get; private set; }

        /// <summary>The second body, or null for a joint to a fixed world point.</summary>
        public Body BodyB { get; private set; }

        internal abstract void InitVelocityConstraints(float dt);

        internal abstract void SolveVelocityConstraints(float dt);

        // Corrects drift; true when the remaining error is small.
        internal abstract bool SolvePositionConstraints();

        // Offset of a body-local anchor from the centre of mass, in world axes.
        internal static Vector2 Offset(Body body, Vector2 localAnchor)
        {
            return body.Xf.Rotate(localAnchor - body.LocalCenter);
        }

        internal static Vector2 PointVelocity(Body body, Vector2 r)
        {
            return body == null ? Vector2.Zero : body.V + MathUtils.Cross(body.W, r);
        }

        // Inverse effective mass of a body along u at offset r (zero for no body).
        internal static float InverseMass(Body body, Vector2 r, Vector2 u)
        {
            float c = MathUtils.Cross(r, u);
            return body == null ? 0 : body.SolverInvMass + body.SolverInvI * c * c;
        }

        // Soft constraint for a spring of the given frequency and damping ratio acting on an
        // effective mass: returns the softness gamma and sets the position-error factor beta.
        internal static float Soften(float mass, float frequency, float dampingRatio, float dt, out float beta)
        {
            float omega = MathHelper.TwoPi * frequency;
            float stiffness = mass * omega * omega;
            float gamma = dt * (2 * mass * dampingRatio * omega + dt * stiffness);
            gamma = gamma > 0 ? 1f / gamma : 0;
            beta = dt * stiffness * gamma;
            return gamma;
        }
    }

    // Keeps the distance between an anchor on body a and an anchor on body b (or, with b null,
    // the world point anchorB) at a rest length, rigidly or, with a frequency, as a spring.
    internal sealed class DistanceSolver
    {
        private Vector2 ra, rb, u;
        private float mass, impulse, gamma, bias;

        private float Prepare(Body a, Vector2 localA, Body b, Vector2 anchorB)
        {
            ra = Joint.Offset(a, localA);
            rb = b != null ? Joint.Offset(b, anchorB) : Vector2.Zero;
            Vector2 d = (b != null ? b.Center + rb : anchorB) - a.Center - ra;
            float length = d.Length();
            u = length > Settings.LinearSlop ? d / length : Vector2.Zero;
            float k = Joint.InverseMass(a, ra, u) + Joint.InverseMass(b, rb, u);
            mass = k > 0 ? 1f / k : 0;
            return length;
        }

        public void Init(Body a, Vector2 localA, Body b, Vector2 anchorB, float rest, float frequency, float dampingRatio, float dt)
        {
            float length = Prepare(a, localA, b, anchorB);
            gamma = 0;
            bias = 0;
            if (frequency > 0 && mass > 0)
            {
                float beta;
                gamma = Joint.Soften(mass, frequency, dampingRatio, dt, out beta);
                bias = (length - rest) * beta;
                mass = 1f / (1f / mass + gamma);
            }
            impulse = u == Vector2.Zero ? 0 : impulse;
            Apply(a, b, impulse);
        }

        public void Solve(Body a, Body b)
        {
            float cdot = Vector2.Dot(u, Joint.PointVelocity(b, rb) - Joint.PointVelocity(a, ra));
            float lambda = -mass * (cdot + bias + gamma * impulse);
            impulse += lambda;
            Apply(a, b, lambda);
        }

        public bool SolvePosition(Body a, Vector2 localA, Body b, Vector2 anchorB, float rest, float frequency)
        {
            if (frequency > 0)
            {
                return true;
            }
            float c = MathHelper.Clamp(Prepare(a, localA, b, anchorB) - rest, -Settings.MaxLinearCorrection, Settings.MaxLinearCorrection);
            a.ApplyPositionImpulse(mass * c * u, ra);
            if (b != null)
            {
                b.ApplyPositionImpulse(-mass * c * u, rb);
            }
            return Math.Abs(c) < Settings.LinearSlop;
        }

        private void Apply(Body a, Body b, float lambda)
        {
            a.ApplySolverImpulse(-lambda * u, ra);
            if (b != null)
            {
                b.ApplySolverImpulse(lambda * u, rb);
            }
        }
    }

    /// <summary>Keeps two anchor points at a fixed distance, like a rigid rod (rope links).</summary>
    public class DistanceJoint : Joint
    {
        private readonly DistanceSolver solver = new DistanceSolver();

        /// <summary>
        /// Joins two bodies at anchors given in each body's own coordinates. The length starts
        /// as the current distance between the anchors.
        /// </summary>
        public DistanceJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
            : base(bodyA, bodyB)
        {
            if (bodyB == null)
            {
                throw new ArgumentNullException("bodyB");
            }
            LocalAnchorA = localAnchorA;
            LocalAnchorB = localAnchorB;
            Length = Vector2.Distance(bodyA.Xf.Apply(localAnchorA), bodyB.Xf.Apply(localAnchorB));
        }

        /// <summary>Anchor on body A in its own coordinates.</summary>
        public Vector2 LocalAnchorA;

        /// <summary>Anchor on body B in its own coordinates.</summary>
        public Vector2 LocalAnchorB;

        /// <summary>The distance kept between the anchors.</summary>
        public float Length;

        internal override void InitVelocityConstraints(float dt)
        {
            solver.Init(BodyA, LocalAnchorA, BodyB, LocalAnchorB, Length, 0, 0, dt);
        }

        internal override void SolveVelocityConstraints(float dt)
        {
            solver.Solve(BodyA, BodyB);
        }

        internal override bool SolvePositionConstraints()
        {
            return solver.SolvePosition(BodyA, LocalAnchorA, BodyB, LocalAnchorB, Length, 0);
        }
    }

    /// <summary>
    /// Keeps an anchor on a body at a distance from a fixed world point; with a
    /// <see cref="Frequency"/> above zero it is a soft spring.
    /// </summary>
    public class FixedDistanceJoint : Joint
    {
        private readonly DistanceSolver solver = new DistanceSolver();

        /// <summary>
        /// Ties <paramref name="body"/> at <paramref name="localAnchor"/> (body coordinates) to
        /// <paramref name="worldAnchor"/>. The length starts as their current distance.
        /// </summary>
        public FixedDistanceJoint(Body body, Vector2 localAnchor, Vector2 worldAnchor)
            : base(body, null)
        {
            LocalAnchorA = localAnchor;
            WorldAnchorB = worldAnchor;
            Length = Vector2.Distance(body.Xf.Apply(localAnchor), worldAnchor);
        }

        /// <summary>Anchor on the body in its own coordinates.</summary>
        public Vector2 LocalAnchorA;

        /// <summary>The fixed world point.</summary>
        public Vector2 WorldAnchorB;

        /// <summary>The rest distance between the anchors.</summary>
        public float Length;

        /// <summary>Spring frequency in hertz; zero makes the joint rigid.</summary>
        public float Frequency;

        /// <summary>Spring damping ratio; 1 is critical damping.</summary>
        public float DampingRatio;

        internal override void InitVelocityConstraints(float dt)
        {
            solver.Init(BodyA, LocalAnchorA, null, WorldAnchorB, Length, Frequency, DampingRatio, dt);
        }

        internal override void SolveVelocityConstraints(float dt)
        {
            solver.Solve(BodyA, null);
        }

        internal override bool SolvePositionConstraints()
        {
            return solver.SolvePosition(BodyA, LocalAnchorA, null, WorldAnchorB, Length, Frequency);
        }
    }

    /// <summary>
    /// Pulls a point of a body towards a moving target with a stiff spring of limited force,
    /// for dragging bodies with the pointer.
    /// </summary>
    public class FixedMouseJoint : Joint
    {
        private readonly Vector2 localAnchor;
        private Vector2 ra, impulse, bias;
        private float gamma, m11, m12, m22;

        /// <summary>
        /// Grabs <paramref name="body"/> at the world point <paramref name="target"/>.
        /// </summary>
        public FixedMouseJoint(Body body, Vector2 target)
            : base(body, null)
        {
            Target = target;
            localAnchor = body.Xf.ApplyInverse(target);
            MaxForce = 1000f * body.Mass;
        }

        /// <summary>The world point the grabbed point is pulled to.</summary>
        public Vector2 Target;

        /// <summary>Largest force the joint may apply.</summary>
        public float MaxForce;

        /// <summary>Spring frequency in hertz.</summary>
        public float Frequency = 5f;

        /// <summary>Spring damping ratio.</summary>
        public float DampingRatio = 0.7f;

        internal override void InitVelocityConstraints(float dt)
        {
            Body body = BodyA;
            ra = Offset(body, localAnchor);
            float beta;
            gamma = Soften(body.Mass, Frequency, DampingRatio, dt, out beta);
            bias = (body.Center + ra - Target) * beta;

            // Inverse of K = mass terms + gamma on the diagonal (symmetric 2 by 2).
            float m = body.SolverInvMass, i = body.SolverInvI;
            float k11 = m + i * ra.Y * ra.Y + gamma, k12 = -i * ra.X * ra.Y, k22 = m + i * ra.X * ra.X + gamma;
            float det = k11 * k22 - k12 * k12;
            det = det != 0 ? 1f / det : 0;
            m11 = det * k22;
            m12 = -det * k12;
            m22 = det * k11;
            body.ApplySolverImpulse(impulse, ra);
        }

        internal override void SolveVelocityConstraints(float dt)
        {
            Vector2 c = -(PointVelocity(BodyA, ra) + bias + gamma * impulse);
            Vector2 old = impulse;
            impulse += new Vector2(m11 * c.X + m12 * c.Y, m12 * c.X + m22 * c.Y);
            float max = MaxForce * dt;
            impulse *= impulse.LengthSquared() > max * max ? max / impulse.Length() : 1;
            BodyA.ApplySolverImpulse(impulse - old, ra);
        }

        internal override bool SolvePositionConstraints()
        {
            return true;
        }
    }
}
