// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nine.Graphics.ParticleEffects
{
    /// <summary>One particle slot of an effect.</summary>
    internal struct Particle
    {
        public bool Alive;
        public float Age;
        public Vector3 Position;
        public Vector3 Velocity;
        public float Size;
        public float Alpha;
    }

    /// <summary>
    /// A fixed pool of particles. Trigger emits a burst: the Emitter places each particle around
    /// the point and gives its direction, scaled by a random Speed; it gets a random Size, lives
    /// Duration seconds and is changed by the Controllers as it ages. A continuous effect also
    /// emits Emission particles a second by itself, around the world origin. Update moves the
    /// particles and a ParticleBatch draws them in Color.
    /// </summary>
    public class ParticleEffect
    {
        private readonly bool continuous;
        private double owed;
        private int next;

        /// <summary>
        /// Creates an effect of at most maxParticles at a time; a burst meeting a full pool loses
        /// the rest.
        /// </summary>
        public ParticleEffect(bool continuous, int maxParticles)
        {
            this.continuous = continuous;
            Particles = new Particle[maxParticles];
            Controllers = new List<ParticleController>();
            Duration = 1;
            Color = Color.White;
            Stretch = 1;
        }

        /// <summary>Gets or sets the particle texture.</summary>
        public Texture2D Texture { get; set; }

        /// <summary>Gets or sets how particles blend with the scene; null is alpha blending.</summary>
        public BlendState BlendState { get; set; }

        /// <summary>Gets or sets each particle's life in seconds.</summary>
        public float Duration { get; set; }

        /// <summary>Gets or sets where particles start and which way they go; null is still, at the point.</summary>
        public ParticleEmitter Emitter { get; set; }

        /// <summary>Gets or sets the particles a second a continuous effect emits.</summary>
        public float Emission { get; set; }

        /// <summary>Gets or sets the span of start speeds, in world units a second.</summary>
        public Range<float> Speed { get; set; }

        /// <summary>Gets or sets the span of start sizes, in world units.</summary>
        public Range<float> Size { get; set; }

        /// <summary>Gets or sets the colour particles are drawn in.</summary>
        public Color Color { get; set; }

        /// <summary>Gets or sets how many times longer than wide a moving particle is drawn.</summary>
        public float Stretch { get; set; }

        /// <summary>Gets the controllers that change particles as they age, run in order.</summary>
        public List<ParticleController> Controllers { get; private set; }

        internal Particle[] Particles { get; private set; }

        /// <summary>Emits count particles around position.</summary>
        public void Trigger(Vector3 position, int count)
        {
            var random = Random.Shared;
            for (var i = 0; i < count; i++)
            {
                var slot = Array.FindIndex(Particles, next, particle => !particle.Alive);
                slot = slot >= 0 ? slot : Array.FindIndex(Particles, particle => !particle.Alive);
                if (slot < 0)
                {
                    return;
                }

                next = (slot + 1) % Particles.Length;
                var offset = Vector3.Zero;
                var direction = Vector3.Zero;
                if (Emitter != null)
                {
                    Emitter.Emit((float)i / count, ref offset, ref direction);
                }

                Particles[slot] = new Particle
                {
                    Alive = true,
                    Position = position + offset,
                    Velocity = direction * MathHelper.Lerp(Speed.Min, Speed.Max, random.NextSingle()),
                    Size = MathHelper.Lerp(Size.Min, Size.Max, random.NextSingle()),
                    Alpha = 1,
                };
                foreach (var controller in Controllers)
                {
                    controller.Reset(this, ref Particles[slot], slot);
                }
            }
        }

        /// <summary>Ages and moves the particles, letting the controllers change them.</summary>
        public void Update(GameTime gameTime)
        {
            var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (var i = 0; i < Particles.Length; i++)
            {
                if (Particles[i].Alive)
                {
                    Particles[i].Age += elapsed;
                    Particles[i].Alive = Particles[i].Age < Duration;
                }

                for (var c = 0; c < Controllers.Count && Particles[i].Alive; c++)
                {
                    Controllers[c].Update(this, ref Particles[i], i, elapsed);
                }

                Particles[i].Position += Particles[i].Velocity * elapsed;
            }

            if (continuous)
            {
                owed += Emission * elapsed;
                var count = (int)owed;
                owed -= count;
                Trigger(Vector3.Zero, count);
            }
        }
    }
}
