/*
 * Builds a LevelMetadata from compiled content by reading three strings.
 */
namespace Bubbles
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;

    public class LevelMetadataReader : ContentTypeReader<LevelMetadata>
    {
        public LevelMetadataReader()
        {
        }

        protected override LevelMetadata Read(ContentReader input, LevelMetadata existingInstance)
        {
            LevelMetadata result = new LevelMetadata();

            // All three strings are read unconditionally in the order name, filename, thumbnail,
            // which has to match the writer; existingInstance is ignored.
            result.Name = input.ReadString();
            result.Filename = input.ReadString();
            result.Thumbnail = input.ReadString();

            return result;
        }
    }
}
