// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Nine.Graphics
{
    /// <summary>
    /// Content reader the game registers for blend states. The game's code loads no asset that
    /// needs it, and this stand-in does not know the stored format, so reading throws.
    /// </summary>
    public class BlendStateReader : ContentTypeReader<BlendState>
    {
        /// <summary>Always throws NotSupportedException.</summary>
        protected override BlendState Read(ContentReader input, BlendState existingInstance)
        {
            throw new NotSupportedException("The Engine Nine stand-in cannot read blend states from content.");
        }
    }
}
