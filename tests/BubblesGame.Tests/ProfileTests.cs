/*
 * Saves a hand-made profile with the game's Save and reads it back through the private
 * LoadSavedData, as the game does at start. A truncated Profile.xml must then load as a fresh
 * profile with no levels, no last level and sound on. The game's SavedData is swapped for this
 * test and restored and saved again in finally, so other tests keep the profile they had.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Xunit;

namespace Bubbles.Tests
{
    [Collection("Game")]
    public class ProfileTests
    {
        private readonly TestGame game;

        public ProfileTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        /// <summary>
        /// Reads Profile.xml back as the game does when it starts.
        /// </summary>
        private void LoadSavedData()
        {
            // LoadSavedData is private, so it is called by reflection with no arguments.
            typeof(MainGame).GetMethod("LoadSavedData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, null);
        }

        [Fact]
        public void TheProfileSavesAndLoadsBackAndABrokenOneGivesAFreshProfile()
        {
            SavedData kept = game.SavedData;
            try
            {
                game.SavedData = new SavedData();
                game.SetLevelHighscore(3, 1234);
                game.SetLevelRating(3, 2);
                game.SavedData.LastLevel = "Levels/Level4";
                Level.SoundEnabled = false;
                game.Save();

                // Clearing SavedData means the checks below see only what LoadSavedData builds.
                game.SavedData = null;
                LoadSavedData();
                SavedLevelData level4 = game.SavedData.Levels["Levels/Level4"];
                Assert.Equal(1234, level4.Highscore);
                Assert.Equal(2, level4.Rating);
                // Level 4 comes back unlocked, although the test set only its high score and
                // rating.
                Assert.True(level4.Unlocked);
                Assert.Equal("Levels/Level4", game.SavedData.LastLevel);
                Assert.False(game.SavedData.SoundEnabled);

                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var writer = new StreamWriter(store.OpenFile("Profile.xml", FileMode.Create)))
                {
                    // The file breaks off inside an attribute, so it is not well-formed XML.
                    writer.Write("<SavedData><Levels><Level Filename=");
                }
                LoadSavedData();
                Assert.Empty(game.SavedData.Levels);
                Assert.Null(game.SavedData.LastLevel);
                Assert.True(game.SavedData.SoundEnabled);
            }
            finally
            {
                // Sound and the original profile are restored and saved, so the file on disk
                // matches what the shared game holds.
                Level.SoundEnabled = true;
                game.SavedData = kept;
                game.Save();
            }
        }
    }
}
