/*
 * Holds the data model for one level as rebuilt from compiled content. It carries asset names for
 * visuals, effects and music, plus the level index, rescue target and time limit. It also holds
 * world and camera bounds and arrays of placed shapes, bubbles, collectibles and a camera path.
 */
namespace Bubbles
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using System;

    public class LevelData
    {
        public string Background;
        /// <summary>
        /// This field stays null when the content marks the foreground as absent.
        /// </summary>
        public string Foreground;

        public string Tileset;

        /// <summary>
        /// This is the type name that LevelCaptureGame instantiates in place of Level; a null or
        /// empty value means a plain Level is used.
        /// </summary>
        public string RuntimeClass;

        public string Effects;

        public string BackgroundMusic;
        
        public int Index;
        public int TargetBubblesToRescue;
        public Color BackgroundColor;
        public TimeSpan Time;
        public Nine.BoundingRectangle WorldBounds;
        public Nine.BoundingRectangle CameraBounds;

        public LevelBubble EndingLocation;
        public LevelBubble[] Startups;
        public LevelPolygon[] Polygons;
        public LevelSurface[] Surfaces;
        public LevelCircle[] Circles;
        public LevelRectangle[] Rectangles;
        public LevelBubble[] Ropes;
        public Vector2[] Coins;
        public Vector2[] Hearts;
        public Vector2[] CameraTrack;

        public bool DelayStartup;
    }
}
