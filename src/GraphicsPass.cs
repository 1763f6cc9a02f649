/*
 * Three drawing passes, opaque, alpha-blended and additive, valued 0 to 2.
 */
namespace Bubbles
{
    public enum GraphicsPass
    {
        Opaque,
        AlphaBlend,
        Additive
    }
}
