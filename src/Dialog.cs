/*
 * Builds 50 ball sprites scattered in an ellipse around (400,240). On Show, it pulses them one
 * after another by tweening each sprite's Scale property by name. The animation player is advanced
 * inside Draw, so the pulses progress only while the dialog is being drawn.
 */
namespace Bubbles
{
  using System;
  using Nine;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework.Input.Touch;
  using Nine.Animations;

  public class Dialog : IGameObject
  {
    public float X;
    public float Y;
    public float Scale;
    public Color Color;
    public float Alpha = 1;

    private Level Level;
    private Sprite[] Circles;

    private AnimationPlayer AnimationPlayer = new AnimationPlayer();

    public Dialog(Level level)
    {
      this.Level = level;

      var texture = level.SharedContent.LoadTexture("Textures/Ball");

      this.Circles = new Sprite[50];

      for (int i = 0; i < this.Circles.Length; i++)
      {
        var angle = level.Random.NextDouble() * MathHelper.Pi * 2;

        this.Circles[i] = new Sprite(texture)
        {
          Position = new Vector2(400, 240) + new Vector2(16f * (float)Math.Cos(angle), 9f * (float)Math.Sin(angle)) * (float)level.Random.NextDouble() * 12,
          Size = Vector2.One * this.Level.Random.Next(100, 200),
          Scale = Vector2.One * 0.8f
        };
      }
    }
    public void Show()
    {
      var transitions = new LayeredAnimation();

      // Circle i starts 0.1·i s later and grows to 1.2 and back to 1 in 0.6 s, repeated 10 times.
      // The last of the 50 circles therefore begins at 4.9 s and ends near 10.9 s.
      for (int i = 0; i < this.Circles.Length; i++)
      {
        transitions.Animations.Add(
          new SequentialAnimation(
            new DelayAnimation(0.1f * i),
            new SequentialAnimation(
              new TweenAnimation<Vector2>
              {
                To = Vector2.One * 1.2f,
                Duration = TimeSpan.FromSeconds(0.3),
                Curve = Nine.Curves.Sin,
                Target = this.Circles[i],
                TargetProperty = "Scale",
              },

              new TweenAnimation<Vector2>
              {
                To = Vector2.One,
                Duration = TimeSpan.FromSeconds(0.3),
                Curve = Nine.Curves.Sin,
                Target = this.Circles[i],
                TargetProperty = "Scale",
              }
            ) { Repeat = 10 }
          )
        );
      }

      this.AnimationPlayer.Play(transitions);
    }
    public void Hide()
    {
    }

    public void Update(GameTime gameTime)
    {
    }
    public void Draw(GameTime gameTime, GraphicsContext context)
    {
      this.AnimationPlayer.Update(gameTime);

      foreach (var circle in this.Circles)
        circle.Draw(context);
    }
  }
}
