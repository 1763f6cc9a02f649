/*
 * Binary content readers that rebuild the level model from compiled content. LevelDataReader reads
 * the top-level fields, then reads each array through ReadObject, which can resolve element
 * readers such as the ones here for polygons, surfaces, circles, rectangles and bubbles. Each
 * reader consumes values in one fixed order that has to match the writer exactly; a single extra
 * or missing read shifts every later value. Each reader ignores existingInstance and returns a new
 * object.
 */
namespace Bubbles
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using System;

    public class LevelPolygonReader : ContentTypeReader<LevelPolygon>
    {
        public LevelPolygonReader()
        {
        }

        protected override LevelPolygon Read(ContentReader input, LevelPolygon existingInstance)
        {
            LevelPolygon item = new LevelPolygon();

            item.CollisionEnabled = input.ReadBoolean();
            item.Texture = input.ReadString();

            // A boolean flag comes before the optional surface texture; when the flag is false, no
            // string follows and SurfaceTexture stays null.
            var hasSurface = input.ReadBoolean();
            if (hasSurface)
            {
                item.SurfaceTexture = input.ReadString();
            }

            item.Friction = input.ReadSingle();
            item.Restitution = input.ReadSingle();

            // ReadObject reads a type header before the data, so this cast succeeds only if the
            // stored array really is a Vector2[].
            item.Vertices = (Vector2[])input.ReadObject<Array>();

            // ReadRawObject reads the value with no type header, so the writer must also have
            // written it raw.
            item.Bounds = input.ReadRawObject<Nine.BoundingRectangle>();
            return item;
        }
    }

    public class LevelCircleReader : ContentTypeReader<LevelCircle>
    {
        public LevelCircleReader()
        {
        }

        protected override LevelCircle Read(ContentReader input, LevelCircle existingInstance)
        {
            // Object initializer members are evaluated in the order written, so Color, Radius,
            // Position is also the order in which they are read.
            return new LevelCircle
            {
                Color = input.ReadColor(),
                Radius = input.ReadSingle(),
                Position = input.ReadVector2()
            };
        }
    }

    public class LevelRectangleReader : ContentTypeReader<LevelRectangle>
    {
        public LevelRectangleReader()
        {
        }

        protected override LevelRectangle Read(ContentReader input, LevelRectangle existingInstance)
        {
            // The nine values are read in this order: color, two flags, a 32-bit hardness, the
            // texture name, width, height, rotation and position.
            return new LevelRectangle
            {
                Color = input.ReadColor(),
                IsStatic = input.ReadBoolean(),
                CollisonEnabled = input.ReadBoolean(),
                Hardness = input.ReadInt32(),
                Texture = input.ReadString(),
                Width = input.ReadSingle(),
                Height = input.ReadSingle(),
                Rotation = input.ReadSingle(),
                Position = input.ReadVector2(),
            };
        }
    }

    public class LevelBubbleReader : ContentTypeReader<LevelBubble>
    {
        public LevelBubbleReader()
        {
        }

        protected override LevelBubble Read(ContentReader input, LevelBubble existingInstance)
        {
            return new LevelBubble
            {
                Type = input.ReadInt32(),
Weight = input.ReadInt32(),
Start = input.ReadVector2(),
End = input.ReadVector2(),
            };
        }
    }

    public class LevelSurfaceReader : ContentTypeReader<LevelSurface>
    {
        public LevelSurfaceReader()
        {
        }

        protected override LevelSurface Read(ContentReader input, LevelSurface existingInstance)
        {
            return new LevelSurface()
            {
                Color = input.ReadColor(),
                Width = input.ReadSingle(),
                Texture = input.ReadString(),
                Vertices = (Vector2[])input.ReadObject<Array>()
            };

        }
    }

    public class LevelDataReader : ContentTypeReader<LevelData>
    {
        public LevelDataReader()
        {
        }

        protected override LevelData Read(ContentReader input, LevelData existingInstance)
        {
            LevelData result = new LevelData();

            result.Background = input.ReadString();

            // Foreground and RuntimeClass are each preceded by a presence flag; when the flag is
            // false, the field stays null, and a null RuntimeClass makes LevelCaptureGame build a
            // plain Level.
            if (input.ReadBoolean())
            {
                result.Foreground = input.ReadString();
            }

            result.Tileset = input.ReadString();

            if (input.ReadBoolean())
            {
                result.RuntimeClass = input.ReadString();
            }

            result.Effects = input.ReadString();
            result.BackgroundMusic = input.ReadString();
            result.Index = input.ReadInt32();
            result.TargetBubblesToRescue = input.ReadInt32();
            result.BackgroundColor = input.ReadColor();
            // Time is read through ReadObject with a type header, while the two bounds and the
            // ending location below are read raw.
            result.Time = input.ReadObject<TimeSpan>();
            result.WorldBounds = input.ReadRawObject<Nine.BoundingRectangle>();
            result.CameraBounds = input.ReadRawObject<Nine.BoundingRectangle>();
            // Because it is read raw, there is no null marker, so this field is always a new
            // LevelBubble.
            result.EndingLocation = input.ReadRawObject<LevelBubble>();
            
            // Nine arrays follow in a fixed order; a null stored array comes back from ReadObject
            // as null, and the field is then left null.
            result.Startups = (LevelBubble[])input.ReadObject<Array>();
            result.Polygons = (LevelPolygon[])input.ReadObject<Array>();
            result.Surfaces = (LevelSurface[])input.ReadObject<Array>();
            result.Circles = (LevelCircle[])input.ReadObject<Array>();
            result.Rectangles = (LevelRectangle[])input.ReadObject<Array>();
            result.Ropes = (LevelBubble[])input.ReadObject<Array>();
            result.Coins = (Vector2[])input.ReadObject<Array>();
            result.Hearts = (Vector2[])input.ReadObject<Array>();
            result.CameraTrack = (Vector2[])input.ReadObject<Array>();
            // DelayStartup is the last value in the stream, and nothing is read after it.
            result.DelayStartup = input.ReadBoolean();

            return result;
        }
    }
}
