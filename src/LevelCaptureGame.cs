/*
 * Hosts a single level in a bare game window with its transition, game UI and intro animation
 * turned off. Assigning LevelFile loads the level data through Content and builds either a plain
 * Level or the type named in RuntimeClass. It then initializes that level with this game and zooms
 * it to 0.001. Update and Draw forward to the level once one exists. Draw clears to the level's
 * background color, or to black before any level is loaded.
 */
namespace Bubbles
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Nine;
    using Nine.Graphics.ParticleEffects;
    using System;

    public class LevelCaptureGame : Game
    {
        /// <summary>
        /// This flag is static, so the accelerometer is initialized only once per process, even if
        /// several instances of this game run Initialize.
        /// </summary>
        private static bool initialized;

        private Level level;
        private SpriteBatch spriteBatch;
        private Nine.Graphics.PrimitiveBatch primitiveBatch;
        private ParticleBatch particleBatch;

        public string LevelFile
        {
            // This property is write-only, and each assignment immediately loads a level and
            // replaces the current one.
            set { LoadLevel(value); }
        }

        public LevelCaptureGame()
        {
            var graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = MainGame.BackBufferWidth;
            graphics.PreferredBackBufferHeight = MainGame.BackBufferHeight;
            graphics.PreferMultiSampling = true;
            IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = true;

            IsMouseVisible = true;

            Window.Title = "Bubbles Run";

            Content.RootDirectory = "Content";
            // 166666 ticks is about 16.7 ms, roughly one frame at 60 frames per second.
            TargetElapsedTime = TimeSpan.FromTicks(166666L);

            Components.Add(new Nine.InputComponent());
        }

        private void LoadLevel(string filename)
        {
            var data = Content.Load<LevelData>(filename);
            if (!String.IsNullOrEmpty(data.RuntimeClass))
            {
                // This line throws if Type.GetType cannot resolve the name (it returns null), if
                // the type lacks a public parameterless constructor, or if the type does not
                // derive from Level.
                level = (Level)Activator.CreateInstance(Type.GetType(data.RuntimeClass));
            }
            else
            {
                level = new Level();
            }

            // These are switched off before Initialize runs, so the level starts without them.
            level.ShowTransition = false;
            level.ShowGameUI = false;
            level.IntroAnimationEnabled = false;

            level.Initialize(this, data);
            level.ZoomTo(0.001f);
        }

        protected override void Initialize()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            primitiveBatch = new Nine.Graphics.PrimitiveBatch(GraphicsDevice);
            particleBatch = new ParticleBatch(GraphicsDevice);

            if (!initialized)
            {
                initialized = true;
                Accelerometer.Initialize();
            }

            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            // Update and Draw can both run before LevelFile is set, so each one guards against a
            // null level.
            if (level != null)
            {
                level.Update(gameTime);
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            if (level != null)
            {
                GraphicsDevice.Clear(level.LevelData.BackgroundColor);
            }
            else
            {
                GraphicsDevice.Clear(Color.Black);
            }

            if (level != null)
            {
                level.Draw(gameTime, spriteBatch, primitiveBatch, particleBatch);
            }

            base.Draw(gameTime);
        }
    }
}
