/*
 * Plays levels in the one game shared through GameFixture: a test starts a level with Play, raises
 * input on it and steps frames until the expected state appears. The game and its static flags
 * outlive each test, so a test that turns Level.SoundEnabled or Guide.IsTrialMode off restores it
 * in a finally block. Private fields such as the intro texts and the pause and restart buttons are
 * read by reflection, so those names must stay in step with Level.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Nine;
using Xunit;

namespace Bubbles.Tests
{
    /// <summary>
    /// Playing levels: the intro, flicking, rescuing, success, failure and the trial gate.
    /// Level 1 holds three bubbles on a ledge and needs two in the basket.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        /// <summary>
        /// The shared game, not a fresh one for each test.
        /// </summary>
        private readonly TestGame game;

        public LevelTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        /// <summary>
        /// Starts level 1 and skips its intro with a press, as a player does.
        /// </summary>
        private Level PlayLevel1()
        {
            Level level = game.Play("Levels/Level1");
            // The level must open in its intro; the press at 400, 240 that follows is what leaves
            // it.
            Assert.Equal(LevelState.Intro, level.State);
            TestGame.Click(level.InputControl.Input, 400, 240);
            return level;
        }

        private static T Field<T>(Level level, string name)
        {
            // A misspelt or renamed field makes GetField return null, and the test then fails with
            // a NullReferenceException.
            return (T)typeof(Level).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level);
        }

        [Fact]
        public void APressDuringTheIntroCreatesTheStartupsStartsPlayAndFadesTheIntroOut()
        {
            Level level = game.Play("Levels/Level1");
            var title = Field<TextBlock>(level, "introTitle");
            var goal = Field<TextBlock>(level, "introGoal");
            // Waits until both intro texts are fully shown, so the fade-out checked below starts
            // from alpha 1.
            Assert.True(game.RunUntil(() => title.Alpha >= 1 && goal.Alpha >= 1, 3));
            TestGame.Click(level.InputControl.Input, 400, 240);

            Assert.Equal(LevelState.Playing, level.State);
            // The press creates one bubble per startup entry.
            Assert.Equal(level.LevelData.Startups.Length, level.WorldObjects.OfType<Bubble>().Count());
            game.Run(1);
            Assert.Equal(0, title.Alpha);
            Assert.Equal(0, goal.Alpha);
        }

        [Fact]
        public void EscapeAndThePauseButtonEachPauseAndResumeWithOnePress()
        {
            Level level = PlayLevel1();
            var pause = Field<Button>(level, "pauseButton");
            var restart = Field<Button>(level, "restartButton");
            game.Run(3);

            // Escape opens the pause menu and closes it again; the pause button stays.
            game.Escape(level);
            Assert.True(level.Paused && restart.Enabled);
            game.Escape(level);
            Assert.False(level.Paused || restart.Enabled);
            game.Run(1);
            // After resuming, the pause button is enabled and visible again.
            Assert.True(pause.Enabled && pause.Alpha > 0);

            // Paused by the button (top left, 40, 50) and resumed by Escape, the button pauses
            // again with one press and resumes with the next.
            PressPause(level);
            game.Escape(level);
            Assert.False(level.Paused);
            PressPause(level);
            Assert.True(level.Paused && restart.Enabled);
            PressPause(level);
            Assert.False(level.Paused || restart.Enabled);

            // Paused by Escape, one press of the button resumes.
            game.Escape(level);
            // One press resumes at once. The frame after it must not read the same press again and
            // pause a second time.
            TestGame.Click(level.Input, 40, 50);
            Assert.False(level.Paused);
            game.Frame();
            Assert.False(level.Paused || restart.Enabled);
        }

        private void PressPause(Level level)
        {
            // The frame lets the level read the press before the next check.
            TestGame.Click(level.Input, 40, 50);
            game.Frame();
        }

        [Fact]
        public void TheWheelZoomsTheWideLevelOutAndBackIn()
        {
            Level level = game.Play("Levels/Level6");
            TestGame.Click(level.InputControl.Input, 400, 240);

            // A wheel delta of -600 zooms out and +600 back in; each step gets two seconds of
            // frames to settle.
            level.InputControl.Input.RaiseMouse(MouseEventKind.Wheel, new MouseEventArgs(MouseButtons.None, 400, 240, -600));
            game.Run(2);
            Assert.True(level.Camera.Zoom < level.Camera.MaxZoom / 2);

            level.InputControl.Input.RaiseMouse(MouseEventKind.Wheel, new MouseEventArgs(MouseButtons.None, 400, 240, 600));
            game.Run(2);
            Assert.True(level.Camera.Zoom > level.Camera.MaxZoom - 0.1f);
        }

        [Fact]
        public void AFlickedBubbleFliesLandsSleepsAndBecomesReady()
        {
            Level level = PlayLevel1();
            Bubble bubble = level.WorldObjects.OfType<Bubble>().First();
            Assert.True(game.RunUntil(() => bubble.CanJump, 5));

            // Drag from the bubble straight up: the flick goes that way.
            Vector2 start = bubble.Position;
            // Input is given in screen pixels, so the bubble's world position is converted. A move
            // of 120 pixels towards the top of the screen flicks it upward.
            Vector2 at = level.WorldToScreen(start);
            TestGame.Drag(level.InputControl.Input, at, at + new Vector2(0, -120));

            Assert.Equal(BubbleState.Fly, bubble.State);
            Assert.Equal(1, level.TotalJumps);
            // World Y decreases upward, so the bubble has risen more than one unit.
            Assert.True(game.RunUntil(() => bubble.Position.Y < start.Y - 1, 1));
            Assert.True(game.RunUntil(() => bubble.State == BubbleState.Sleep, 8));
            // A bubble that has just fallen asleep can't jump yet, but it can within two more
            // seconds.
            Assert.False(bubble.CanJump);
            Assert.True(game.RunUntil(() => bubble.CanJump, 2));
        }

        [Fact]
        public void RescuingTheTargetSucceedsShowsTheSummarySavesAndUnlocksTheNextLevel()
        {
            Level level = game.Win("Levels/Level1");
            Assert.Equal(2, level.RescuedBubbles);

            // The summary counts up to its values.
            game.Run(8);
            // Eight seconds let the summary count up to its values; with two bubbles rescued in
            // level 1 the Bubbles value ends at 1000.
            Assert.Equal(1000, level.Summary.Bubbles);
            Assert.Equal(level.Summary.Bubbles + level.Summary.Coins + level.Summary.Skill + level.Summary.Time, level.Summary.TotalScore);
            Assert.True(game.GetLevelHighScore(0) >= level.Summary.TotalScore);
            // Level 1 counts as index 0 (see the restart check below), so index 1 is the level
            // after it.
            Assert.False(game.IsLevelLocked(1));

            // With sound off the level loads no score sound, and its summary counts up all the same.
            Level.SoundEnabled = false;
            try
            {
                level = game.Win("Levels/Level1");
                game.Run(8);
                Assert.Equal(1000, level.Summary.Bubbles);
            }
            finally
            {
                Level.SoundEnabled = true;
            }
        }

        [Fact]
        public void ALevelWhoseTargetCanNoLongerBeReachedFailsAndRestarts()
        {
            Level level = PlayLevel1();
            // ToList takes a copy, so destroying bubbles doesn't change the sequence being looped
            // over.
            foreach (Bubble bubble in level.WorldObjects.OfType<Bubble>().ToList())
            {
                level.DestroyBubble(bubble);
            }

            Assert.True(game.RunUntil(() => level.State == LevelState.Failed, 1));
            // The level fails within a second once no bubble is left. A new level object then
            // appears within eight seconds, and its index 0 shows it is level 1 again.
            Assert.True(game.RunUntil(() => game.Level != level && game.Level != null, 8));
            Assert.Equal(0, game.Level.LevelData.Index);
        }

        [Fact]
        public void InTrialModeTheEighthLevelShowsThePurchaseInsteadOfPlaying()
        {
            Level level = game.Play("Levels/Level8");
            // The object count stays the same over four seconds, so no startup bubbles are
            // created.
            int bubbles = level.WorldObjects.Count;
            game.Run(4);
            Assert.NotEqual(LevelState.Playing, level.State);
            Assert.Equal(bubbles, level.WorldObjects.Count);
            Assert.False(level.InputControl.Input.Enabled);

            // Buy and Menu sit at 310 and 490, y 390.
            int requests = Guide.MarketplaceRequests;
            TestGame.Click(level.Input, 310, 390);
            Assert.Equal(requests + 1, Guide.MarketplaceRequests);

            Guide.IsTrialMode = false;
            try
            {
                level = game.Play("Levels/Level8");
                // With the trial off, the same level reaches Playing. The trial flag goes back on
                // in finally for the tests after it.
                Assert.True(game.RunUntil(() => level.State == LevelState.Playing, 10));
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }
    }
}
