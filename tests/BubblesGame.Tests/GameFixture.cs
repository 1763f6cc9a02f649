using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Nine;
using Xunit;

namespace Bubbles.Tests
{
    /// <summary>
    /// One game for every test (MonoGame keeps one game a process), started the way
    /// Program.Main starts it, in a fresh HOME so that it begins with a fresh profile.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly TestGame Game;

        /// <summary>
        /// The screen the game showed after its first frame, and the level it went on to.
        /// </summary>
        public readonly Screen FirstScreen;
        public readonly Level FirstLevel;

        public GameFixture()
        {
            string home = Path.Combine(Path.GetTempPath(), "bubbles-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);

            Game = new TestGame();
            Program.Start(Game);
            Game.RunOneFrame();
            FirstScreen = Game.CurrentScreen;
            Game.RunUntil(() => Game.Level != null, 15);
            FirstLevel = Game.Level;
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// The game, stepped by hand at 60 frames a second of game time.
    /// </summary>
    public class TestGame : BubblesGame
    {
        private static readonly TimeSpan Step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / TargetFrameRate);
        private TimeSpan total;

        public Level Level
        {
            get { return CurrentScreen is GameScreen ? ((GameScreen)CurrentScreen).Level : null; }
        }

        public void Frame()
        {
            var gameTime = new GameTime(total, Step);
            Update(gameTime);
            Draw(gameTime);
            total += Step;
        }

        public void Run(float seconds)
        {
            for (int i = 0; i < seconds * TargetFrameRate; i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Steps until the condition holds; false if it did not within the time.
        /// </summary>
        public bool RunUntil(Func<bool> condition, float seconds)
        {
            for (int i = 0; i < seconds * TargetFrameRate; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frame();
            }
            return condition();
        }

        /// <summary>
        /// Starts a level (by asset name) as the menu's picker does, and waits until it is shown.
        /// </summary>
        public Level Play(string filename)
        {
            Level previous = Level;
            LoadLevel(GetLevelIndex(filename));
            Assert.True(RunUntil(() => Level != previous, 5));
            return Level;
        }

        /// <summary>
        /// Returns to the main menu and waits until its buttons have come in.
        /// </summary>
        public MenuLevel ShowMenu()
        {
            Level previous = Level;
            LoadMainMenu();
            Assert.True(RunUntil(() => Level != previous, 5));
            Run(1.5f);
            return (MenuLevel)Level;
        }

        /// <summary>
        /// Plays a level until it has succeeded: its startups are created, and sleeping bubbles
        /// are dropped into the basket one by one until the target is met.
        /// </summary>
        public Level Win(string filename)
        {
            Level level = Play(filename);
            level.CreateStartupBubbles(level.LevelData);
            level.State = LevelState.Playing;
            while (level.RescuedBubbles < level.LevelData.TargetBubblesToRescue)
            {
                Bubble bubble = level.FindNearestSleepingBubble(Vector2.Zero);
                // Side by side on the basket's bar, so that no bubble lands on another.
                bubble.Body.Position = level.LevelData.EndingLocation.End + new Vector2(level.RescuedBubbles % 2 == 0 ? -0.6f : 0.6f, 1);
                bubble.Body.LinearVelocity = Vector2.Zero;
                Assert.True(RunUntil(() => bubble.State == BubbleState.Escaped, 5));
            }
            Assert.True(RunUntil(() => level.State == LevelState.Succeeded, 10));
            return level;
        }

        /// <summary>
        /// A left press and release at a pixel, raised on the input as InputComponent raises them.
        /// </summary>
        public static void Click(Input input, int x, int y)
        {
            Drag(input, new Vector2(x, y), new Vector2(x, y));
        }

        /// <summary>
        /// Escape (the phone's Back) pressed on a level, and the frame that reads it.
        /// </summary>
        public void Escape(Level level)
        {
            level.Input.RaiseKey(true, new KeyboardEventArgs(Keys.Escape));
            Frame();
        }

        /// <summary>
        /// A left press at one pixel, a move to another and a release there.
        /// </summary>
        public static void Drag(Input input, Vector2 from, Vector2 to)
        {
            input.RaiseMouse(MouseEventKind.Down, new MouseEventArgs(MouseButtons.Left, (int)from.X, (int)from.Y, 0));
            input.RaiseMouse(MouseEventKind.Move, new MouseEventArgs(MouseButtons.Left, (int)to.X, (int)to.Y, 0));
            input.RaiseMouse(MouseEventKind.Up, new MouseEventArgs(MouseButtons.Left, (int)to.X, (int)to.Y, 0));
        }
    }
}
