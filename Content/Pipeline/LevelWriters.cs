namespace Bubbles.Pipeline
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content.Pipeline;
    using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

    /// <summary>
    /// Base of the level writers: each names one of the game's readers and the game type it
    /// makes, both in the game assembly BubblesGame.
    /// </summary>
    public abstract class GameTypeWriter<T> : ContentTypeWriter<T>
    {
        private readonly string name;

        protected GameTypeWriter(string name)
        {
            this.name = name;
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Bubbles." + name + "Reader, BubblesGame";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "Bubbles." + name + ", BubblesGame";
        }

        /// <summary>
        /// The readers call ReadString on every plain string, so an absent one is written empty.
        /// </summary>
        protected static void WriteString(ContentWriter output, string value)
        {
            output.Write(value ?? string.Empty);
        }

        /// <summary>
        /// A presence flag followed by the string only when present; the reader leaves the field
        /// null when the flag is false.
        /// </summary>
        protected static void WriteOptionalString(ContentWriter output, string value)
        {
            output.Write(value != null);
            if (value != null)
            {
                output.Write(value);
            }
        }
    }

    /// <summary>
    /// Writes a level in the order of Bubbles.LevelDataReader. Arrays are written as typed objects
    /// (MonoGame's array reader), bounds and the ending location raw.
    /// </summary>
    [ContentTypeWriter]
    public class LevelDataWriter : GameTypeWriter<LevelData>
    {
        public LevelDataWriter()
            : base("LevelData")
        {
        }

        protected override void Write(ContentWriter output, LevelData value)
        {
            WriteString(output, value.Background);
            WriteOptionalString(output, value.Foreground);
            WriteString(output, value.Tileset);
            WriteOptionalString(output, value.RuntimeClass);
            WriteString(output, value.Effects);
            WriteString(output, value.BackgroundMusic);
            output.Write(value.Index);
            output.Write(value.TargetBubblesToRescue);
            output.Write(value.BackgroundColor);
            output.WriteObject(value.Time);
            output.WriteRawObject(value.WorldBounds);
            output.WriteRawObject(value.CameraBounds);
            output.WriteRawObject(value.EndingLocation);
            output.WriteObject(value.Startups ?? new LevelBubble[0]);
            output.WriteObject(value.Polygons ?? new LevelPolygon[0]);
            output.WriteObject(value.Surfaces ?? new LevelSurface[0]);
            output.WriteObject(value.Circles ?? new LevelCircle[0]);
            output.WriteObject(value.Rectangles ?? new LevelRectangle[0]);
            output.WriteObject(value.Ropes ?? new LevelBubble[0]);
            output.WriteObject(value.Coins ?? new Vector2[0]);
            output.WriteObject(value.Hearts ?? new Vector2[0]);
            output.WriteObject(value.CameraTrack ?? new Vector2[0]);
            output.Write(value.DelayStartup);
        }
    }

    /// <summary>
    /// Writes in the order of Bubbles.LevelPolygonReader.
    /// </summary>
    [ContentTypeWriter]
    public class LevelPolygonWriter : GameTypeWriter<LevelPolygon>
    {
        public LevelPolygonWriter()
            : base("LevelPolygon")
        {
        }

        protected override void Write(ContentWriter output, LevelPolygon value)
        {
            output.Write(value.CollisionEnabled);
            WriteString(output, value.Texture);
            WriteOptionalString(output, value.SurfaceTexture);
            output.Write(value.Friction);
            output.Write(value.Restitution);
            output.WriteObject(value.Vertices ?? new Vector2[0]);
            output.WriteRawObject(value.Bounds);
        }
    }

    /// <summary>
    /// Writes in the order of Bubbles.LevelSurfaceReader.
    /// </summary>
    [ContentTypeWriter]
    public class LevelSurfaceWriter : GameTypeWriter<LevelSurface>
    {
        public LevelSurfaceWriter()
            : base("LevelSurface")
        {
        }

        protected override void Write(ContentWriter output, LevelSurface value)
        {
            output.Write(value.Color);
            output.Write(value.Width);
            WriteString(output, value.Texture);
            output.WriteObject(value.Vertices ?? new Vector2[0]);
        }
    }

    /// <summary>
    /// Writes in the order of Bubbles.LevelCircleReader.
    /// </summary>
    [ContentTypeWriter]
    public class LevelCircleWriter : GameTypeWriter<LevelCircle>
    {
        public LevelCircleWriter()
            : base("LevelCircle")
        {
        }

        protected override void Write(ContentWriter output, LevelCircle value)
        {
            output.Write(value.Color);
            output.Write(value.Radius);
            output.Write(value.Position);
        }
    }

    /// <summary>
    /// Writes in the order of Bubbles.LevelRectangleReader.
    /// </summary>
    [ContentTypeWriter]
    public class LevelRectangleWriter : GameTypeWriter<LevelRectangle>
    {
        public LevelRectangleWriter()
            : base("LevelRectangle")
        {
        }

        protected override void Write(ContentWriter output, LevelRectangle value)
        {
            output.Write(value.Color);
            output.Write(value.IsStatic);
            output.Write(value.CollisonEnabled);
            output.Write(value.Hardness);
            WriteString(output, value.Texture);
            output.Write(value.Width);
            output.Write(value.Height);
            output.Write(value.Rotation);
            output.Write(value.Position);
        }
    }

    /// <summary>
    /// Writes in the order of Bubbles.LevelBubbleReader: Type, Weight, Start, End.
    /// </summary>
    [ContentTypeWriter]
    public class LevelBubbleWriter : GameTypeWriter<LevelBubble>
    {
        public LevelBubbleWriter()
            : base("LevelBubble")
        {
        }

        protected override void Write(ContentWriter output, LevelBubble value)
        {
            output.Write(value.Type);
            output.Write(value.Weight);
            output.Write(value.Start);
            output.Write(value.End);
        }
    }

    /// <summary>
    /// Writes in the order of Bubbles.LevelMetadataReader: Name, Filename, Thumbnail.
    /// </summary>
    [ContentTypeWriter]
    public class LevelMetadataWriter : GameTypeWriter<LevelMetadata>
    {
        public LevelMetadataWriter()
            : base("LevelMetadata")
        {
        }

        protected override void Write(ContentWriter output, LevelMetadata value)
        {
            WriteString(output, value.Name);
            WriteString(output, value.Filename);
            WriteString(output, value.Thumbnail);
        }
    }
}
