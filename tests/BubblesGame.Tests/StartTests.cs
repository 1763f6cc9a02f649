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
    }
}
