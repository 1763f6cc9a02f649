using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

using System.Xml.Serialization;
using Nine;

namespace Bubbles
{
    /// <summary>
    /// Textured strip drawn as one billboard from the first vertex to the last; inner vertices are
    /// stored but don't shape the drawing, and there is no physics body.
    /// </summary>
    public class DrawableLineStrip : IGameObject
    {
        public Level Level;
        public Texture2D Texture;

        float width;
        Color color;
        Vector3[] lineStrip;

        public DrawableLineStrip(Level level, LevelSurface polygon)
        {
            Level = level;
            if (!string.IsNullOrEmpty(polygon.Texture))
            {
                // Without a texture Draw renders nothing for this strip.
                Texture = level.LevelContent.LoadTexture(polygon.Texture);
            }
            lineStrip = new Vector3[polygon.Vertices.Length];
            for (int i = 0; i < polygon.Vertices.Length; i++)
            {
                lineStrip[i] = new Vector3(polygon.Vertices[i], 0);
            }
            width = polygon.Width;
            color = polygon.Color;
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            if (context.Pass == GraphicsPass.AlphaBlend)
            {
                if (Texture != null)
                    context.PrimitiveBatch.DrawConstrainedBillboard(Texture, lineStrip[0], lineStrip[lineStrip.Length - 1],
                                                      width, null, null, color);
            }
        }
    }
}
