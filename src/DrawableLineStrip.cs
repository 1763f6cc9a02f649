/*
 * Turns a level surface's 2D vertices into 3D points at z = 0 and draws one textured band of the
 * surface's width and colour. It draws only during the alpha-blend pass and only when a texture is
 * set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

using System.Xml.Serialization;
using Nine;

namespace Bubbles
{
    public class DrawableLineStrip : IGameObject
    {
        public Level Level;
        public Texture2D Texture;

        float width;
        Color color;
        Vector3[] lineStrip;

        public DrawableLineStrip(Level level, LevelSurface surface)
        {
            Level = level;
            // An empty texture name leaves Texture null, which makes Draw a no-op.
            if (!string.IsNullOrEmpty(surface.Texture))
            {
                Texture = level.LevelContent.LoadTexture(surface.Texture);
            }
            lineStrip = new Vector3[surface.Vertices.Length];
            for (int i = 0; i < surface.Vertices.Length; i++)
            {
                lineStrip[i] = new Vector3(surface.Vertices[i], 0);
            }
            width = surface.Width;
            color = surface.Color;
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            if (context.Pass == GraphicsPass.AlphaBlend)
            {
                // The band runs straight from the first vertex to the last, so interior vertices
                // do not change what is drawn; at least one vertex is required here.
                if (Texture != null)
                    context.PrimitiveBatch.DrawConstrainedBillboard(Texture, lineStrip[0], lineStrip[lineStrip.Length - 1],
                                                      width, null, null, color);
            }
        }
    }
}
