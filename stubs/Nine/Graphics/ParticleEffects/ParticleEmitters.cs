// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using Microsoft.Xna.Framework;

namespace Nine.Graphics.ParticleEffects
{
    /// <summary>
    /// Chooses where a new particle starts, relative to the emission point, and its direction,
    /// which the effect scales by the particle's speed.
    /// </summary>
    public abstract class ParticleEmitter
    {
        /// <summary>
        /// Sets position and velocity of one new particle; lerpAmount is how far through its
        /// burst it is, from 0 towards 1.
        /// </summary>
        public abstract void Emit(float lerpAmount, ref Vector3 position, ref Vector3 velocity);
    }

    /// <summary>
    /// Emits from a disc of Radius in the XY plane (the game is flat); with Radiate particles
    /// move straight out from the centre, otherwise in a random direction.
    /// </summary>
    public class SphereEmitter : ParticleEmitter
    {
        /// <summary>Gets or sets the radius particles start within.</summary>
        public float Radius { get; set; }

        /// <summary>Gets or sets whether particles move away from the centre.</summary>
        public bool Radiate { get; set; }

        /// <summary>Picks a start point in the disc and a direction.</summary>
        public override void Emit(float lerpAmount, ref Vector3 position, ref Vector3 velocity)
        {
            var outward = RandomDirection();
            position = outward * Radius * (float)Math.Sqrt(Random.Shared.NextDouble());
            velocity = Radiate ? outward : RandomDirection();
        }

        private static Vector3 RandomDirection()
        {
            var angle = Random.Shared.NextDouble() * MathHelper.TwoPi;
            return new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0);
        }
    }

    /// <summary>Emits from a random point of Box, moving along Direction (+Y, down, unless set).</summary>
    public class BoxEmitter : ParticleEmitter
    {
        /// <summary>Creates an emitter with an empty box at the origin.</summary>
        public BoxEmitter()
        {
            Direction = Vector3.UnitY;
        }

        /// <summary>Gets or sets the box particles start in.</summary>
        public BoundingBox Box { get; set; }

        /// <summary>Gets or sets the direction particles move in; it is normalised when emitting.</summary>
        public Vector3 Direction { get; set; }

        /// <summary>Picks a start point in the box and the direction.</summary>
        public override void Emit(float lerpAmount, ref Vector3 position, ref Vector3 velocity)
        {
            var random = new Vector3(Random.Shared.NextSingle(), Random.Shared.NextSingle(), Random.Shared.NextSingle());
            position = Box.Min + (Box.Max - Box.Min) * random;
            velocity = Direction == Vector3.Zero ? Vector3.Zero : Vector3.Normalize(Direction);
        }
    }
}
