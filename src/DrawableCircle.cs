/*
 * Builds a static round obstacle from level data: a bouncy, frictionless physics circle plus a
 * matching sprite, drawn only during the alpha-blend pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

using System.Xml.Serialization;
using Nine;

namespace Bubbles
{
    public class DrawableCircle
    {
        public Level Level;
        public Sprite Sprite;
        public LevelCircle Circle;

        public DrawableCircle(Level level, LevelCircle circle)
        {
            Level = level;
            Circle = circle;

            Sprite = new Sprite(level.SharedContent.LoadTexture("Textures/Ball"));
            Sprite.Position = circle.Position;
            // Sprite size is the diameter; for example, radius 0.75 gives a 1.5 by 1.5 sprite.
            Sprite.Size = Vector2.One * circle.Radius * 2;
            Sprite.Color = circle.Color;

            // create a static circle
            Fixture fixture = FixtureFactory.CreateCircle(level.World, circle.Radius, 1);
            fixture.Body.Position = circle.Position;
            fixture.Body.BodyType = BodyType.Static;
            // Restitution 0.6 keeps 60 percent of impact speed on a bounce, and zero friction lets
            // bodies slide along the circle without being slowed by it.
            fixture.Restitution = 0.6f;
            fixture.Friction = 0.0f;
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            if (context.Pass == GraphicsPass.AlphaBlend)
            {
                if (Sprite != null)
                {
                    Sprite.Draw(context);
                }
            }
        }
    }
}
