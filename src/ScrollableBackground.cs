/*
 * Draws its parallax layers in list order, so later layers appear on top, and passes every layer
 * the shared scene Position and Scale.
 */
namespace Bubbles
{
  using System.Collections.Generic;
  using Nine;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;

  class ScrollableBackground
  {
    public ScrollableBackground()
    {
      this.Scale = 1;
      this.Layers = new List<ScrollableBackgroundLayer>();
    }
    public Vector2 Position { get; set; }
    public float Scale { get; set; }
    public List<ScrollableBackgroundLayer> Layers { get; set; }

    public void Draw(GameTime gameTime, SpriteBatch spriteBatch, BoundingRectangle clipBounds)
    {
      foreach (var layer in this.Layers)
        layer.Draw(gameTime, spriteBatch, this.Position, this.Scale, clipBounds);
    }
  }
}
