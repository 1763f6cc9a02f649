/*
 * A sprite button that listens to the shared input's mouse events directly. Mouse positions are
 * divided by Level.RenderScale and tested against Bounds shifted by Position. A hit plays the
 * level click sound and raises Click, and crossing the edge sets Focused and raises MouseOver or
 * MouseOut. Draw copies the button's transform onto both sprites and draws them only in the
 * alpha-blend pass.
 */
namespace Bubbles
{
  using System;
  using System.Linq;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework.Input.Touch;
  using Nine;

  public class Button : IGameObject
  {
    public int Index;
    public Vector2 Position;
    public Vector2 Scale;
    public float Rotation;
    public float Alpha = 1.0f;

    public string Text;
    public Color TextColor;
    public Color ForegroundColor;
    public Rectangle Bounds;
    public bool Enabled;
    public object Tag;
    private bool insideLastFrame;
    public Sprite Foreground;
    public Sprite Background;
    public bool Focused;

    /// <summary>
    /// The handlers are attached here, so the button reacts to mouse events from construction on,
    /// even before it is first drawn.
    /// </summary>
    public Button(Input input)
    {
      this.Scale = Vector2.One;
      this.Enabled = true;
      this.TextColor = Color.White;
      this.ForegroundColor = Color.White;

      // default event handlers
      input.MouseDown += this.input_MouseDown;
      input.MouseMove += this.input_MouseMove;
    }
    public event EventHandler<Nine.MouseEventArgs> MouseOver;
    public event EventHandler<Nine.MouseEventArgs> MouseOut;
    public event EventHandler<EventArgs> Click;
    /// <summary>
    /// Raises Click from code. The click sound needs Enabled, but Click itself fires even when the
    /// button is disabled, unlike a mouse hit, which is ignored entirely while disabled.
    /// </summary>
    public void Trigger()
    {
      if (this.Enabled && Level.ClickSound != null && Level.SoundEnabled)
        Level.ClickSound.Play();

      if (this.Click != null)
        this.Click(this, EventArgs.Empty);
    }

    void input_MouseDown(object sender, Nine.MouseEventArgs e)
    {
      if (this.Enabled)
      {
        var bounds = this.Bounds;
        // Bounds is relative to the button. For example, Bounds (0,0,100,40) at Position (200,100)
        // covers x 200–299 and y 100–139, and a mouse at (500,240) with RenderScale 2 maps to
        // (250,120), which is a hit.
        bounds.Offset((int)this.Position.X, (int)this.Position.Y);

        var clicked = bounds.Contains((int)(e.X / Level.RenderScale.X), (int)(e.Y / Level.RenderScale.Y));

        if (clicked && this.Click != null)
        {
          if (Level.ClickSound != null && Level.SoundEnabled)
            Level.ClickSound.Play();

          this.Click(this, EventArgs.Empty);
        }
      }
    }
    void input_MouseMove(object sender, Nine.MouseEventArgs e)
    {
      if (this.Enabled)
      {
        var bounds = this.Bounds;
        bounds.Offset((int)this.Position.X, (int)this.Position.Y);

        // check if mouse is inside, no matter which graphics pass
        var insideThisFrame = bounds.Contains((int)(e.X / Level.RenderScale.X), (int)(e.Y / Level.RenderScale.Y));

        if (insideThisFrame && !insideLastFrame) // inside this frame but not the last
        {
          this.Focused = true;
          if (this.MouseOver != null)
            this.MouseOver(this, e);
        }
        if (insideLastFrame && !insideThisFrame) // outside this frame but not the last
        {
          this.Focused = false;
          if (this.MouseOut != null)
            this.MouseOut(this, e);
        }

        // This is only updated while enabled, so after re-enabling, edge detection resumes from
        // the last enabled state.
        insideLastFrame = insideThisFrame;
      }
    }

    public void Update(GameTime gameTime)
    {
    }
    public void Draw(GameTime gameTime, GraphicsContext context)
    {
      if (context.Pass == GraphicsPass.AlphaBlend && this.Alpha > 0)
      {
        // Foreground and Background must both be assigned before drawing, because both receive the
        // same scale, alpha, position and rotation.
        this.Foreground.Scale = this.Background.Scale = this.Scale;
        this.Foreground.Alpha = this.Background.Alpha = this.Alpha;

        this.Foreground.Position = this.Background.Position = this.Position;
        this.Foreground.Rotation = this.Background.Rotation = this.Rotation;

        this.Background.Draw(context);

        this.Foreground.Color = Color.White;
        this.Foreground.Position = this.Position;

        this.Foreground.Draw(context);
      }
    }
  }
}
