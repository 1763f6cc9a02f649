// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nine.Graphics
{
    /// <summary>Where a ScreenCamera puts the screen origin.</summary>
    public enum ScreenCameraCoordinate
    {
        /// <summary>Origin at the top left, Y growing downward, as in screen pixels.</summary>
        Top,
    }

    /// <summary>
    /// A 2D camera over a world whose Y grows downward. Position is the world point at the
    /// viewport centre and Zoom is pixels per world unit, so View and Projection put world point
    /// p at pixel (p - Position) * Zoom + viewport centre. The camera does not move by itself:
    /// Input, MinZoom, MaxZoom and Sensitivity are settings for whoever steers it.
    /// </summary>
    public class ScreenCamera
    {
        private readonly GraphicsDevice graphics;

        /// <summary>Creates a camera at the world origin, zoom 1, on the device's viewport.</summary>
        public ScreenCamera(GraphicsDevice graphics, ScreenCameraCoordinate coordinate)
        {
            this.graphics = graphics;
            Zoom = 1;
            MinZoom = 1;
            MaxZoom = 1;
            Sensitivity = 1;
            Input = new Input();
        }

        /// <summary>Gets the input meant for steering the camera.</summary>
        public Input Input { get; private set; }

        /// <summary>Gets or sets the world point at the viewport centre.</summary>
        public Vector2 Position { get; set; }

        /// <summary>Gets or sets Position.X.</summary>
        public float X
        {
            get { return Position.X; }
            set { Position = new Vector2(value, Position.Y); }
        }

        /// <summary>Gets or sets Position.Y.</summary>
        public float Y
        {
            get { return Position.Y; }
            set { Position = new Vector2(Position.X, value); }
        }

        /// <summary>Gets or sets the pixels per world unit; it is not clamped.</summary>
        public float Zoom { get; set; }

        /// <summary>Gets or sets the smallest zoom meant to be used.</summary>
        public float MinZoom { get; set; }

        /// <summary>Gets or sets the largest zoom meant to be used.</summary>
        public float MaxZoom { get; set; }

        /// <summary>Gets or sets how strongly user zoom gestures should act.</summary>
        public float Sensitivity { get; set; }

        /// <summary>
        /// Gets the world-to-pixel transform: Position to the origin, scale by Zoom, origin to the
        /// viewport centre. Z is kept.
        /// </summary>
        public Matrix View
        {
            get
            {
                var viewport = graphics.Viewport;
                return Matrix.CreateTranslation(-Position.X, -Position.Y, 0)
                    * Matrix.CreateScale(Zoom, Zoom, 1)
                    * Matrix.CreateTranslation(viewport.Width * 0.5f, viewport.Height * 0.5f, 0);
            }
        }

        /// <summary>
        /// Gets the pixel-to-clip transform: the viewport in pixels, top left at the origin, Y
        /// down, showing depths from -1000 to 1000.
        /// </summary>
        public Matrix Projection
        {
            get
            {
                var viewport = graphics.Viewport;
                return Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, -1000, 1000);
            }
        }
    }
}
