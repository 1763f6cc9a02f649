using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;

namespace Bubbles
{
    /// <summary>
    /// The jelly creature the player flicks: a dynamic circle with a face, whose radius grows with
    /// its weight. It sleeps where it comes to rest, jumps when flicked, and reacts to what it
    /// touches: coins, hearts, ropes, breakable wood and the basket.
    /// </summary>
    public class Bubble : IGameObject, ITracable
    {
        #region Constants

        /// <summary>
        /// Radius of a bubble of weight 1, in world units.
        /// </summary>
        const float WeightOneRadius = 0.5f;

        /// <summary>
        /// Chosen so that a bubble's mass equals its weight.
        /// </summary>
        const float Density = 1 / (MathHelper.Pi * WeightOneRadius * WeightOneRadius);

        /// <summary>
        /// Seconds a bubble that fell asleep waits before it can jump again.
        /// </summary>
        const float RelaxationTime = 0.5f;

        /// <summary>
        /// A flying bubble that touches something and is slower than this, in units per second,
        /// for RestTime seconds falls asleep.
        /// </summary>
        const float RestSpeed = 0.5f;
        const float RestTime = 0.25f;

        /// <summary>
        /// Hits faster than this, in units per second, count as hard: they wear wood down and
        /// play the collide sound.
        /// </summary>
        const float HardHitSpeed = 4;

        #endregion

        public readonly float BaseRadius = WeightOneRadius;
        public Level Level;
        public Body Body;
        public BubbleExpression Expression;
        public BubbleState State = BubbleState.Sleep;
        public int Weight = 1;
        public float Radius = WeightOneRadius;
        public bool IsBlack;

        /// <summary>
        /// Seconds left before a sleeping bubble can jump; it counts down while the bubble rests.
        /// </summary>
        public float ReadyRelaxationTime = RelaxationTime;

        private Fixture fixture;
        private Rope rope;
        private float restTimer;
        private bool leavingWorld;
        private HashSet<Fixture> touching = new HashSet<Fixture>();

        /// <summary>
        /// Creates a bubble of weight 1 at the position. A new bubble starts asleep, so that once
        /// the startups exist the level holds a sleeping bubble (see FailureConditionSatisfied).
        /// </summary>
        public Bubble(Level level, Vector2 position)
        {
            Level = level;

            fixture = FixtureFactory.CreateCircle(level.World, Radius, Density);
            fixture.Restitution = GameSettings.BubbleRestitution;
            fixture.Friction = GameSettings.BubbleFriction;
            fixture.CollisionCategories = CollisionCategory.Cat1;
            fixture.UserData = this;

            Body = fixture.Body;
            Body.BodyType = BodyType.Dynamic;
            Body.Position = position;
            Body.LinearDamping = GameSettings.BubbleLinearDamping;
            Body.AngularDamping = GameSettings.BubbleAngularDamping;
            Body.OnCollision += OnCollision;
            Body.OnSeparation += OnSeparation;

            Expression = new BubbleExpression(level, this, 0);
        }

        public Vector2 Position
        {
            get { return Body.Position; }
        }

        public Vector2 TracePosition
        {
            get { return Body.Position; }
        }

        public bool IsTouching
        {
            get { return touching.Count > 0; }
        }

        public bool CanJump
        {
            get { return State == BubbleState.Sleep && ReadyRelaxationTime <= 0; }
        }

        /// <summary>
        /// Makes this a bubble of the given type (1 is black) and weight.
        /// </summary>
        public void CreateBubble(int type, int weight)
        {
            IsBlack = type == 1;
            SetWeight(weight);
            Expression = new BubbleExpression(Level, this, type);
        }

        /// <summary>
        /// Ties the bubble to the end of a rope that already holds its body.
        /// </summary>
        public void Bundle(Rope rope)
        {
            this.rope = rope;
            State = BubbleState.Bundled;
            Expression.Pin = rope.EndBody;
        }

        public void BeginJump()
        {
            // The bubble holds still while the player aims.
            Body.LinearVelocity = Vector2.Zero;
        }

        public void EndJump(Vector2 impulse)
        {
            Fly();
            Body.ApplyLinearImpulse(ref impulse);
            Level.TotalJumps++;
            Level.PlayFenlatroSound();
            Expression.Jump(impulse);
        }

        /// <summary>
        /// Hops up with a random share (half to all) of the strength, leaning a little sideways.
        /// </summary>
        public void ApplyRandomizedImpulseUp(float strength)
        {
            Vector2 impulse = new Vector2(Level.Random.Next(-0.25f, 0.25f), -1) * strength * Level.Random.Next(0.5f, 1);
            Fly();
            Body.ApplyLinearImpulse(ref impulse);
            Expression.Jump(impulse);
        }

        public void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (State == BubbleState.Fly)
            {
                // Falls asleep once it has rested on something for a moment.
                restTimer = IsTouching && Body.LinearVelocity.Length() < RestSpeed ? restTimer + dt : 0;
                if (restTimer > RestTime)
                {
                    State = BubbleState.Sleep;
                    ReadyRelaxationTime = RelaxationTime;
                }
            }
            else if (State == BubbleState.Sleep && IsTouching)
            {
                ReadyRelaxationTime -= dt;
            }

            // DestroyBubble must not run while the level enumerates WorldObjects.
            if (!leavingWorld && (Position.X < Level.WorldBounds.Min.X || Position.X > Level.WorldBounds.Max.X ||
                                  Position.Y < Level.WorldBounds.Min.Y || Position.Y > Level.WorldBounds.Max.Y))
            {
                leavingWorld = true;
                Level.Schedule(() => Level.DestroyBubble(this));
            }

            Expression.Update(gameTime);
        }

        public void Draw(GameTime gameTime, GraphicsContext context)
        {
            Expression.Draw(gameTime, context);
        }

        private void Fly()
        {
            State = BubbleState.Fly;
            restTimer = 0;
        }

        private void SetWeight(int weight)
        {
            Weight = weight;
            Radius = BaseRadius * (float)Math.Sqrt(weight);
            fixture.Shape.Radius = Radius;
            Body.ResetMassData();
        }

        /// <summary>
        /// Cuts the bubble loose from its rope; it flies from where it is.
        /// </summary>
        private void SetFree()
        {
            rope.Detach();
            rope = null;
            Expression.Pin = null;
            Fly();
        }

        private bool OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            bool hard = contact.ImpactSpeed > HardHitSpeed;

            Coin coin = fixtureB.UserData as Coin;
            if (coin != null)
            {
                // A coin or heart is taken once: DestroyBody only queues a body the first time.
                if (Level.DestroyBody(coin.Body))
                {
                    if (coin.IsHeart)
                    {
                        SetWeight(Weight + 1);
                        Level.PlayGrowSound();
                        Expression.Enlarge();
                        if (State == BubbleState.Bundled && Weight > rope.MaxBubbleWeight)
                        {
                            SetFree();
                        }
                    }
                    else
                    {
                        Level.Coins++;
                        Level.PlayCoinSound();
                    }
                }
                return false;
            }

            if (fixtureB.UserData is Basket)
            {
                if (State != BubbleState.Escaped)
                {
                    if (State == BubbleState.Bundled)
                    {
                        SetFree();
                    }
                    State = BubbleState.Escaped;
                    // A black bubble is not one to rescue: it does not count.
                    if (!IsBlack)
                    {
                        Level.RescuedBubbles += Weight;
                    }
                }
                touching.Add(fixtureB);
                return true;
            }

            Rope hit = fixtureB.UserData as Rope;
            if (hit != null)
            {
                // The free end of a rope ties a bubble that is not too heavy for it. Attach moves
                // bodies and joints, so it waits until the step is over.
                if (hit.AttachedBody == null && (State == BubbleState.Fly || State == BubbleState.Sleep) && Weight <= hit.MaxBubbleWeight)
                {
                    hit.AttachedBody = Body;
                    Level.Schedule(() =>
                    {
                        hit.Attach(Body, Radius);
                        Bundle(hit);
                    });
                }
                return false;
            }

            if (fixtureB.UserData is Bubble && State == BubbleState.Bundled)
            {
                SetFree();
            }

            DrawableRectangle wood = fixtureB.UserData as DrawableRectangle;
            if (hard && wood != null && wood.Hardness > 0)
            {
                wood.Hardness--;
                if (wood.Hardness == 0)
                {
                    Level.DestroyRectangle(wood);
                    Level.CreateDust(wood.DustTexture, wood.Body.Position, 10, wood);
                    Level.PlayWoodBreakSound();
                    return false;
                }
            }

            if (hard)
            {
                Level.PlayFenlatroCollideSound();
            }

            touching.Add(fixtureB);
            return true;
        }

        private void OnSeparation(Fixture fixtureA, Fixture fixtureB)
        {
            touching.Remove(fixtureB);
        }
    }
}
