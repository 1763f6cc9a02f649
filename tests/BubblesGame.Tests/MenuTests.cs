using System.Reflection;
using Microsoft.Xna.Framework;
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
    }
}
