/*
 * Subclasses MainGame without adding behavior: construction and LoadContent both pass straight to
 * the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nine.Graphics;
using Nine;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Bubbles
{
    public class BubblesGame : MainGame
    {
        public BubblesGame()
            : base()
        {
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }
    }
}
