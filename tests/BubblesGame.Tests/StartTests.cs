/*
 * Checks the start sequence the fixture recorded: the splash first, then the main menu. A splash
 * whose logo assets can't be found must still raise LoadContent and Complete within three seconds
 * and leave the screen manager.
 */
using Xunit;

namespace Bubbles.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture fixture;

        public StartTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ShowsTheSplashThenTheMainMenu()
        {
            Assert.IsType<SplashScreen>(fixture.FirstScreen);
            Assert.IsType<MenuLevel>(fixture.FirstLevel);
        }

        [Fact]
        public void ASplashWithNoLogoStillLoadsTheGameAndCompletes()
        {
            TestGame game = fixture.Game;
            // The format names asset paths that no built content provides.
            var splash = new SplashScreen(game.Content, game.SpriteBatch, "Splash/Missing_{0}");
            bool loaded = false, complete = false;
            splash.LoadContent += () => loaded = true;
            splash.Complete += () => complete = true;
            game.ScreenManager.AddScreen(splash);

            Assert.True(game.RunUntil(() => complete, 3));
            Assert.True(loaded);
            Assert.DoesNotContain(splash, game.ScreenManager.GetScreens());
        }
    }
}
