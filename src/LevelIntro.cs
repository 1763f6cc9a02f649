#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Nine;
using Nine.Animations;
#endregion

namespace Bubbles
{
    /// <summary>
    /// The part of Level that opens it: the transition, the intro, the startup bubbles and the
    /// trial gate.
    /// </summary>
    public partial class Level
    {
        /// <summary>
        /// Seconds between two startup bubbles when LevelData.DelayStartup is set.
        /// </summary>
        public const float StartupDelay = 1;

        /// <summary>
        /// Seconds the intro waits when the level has no camera track.
        /// </summary>
        public const float IntroDuration = 2.5f;

        /// <summary>
        /// Seconds the intro's title and goal take to fade in or out.
        /// </summary>
        public const float IntroFade = 0.5f;

        private void CreateIntro(LevelData levelData)
        {
            // Transition starts at 1, covering the screen, and TransiteIn reveals the level.
            fullscreenTransition = new FullscreenTransition(this);
            TransiteIn();

            if (ShouldPurchaseTheGame())
            {
                CreatePurchase();
                return;
            }

            if (!IntroAnimationEnabled)
            {
                StartPlaying();
                return;
            }

            State = LevelState.Intro;

            Animation cameraAnimation = levelData.CameraTrack.Length > 1 ? (Animation)new CameraAnimation(this, levelData.CameraTrack) : new DelayAnimation(IntroDuration);

            // The title and goal fade in while the camera follows the track, then fade out.
            introAnimation = new SequentialAnimation(
                new LayeredAnimation(
                    new SequentialAnimation(new DelayAnimation(IntroFade), FadeIntroText(1)),
                    cameraAnimation),
                FadeIntroText(0));

            // Play starts by itself when the intro ends, as it does on a first press.
            introAnimation.Completed += (o, e) =>
            {
                if (State == LevelState.Intro)
                {
                    StartPlaying();
                }
            };
            introAnimation.Play();
        }

        private Animation FadeIntroText(float alpha)
        {
            return new LayeredAnimation(
                new TweenAnimation<float>
                {
                    To = alpha,
                    Curve = Curves.Exponential,
                    Duration = TimeSpan.FromSeconds(IntroFade),
                    Target = introTitle,
                    TargetProperty = "Alpha",
                },
                new TweenAnimation<float>
                {
                    To = alpha,
                    Curve = Curves.Exponential,
                    Duration = TimeSpan.FromSeconds(IntroFade),
                    Target = introGoal,
                    TargetProperty = "Alpha",
                });
        }

        private void StartPlaying()
        {
            CreateStartupBubbles(LevelData);
            State = LevelState.Playing;
        }

        /// <summary>
        /// Creates every startup bubble: all at once, or one after another when
        /// LevelData.DelayStartup is set.
        /// </summary>
        public void CreateStartupBubbles(LevelData levelData)
        {
            // Update runs introAnimation only during the intro, so the title and goal fade out
            // here too, with the startups: a press that skips the intro leaves them up otherwise.
            startupAnimation = FadeIntroText(0);
            startupAnimation.Play();
            if (!levelData.DelayStartup)
            {
                for (int i = 0; i < levelData.Startups.Length; i++)
                {
                    CreateStartupBubbles(levelData, i);
                }
                StartupBubblesCreated = true;
                return;
            }

            var startups = new SequentialAnimation();
            for (int i = 0; i < levelData.Startups.Length; i++)
            {
                int index = i;
                var delay = new DelayAnimation(i == 0 ? 0 : StartupDelay);
                delay.Completed += (o, e) => CreateStartupBubbles(levelData, index);
                startups.Animations.Add(delay);
            }
            startups.Completed += (o, e) => StartupBubblesCreated = true;

            startupAnimation = new LayeredAnimation(startupAnimation, startups);
            startupAnimation.Play();
        }

        /// <summary>
        /// In trial mode the level shows the purchase overlay with Buy and Menu instead of
        /// starting; Update lifts it once the game is bought.
        /// </summary>
        private void CreatePurchase()
        {
            InputControl.Input.Enabled = false;

            purchase = new Sprite(SharedContent.LoadTexture("UI/Dialog"))
            {
                Position = new Vector2(Settings.DesignScreenWidth == 800 ? 400 : 440, 240),
            };

            menu.Add(buyButton = CreateButton("UI/Buy", "UI/ButtonBuy"));
            buyButton.Click += (o, e) =>
            {
                menu.Click(buyButton);
                Purchase();
            };

            // Menu is second, so HideButtons(0, 1) in Update keeps it once the game is bought.
            menu.ShowButtons(0, 180, 400, 390, buyButton, menuButton);
        }
    }
}
