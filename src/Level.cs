/*
 * Runs one gameplay level from setup to its end screen. Initialize loads shared and per-level
 * content, then builds the button menu, HUD text, camera, physics world, ambient sprite effects
 * and summary widgets in a fixed order. Each frame, Update handles input, pause and back requests,
 * camera chase and clamping, success and failure checks, the physics step and the removal of
 * bodies and joints queued by other objects. Draw renders the world in colored, textured and
 * additive passes, then particles, the foreground and the screen-space UI. When the level ends,
 * animations run and the level manager is told through the LevelSucceeded, LevelFailed and
 * ReturnToMenu events.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Nine;
using Nine.Animations;
using Nine.Graphics;
using Nine.Graphics.ParticleEffects;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DalraNix;

#endregion

namespace Bubbles
{
    /// <summary>
    /// Represents a gameplay level.
    /// </summary>
    public partial class Level : IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets the current random.
        /// </summary>
        public Random Random = new Random();

        /// <summary>
        /// Backing field for RescuedBubbles. The success check compares it with
        /// LevelData.TargetBubblesToRescue, the HUD prints it as "rescued/target", and
        /// ComputeSummary turns it into points and a rating star.
        /// </summary>
        private int rescuedBubbles = 0;

        /// <summary>
        /// Gets or sets the number of bubbles that are rescued.
        /// </summary>
        public int RescuedBubbles
        {
            get { return rescuedBubbles; }
            // Only a real change resets NoInputTimer. A new rescue therefore gives the player
            // another five idle seconds before NoInputForAWhile can end a level that has met its
            // target. Writing the same count again leaves the timer running.
            set
            {
                if (value != rescuedBubbles)
                {
                    NoInputTimer = 0;
                }
                rescuedBubbles = value;
            }
        }

        /// <summary>
        /// Gets the level name.
        /// </summary>
        public string Name;

        /// <summary>
        /// Count of collected coins. ComputeSummary multiplies it by ScoreCoinMultiplier, and it
        /// earns a rating star when it reaches 60 percent of the level's coin positions.
        /// </summary>
        public int Coins;

        /// <summary>
        /// Jump count used for the skill bonus 10000 / (1 + TotalJumps) in integer math: 0 jumps
        /// give 10000, 4 jumps give 2000, 9 jumps give 1000.
        /// </summary>
        public int TotalJumps;

        /// <summary>
        /// Starts at LevelData.Time and counts down only while State is Playing and the game is not
        /// paused. Going below zero fails the level only when FailWhenTimeout is set. OnFailed
        /// forces it to zero.
        /// </summary>
        public TimeSpan TimeRemaining;

        /// <summary>
        /// Gets the total time elapsed.
        /// </summary>
        public TimeSpan TimeUsed;

        /// <summary>
        /// Gets the level data.
        /// </summary>
        public LevelData LevelData;

        /// <summary>
        /// Nine input source that raises the keyboard events handled by KeyDown. CreateButton
        /// passes it to every Button, so all menu buttons read their clicks from it.
        /// </summary>
        public Nine.Input Input;

        /// <summary>
        /// Gameplay input handler. Update runs it before scheduled actions, and Draw draws it in
        /// world space. Success and failure disable its Input, so the player cannot act during the
        /// end animations.
        /// </summary>
        public InputControl InputControl;

        /// <summary>
        /// Gets the content manager dedicated to the level.
        /// </summary>
        public ContentManager LevelContent;

        /// <summary>
        /// Gets the GraphicsDevice.
        /// </summary>
        public GraphicsDevice GraphicsDevice;

        public SpriteFont FontBig;

        public SpriteFont FontSmall;

        public SpriteFont BlackFont;

        /// <summary>
        /// Gets or sets the current level state.
        /// </summary>
        public LevelState State;

        /// <summary>
        /// The Game passed to Initialize. SharedContent, GraphicsDevice and the services for
        /// LevelContent are taken from it.
        /// </summary>
        public Game Game;

        /// <summary>
        /// Game cast with "as", so it is null for any other Game type. Saving, unlocking,
        /// highscores and ratings all go through it.
        /// </summary>
        public MainGame MainGame;

        /// <summary>
        /// Gets the PhysicsWorld
        /// </summary>
        public World World;

        /// <summary>
        /// Static song shared by every level. CreateSounds loads it once and PlayBgMusic plays it
        /// through MediaPlayer, so it keeps playing across level changes.
        /// </summary>
        public static Song bgMusic = null;

        /// <summary>
        /// The game's own ContentManager. Fonts, textures and most sounds come from it and stay
        /// loaded after Dispose, unlike LevelContent.
        /// </summary>
        public ContentManager SharedContent;

        /// <summary>
        /// Effect used by every world-space sprite batch. Draw copies Camera.View and
        /// Camera.Projection into it each frame, so sprite coordinates are world units rather than
        /// pixels.
        /// </summary>
        public BasicEffect BasicEffect;

        /// <summary>
        /// Gets the camera used within the level.
        /// </summary>
        public ScreenCamera Camera;

        /// <summary>
        /// Gets how fast the Camera can move. Default is 150.
        /// </summary>
        public float CameraSpeed = MaxCameraSpeed;

        /// <summary>
        /// Also used as camera chasing timer.
        /// </summary>
        public float CameraChaseOffsetRelaxTimer = 0;

        /// <summary>
        /// Start point of the camera's offset from the traced object. Update blends from it toward
        /// (0, CameraOffsetY) as CameraChaseOffsetRelaxTimer grows.
        /// </summary>
        public Vector2 CameraChaseOffset = Vector2.Zero;

        /// <summary>
        /// Backing field for FocusedObject. Update reads it directly to get the velocity lead of a
        /// focused Bubble.
        /// </summary>
        private ITracable focusedObject;

        /// <summary>
        /// Gets the camera focus.
        /// </summary>
        public ITracable FocusedObject
        {
            get
            {
                return focusedObject;
            }
            set
            {
                focusedObject = value;

                // Clearing the focus restarts focusTimer. Update then needs two more seconds with
                // the mouse button released before it auto-focuses the nearest sleeping bubble.
                if (value == null)
                {
                    focusTimer = 0;
                }

                // Every assignment, null included, restarts the relax timer. The chase offset then
                // blends again from CameraChaseOffset instead of continuing a blend started for
                // the previous object.
                CameraChaseOffsetRelaxTimer = 0;
            }
        }

        /// <summary>
        /// World bounds from LevelData, grown by 2.5 units (100 / 40) on each side in CreateWorld.
        /// </summary>
        public BoundingRectangle WorldBounds;

        /// <summary>
        /// Camera bounds from LevelData, shrunk by 0.5 units (20 / 40) on each side in
        /// CreateCamera. ClampCameraPosition keeps the view inside them, and ClampCameraZoom stops
        /// the zoom from showing more than they contain.
        /// </summary>
        public BoundingRectangle CameraBounds;

        /// <summary>
        /// The visible world rectangle, recomputed every Update from camera position and zoom. Draw
        /// hands it to drawables through context.ClipBounds and to the background and foreground.
        /// </summary>
        public BoundingRectangle ClipBounds;

        /// <summary>
        /// ClipBounds grown by 2.5 units on each side. Draw fits the box emitters of level particle
        /// effects to it, so particles start just outside the view.
        /// </summary>
        public BoundingRectangle ParticleBounds;

        /// <summary>
        /// Cleared by DestroyBubble when its bubble is removed.
        /// </summary>
        public Bubble SelectedObject;

        /// <summary>
        /// Fullscreen transition amount between 0 and 1. Transition animations tween it, and Draw
        /// passes it to fullscreenTransition.Percentage.
        /// </summary>
        public float Transition = 1.0f;

        /// <summary>
        /// Seconds the left mouse button has been up while nothing is focused. Once it passes 2,
        /// Update auto-focuses the nearest sleeping bubble. It is reset to zero in every frame
        /// where something is focused.
        /// </summary>
        private float focusTimer = 0;

        /// <summary>
        /// Seconds the left mouse button has stayed up. Above 5, NoInputForAWhile is set for that
        /// frame. Pressing the button or rescuing a bubble resets it.
        /// </summary>
        public float NoInputTimer = 0;

        /// <summary>
        /// Exit request set by Escape or by the pause button. Update's back handling reads it, and
        /// it is cleared at the end of every Update that gets that far, so a request lasts at most
        /// one frame.
        /// </summary>
        public bool ExitButtonDown = false;

        /// <summary>
        /// While set, Update stops the countdown, the success and failure checks, World.Step and
        /// balloon updates. World objects still receive Update.
        /// </summary>
        public bool Paused = false;

        /// <summary>
        /// Camera.Zoom / 40, recomputed whenever the zoom changes, so it is 1 at zoom 40 and 0.5 at
        /// zoom 20.
        /// </summary>
        public float Scale = 1.0f;

        private ScrollableBackground background;

        private ScrollableBackground foreground;

        private DebugViewXNA debugVisual;

        /// <summary>
        /// Point the camera moves toward. FlyTo clamps it into the camera bounds, and Update then
        /// adds EndingBasketVerticalOffset to its Y each frame.
        /// </summary>
        private Vector2 targetCameraPosition;

        /// <summary>
        /// Clamped zoom goal. Update eases Camera.Zoom toward it at a rate of min(dt * 5, 1) per
        /// frame.
        /// </summary>
        private float targetCameraZoom;

        /// <summary>
        /// FailureConditionSatisfied returns false until this is true, so the level cannot fail
        /// before its startup bubbles exist.
        /// </summary>
        private bool StartupBubblesCreated;

        private Texture2D transitionMaskTexture;

        /// <summary>
        /// Drawn only when it is not null and ShowTransition is set, with Transition as its
        /// percentage.
        /// </summary>
        private FullscreenTransition fullscreenTransition;

        private Animation successAnimation;
        private Animation failureAnimation;
        private Animation introAnimation;
        /// <summary>
        /// The most recently created transition. Draw, not Update, advances it every frame, so a
        /// new transition replaces an older one part way through.
        /// </summary>
        private Animation transitionAnimation;
        private Animation startupAnimation;
        /// <summary>
        /// Replaced by both ShowSummary and HideSummary. DrawSummary advances it, so it moves only
        /// while ShowGameUI is set.
        /// </summary>
        private Animation summaryAnimation;

        /// <summary>
        /// Created by the first DestroyBubble and reused for every later burst. Its color and
        /// radius are reset before each trigger.
        /// </summary>
        private ParticleEffect bubbleDestroyEffect;
        /// <summary>
        /// Holds only the last dust tween built by CreateDust. All five tweens are kept in
        /// woodAnimationList, which Update advances.
        /// </summary>
        private SequentialAnimation woodDisappear;

        private Sprite escapedBubblesIcon;
        private Sprite scoreIcon;
        private TextBlock introTitle;
        private TextBlock introGoal;
        private TextBlock uiEscapedBubbles;
        private TextBlock uiScore;
        private TextBlock uiTimeRemaining;

        private Button restartButton;
        private Button menuButton;
        private Button soundButton;
        private Button resumeButton;
        private Button nextButton;
        private Button buyButton;
        private Button rateUsButton;
        private Button emailButton;
        private Button facebookButton;
        private Button game1Button;
        private Button game2Button;
        private Button game3Button;
        private Button game4Button;
        private Button game5Button;
        private Button pauseButton;
        /// <summary>
        /// True after the pause button paused the game, so its next click resumes instead. Update's
        /// back handling keeps it in step when pausing or resuming by Escape.
        /// </summary>
        private bool pauseButtonDown = false;
        /// <summary>
        /// Holds every Button. They are added in the order CreateMenu, then CreateUI (pause), then
        /// CreateSummary (next), and the index-based HideButton calls depend on that order.
        /// </summary>
        private Menu menu;
        /// <summary>
        /// Checked for null before use in Update and Draw; while visible, it blocks the purchase
        /// dismissal until its conditions are met.
        /// </summary>
        private Sprite purchase;

        private Sprite dialog;
        private Sprite summaryComplete;
        private Sprite summaryNewHighscore;
        private Sprite summarySeperator;
        private TextBlock summaryCollectedBubbles;
        private TextBlock summaryCollectedBubblesValue;
        private TextBlock summaryCollectedCoins;
        private TextBlock summaryCollectedCoinsValue;
        private TextBlock summarySkillBonus;
        private TextBlock summarySkillBonusValue;
        private TextBlock summaryTimeBonus;
        private TextBlock summaryTimeBonusValue;
        private TextBlock summaryScore;
        private TextBlock summaryScoreValue;
        private TextBlock summaryHighscore;
        private TextBlock summaryHighscoreValue;
        /// <summary>
        /// Stars earned in this run, set by ShowSummary.
        /// </summary>
        private Rating summaryRating;
        /// <summary>
        /// Best stored stars. DrawSummary copies Summary.HighRating into it every frame, so it
        /// changes to the new best once SummaryAnimationComplete runs.
        /// </summary>
        private Rating summaryHighRating;

        /// <summary>
        /// Level music named by LevelData.BackgroundMusic. It is loaded through LevelContent, so
        /// Dispose releases it with the level. The sound button also uses it being null as the sign
        /// that sounds were never loaded.
        /// </summary>
        public SoundEffect BackgroundMusic;

        /// <summary>
        /// Instance of BackgroundMusic. It is not looped, and while it is stopped Update restarts
        /// it at random.
        /// </summary>
        private SoundEffectInstance backgroundMusicInstance;

        private SoundEffect successSound;

        private SoundEffect backSound;

        private SoundEffect coinSound;

        private SoundEffect growSound;

        private SoundEffect woodBreakSound;

        private SoundEffect highscoreSound;

        private SoundEffect scoreSound;

        /// <summary>
        /// Static, so each level's CreateSounds replaces the previous instance.
        /// </summary>
        public static SoundEffect ClickSound;

        public float MusicVolume;

        /// <summary>
        /// One entry per available sound. A play method picks one entry at random from this list.
        /// </summary>
        private List<SoundEffect> FenlatroSounds;

        private List<SoundEffect> FenlatroCollisionSounds;

        /// <summary>
        /// Holds the collision sound that is playing. A new one starts only after it stops, so
        /// rapid collisions do not stack sounds.
        /// </summary>
        private SoundEffectInstance FenlatroSoundInstance;

        private SoundEffectInstance FenlatroCollisionSoundInstance;

        /// <summary>
        /// Single reused coin sound instance. It restarts only after it has stopped.
        /// </summary>
        private SoundEffectInstance coinSoundInstance;

        /// <summary>
        /// The values on screen in the summary. ShowSummary tweens each field from 0 to the
        /// computed total, and DrawSummary writes them into the text blocks every frame.
        /// </summary>
        public LevelSummary Summary = new LevelSummary();
        /// <summary>
        /// The computed summary kept by ShowSummary. SummaryAnimationComplete reads it to show the
        /// new best score and rating once the count-up ends.
        /// </summary>
        private LevelSummary finalSummary = new LevelSummary();

        public bool IntroAnimationEnabled = true;

        public bool ShowGameUI = true;

        public bool ShowTransition = true;

        /// <summary>
        /// When false, Draw skips the whole world. Particles, the foreground, input control, UI,
        /// the summary and the menu are still drawn.
        /// </summary>
        public bool ShowLevel = true;

        /// <summary>
        /// Read from Guide.IsTrialMode at Initialize.
        /// </summary>
        public bool IsTrialMode = true;

        /// <summary>
        /// Every bubble made by CreateBubble goes here and receives Update, both draw passes and
        /// the Find searches. Coins, ropes, balloons and polygons are instead reached through
        /// fixture UserData in Update and Draw.
        /// </summary>
        public EnumerableCollection<IGameObject> WorldObjects = new EnumerableCollection<IGameObject>();

        /// <summary>
        /// Bodies queued by DestroyBody. UpdateDeletions removes them after World.Step, so a
        /// request made during a step or inside a loop over World.BodyList does not change the
        /// world until then.
        /// </summary>
        private List<Body> deletedBodies = new List<Body>();

        /// <summary>
        /// Joints queued by DestroyJoint and removed in UpdateDeletions after the step, like
        /// bodies.
        /// </summary>
        private List<Joint> deletedJoints = new List<Joint>();

        /// <summary>
        /// One GraphicsContext reused for every draw call. Draw sets its batches, clip bounds and
        /// Pass before each group of objects.
        /// </summary>
        private GraphicsContext context = new GraphicsContext();

        private List<DrawableLineStrip> lineStrips = new List<DrawableLineStrip>();

        private List<DrawableCircle> circles = new List<DrawableCircle>();

        private List<DrawableRectangle> rectangles = new List<DrawableRectangle>();

        /// <summary>
        /// Actions from Schedule. They run once at the start of the next Update and are then
        /// cleared.
        /// </summary>
        private List<Action> scheduledActions = new List<Action>();

        /// <summary>
        /// Ambient sprites built by CreateLevelEffect and drawn in screen pixels at the end of
        /// Draw.
        /// </summary>
        private List<Sprite> levelAnimationSprite = null;

        /// <summary>
        /// Endless tweens that move the ambient sprites. Update advances them, and they stay empty
        /// when the level names no known effect.
        /// </summary>
        private List<Animation> levelAnimationList = null;

        /// <summary>
        /// Dust sprites from the last CreateDust call. Each new call replaces the list, so earlier
        /// dust stops being drawn.
        /// </summary>
        private List<Sprite> woodAnimationSprite = null;

        private List<Animation> woodAnimationList = null;

        /// <summary>
        /// When set, Update skips the FlyTo toward the focused object once, then clears the flag.
        /// </summary>
        public bool SuppressAutoTraceForOneFrame;

        /// <summary>
        /// Particle effects keyed by texture. Draw updates and draws each one every frame.
        /// </summary>
        private Dictionary<Texture2D, ParticleEffect> dustEffects = new Dictionary<Texture2D, ParticleEffect>();

        /// <summary>
        /// Level particle effects. Draw moves those with box emitters to follow ParticleBounds,
        /// then updates and draws them.
        /// </summary>
        private List<ParticleEffect> levelEffects = new List<ParticleEffect>();

        /// <summary>
        /// Holds the three HUD text blocks made in CreateUI.
        /// </summary>
        private List<TextBlock> uiElements = new List<TextBlock>();

        /// <summary>
        /// World gravity is (0, 10), so positive Y points down in world space.
        /// </summary>
        public const float Gravity = 10;

        /// <summary>
        /// True only in frames where NoInputTimer exceeds 5 seconds. It lets
        /// SuccessConditionSatisfied end a level that has reached its target while sleeping bubbles
        /// remain.
        /// </summary>
        public bool NoInputForAWhile;

        /// <summary>
        /// Divisor for the chase offset blend, progress = min(relaxTimer / 5, 0.5). After 1 second
        /// the offset is 20 percent of the way toward (0, CameraOffsetY), and it stops at halfway
        /// after 2.5 seconds.
        /// </summary>
        public const float Smoothness = 5;

        /// <summary>
        /// Length in seconds of the full transitions, and the summary delay when an ending basket
        /// exists.
        /// </summary>
        public const float ScreenTransitionDuration = 2.5f;

        /// <summary>
        /// Camera speed cap in world units per second. At 60 frames per second it allows 2.5 units
        /// of movement per axis per frame.
        /// </summary>
        public const float MaxCameraSpeed = 150;

        /// <summary>
        /// Speed set on success or failure, which limits the camera to about 0.083 units per axis
        /// per frame at 60 frames per second.
        /// </summary>
        public const float MinCameraSpeed = 5;

        /// <summary>
        /// Y value the chase offset blends toward, added to the traced object's position.
        /// </summary>
        public const float CameraOffsetY = -1.4159997f;

        /// <summary>
        /// Points per rescued bubble: 6 rescued give 3000.
        /// </summary>
        public const float ScoreBubbleMultiplier = 500;

        /// <summary>
        /// Points per coin: 4 coins give 200.
        /// </summary>
        public const float ScoreCoinMultiplier = 50;

        /// <summary>
        /// Tweened by -50 over 12 seconds after success when a basket exists. Update adds it to the
        /// camera target's Y each frame.
        /// </summary>
        public float EndingBasketVerticalOffset = 0;

        /// <summary>
        /// When false, running out of time never fails the level.
        /// </summary>
        public bool FailWhenTimeout = false;

        /// <summary>
        /// Null when LevelData.EndingLocation has both ends at zero. Success then focuses null and
        /// uses the short 0.8 second delay and transition.
        /// </summary>
        public Basket EndingBasket;

        /// <summary>
        /// Set by CreateLevelEffect for each effect type. When true, Draw adds to each ambient
        /// sprite's rotation every frame.
        /// </summary>
        private bool shouldRotate = false;

        /// <summary>
        /// Scale from the 800x480 design space to the back buffer; a 1600x960 back buffer gives (2,
        /// 2).
        /// </summary>
        public static readonly Vector2 RenderScale = new Vector2(MainGame.BackBufferWidth / 800.0f, MainGame.BackBufferHeight / 480.0f);

        /// <summary>
        /// Matrix form of the same scale, used by the screen-space UI batches so the UI can be laid
        /// out in 800x480 coordinates.
        /// </summary>
        public static readonly Matrix RenderTransform = Matrix.CreateScale(MainGame.BackBufferWidth / 800.0f, MainGame.BackBufferHeight / 480.0f, 1.0f);

        private static bool TrialModeTracked = false;

        /// <summary>
        /// This frame's state is read only when GameSettings.PlayerIndex has a value. It is copied
        /// to GamePadLastFrame after the back handling.
        /// </summary>
        public GamePadState GamePadLastFrame, GamePadThisFrame;

        /// <summary>
        /// Raised by NextLevel, which runs from the next button or at the end of a menu level's
        /// success animation.
        /// </summary>
        public event EventHandler LevelSucceeded;

        /// <summary>
        /// Raised by Restart, which runs both from the restart button and at the end of the failure
        /// animation.
        /// </summary>
        public event EventHandler LevelFailed;

        /// <summary>
        /// Raised from the menu button and from a back press while the summary is fully shown.
        /// </summary>
        public event EventHandler ReturnToMenu;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the Level.
        /// </summary>
        /// <param name="game">The Game.</param>
        /// <param name="levelData">All level data.</param>
        public virtual void Initialize(Game game, LevelData levelData)
        {
            // Must run before the first Update or Draw. The order of the Create steps matters:
            // CreateMenu makes the menu that CreateUI and CreateSummary add their buttons to, and
            // the fonts loaded first are used by CreateUI.
            IsTrialMode = Guide.IsTrialMode;

            Game = game;
            MainGame = game as MainGame;
            LevelData = levelData;
            SharedContent = game.Content;
            GraphicsDevice = game.GraphicsDevice;

            FontBig = SharedContent.Load<SpriteFont>("Fonts/YellowBig");
            FontSmall = SharedContent.Load<SpriteFont>("Fonts/WhiteSmall");
            // Mask texture for the fullscreen transition.
            transitionMaskTexture = SharedContent.LoadTexture("Textures/Mask");

            InputControl = new InputControl(this);
            // Input is enabled from the start; OnSucceeded and OnFailed turn it off.
            InputControl.Input.Enabled = true;

            // Separate content manager for this level's own assets. Dispose unloads it while
            // SharedContent stays loaded for the next level.
            LevelContent = new ContentManager(game.Services, "Content");
            TimeRemaining = levelData.Time;

            BasicEffect = new BasicEffect(GraphicsDevice);
            // Texture and vertex color are both enabled, so sprite batches drawn with this effect
            // keep their tint and alpha.
            BasicEffect.TextureEnabled = true;
            BasicEffect.VertexColorEnabled = true;

            Input = new Nine.Input();
            // Escape only raises ExitButtonDown. The pause menu itself is opened by Update's back
            // handling.
            Input.KeyDown += new EventHandler<KeyboardEventArgs>(KeyDown);

            // CustomCurves is static, so only the first level initializes it and later levels
            // reuse it.
            if (!CustomCurves.IsInitialized)
            {
                CustomCurves.Initialize(SharedContent);
            }

            // Background and foreground are optional, and Draw skips whichever is null.
            if (!string.IsNullOrEmpty(levelData.Background))
            {
                background = SharedContent.Load<ScrollableBackground>(levelData.Background);
            }

            if (!string.IsNullOrEmpty(levelData.Foreground))
            {
                foreground = SharedContent.Load<ScrollableBackground>(levelData.Foreground);
            }

            CreateSounds(levelData);
            CreateMenu();
            CreateUI();
            CreateCamera(levelData);
            CreateWorld(levelData);
            CreateLevelEffect(levelData.Effects);
            CreateIntro(levelData);
            CreateSummary();
            CreateBannerAd();

            // The instance is null when the level names no music or sound was off, because
            // CreateSounds then returns early.
            if (backgroundMusicInstance != null) backgroundMusicInstance.Play();
        }

        /// <summary>
        /// Forwards the release point to Tap, which does nothing here and is meant to be overridden
        /// by subclasses.
        /// </summary>
        protected virtual void MouseUp(object sender, MouseEventArgs e)
        {
            Tap(new Vector2(e.X, e.Y));
        }

        /// <summary>
        /// Only Escape is handled, and it becomes an exit request for the next Update.
        /// </summary>
        protected virtual void KeyDown(object sender, KeyboardEventArgs e)
        {
            if (e.Key == Keys.Escape)
            {
                ExitButtonDown = true;
            }
        }

        public void CreateBannerAd()
        {
        }

        #endregion

        #region Create Contents

        #region CreateUI

        /// <summary>
        /// Builds the HUD text blocks and, outside MenuLevel, the pause button. Each position uses
        /// the 800 layout or, for any other design width, a second layout with larger scale.
        /// </summary>
        public void CreateUI()
        {
            uiElements.Add(uiTimeRemaining = new TextBlock
            {
                BaseScale = (Settings.DesignScreenWidth == 800 ? 0.9f : 1.2f),
                X = Settings.DesignScreenWidth == 800 ? 700 : 720,
                Y = Settings.DesignScreenWidth == 800 ? 34 : 46,
                Font = FontBig,
    
            });

            uiElements.Add(uiScore = new TextBlock
            {
                BaseScale = (Settings.DesignScreenWidth == 800 ? 0.9f : 1.2f),
                X = Settings.DesignScreenWidth == 800 ? 700 : 720,
                Y = Settings.DesignScreenWidth == 800 ? 34 : 46,
                Font = FontBig,
                AutoScale = true,

            });

            uiElements.Add(uiEscapedBubbles = new TextBlock
            {
                BaseScale = (Settings.DesignScreenWidth == 800 ? 0.9f : 1.2f),
                X = Settings.DesignScreenWidth == 800 ? 460 : 480,
                Y = Settings.DesignScreenWidth == 800 ? 34 : 46,
                Font = FontBig,
                AutoScale = true,

            });

            // Starts invisible. LevelData.Index is zero-based, so index 2 reads "Level 3: "
            // followed by Name. If Name is still null at this point, the title ends after the
            // colon.
            introTitle = new TextBlock
            {
                X = Settings.DesignScreenWidth == 800 ? 400 : 440,
                Y = Settings.DesignScreenWidth == 800 ? 220 : 300,
                Font = FontBig,
                Scale = 1,
                Alpha = 0,
                Text = "Level " + (LevelData.Index + 1) + ": " + Name,
            };

            // For a target of 5 the text reads "Collect 5 Fenlatro".
            introGoal = new TextBlock
            {
                X = Settings.DesignScreenWidth == 800 ? 400 : 440,
                Y = Settings.DesignScreenWidth == 800 ? 280 : 360,
                Font = FontBig,
                Scale = 1,
                Alpha = 0,
                Text = "Collect " + LevelData.TargetBubblesToRescue + " Fenlatro",
            };

            // MenuLevel gets no pause button. OnSucceeded checks for MenuLevel before touching
            // pauseButton.
            if ((this is MenuLevel) == false)
            {
                // Created off-screen at (-1000, -1000) and disabled like every CreateButton
                // result, until the ShowButton call below places it.
                menu.Add(pauseButton = CreateButton("UI/Play", "UI/Button", -1000, -1000));
                // The same button both pauses and resumes. Pausing sets ExitButtonDown so that
                // Update opens the pause menu this frame.
                pauseButton.Click += (o, e) =>
                {
                    menu.Click(pauseButton);

                    if (!ExitButtonDown && !pauseButtonDown)
                    {
                        // An ad is requested each time the game is paused through this button.
                        BubblesGameAndroid.ChartBoostHelper.showAd();
                        Paused = true;
                        ExitButtonDown = true;
                        pauseButtonDown = true;
                    }
                    else
                    {
                        Paused = false;
                        pauseButtonDown = false;
                        ExitButtonDown = false;

                        // Indices 1 to 3 are the pause menu that Update shows after the pause
                        // button: restart, menu and sound.
                        menu.HideButton(1);
                        menu.HideButton(2);
                        menu.HideButton(3);
                    }
                };
                if (Bubbles.Settings.DesignScreenWidth == 800)
                    menu.ShowButton(2f, 10f, 40f, 50f, 0.5f, pauseButton);
                else
                    menu.ShowButton(2f, Bubbles.Settings.DesignScreenWidth - 100f, 100f, 50f, 0.5f, pauseButton);
            }
        }

        #endregion

        #region CreateMenu

        /// <summary>
        /// Creates every menu button off-screen and disabled, then wires its Click handler. Each
        /// handler first passes its own button to menu.Click before doing its work.
        /// </summary>
        public void CreateMenu()
        {
            menu = new Menu();
            // Plays the coin sound when focus moves to a button, but not when focus is cleared.
            menu.FocusChanged += (o, e) =>
            {
                if (menu.FocusedButton != null)
                {
                    PlayCoinSound();
                }
            };

            menu.Add(restartButton = CreateButton("UI/Restart", "UI/Button"));
            menu.Add(menuButton = CreateButton("UI/Menu", "UI/Button"));
            // The icon follows the static SoundEnabled, so it matches the setting carried over
            // from earlier levels.
            menu.Add(soundButton = CreateButton(SoundEnabled ? "UI/Sound" : "UI/Mute", "UI/Button"));
            menu.Add(resumeButton = CreateButton("UI/Play", "UI/ButtonPlay"));
            menu.Add(rateUsButton = CreateButton("UI/Rate.png", "UI/Rate.png"));
            menu.Add(emailButton = CreateButton("UI/Mail.png", "UI/Mail.png"));
            menu.Add(facebookButton = CreateButton("UI/Facebook.png", "UI/Facebook.png"));
            menu.Add(game1Button = CreateButton("UI/Game1.png", "UI/Game1.png"));
            menu.Add(game2Button = CreateButton("UI/Game2.png", "UI/Game2.png"));
            menu.Add(game3Button = CreateButton("UI/Game3.png", "UI/Game3.png"));
            menu.Add(game4Button = CreateButton("UI/Game4.png", "UI/Game4.png"));
            menu.Add(game5Button = CreateButton("UI/Game5.png", "UI/Game5.png"));

            
            // Hides the buttons, then Restart raises LevelFailed so the owner reloads the level.
            restartButton.Click += (o, e) =>
            {
                menu.Click(restartButton);
                menu.HideButtons(0, 0, () => Restart());
            };

            menuButton.Click += (o, e) =>
            {
                menu.Click(menuButton);

                HideSummary(0);
                // When the summary dialog is visible, the 0.7 second wait lets HideSummary's fade
                // run before the buttons go and ReturnToMenu is raised.
                menu.HideButtons(summaryComplete.Alpha > 0 ? 0.7f : 0, 1, () =>
                {
                    if (ReturnToMenu != null) ReturnToMenu(this, EventArgs.Empty);
                });
            };

            // Fades the transition back, hides the pause menu and unpauses.
            resumeButton.Click += (o, e) =>
            {
                menu.Click(resumeButton);

                TransiteIn();
                menu.HideButtons(0, 3);
                Paused = false;
            };

            soundButton.Click += (o, e) =>
            {
                menu.Click(soundButton);
                SoundEnabled = !SoundEnabled;
                // BackgroundMusic being null marks a level whose CreateSounds returned early
                // because sound was off. A level without its own music also reloads here on each
                // switch-on, and ContentManager returns assets already loaded.
                if (SoundEnabled && BackgroundMusic == null)
                {
                    CreateSounds(LevelData);
                }
                if (bgMusic != null)
                {
                    // PlayBgMusic sets the MediaPlayer volume for the new setting and starts the
                    // song only if it is not playing.
                    PlayBgMusic();
                }
                
                soundButton.Foreground.Texture = SoundEnabled ? SharedContent.LoadTexture("UI/Sound") : SharedContent.LoadTexture("UI/Mute");

                // Saves the changed sound setting through MainGame.
                MainGame.Save();
            };

            // This and the handlers below call static methods of the DalraNix helper classes. The
            // five game buttons pass indices 0 to 4.
            rateUsButton.Click += (o, e) =>
            {
                menu.Click(rateUsButton);

                DalraNix.GoogleIAPMgr.rateUs();
            };

            emailButton.Click += (o, e) =>
            {
                menu.Click(emailButton);

                // Sends the level index and the score currently shown by the summary count-up.
                DalraNix.GoogleIAPMgr.sendEmail(LevelData.Index, Summary.TotalScore);
            };

            facebookButton.Click += (o, e) =>
            {
                menu.Click(facebookButton);

                DalraNix.GoogleIAPMgr.facebookUs();
            };

            game1Button.Click += (o, e) =>
            {
                menu.Click(game1Button);

                DalraNix.GoogleIAPMgr.playGame(0);
            };

            game2Button.Click += (o, e) =>
            {
                menu.Click(game2Button);

                DalraNix.GoogleIAPMgr.playGame(1);
            };

            game3Button.Click += (o, e) =>
            {
                menu.Click(game3Button);

                DalraNix.GoogleIAPMgr.playGame(2);
            };

            game4Button.Click += (o, e) =>
            {
                menu.Click(game4Button);

                DalraNix.GoogleIAPMgr.playGame(3);
            };

            game5Button.Click += (o, e) =>
            {
                menu.Click(game5Button);

                DalraNix.GoogleIAPMgr.playGame(4);
            };
        }

        #endregion

        #region CreateSummary

        /// <summary>
        /// Builds the next button and the summary widgets, all starting at Alpha 0. ShowSummary
        /// fades them in, and HideSummary fades them out. DrawSummary replaces the value texts from
        /// Summary before every draw.
        /// </summary>
        public void CreateSummary()
        {
            menu.Add(nextButton = CreateButton("UI/Play", "UI/ButtonPlay"));

            // Hides the summary, waits 0.7 seconds for the fade, then NextLevel raises
            // LevelSucceeded.
            nextButton.Click += (o, e) =>
            {
                menu.Click(nextButton);
                HideSummary(0);
                menu.HideButtons(0.7f, 1, () =>
                {
                    NextLevel();
                });
            };

            dialog = new Sprite(SharedContent.LoadTexture("UI/Dialog"))
            {
                Alpha = 0,
                Position = new Vector2(
                    Settings.DesignScreenWidth == 800 ? 400 : 440,
                    240),
            };

            summaryComplete = new Sprite(SharedContent.LoadTexture("UI/LevelComplete"))
            {
                Alpha = 0,
                Position = new Vector2(
                    Settings.DesignScreenWidth == 800 ? 400 : 440,
                    Settings.DesignScreenWidth == 800 ? 50 : 100),
            };

            summaryNewHighscore = new Sprite(SharedContent.LoadTexture("UI/NewHighscore"))
            {
                Alpha = 0,
                Position = new Vector2(
                    Settings.DesignScreenWidth == 800 ? 580 : 620,
                    200),
            };

            summarySeperator = new Sprite(SharedContent.LoadTexture("UI/Seperator"))
            {
                Alpha = 0,
                Position = new Vector2(
                    Settings.DesignScreenWidth == 800 ? 400 : 440,
                    Settings.DesignScreenWidth == 800 ? 300 : 520),
            };

            // Labels are right-aligned at one X and values start 80 to the right. In the 800
            // layout the rows sit at Y 140, 180, 220 and 260, the separator at 300, and the score
            // rows at 340 and 380.
            summaryCollectedBubbles = new TextBlock
            {
                Text = "Fenlatro:",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 340 : 380,
                Y = Settings.DesignScreenWidth == 800 ? 140 : 240,
                Alpha = 0,
                Align = TextBlockAlignment.Right,
            };

            summaryCollectedBubblesValue = new TextBlock
            {
                Text = "5",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 420 : 460,
                Y = Settings.DesignScreenWidth == 800 ? 140 : 240,
                Alpha = 0,
            };

            summaryCollectedCoins = new TextBlock
            {
                Text = "Coins:",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 340 : 380,
                Y = Settings.DesignScreenWidth == 800 ? 180 : 280,
                Alpha = 0,
                Align = TextBlockAlignment.Right,
            };

            summaryCollectedCoinsValue = new TextBlock
            {
                Text = "1000",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 420 : 460,
                Y = Settings.DesignScreenWidth == 800 ? 180 : 280,
                Alpha = 0,
            };

            summarySkillBonus = new TextBlock
            {
                Text = "Skill:",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 340 : 380,
                Y = Settings.DesignScreenWidth == 800 ? 220 : 320,
                Alpha = 0,
                Align = TextBlockAlignment.Right,
            };

            summarySkillBonusValue = new TextBlock
            {
                Text = "5000",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 420 : 460,
                Y = Settings.DesignScreenWidth == 800 ? 220 : 320,
                Alpha = 0,
            };

            summaryTimeBonus = new TextBlock
            {
                Text = "Time:",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 340 : 380,
                Y = Settings.DesignScreenWidth == 800 ? 260 : 360,
                Alpha = 0,
                Align = TextBlockAlignment.Right,
            };

            summaryTimeBonusValue = new TextBlock
            {
                Text = "5000",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 420 : 460,
                Y = Settings.DesignScreenWidth == 800 ? 260 : 360,
                Alpha = 0,
            };

            summaryScore = new TextBlock
            {
                Text = "Score:",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 340 : 380,
                Y = Settings.DesignScreenWidth == 800 ? 340 : 440,
                Alpha = 0,
                Align = TextBlockAlignment.Right,
            };

            summaryScoreValue = new TextBlock
            {
                Text = "19276",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 420 : 460,
                Y = Settings.DesignScreenWidth == 800 ? 340 : 440,
                Alpha = 0,
            };

            summaryHighscore = new TextBlock
            {
                Text = "Highscore:",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 340 : 380,
                Y = Settings.DesignScreenWidth == 800 ? 380 : 480,
                Alpha = 0,
                Align = TextBlockAlignment.Right,
            };

            summaryHighscoreValue = new TextBlock
            {
                Text = "2893478",
                AutoScale = true,
                BaseScale = 0.8f,
                Font = FontBig,
                Color = Color.White,
                X = Settings.DesignScreenWidth == 800 ? 420 : 460,
                Y = Settings.DesignScreenWidth == 800 ? 380 : 480,
                Alpha = 0
            };

            // Star widget for this run, placed beside the score row. The high rating sits beside
            // the highscore row.
            summaryRating = new Rating
            {
                Texture = SharedContent.LoadTexture("Textures/Star"),
                X = Settings.DesignScreenWidth == 800 ? 580 : 620,
                Y = Settings.DesignScreenWidth == 800 ? 340 : 440,
                Alpha = 0,
            };

            summaryHighRating = new Rating
            {
                Texture = SharedContent.LoadTexture("Textures/Star"),
                AutoScale = true,
                X = Settings.DesignScreenWidth == 800 ? 580 : 620,
                Y = Settings.DesignScreenWidth == 800 ? 380 : 480,
                Alpha = 0
            };
        }

        #endregion

        #region CreateSounds

        /// <summary>
        /// Static, so the setting carries across levels. The sound button toggles it, and every
        /// Play method checks it.
        /// </summary>
        public static bool SoundEnabled = true;

        /// <summary>
        /// Returns before loading anything when sound is off, which leaves every sound field null.
        /// Otherwise it loads the effects from SharedContent and the level music from LevelContent,
        /// and starts the shared song.
        /// </summary>
        public void CreateSounds(LevelData levelData)
        {
            if (SoundEnabled == false)
            {
                return;
            }
            // Both lists hold the same single asset. PlayFenlatroCollideSound picks a random
            // entry, which with one entry is always that asset.
            FenlatroSounds = new List<SoundEffect>();
            FenlatroSounds.Add(SharedContent.Load<SoundEffect>("Audios/Collide"));

            FenlatroCollisionSounds = new List<SoundEffect>();
            FenlatroCollisionSounds.Add(SharedContent.Load<SoundEffect>("Audios/Collide"));

            ClickSound = SharedContent.Load<SoundEffect>("Audios/Click");

            backSound = SharedContent.Load<SoundEffect>("Audios/Back");

            successSound = SharedContent.Load<SoundEffect>("Audios/Success");

            coinSound = SharedContent.Load<SoundEffect>("Audios/Coin");

            growSound = SharedContent.Load<SoundEffect>("Audios/Grow");

            highscoreSound = SharedContent.Load<SoundEffect>("Audios/Highscore");

            scoreSound = SharedContent.Load<SoundEffect>("Audios/Score");

            woodBreakSound = SharedContent.Load<SoundEffect>("Audios/Wood");

            if (!string.IsNullOrEmpty(levelData.BackgroundMusic))
            {
                // Loaded through LevelContent, so it is released when the level is disposed.
                BackgroundMusic = LevelContent.Load<SoundEffect>(levelData.BackgroundMusic);
            }
            // bgMusic is static and loaded only once, through SharedContent, which no level unloads.
            if (bgMusic == null)
            {
                bgMusic = SharedContent.Load<Song>("Audios/bgMusic.ogg");
            }
            if (BackgroundMusic != null)
            {
                backgroundMusicInstance = BackgroundMusic.CreateInstance();
                // Not looped. Update restarts it at random while it is stopped.
                backgroundMusicInstance.IsLooped = false;
            }
            if (bgMusic != null)
            {
                PlayBgMusic();
            }
        }

        #endregion

        #region CreateCamera

        /// <summary>
        /// Centers the camera on the first startup bubble's start point, or on the origin when
        /// there is none. It sets the zoom limits from the back buffer width and the camera bounds
        /// from the level data.
        /// </summary>
        public void CreateCamera(LevelData levelData)
        {
            Vector2 center = levelData.Startups.Length > 0 ? levelData.Startups[0].Start : Vector2.Zero;

            Camera = new ScreenCamera(GraphicsDevice, ScreenCameraCoordinate.Top);
            Camera.Input.Enabled = false;
            // For an 800-wide back buffer MaxZoom equals GameSettings.InvertWorldScale. MinZoom is
            // MaxZoom / 2.25, so fully zoomed out the view spans 2.25 times as much world.
            Camera.MaxZoom = GameSettings.InvertWorldScale * MainGame.BackBufferWidth / 800f;
            Camera.MinZoom = Camera.MaxZoom * 1 / 2.25f;
            Camera.Zoom = Camera.MaxZoom;
            // Integer division, so the value is 25.
            Camera.Sensitivity = 1000 / 40;
            CameraBounds = levelData.CameraBounds;

            // Shrinks the bounds by 0.5 units per side: (0, 0) to (40, 20) becomes (0.5, 0.5) to
            // (39.5, 19.5).
            CameraBounds.Min += Vector2.One * 20 / 40;
            CameraBounds.Max -= Vector2.One * 20 / 40;

            // The position is clamped at once so the first frame starts inside the bounds. FlyTo
            // then sets the target to the same clamped point.
            Camera.Position = ClampCameraPosition(center);
            FlyTo(center);
            // Sets only the zoom goal. Scale is computed from the current zoom, which is still
            // MaxZoom.
            ZoomTo(40);
            Scale = Camera.Zoom / 40;
        }

        #endregion

        #region CreateWorld

        /// <summary>
        /// Builds the physics world and every level object from LevelData, then the ending basket.
        /// Objects are created in the order polygons, surfaces, coins, hearts, circles, rectangles,
        /// then bubbles and ropes.
        /// </summary>
        public void CreateWorld(LevelData levelData)
        {
            // These are static Farseer settings, so they apply to every World, not only this one.
            FarseerPhysics.Common.Settings.VelocityIterations = 5;
            FarseerPhysics.Common.Settings.PositionIterations = 3;

            WorldBounds = levelData.WorldBounds;
            // Grows the world bounds by 2.5 units per side.
            WorldBounds.Min -= Vector2.One * 100 / 40;
            WorldBounds.Max += Vector2.One * 100 / 40;

            World = new World(Vector2.UnitY * Gravity);

            foreach (LevelPolygon polygon in levelData.Polygons)
            {
                CreatePolygon(polygon);
            }

            foreach (LevelSurface surface in levelData.Surfaces)
            {
                CreateSurface(surface);
            }

            foreach (Vector2 p in levelData.Coins)
            {
                CreateCoin(p);
            }

            foreach (Vector2 p in levelData.Hearts)
            {
                CreateHeart(p);
            }

            foreach (LevelCircle circle in levelData.Circles)
            {
                CreateCircle(circle);
            }

            foreach (LevelRectangle rect in levelData.Rectangles)
            {
                CreateRectangle(rect);
            }

            foreach (LevelBubble bubble in levelData.Ropes)
            {
                // Type 0 is a free sleeping bubble, 15 a bubble made with type 1 and the given
                // weight, and 14 a rope with nothing attached. Any other type is a rope carrying a
                // bundled bubble.
                if (bubble.Type == 0)
                {
                    CreateSleepedBubble(bubble.Start);
                }
                else if (bubble.Type == 15)
                {
                    CreateBlackBubble(bubble.Start, bubble.Weight);
                }
                else if (bubble.Type == 14)
                {
                    Rope rope = CreateRope(bubble.Start, bubble.End);
                    // Both rope kinds get a maximum bubble weight of 1.
                    rope.MaxBubbleWeight = 1;
                }
                else
                {
                    Rope rope = CreateRope(bubble.Start, bubble.End);
                    rope.MaxBubbleWeight = 1;
                    CreateBundledBubble(rope);
                }
            }

            // True unless Start and End are both zero, so a basket exists for any ending location
            // other than the zero pair.
            if (levelData.EndingLocation.Start != levelData.EndingLocation.End || levelData.EndingLocation.Start != Vector2.Zero)
            {
                EndingBasket = CreateBasket(levelData.EndingLocation.Start, levelData.EndingLocation.End);
            }
        }

        #endregion

        /// <summary>
        /// Buttons start disabled and invisible at (-1000, -1000) by default; the Menu show calls
        /// place and enable them. Their hit bounds are centered on Position and sized from the
        /// background texture, so a 128x64 background gives (-64, -32, 128, 64).
        /// </summary>
        public Button CreateButton(string texture, string background, float X = -1000, float Y = -1000)
        {
            Texture2D backgroundTexture = SharedContent.LoadTexture(background);
            return new Button(Input)
            {
                Position = new Vector2(X, Y),
                Alpha = 0,
                Enabled = false,
                Background = new Sprite(backgroundTexture),
                Foreground = new Sprite(SharedContent.LoadTexture(texture)),
                ForegroundColor = new Color(86, 53, 0),
                Bounds = new Rectangle(-backgroundTexture.Width / 2, -backgroundTexture.Height / 2, backgroundTexture.Width, backgroundTexture.Height),
            };
        }

        /// <summary>
        /// Fills the ambient sprite and animation lists for the effect named in LevelData. Each
        /// known name adds one sprite and one endlessly repeating position tween per iteration.
        /// </summary>
        public void CreateLevelEffect(string effects)
        {
            levelAnimationSprite = new List<Sprite>();
            levelAnimationList = new List<Animation>();

            // Up to 20 sprites per effect. An unknown or empty effect name hits the else branch on
            // the first pass and breaks, leaving both lists empty.
            for (int i = 0; i < 20; i++)
            {
                Sprite sprite = null;
                // string.Compare is case-sensitive here, so the name must match exactly, backslash
                // included.
                if (string.Compare(effects, @"Effects\Leaf") == 0)
                {
                    shouldRotate = true;
                    levelAnimationSprite.Add(sprite = new Sprite(SharedContent.LoadTexture("Palette/31"))
                    {
                        Position = new Vector2(Random.Next(0, 1136), -20),
                        Color = Color.Yellow,
                        Scale = new Vector2(0.2f, 0.2f)
                    });

                    // Each sprite waits a random 0 to 19 before starting, then loops with a repeat
                    // count of float.MaxValue. Leaves fall from Y -20 to 700 while drifting left
                    // 10 to 199 pixels, over 3 to 5 seconds.
                    SequentialAnimation levelAni = new SequentialAnimation(
                        new DelayAnimation(Random.Next(0, 20)),
                        new TweenAnimation<Vector2>()
                        {
                            From = sprite.Position,
                            To = new Vector2(sprite.Position.X - Random.Next(10, 200), 700),
                            Duration = TimeSpan.FromSeconds(Random.Next(3, 6)),
                            Curve = Curves.Sin,
                            Repeat = float.MaxValue,
                            TargetProperty = "Position",
                            Target = sprite,
                        });
                    levelAni.Play();
                    levelAnimationList.Add(levelAni);
                }
                else if (string.Compare(effects, @"Effects\Rain") == 0)
                {
                    shouldRotate = false;
                    levelAnimationSprite.Add(sprite = new Sprite(SharedContent.LoadTexture("Textures/Rain"))
                    {
                        Position = new Vector2(Random.Next(0, 1136), -100),
                        Color = Color.White,
                        Rotation = 90,
                    });

                    // Rain streaks fall from Y -100 to 640 in 0.6 seconds, drifting left 10 to 199
                    // pixels.
                    SequentialAnimation levelAni = new SequentialAnimation(
                        new DelayAnimation(Random.Next(0, 20)),
                        new TweenAnimation<Vector2>()
                        {
                            From = sprite.Position,
                            To = new Vector2(sprite.Position.X - Random.Next(10, 200), 640),
                            Duration = TimeSpan.FromSeconds(0.6),
                            Curve = Curves.Sin,
                            Repeat = float.MaxValue,
                            TargetProperty = "Position",
                            Target = sprite,
                        });
                    levelAni.Play();
                    levelAnimationList.Add(levelAni);
                }
                else if (string.Compare(effects, @"Effects\Wind") == 0)
                {
                    shouldRotate = false;
                    // Mist starts at a random point and sweeps toward a random point near the left
                    // edge in 0.5 seconds, with alpha 0.1 to 0.5.
                    levelAnimationSprite.Add(sprite = new Sprite(SharedContent.LoadTexture("Textures/Mist"))
                    {
                        Position = new Vector2(Random.Next(0, 1080), Random.Next(-100, 600)),
                        Color = Color.White,
                        Scale = new Vector2(4, 4),
                        Alpha = Random.Next(1, 6) / 10f,
                    });

                    SequentialAnimation levelAni = new SequentialAnimation(
                        new DelayAnimation(Random.Next(0, 20)),
                        new TweenAnimation<Vector2>()
                        {
                            From = sprite.Position,
                            To = new Vector2(Random.Next(0, 200), Random.Next(0, 640)),
                            Duration = TimeSpan.FromSeconds(0.5),
                            Curve = Curves.Sin,
                            Repeat = float.MaxValue,
                            TargetProperty = "Position",
                            Target = sprite,
                        });
                    levelAni.Play();
                    levelAnimationList.Add(levelAni);
                }
                else if (string.Compare(effects, @"Effects\Snow") == 0)
                {
                    shouldRotate = true;
                    levelAnimationSprite.Add(sprite = new Sprite(SharedContent.LoadTexture("Textures/Snowflake"))
                    {
                        Position = new Vector2(Random.Next(0, 1136), -20),
                        Color = Color.White,
                        Scale = Vector2.One * (Random.Next(2, 5) / 10f),
                    });

                    SequentialAnimation levelAni = new SequentialAnimation(
                        new DelayAnimation(Random.Next(0, 20)),
                        new TweenAnimation<Vector2>()
                        {
                            From = sprite.Position,
                            To = new Vector2(sprite.Position.X - Random.Next(10, 200), 700),
                            Duration = TimeSpan.FromSeconds(Random.Next(3, 6)),
                            Curve = Curves.Sin,
                            Repeat = float.MaxValue,
                            TargetProperty = "Position",
                            Target = sprite,
                        });
                    levelAni.Play();
                    levelAnimationList.Add(levelAni);
                }
                else if (string.Compare(effects, @"Effects\Evil") == 0)
                {
                    shouldRotate = true;
                    // Dark dust rises from Y 650 by 80 to 449 pixels, with a sideways shift of -30
                    // to 29, over 3 or 4 seconds.
                    levelAnimationSprite.Add(sprite = new Sprite(SharedContent.LoadTexture("Textures/Dust"))
                    {
                        Position = new Vector2(Random.Next(0, 1136), 650),
                        Color = Color.Black,
                        Scale = Vector2.One * (Random.Next(2, 5) / 10f),
                        Alpha = Random.Next(5, 10) / 10f,
                    });

                    SequentialAnimation levelAni = new SequentialAnimation(
                        new DelayAnimation(Random.Next(0, 20)),
                        new TweenAnimation<Vector2>()
                        {
                            From = sprite.Position,
                            To = new Vector2(sprite.Position.X + Random.Next(-30, 30), sprite.Position.Y - Random.Next(80, 450)),
                            Duration = TimeSpan.FromSeconds(Random.Next(3, 5)),
                            Curve = Curves.Sin,
                            Repeat = float.MaxValue,
                            TargetProperty = "Position",
                            Target = sprite,
                        });
                    levelAni.Play();
                    levelAnimationList.Add(levelAni);
                }
                else if (string.Compare(effects, @"Effects\Light") == 0)
                {
                    shouldRotate = false;
                    levelAnimationSprite.Add(sprite = new Sprite(SharedContent.LoadTexture("Textures/Light"))
                    {
                        Position = new Vector2(Random.Next(0, 1136), 20),
                        Color = Color.White,
                        Scale = Vector2.One * Random.Next(2, 5),
                        Alpha = Random.Next(5, 10) / 10f,
                    });

                    // Light sprites slide right 10 to 99 pixels over 10 to 19 seconds and keep
                    // their Y.
                    SequentialAnimation levelAni = new SequentialAnimation(
                        new DelayAnimation(Random.Next(0, 20)),
                        new TweenAnimation<Vector2>()
                        {
                            From = sprite.Position,
                            To = new Vector2(sprite.Position.X + Random.Next(10, 100), sprite.Position.Y),
                            Duration = TimeSpan.FromSeconds(Random.Next(10, 20)),
                            Curve = Curves.Sin,
                            Repeat = float.MaxValue,
                            TargetProperty = "Position",
                            Target = sprite,
                        });
                    levelAni.Play();
                    levelAnimationList.Add(levelAni);

                    // The light effect stops after index 5, so it makes 6 sprites instead of 20.
                    if (i == 5) break;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Creates the bubble for startup entry i and pushes it along its start-to-end vector. The
        /// i++ changes only the local copy, so the caller picks the next index.
        /// </summary>
        private void CreateStartupBubbles(LevelData levelData, int i)
        {
            if (i < levelData.Startups.Length)
            {
                LevelBubble startup = levelData.Startups[i++];
                Bubble bubble = CreateBubble(startup.Start, startup.Type, startup.Weight);

                // The impulse is a fifth of the start-to-end vector. For start (0, 0) and end (10,
                // -5) it is (2, -1).
                Vector2 impulse = (startup.End - startup.Start) * 0.2f;
                bubble.Body.ApplyLinearImpulse(ref impulse);

                if (FocusedObject == null)
                {
                    // Focus is taken only while the left button is up and nothing else is focused.
                    if (Mouse.GetState().LeftButton == ButtonState.Released)
                    {
                        FocusedObject = bubble;
                    }

                }
            }
        }

        /// <summary>
        /// Surfaces, circles and rectangles are kept in lists that Draw walks; DestroyRectangle
        /// removes a rectangle from its list.
        /// </summary>
        public DrawableLineStrip CreateSurface(LevelSurface poly)
        {
            DrawableLineStrip lineStrip = new DrawableLineStrip(this, poly);
            lineStrips.Add(lineStrip);
            return lineStrip;
        }

        public DrawableCircle CreateCircle(LevelCircle circle)
        {
            DrawableCircle c = new DrawableCircle(this, circle);
            circles.Add(c);
            return c;
        }

        public DrawableRectangle CreateRectangle(LevelRectangle rect)
        {
            DrawableRectangle r = new DrawableRectangle(this, rect);
            rectangles.Add(r);
            return r;
        }

        public Basket CreateBasket(Vector2 start, Vector2 end)
        {
            return new Basket(this, start, end);
        }

        /// <summary>
        /// Adds four static edge fixtures along the sides of the rectangle at Min.X, Min.Y, Max.Y
        /// and Max.X. All four get the same restitution and a friction of 20.
        /// </summary>
        public void CreateBorder(BoundingRectangle bounds)
        {
            Fixture border;

            List<Vertices> vertices = new List<Vertices>(4);

            border = FixtureFactory.CreateEdge(World, new Vector2(bounds.Min.X, bounds.Min.Y), new Vector2(bounds.Min.X, bounds.Max.Y));
            border.Body.BodyType = BodyType.Static;
            border.Body.LinearDamping = 0;
            border.Body.AngularDamping = 0;
            border.Restitution = 0.020572f;
            border.Friction = 2 * 10;

            border = FixtureFactory.CreateEdge(World, new Vector2(bounds.Min.X, bounds.Min.Y), new Vector2(bounds.Max.X, bounds.Min.Y));
            border.Body.BodyType = BodyType.Static;
            border.Body.LinearDamping = 0;
            border.Body.AngularDamping = 0;
            border.Restitution = 0.020572f;
            border.Friction = 2 * 10;

            border = FixtureFactory.CreateEdge(World, new Vector2(bounds.Max.X, bounds.Max.Y), new Vector2(bounds.Min.X, bounds.Max.Y));
            border.Body.BodyType = BodyType.Static;
            border.Body.LinearDamping = 0;
            border.Body.AngularDamping = 0;
            border.Restitution = 0.020572f;
            border.Friction = 2 * 10;

            border = FixtureFactory.CreateEdge(World, new Vector2(bounds.Max.X, bounds.Max.Y), new Vector2(bounds.Max.X, bounds.Min.Y));
            border.Body.BodyType = BodyType.Static;
            border.Body.LinearDamping = 0;
            border.Body.AngularDamping = 0;
            border.Restitution = 0.020572f;
            border.Friction = 2 * 10;
        }

        /// <summary>
        /// Uses a rope length of 5.
        /// </summary>
        public Balloon CreateBallon(Vector2 position)
        {
            return new Balloon(this, position, 5);
        }

        public Balloon CreateBallon(Vector2 position, float ropeLength)
        {
            return new Balloon(this, position, ropeLength);
        }

        /// <summary>
        /// Nothing here keeps the polygon in a list. Draw reaches polygons through fixture
        /// UserData.
        /// </summary>
        public DrawablePolygon CreatePolygon(LevelPolygon polygon)
        {
            return new DrawablePolygon(this, polygon);
        }

        public Coin CreateCoin(Vector2 position)
        {
            return new Coin(this, position, false);
        }

        /// <summary>
        /// A heart is a Coin built with the flag set to true. FailureConditionSatisfied counts each
        /// heart as one reachable target.
        /// </summary>
        public Coin CreateHeart(Vector2 position)
        {
            return new Coin(this, position, true);
        }

        /// <summary>
        /// Every bubble made here is added to WorldObjects, which drives its update, drawing and
        /// the nearest-bubble searches.
        /// </summary>
        public Bubble CreateBubble(Vector2 position)
        {
            Bubble bubble = new Bubble(this, position);
            WorldObjects.Add(bubble);
            return bubble;
        }

        public Bubble CreateBubble(Vector2 position, int type, int weight)
        {
            Bubble bubble = new Bubble(this, position);
            bubble.CreateBubble(type, weight);
            WorldObjects.Add(bubble);
            return bubble;
        }

        public Rope CreateRope(Vector2 start, Vector2 end)
        {
            return new Rope(this, start, end);
        }

        /// <summary>
        /// Created at the origin, then passed with its radius to rope.Attach and tied to the rope
        /// with Bundle.
        /// </summary>
        public Bubble CreateBundledBubble(Rope rope)
        {
            var bubble = CreateBubble(Vector2.Zero);
            rope.Attach(bubble.Body, bubble.Radius);
            bubble.Bundle(rope);
            return bubble;
        }

        /// <summary>
        /// Sleep state makes it a candidate for the sleeping-bubble searches and for the success
        /// and failure checks.
        /// </summary>
        private Bubble CreateSleepedBubble(Vector2 position)
        {
            var bubble = CreateBubble(position);
            bubble.State = BubbleState.Sleep;
            return bubble;
        }

        private Bubble CreateBlackBubble(Vector2 position, int weight)
        {
            var bubble = CreateBubble(position);
            bubble.CreateBubble(1, weight);
            return bubble;
        }

        /// <summary>
        /// Makes five dust sprites at the screen position of a world point. Each flies 20 to 99
        /// pixels per axis in a fixed direction over 0.3 seconds, and its alpha is set to 0 when
        /// its tween completes. Each call replaces the previous dust lists.
        /// </summary>
        public void CreateDust(Texture2D texture, Vector2 position, int amount, DrawableRectangle rectangle)
        {
            woodAnimationSprite = new List<Sprite>();
            woodAnimationList = new List<Animation>();

            for (int i = 0; i < 5; i++)
            {
                var sprite = new Sprite(SharedContent.LoadTexture("Palette/1.Dust"))
                {
                    Position = WorldToScreen(position),
                    Rotation = Random.Next(0, 360),
                    Scale = Vector2.One * 0.2f,
                };
                woodAnimationSprite.Add(sprite);
                Vector2 to = new Vector2(0, 0);

                if (i == 0)
                {
                    to = new Vector2(sprite.Position.X - Random.Next(20, 100), sprite.Position.Y + Random.Next(20, 100));
                }
                else if (i == 1)
                {
                    to = new Vector2(sprite.Position.X - Random.Next(20, 100), sprite.Position.Y - Random.Next(20, 100));
                }
                else if (i == 2)
                {
                    to = new Vector2(sprite.Position.X - Random.Next(20, 100), sprite.Position.Y + Random.Next(20, 100));
                }
                else if (i == 3)
                {
                    to = new Vector2(sprite.Position.X + Random.Next(20, 100), sprite.Position.Y - Random.Next(20, 100));
                }
                else if (i == 4)
                {
                    to = new Vector2(sprite.Position.X + Random.Next(20, 100), sprite.Position.Y + Random.Next(20, 100));
                }

                woodDisappear = new SequentialAnimation(
                    new TweenAnimation<Vector2>()
                    {
                        From = sprite.Position,
                        To = to,
                        Duration = TimeSpan.FromSeconds(0.3),
                        Curve = Curves.Sin,
                        Repeat = 1,
                        TargetProperty = "Position",
                        Target = sprite,
                    });

                woodDisappear.Completed += (o, e) =>
                {
                    sprite.Alpha = 0;
                };
                woodDisappear.Play();

                woodAnimationList.Add(woodDisappear);
            }
        }

        #endregion

        #region Destroy Contents

        /// <summary>
        /// The body is only queued for removal, but the rectangle stops being drawn at once.
        /// </summary>
        public void DestroyRectangle(DrawableRectangle rectangle)
        {
            DestroyBody(rectangle.Body);
            rectangles.Remove(rectangle);
        }

        /// <summary>
        /// Removes the bubble from WorldObjects and from the focus and selection at once. Its body
        /// is queued until after the next physics step. A particle burst is then played at its
        /// position.
        /// </summary>
        public void DestroyBubble(Bubble bubble)
        {
            DestroyBody(bubble.Body);
            WorldObjects.Remove(bubble);

            if (FocusedObject == bubble)
            {
                FocusedObject = null;
            }

            if (SelectedObject == bubble)
            {
                SelectedObject = null;
            }

            // Built once: 100 emission, speed 6 to 10, size 0.3 to 0.7 shrinking to 0, with a
            // force of 10 along +Y pulling the particles down the screen.
            if (bubbleDestroyEffect == null)
            {
                bubbleDestroyEffect = new ParticleEffect(false, 128)
                {
                    Texture = LevelContent.Load<Texture2D>("Textures/TinyBall"),
                    BlendState = BlendState.AlphaBlend,
                    Duration = 0.5f,
                    Emitter = new SphereEmitter()
                    {
                        Radiate = true,
                    },
                    Emission = 100,
                    Speed = new Range<float>(6.0f, 10.0f),
                    Size = new Range<float>(0.3f, 0.7f),
                };
                bubbleDestroyEffect.Controllers.Add(new SizeController()
                {
                    EndSize = 0,
                });
                bubbleDestroyEffect.Controllers.Add(new ForceController()
                {
                    Force = Vector3.UnitY * 10
                });
            }

            // Black bubbles burst in black and all others in (255, 200, 0).
            bubbleDestroyEffect.Color = !bubble.IsBlack ? new Color(255, 200, 0) : Color.Black;
            ((SphereEmitter)bubbleDestroyEffect.Emitter).Radius = bubble.Radius;
            // The second argument is 10 times the bubble's weight, so a weight-3 bubble passes 30.
            bubbleDestroyEffect.Trigger(new Vector3(bubble.Position, 10), 10 * bubble.Weight);
        }

        /// <summary>
        /// Returns true only the first time a body is queued. A null body or one already queued
        /// returns false, so callers can tell whether they made the request.
        /// </summary>
        public bool DestroyBody(Body body)
        {
            if (body != null && !deletedBodies.Contains(body))
            {
                deletedBodies.Add(body);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignores null and duplicates, like DestroyBody, but reports nothing.
        /// </summary>
        public void DestroyJoint(Joint joint)
        {
            if (joint != null && !deletedJoints.Contains(joint))
            {
                deletedJoints.Add(joint);
            }
        }

        #endregion

        #region Schedule

        /// <summary>
        /// The action runs at the start of the next Update, after InputControl.Update, and is then
        /// dropped. An action must not call Schedule itself, because adding to the list while it is
        /// enumerated throws InvalidOperationException.
        /// </summary>
        public void Schedule(Action action)
        {
            scheduledActions.Add(action);
        }

        #endregion

        #region Camera Control

        /// <summary>
        /// Clamping uses the current Camera.Zoom, not the zoom goal.
        /// </summary>
        public void FlyTo(Vector2 position)
        {
            targetCameraPosition = ClampCameraPosition(position);
        }

        public void ZoomTo(float zoom)
        {
            targetCameraZoom = ClampCameraZoom(zoom);
        }

        /// <summary>
        /// Keeps the camera center far enough from the bounds for the whole view to fit. At an
        /// 800x480 viewport and zoom 40 the half view is 10 by 6 units, so with bounds starting at
        /// (0.5, 0.5) the center stays at or beyond (10.5, 6.5).
        /// </summary>
        private Vector2 ClampCameraPosition(Vector2 position)
        {
            Vector2 clippedSize = new Vector2(GraphicsDevice.Viewport.Width * 0.5f / Camera.Zoom, GraphicsDevice.Viewport.Height * 0.5f / Camera.Zoom);

            if (position.X < CameraBounds.Min.X + clippedSize.X)
            {
                position.X = CameraBounds.Min.X + clippedSize.X;
            }
            else if (position.X > CameraBounds.Max.X - clippedSize.X)
            {
                position.X = CameraBounds.Max.X - clippedSize.X;
            }

            if (position.Y < CameraBounds.Min.Y + clippedSize.Y)
            {
                position.Y = CameraBounds.Min.Y + clippedSize.Y;
            }
            else if (position.Y > CameraBounds.Max.Y - clippedSize.Y)
            {
                position.Y = CameraBounds.Max.Y - clippedSize.Y;
            }

            return position;
        }

        /// <summary>
        /// Sets only a lower limit, the zoom at which the bounds exactly fill the viewport on each
        /// axis. With an 800x480 viewport and bounds 39 by 19 units, the limits are about 20.5 and
        /// 25.3, so the zoom ends at least 25.3. The upper limit comes from Camera.MaxZoom in
        /// Update.
        /// </summary>
        private float ClampCameraZoom(float zoom)
        {
            // clamp smallest zoom according to camera bound.
            if (zoom < GraphicsDevice.Viewport.Width / (CameraBounds.Max.X - CameraBounds.Min.X))
            {
                zoom = GraphicsDevice.Viewport.Width / (CameraBounds.Max.X - CameraBounds.Min.X);
            }

            if (zoom < GraphicsDevice.Viewport.Height / (CameraBounds.Max.Y - CameraBounds.Min.Y))
            {
                zoom = GraphicsDevice.Viewport.Height / (CameraBounds.Max.Y - CameraBounds.Min.Y);
            }

            return zoom;
        }

        /// <summary>
        /// Converts a screen point to world units with the same math as the Vector2 overload.
        /// </summary>
        public Vector2 ScreenToWorld(Point point)
        {
            return ScreenToWorld(new Vector2(point.X, point.Y));
        }

        /// <summary>
        /// Makes the point relative to the viewport center, scales it by 1 / zoom and adds the
        /// camera position. With an 800x480 viewport, zoom 40 and the camera at (10, 6), screen
        /// (600, 240) becomes world (15, 6).
        /// </summary>
        public Vector2 ScreenToWorld(Vector2 position)
        {
            position.X -= GraphicsDevice.Viewport.Width / 2;
            position.Y -= GraphicsDevice.Viewport.Height / 2;
            return position / Camera.Zoom + Camera.Position;
        }

        /// <summary>
        /// Inverse of ScreenToWorld: world (15, 6) with the same camera returns screen (600, 240).
        /// </summary>
        public Vector2 WorldToScreen(Vector2 position)
        {
            position = (position - Camera.Position) * Camera.Zoom;
            position.X += GraphicsDevice.Viewport.Width / 2;
            position.Y += GraphicsDevice.Viewport.Height / 2;
            return position;
        }

        #endregion

        #region Success and Failure

        /// <summary>
        /// Needs the rescue target met, plus either five idle seconds or no sleeping non-black
        /// bubble left. With a target of 5 and 5 rescued while one sleeping bubble remains, it
        /// becomes true once the mouse has stayed up for 5 seconds.
        /// </summary>
        protected virtual bool SuccessConditionSatisfied()
        {
            return RescuedBubbles >= LevelData.TargetBubblesToRescue && (NoInputForAWhile || FindNearestSleepingBubble(Vector2.Zero) == null);
        }

        /// <summary>
        /// Adds the weights of all non-black bubbles still in WorldObjects to the number of hearts.
        /// The level fails if that total is below the target or if no non-black bubble is asleep.
        /// For a target of 5, remaining weights 2 and 1 and one heart give 4, so it fails.
        /// </summary>
        protected virtual bool FailureConditionSatisfied()
        {
            if (!StartupBubblesCreated)
            {
                return false;
            }

            int TotalTargetCount = 0;
            bool hasSleepingBubble = false;
            foreach (IGameObject obj in WorldObjects)
            {
                var b = obj as Bubble;
                if (b != null && !b.IsBlack)
                {
                    if (b.State == BubbleState.Sleep)
                    {
                        hasSleepingBubble = true;
                    }

                    TotalTargetCount += b.Weight;
                }
            }

            TotalTargetCount += LevelData.Hearts.Length;

            if (TotalTargetCount < LevelData.TargetBubblesToRescue || !hasSleepingBubble)
            {
                return true;
            }

            // A timeout fails the level only when FailWhenTimeout is set, and only after the
            // checks above have passed.
            if (FailWhenTimeout)
            {
                return TimeRemaining < TimeSpan.Zero;
            }

            return false;
        }

        /// <summary>
        /// Builds the score and rating from the run. For 6 rescued, 4 coins, 30 seconds and 4 jumps
        /// the result is Bubbles 3000, Coins 200, Time 50000 / 50 = 1000 and Skill 2000. With
        /// startup weights totaling 8 (6 &gt;= 4.8) and 5 coin spots (4 &gt;= 3), the rating is 3
        /// stars.
        /// </summary>
        protected virtual LevelSummary ComputeSummary()
        {

            int rating = 1;
            int totalStartupWeight = 0;
            foreach (LevelBubble startup in LevelData.Startups)
            {
                totalStartupWeight += startup.Weight;
            }

            if (RescuedBubbles >= totalStartupWeight * 0.6f)
            {
                rating++;
            }

            if (Coins >= LevelData.Coins.Length * 0.6f)
            {
                rating++;
            }

            return new LevelSummary()
            {
                Bubbles = (int)(RescuedBubbles * ScoreBubbleMultiplier),
                Coins = (int)(Coins * ScoreCoinMultiplier),
                Time = (int)(50000 / (20 + TimeUsed.TotalSeconds)),
                Skill = 10000 / (1 + TotalJumps),
                Rating = rating,
                Highscore = MainGame.GetLevelHighScore(LevelData.Index),
                HighRating = MainGame.GetLevelRating(LevelData.Index),
            };
        }

        #endregion

        #region On Succeeded / On Failed

        /// <summary>
        /// Switches to Succeeded, locks input, slows the camera to MinCameraSpeed and focuses the
        /// ending basket. A MenuLevel just proceeds to the next level when the animation ends.
        /// Other levels show the summary, unlock the next level and request an ad.
        /// </summary>
        protected virtual void OnSucceeded()
        {
            if (!(this is MenuLevel))
            {
                pauseButton.Enabled = false;
            }

            if (successSound != null && !(this is MenuLevel) && SoundEnabled)
            {
                successSound.Play();
            }
            introGoal.Alpha = 0;
            introTitle.Alpha = 0;

            State = LevelState.Succeeded;
            InputControl.Input.Enabled = false;
            CameraSpeed = MinCameraSpeed;
            FocusedObject = EndingBasket;

            // Moves EndingBasketVerticalOffset by -50 over 12 seconds, which Update feeds into the
            // camera target.
            TweenAnimation<float> tweenAnimation = new TweenAnimation<float>()
            {
                By = -50,
                Curve = Curves.Smooth,
                Duration = TimeSpan.FromSeconds(12),
                Target = this,
                TargetProperty = "EndingBasketVerticalOffset",
            };

            transitionAnimation = new TweenAnimation<float>()
            {
                To = 1,
                Curve = Curves.Sin,
                Duration = TimeSpan.FromSeconds(ScreenTransitionDuration),
                Target = this,
                TargetProperty = "Transition",
            };

            // With a basket, there is a 2 second delay before the basket tween runs. Without one,
            // there is a 0.8 second delay before the transition to 1.
            if (EndingBasket != null && !(this is MenuLevel))
            {
                successAnimation = new SequentialAnimation(new DelayAnimation(2), tweenAnimation);
            }
            else
            {
                successAnimation = new SequentialAnimation(new DelayAnimation(0.8f), transitionAnimation);
            }

            if (this is MenuLevel)
            {
                successAnimation.Completed += (o, e) =>
                {
                    NextLevel();
                };
            }

            successAnimation.Play();

            if (!(this is MenuLevel))
            {
                // The summary starts at once without a basket, or after 2.5 seconds with one.
                ShowSummary(EndingBasket == null ? 0 : ScreenTransitionDuration, ComputeSummary());

                MainGame.UnlockNextLevel();

                BubblesGameAndroid.ChartBoostHelper.showAd();
            }
        }

        /// <summary>
        /// Switches to Failed, locks input, zeroes the timer, and after 1 second fades the
        /// transition from 0 to 1 over 2.5 seconds. Restart then raises LevelFailed about 3.5
        /// seconds after failing.
        /// </summary>
        protected virtual void OnFailed()
        {
            State = LevelState.Failed;
            InputControl.Input.Enabled = false;
            pauseButton.Enabled = false;
            CameraSpeed = MinCameraSpeed;
            TimeRemaining = TimeSpan.Zero;

            transitionAnimation = new TweenAnimation<float>()
            {
                From = 0,
                To = 1,
                Curve = Curves.Sin,
                Duration = TimeSpan.FromSeconds(ScreenTransitionDuration),
                Target = this,
                TargetProperty = "Transition",
            };

            failureAnimation = new SequentialAnimation(
                new DelayAnimation(1),
                transitionAnimation);

            failureAnimation.Completed += (o, e) =>
            {
                Restart();
            };

            failureAnimation.Play();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Unloads only LevelContent, which holds the level music and the burst particle texture.
        /// Shared content stays loaded.
        /// </summary>
        public void Dispose()
        {
            LevelContent.Unload();
        }

        #endregion

        #region Transitions

        /// <summary>
        /// Tweens Transition from its current value to 0 over 2.5 seconds. Resume and closing the
        /// pause menu by Escape use it.
        /// </summary>
        public void TransiteIn()
        {
            transitionAnimation = new TweenAnimation<float>()
            {
                To = 0,
                Curve = Curves.Sin,
                Duration = TimeSpan.FromSeconds(ScreenTransitionDuration),
                Target = this,
                TargetProperty = "Transition",
            };

            transitionAnimation.Play();
        }

        /// <summary>
        /// Fades the intro texts out over 0.5 seconds and Transition to 0 over 1.25 seconds, all at
        /// once. The pause menu starts it when opening.
        /// </summary>
        public void TransiteOut()
        {
            transitionAnimation = new LayeredAnimation(
                new TweenAnimation<float>()
                {
                    To = 0,
                    Curve = Curves.Exponential,
                    Duration = TimeSpan.FromSeconds(0.5),
                    Target = introGoal,
                    TargetProperty = "Alpha",
                },
                new TweenAnimation<float>()
                {
                    To = 0,
                    Curve = Curves.Exponential,
                    Duration = TimeSpan.FromSeconds(0.5),
                    Target = introTitle,
                    TargetProperty = "Alpha",
                },
                new TweenAnimation<float>()
                {
                    To = 0,
                    Curve = Curves.Sin,
                    Duration = TimeSpan.FromSeconds(ScreenTransitionDuration / 2),
                    Target = this,
                    TargetProperty = "Transition",
                });

            transitionAnimation.Play();
        }

        #endregion

        #region Update

        /// <summary>
        /// Returns false, so the back handling in Update reacts only to ExitButtonDown.
        /// </summary>
        public bool GamePadBackPressed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Runs one frame in a fixed order: music, input, scheduled actions, back handling,
        /// animations, idle timers, camera, timers with success and failure checks, object updates,
        /// physics step, deferred deletions, balloons and ambient animations. Deletions run after
        /// the step, and ExitButtonDown is cleared near the end.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            // While the level music plays, its volume follows SoundEnabled. While it is stopped,
            // each frame has a 1 in 800 chance to restart it, about every 13 seconds on average at
            // 60 frames per second.
            if (backgroundMusicInstance != null)
            {
                if (backgroundMusicInstance.State == SoundState.Playing)
                {
                    if (SoundEnabled)
                    {
                        backgroundMusicInstance.Volume = 1.0f;
                    }
                    else
                    {
                        backgroundMusicInstance.Volume = 0.0f;
                    }
                }
                else if (Random.Next(800) == 0 && SoundEnabled)
                {
                    backgroundMusicInstance.Play();
                }
            }

            // Closes a visible purchase overlay and re-enables input once the Guide is no longer
            // shown and the game is not a trial.
            if (purchase != null && purchase.Alpha > 0 && !InputControl.Input.Enabled && !Guide.IsVisible && !IsTrialMode)
            {
                purchase.Alpha = 0;
                InputControl.Input.Enabled = true;
                menu.HideButtons(0, 1);
            }
            if (InputControl != null)
            {
                InputControl.Update(gameTime);
            }

            // Scheduled actions run after input, so they see this frame's input state.
            foreach (Action action in scheduledActions)
            {
                action();
            }
            scheduledActions.Clear();

            if (GameSettings.PlayerIndex.HasValue)
            {
                GamePadThisFrame = GamePad.GetState(GameSettings.PlayerIndex.Value);
            }

            if (GamePadBackPressed || ExitButtonDown)
            {
                // While input is enabled, back toggles the pause menu. restartButton.Enabled shows
                // whether that menu is already open.
                if (InputControl.Input.Enabled)
                {
                    ExitButtonDown = false;
                    // Opens the pause menu when it is closed; restartButton being disabled means
                    // it is closed. The resume button gets focus and the transition fades with
                    // TransiteOut.
                    if (restartButton.Enabled == false)
                    {
                        PlayBackSound();
                        Paused = true;
                        pauseButtonDown = true;
                        menu.FocusedButton = resumeButton;
                        menu.ShowButtons(0, 180, 400, 390, new Button[] { restartButton, menuButton, soundButton });
                        TransiteOut();
                    }
                    else if (restartButton.Enabled == true)
                    {
                        PlayBackSound();
                        Paused = false;
                        pauseButtonDown = false;
                        // Hides the pause menu as the pause button does, and keeps the pause button.
                        menu.HideButton(1);
                        menu.HideButton(2);
                        menu.HideButton(3);
                        TransiteIn();
                        // Returning here skips the rest of the frame, so the camera, timers and
                        // physics do not advance on the frame the menu closes.
                        return;
                    }
                }
                else if (summaryComplete.Alpha >= 1 || (purchase != null && purchase.Alpha >= 1))
                {
                    // Back while the summary or the purchase overlay is fully shown hides the
                    // summary and returns to the menu, skipping the rest of the frame.
                    ExitButtonDown = false;
                    PlayBackSound();
                    HideSummary(0);
                    if (ReturnToMenu != null)
                    {
                        ReturnToMenu(this, EventArgs.Empty);
                    }
                    return;
                }
            }

            GamePadLastFrame = GamePadThisFrame;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Advanced whenever it exists, regardless of State.
            if (startupAnimation != null)
            {
                startupAnimation.Update(gameTime);
            }

            // Only the animation for the current state advances. The success and failure sequences
            // run their delays and transitions here, and their Completed handlers raise the level
            // events.
            if (State == LevelState.Succeeded)
            {
                successAnimation.Update(gameTime);
            }
            else if (State == LevelState.Failed)
            {
                failureAnimation.Update(gameTime);
            }
            else if (State == LevelState.Intro)
            {
                introAnimation.Update(gameTime);
            }

            // Reset every frame, so it is true only in frames where the idle timer is over 5
            // seconds.
            NoInputForAWhile = false;
            MouseState mouseState = Mouse.GetState();
            if (mouseState.LeftButton == ButtonState.Released)
            {
                NoInputTimer += dt;
                focusTimer += dt;

                if (NoInputTimer > 5)
                {
                    NoInputForAWhile = true;
                }
            }
            else
            {
                NoInputTimer = 0;
            }

            // try find a sleeping bubble if there's no trace object at present.
            if (FocusedObject == null && focusTimer > 2 && RescuedBubbles < LevelData.TargetBubblesToRescue)
            {
                // Picks the sleeping non-black bubble nearest the camera center. It can return
                // null, which restarts focusTimer through the setter.
                FocusedObject = FindNearestSleepingBubble(Camera.Position);
            }

            // No tracking during Intro, and focusTimer is held at zero while something is focused.
            if (FocusedObject != null && State != LevelState.Intro)
            {
                focusTimer = 0;
                CameraChaseOffsetRelaxTimer += dt;
                // Capped at 0.5, so the offset never goes more than halfway from CameraChaseOffset
                // to (0, CameraOffsetY).
                float progress = Math.Min(CameraChaseOffsetRelaxTimer / Smoothness, 0.5f);

                if (!SuppressAutoTraceForOneFrame)
                {
                    // Because FlyTo replaces the target every frame while tracking, the vertical
                    // offset added below shifts the target by its current value instead of adding
                    // up over frames.
                    FlyTo(FocusedObject.TracePosition + Vector2.Lerp(CameraChaseOffset, Vector2.UnitY * CameraOffsetY, progress));
                }
            }

            SuppressAutoTraceForOneFrame = false;

            // move target camera position.
            targetCameraPosition.Y += EndingBasketVerticalOffset;

            // update camera transform.
            Camera.Zoom += (targetCameraZoom - Camera.Zoom) * Microsoft.Xna.Framework.MathHelper.Min(dt * 5, 1);

            // The zoom is first held above the bounds-derived minimum, then clamped into [MinZoom,
            // MaxZoom]. When the two conflict, the MaxZoom clamp wins.
            Camera.Zoom = ClampCameraZoom(Camera.Zoom);
            Camera.Zoom = MathHelper.Clamp(Camera.Zoom, Camera.MinZoom, Camera.MaxZoom);
            Scale = Camera.Zoom / 40;

            // when position too far from target, move camera closer to target.
            Vector2 delta = targetCameraPosition - Camera.Position;
            float distance = delta.Length();

            // At zoom 40 the allowed gap is 10 units, so a target 15 units away makes the camera
            // jump 5 units at once, leaving 10 for the smooth step below.
            if (distance > 400 / Camera.Zoom)
            {
                delta.Normalize();
                Camera.Position += delta * (distance - 400 / Camera.Zoom);
            }

            Vector2 velocityLead = Vector2.Zero;

            // Leads the camera by a fifth of a focused bubble's velocity: moving at (5, 0), it
            // aims 1 unit ahead.
            if (focusedObject is Bubble)
            {
                velocityLead = ((Bubble)focusedObject).Body.LinearVelocity * 0.2f;
            }

            // Each axis moves 5 * dt of the remaining gap, capped at CameraSpeed * dt. At 60
            // frames per second a 2 unit gap moves about 0.167, under the 2.5 cap; after success
            // the cap drops to about 0.083.
            Camera.X += MathHelper.Clamp((targetCameraPosition.X + velocityLead.X - Camera.X) * dt * 5, -CameraSpeed * dt, CameraSpeed * dt);
            Camera.Y += MathHelper.Clamp((targetCameraPosition.Y + velocityLead.Y - Camera.Y) * dt * 5, -CameraSpeed * dt, CameraSpeed * dt);

            // Clamping again after the move keeps the view inside the bounds even when the step or
            // snap overshoots.
            Camera.Position = ClampCameraPosition(Camera.Position);

            // Half the view size in world units, the same value ClampCameraPosition uses.
            Vector2 clippedSize = new Vector2(GraphicsDevice.Viewport.Width * 0.5f / Camera.Zoom, GraphicsDevice.Viewport.Height * 0.5f / Camera.Zoom);

            ClipBounds.Min.X = Camera.Position.X - clippedSize.X;
            ClipBounds.Min.Y = Camera.Position.Y - clippedSize.Y;
            ClipBounds.Max.X = Camera.Position.X + clippedSize.X;
            ClipBounds.Max.Y = Camera.Position.Y + clippedSize.Y;

            // update particle bounds
            ParticleBounds = ClipBounds;
            ParticleBounds.Min -= Vector2.One * 100 / 40;
            ParticleBounds.Max += Vector2.One * 100 / 40;

            // update timer
            if (State == LevelState.Playing && !Paused)
            {
                // Both timers advance only here, so pausing or ending the level freezes them.
                TimeRemaining -= gameTime.ElapsedGameTime;
                TimeUsed += gameTime.ElapsedGameTime;
                // Success is tested first, so a frame that meets both conditions counts as
                // success. Each handler changes State, which stops these checks in later frames.
                if (SuccessConditionSatisfied())
                {
                    OnSucceeded();
                }
                else if (FailureConditionSatisfied())
                {
                    OnFailed();
                }
            }

            // update world objects
            foreach (IGameObject obj in WorldObjects)
            {
                // Runs even while paused, so objects must check Paused themselves if they should
                // freeze.
                obj.Update(gameTime);
            }

            // physical world

            if (!Paused)
            {
                // The step is capped at 1/30 second, so a 50 ms frame advances physics by only 33
                // ms and long frames slow the game instead of destabilizing it.
                World.Step(Math.Min((float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f, 0.033333335f));
            }

            // Removal happens after the step so that nothing is taken out of the world while it is
            // simulating.
            UpdateDeletions();

            ExitButtonDown = false;
            if (!Paused)
            {
                // Balloons are found through fixture UserData rather than WorldObjects.
                foreach (Body body in World.BodyList)
                {
                    foreach (Fixture fixture in body.FixtureList)
                    {
                        Balloon balloon = fixture.UserData as Balloon;
                        if (balloon != null)
                        {
                            balloon.Update(gameTime);
                        }
                    }
                }
            }

            // The list is created in CreateLevelEffect and is empty when no effect applies.
            if (levelAnimationList.Count > 0)
            {
                foreach (Animation animation in levelAnimationList)
                {
                    animation.Update(gameTime);
                }
            }

            if (woodAnimationList != null && woodAnimationList.Count > 0)
            {
                foreach (Animation animation in woodAnimationList)
                {
                    animation.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Searches sleeping bubbles whose CanJump is set and returns the nearest, or null. Squared
        /// distances avoid square roots, and on a tie the first one found is kept.
        /// </summary>
        public Bubble FindNearestReadyBubble(Vector2 p)
        {
            Bubble result = null;
            float distance = float.MaxValue;

            foreach (IGameObject obj in WorldObjects)
            {
                var b = obj as Bubble;
                if (b != null && b.State == BubbleState.Sleep && b.CanJump)
                {
                    float d = Vector2.DistanceSquared(b.Position, p);
                    if (d < distance)
                    {
                        distance = d;
                        result = b;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when no sleeping non-black bubble is left.
        /// </summary>
        public Bubble FindNearestSleepingBubble(Vector2 p)
        {
            Bubble result = null;
            float distance = float.MaxValue;

            foreach (IGameObject obj in WorldObjects)
            {
                var b = obj as Bubble;
                // Sleeping, non-black bubbles; the success check uses it to tell whether any
                // launchable bubble remains.
                if (b != null && b.State == BubbleState.Sleep && !b.IsBlack)
                {
                    float d = Vector2.DistanceSquared(b.Position, p);
                    if (d < distance)
                    {
                        distance = d;
                        result = b;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the nearest sleeping non-black bubble on one side of the input bubble, or of the
        /// camera center when the input is null. A positive direction accepts bubbles with X at or
        /// right of that point, a negative one at or left of it, and zero accepts any. With no
        /// match the input is returned unchanged, which may be null.
        /// </summary>
        public Bubble FindSleepingBubbleInDirection(Bubble input, float direction)
        {
            Vector2 target = input == null ? Camera.Position : input.Position;

            Bubble result = null;
            float distance = float.MaxValue;

            foreach (IGameObject obj in WorldObjects)
            {
                var b = obj as Bubble;
                if (b != null && b.State == BubbleState.Sleep && !b.IsBlack && b != input)
                {
                    float d = Vector2.DistanceSquared(b.Position, target);
                    if (d < distance && (b.Position.X - target.X) * direction >= 0)
                    {
                        distance = d;
                        result = b;
                    }
                }
            }

            return result ?? input;
        }

        /// <summary>
        /// Considers every bubble, black or awake, and returns null only when WorldObjects holds
        /// none.
        /// </summary>
        public Bubble FindNearestBubble(Vector2 p)
        {
            Bubble result = null;
            float distance = float.MaxValue;

            foreach (IGameObject obj in WorldObjects)
            {
                var b = obj as Bubble;
                if (b != null)
                {
                    float d = Vector2.DistanceSquared(b.Position, p);
                    if (d < distance)
                    {
                        distance = d;
                        result = b;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Items already gone from the world are skipped. Both queues are then cleared, so each
        /// request is handled once.
        /// </summary>
        private void UpdateDeletions()
        {
            foreach (Body body in deletedBodies)
            {
                if (World.BodyList.Contains(body))
                {
                    World.RemoveBody(body);
                }
            }
            deletedBodies.Clear();

            foreach (Joint joint in deletedJoints)
            {
                if (World.JointList.Contains(joint))
                {
                    World.RemoveJoint(joint);
                }
            }
            deletedJoints.Clear();
        }
        #endregion

        #region Summary

        /// <summary>
        /// Plays the score screen on a timeline offset by delay. The dialog appears at +0.2 seconds
        /// and the title at +0.4. The counts follow every 0.4 seconds from +0.6 to +2.6 (bubbles,
        /// coins, skill, time, separator, total), then the highscore at +3.4. The stars come at +3
        /// and +4, and the buttons from +5. The tweens target Summary, whose values DrawSummary
        /// writes into the text blocks.
        /// </summary>
        public void ShowSummary(float delay, LevelSummary summary)
        {
            finalSummary = summary;
            // For Bubbles 3000, Coins 200, Skill 2000 and Time 1000 the total is 6200.
            summary.TotalScore = summary.Bubbles + summary.Coins + summary.Skill + summary.Time;

            Animation scoreCountStart, scoreCountEnd;
            float duration = 0.5f;
            summaryAnimation = new LayeredAnimation(
                new SequentialAnimation(
                    new DelayAnimation(delay + 0.2f),
                    new LayeredAnimation(
                        new TweenAnimation<float>()
                        {
                            Target = dialog,
                            TargetProperty = "Alpha",
                            Duration = TimeSpan.FromSeconds(duration),
                            Curve = Curves.Exponential,
                            To = 1,
                        },
                        new SequentialAnimation(
                            new TweenAnimation<Vector2>()
                            {
                                Target = dialog,
                                TargetProperty = "Scale",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = Vector2.One * 1.02f,
                            },
                            new TweenAnimation<Vector2>()
                            {
                                Target = dialog,
                                TargetProperty = "Scale",
                                Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                Curve = Curves.Sin,
                                To = Vector2.One,
                            })))
                , new LayeredAnimation(
                    new SequentialAnimation(
                        new DelayAnimation(delay + 0.4f),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryComplete,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            },
                            new SequentialAnimation(
                                new TweenAnimation<Vector2>()
                                {
                                    Target = summaryComplete,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One * 1.6f
                                },
                                new TweenAnimation<Vector2>()
                                {
                                    Target = summaryComplete,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One
                                })))
                    , new LayeredAnimation(new SequentialAnimation(
                        scoreCountStart = new DelayAnimation(delay + 0.6f),
                        new LayeredAnimation(
                            new TweenAnimation<int>()
                            {
                                Target = Summary,
                                TargetProperty = "Bubbles",
                                Duration = TimeSpan.FromSeconds(1),
                                From = 0,
                                To = summary.Bubbles,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubbles,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubblesValue,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubbles,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubblesValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            }),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubbles,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubblesValue,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            })
                        )),
                    new SequentialAnimation(
                        new DelayAnimation(delay + 1),
                        new LayeredAnimation(
                            new TweenAnimation<int>()
                            {
                                Target = Summary,
                                TargetProperty = "Coins",
                                Duration = TimeSpan.FromSeconds(1),
                                From = 0,
                                To = summary.Coins
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoins,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoinsValue,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoins,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoinsValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            }),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoins,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoinsValue,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            })
                        ),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 1.4f),
                        new LayeredAnimation(
                            new TweenAnimation<int>()
                            {
                                Target = Summary,
                                TargetProperty = "Skill",
                                Duration = TimeSpan.FromSeconds(1),
                                From = 0,
                                To = summary.Skill
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonus,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonusValue,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonus,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonusValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            }),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonus,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonusValue,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            })
                        ),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 1.8f),
                        new LayeredAnimation(
                            new TweenAnimation<int>()
                            {
                                Target = Summary,
                                TargetProperty = "Time",
                                Duration = TimeSpan.FromSeconds(1),
                                From = 0,
                                To = summary.Time
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonus,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonusValue,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonus,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonusValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            }),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonus,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonusValue,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            })
                        ),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 2.2f),
                        new LayeredAnimation(
                            new TweenAnimation<Vector2>()
                            {
                                Target = summarySeperator,
                                TargetProperty = "Scale",
                                From = new Vector2(0.1f, 1),
                                To = Vector2.One,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Exponential,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySeperator,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            }
                        )),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 2.6f),
                        new LayeredAnimation(
                            new TweenAnimation<int>()
                            {
                                Target = Summary,
                                TargetProperty = "TotalScore",
                                Duration = TimeSpan.FromSeconds(1),
                                From = 0,
                                To = summary.TotalScore
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryScore,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryScoreValue,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryScore,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryScoreValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            }),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryScore,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryScoreValue,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            })
                        ),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 3.4f),
                        new LayeredAnimation(
                            scoreCountEnd = new TweenAnimation<int>()
                            {
                                Target = Summary,
                                TargetProperty = "Highscore",
                                Duration = TimeSpan.FromSeconds(1),
                                From = 0,
                                To = summary.Highscore
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscore,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscoreValue,
                                TargetProperty = "Scale",
                                To = 1.2f,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscore,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscoreValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 1,
                            }),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscore,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscoreValue,
                                TargetProperty = "Scale",
                                To = 1,
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Sin,
                            })
                        ),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 3f),
                        new TweenAnimation<float>()
                        {
                            Target = summaryRating,
                            TargetProperty = "Alpha",
                            Duration = TimeSpan.FromSeconds(duration),
                            Curve = Curves.Exponential,
                            To = 1,
                        }
                        ),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 4f),
                        new TweenAnimation<float>()
                        {
                            Target = summaryHighRating,
                            TargetProperty = "Alpha",
                            Duration = TimeSpan.FromSeconds(duration),
                            Curve = Curves.Exponential,
                            To = 1,
                        }
                        )
                    )
                );

            // A better rating is saved now, before the animation shows it.
            if (summary.Rating > summary.HighRating)
            {
                MainGame.SetLevelRating(LevelData.Index, summary.Rating);
            }

            SoundEffectInstance scoreSoundInstance = null;

            // The looping score sound starts when the first count begins and stops when the
            // highscore count ends, so it covers the whole count-up.
            // With sound off when the level started, no score sound was loaded and none plays.
            scoreCountStart.Completed += (o, e) =>
            {
                if (SoundEnabled)
                {
                    scoreSoundInstance = scoreSound.CreateInstance();
                    scoreSoundInstance.IsLooped = true;
                    scoreSoundInstance.Play();
                }
            };

            scoreCountEnd.Completed += (o, e) =>
            {
                // scoreSoundInstance is set only in scoreCountStart.Completed, whose delay ends before the
                // highscore tween does, and only when sound is on.
                if (scoreSoundInstance != null)
                {
                    scoreSoundInstance.Stop();
                }
            };

            // A better total is saved at once, and the "new highscore" sprite scales in from 2.5
            // to 1 at +4.5 seconds.
            if (summary.TotalScore > summary.Highscore)
            {
                MainGame.SetLevelHighscore(LevelData.Index, summary.TotalScore);

                Animation newHighscoreAnimation;
                var layeredSummary = summaryAnimation as LayeredAnimation;
                // The cast succeeds because summaryAnimation was just built as a LayeredAnimation.
                // Appending the row makes it play with the rest.
                layeredSummary.Animations.Add(new SequentialAnimation(
                    new DelayAnimation(delay + 4.5f),
                    new LayeredAnimation(
                        new TweenAnimation<float>()
                        {
                            Target = summaryNewHighscore,
                            TargetProperty = "Alpha",
                            Duration = TimeSpan.FromSeconds(duration),
                            Curve = Curves.Exponential,
                            To = 1,
                        },
                        newHighscoreAnimation = new TweenAnimation<Vector2>()
                        {
                            Target = summaryNewHighscore,
                            TargetProperty = "Scale",
                            Duration = TimeSpan.FromSeconds(duration),
                            Curve = Curves.Exponential,
                            To = Vector2.One,
                            From = Vector2.One * 2.5f,
                            Easing = Easing.Out,
                        })));

                // The highscore sound plays when the sprite finishes scaling in.
                newHighscoreAnimation.Completed += (o, e) =>
                {
                    if (SoundEnabled)
                    {
                        highscoreSound.Play();
                    }
                };
            }

            finalSummary = summary;
            // When the whole timeline ends, the shown best score and rating are raised to this
            // run's values.
            summaryAnimation.Completed += (o, e) => SummaryAnimationComplete(o, e);

            // star
            summaryRating.Stars = summary.Rating;
            summaryRating.Enlarge(0);

            summaryHighRating.Stars = summary.HighRating;
            summaryHighRating.Enlarge(0);

            summaryAnimation.Play();

            // Restart and next appear at +5 seconds, the link buttons at +5.2 and the game buttons
            // at +5.4.
            menu.FocusedButton = nextButton;
            menu.ShowButtons(delay + 5, 600, 400, 240, new Button[] { restartButton, nextButton });
            float factor;

            // The non-800 layout scales the button positions by 1.2.
            if (Bubbles.Settings.DesignScreenWidth == 800)
                factor = 1.0f;
            else
                factor = 1.2f;

            menu.ShowButtons(delay + 5.2f, 80 * factor, 130 * factor, 440 * factor, new Button[] { rateUsButton, emailButton, facebookButton });
            menu.ShowButtons(delay + 5.4f, 80 * factor, 590 * factor, 440 * factor, new Button[] { game1Button, game2Button, game3Button, game4Button, game5Button });
        }

        /// <summary>
        /// Shows the better of this run and the old best. A total of 6200 against an old best of
        /// 5000 displays 6200, and a 3-star run against a stored 2 displays 3.
        /// </summary>
        private void SummaryAnimationComplete(object sender, EventArgs e)
        {
            if (Summary != null && finalSummary != null)
            {
                Summary.Highscore = Math.Max(finalSummary.TotalScore, finalSummary.Highscore);
                Summary.HighRating = Math.Max(finalSummary.HighRating, finalSummary.Rating);
            }
        }

        /// <summary>
        /// Fades out the intro texts and every summary widget, with rows staggered by 0.1 seconds.
        /// Transition goes to 1 over 1.25 seconds. The dialog and title shrink to zero scale, so a
        /// later ShowSummary scales them back up from zero.
        /// </summary>
        public void HideSummary(float delay)
        {
            float duration = 0.5f;

            summaryAnimation = new LayeredAnimation(
                new LayeredAnimation(
                    new SequentialAnimation(
                        new DelayAnimation(delay),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                To = 0,
                                Curve = Curves.Exponential,
                                Duration = TimeSpan.FromSeconds(0.5),
                                Target = introGoal,
                                TargetProperty = "Alpha",
                            },
                            new TweenAnimation<float>()
                            {
                                To = 0,
                                Curve = Curves.Exponential,
                                Duration = TimeSpan.FromSeconds(0.5),
                                Target = introTitle,
                                TargetProperty = "Alpha",
                            },
                            new TweenAnimation<float>()
                            {
                                To = 1,
                                Curve = Curves.Sin,
                                Duration = TimeSpan.FromSeconds(1.25),
                                Target = this,
                                TargetProperty = "Transition",
                            })
                        ))
                , new LayeredAnimation(
                    new SequentialAnimation(
                        new DelayAnimation(delay + 0.5f),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = dialog,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new SequentialAnimation(
                                new TweenAnimation<Vector2>()
                                {
                                    Target = dialog,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One * 1.02f,
                                },
                                new TweenAnimation<Vector2>()
                                {
                                    Target = dialog,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.Zero,
                                })))
                , new LayeredAnimation(
                    new SequentialAnimation(
                        new DelayAnimation(delay + 0.4f),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryComplete,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new SequentialAnimation(
                                new TweenAnimation<Vector2>()
                                {
                                    Target = summaryComplete,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.One * 1.6f
                                },
                                new TweenAnimation<Vector2>()
                                {
                                    Target = summaryComplete,
                                    TargetProperty = "Scale",
                                    Duration = TimeSpan.FromSeconds(duration * 0.5f),
                                    Curve = Curves.Sin,
                                    To = Vector2.Zero,
                                })))
                    , new LayeredAnimation(new SequentialAnimation(
                        new DelayAnimation(delay),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubbles,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubblesValue,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubbles,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedBubblesValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            }
                    )),
                    new SequentialAnimation(
                        new DelayAnimation(delay + 0.1f),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoins,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoinsValue,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoins,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryCollectedCoinsValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            }
                    )),
                    new SequentialAnimation(
                        new DelayAnimation(delay + 0.2f),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonus,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonusValue,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonus,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySkillBonusValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            }
                    )),
                    new SequentialAnimation(
                        new DelayAnimation(delay + 0.3f),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonus,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonusValue,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonus,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryTimeBonusValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            }
                    )),
                     new SequentialAnimation(
                        new DelayAnimation(delay + 0.4f),
                        new LayeredAnimation(
                            new TweenAnimation<Vector2>()
                            {
                                Target = summarySeperator,
                                TargetProperty = "Scale",
                                To = new Vector2(0f, 0f),
                                Duration = TimeSpan.FromSeconds(0.2f),
                                Curve = Curves.Exponential,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summarySeperator,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            }
                        )),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 0.5f),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryScore,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryScoreValue,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryScore,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryScoreValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            }
                        )),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 0.5f),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscore,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscoreValue,
                                TargetProperty = "Scale",
                                To = 0.6f,
                                Duration = TimeSpan.FromSeconds(0.2),
                                Curve = Curves.Sin,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscore,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            },
                            new TweenAnimation<float>()
                            {
                                Target = summaryHighscoreValue,
                                TargetProperty = "Alpha",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = 0,
                            }
                        )),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 0.5f),
                        new TweenAnimation<float>()
                        {
                            Target = summaryRating,
                            TargetProperty = "Alpha",
                            Duration = TimeSpan.FromSeconds(duration),
                            Curve = Curves.Exponential,
                            To = 0,
                        }
                        ),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 0.5f),
                        new TweenAnimation<float>()
                        {
                            Target = summaryHighRating,
                            TargetProperty = "Alpha",
                            Duration = TimeSpan.FromSeconds(duration),
                            Curve = Curves.Exponential,
                            To = 0,
                        }
                        ),
                        new SequentialAnimation(
                        new DelayAnimation(delay + 0.5f),
                        new LayeredAnimation(
                            new TweenAnimation<float>()
                            {
                                To = 0,
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                Target = summaryNewHighscore,
                                TargetProperty = "Alpha",
                            },
                            new TweenAnimation<Vector2>()
                            {
                                Target = summaryNewHighscore,
                                TargetProperty = "Scale",
                                Duration = TimeSpan.FromSeconds(duration),
                                Curve = Curves.Exponential,
                                To = Vector2.Zero,
                                Easing = Easing.Out,
                            })
                        ))
                    )
                ));

            summaryAnimation.Play();
        }
        #endregion

        #region Drawing

        /// <summary>
        /// Draws in layers: background, colored shapes, textured objects, balloons, ropes and
        /// basket, an additive pass, particles, foreground, input control, screen-space UI,
        /// subclass drawing, transition and summary, ambient sprites, then the menu on top. Each
        /// batch group is begun and ended before the next, and context.Pass tells objects which
        /// pass they are in.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, PrimitiveBatch primitiveBatch, ParticleBatch particleBatch)
        {
            if (ShowLevel)
            {
                GraphicsDevice.RasterizerState = RasterizerState.CullNone;

                context.ClipBounds = ClipBounds;
                context.SpriteBatch = spriteBatch;
                context.PrimitiveBatch = primitiveBatch;
                context.Pass = GraphicsPass.Opaque;

                // Identity world plus the camera's view and projection makes sprite batches draw
                // in world units.
                BasicEffect.World = Matrix.Identity;
                BasicEffect.View = Camera.View;
                BasicEffect.Projection = Camera.Projection;

                // Drawn in the Opaque pass and centered on the camera, clipped to the visible
                // bounds.
                if (background != null)
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, BasicEffect);
                    background.Position = Camera.Position;
                    background.Scale = GameSettings.WorldScale;
                    background.Draw(gameTime, spriteBatch, context.ClipBounds);
                    spriteBatch.End();
                }
                context.Pass = GraphicsPass.AlphaBlend;

                // those render as colored only
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, BasicEffect);
                primitiveBatch.Begin(PrimitiveSortMode.Deferred, Camera.View, Camera.Projection, null, SamplerState.LinearWrap, null, RasterizerState.CullNone);

                foreach (DrawableLineStrip lineStrip in lineStrips)
                {
                    lineStrip.Draw(gameTime, context);
                }

                foreach (DrawableRectangle rect in rectangles)
                {
                    rect.Draw(gameTime, context);
                }

                // Polygons are found through fixture UserData, not through a list kept by the
                // level.
                foreach (Body body in World.BodyList)
                {
                    foreach (Fixture fixture in body.FixtureList)
                    {
                        DrawablePolygon polygon = fixture.UserData as DrawablePolygon;
                        if (polygon != null)
                        {
                            polygon.Draw(gameTime, context);
                        }
                    }
                }
                spriteBatch.End();
                primitiveBatch.End();

                primitiveBatch.Begin(PrimitiveSortMode.Deferred, Camera.View, Camera.Projection, null, null, null, RasterizerState.CullNone);

                // from there on the objects are mainly textured.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, BasicEffect);

                // Coins are also reached through fixture UserData.
                foreach (Body body in World.BodyList)
                {
                    foreach (Fixture fixture in body.FixtureList)
                    {
                        Coin coin = fixture.UserData as Coin;
                        if (coin != null)
                        {
                            coin.Draw(gameTime, context);
                        }
                    }
                }

                foreach (DrawableCircle circle in circles)
                {
                    circle.Draw(gameTime, context);
                }

                // First draw of every world object, in the AlphaBlend pass.
                foreach (IGameObject obj in WorldObjects)
                {
                    obj.Draw(gameTime, context);
                }

                spriteBatch.End();
                primitiveBatch.End();

                // Balloons are drawn between the batch groups, with no level batch open.
                foreach (Body body in World.BodyList)
                {
                    foreach (Fixture fixture in body.FixtureList)
                    {
                        Balloon balloon = fixture.UserData as Balloon;
                        if (balloon != null)
                        {
                            balloon.Draw(gameTime, context);
                        }
                    }
                }

                primitiveBatch.Begin(PrimitiveSortMode.Deferred, Camera.View, Camera.Projection, null, null, null, RasterizerState.CullNone);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, BasicEffect);

                // Ropes are found through fixture UserData, and the basket is drawn after them.
                foreach (Body body in World.BodyList)
                {
                    foreach (Fixture fixture in body.FixtureList)
                    {
                        Rope rope = fixture.UserData as Rope;
                        if (rope != null)
                        {
                            rope.Draw(gameTime, context);
                        }
                    }
                }
                if (EndingBasket != null)
                {
                    EndingBasket.Draw(gameTime, context);
                }
                spriteBatch.End();
                primitiveBatch.End();

                // Object with additive highlight.
                context.Pass = GraphicsPass.Additive;

                // World objects are drawn a second time with additive blending. The Additive pass
                // in the context lets each object choose what to draw in it.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, RasterizerState.CullNone, BasicEffect);
                foreach (IGameObject obj in WorldObjects)
                {
                    obj.Draw(gameTime, context);
                }
                spriteBatch.End();
            }

            // Particles are drawn even when ShowLevel is false.
            particleBatch.Begin(Camera.View, Camera.Projection, SamplerState.LinearClamp, null, RasterizerState.CullNone);

            foreach (ParticleEffect effect in levelEffects)
            {
                var boxEmitter = effect.Emitter as BoxEmitter;
                if (boxEmitter != null)
                {
                    // The emission box is shifted against the emitter direction by the maximum
                    // particle speed. With a max speed of 10 and a direction of (0, 1, 0) it moves
                    // 10 units toward -Y, so particles spawn above the view and fall into it.
                    var delta = -effect.Speed.Max * boxEmitter.Direction;
                    boxEmitter.Box = new BoundingBox(delta + new Vector3(ParticleBounds.Min, 0), delta + new Vector3(ParticleBounds.Max, 0));
                }
                effect.Update(gameTime);

                if (effect.Stretch == 1)
                {
                    particleBatch.Draw(effect);
                }
                else
                {
                    particleBatch.Draw(effect);
                }
            }

            // The burst effect exists only after the first destroyed bubble.
            if (bubbleDestroyEffect != null)
            {
                bubbleDestroyEffect.Update(gameTime);
                particleBatch.Draw(bubbleDestroyEffect);
            }

            foreach (ParticleEffect effect in dustEffects.Values)
            {
                effect.Update(gameTime);
                particleBatch.Draw(effect);
            }

            particleBatch.End();

            // Drawn after the particles, so it covers them.
            if (foreground != null)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, BasicEffect);
                foreground.Position = Camera.Position;
                foreground.Scale = GameSettings.WorldScale;
                foreground.Draw(gameTime, spriteBatch, context.ClipBounds);
                spriteBatch.End();
            }

            // Draw UI.
            // The screen space is 800x480
            primitiveBatch.Begin(PrimitiveSortMode.Deferred, Camera.View, Camera.Projection, BlendState.AlphaBlend, SamplerState.LinearWrap, null, RasterizerState.CullNone);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, BasicEffect);
            // Drawn with the camera matrices, so its visuals live in world space.
            InputControl.Draw(gameTime, context);
            spriteBatch.End();
            primitiveBatch.End();

            // From here the UI is in 800x480 design coordinates, scaled to the back buffer by
            // RenderTransform.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, RenderTransform);
            if (ShowGameUI)
            {
                // Rebuilt each frame: 3 rescued of a target of 5 shows "3/5".
                uiScore.Text = string.Format("{0}/{1}", RescuedBubbles, this.LevelData.TargetBubblesToRescue);
                uiScore.Draw(gameTime, context);
            }

            spriteBatch.End();

            context.Pass = GraphicsPass.AlphaBlend;
            // Subclass hook, drawn after the HUD and before the transition, summary and menu.
            Draw(gameTime, context);

            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, RenderTransform);
            if (purchase != null)
            {
                purchase.Draw(context);
            }

            // The transition advances only while Draw runs.
            transitionAnimation.Update(gameTime);
            if (fullscreenTransition != null && ShowTransition)
            {
                fullscreenTransition.Percentage = Transition;
                fullscreenTransition.Draw(gameTime, context);
            }

            // DrawSummary also advances summaryAnimation, so with ShowGameUI off the summary does
            // not progress.
            if (ShowGameUI)
            {
                introTitle.Draw(gameTime, context);
                introGoal.Draw(gameTime, context);
                DrawSummary(gameTime, context);
            }

            spriteBatch.End();

            // A default Begin with no transform, so the ambient and dust sprites use raw
            // back-buffer pixels.
            spriteBatch.Begin();
            if (levelAnimationSprite != null && levelAnimationSprite.Count > 0)
            {
                foreach (Sprite sprite in levelAnimationSprite)
                {
                    if (shouldRotate)
                    {
                        sprite.Rotation = sprite.Rotation + (Random.Next(0, 1) != 1 ? Random.Next(1, 3) : 0);
                    }
                    sprite.Draw(context);
                }
            }

            if (woodAnimationSprite != null)
            {
                foreach (Sprite sprite in woodAnimationSprite)
                {
                    sprite.Draw(context);
                }
            }
            spriteBatch.End();

            // Drawn last, so the menu buttons appear above everything else.
            menu.Draw(gameTime, context);
        }

        /// <summary>
        /// Advances the summary timeline and copies the current Summary values into the text blocks
        /// before drawing them. All of them draw every frame, and they stay invisible while their
        /// Alpha is 0.
        /// </summary>
        private void DrawSummary(GameTime gameTime, GraphicsContext context)
        {
            if (summaryAnimation != null)
            {
                summaryAnimation.Update(gameTime);
            }

            dialog.Draw(context);
            summaryCollectedBubblesValue.Text = Summary.Bubbles.ToString();
            summaryCollectedCoinsValue.Text = Summary.Coins.ToString();
            summarySkillBonusValue.Text = Summary.Skill.ToString();
            summaryTimeBonusValue.Text = Summary.Time.ToString();
            summaryScoreValue.Text = Summary.TotalScore.ToString();
            summaryHighscoreValue.Text = Summary.Highscore.ToString();
            // Copied every frame, so the high-rating stars change once SummaryAnimationComplete
            // raises Summary.HighRating.
            summaryHighRating.Stars = Summary.HighRating;

            summaryComplete.Draw(context);
            summaryCollectedBubbles.Draw(gameTime, context);
            summaryCollectedBubblesValue.Draw(gameTime, context);
            summaryCollectedCoins.Draw(gameTime, context);
            summaryCollectedCoinsValue.Draw(gameTime, context);
            summarySkillBonus.Draw(gameTime, context);
            summarySkillBonusValue.Draw(gameTime, context);
            summaryTimeBonus.Draw(gameTime, context);
            summaryTimeBonusValue.Draw(gameTime, context);
            summaryScore.Draw(gameTime, context);
            summaryScoreValue.Draw(gameTime, context);
            summaryHighscore.Draw(gameTime, context);
            summaryHighscoreValue.Draw(gameTime, context);
            summaryRating.Draw(gameTime, context);
            summaryHighRating.Draw(gameTime, context);
            summarySeperator.Draw(context);
            summaryNewHighscore.Draw(context);
        }

        /// <summary>
        /// Does nothing here; subclasses override it to draw their own overlay.
        /// </summary>
        protected virtual void Draw(GameTime gameTime, GraphicsContext context)
        {
            // implemented for call back.
        }

        #endregion

        #region Level Management

        /// <summary>
        /// Only raises LevelFailed. Reloading the level is left to the subscriber.
        /// </summary>
        public void Restart()
        {
            if (LevelFailed != null)
            {
                LevelFailed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only raises LevelSucceeded. Moving on is left to the subscriber.
        /// </summary>
        public void NextLevel()
        {
            if (LevelSucceeded != null)
            {
                LevelSucceeded(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// LevelData.Index is zero-based, so in trial mode this holds from the eighth level onward.
        /// </summary>
        private bool ShouldPurchaseTheGame()
        {
            return IsTrialMode && LevelData.Index >= 7;
        }

        /// <summary>
        /// Plays the same sound as a collision.
        /// </summary>
        public virtual void PlayFenlatroSound()
        {
            PlayFenlatroCollideSound();
        }

        /// <summary>
        /// Picks a random collision sound, but starts it only when no earlier instance is still
        /// playing.
        /// </summary>
        public virtual void PlayFenlatroCollideSound()
        {
            if (SoundEnabled)
            {
                if (FenlatroCollisionSoundInstance == null || FenlatroCollisionSoundInstance.State == SoundState.Stopped)
                {
                    FenlatroCollisionSoundInstance = FenlatroCollisionSounds[Random.Next(FenlatroCollisionSounds.Count)].CreateInstance();
                    FenlatroCollisionSoundInstance.Play();
                }
            }
        }

        /// <summary>
        /// Reuses one instance and restarts it only after it stops, so rapid coin pickups and focus
        /// changes play at most one coin sound at a time.
        /// </summary>
        public void PlayCoinSound()
        {
            if (SoundEnabled)
            {
                if (coinSoundInstance == null)
                {
                    coinSoundInstance = coinSound.CreateInstance();
                }
                if (coinSoundInstance.State == SoundState.Stopped)
                {
                    coinSoundInstance.Play();
                }
            }
        }

        /// <summary>
        /// Fire-and-forget plays, so these sounds may overlap.
        /// </summary>
        public void PlayGrowSound()
        {
            if (SoundEnabled)
            {
                growSound.Play();
            }
        }

        public void PlayWoodBreakSound()
        {
            if (SoundEnabled)
            {
                woodBreakSound.Play();
            }
        }

        public void PlayBackSound()
        {
            if (SoundEnabled)
            {
                backSound.Play();
            }
        }

        /// <summary>
        /// MediaPlayer volume is 0.3 with sound on and 0 with it off. The song starts only when
        /// MediaPlayer is not already playing, so toggling sound changes the volume without
        /// restarting it.
        /// </summary>
        public void PlayBgMusic()
        {
            if (SoundEnabled)
            {
                MediaPlayer.Volume = 0.3f;
            }
            else
            {
                MediaPlayer.Volume = 0.0f;
            }
            if (MediaPlayer.State != MediaState.Playing)
            {
                MediaPlayer.Play(bgMusic);
            }
        }

        /// <summary>
        /// No-op hook that MouseUp calls; subclasses override it to react to taps.
        /// </summary>
        public virtual void Tap(Vector2 pos)
        {
            return;
        }

        /// <summary>
        /// Opens the XNA marketplace through the Guide for player one.
        /// </summary>
        public static void Purchase()
        {
            Guide.ShowMarketplace(PlayerIndex.One);
        }
    }
}
