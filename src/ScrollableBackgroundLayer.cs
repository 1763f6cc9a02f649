/*
 * Draws one parallax layer either as a single image or as a horizontal row of tiles, clipped to
 * the visible bounds.
 */
namespace Bubbles
{
  using System;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework;
  using Nine;

  class ScrollableBackgroundLayer
  {
    public ScrollableBackgroundLayer()
    {
      this.ScrollFactor = Vector2.One;
      this.Scale = 1;
      this.IsTiled = true;
      this.Color = Color.White;
    }
    public Texture2D Texture { get; set; }
    public Vector2 Position { get; set; }
    public Vector2 ScrollFactor { get; set; }
    public float Scale { get; set; }
    public float Seperation { get; set; }
    public bool IsTiled { get; set; }
    public Color Color { get; set; }

    public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 scenePosition, float sceneScale, BoundingRectangle clipBounds)
    {
      if (this.Texture != null)
      {
        float step = (this.Texture.Width * this.Scale + this.Seperation) * sceneScale;
        // A ScrollFactor of 1 pins the layer at its own Position, 0 shifts it by the full scene
        // position times InvertWorldScale, and values in between give parallax.
        float x = (this.Position.X + scenePosition.X * (1 - this.ScrollFactor.X) * GameSettings.InvertWorldScale) * sceneScale;
        float y = (this.Position.Y + scenePosition.Y * (1 - this.ScrollFactor.Y) * GameSettings.InvertWorldScale) * sceneScale;

        if (!IsTiled)
        {
          if (x >= clipBounds.Min.X - this.Texture.Width * this.Scale * sceneScale && x < clipBounds.Max.X)
            spriteBatch.Draw(this.Texture, new Vector2(x, y), null, this.Color, 0, Vector2.Zero, this.Scale * sceneScale, SpriteEffects.None, 0);
          return;
        }

        // Wraps x into (−step, 0]. For example, step 100 and x 250 give offset 3 and x −50; the
        // loop below then skips any tiles lying wholly left of the clip area.
        int offset = (int)Math.Ceiling(x / step);
        x -= step * offset;

        while (x < clipBounds.Min.X - this.Texture.Width * this.Scale * sceneScale)
          x += step;

        // The step must be positive; otherwise these loops never end.
        while (x < clipBounds.Max.X)
        {
          spriteBatch.Draw(this.Texture, new Vector2(x, y), null, this.Color, 0, Vector2.Zero, this.Scale * sceneScale, SpriteEffects.None, 0);
          x += step;
        }
      }
    }
  }
}
