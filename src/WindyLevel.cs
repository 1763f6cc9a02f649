/*
 * A level that pushes every bubble that has not escaped with a constant leftward force of 8,
 * before each normal level update.
 */
namespace Bubbles
{
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;

  public class WindyLevel : Level
  {
    private Vector2 wind = new Vector2(-8, 0);

    public WindyLevel()
      : base()
    { }
    public override void Update(GameTime gameTime)
    {
      foreach (Bubble b in this.WorldObjects)
        if (b.State != BubbleState.Escaped)
          b.Body.ApplyForce(ref wind);
      
      base.Update(gameTime);
    }
  }
}
