/*
 * Wraps a Level as a screen with pinch gestures enabled. It updates the level before the base
 * screen-state logic and draws it with the running MainGame's batches.
 */
namespace Bubbles
{
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Audio;
  using Microsoft.Xna.Framework.Content;
  using Microsoft.Xna.Framework.GamerServices;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework.Input.Touch;
  using Microsoft.Xna.Framework.Input;

  class GameScreen : Screen
  {
    public Level Level;

    public GameScreen(Level level)
    {
      this.EnabledGestures = GestureType.Pinch;
      this.Level = level;
    }
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
      this.Level.Update(gameTime);
      base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }
    public override void Draw(GameTime gameTime)
    {
      // The game must be a MainGame; otherwise the cast yields null and the property access
      // throws.
      this.Level.Draw(gameTime, (this.ScreenManager.Game as MainGame).SpriteBatch,
         (this.ScreenManager.Game as MainGame).PrimitiveBatch,
        (this.ScreenManager.Game as MainGame).ParticleBatch);
    }
  }
}
