/*
 * Simulates and draws one balloon hanging on a physics rope. The constructor builds the rope in
 * the level's world and randomizes the color, the rope length and the sway. Update pushes the
 * rope's end body each step, and Draw places the balloon sprite and its highlight at that end
 * body, turned along the rope. CullTest uses the same end body with a fixed box to decide
 * visibility. When IsAttachedToBasket is set, Draw shifts both the rope and the sprite by the
 * level's ending basket offset.
 */
using System;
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

using Nine;
using Nine.Graphics;

namespace Bubbles
{
    public class Balloon
    {
        /// <summary>
        /// The constructor picks one entry at random for each balloon, so any entry added here
        /// becomes a possible color.
        /// </summary>
        static public Color[] Palette =
        {
            /*granny smith*/        new Color(255, 255, 255),
            /*super cook*/          new Color(0, 0, 0),
        
            /*ronchi*/              new Color(255, 0, 0), 
            /*tea rose*/            new Color(255, 80, 0),
            /*winkos red*/          new Color(255, 125, 0),
            /*jackfruit*/           new Color(255, 200, 0),
            /*sungilo*/             new Color(255, 255, 0),

            /*lumberjack and tea*/  new Color(100, 255, 0),
            /*fisty*/               new Color(0, 200, 0),
            /*onzora*/              new Color(0, 100, 50),
            /*djetis*/              new Color(0, 150, 100),
            /*cerusoao*/            new Color(0, 150, 255),
            /*blue power*/          new Color(35, 15, 210),
            /*cream can*/           new Color(90, 15, 200),
            /*jalapeno mondaise*/   new Color(200, 15, 160),
            /*mc guffies mama*/     new Color(255, 0, 100),
        };

        public const float RopeLength = 5; // Meter

        Level level;
        public Rope Rope;
        Sprite sprite;
        Sprite highlight;
        /// <summary>
        /// Random phase in [0, 2π), so balloons created together do not sway in step.
        /// </summary>
        float initial;
        float timer;
        /// <summary>
        /// Sway rate multiplier in [1.0, 1.5).
        /// </summary>
        float speed;
        /// <summary>
        /// Set by Basket; when true, Draw adds the level's ending basket offset to both the rope
        /// and the sprite.
        /// </summary>
        public bool IsAttachedToBasket;

        // To better cull
        BoundingRectangle AABB;

        /// <summary>
        /// ropeLength is scaled by a random factor in [0.8, 1.2) and laid out from position along
        /// -Y. The start body sits at position, and the end body, where the balloon is drawn, lies
        /// along -Y from it. Example: ropeLength 2 puts the end between 1.6 and 2.4 units away.
        /// </summary>
        public Balloon(Level level, Vector2 position, float ropeLength)
        {
            this.level = level;

            sprite = new Sprite(level.SharedContent.LoadTexture("Textures/Ball"));
            sprite.Color = Palette[level.Random.Next(Palette.Length)];
            sprite.Position = position;
            sprite.Size = new Vector2(90, 120) * GameSettings.WorldScale;
            // Doubling the origin's Y moves the point the sprite is placed and rotated about; the
            // highlight gets the same change so both stay aligned.
            sprite.Origin.Y = sprite.Origin.Y * 2.0f; // Altering origin...

            highlight = new Sprite(level.SharedContent.LoadTexture("Textures/Balloon"));
            highlight.Position = position;
            highlight.Size = new Vector2(90, 120) * GameSettings.WorldScale;
            highlight.Origin.Y = highlight.Origin.Y * 2.0f; // Altering origin...

            Rope = level.CreateRope(position, position + Vector2.UnitY * -ropeLength * ((float)level.Random.NextDouble() * 0.4f + 0.8f));
            Rope.ShowEnd = false;
            Rope.ShowStart = false;
            Rope.SuppressDraw = true;
            // The end body collides with nothing, so the balloon drawn there does not push against
            // other fixtures.
            Rope.EndBody.FixtureList[0].CollidesWith = CollisionCategory.None; 
            Rope.EndBody.FixtureList[0].UserData = this; // Debug
            
            foreach (var item in Rope.BodyList)
            {
                // High damping on every rope segment slows the swinging caused by the force in
                // Update.
                item.LinearDamping = 1.9f;
            }

            initial = (float)level.Random.NextDouble() * MathHelper.TwoPi;
            speed = (float)(level.Random.NextDouble()*0.5 + 1.0);

            // Calculate AABB
            var diagonal = sprite.Size.Length();
            // The box is square, the sprite's diagonal on each axis, so it covers the balloon at
            // any rotation around its bottom, where the rope ends.
            AABB = new BoundingRectangle() { Min = -Vector2.One * diagonal, Max = Vector2.One * diagonal };
        }

        public void Update(GameTime gameTime)
        {
            // Example: speed 1.2 advances timer by 0.6 per second, so one full cosine sway takes
            // about 10.5 seconds.
            timer += (float)(gameTime.ElapsedGameTime.TotalSeconds * 0.5 * speed);
            // The sideways part swings between -2.5 and 2.5. The constant -10 pulls the end along
            // -Y, the direction the rope was laid out, which keeps the rope stretched.
            Rope.EndBody.ApplyForce(new Vector2((float)Math.Cos(timer + initial) * 2.5f, -10));
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            // Only the alpha blend pass draws anything; other passes return without drawing.
            if (context.Pass == GraphicsPass.AlphaBlend)
            {
                // Rope
                context.PrimitiveBatch.Begin(PrimitiveSortMode.Immediate, level.Camera.View, level.Camera.Projection, null, null, null, RasterizerState.CullNone);
                // Both batches stay open while the rope draws and are closed before the balloon
                // batch begins.
                context.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, level.BasicEffect);

                // SuppressDraw is lowered only around this call and raised again right after it.
                // When the balloon is not attached, the rope's offset is left unchanged.
                Rope.SuppressDraw = false;
                if (IsAttachedToBasket)
                    Rope.VerticleOffset = level.EndingBasketVerticalOffset;

                Rope.Draw(gameTime, context);
                Rope.SuppressDraw = true;

                context.PrimitiveBatch.End();
                context.SpriteBatch.End();

                // Balloon
                context.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, level.BasicEffect);
                var direction = Rope.EndBody.Position - Rope.StartBody.Position;
                sprite.Position = Rope.EndBody.Position;

                if (IsAttachedToBasket)
                    sprite.Position += Vector2.UnitY * level.EndingBasketVerticalOffset;

                // Atan2 gives the rope's angle, and adding π/2 turns it so the sprite lines up
                // with the rope. Example: direction (0, -1) gives atan2 = -π/2, so the rotation is
                // 0.
                sprite.Rotation = (float)Math.Atan2(direction.Y, direction.X) + MathHelper.PiOver2;                
                sprite.Draw(context);
                // The highlight copies position and rotation after the basket offset is applied,
                // so it lies exactly over the colored sprite.
                highlight.Position = sprite.Position;
                highlight.Rotation = sprite.Rotation;
                highlight.Draw(context);

                context.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Moves the box, which is centered on zero, to the end body. The balloon counts as visible
        /// when the box lies inside ClipBounds or overlaps it at all.
        /// </summary>
        public bool CullTest(BoundingRectangle ClipBounds)
        {
            var aabb = AABB;
            aabb.Min += Rope.EndBody.Position;
            aabb.Max += Rope.EndBody.Position;
            return ClipBounds.Contains(aabb) != ContainmentType.Disjoint;
        }
    }
}
