/*
 * Covers the 800×480 screen with a rotated grid of spinning ball sprites. They grow as Percentage
 * goes from 0 to 1, in a wave that sweeps across the screen from a random direction, and FadeIn
 * turns that direction by half a turn. Sprites go into context.SpriteBatch without Begin or End
 * here.
 */
namespace Bubbles
{
  using System;
  using Nine;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;
  using Nine.Animations;

  public class FullscreenTransition : IGameObject
  {
    public float ScaleFactor = 1.5f;
    public float Seperation = 50;
    public float FadingDirection;

    public Texture2D Texture;
    public bool FadeIn;
    public float Percentage;

    private Level Level;

    public FullscreenTransition(Level level)
    {
      this.Level = level;
      this.Texture = level.SharedContent.LoadTexture("Textures/Ball");

      this.FadingDirection = (float)(this.Level.Random.NextDouble() * Math.PI * 2.0);
    }
    public void Draw(GameTime gameTime, GraphicsContext context)
    {
      var progress = Percentage;

      // At full growth a sprite is Seperation·1.414·ScaleFactor wide, about 106 px for 50 and 1.5,
      // so neighbouring sprites overlap and leave no gaps.
      var scale = this.Seperation * 1.414f / this.Texture.Width * this.ScaleFactor;

      var transform = Matrix.CreateRotationZ(this.FadeIn ? this.FadingDirection : this.FadingDirection + (float)Math.PI);
      transform.Translation = new Vector3(400, 240, 0);

      Vector2 origin = new Vector2(Texture.Width / 2, Texture.Height / 2);

      // This is half the screen diagonal plus half a step, about 466.5 + 25 = 491.5 with the
      // defaults, so the rotated disk still reaches every corner.
      float halfSize = (float)Math.Sqrt(800 * 800 + 480 * 480) * 0.5f + this.Seperation * 0.5f;

      for (float y = -halfSize; y <= halfSize; y += this.Seperation)
      {
        var width = (float)Math.Sqrt(halfSize * halfSize - y * y);

        for (float x = -halfSize; x <= halfSize; x += this.Seperation)
        {
          // Points outside the circle of radius halfSize are skipped.
          if (x < -width || x > width)
            continue;

          // The delay runs from 0 at the left edge to 1 at the right. At progress 0.5 the left
          // edge is fully grown, the centre is half grown and the right edge is zero.
          var circleDelay = (x + halfSize) / halfSize * 0.5f;
          var growth = MathHelper.Clamp(-circleDelay + 2 * progress, 0, 1);

          var position = new Vector3(x, y, 0);

          Vector3.Transform(ref position, ref transform, out position);

          context.SpriteBatch.Draw(
            this.Texture, 
            new Vector2(position.X, position.Y), 
            null, 
            Color.White, 
            growth * (float)Math.PI * 2, 
            origin, 
            scale * growth, 
            SpriteEffects.None, 
            0);
        }
      }
    }
    public void Update(GameTime gameTime)
    {
    }
  }
}
