namespace Bubbles.Pipeline
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;

    /// <summary>
    /// Build-time form of the game's LevelData, read from level XML. Members keep the runtime
    /// order; LevelDataWriter writes them in the order LevelDataReader reads.
    /// </summary>
    public class LevelData
    {
        /// <summary>
        /// Asset name of a ScrollableBackground; written as an empty string when absent.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string Background;

        /// <summary>
        /// Asset name of a ScrollableBackground; stays null at run time when absent.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string Foreground;

        /// <summary>
        /// Folder under Tiles that holds the polygon textures.
        /// </summary>
        public string Tileset;

        /// <summary>
        /// Full name of a Level subclass; stays null at run time when absent.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string RuntimeClass;

        [ContentSerializer(Optional = true)]
        public string Effects;

        /// <summary>
        /// Asset name of a SoundEffect played now and then during the level.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string BackgroundMusic;

        [ContentSerializer(Optional = true)]
        public int Index;

        public int TargetBubblesToRescue;

        [ContentSerializer(Optional = true)]
        public Color BackgroundColor;

        [ContentSerializer(Optional = true)]
        public TimeSpan Time;

        public BoundingRectangle WorldBounds;

        public BoundingRectangle CameraBounds;

        /// <summary>
        /// End is where the basket hangs; no basket is made when Start and End are both zero.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public LevelBubble EndingLocation;

        [ContentSerializer(Optional = true)]
        public LevelBubble[] Startups = new LevelBubble[0];

        [ContentSerializer(Optional = true)]
        public LevelPolygon[] Polygons = new LevelPolygon[0];

        [ContentSerializer(Optional = true)]
        public LevelSurface[] Surfaces = new LevelSurface[0];

        [ContentSerializer(Optional = true)]
        public LevelCircle[] Circles = new LevelCircle[0];

        [ContentSerializer(Optional = true)]
        public LevelRectangle[] Rectangles = new LevelRectangle[0];

        /// <summary>
        /// Type 0 is a sleeping bubble, 14 a bare rope, 15 a black bubble and any other value a
        /// rope with a bubble tied to its end.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public LevelBubble[] Ropes = new LevelBubble[0];

        [ContentSerializer(Optional = true)]
        public Vector2[] Coins = new Vector2[0];

        [ContentSerializer(Optional = true)]
        public Vector2[] Hearts = new Vector2[0];

        [ContentSerializer(Optional = true)]
        public Vector2[] CameraTrack = new Vector2[0];

        [ContentSerializer(Optional = true)]
        public bool DelayStartup;
    }

    /// <summary>
    /// A startup, rope or ending location: Type, Weight, Start and End, all in world units.
    /// </summary>
    public struct LevelBubble
    {
        [ContentSerializer(Optional = true)]
        public int Type;

        [ContentSerializer(Optional = true)]
        public int Weight;

        public Vector2 Start;

        public Vector2 End;
    }

    /// <summary>
    /// A static convex ground piece textured from the level's tileset.
    /// </summary>
    public struct LevelPolygon
    {
        public bool CollisionEnabled;

        /// <summary>
        /// Texture name inside Tiles/&lt;Tileset&gt;.
        /// </summary>
        public string Texture;

        /// <summary>
        /// Full asset name; stays null at run time when absent.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string SurfaceTexture;

        public float Friction;

        public float Restitution;

        public Vector2[] Vertices;

        public BoundingRectangle Bounds;
    }

    /// <summary>
    /// A textured strip drawn from the first vertex to the last; it has no physics body.
    /// </summary>
    public struct LevelSurface
    {
        public Color Color;

        public float Width;

        [ContentSerializer(Optional = true)]
        public string Texture;

        public Vector2[] Vertices;
    }

    /// <summary>
    /// A static round obstacle.
    /// </summary>
    public struct LevelCircle
    {
        public Color Color;

        public float Radius;

        public Vector2 Position;
    }

    /// <summary>
    /// A wood piece: static, loose, or breakable when Hardness is above zero. The field name
    /// CollisonEnabled is spelled as in the game.
    /// </summary>
    public struct LevelRectangle
    {
        public Color Color;

        public bool IsStatic;

        public bool CollisonEnabled;

        [ContentSerializer(Optional = true)]
        public int Hardness;

        public string Texture;

        public float Width;

        public float Height;

        [ContentSerializer(Optional = true)]
        public float Rotation;

        public Vector2 Position;
    }

    /// <summary>
    /// One entry of the level list: display name, level asset name and thumbnail asset name.
    /// </summary>
    public class LevelMetadata
    {
        [ContentSerializer(Optional = true)]
        public string Name;

        public string Filename;

        [ContentSerializer(Optional = true)]
        public string Thumbnail;
    }

    /// <summary>
    /// Build-time form of Nine.BoundingRectangle. MonoGame's reflective writer writes its two
    /// fields, and the game reads them back with its reflective reader.
    /// </summary>
    [ContentSerializerRuntimeType("Nine.BoundingRectangle, Nine")]
    public struct BoundingRectangle
    {
        public Vector2 Min;

        public Vector2 Max;
    }
}
