/*
 * Shows a sequence of logos, each fading in and out at the screen centre, then removes itself from
 * the ScreenManager and raises Complete. The LoadContent event fires once the first logo is fully
 * visible, so loading can run behind it. The animation advances in Draw, and its fade tweens set
 * the Alpha field by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Nine.Animations;

namespace Bubbles
{
  public class SplashScreen : Screen
  {
    public TimeSpan Transition = TimeSpan.FromSeconds(0.5f);
    public TimeSpan Duration = TimeSpan.FromSeconds(1f);
    public float Alpha;
    public bool Completed;
    public event Action Complete;
    public event Action LoadContent;

    AnimationPlayer animationPlayer = new AnimationPlayer();
    List<Texture2D> textures = new List<Texture2D>();
    int index = 0;
    ContentManager content;
    SpriteBatch spriteBatch;

    public SplashScreen(ContentManager content, SpriteBatch spriteBatch)
      : this(content, spriteBatch, "Splash/Logo_{0}")
    { }
    public SplashScreen(ContentManager content, SpriteBatch spriteBatch, string textureNameFormat)
    {
      this.content = content;
      this.spriteBatch = spriteBatch;

      // Loads Logo_0, Logo_1 and so on until a load throws, which ends the list; if the first logo
      // is missing, the list simply stays empty.
      try
      {
        int logoIndex = 0;

        while (true)
          this.textures.Add(content.LoadTexture(string.Format(textureNameFormat, logoIndex++)));
      }
      catch (Exception)
      { }

      // Each logo adds: 0.5 s wait, 0.5 s fade in, two short pauses and a 0.5 s fade out, about
      // 1.52 s per logo. With no logo one blank round still runs, so that the game loads and the
      // screen completes.
      var transitions = new SequentialAnimation();

      for (int i = 0; i < Math.Max(1, this.textures.Count); i++)
      {
        transitions.Animations.Add(new DelayAnimation(0.5f));

        var fadeIn = new TweenAnimation<float>
        {
          Target = this,
          TargetProperty = "Alpha",
          From = 0f,
          To = 1f,
          Duration = TimeSpan.FromSeconds(0.5),
        };
        transitions.Animations.Add(fadeIn);

        transitions.Animations.Add(new DelayAnimation(0.01f));
        transitions.Animations.Add(new DelayAnimation(0.01f));

        var fadeOut = new TweenAnimation<float>
        {
          Target = this,
          TargetProperty = "Alpha",
          From = 1f,
          To = 0f,
          Duration = TimeSpan.FromSeconds(0.5),
        };
        transitions.Animations.Add(fadeOut);

        fadeIn.Completed += (o, e) => 
        {
          // index stays 0 until the first fade-out ends, so only the first logo's fade-in raises
          // LoadContent.
          if (LoadContent != null && index == 0)  LoadContent();
        };

        fadeOut.Completed += (o, e) =>
        {
          // Next Splash Sequence.
          index++;

          // With no logos, the single blank round takes index to 1, which is past the count of 0,
          // so the screen completes.
          if (index >= textures.Count)
          {
            // ScreenManager must already be set by this point, so the screen has to be added
            // before the last fade-out ends.
            ScreenManager.RemoveScreen(this);
            Completed = true;
            if(Complete != null) Complete();
          }
        };
      }
      this.animationPlayer.Play(transitions);
    }
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
      base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }
    public override void Draw(GameTime gameTime)
    {
      // The animation runs only as fast as Draw is called; Update does no animation work.
      this.animationPlayer.Update(gameTime);

      // Nothing is drawn once index passes the last logo, and nothing at all when no logo was
      // loaded.
      if (index >= this.textures.Count)
      {
        return;
      }
      else
      {
        var viewport = this.spriteBatch.GraphicsDevice.Viewport;
        var screenCenter = viewport.Bounds.Center;
        var textureCenter = textures[index].Bounds.Center;

        this.spriteBatch.Begin();

        this.spriteBatch.Draw(
          this.textures[index], 
          new Vector2(screenCenter.X, screenCenter.Y), 
          null, 
          Color.White * this.Alpha, 0, 
          new Vector2(textureCenter.X, textureCenter.Y), 
          1, 
          SpriteEffects.None, 
          0);
        
        this.spriteBatch.End();
      }
    }
  }
}
