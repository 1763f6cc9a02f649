/*
 * Provides shared debug drawing resources as a game component. It registers itself as a service
 * under its own type, and LoadContent creates a sprite batch, loads the named font and builds a
 * one-pixel white texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bubbles
{
	public class DebugManager : DrawableGameComponent
	{
		private string debugFont;

		public DebugManager(Game game, string debugFont) : base(game)
		{
			Game.Services.AddService(typeof(DebugManager), this);

			this.debugFont = debugFont;

			this.Enabled = false;
			this.Visible = false;
		}

		public SpriteBatch SpriteBatch
		{
			get;
			private set;
		}

		public Texture2D WhiteTexture
		{
			get;
			private set;
		}


		public SpriteFont DebugFont
		{
			get;
			private set;
		}

		protected override void LoadContent()
		{
			SpriteBatch = new SpriteBatch(GraphicsDevice);

			DebugFont = Game.Content.Load<SpriteFont>(debugFont);

			// A 1x1 white texture can be scaled and tinted to draw solid rectangles and lines.
			WhiteTexture = new Texture2D(GraphicsDevice, 1, 1);
			Color[] data = { Color.White };
			WhiteTexture.SetData<Color>(data);

			base.LoadContent();
		}
	}
}
