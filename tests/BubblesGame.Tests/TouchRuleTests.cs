/*
 * Each case places pieces and bubbles in the air over level 1's lower ground and runs the physics
 * for a second or two, then checks what the contact did. xUnit builds this class anew for each
 * test, so each case gets a newly played level and doesn't see the others' pieces.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Bubbles.Tests
{
    /// <summary>
    /// What a bubble does to what it touches. Each case drops a bubble onto pieces made in the
    /// free air over level 1's lower ground (x 12 to 19, ground at y 11).
    /// </summary>
    [Collection("Game")]
    public class TouchRuleTests
    {
        private readonly TestGame game;
        private readonly Level level;

        public TouchRuleTests(GameFixture fixture)
        {
            game = fixture.Game;
            // Play waits until a new level object is shown, so this level belongs to this test
            // alone.
            level = game.Play("Levels/Level1");
        }

        [Fact]
        public void ACoinIsCollected()
        {
            Coin coin = level.CreateCoin(new Vector2(15, 9));
            // Y grows downward, so the bubble starts one unit above the coin and falls onto it.
            level.CreateBubble(new Vector2(15, 8));
            game.Run(1);

            Assert.Equal(1, level.Coins);
            Assert.DoesNotContain(coin.Body, level.World.BodyList);
        }

        [Fact]
        public void AHeartMakesTheBubbleHeavierAndBigger()
        {
            Coin heart = level.CreateHeart(new Vector2(15, 9.5f));
            Bubble bubble = level.CreateBubble(new Vector2(15, 8));
            game.Run(1);

            Assert.Equal(2, bubble.Weight);
            Assert.True(bubble.Radius > bubble.BaseRadius);
            // A heart is taken away without adding to the coin count.
            Assert.Equal(0, level.Coins);
            Assert.DoesNotContain(heart.Body, level.World.BodyList);
        }

        [Fact]
        public void AHardHitBreaksWornWoodButASoftOneDoesNot()
        {
            // The description is reused: changing its Position below and calling CreateRectangle
            // again builds a second plank from it.
            var plank = new LevelRectangle
            {
                Color = Color.White,
                IsStatic = true,
                CollisonEnabled = true,
                Hardness = 1,
                Texture = "Palette/1",
                Width = 2,
                Height = 0.5f,
                Position = new Vector2(17, 10),
            };
            DrawableRectangle soft = level.CreateRectangle(plank);
            // Starting 0.8 above the plank's position, the bubble lands too softly to break it.
            level.CreateBubble(new Vector2(17, 9.2f));
            game.Run(1);
            Assert.Contains(soft.Body, level.World.BodyList);

            plank.Position = new Vector2(13, 10);
            DrawableRectangle hard = level.CreateRectangle(plank);
            // From y 5 the bubble falls five units and strikes hard enough to remove the plank's
            // body.
            level.CreateBubble(new Vector2(13, 5));
            game.Run(2);
            Assert.DoesNotContain(hard.Body, level.World.BodyList);
        }

        /// <summary>
        /// Dropped into the level's basket, a black bubble is not rescued.
        /// </summary>
        [Fact]
        public void ABlackBubbleInTheBasketDoesNotCount()
        {
            Bubble black = level.CreateBubble(level.LevelData.EndingLocation.End + new Vector2(0, 1));
            black.CreateBubble(1, 1);
            Assert.True(game.RunUntil(() => black.State == BubbleState.Escaped, 5));
            // The bubble escapes through the basket, but the rescued count stays 0.
            Assert.Equal(0, level.RescuedBubbles);
        }

        [Fact]
        public void ARopeEndTiesABubbleThatAnotherBubbleKnocksFree()
        {
            Rope rope = level.CreateRope(new Vector2(15, 2), new Vector2(15, 4));
            // A weight limit of 1 lets a fresh bubble be tied; the rope hangs from y 2 to 4.
            rope.MaxBubbleWeight = 1;
            Bubble tied = level.CreateBubble(new Vector2(15, 3.2f));
            Assert.True(game.RunUntil(() => tied.State == BubbleState.Bundled, 1));
            Assert.Same(tied.Body, rope.AttachedBody);
            game.Run(1);
            // A second later the tied bubble hangs below the rope's lower end, at y greater than
            // 4.
            Assert.True(tied.Position.Y > 4);

            // A second bubble, dropped from 1.5 above the tied one, falls onto it and must free it
            // within two seconds.
            level.CreateBubble(tied.Position - new Vector2(0, 1.5f));
            Assert.True(game.RunUntil(() => tied.State != BubbleState.Bundled, 2));
        }
    }
}
