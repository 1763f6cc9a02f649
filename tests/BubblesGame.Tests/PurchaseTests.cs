/*
 * Drives the shared game through the main menu, the level picker and a level's summary, then
 * checks what the purchase side reports: whether a level stays locked, which intent was started
 * and how many marketplace requests were made. PickLevel is the common path: it shows the menu,
 * opens the picker and clicks Next until the wanted index shows. Static switches such as
 * AnswerPaid and Guide.IsTrialMode are seen by every test in the collection, so each test that
 * changes one sets it back in a finally block.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Bubbles.Tests
{
    /// <summary>
    /// The purchase bridge and the store, reached from the game's menus. Main menu buttons sit at
    /// y 390, 180 apart around x 400; the picker's Back and Next at 100 and 700, y 240.
    /// </summary>
    [Collection("Game")]
    public class PurchaseTests
    {
        private readonly GameFixture fixture;
        private readonly TestGame game;

        public PurchaseTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
        }

        /// <summary>
        /// Opens the picker with Play (the last main menu button, at 670 in trial mode) and turns
        /// it to the level with Next.
        /// </summary>
        private MenuLevel PickLevel(int index)
        {
            MenuLevel menu = game.ShowMenu();
            TestGame.Click(menu.Input, 670, 390);
            game.Run(1.5f);
            // The index must be one the picker can reach, 0 to LevelMetadata.Length - 1, or this
            // loop never ends.
            while (menu.CurrentLevelIndex != index)
            {
                int current = menu.CurrentLevelIndex;
                TestGame.Click(menu.Input, 700, 240);
                game.Run(0.5f);
                // Each Next moves exactly one level and wraps: with 10 levels, Next from index 9
                // must show 0.
                Assert.Equal((current + 1) % game.LevelMetadata.Length, menu.CurrentLevelIndex);
            }
            return menu;
        }

        [Fact]
        public void TappingALockedLevelAnswersUnpaidAndKeepsThePickerOpen()
        {
            MenuLevel menu = PickLevel(5);
            Assert.True(game.IsLevelLocked(5));

            menu.Tap(new Vector2(400, 240));
            game.Run(2);

            // The unpaid answer leaves level 5 locked and the menu still current.
            Assert.True(game.IsLevelLocked(5));
            Assert.Same(menu, game.Level);
            // The picker still responds after the refusal: Next moves from 5 to 6.
            TestGame.Click(menu.Input, 700, 240);
            game.Run(0.5f);
            Assert.Equal(6, menu.CurrentLevelIndex);
        }

        [Fact]
        public void APaidAnswerUnlocksAndStartsTheLevel()
        {
            MenuLevel menu = PickLevel(6);
            // The paid answer is on only for the Tap call, so the unlock checked just below
            // happens during that call.
            MonoGame.GoogleIAPMgr.AnswerPaid = true;
            try
            {
                menu.Tap(new Vector2(400, 240));
            }
            finally
            {
                MonoGame.GoogleIAPMgr.AnswerPaid = false;
            }

            Assert.False(game.IsLevelLocked(6));
            Assert.True(game.RunUntil(() => game.Level != null && !(game.Level is MenuLevel) && game.Level.LevelData.Index == 6, 15));
        }

        [Fact]
        public void TheSummaryMailButtonSendsTheLevelAndScore()
        {
            Level level = game.Win("Levels/Level1");
            game.Run(8);

            // The summary's rate, mail and facebook buttons sit at 50, 130 and 210, y 440.
            TestGame.Click(level.Input, 130, 440);

            var intent = DalraNix.GoogleIAPMgr.activity.LastStartedIntent;
            Assert.Equal(Android.Content.Intent.ActionSend, intent.Action);
            Assert.Contains("Level 1 Score: " + level.Summary.TotalScore, (string)intent.Extras[Android.Content.Intent.ExtraText]);
            Assert.True(level.Summary.TotalScore > 0);
        }

        [Fact]
        public void TheTrialAnswerDecidesWhetherBuyIsShown()
        {
            // The count is compared with its value before the test, since other tests also raise
            // it.
            int requests = Guide.MarketplaceRequests;
            TestGame.Click(game.ShowMenu().Input, 130, 390);
            Assert.Equal(requests + 1, Guide.MarketplaceRequests);

            Guide.IsTrialMode = false;
            try
            {
                // With trial mode off, a click at the same spot must not ask the marketplace
                // again.
                TestGame.Click(game.ShowMenu().Input, 130, 390);
                Assert.Equal(requests + 1, Guide.MarketplaceRequests);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }
    }
}
