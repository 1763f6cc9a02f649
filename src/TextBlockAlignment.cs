/*
 * Three horizontal text alignments, which unlike Alignment are plain values rather than combinable
 * flags.
 */
namespace Bubbles
{
    public enum TextBlockAlignment
    {
        Center,
        Left,
        Right,
    }
}
