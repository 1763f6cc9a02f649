namespace Bubbles
{
    /// <summary>
    /// What the profile keeps of one level.
    /// </summary>
    public class SavedLevelData
    {
        public bool Unlocked;
        public int Rating;
        public int Highscore;
    }
}
