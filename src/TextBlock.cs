/*
 * Draws a single line of text at (X, Y) with left, centre or right alignment, a colour faded by
 * Alpha, and size Scale * BaseScale. When AutoScale is set, changing Text plays a grow-and-settle
 * pulse on Scale, and that animation advances only while the block is drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nine;
using Nine.Animations;
using Nine.Graphics;

namespace Bubbles
{
    public class TextBlock : IGameObject
    {
        string text;
        public float X, Y, Scale, BaseScale;
        public bool AutoScale;
        public float Alpha = 1;
        public bool Visible = true;
        public Color Color;
        public SpriteFont Font;
        public TextBlockAlignment Align;

        public string Text 
        {
            get
            {
                return this.text;
            }
            set
            {
                // The first assignment, made while text is still null, never pulses, and neither
                // does assigning an equal string.
                if (text != value && this.AutoScale && text != null)
                {
                    Enlarge(0);
                }
                this.text = value;
            }
        }

        /// <summary>
        /// Cached pulse animation. Enlarge rebuilds it only when the requested delay differs from
        /// the stored one.
        /// </summary>
        Animation autoScaleAnimation;

        public TextBlock()
        {
            this.BaseScale = 1f;
            // The drawn size is Scale * BaseScale, so 0.8 by default. After a pulse, Scale rests
            // at 1.
            this.Scale = 0.8f;
            this.Color = Color.White;
        }

        float storedDelay;
        /// <summary>
        /// Delays for the given seconds, tweens Scale to 1.2 over 0.2s, then to 1 over 0.2s. Calls
        /// with an unchanged delay replay the same cached animation.
        /// </summary>
        public void Enlarge(float delay = 0)
        {
            if (autoScaleAnimation == null || storedDelay != delay)
            {
                storedDelay = delay;
                autoScaleAnimation = new SequentialAnimation(
                    new DelayAnimation(delay),
                    new TweenAnimation<float>
                    {
                        To = 1.2f,
                        Duration = TimeSpan.FromSeconds(0.2),
                        Curve = Nine.Curves.Sin,
                        Target = this,
                        TargetProperty = "Scale",
                    },
                    new TweenAnimation<float>
                    {
                        To = 1f,
                        Duration = TimeSpan.FromSeconds(0.2),
                        Curve = Nine.Curves.Sin,
                        Target = this,
                        TargetProperty = "Scale",
                    }
                );
            }
            autoScaleAnimation.Play();
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            // The pulse advances only while the block is visible and not fully transparent, so it
            // pauses otherwise.
            if (this.Visible && this.Alpha > 0)
            {
                if (this.autoScaleAnimation != null)
                {
                    this.autoScaleAnimation.Update(gameTime);
                }

                // The measured size becomes the draw origin, which decides which point of the text
                // lands on (X, Y).
                var s = this.Font.MeasureString(this.Text);
                if (Align == TextBlockAlignment.Center)
                {
                    // The origin is half the size, so the text is centred on (X, Y). Text
                    // measuring 100 by 20 gets an origin of (50, 10).
                    s *= 0.5f;
                    context.SpriteBatch.DrawString(this.Font, this.Text, new Vector2(X, Y), this.Color * this.Alpha, 0, s, this.Scale * this.BaseScale, SpriteEffects.None, 0f);
                }
                else if (Align == TextBlockAlignment.Left)
                {
                    // The origin is at the left edge and half the height, so the text starts at X
                    // and is vertically centred on Y.
                    s.X = 0;
                    s.Y = s.Y * 0.5f;
                    context.SpriteBatch.DrawString(this.Font, this.Text, new Vector2(X, Y), this.Color * this.Alpha, 0, s, this.Scale * this.BaseScale, SpriteEffects.None, 0f);
                }
                else if (Align == TextBlockAlignment.Right)
                {
                    // The origin x stays at the full width, so the text ends at X; it is
                    // vertically centred as in the other cases.
                    s.Y = s.Y * 0.5f;
                    context.SpriteBatch.DrawString(this.Font, this.Text, new Vector2(X, Y), this.Color * this.Alpha, 0, s, this.Scale * this.BaseScale, SpriteEffects.None, 0f);
                }
            }
        }
    }
}
