/*
 * Bundles what every Draw call needs: the visible world bounds, the sprite, primitive and particle
 * batches, and the active render pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nine;

namespace Bubbles
{
    public class GraphicsContext
    {
        public BoundingRectangle ClipBounds;
        public SpriteBatch SpriteBatch;
        public Nine.Graphics.PrimitiveBatch PrimitiveBatch;
        public Nine.Graphics.ParticleEffects.ParticleBatch ParticleBatch;
        public GraphicsPass Pass;
    }
}
