#region

using System;
using System.IO;
using System.Xml.Serialization;
using Android.App;
using Android.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Nine;
using Nine.Graphics;
using Nine.Graphics.ParticleEffects;
using BoundingRectangle = Nine.BoundingRectangle;

#endregion

namespace Bubbles
{
    /// <summary>
    ///     Main game type
    /// </summary>
    public class MainGame : Game
    {
        #region Constants

        private const string SavedDataFilename = "Profile.xml";
        public const int TargetFrameRate = 60;

        #endregion

        #region Fields

        internal GraphicsDeviceManager Graphics;
        internal ScreenManager ScreenManager;
        internal Screen CurrentScreen;

        /// <summary>
        ///     Gets the current save data.
        /// </summary>
        public SavedData SavedData;

        internal LevelMetadata[] LevelMetadata;
        internal SpriteBatch SpriteBatch;
        internal PrimitiveBatch PrimitiveBatch;
        internal ParticleBatch ParticleBatch;
        private Level menuLevel;
        private TextBlock loading;

        #endregion

        /// <summary>
        ///     Construct the game.
        /// </summary>
        public MainGame()
        {
            try
            {
                #region Android Extension Point IL3046

ContentTypeReaderManager.AddTypeCreator(
"Bubbles.LevelMetadataReader, BubblesGame, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
        () => { return new LevelMetadataReader(); });
ContentTypeReaderManager.AddTypeCreator(
"Bubbles.LevelPolygonReader, BubblesGame, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
        () => { return new LevelPolygonReader(); });
ContentTypeReaderManager.AddTypeCreator(
"Bubbles.LevelCircleReader, BubblesGame, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
        () => { return new LevelCircleReader(); });
ContentTypeReaderManager.AddTypeCreator(
"Bubbles.LevelRectangleReader, BubblesGame, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
        () => { return new LevelRectangleReader(); });
ContentTypeReaderManager.AddTypeCreator(
"Bubbles.LevelBubbleReader, BubblesGame, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
        () => { return new LevelBubbleReader(); });
ContentTypeReaderManager.AddTypeCreator(
"Bubbles.LevelSurfaceReader, BubblesGame, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
        () => { return new LevelSurfaceReader(); });
ContentTypeReaderManager.AddTypeCreator(
"Bubbles.LevelDataReader, BubblesGame, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
        () => { return new LevelDataReader(); });
ContentTypeReaderManager.AddTypeCreator(
"Nine.Graphics.ParticleEffects.ParticleEffectReader, Nine, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
        () => { return new ParticleEffectReader(); });
ContentTypeReaderManager.AddTypeCreator(
"Nine.Graphics.BlendStateReader, Nine, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
        () => { return new BlendStateReader(); });
                #endregion /* Android Extension Point IL3046 */

                Graphics = new GraphicsDeviceManager(this);

				
				 DisplayMetrics metrics = new DisplayMetrics();
					
				Graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft;

				BackBufferWidth = Graphics.PreferredBackBufferWidth;
				BackBufferHeight = Graphics.PreferredBackBufferHeight;

				Graphics.PreferMultiSampling = true;
				Graphics.IsFullScreen = true; 

				IsFixedTimeStep = true;
				Graphics.SynchronizeWithVerticalRetrace = true;
				IsMouseVisible = true;
								
                Content.RootDirectory = "Content";

                TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond/TargetFrameRate);

                Components.Add(new InputComponent());
                Components.Add(ScreenManager = new ScreenManager(this));

                Components.Add(new FrameRate(this, "Fonts/WhiteSmall") {Visible = false});
                LoadSavedData();
                DalraNix.GoogleIAPMgr.game = this;
            }
            catch (Exception e)
            {
                TrackException(e);
                throw;
            }
        }

		public static int BackBufferWidth = 800;
		public static int BackBufferHeight = 480;
       


        private static void TrackException(Exception e)
        {
            System.Console.Write(e.Message);
            System.Console.Write(e.StackTrace);
        }

        /// <summary>
        ///     Initialize the game.
        /// </summary>
        protected
#if ANDROID
        override
#endif
        void Initialize()
        {
            try
            {
                Accelerometer.Initialize();
                base.Initialize();
            }
            catch (Exception e)
            {
                TrackException(e);
                throw;
            }
        }

        public void init()
        {
            if (LevelMetadata == null)
            {
                LevelMetadata = Content.Load<LevelMetadata[]>("Levels/Levels");
            }
        }


        /// <summary>
        ///     Load content.
        /// </summary>
        protected
#if ANDROID
        override
#endif
        void LoadContent()
        {
            try
            {
                SpriteBatch = new SpriteBatch(GraphicsDevice);
                PrimitiveBatch = new PrimitiveBatch(GraphicsDevice);
                ParticleBatch = new ParticleBatch(GraphicsDevice);

                if (LevelMetadata == null)
                {
                    LevelMetadata = Content.Load<LevelMetadata[]>("Levels/Levels");
                }

                UpdateLockedState();

                var splashScreen = new SplashScreen(Content, SpriteBatch);
                splashScreen.LoadContent += () =>
                    {
                        menuLevel = PreloadLevel("UI/MainMenu", 0);
                    };
                splashScreen.Complete += () => { StartLevel(menuLevel); };

                ScreenManager.AddScreen(CurrentScreen = splashScreen);
            }
            catch (Exception e)
            {
                TrackException(e);
                throw;
            }
        }

        private System.IO.IsolatedStorage.IsolatedStorageFile GetUserStoreAsAppropriateForCurrentPlatform()
        {     
        	 return System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();  

        }

        private void LoadSavedData()
        {
            try
            {
				using (System.IO.IsolatedStorage.IsolatedStorageFile storageFile =  GetUserStoreAsAppropriateForCurrentPlatform())
                {
				
                    if (!storageFile.FileExists(SavedDataFilename))
                    {
                        SavedData = new SavedData();
                        return;
                    }
                    using (System.IO.IsolatedStorage.IsolatedStorageFileStream stream = storageFile.OpenFile(SavedDataFilename, FileMode.Open))
                    {
                        var serializer = new XmlSerializer(typeof (SavedData));
                        SavedData = (SavedData) serializer.Deserialize(stream);
                    }
                }
                Level.SoundEnabled = SavedData.SoundEnabled;
            }
            catch (Exception e)
            {
                TrackException(e);
                DeleteSavedData();
                SavedData = new SavedData();
            }
        }

        private void UpdateLockedState()
        {
            int lastUnlocked = 0;
            foreach (string key in SavedData.Levels.Keys)
            {
                if (SavedData.Levels[key].Unlocked)
                {
                    int index = GetLevelIndex(key);
                    if (index > lastUnlocked)
                    {
                        lastUnlocked = index;
                    }
                }
            }
            foreach (string key in SavedData.Levels.Keys)
            {
                int index = GetLevelIndex(key);
                if (index < lastUnlocked)
                {
                    SavedData.Levels[key].Unlocked = true;
                }
            }
        }

        private void DeleteSavedData()
        {
            try
            {
				using (System.IO.IsolatedStorage.IsolatedStorageFile storageFile =  GetUserStoreAsAppropriateForCurrentPlatform())
                {
                    storageFile.DeleteFile(SavedDataFilename);
                }
            }
            catch (Exception e)
            {
                TrackException(e);
            }
        }

        /// <summary>
        ///     Save current data.
        /// </summary>
        public void Save()
        {
            try
            {
                SavedData.SoundEnabled = Level.SoundEnabled;
                using (System.IO.IsolatedStorage.IsolatedStorageFile storageFile = GetUserStoreAsAppropriateForCurrentPlatform())
                {
                    using (System.IO.IsolatedStorage.IsolatedStorageFileStream stream = storageFile.OpenFile(SavedDataFilename, FileMode.Create))
                    {
                        var serializer = new XmlSerializer(typeof (SavedData));
                        serializer.Serialize(stream, SavedData);
                    }
                }
            }
            catch (Exception e)
            {
                TrackException(e);
                DeleteSavedData();
            }
        }

        private void LoadLevel(string name)
        {
            if (name == null)
            {
                LoadMainMenu();
            }
            else
            {
                LoadLevel(GetLevelIndex(name));
            }
        }

        /// <summary>
        ///     Find the index of the level with the given name.
        /// </summary>
        /// <param name="name"> </param>
        /// <returns> The index of the level, or 0. </returns>
        public int GetLevelIndex(string name)
        {
            for (int i = 0; i < LevelMetadata.Length; i++)
            {
                if (LevelMetadata[i].Filename == name)
                    return i;
            }
            return 0;
        }

        /// <summary>
        ///     Determine if level is locked.
        /// </summary>
        /// <param name="index"> </param>
        /// <returns> </returns>
        public bool IsLevelLocked(int index)
        {
            if (index == 0)
            {
                return false;
            }
            SavedLevelData data;
            return !SavedData.Levels.TryGetValue(LevelMetadata[index].Filename, out data) || data == null ||
                   !data.Unlocked;
        }

        public void UnlockAllLevel()
        {
            for (int index = 0; index < LevelMetadata.Length; index++)
            {
                if (index < 0 || index >= LevelMetadata.Length)
                {
                    index = 0;
                }
                SavedData.LastLevel = LevelMetadata[index].Filename;
                SavedLevelData data;
                if (SavedData.Levels.TryGetValue(LevelMetadata[index].Filename, out data) && data != null)
                {
                    data.Unlocked = true;
                }
                else
                {
                    data = new SavedLevelData();
                    data.Unlocked = true;
                    SavedData.Levels.Add(LevelMetadata[index].Filename, data);
                }
                Save();
                if (index == 0)
                {
                    SavedData.LastLevel = LevelMetadata[LevelMetadata.Length - 1].Filename;
                }
                else if (index > 0)
                {
                    SavedData.LastLevel = LevelMetadata[index - 1].Filename;
                }
            }
        }

        public void UnlockLevel(int index)
        {
            if (index < 0 || index >= LevelMetadata.Length)
            {
                index = 0;
            }
            SavedData.LastLevel = LevelMetadata[index].Filename;
            SavedLevelData data;
            if (SavedData.Levels.TryGetValue(LevelMetadata[index].Filename, out data) && data != null)
            {
                data.Unlocked = true;
            }
            else
            {
                data = new SavedLevelData();
                data.Unlocked = true;
                SavedData.Levels.Add(LevelMetadata[index].Filename, data);
            }
            Save();
            if (index == 0)
            {
                SavedData.LastLevel = LevelMetadata[LevelMetadata.Length - 1].Filename;
            }
            else if (index > 0)
            {
                SavedData.LastLevel = LevelMetadata[index - 1].Filename;
            }
        }

        public void UnlockNextLevel()
        {
            int index = GetLevelIndex(SavedData.LastLevel) + 1;
            if (index < 0 || index >= LevelMetadata.Length)
            {
                index = 0;
            }
            SavedData.LastLevel = LevelMetadata[index].Filename;
            SavedLevelData data;
            if (SavedData.Levels.TryGetValue(LevelMetadata[index].Filename, out data) && data != null)
            {
                data.Unlocked = true;
            }
            else
            {
                data = new SavedLevelData();
                data.Unlocked = true;
                SavedData.Levels.Add(LevelMetadata[index].Filename, data);
            }
            Save();
            if (index == 0)
            {
                SavedData.LastLevel = LevelMetadata[LevelMetadata.Length - 1].Filename;
            }
            else if (index > 0)
            {
                SavedData.LastLevel = LevelMetadata[index - 1].Filename;
            }
        }

        public int GetLevelRating(int index)
        {
            SavedLevelData data;
            if (SavedData.Levels.TryGetValue(LevelMetadata[index].Filename, out data) && data != null)
            {
                return IsLevelLocked(index) ? 0 : data.Rating;
            }
            return 0;
        }

        public int GetLevelHighScore(int index)
        {
            SavedLevelData data;
            if (SavedData.Levels.TryGetValue(LevelMetadata[index].Filename, out data) && data != null)
            {
                return IsLevelLocked(index) ? 0 : data.Highscore;
            }
            return 0;
        }

        public void SetLevelRating(int index, int rating)
        {
            SavedLevelData data;
            if (SavedData.Levels.TryGetValue(LevelMetadata[index].Filename, out data) && data != null)
            {
                data.Unlocked = true;
                data.Rating = rating;
            }
            else
            {
                data = new SavedLevelData();
                data.Rating = rating;
                data.Highscore = 0;
                data.Unlocked = true;
                SavedData.Levels.Add(LevelMetadata[index].Filename, data);
            }
        }

        public void SetLevelHighscore(int index, int score)
        {
            SavedLevelData data;
            if (SavedData.Levels.TryGetValue(LevelMetadata[index].Filename, out data) && data != null)
            {
                data.Unlocked = true;
                data.Highscore = score;
            }
            else
            {
                data = new SavedLevelData();
                data.Rating = 0;
                data.Highscore = score;
                data.Unlocked = true;
                SavedData.Levels.Add(LevelMetadata[index].Filename, data);
            }
        }

        public void LoadLevel(int level)
        {
            SavedData.LastLevel = LevelMetadata[level].Filename;
            Save();
            RestartLevel();
        }

        public void NextLevel()
        {
            int index = GetLevelIndex(SavedData.LastLevel) + 1;
            if (index >= LevelMetadata.Length)
            {
                LoadMainMenu();
                return;
            }

            SavedData.LastLevel = LevelMetadata[index].Filename;
            RestartLevel();
        }

        public void LoadMainMenu()
        {
            LoadLevel("UI/MainMenu", 0);
        }

        public void RestartLevel()
        {
            LoadLevel(SavedData.LastLevel, GetLevelIndex(SavedData.LastLevel));
        }

        private int loadingStage = -1;
        private string loadingPath;
        private int loadingIndex;

        public void LoadLevel(string path, int index)
        {
            loadingStage = 0;
            loadingPath = path;
            loadingIndex = index;
            ScreenManager.RemoveScreen(CurrentScreen);
        }

        public Level PreloadLevel(string path, int index)
        {
            if (path == null)
            {
                path = "UI/MainMenu";
            }

            Level level;
            LevelData data = Content.Load<LevelData>(path);
            data.Index = index;
            if (string.IsNullOrEmpty(data.RuntimeClass))
            {
                level = new Level();
            }
            else
            {
                level = (Level) Activator.CreateInstance(Type.GetType(data.RuntimeClass));
            }
            if (path.EndsWith("MainMenu"))
            {
                level.LevelSucceeded += (o, e) => LoadLevel(SavedData.LastLevel);
            }
            else
            {
                level.LevelSucceeded += (o, e) => NextLevel();
            }

            level.LevelFailed += (o, e) => RestartLevel();
            level.ReturnToMenu += (o, e) => LoadLevel((String) null);

            level.Name = LevelMetadata[index].Name;
            level.Initialize(this, data);

            return level;
        }

        public Level StartLevel(Level level)
        {
            if (CurrentScreen != null)
            {
                if (CurrentScreen is IDisposable)
                {
                    ((IDisposable) CurrentScreen).Dispose();
                }
                ScreenManager.RemoveScreen(CurrentScreen);
            }

            ScreenManager.AddScreen(CurrentScreen = new GameScreen(level));

            System.GC.Collect();

            return level;
        }

        private double exitTime = 0;
        private int pressCount = 0;
        private ButtonState lastBackButtonState = ButtonState.Released;
        /// <summary>
        ///     Update game.
        /// </summary>
        /// <param name="gameTime"> </param>
        protected
#if ANDROID
        override
#endif
        void Update(GameTime gameTime)
        {
            try
            {
                var backButtonState = GamePad.GetState(PlayerIndex.One).Buttons.Back;
                if (backButtonState == ButtonState.Pressed && pressCount == 0)
                {
                    exitTime = gameTime.ElapsedGameTime.TotalSeconds;
                    pressCount = 1;
                }
                else if (pressCount == 1)
                {
                    exitTime += gameTime.ElapsedGameTime.TotalSeconds;
                    if (exitTime > 3)
                    {
                        pressCount = 0;
                        exitTime = 0;
                    }
                    else if (backButtonState == ButtonState.Pressed && lastBackButtonState == ButtonState.Released)
                    {
                        Exit();
                    }
                }
                lastBackButtonState = backButtonState;
                base.Update(gameTime);
            }
            catch (Exception e)
            {
                TrackException(e);
                throw;
            }
        }

        /// <summary>
        ///     Draw game.
        /// </summary>
        /// <param name="gameTime"> </param>
        protected
#if ANDROID
        override
#endif
        void Draw(GameTime gameTime)
        {
            try
            {
                if (loadingStage == 0)
                {
                    GraphicsDevice.Clear(Color.White);
                    loading = loading ?? new TextBlock
                    {
                        Text = "Loading",
                        Color = Color.White,
                        X = 800/2,
                        Y = 480/2,
                        Font = Content.Load<SpriteFont>("Fonts/YellowBig")
                    };

                    SpriteBatch.Begin(
                        SpriteSortMode.Deferred,
                        null, null, null, null, null,
                        Level.RenderTransform);
                    loading.Draw(
                         
						new GameTime(),
						new GraphicsContext()
                        {
                            Pass = GraphicsPass.AlphaBlend,
                            SpriteBatch = SpriteBatch
                        });

                    SpriteBatch.End();

                    loadingStage = 1;
                    return;
                }
                else if (loadingStage == 1)
                {
                    GraphicsDevice.Clear(Color.White);
                    StartLevel(PreloadLevel(loadingPath, loadingIndex));
                    loadingStage = 2;
                }
                else
                {
                    if (CurrentScreen is GameScreen)
                    {
                        GraphicsDevice.Clear(((GameScreen) CurrentScreen).Level.LevelData.BackgroundColor);
                    }
                    else
                    {
                        GraphicsDevice.Clear(Color.White);
                    }

                    base.Draw(gameTime);
                }
            }
            catch (Exception e)
            {
                TrackException(e);
                throw;
            }
        }
    }
}
