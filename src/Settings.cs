namespace Bubbles
{
    /// <summary>
    /// Layout settings of the game.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Width of the design screen (800x480) that the layouts are written for.
        /// </summary>
        public const int DesignScreenWidth = 800;
    }
}
