/*
 * Places a static pickup circle in the level's physics world, either a small gold ball or a larger
 * pink heart, and draws it as a sprite; it does nothing per frame.
 */
using Microsoft.Xna.Framework;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Joints;

namespace Bubbles
{
    public class Coin : IGameObject
    {
        public Body Body;
        public Sprite Sprite;

        public bool IsHeart;

        public Coin(Level level, Vector2 position, bool isHeart)
        {
            IsHeart = isHeart;
            float radius = isHeart ? 0.5f : 0.125f;

            Fixture fixture = FixtureFactory.CreateCircle(level.World, radius, 1);
            // Storing the coin on the fixture lets contact code map a hit back to this object.
            fixture.UserData = this;
            // The coin is in Cat2 and collides only with Cat1, so it reacts to nothing outside
            // that category.
            fixture.CollisionCategories = FarseerPhysics.Dynamics.CollisionCategory.Cat2;
            fixture.CollidesWith = FarseerPhysics.Dynamics.CollisionCategory.Cat1;
            Body = fixture.Body;
            Body.Position = position;
            Body.BodyType = BodyType.Static;

            Sprite = new Sprite(level.SharedContent.LoadTexture(isHeart ? "Textures/Heart" : "Textures/Ball")) { Color = isHeart ? new Color(255, 000, 100) : Color.Gold, Position = position, Size = radius * 2 * Vector2.One };
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            Sprite.Draw(context);
        }

        public void Update(GameTime gameTime)
        {
        }
    }
}
