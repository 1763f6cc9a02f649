// Part of a small stand-in for Farseer Physics, written from this game's calls only.
// The game imports these namespaces without using anything from them; one internal type in
// each is enough for the namespace to exist.

namespace FarseerPhysics
{
    /// <summary>
    /// Placeholder for the debug renderer the game declares but never creates or draws.
    /// </summary>
    public class DebugViewXNA
    {
    }
}

namespace FarseerPhysics.Dynamics.Handlers
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace FarseerPhysics.Common.ConvexHull
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace FarseerPhysics.Common.PolygonManipulation
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace FarseerPhysics.Controllers
{
    internal static class NamespacePlaceholder
    {
    }
}
