/*
 * Turns a level polygon into a static physics shape, using the polygon's own friction and
 * restitution, and into a textured triangle mesh drawn in the alpha-blend pass. Texture
 * coordinates come from world positions, so the tile texture is mapped in world space instead of
 * being stretched per polygon.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Nine;

namespace Bubbles
{
    public class DrawablePolygon : IGameObject
    {
        public Level Level;
        public Texture2D Texture;
        public Texture2D SurfaceTexture;

        public bool CollisionEnabled;

        public BoundingRectangle Bounds;

        VertexPositionColorTexture[] vertices;
        ushort[] indices;

        public DrawablePolygon(Level level, LevelPolygon polygon)
        {
            Level = level;
            this.Bounds = polygon.Bounds;
            // The tile texture is looked up under the folder of the level's tileset.
            Texture = level.LevelContent.LoadTexture(Path.Combine("Tiles\\" + level.LevelData.Tileset, polygon.Texture));
            if (!String.IsNullOrEmpty(polygon.SurfaceTexture))
            {
                SurfaceTexture = level.LevelContent.LoadTexture(polygon.SurfaceTexture);
            }

            // create a static polygon
            Fixture fixture = FixtureFactory.CreatePolygon(this.Level.World, new FarseerPhysics.Common.Vertices(polygon.Vertices), 1);
            fixture.Body.BodyType = BodyType.Static;
            fixture.Body.LinearDamping = 0.0f;
            fixture.Body.AngularDamping = 0.0f;
            fixture.Restitution = polygon.Restitution;
            fixture.Friction = polygon.Friction;
            fixture.UserData = this;

            vertices = new VertexPositionColorTexture[polygon.Vertices.Length];
            for (int i = 0; i < polygon.Vertices.Length; i++)
            {
                vertices[i].Position = new Vector3(polygon.Vertices[i], 0);
                vertices[i].Color = Color.White;
                // UVs are world position times TileScale, so neighbouring polygons with the same
                // texture sample continuous coordinates.
                vertices[i].TextureCoordinate = new Vector2(vertices[i].Position.X * GameSettings.TileScale, vertices[i].Position.Y * GameSettings.TileScale);
            }

            // Fan triangulation gives n - 2 triangles from n vertices, all sharing vertex 0; 5
            // vertices yield the indices 0,1,2, 0,2,3, 0,3,4. This is correct only when every edge
            // is visible from vertex 0, as in a convex polygon, and at least 3 vertices are
            // needed.
            indices = new ushort[3 * (polygon.Vertices.Length - 2)];
            for (int i = 0; i < polygon.Vertices.Length - 2; i++)
            {
                indices[i * 3] = 0;
                indices[i * 3 + 1] = (ushort)(i + 1);
                indices[i * 3 + 2] = (ushort)(i + 2);
            }
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            if (context.Pass == GraphicsPass.AlphaBlend)
            {
                context.PrimitiveBatch.Draw(PrimitiveType.TriangleList, Texture, vertices, indices);
            }
        }
    }
}
