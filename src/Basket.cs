/*
 * Builds a basket that hangs as a dynamic body from a soft distance joint, carries five balloons
 * whose ropes start just above it, and has a separate static bar below it for contacts. The basket
 * body is an open chain of edge fixtures. In the alpha blend pass, Draw moves each balloon's rope
 * start and the static bar to follow the body, then draws the basket sprite. TracePosition gives a
 * point above the body, shifted by the same level offset as the sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;

using Nine.Graphics;

namespace Bubbles
{
    public class Basket : ITracable
    {
        private const float Width = 4.625f;
        private const float Height = 5.6f;
        private const float Scale = 1f;

        Level level;
        Sprite sprite;
        float initial;
        float timer;
        float speed;
        float verticalOffset;

        Body body;
        Body collision;

        /// <summary>
        /// Balloons created by this basket, kept so Draw can move their rope starts; Basket does
        /// not draw them itself.
        /// </summary>
        List<Balloon> ballons;

        FarseerPhysics.Dynamics.Joints.FixedDistanceJoint dragJoint;

        public Basket(Level level, Vector2 pinPosition, Vector2 position)
        {
            this.level = level;

            this.sprite = new Sprite(level.SharedContent.LoadTexture("Textures/Basket"));
            this.sprite.Color = Color.White;
            this.sprite.Position = position;
            this.sprite.Size = new Vector2(Width, Height);
            this.sprite.Scale = new Vector2(Scale);

            ballons = new List<Balloon>();

            // Five balloons, each with a rope length drawn between 200 and 250 and multiplied by
            // WorldScale, all starting at the pin point.
            for (int i = 0; i < 5; i++)
            {
                var balloon = level.CreateBallon(position + GetPinOffset(), level.Random.Next(200f, 250f) * GameSettings.WorldScale);
                balloon.IsAttachedToBasket = true;
                ballons.Add(balloon);
            }

            // Outline points in sprite pixels, scaled to world units. Example: if WorldScale were
            // 0.01, (-60, 44) would become (-0.6, 0.44).
            Vertices vertices = new Vertices();
            vertices.Add(new Vector2(-60, 44) * GameSettings.WorldScale * Scale);
            vertices.Add(new Vector2(-87, 24) * GameSettings.WorldScale * Scale);
            vertices.Add(new Vector2(-76, 74) * GameSettings.WorldScale * Scale);
            vertices.Add(new Vector2(-34, 106) * GameSettings.WorldScale * Scale);
            vertices.Add(new Vector2(41, 106) * GameSettings.WorldScale * Scale);
            vertices.Add(new Vector2(79, 72) * GameSettings.WorldScale * Scale);
            vertices.Add(new Vector2(85, 21) * GameSettings.WorldScale * Scale);
            vertices.Add(new Vector2(60, 41) * GameSettings.WorldScale * Scale);


            body = BodyFactory.CreateBody(level.World);
            body.Position = position;
            body.BodyType = BodyType.Dynamic;

            var fixtures = new List<Fixture>(vertices.Count);

            // Joins each point to the next, which gives seven edges for eight points. No edge
            // links the last point back to the first, so the outline stays open between (-60, 44)
            // and (60, 41).
            for (int i = 0; i < vertices.Count - 1; i++)
            {
                PolygonShape shape = new PolygonShape(PolygonTools.CreateEdge(vertices[i], vertices[i + 1]));
                Fixture fixture = body.CreateFixture(shape, 1);
                // The edges are in Cat10 and hit only Cat1, Cat11 and Cat13, which includes the
                // bar created below.
                fixture.CollidesWith = CollisionCategory.Cat1 | CollisionCategory.Cat11 | CollisionCategory.Cat13;
                fixture.CollisionCategories = CollisionCategory.Cat10;
                fixtures.Add(fixture);
            }

            // Joins the body's local origin to the world point position. With length 0.1,
            // frequency 1.2 and damping 0.9, it acts as a soft spring that pulls the basket back
            // toward where it was created.
            level.World.AddJoint(dragJoint = new FarseerPhysics.Dynamics.Joints.FixedDistanceJoint(body, Vector2.Zero, position));
            dragJoint.DampingRatio = 0.9f;
            dragJoint.Frequency = 1.2f;
            dragJoint.Length = 0.1f;

            // Collision
            var colFixture = FixtureFactory.CreateRectangle(level.World, 2.5f, 0.25f, 1);
            // Static bar, 2.5 by 0.25, placed 70 scaled units from the body along +Y. It is in
            // Cat11, and its UserData points back to this basket for code that reads contacts.
            colFixture.Body.Position = position + Vector2.UnitY * 70f * GameSettings.WorldScale * Scale;
            colFixture.Body.BodyType = BodyType.Static;
            colFixture.CollidesWith = CollisionCategory.Cat1 | CollisionCategory.Cat10;
            colFixture.CollisionCategories = CollisionCategory.Cat11;
            colFixture.UserData = this;
            this.collision = colFixture.Body;
        }

        /// <summary>
        /// The constructor and Draw both use this offset of 80 scaled units along -Y, so the ropes
        /// start at the same point relative to the body.
        /// </summary>
        private Vector2 GetPinOffset()
        {
            return -Vector2.UnitY * 80f * GameSettings.WorldScale * Scale;
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            if (context.Pass == GraphicsPass.AlphaBlend)
            {
                foreach (var item in ballons)
                {
                    // Rope starts are set directly on every draw, so the balloons follow the
                    // basket as it moves.
                    item.Rope.StartBody.Position = body.Position + GetPinOffset();
                }

                // The bar is static, so it follows the basket only because its position is set
                // here.
                collision.Position = body.Position + Vector2.UnitY * 70f * GameSettings.WorldScale * Scale;
                // Only the sprite gets the ending offset; the physics body keeps its position.
                sprite.Position = body.Position + Vector2.UnitY * level.EndingBasketVerticalOffset;
                sprite.Rotation = body.Rotation;
                sprite.Draw(context);
            }
        }
        public Vector2 TracePosition
        {
            get
            {
                // A point 100 scaled units along -Y from the body, plus the same ending offset the
                // sprite uses.
                return body.Position - Vector2.UnitY * 100f * GameSettings.WorldScale + Vector2.UnitY * level.EndingBasketVerticalOffset;
            }
        }
    }
}
