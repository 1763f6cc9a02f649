// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using Microsoft.Xna.Framework;

namespace Nine.Graphics.ParticleEffects
{
    /// <summary>Changes an effect's particles as they age.</summary>
    public abstract class ParticleController
    {
        internal virtual void Reset(ParticleEffect effect, ref Particle particle, int slot)
        {
        }

        internal virtual void Update(ParticleEffect effect, ref Particle particle, int slot, float elapsedSeconds)
        {
        }

        /// <summary>Gets how far through its life a particle is, from 0 to 1.</summary>
        internal static float Life(ParticleEffect effect, ref Particle particle)
        {
            return effect.Duration > 0 ? MathHelper.Clamp(particle.Age / effect.Duration, 0, 1) : 1;
        }
    }

    /// <summary>A controller that keeps one value of type T for each particle slot.</summary>
    public abstract class ParticleController<T> : ParticleController
    {
        private T[] values = new T[0];

        internal T[] Values(ParticleEffect effect)
        {
            if (values.Length < effect.Particles.Length)
            {
                values = new T[effect.Particles.Length];
            }

            return values;
        }
    }

    /// <summary>Scales each particle from its start size to EndSize over its life.</summary>
    public class SizeController : ParticleController<float>
    {
        /// <summary>Gets or sets the size at the end of a particle's life.</summary>
        public float EndSize { get; set; }

        internal override void Reset(ParticleEffect effect, ref Particle particle, int slot)
        {
            Values(effect)[slot] = particle.Size;
        }

        internal override void Update(ParticleEffect effect, ref Particle particle, int slot, float elapsedSeconds)
        {
            particle.Size = MathHelper.Lerp(Values(effect)[slot], EndSize, Life(effect, ref particle));
        }
    }

    /// <summary>Accelerates every particle by Force, in world units a second squared.</summary>
    public class ForceController : ParticleController
    {
        /// <summary>Gets or sets the acceleration.</summary>
        public Vector3 Force { get; set; }

        internal override void Update(ParticleEffect effect, ref Particle particle, int slot, float elapsedSeconds)
        {
            particle.Velocity += Force * elapsedSeconds;
        }
    }

    /// <summary>Fades each particle from opaque to transparent over its life.</summary>
    public class FadeController : ParticleController
    {
        internal override void Update(ParticleEffect effect, ref Particle particle, int slot, float elapsedSeconds)
        {
            particle.Alpha = 1 - Life(effect, ref particle);
        }
    }

    /// <summary>
    /// Named only by the game's content reader registrations. Particles here are drawn unrotated
    /// and it has no settings, so it leaves them as they are.
    /// </summary>
    public class RotationController : ParticleController
    {
    }

    /// <summary>
    /// Named only by the game's content reader registrations. It has no settings, so it leaves
    /// particle colours as they are.
    /// </summary>
    public class ColorController : ParticleController
    {
    }
}
