using System;
using System.Reflection;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Bubbles.Tests
{
    /// <summary>
    /// The main menu: the credits and the level picker. Main menu buttons sit at y 390, 180
    /// apart around x 400 (Credits at 310 and Play at 670 in trial mode); the credits' Back at
    /// 750, 50.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        private readonly TestGame game;

        public MenuTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void BackLeavesTheCreditsForTheMainMenuAndThenExits()
        {
            MenuLevel menu = game.ShowMenu();
            var back = (Button)typeof(MenuLevel).GetField("backButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            FieldInfo shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);

            // Escape from the credits takes their Back button away with them.
            TestGame.Click(menu.Input, 310, 390);
            game.Run(1);
            Assert.True(back.Enabled);
            game.Escape(menu);
            game.Run(1.5f);
            Assert.False(back.Enabled);
            Assert.Equal(0, back.Alpha);

            // The credits' Back closes the credits, so the next Escape leaves the game.
            TestGame.Click(menu.Input, 310, 390);
            game.Run(1);
            TestGame.Click(menu.Input, 750, 50);
            game.Run(1.5f);
            Assert.False(menu.InputControl.Input.Enabled);
            try
            {
                game.Escape(menu);
                Assert.True((bool)shouldExit.GetValue(game));
            }
            finally
            {
                shouldExit.SetValue(game, false);
            }
        }

        [Fact]
        public void TheSoundButtonTurnsSoundOffAndOnAgainAndKeepsItsSize()
        {
            MenuLevel menu = game.ShowMenu();
            var sound = (Button)typeof(MenuLevel).GetField("soundButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            Vector2 scale = sound.Scale;

            // Sound sits at 490, 390. The second tap comes while the first one's pulse runs.
            TestGame.Click(menu.Input, 490, 390);
            game.Frame();
            Assert.False(Level.SoundEnabled || game.SavedData.SoundEnabled);
            TestGame.Click(menu.Input, 490, 390);
            game.Run(1);
            Assert.True(Level.SoundEnabled && game.SavedData.SoundEnabled);
            Assert.Equal(scale, sound.Scale);
        }

        [Fact]
        public void DraggingThePickerLeftShowsTheNextLevelAndRightThePreviousOne()
        {
            MenuLevel menu = game.ShowMenu();
            TestGame.Click(menu.Input, 670, 390);
            game.Run(1.5f);
            int first = menu.CurrentLevelIndex;

            var screen = new TouchScreen(game);
            Drag(screen, 500, -200);
            Assert.Equal((first + 1) % game.LevelMetadata.Length, menu.CurrentLevelIndex);
            Drag(screen, 300, 200);
            Assert.Equal(first, menu.CurrentLevelIndex);
        }

        /// <summary>
        /// A press at (x, 240), a move by dx in ten steps over a third of a second, the pointer
        /// then held still for half a second, and the release, handed on a frame at a time by the
        /// touch screen.
        /// </summary>
        private void Drag(TouchScreen screen, int x, int dx)
        {
            for (int i = 0; i <= 50; i++)
            {
                Touch(screen, x + dx * Math.Min(i / 2, 10) / 10, ButtonState.Pressed);
            }
            Touch(screen, x + dx, ButtonState.Released);
            game.Run(1);
        }

        private void Touch(TouchScreen screen, int x, ButtonState left)
        {
            screen.Touch(new MouseState(x, 240, 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            game.Frame();
        }
    }
}
