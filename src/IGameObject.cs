/*
 * Contract for objects that update with game time and draw through a GraphicsContext.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bubbles
{
    public interface IGameObject
    {
        void Update(GameTime gameTime);
        void Draw(GameTime gameTime, GraphicsContext context);
    }
}
