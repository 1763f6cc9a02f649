namespace Bubbles.Pipeline
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content.Pipeline;
    using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
    using Microsoft.Xna.Framework.Content.Pipeline.Processors;

    /// <summary>
    /// Builds a font whose glyphs carry their own colour: filled with FillColor and ringed by a
    /// dark outline. The game draws its text with a white tint, so YellowBig draws yellow, and
    /// the outline keeps every text readable on light and dark backgrounds alike.
    /// </summary>
    [ContentProcessor(DisplayName = "Outlined Font")]
    public class OutlinedFontProcessor : FontDescriptionProcessor
    {
        /// <summary>
        /// Width of the outline in pixels; each glyph gets this much more room on every side.
        /// </summary>
        private const int Outline = 2;

        private static readonly Color OutlineColor = new Color(60, 30, 0);

        /// <summary>
        /// Gets or sets the colour the glyphs are filled with.
        /// </summary>
        public Color FillColor { get; set; } = Color.White;

        public override SpriteFontContent Process(FontDescription input, ContentProcessorContext context)
        {
            // Uncompressed pixels, so that the glyphs' coverage can be read back.
            TextureFormat = TextureProcessorOutputFormat.Color;
            SpriteFontContent font = base.Process(input, context);
            var source = (PixelBitmapContent<Color>)font.Texture.Faces[0][0];

            // The grown glyphs are packed anew, in rows, into a texture 512 wide.
            const int width = 512;
            var placed = new List<Rectangle>();
            int x = 0, y = 0, rowHeight = 0;
            foreach (Rectangle glyph in font.Glyphs)
            {
                int w = glyph.Width + 2 * Outline, h = glyph.Height + 2 * Outline;
                if (x + w > width)
                {
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }
                placed.Add(new Rectangle(x, y, w, h));
                x += w;
                rowHeight = Math.Max(rowHeight, h);
            }
            int height = 1;
            while (height < y + rowHeight)
            {
                height *= 2;
            }

            var target = new PixelBitmapContent<Color>(width, height);
            for (int i = 0; i < placed.Count; i++)
            {
                Rectangle from = font.Glyphs[i], to = placed[i];
                for (int ty = 0; ty < to.Height; ty++)
                {
                    for (int tx = 0; tx < to.Width; tx++)
                    {
                        float fill = Coverage(source, from, tx - Outline, ty - Outline);
                        float ring = 0;
                        for (int dy = -Outline; dy <= Outline; dy++)
                        {
                            for (int dx = -Outline; dx <= Outline; dx++)
                            {
                                if (dx * dx + dy * dy <= Outline * Outline)
                                {
                                    ring = Math.Max(ring, Coverage(source, from, tx - Outline + dx, ty - Outline + dy));
                                }
                            }
                        }

                        // The fill over its outline, premultiplied as SpriteBatch blends it.
                        Vector3 colour = FillColor.ToVector3() * fill + OutlineColor.ToVector3() * ring * (1 - fill);
                        target.SetPixel(to.X + tx, to.Y + ty, new Color(new Vector4(colour, fill + ring * (1 - fill))));
                    }
                }

                // The glyph is drawn Outline pixels up and left of where it was; advances stay.
                font.Glyphs[i] = to;
                Rectangle crop = font.Cropping[i];
                font.Cropping[i] = new Rectangle(crop.X - Outline, crop.Y - Outline, crop.Width, crop.Height);
            }

            font.Texture.Faces[0][0] = target;
            return font;
        }

        /// <summary>
        /// The glyph's coverage (0 to 1) at a pixel of its rectangle; 0 outside it.
        /// </summary>
        private static float Coverage(PixelBitmapContent<Color> source, Rectangle glyph, int x, int y)
        {
            return x < 0 || y < 0 || x >= glyph.Width || y >= glyph.Height ? 0 : source.GetPixel(glyph.X + x, glyph.Y + y).A / 255f;
        }
    }
}
