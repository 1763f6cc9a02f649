// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nine.Graphics
{
    /// <summary>Extra SpriteBatch drawing.</summary>
    public static class SpriteBatchExtensions
    {
        /// <summary>
        /// Stretches the texture from start to end with the given width: its width runs along the
        /// line and its height across it, centred on the line.
        /// </summary>
        public static void Draw(this SpriteBatch spriteBatch, Texture2D texture, Vector2 start, Vector2 end, float width, Color color)
        {
            var line = end - start;
            var rotation = (float)Math.Atan2(line.Y, line.X);
            var scale = new Vector2(line.Length() / texture.Width, width / texture.Height);
            spriteBatch.Draw(texture, start, null, color, rotation, new Vector2(0, texture.Height * 0.5f), scale, SpriteEffects.None, 0);
        }
    }
}
