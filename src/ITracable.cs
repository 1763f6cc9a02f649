/*
 * Contract for anything that exposes a read-only Vector2 position, TracePosition.
 */
using Microsoft.Xna.Framework;

namespace Bubbles
{
    public interface ITracable
    {
        Vector2 TracePosition { get; }
    }
}
