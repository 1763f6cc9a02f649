/*
 * Draws a three-star rating: stars up to the current count are gold, the rest are gray, and all
 * are faded by Alpha. Changing Stars while AutoScale is set plays a short grow-and-settle pulse on
 * Scale, and that animation advances only inside Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nine;
using Nine.Animations;
using Nine.Graphics;

namespace Bubbles
{
    public class Rating : IGameObject
    {
        public float X, Y, Scale, BaseScale;
        public bool AutoScale;
        public float Alpha = 1;
        public bool Visible = true;
        public Color Color;
        public SpriteFont Font;
        public Texture2D Texture;

        int stars;
        public int Stars
        {
            get { return this.stars; }
            set
            {
                // The pulse plays only on a real change, so assigning the same count again does
                // nothing.
                if (this.stars != value && this.AutoScale)
                {
                    Enlarge(0);
                }
                this.stars = value;
            }
        }

        /// <summary>
        /// Cached pulse animation. Enlarge rebuilds it only when asked for a different delay than
        /// last time.
        /// </summary>
        Animation autoScaleAnimation;

        public Rating()
        {
            // The drawn size is Scale * BaseScale, so the default is 0.8 * 0.5 = 0.4. After a
            // pulse, Scale rests at 1, giving 0.5.
            this.BaseScale = 0.5f;
            this.Scale = 0.8f;
            this.Color = Color.White;
        }

        float storedDelay;
        /// <summary>
        /// Delays for the given seconds, tweens Scale to 1.2 over 0.2s, then to 1 over 0.2s.
        /// Repeated calls with the same delay replay the cached animation.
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
            // The pulse advances only while the rating is drawn, so when it is hidden, transparent
            // or has no texture, the pulse pauses.
            if (this.Visible && this.Alpha > 0 && this.Texture != null)
            {
                if (this.autoScaleAnimation != null)
                {
                    this.autoScaleAnimation.Update(gameTime);
                }

                // The texture centre is the origin, so each star is centred on its point; integer
                // division drops the half pixel on odd sizes.
                var origin = new Vector2(this.Texture.Width / 2, this.Texture.Height / 2);

                // The stars sit 40 units apart at X-40, X and X+40, all 5 units above Y. With
                // Stars = 2, the first two are gold and the third is gray.
                context.SpriteBatch.Draw(this.Texture, new Vector2(X - 40, Y - 5), null, stars < 1 ? Color.Gray * this.Alpha : Color.Gold * this.Alpha, 0, origin, this.Scale * this.BaseScale, SpriteEffects.None, 0f);
                context.SpriteBatch.Draw(this.Texture, new Vector2(X, Y - 5), null, stars < 2 ? Color.Gray * this.Alpha : Color.Gold * this.Alpha, 0, origin, this.Scale * this.BaseScale, SpriteEffects.None, 0f);
                context.SpriteBatch.Draw(this.Texture, new Vector2(X + 40, Y - 5), null, stars < 3 ? Color.Gray * this.Alpha : Color.Gold * this.Alpha, 0, origin, this.Scale * this.BaseScale, SpriteEffects.None, 0f);
            }
        }
    }
}
