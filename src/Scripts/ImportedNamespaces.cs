// Namespaces that some files import without using any of their types.
namespace Mapgen.Level
{
    internal static class NamespaceMarker
    {
    }
}

namespace Assets.Scripts.Utility
{
    internal static class NamespaceMarker
    {
    }
}
