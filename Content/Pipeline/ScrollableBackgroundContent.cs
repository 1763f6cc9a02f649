namespace Bubbles.Pipeline
{
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Content.Pipeline;
    using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

    /// <summary>
    /// Build-time form of the game's ScrollableBackground. MonoGame's reflective writer writes
    /// the public properties in declaration order, which is the order the game's reflective
    /// reader expects, so the properties here mirror the runtime class one to one.
    /// </summary>
    [ContentSerializerRuntimeType("Bubbles.ScrollableBackground, BubblesGame")]
    public class ScrollableBackground
    {
        [ContentSerializer(Optional = true)]
        public Vector2 Position { get; set; }

        [ContentSerializer(Optional = true)]
        public float Scale { get; set; } = 1;

        public List<ScrollableBackgroundLayer> Layers { get; set; } = new List<ScrollableBackgroundLayer>();
    }

    /// <summary>
    /// Build-time form of the game's ScrollableBackgroundLayer. Position and Seperation are in
    /// design pixels (40 per world unit).
    /// </summary>
    [ContentSerializerRuntimeType("Bubbles.ScrollableBackgroundLayer, BubblesGame")]
    public class ScrollableBackgroundLayer
    {
        /// <summary>
        /// The source image in the XML; after processing, the built texture it references.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public ExternalReference<Texture2DContent> Texture { get; set; }

        [ContentSerializer(Optional = true)]
        public Vector2 Position { get; set; }

        [ContentSerializer(Optional = true)]
        public Vector2 ScrollFactor { get; set; } = Vector2.One;

        [ContentSerializer(Optional = true)]
        public float Scale { get; set; } = 1;

        [ContentSerializer(Optional = true)]
        public float Seperation { get; set; }

        [ContentSerializer(Optional = true)]
        public bool IsTiled { get; set; } = true;

        [ContentSerializer(Optional = true)]
        public Color Color { get; set; } = Color.White;
    }

    /// <summary>
    /// Builds each layer's image as a texture asset next to the background (an image
    /// Backgrounds/HillsFar.png referenced from Backgrounds/Hills.xml becomes
    /// Backgrounds/HillsFar), so the background refers to it instead of embedding it.
    /// </summary>
    [ContentProcessor(DisplayName = "Scrollable Background")]
    public class ScrollableBackgroundProcessor : ContentProcessor<ScrollableBackground, ScrollableBackground>
    {
        public override ScrollableBackground Process(ScrollableBackground input, ContentProcessorContext context)
        {
            string sourceDirectory = Path.GetDirectoryName(context.SourceIdentity.SourceFilename);
            string outputDirectory = Path.GetRelativePath(context.OutputDirectory, Path.GetDirectoryName(context.OutputFilename));

            foreach (ScrollableBackgroundLayer layer in input.Layers)
            {
                if (layer.Texture == null || string.IsNullOrEmpty(layer.Texture.Filename))
                {
                    continue;
                }

                string relative = Path.GetRelativePath(sourceDirectory, layer.Texture.Filename);
                string assetName = Path.Combine(outputDirectory, Path.ChangeExtension(relative, null));

                // A layer image named like the background would overwrite it and refer to itself.
                if (Path.GetFullPath(Path.Combine(context.OutputDirectory, assetName + ".xnb")) == Path.GetFullPath(context.OutputFilename))
                {
                    throw new InvalidContentException("A layer image must not share the background's name: " + relative, context.SourceIdentity);
                }

                layer.Texture = context.BuildAsset<Texture2DContent, Texture2DContent>(
                    layer.Texture, "TextureProcessor", null, "TextureImporter", assetName);
            }

            return input;
        }
    }
}
