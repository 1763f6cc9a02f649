// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using Microsoft.Xna.Framework.Content;

namespace Nine.Graphics.ParticleEffects
{
    /// <summary>
    /// Content reader the game registers for particle effects. The game builds its only effect in
    /// code and loads none, and this stand-in does not know the stored format, so reading throws.
    /// </summary>
    public class ParticleEffectReader : ContentTypeReader<ParticleEffect>
    {
        /// <summary>Always throws NotSupportedException.</summary>
        protected override ParticleEffect Read(ContentReader input, ParticleEffect existingInstance)
        {
            throw new NotSupportedException("The Engine Nine stand-in cannot read particle effects from content.");
        }
    }
}
