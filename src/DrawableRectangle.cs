/*
 * Builds a textured block from level data, optionally backed by a static or dynamic physics box,
 * and keeps a square bound for view culling. The sprite is synced to the body on every draw.
 * Without collision the block is visual only and its bound is fixed in world space. With a body,
 * the bound is stored relative to it and shifted to the body's current position in CullTest.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

using System.Xml.Serialization;
using Nine;

namespace Bubbles
{
    public class DrawableRectangle
    {
        public Level Level;
        public Sprite Sprite;
        public Body Body;

        public int Hardness;
        public bool CollisionEnabled;

        public Texture2D DustTexture;

        public BoundingRectangle AABB;

        public DrawableRectangle(Level level, LevelRectangle rectangle)
        {
            Level = level;
            Hardness = rectangle.Hardness;
            CollisionEnabled = rectangle.CollisonEnabled;

            Sprite = new Sprite(level.LevelContent.LoadTexture(rectangle.Texture));

            // The dust texture is optional: if no content with the ".Dust" suffix loads,
            // DustTexture stays null.
            try
            {
                DustTexture = Level.LevelContent.LoadTexture(rectangle.Texture + ".Dust");
            }
            catch (Microsoft.Xna.Framework.Content.ContentLoadException)
            {
            }

            // Swaps width and height and adds a quarter turn when the rectangle's long side
            // disagrees with the texture's, so the texture's long axis runs along the block
            // without changing its footprint. For example, a 1 by 3 block with a 256 by 64 texture
            // becomes 3 by 1 rotated by +90 degrees.
            if (rectangle.Width < rectangle.Height && Sprite.Texture.Width > Sprite.Texture.Height)
            {
                float temp = rectangle.Width;
                rectangle.Width = rectangle.Height;
                rectangle.Height = temp;
                rectangle.Rotation += MathHelper.PiOver2;
            }
            else if (rectangle.Width > rectangle.Height && Sprite.Texture.Width < Sprite.Texture.Height)
            {
                float temp = rectangle.Width;
                rectangle.Width = rectangle.Height;
                rectangle.Height = temp;
                rectangle.Rotation -= MathHelper.PiOver2;
            }

            Sprite.Position = rectangle.Position;
            Sprite.Rotation = rectangle.Rotation;
            Sprite.Size = new Vector2(rectangle.Width, rectangle.Height);
            Sprite.Color = rectangle.Color;

            if (CollisionEnabled)
            {
                // Density is 0.08. Static blocks get very high friction so things resting on them
                // barely slide, and dynamic ones get 0.5.
                Fixture fixture = FixtureFactory.CreateRectangle(level.World, rectangle.Width, rectangle.Height, 0.08f);
                fixture.Body.Position = rectangle.Position;
                fixture.Body.Rotation = rectangle.Rotation;
                fixture.Body.BodyType = rectangle.IsStatic ? BodyType.Static : BodyType.Dynamic;
                fixture.Restitution = 0.3f;
                fixture.Friction = rectangle.IsStatic ? 10.0f : 0.5f;
                fixture.UserData = this;
                // Every category except Cat2, Cat10 and Cat11.
                fixture.CollidesWith = CollisionCategory.Cat1 |
                    CollisionCategory.Cat3 |
                    CollisionCategory.Cat4 |
                    CollisionCategory.Cat5 |
                    CollisionCategory.Cat6 |
                    CollisionCategory.Cat7 |
                    CollisionCategory.Cat8 |
                    CollisionCategory.Cat9 |
                    CollisionCategory.Cat12 |
                    CollisionCategory.Cat13 |
                    CollisionCategory.Cat14 |
                    CollisionCategory.Cat15 |
                    CollisionCategory.Cat16 |
                    CollisionCategory.Cat17 |
                    CollisionCategory.Cat18 |
                    CollisionCategory.Cat19 |
                    CollisionCategory.Cat20 |
                    CollisionCategory.Cat21 |
                    CollisionCategory.Cat22 |
                    CollisionCategory.Cat23 |
                    CollisionCategory.Cat24 |
                    CollisionCategory.Cat25 |
                    CollisionCategory.Cat26 |
                    CollisionCategory.Cat27 |
                    CollisionCategory.Cat28 |
                    CollisionCategory.Cat29 |
                    CollisionCategory.Cat30 |
                    CollisionCategory.Cat31;
                Body = fixture.Body;
            }


            // The bound is a square whose half-size is half the longer side: a 4 by 2 block gives
            // Min (-2, -2) and Max (2, 2). A block without a body at (10, 5) is shifted once to
            // Min (8, 3) and Max (12, 7).
            float halfSize = Math.Max(rectangle.Width, rectangle.Height) * 0.5f;
            AABB = new BoundingRectangle();
            AABB.Min = -Vector2.One * halfSize;
            AABB.Max = Vector2.One * halfSize;
            if (Body == null)
            {
                AABB.Min += rectangle.Position;
                AABB.Max += rectangle.Position;
            }
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            if (context.Pass == GraphicsPass.AlphaBlend)
            {
                if (Sprite != null)
                {
                    if (Body != null)
                    {
                        // Copies the simulated pose into the sprite so a moving block is drawn
                        // where physics has it.
                        Sprite.Position = Body.Position;
                        Sprite.Rotation = Body.Rotation;
                    }
                    Sprite.Draw(context);
                }
            }
        }

        public bool CullTest(BoundingRectangle ClipBounds)
        {
            var aabb = AABB;
            if (Body != null)
            {
                aabb.Min += Body.Position;
                aabb.Max += Body.Position;
            }
            // A block counts as visible unless its bound lies wholly outside the clip bounds, so
            // partly visible blocks are kept.
            return !(ClipBounds.Contains(aabb) == ContainmentType.Disjoint);
        }
    }
}
