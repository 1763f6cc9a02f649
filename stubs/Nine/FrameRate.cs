// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nine
{
    /// <summary>
    /// Counts drawn frames and, while Visible, writes the last second's count in the top left
    /// corner with the named font. The font is loaded on the first visible draw.
    /// </summary>
    public class FrameRate : DrawableGameComponent
    {
        private readonly string fontName;
        private SpriteFont font;
        private SpriteBatch spriteBatch;
        private double elapsedSeconds;
        private int frames;
        private int framesPerSecond;

        /// <summary>Creates the counter; fontName is a SpriteFont asset of the game's content.</summary>
        public FrameRate(Game game, string fontName)
            : base(game)
        {
            this.fontName = fontName;
            DrawOrder = int.MaxValue;
        }

        /// <summary>Counts this frame and draws the rate.</summary>
        public override void Draw(GameTime gameTime)
        {
            frames++;
            elapsedSeconds += gameTime.ElapsedGameTime.TotalSeconds;
            if (elapsedSeconds >= 1)
            {
                framesPerSecond = (int)(frames / elapsedSeconds + 0.5);
                frames = 0;
                elapsedSeconds = 0;
            }

            if (font == null)
            {
                font = Game.Content.Load<SpriteFont>(fontName);
                spriteBatch = new SpriteBatch(GraphicsDevice);
            }

            spriteBatch.Begin();
            spriteBatch.DrawString(font, "FPS: " + framesPerSecond, new Vector2(10, 10), Color.White);
            spriteBatch.End();
        }
    }
}
