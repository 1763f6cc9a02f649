/*
 * Describes a level for listing purposes by its display name, content filename and thumbnail
 * asset.
 */
namespace Bubbles
{
    using Microsoft.Xna.Framework.Content;

    public class LevelMetadata
    {
        [ContentSerializer(Optional = true)]
        public string Name;

        public string Filename;

        [ContentSerializer(Optional = true)]
        public string Thumbnail;
    }
}
