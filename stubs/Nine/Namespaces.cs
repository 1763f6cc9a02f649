// Part of a small stand-in for Engine Nine, written from this game's calls; not Engine Nine's code.
//
// MenuLevel imports these namespaces but uses no type from them. A namespace exists only through
// a type declared in it, so each holds one internal marker.
namespace Nine.Audio
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nine.Camera2D
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nine.Graphics.ObjectModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nine.Graphics.Primitives
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nine.Physics
{
    internal static class NamespaceMarker
    {
    }
}
