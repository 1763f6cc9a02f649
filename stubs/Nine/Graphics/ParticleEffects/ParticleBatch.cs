// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nine.Graphics.ParticleEffects
{
    /// <summary>
    /// Draws particle effects as textured quads in the XY plane, each effect with its own blend
    /// state, through the view, projection and states given to Begin.
    /// </summary>
    public class ParticleBatch
    {
        private readonly PrimitiveBatch primitives;
        private Matrix view;
        private Matrix projection;
        private SamplerState samplerState;
        private DepthStencilState depthStencilState;
        private RasterizerState rasterizerState;

        /// <summary>Creates a batch drawing on the given device.</summary>
        public ParticleBatch(GraphicsDevice graphics)
        {
            primitives = new PrimitiveBatch(graphics);
        }

        /// <summary>Starts a batch; null states are as for PrimitiveBatch.Begin.</summary>
        public void Begin(Matrix view, Matrix projection, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState)
        {
            this.view = view;
            this.projection = projection;
            this.samplerState = samplerState;
            this.depthStencilState = depthStencilState;
            this.rasterizerState = rasterizerState;
        }

        /// <summary>
        /// Draws an effect's living particles: squares of their size, Stretch times longer along
        /// their motion, in the effect colour times their alpha.
        /// </summary>
        public void Draw(ParticleEffect effect)
        {
            primitives.Begin(PrimitiveSortMode.Deferred, view, projection, effect.BlendState, samplerState, depthStencilState, rasterizerState);
            foreach (var particle in effect.Particles)
            {
                if (!particle.Alive)
                {
                    continue;
                }

                var motion = new Vector2(particle.Velocity.X, particle.Velocity.Y);
                var stretched = effect.Stretch != 1 && motion != Vector2.Zero;
                var along = stretched ? new Vector3(Vector2.Normalize(motion), 0) : Vector3.UnitX;
                var half = particle.Size * 0.5f;
                primitives.AddQuad(effect.Texture, particle.Position, along * half * (stretched ? effect.Stretch : 1), new Vector3(-along.Y, along.X, 0) * half, effect.Color * particle.Alpha);
            }

            primitives.End();
        }

        /// <summary>Ends the batch.</summary>
        public void End()
        {
        }
    }
}
