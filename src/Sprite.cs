using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bubbles
{
	/// <summary>
	/// A 2d sprite, useful for things that don't component really well.
	/// </summary>
	public class Sprite
	{
		/// <summary>
		/// The sprite opacity.
		/// </summary>
		public float Alpha;

		/// <summary>
		/// The draw color.
		/// </summary>
		public Color	Color;

		

		/// <summary>
		/// The source texture.
		/// </summary>
		public Texture2D Texture;

		/// <summary>
		/// The position.
		/// </summary>
		public Vector2	Position;

		/// <summary>
		/// The origin.
		/// </summary>
		public Vector2	Origin;

		/// <summary>
		/// The scale.
		/// </summary>
		public Vector2	Scale;

		/// <summary>
		/// Pixel size, starting at the texture size.
		/// </summary>
		public Vector2 Size;

		/// <summary>
		/// The rotation.
		/// </summary>
		public float	Rotation;

		/// <summary>
		/// Initializes a new instance of the <see cref="Sprite"/> class.
		/// </summary>
		/// <param name="texture">Texture.</param>
		public Sprite(Texture2D texture)
		{
			Texture = texture;
			// A centered origin makes Position and Rotation refer to the texture center.
			Origin = new Vector2 (texture.Width * 0.5f, texture.Height * 0.5f);
			Size.X = texture.Width;
			Size.Y = texture.Height;
			Scale = Vector2.One;
			Rotation = 0;
			Color = Color.White;
			Position = Vector2.Zero;
			Alpha = 1;
		}

		/// <summary>
		/// Draw only if the colors alpha value is more 'zero'
		/// </summary>
		/// <param name="context">Context.</param>
		public void Draw(GraphicsContext context)
		{
			if (Alpha <= 0)
				return;

			// Size is in pixels, so the scale is relative to the texture. For example, a 64-pixel
			// texture with Size 128 and Scale 1 draws at twice its size.
			var drawScale = new Vector2 (Size.X * Scale.X / Texture.Width, 
				Size.Y * Scale.Y / Texture.Height);
			context.SpriteBatch.Draw (Texture, Position, null, Color*Alpha, Rotation, Origin, drawScale, 0, 0);
		}

		public void DrawAdditive (GraphicsContext context, float brightness)
		{
			if (Alpha <= 0)
				return;

			var drawScale = new Vector2 (Size.X * Scale.X / Texture.Width, 
				Size.Y * Scale.Y / Texture.Height);
			// Alpha only decides whether to draw here, and the tint uses brightness instead.
			context.SpriteBatch.Draw (Texture, Position, null, Color * brightness, Rotation, Origin, drawScale, 0, 0);
		}
	}
}
