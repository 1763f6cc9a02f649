/*
 * Runs the game's title and level-select screen as a Level whose own success condition fires when
 * the player starts a level. Initialize builds sprites, text blocks and a Menu of buttons, and
 * wires their Click handlers. Those handlers, Tap, KeyDown and the gesture loop in Update move the
 * screen between three views: the main menu, the level carousel and the credits. Visual changes
 * are queued on the shared AnimationPlayer, which Draw advances each frame before drawing. The
 * carousel position lives in FlipAmount, where each level has a 400-unit slot; UpdateLevelStats
 * tweens it and Draw turns it into thumbnail X positions inside a scissor rectangle.
 */
using System;
using System.Linq;
using DalraNix;
using Nine;
using Nine.Animations;
using Nine.Audio;
using Nine.Camera2D;
using Nine.Graphics;
using Nine.Graphics.ObjectModel;
using Nine.Graphics.Primitives;
using Nine.Physics;

using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Common.ConvexHull;
using FarseerPhysics.Common.PolygonManipulation;
using FarseerPhysics.Controllers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Bubbles {
    /// <summary>
    /// The carousel's state is CurrentLevelIndex plus FlipAmount. When FlipAmount is at rest it
    /// equals 400 * CurrentLevelIndex; during a flip it is tweened toward that value.
    /// </summary>
    public class MenuLevel : Level {

        /// <summary>
        /// Kept public and named exactly "FlipAmount" because UpdateLevelStats tweens it by
        /// property name, so a rename silently stops the carousel animation. Values near a multiple
        /// of 400 mean no flip is running, which the Select methods check.
        /// </summary>
        public float FlipAmount;
        /// <summary>
        /// Index into MainGame.LevelMetadata for the level shown in the carousel; Tap,
        /// setLevelCompleted and the stats text all read it.
        /// </summary>
        public int CurrentLevelIndex;

        Sprite logo;
        Sprite dialog;
        Sprite selectLevel;
        /// <summary>
        /// Shows the selected level. swapLevelThumbnail shows the level being left, and Draw slides
        /// the two across the 400-wide window together.
        /// </summary>
        Sprite currentLevelThumbnail;
        Sprite swapLevelThumbnail;
        TextBlock levelTitle;
        TextBlock levelHighscore;
        Rating levelRating;

        Menu menu = new Menu();

        AnimationPlayer animations = new AnimationPlayer();

        Button twitterButton;
        Button buyButton;
        Button aboutButton;
        Button soundButton;
        Button playButton;
        Button nextButton;
        Button prevButton;
        Button backButton;

        /// <summary>
        /// Drawn over each thumbnail, at the same position and size, after the thumbnail itself.
        /// </summary>
        Texture2D levelBackdrop;
        /// <summary>
        /// Scissor testing on with no culling; Draw uses it so sliding thumbnails are clipped to
        /// the 400x250 carousel window.
        /// </summary>
        RasterizerState scisserRasterizerState;

        /// <summary>
        /// Base time unit in seconds: logo and pulse steps use half of it (0.25 s) and the dialog
        /// fades use all of it.
        /// </summary>
        float duration = 0.5f;
        ICurve flipCurve = Curves.Smooth;
        /// <summary>
        /// Chooses which side each thumbnail is placed on in Draw: true slides the new level in
        /// from the right, false from the left.
        /// </summary>
        Boolean flipForward = true;

        /// <summary>
        /// Returned by SuccessConditionSatisfied; once true, Update sends the camera away and the
        /// base Level treats the menu as finished.
        /// </summary>
        bool levelCompleted = false;

        Texture2D lockedTexture;

        SoundEffect startSound;

        bool pressStart = false;
        TextBlock pressStartText = null;

        Texture2D purchaseHint;
        
        public MenuLevel() {
            IntroAnimationEnabled = true;
            ShowGameUI = false;
        }

        public override void Initialize(Microsoft.Xna.Framework.Game game, LevelData levelData) {
            // The base Level must set up World, SharedContent and the fonts first, since
            // everything below reads them.
            base.Initialize(game, levelData);

            startSound = SharedContent.Load<SoundEffect>("Audios/Start");

            // Only free drags (carousel swipes) and taps are queued; Update reads both kinds.
            TouchPanel.EnabledGestures = GestureType.FreeDrag | GestureType.Tap;

            // The menu starts with player input and character control off; only the credits view
            // turns Input back on, and Update and Draw use that flag to tell that the credits view
            // is open.
            InputControl.Input.Enabled = false;
            InputControl.ControlEnabled = false;

            // Reduce restitution so character won't bounce around
            foreach (Body body in World.BodyList) {
                foreach (Fixture fixture in body.FixtureList) {
                    var userData = fixture.UserData as DrawablePolygon;
                    if (userData != null) {
                        // Applies only to fixtures whose UserData is a DrawablePolygon; other
                        // fixtures keep their restitution.
                        fixture.Restitution = 0.5f;
                    }
                }
            }

            // Restores the carousel to the last level saved by Tap or setLevelCompleted, and puts
            // FlipAmount exactly on that slot so no flip plays at start, e.g. index 3 gives 1200.
            CurrentLevelIndex = MainGame.GetLevelIndex(MainGame.SavedData.LastLevel);
            FlipAmount = 400 * CurrentLevelIndex;

            scisserRasterizerState = new RasterizerState();
            scisserRasterizerState.CullMode = CullMode.None;
            scisserRasterizerState.ScissorTestEnable = true;

            lockedTexture = SharedContent.LoadTexture("UI/Locked");
            // Loads every thumbnail now, so later LoadTexture calls in the Select methods hit
            // content that has already been loaded rather than loading on the first swipe.
            foreach (var metadata in MainGame.LevelMetadata) {
                SharedContent.LoadTexture(metadata.Thumbnail);
            }

            levelBackdrop = SharedContent.LoadTexture("UI/LevelBackdrop");

            logo = new Sprite(SharedContent.Load<Texture2D>("UI/logo.png")) {
                Alpha = 0f,
                Position = new Vector2(400, 180),
                Scale = Vector2.One * 1.25f,
            };

            dialog = new Sprite(SharedContent.LoadTexture("UI/Dialog")) {
                Alpha = 0f,
                Position = new Vector2(400, 240),
            };
            selectLevel = new Sprite(SharedContent.LoadTexture("UI/SelectLevel")) {
                Alpha = 0f,
                Position = new Vector2(400, 50),
            };
            // Both thumbnails start with the same texture and zero alpha; ShowLevelSelection fades
            // them in and the Select methods swap their textures.
            currentLevelThumbnail = new Sprite(SharedContent.LoadTexture(MainGame.LevelMetadata[CurrentLevelIndex].Thumbnail)) {
                Alpha = 0f,
                Position = new Vector2(200, 230),
                Size = new Vector2(400, 250),
            };
            swapLevelThumbnail = new Sprite(SharedContent.LoadTexture(MainGame.LevelMetadata[CurrentLevelIndex].Thumbnail)) {
                Alpha = 0,
                Position = new Vector2(800, 230),
                Size = new Vector2(400, 250),
            };
            // Title, high score and rating start invisible and are refreshed by UpdateLevelStats
            // on each flip.
            levelTitle = new TextBlock() {
                Text = "Level " + (CurrentLevelIndex + 1),
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = 400,
                Y = 390,
                Alpha = 0,
            };
            levelHighscore = new TextBlock() {
                Text = MainGame.GetLevelHighScore(CurrentLevelIndex).ToString(),
                BaseScale = 0.8f,
                Font = FontSmall,
                Color = Color.White,
                X = 200,
                Y = 390,
                Alpha = 0,
                AutoScale = true,
            };
            levelRating = new Rating() {
                Stars = MainGame.GetLevelRating(CurrentLevelIndex),
                Texture = SharedContent.LoadTexture("Textures/Star"),
                X = 600,
                Y = 390,
                Alpha = 0,
            };

            // Plays the coin sound on each focus change that lands on a button, not when focus is
            // cleared to null.
            menu.FocusChanged += delegate(object o, EventArgs e) {
                if (menu.FocusedButton != null) {
                    PlayCoinSound();
                }
            };
            // All buttons are created off screen at (-1000, -1000); menu.ShowButtons later gives
            // them their real positions. Adding order fixes their menu indexes.
            menu.Add(buyButton = CreateButton("UI/Buy", "UI/ButtonBuy", -1000, -1000));
            menu.Add(aboutButton = CreateButton("UI/Credit", "UI/Button", -1000, -1000));
            menu.Add(soundButton = CreateButton(SoundEnabled ? "UI/Sound" : "UI/Mute", "UI/Button", -1000, -1000));
            menu.Add(playButton = CreateButton("UI/Play", "UI/ButtonPlay", -1000, -1000));
            menu.Add(nextButton = CreateButton("UI/Play", "UI/Button", -1000, -1000));
            menu.Add(prevButton = CreateButton("UI/Back", "UI/Button", -1000, -1000));
            menu.Add(backButton = CreateButton("UI/Back", "UI/Button", -1000, -1000));

            // Play leaves the main menu for the carousel: hide the main buttons and logo, fade the
            // selection in 0.2 s later, then drop queued gestures.
            playButton.Click += delegate(object o, EventArgs e) {
                menu.Click(playButton);
                menu.HideButtons(0.1f, playButton.Index);
                HideLogo();
                ShowLevelSelection(0.2f);
                // Clears gestures already queued, so Update's gesture loop does not pass them to
                // Tap or the Select methods once the carousel is showing.
                flushGesture();
            };

            nextButton.Click += delegate(object o, EventArgs e) {
                menu.Click(nextButton);
                SelectNextLevel();
            };
            prevButton.Click += delegate(object o, EventArgs e) {
                menu.Click(prevButton);
                SelectPreviousLevel();
            };

            // Opens the credits: Input.Enabled set to true is what makes Draw print the credits
            // and makes the back key close them.
            aboutButton.Click += delegate(object o, EventArgs e) {
                menu.Click(aboutButton);
                HideLogo();
                InputControl.Input.Enabled = true;
                menu.HideButtons(0f, 0);
                FlyTo(Vector2.Zero);
                menu.ShowButton(0f, 0, 750, 50, 0.5f, backButton);
            };

            buyButton.Click += delegate(object o, EventArgs e) {
                menu.Click(buyButton);
                Level.Purchase();
            };

            // Leaves the credits view for the main menu.
            backButton.Click += delegate(object o, EventArgs e) {
                FlyTo(new Vector2(30, 10000));
                menu.HideButton(0);
                ShowMainMenuButtons();
                // Closes the credits view, as the Escape path out of it does.
                InputControl.Input.Enabled = false;
            };

            soundButton.Click += delegate(object o, EventArgs e) {
                menu.Click(soundButton);

                // When sound is switched on with no background music yet, the sounds are created
                // from this level's data before playback is attempted.
                SoundEnabled = !SoundEnabled;

                if (SoundEnabled && BackgroundMusic == null)
                    CreateSounds(LevelData);

                if (bgMusic != null)
                    PlayBgMusic();

                soundButton.Foreground.Texture = SoundEnabled ? SharedContent.LoadTexture("UI/Sound") : SharedContent.LoadTexture("UI/Mute");

                // The new sound setting is written out at once through MainGame.Save.
                MainGame.Save();
            };

            // pressStart is false as initialised, so the main buttons are shown at once.
            if (!pressStart) {
                ShowMainMenuButtons();
            }

            // Same target the Back button uses when leaving the credits.
            FlyTo(new Vector2(30, 10000));
        }

        /// <summary>
        /// Reads and discards every queued gesture.
        /// </summary>
        private void flushGesture() {
            while (TouchPanel.IsGestureAvailable) {
                TouchPanel.ReadGesture();
            }
        }

        /// <summary>
        /// Scales the logo from its current size up to 1.5 and back to 1.25 over 0.5 s, while
        /// fading alpha to 1 in the first 0.25 s; all of it waits for delay seconds.
        /// </summary>
        void ShowLogo(float delay) {
            var channel = animations[logo];

            channel.Play(new LayeredAnimation(
                new SequentialAnimation(
                    new TweenAnimation<Vector2> {
                        Target = logo,
                        TargetProperty = "Scale",
                        Curve = Curves.Sin,
                        To = Vector2.One * 1.5f,
                        Duration = TimeSpan.FromSeconds(duration * 0.5f),
                    },
                    new TweenAnimation<Vector2> {
                        Target = logo,
                        TargetProperty = "Scale",
                        Curve = Curves.Sin,
                        To = Vector2.One * 1.25f,
                        Duration = TimeSpan.FromSeconds(duration * 0.5f),
                    }),
                new TweenAnimation<float> {
                    Target = logo,
                    TargetProperty = "Alpha",
                    Curve = Curves.Sin,
                    To = 1,
                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                }),
                TimeSpan.FromSeconds(delay));
        }

        /// <summary>
        /// Plays on the same logo channel as ShowLogo and fades alpha to 0 in 0.25 s; the logo
        /// keeps its scale.
        /// </summary>
        void HideLogo() {
            var channel = animations[logo];

            channel.Play(new TweenAnimation<float> {
                Target = logo,
                TargetProperty = "Alpha",
                Curve = Curves.Sin,
                To = 0,
                Duration = TimeSpan.FromSeconds(duration * 0.5f),
            });
        }

        void ShowMainMenuButtons() {
            ShowMainMenuButtons(0);
        }

        /// <summary>
        /// Both calls always queue the logo with a 0.4 s delay, whatever delay the buttons use.
        /// </summary>
        void ShowMainMenuButtons(float delay) {
            ShowLogo(0.4f);

            // Focus is set before showing the buttons, so the keyboard or gamepad starts on Play.
            menu.FocusedButton = playButton;

            // In trial mode the Buy button is shown as well, so four buttons are shown instead of
            // three.
            if(IsTrialMode) {
                menu.ShowButtons(delay, 180, 400, 390, buyButton, aboutButton, soundButton, playButton);
            } else {
                menu.ShowButtons(delay, 180, 400, 390, aboutButton, soundButton, playButton);
            }
        }

        /// <summary>
        /// Unlocks the carousel's current level, then starts it the same way Tap does for an
        /// unlocked level.
        /// </summary>
        public void setLevelCompleted() {
            MainGame.UnlockLevel(CurrentLevelIndex);
            if (startSound != null && SoundEnabled) {
                startSound.Play();
            }
            HideLevelSelection(0f);
            levelCompleted = true;
            // Stored as the level's file name; Initialize turns it back into an index with
            // GetLevelIndex.
            MainGame.SavedData.LastLevel = MainGame.LevelMetadata[CurrentLevelIndex].Filename;
        }

        /// <summary>
        /// e is in screen pixels. Dividing by RenderScale maps it into the 800x480 layout, and
        /// subtracting (400, 240) measures from the carousel centre. A tap is accepted within 200
        /// units of that centre, so a tap at layout (500, 240) gives length 100 and counts, while
        /// (650, 240) gives 250 and does nothing.
        /// </summary>
        public override void Tap(Vector2 e) {
            if (nextButton.Enabled) {
                Vector2 touchPoint = new Vector2(e.X / RenderScale.X - 400, e.Y / RenderScale.Y - 240);
                // An unlocked level is started: sound, hide the carousel, raise levelCompleted and
                // remember the level for the next launch.
                if (nextButton.Enabled && (touchPoint.Length() <= 200.0f) && !MainGame.IsLevelLocked(CurrentLevelIndex)) {
                    if (startSound != null && SoundEnabled) {
                        startSound.Play();
                    }
                    HideLevelSelection(0f);
                    levelCompleted = true;
                    MainGame.SavedData.LastLevel = MainGame.LevelMetadata[CurrentLevelIndex].Filename;
                } else if (nextButton.Enabled && (touchPoint.Length() <= 200.0f) && MainGame.IsLevelLocked(CurrentLevelIndex)) {
                    // A locked level inside the same radius is passed to buyLevel with this level
                    // and the index instead.
                    GoogleIAPMgr.buyLevel(this, CurrentLevelIndex);
                }
            }
        }

        /// <summary>
        /// IEEERemainder is within 10 of zero only when FlipAmount is near a multiple of 400, so a
        /// swipe during a flip is ignored. For example 790 gives -10 and is allowed, while 1000
        /// gives 200 and returns.
        /// </summary>
        void SelectNextLevel() {
            if (Math.Abs(Math.IEEERemainder(FlipAmount, 400)) > 10)
                return;

            // Wraps past the last level to index 0; FlipAmount is then moved to -400 so the tween
            // to 0 still runs forward over one slot instead of sweeping back across every slot.
            var nextLevelIndex = (CurrentLevelIndex + 1) % MainGame.LevelMetadata.Length;
            if (nextLevelIndex == 0) {
                FlipAmount = -400;
            }

            // The outgoing level keeps its picture in the swap sprite while the current sprite
            // takes the incoming one; locked levels show lockedTexture instead.
            swapLevelThumbnail.Texture = !MainGame.IsLevelLocked(CurrentLevelIndex) ? SharedContent.LoadTexture(MainGame.LevelMetadata[CurrentLevelIndex].Thumbnail) : lockedTexture;

            currentLevelThumbnail.Texture = !MainGame.IsLevelLocked(nextLevelIndex) ? SharedContent.LoadTexture(MainGame.LevelMetadata[nextLevelIndex].Thumbnail) : lockedTexture;

            flipForward = true;
            CurrentLevelIndex = nextLevelIndex;
            UpdateLevelStats();
        }

        /// <summary>
        /// Same guard as SelectNextLevel, so both directions are ignored while a flip is in
        /// progress.
        /// </summary>
        void SelectPreviousLevel() {
            if (Math.Abs(Math.IEEERemainder(FlipAmount, 400)) > 10)
                return;

            // C# % keeps the sign, so from index 0 this gives -1. Adding the length wraps it to
            // the last index, and FlipAmount jumps to the slot just past it so the tween runs
            // backward one slot. With 10 levels: index 9, FlipAmount 4000, tweened to 3600.
            var prevLevelIndex = (CurrentLevelIndex - 1) % MainGame.LevelMetadata.Length;
            if (prevLevelIndex < 0) {
                prevLevelIndex += MainGame.LevelMetadata.Length;
                FlipAmount = 400 * (prevLevelIndex + 1);
            }

            // The swap sprite is made fully visible before it slides out.
            swapLevelThumbnail.Alpha = 1f;
            swapLevelThumbnail.Texture = !MainGame.IsLevelLocked(CurrentLevelIndex) ? SharedContent.LoadTexture(MainGame.LevelMetadata[CurrentLevelIndex].Thumbnail) : lockedTexture;

            currentLevelThumbnail.Texture = !MainGame.IsLevelLocked(prevLevelIndex) ? SharedContent.LoadTexture(MainGame.LevelMetadata[prevLevelIndex].Thumbnail) : lockedTexture;

            flipForward = false;
            CurrentLevelIndex = prevLevelIndex;
            UpdateLevelStats();
        }

        /// <summary>
        /// Pulses the three stat blocks with staggered delays of 0, 0.1 and 0.2 s, refreshes their
        /// values, and then tweens FlipAmount.
        /// </summary>
        void UpdateLevelStats() {
            levelTitle.Enlarge();
            levelHighscore.Enlarge(0.1f);
            levelRating.Enlarge(0.2f);

            levelTitle.Text = "Level " + (CurrentLevelIndex + 1);
            levelRating.Stars = MainGame.GetLevelRating(CurrentLevelIndex);
            levelHighscore.Text = MainGame.GetLevelHighScore(CurrentLevelIndex).ToString();

            // Uses the channel keyed on this. The target is 400 * CurrentLevelIndex, so moving
            // from index 2 to 3 tweens FlipAmount from 800 to 1200 in 0.4 s with the smooth in-out
            // curve.
            var channel = animations[this];
            channel.Play(new TweenAnimation<float>() {
                Target = this,
                TargetProperty = "FlipAmount",
                Duration = TimeSpan.FromSeconds(0.4f),
                Curve = flipCurve,
                To = 400 * CurrentLevelIndex,
                Easing = Easing.InOut,
            });
        }

        /// <summary>
        /// After delay + 0.2 s the dialog fades in while pulsing to 1.02 and back, and after delay
        /// + 0.4 s the header fades in pulsing to 1.6. Both run on the selectLevel channel.
        /// </summary>
        void ShowLevelSelection(float delay) {
            {
                var channel = animations[selectLevel];

                channel.Play(new LayeredAnimation(
                    new SequentialAnimation(
                        new DelayAnimation(delay + 0.2f),
                        new LayeredAnimation(
                            new TweenAnimation<float>() {
                                Target = dialog,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            },
                            new SequentialAnimation(
                                new TweenAnimation<Vector2>() {
                                    Target = dialog,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One * 1.02f,
                                },
                                new TweenAnimation<Vector2>() {
                                    Target = dialog,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One,
                                }))),
                    new SequentialAnimation(
                            new DelayAnimation(delay + 0.4f),
                            new LayeredAnimation(
                            new TweenAnimation<float>() {
                                Target = selectLevel,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            },
                            new SequentialAnimation(
                                new TweenAnimation<Vector2>() {
                                    Target = selectLevel,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One * 1.6f,
                                },
                                new TweenAnimation<Vector2>() {
                                    Target = selectLevel,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One,
                                })))));
            }
            {
                // The thumbnails and title start fading in at delay + 0.6 s, the high score at
                // delay + 0.8 s and the rating at delay + 1.0 s, all on the dialog channel.
                var channel = animations[dialog];

                channel.Play(new SequentialAnimation(
                    new DelayAnimation(delay + 0.2f),
                    new LayeredAnimation(
                        new SequentialAnimation(
                            new DelayAnimation(0.4f),
                            new TweenAnimation<float>() {
                                Target = currentLevelThumbnail,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 1,
                            }),
                        new SequentialAnimation(
                            new DelayAnimation(0.4f),
                            new TweenAnimation<float>() {
                                Target = swapLevelThumbnail,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 1,
                            }),
                        new SequentialAnimation(
                            new DelayAnimation(0.4f),
                            new TweenAnimation<float>() {
                                Target = levelTitle,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 1,
                            }),
                        new SequentialAnimation(
                            new DelayAnimation(0.6f),
                            new TweenAnimation<float>() {
                                Target = levelHighscore,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 1,
                            }),
                        new SequentialAnimation(
                            new DelayAnimation(0.8f),
                            new TweenAnimation<float>() {
                                Target = levelRating,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 1,
                            }))));

                // The three blocks are pulsed once as the carousel appears.
                levelTitle.Enlarge();
                levelHighscore.Enlarge();
                levelRating.Enlarge();
            }

            // Focus is cleared, then only the previous and next buttons are shown;
            // nextButton.Enabled is what Tap, KeyDown and Update use to tell that the carousel is
            // open.
            menu.FocusedButton = null;
            menu.ShowButtons(delay + 0.2f, 600, 400, 240, prevButton, nextButton);
        }

        /// <summary>
        /// Runs ShowLevelSelection backwards on the same two channels. Thumbnails and title fade
        /// out at delay, the high score at delay + 0.2 s and the rating at delay + 0.4 s. The
        /// header shrinks to zero from delay + 0.2 s and the dialog from delay + 0.4 s.
        /// </summary>
        void HideLevelSelection(float delay) {
            {
                var channel = animations[selectLevel];

                channel.Play(new LayeredAnimation(
                    new SequentialAnimation(
                        new DelayAnimation(delay + 0.4f),
                        new LayeredAnimation(
                            new TweenAnimation<float>() {
                                Target = dialog,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new SequentialAnimation(
                                new TweenAnimation<Vector2>() {
                                    Target = dialog,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One * 1.02f,
                                },
                                new TweenAnimation<Vector2>() {
                                    Target = dialog,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.Zero,
                                }))),
                    new SequentialAnimation(
                        new DelayAnimation(delay + 0.2f),
                        new LayeredAnimation(
                            new TweenAnimation<float>() {
                                Target = selectLevel,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new SequentialAnimation(
                                new TweenAnimation<Vector2>() {
                                    Target = selectLevel,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One * 1.6f,
                                },
                                new TweenAnimation<Vector2>() {
                                    Target = selectLevel,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.Zero,
                                })))));
            }
            {
                // With no delay on their first three fades, the thumbnails and title go first,
                // before the stats below them.
                var channel = animations[dialog];

                channel.Play(new SequentialAnimation(
                    new DelayAnimation(delay),
                    new LayeredAnimation(
                        new SequentialAnimation(
                            new TweenAnimation<float>() {
                                Target = currentLevelThumbnail,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 0,
                            }),
                        new SequentialAnimation(
                            new TweenAnimation<float>() {
                                Target = swapLevelThumbnail,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 0,
                            }),
                        new SequentialAnimation(
                            new TweenAnimation<float>() {
                                Target = levelTitle,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 0,
                            }),
                        new SequentialAnimation(
                            new DelayAnimation(0.2f),
                            new TweenAnimation<float>() {
                                Target = levelHighscore,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 0,
                            }),
                        new SequentialAnimation(
                            new DelayAnimation(0.4f),
                            new TweenAnimation<float>() {
                                Target = levelRating,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = 0,
                            }))));

                levelTitle.Enlarge();
                levelHighscore.Enlarge(0.2f);
                levelRating.Enlarge(0.4f);
            }

            // -1 is passed as the index argument here and in Update, unlike the 0 and
            // playButton.Index passed in the Click handlers.
            menu.HideButtons(delay, -1);
        }
        
        /// <summary>
        /// The menu counts as won once levelCompleted is set by Tap or setLevelCompleted.
        /// </summary>
        protected override bool SuccessConditionSatisfied() {
            return levelCompleted;
        }

        /// <summary>
        /// The menu has no failure condition, so this is always false.
        /// </summary>
        protected override bool FailureConditionSatisfied() {
            return false;
        }

        protected override void KeyDown(object sender, KeyboardEventArgs e) {
            var playerIndex = GameSettings.PlayerIndex;
            // With no player index set, the keys are ignored and the base handler is never called.
            if (playerIndex == null)
                return;
            // When the Play button is not enabled, Enter is sent to Tap with (400, 240), the
            // centre Tap measures its 200-unit radius from.
            if (playerIndex != null && !playButton.Enabled && e.Key == Keys.Enter) {
                Tap(new Vector2(400, 240));
            }

            // Arrow keys only act while the matching carousel button is enabled, and go through
            // Trigger, which runs the same Click path as a press.
            if (nextButton.Enabled && e.Key == Keys.Right) {
                nextButton.Trigger();
            }

            if (prevButton.Enabled && e.Key == Keys.Left) {
                prevButton.Trigger();
            }
            base.KeyDown(sender, e);
        }

        public override void Update(GameTime gameTime) {
            // Checked before input, so a finished menu keeps sending the camera to (0, 1000) each
            // frame.
            if (State == LevelState.Succeeded) {
                FlyTo(new Vector2(0, 1000));
            }

            // Back is handled in layers: carousel back to main menu, credits back to main menu,
            // and only from the main menu does the game exit.
            if (GamePadBackPressed || ExitButtonDown) {
                if (nextButton.Enabled) {
                    PlayBackSound();
                    menu.HideButtons(0.2f, -1);
                    HideLevelSelection(0);
                    ShowMainMenuButtons();
                } else if (InputControl.Input.Enabled) {
                    PlayBackSound();
                    FlyTo(new Vector2(30, 1000));
                    // Hides the credits' Back button, as backButton.Click does.
                    menu.HideButton(0);
                    ShowMainMenuButtons(0.5f);
                    InputControl.Input.Enabled = false;
                } else {
                    MainGame.Exit();
                    // Returns at once so nothing else in this frame, including the base update,
                    // runs after Exit is requested.
                    return;
                }
            }

            // Takes at most one drag or tap per frame because of the breaks; gesture types that
            // match neither branch are read and dropped, while gestures queued after a handled one
            // stay for the next frame.
            while (TouchPanel.IsGestureAvailable) {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.FreeDrag && nextButton.Enabled) {
                    Vector2 position = gesture.Position;
                    Vector2 previousPosition = position - gesture.Delta;
                    // A drag to the right, or a drag with no horizontal movement, selects the
                    // previous level; a drag to the left selects the next one.
                    if (position.X >= previousPosition.X) {
                        SelectPreviousLevel();
                    } else {
                        SelectNextLevel();
                    }
                    break;
                } else if (gesture.GestureType == GestureType.Tap) {
                    Tap(gesture.Position);
                    break;
                }
            }

            FocusedObject = null;

            // About one frame in 50 spawns a bubble at a random X along the top of the world
            // bounds, and only while fewer than 10 world objects exist.
            if (Random.Next(50) == 0 && WorldObjects.Count < 10) {
                CreateBubble(new Vector2(Random.Next(CameraBounds.Min.X, CameraBounds.Max.X), WorldBounds.Min.Y));
            }

            foreach (var gameObject in WorldObjects) {
                var bubble = gameObject as Bubble;
                if (bubble != null) {
                    // Set to zero for every bubble on each frame.
                    bubble.ReadyRelaxationTime = 0f;
                    // A bubble past WorldBounds.Max.Y is moved back to y = 0 at a random X in the
                    // camera bounds instead of being removed, so the count stays under the spawn
                    // cap.
                    if (bubble.Position.Y > WorldBounds.Max.Y) {
                        bubble.Body.Position = new Vector2(Random.Next(CameraBounds.Min.X, CameraBounds.Max.X), 0);
                    } else if (Random.Next(250) == 0 && bubble.CanJump) {
                        bubble.ApplyRandomizedImpulseUp(12);
                    }
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Baseline Y for the next credits line; Draw resets it to 180 each frame and NextLine
        /// moves it down.
        /// </summary>
        float lineY;

        protected override void Draw(GameTime gameTime, GraphicsContext context) {
            // All menu animations advance here, in Draw, not in Update.
            animations.Update(gameTime);

            lineY = 180;
            // The credits are drawn only while Input is enabled, which only the About button turns
            // on, and not after the menu has succeeded. They use BasicEffect and WorldScale
            // instead of RenderTransform.
            if (State != LevelState.Succeeded && InputControl.Input.Enabled) {
                context.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, RasterizerState.CullNone, BasicEffect);
                NextLine(context, FontSmall, "Fenlatro", 1.3f);
                NextLine(context, FontSmall, "v1.8", 0.5f);

                // Empty strings add vertical gaps: each one still moves lineY by 50 * 0.75 = 37.5.
                NextLine(context, FontSmall, string.Empty, 0.75f);
                NextLine(context, FontSmall, "Designer: Alex Morgan", 0.75f);

                NextLine(context, FontSmall, string.Empty, 0.75f);

                NextLine(context, FontSmall, "Lead Programmer: Alex Morgan", 0.75f);


                NextLine(context, FontSmall, string.Empty, 0.75f);

                NextLine(context, FontSmall, "Programmer: Sam Carter", 0.75f);
                NextLine(context, FontSmall, "            Jordan Lee", 0.75f);

                NextLine(context, FontSmall, string.Empty, 0.75f);

                NextLine(context, FontSmall, "Artist: Alex Morgan", 0.75f);
                NextLine(context, FontSmall, "Taylor Reed", 0.75f);
                NextLine(context, FontSmall, "Casey Brooks", 0.75f);

                NextLine(context, FontSmall, string.Empty, 0.75f);

                NextLine(context, FontSmall, "Level Designer: Alex Morgan", 0.75f);
                NextLine(context, FontSmall, "Riley Stone", 0.75f);

                NextLine(context, FontSmall, string.Empty, 0.75f);
                NextLine(context, FontSmall, string.Empty, 0.75f);

                NextLine(context, FontSmall, "Powered by: Farseer Physics", 0.75f);
                NextLine(context, FontSmall, "Engine Nine", 0.75f);

                NextLine(context, FontSmall, string.Empty, 0.75f);
                NextLine(context, FontSmall, string.Empty, 0.75f);
                NextLine(context, FontSmall, "Copyright 2012 Sample Studio", 0.75f);
                NextLine(context, FontSmall, "All Rights Reserved", 0.75f);
                context.SpriteBatch.End();
            }

            // Logo, dialog, header and stats are drawn in the 800x480 layout scaled by
            // RenderTransform.
            context.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, RenderTransform);

            logo.Draw(context);
            dialog.Draw(context);
            selectLevel.Draw(context);

            // The stat text blocks are updated here, before they are drawn.
            levelTitle.Update(gameTime);
            levelHighscore.Update(gameTime);
            levelRating.Update(gameTime);

            // A level with no high score or no stars shows neither value; the title is always
            // drawn.
            if (MainGame.GetLevelHighScore(CurrentLevelIndex) > 0) {
                levelHighscore.Draw(gameTime, context);
            }

            if (MainGame.GetLevelRating(CurrentLevelIndex) > 0) {
                levelRating.Draw(gameTime, context);
            }

            levelTitle.Draw(gameTime, context);

            if (pressStart) {
                if (pressStartText == null) {
                    pressStartText = new TextBlock() {
                        Text = "Press Start",
                        Color = Color.White,
                        X = 400,
                        Y = 420,
                        Font = FontBig,
                    };
                }

                // Alpha swings between 0 and 1, with sin(5t) giving one full pulse about every
                // 1.26 seconds.
                pressStartText.Alpha = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 5) * 0.5f + 0.5f;
                pressStartText.Draw(gameTime, context);
            }

            context.SpriteBatch.End();

            // Buttons are drawn by the menu after the batch above ends.
            menu.Draw(gameTime, context);

            // The 400x250 carousel window in layout units is scaled by RenderScale to back-buffer
            // pixels, because the scissor rectangle is not affected by RenderTransform.
            var rectangle = new Rectangle(200, 105, 400, 250);
            rectangle.X = (int)(rectangle.X * RenderScale.X);
            rectangle.Y = (int)(rectangle.Y * RenderScale.Y);
            rectangle.Width = (int)(rectangle.Width * RenderScale.X);
            rectangle.Height = (int)(rectangle.Height * RenderScale.Y);

            GraphicsDevice.ScissorRectangle = rectangle;
            context.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, scisserRasterizerState, null, RenderTransform);

            // slotOffset is how far FlipAmount is into its 400-unit slot, e.g. 1000 gives 1000 - 2
            // * 400 = 200.
            var slotOffset = FlipAmount - (int)(FlipAmount / 400) * 400;
            // A value that lands exactly on a slot while moving forward counts as a full 400,
            // which places the current thumbnail at X = 400.
            if (slotOffset <= 0.0001f && flipForward) {
                slotOffset = 400;
            }

            // Covers the -400 to 0 range after wrapping forward to index 0: -300 gives 100, the
            // same progress as 100 in any other slot.
            if (FlipAmount < 0) {
                slotOffset = FlipAmount + 400;
            }

            // Moving forward, the current thumbnail slides from 800 to 400 as slotOffset goes from
            // 0 to 400; moving back it moves from 0 toward 400 as slotOffset falls toward 0.
            currentLevelThumbnail.Position.X = -slotOffset + (flipForward ? 800 : 400);
            currentLevelThumbnail.Draw(context);
            var texture = currentLevelThumbnail.Texture;
            // The same sprite is drawn again with the backdrop texture, and its own texture is put
            // back so the next frame still shows the level.
            currentLevelThumbnail.Texture = levelBackdrop;
            currentLevelThumbnail.Draw(context);
            currentLevelThumbnail.Texture = texture;

            // The swap thumbnail sits one slot (400 units) away from the current one, on the side
            // it is leaving toward.
            swapLevelThumbnail.Position.X = -slotOffset + (flipForward ? 400 : 800);
            swapLevelThumbnail.Draw(context);
            texture = swapLevelThumbnail.Texture;
            swapLevelThumbnail.Texture = levelBackdrop;
            swapLevelThumbnail.Draw(context);
            swapLevelThumbnail.Texture = texture;

            context.SpriteBatch.End();
        }

        /// <summary>
        /// Print about text info
        /// </summary>
        void NextLine(GraphicsContext context, SpriteFont font, string p, float scale) {
            // The origin sits at the string's right edge and vertical middle, so each line is
            // right-aligned to x = 760 and centred on lineY.
            var size = font.MeasureString(p);
            Vector2 origin = new Vector2(size.X, size.Y / 2);
            context.SpriteBatch.DrawString(font, p, new Vector2(760, lineY) * GameSettings.WorldScale, Color.White, 0, origin, GameSettings.WorldScale * scale, SpriteEffects.None, 0);
            // The next line starts 50 units lower at scale 1, less at smaller scales, e.g. 37.5 at
            // 0.75.
            lineY += 50 * scale;
        }

        /// <summary>
        /// Empty override: calls to this sound through the base level play nothing on the menu.
        /// </summary>
        public override void PlayFenlatroSound() {

        }

        /// <summary>
        /// Empty override, so the collision sound is silent in the menu as well.
        /// </summary>
        public override void PlayFenlatroCollideSound() {

        }

    }
}
